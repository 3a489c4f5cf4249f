using System;
using System.IO;
using FutbolFury.Host;

namespace FutbolFury.Tests
{
	// Starts the game the way the start does (host/'s scenes), on a data folder of the test's own.
	static class TestGame
	{
		public static string Start(string dataPath = null)
		{
			dataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "ff-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dataPath);
			Environment.SetEnvironmentVariable("UNITY_DATA_PATH", dataPath);
			Environment.SetEnvironmentVariable("FF_SERVER_PORT", "0");
			Game.Out = TextWriter.Null;
			Game.Start();
			Game.Frames(60);
			return dataPath;
		}

		public static void Run(params string[] lines)
		{
			foreach (string line in lines)
			{
				Game.Run(line);
			}
		}
	}
}
