using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using FutbolFury.Host;

namespace FutbolFury.Tests
{
	// Starts the game the way the start does (host/'s scenes), on a data folder of the test's own.
	static class TestGame
	{
		public static string Start(string dataPath = null)
		{
			dataPath = Begin(dataPath);
			Game.Frames(60);
			// the server answers in real time while frames run as fast as they can: as on a phone, the remote data is in
			// (or has failed) before the player goes on, so that what a test sees does not hang on the machine's speed
			for (Stopwatch clock = Stopwatch.StartNew(); !File.Exists(Path.Combine(dataPath, "ffads01.dat")) && clock.ElapsedMilliseconds < 5000; )
			{
				Game.Frames(1);
				Thread.Sleep(1);
			}
			// from here on the game's draws are the same at every run, so that a test's path through a match is too: Unity's
			// and the shuffle bags' (which seed from the clock)
			UnityEngine.Random.InitState(1);
			HashSet<object> seen = new HashSet<object>(ReferenceEqualityComparer.Instance);
			foreach (UnityEngine.GameObject go in UnityEngine.EngineLoop.AllObjects)
			{
				foreach (UnityEngine.MonoBehaviour m in go.GetComponents<UnityEngine.MonoBehaviour>())
				{
					Reseed(m, seen);
				}
			}
			return dataPath;
		}

		// the start's first frame, on a data folder of the test's own (or the one given); the start's output goes to `output`
		public static string Begin(string dataPath = null, TextWriter output = null)
		{
			dataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "ff-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dataPath);
			Environment.SetEnvironmentVariable("UNITY_DATA_PATH", dataPath);
			Environment.SetEnvironmentVariable("FF_SERVER_PORT", "0");
			Game.Out = output ?? TextWriter.Null;
			Game.Start();
			return dataPath;
		}

		// gives each shuffle bag that `o` holds (in its fields, their lists and the game's own classes they hold) a fixed seed
		static void Reseed(object o, HashSet<object> seen)
		{
			if (o == null || o is string || o.GetType().IsValueType || !seen.Add(o))
			{
				return;
			}
			if (o.GetType().IsGenericType && o.GetType().GetGenericTypeDefinition() == typeof(cShuffleBag<>))
			{
				o.GetType().GetField("m_Random", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(o, new Random(1));
				return;
			}
			if (o is IEnumerable list)
			{
				foreach (object item in list)
				{
					Reseed(item is UnityEngine.Object ? null : item, seen);
				}
				return;
			}
			for (Type t = o.GetType(); t != null && t.Assembly == typeof(cShuffleBag<>).Assembly; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object v = f.GetValue(o);
					Reseed(v is UnityEngine.Object ? null : v, seen);
				}
			}
		}

		public static void Run(params string[] lines)
		{
			foreach (string line in lines)
			{
				Game.Run(line);
			}
		}

		// what the game prints to standard output (its Debug lines, Application.OpenURL) while `lines` run
		public static string Printed(params string[] lines)
		{
			StringWriter printed = new StringWriter();
			TextWriter stdout = Console.Out;
			Console.SetOut(printed);
			try
			{
				Run(lines);
			}
			finally
			{
				Console.SetOut(stdout);
			}
			return printed.ToString();
		}
	}
}
