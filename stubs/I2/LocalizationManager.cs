// Stand-in for I2 Localization's I2.Loc.LocalizationManager (the plugin is absent): looks terms up in the terms file
// that ships with the game, Data/I2Terms.csv beside the running assembly (a header line, then "Term,English" lines;
// the English text runs to the end of the line). A term that is not there has no translation (null).
using System;
using System.Collections.Generic;
using System.IO;

namespace I2.Loc
{
	public static class LocalizationManager
	{
		private static Dictionary<string, string> ms_Terms;

		public static bool TryGetTermTranslation(string term, out string translation, bool fixForRightToLeft = true)
		{
			if (ms_Terms == null)
			{
				ms_Terms = Load(Path.Combine(AppContext.BaseDirectory, "Data", "I2Terms.csv"));
			}
			translation = null;
			return term != null && ms_Terms.TryGetValue(term, out translation);
		}

		public static string GetTermTranslation(string term, bool fixForRightToLeft = true)
		{
			string translation;
			TryGetTermTranslation(term, out translation, fixForRightToLeft);
			return translation;
		}

		private static Dictionary<string, string> Load(string path)
		{
			Dictionary<string, string> terms = new Dictionary<string, string>();
			if (!File.Exists(path))
			{
				Console.WriteLine("I2 Localization stand-in: no terms file at " + path);
				return terms;
			}
			string[] lines = File.ReadAllLines(path);
			for (int i = 1; i < lines.Length; ++i)
			{
				int comma = lines[i].IndexOf(',');
				if (comma > 0)
				{
					terms[lines[i].Substring(0, comma)] = lines[i].Substring(comma + 1);
				}
			}
			return terms;
		}
	}
}
