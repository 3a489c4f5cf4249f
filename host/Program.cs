// Not part of the game: the start. Plays Unity's part for the game: starts it and feeds it the commands read from the
// file named as the first argument, or else from standard input, one a line (see Game.Run and the README).
using System;
using System.IO;

namespace FutbolFury.Host
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			TextReader input = args.Length > 0 ? File.OpenText(args[0]) : Console.In;
			Game.Start();
			string line;
			while ((line = input.ReadLine()) != null && Game.Run(line))
			{
			}
			Game.Quit();
			Console.Out.Flush();
			return 0;
		}
	}
}
