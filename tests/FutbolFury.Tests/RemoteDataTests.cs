using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using ElneRex;
using ElneRex.RemoteData;
using FutbolFury.Host;
using StandIn.Server;
using UnityEngine;
using Xunit;

namespace FutbolFury.Tests
{
	// Remote data (issue 13): crc.json, the config, tweakables and news from the stand-in CDN; the CRC check; the cache;
	// force and suggest update. The server's and the game's lines are read from standard output.
	public class RemoteDataTests : IDisposable
	{
		static readonly string[] Files = { "config.json", "ff_message.xml", "tweakables.xml", "adverts.json" };

		readonly TextWriter m_Console = Console.Out;
		readonly StringWriter m_Log = new StringWriter();
		bool m_ServerChanged;

		public RemoteDataTests()
		{
			Console.SetOut(TextWriter.Synchronized(m_Log));
		}

		public void Dispose()
		{
			Console.SetOut(m_Console);
			if (m_ServerChanged)
			{
				LocalServer.Start(Port(), null, Environment.GetEnvironmentVariable("FF_SERVER_DATA"));
			}
		}

		[Fact]
		public void TheGameGetsItsRemoteDataFromTheCdn()
		{
			TestGame.Start();
			Until(Downloaded);
			Game.Frames(30);

			Assert.Equal(50, Tweakables().m_EnemyGoalWeighting);
			Assert.Equal(50, Tweakables().m_EnemyMissWeighting);
			cRemoteDataManager.GetInstance().GetFFMessageContents(out string title, out string message, out string url);
			Assert.Equal("Futbol Fury news", title);
			Assert.StartsWith("The cup is back", message);
			Assert.True(cRemoteDataManager.GetInstance().HasGotAnyFFMessage(true));
			foreach (string file in Files)
			{
				Assert.Equal(1, Fetched(file));
			}
		}

		[Fact]
		public void ACachedFileIsNotRefetchedAndAChangedCrcRefetchesIt()
		{
			string data = TestGame.Start();
			Until(Downloaded);
			string cdn = ServeCopy();

			// a second run: only crc.json; the tweakables come from the cache
			Game.Quit();
			Clear();
			TestGame.Start(data);
			Until(() => Tweakables().m_EnemyGoalWeighting == 50);
			Game.Frames(30);
			Assert.Equal(1, Fetched("crc.json"));
			foreach (string file in Files)
			{
				Assert.Equal(0, Fetched(file));
			}

			// the CDN changes a file and its CRC: on resume only that file is fetched
			string tweakables = File.ReadAllText(Path.Combine(cdn, "tweakables.xml"));
			Put(cdn, "tweakables.xml", tweakables.Replace(">50</enemyGoalWeighting>", ">70</enemyGoalWeighting>"));
			EngineLoop.SendApplicationPause(false);
			Until(() => Tweakables().m_EnemyGoalWeighting == 70);
			Game.Frames(30);
			Assert.Equal(1, Fetched("tweakables.xml"));
			Assert.Equal(0, Fetched("config.json") + Fetched("ff_message.xml") + Fetched("adverts.json"));
			string saved = Remote("tweakables").GetSavedCRCValue();

			// a file that does not match its CRC is fetched but not taken: the last good one stays
			Put(cdn, "tweakables.xml", tweakables.Replace(">50</enemyGoalWeighting>", ">90</enemyGoalWeighting>"), 12345);
			Game.Frames(301);
			EngineLoop.SendApplicationPause(false);
			Until(() => Fetched("tweakables.xml") == 2);
			Game.Frames(30);
			Assert.Equal(70, Tweakables().m_EnemyGoalWeighting);
			Assert.Equal(saved, Remote("tweakables").GetSavedCRCValue());

			// a file that matches its CRC but is not XML: its listeners still hear that it was processed, the tweakables
			// keep their values and the CRC is not saved, so it is fetched again
			System.Collections.Generic.List<string> processed = new System.Collections.Generic.List<string>();
			Action<cRemoteData, string> listener = (remote, name) => processed.Add(name);
			cRemoteData.OnRemoteDataProcessed += listener;
			try
			{
				Put(cdn, "tweakables.xml", "<tweakables><enemyGoalWeighting>90");
				Game.Frames(301);
				EngineLoop.SendApplicationPause(false);
				Until(() => Fetched("tweakables.xml") == 3 && !Remote("tweakables").IsDownloading());
				Game.Frames(30);
			}
			finally
			{
				cRemoteData.OnRemoteDataProcessed -= listener;
			}
			Assert.Contains("tweakables", processed);
			Assert.Equal(70, Tweakables().m_EnemyGoalWeighting);
			Assert.Equal(saved, Remote("tweakables").GetSavedCRCValue());
		}

		[Fact]
		public void TheGameStaysPlayableWhenTheCdnFails()
		{
			// the server is unreachable on a fresh install: the defaults stay, and the game plays
			string data = TestGame.Begin();
			int port = Port();
			LocalServer.Stop();
			m_ServerChanged = true;
			Game.Frames(90);
			Assert.Equal(cGameManager.eState.TITLE_SCREEN_MENU, Game.GameState);
			Assert.Equal(55, Tweakables().m_EnemyGoalWeighting);
			TestGame.Run("tap");
			Assert.Equal(cGameManager.eState.GAME_SIMULATION, Game.GameState);

			// it is back: the next resume gets the data
			LocalServer.Start(port);
			EngineLoop.SendApplicationPause(false);
			Until(() => Tweakables().m_EnemyGoalWeighting == 50);
			Assert.Equal(50, Tweakables().m_EnemyGoalWeighting);

			// the config fails on a fresh install (no cached one): the other files still come
			File.Delete(Path.Combine(ServeCopy(), "config.json"));
			Clear();
			TestGame.Start();
			Until(() => Tweakables().m_EnemyGoalWeighting == 50);
			Assert.Contains("config.json?", m_Log.ToString());
			Assert.DoesNotContain("at ElneRex.RemoteData.", m_Log.ToString());

			// the CDN saved by an earlier run is gone (the app now has another): the app's own is tried after it
			data = TestGame.Start();
			Until(Downloaded);
			PlayerPrefs.SetString("main_cdns", "[\"127.0.0.1:9\"]");
			Game.Quit();
			Clear();
			TestGame.Start(data);
			Until(() => Fetched("crc.json") == 1);
			Assert.Equal(1, Fetched("crc.json"));
		}

		[Fact]
		public void TheConfigForcesOrSuggestsAnUpdate()
		{
			// the config's v goes above the app's version (P4 230): on resume, a suggest-update alert; "Not now" leaves
			// the game, and it is not suggested again this session
			TestGame.Start();
			Until(Downloaded);
			string cdn = ServeCopy();
			Put(cdn, "config.json", "{\"config\":{\"misc\":{\"v\":231,\"vmin\":1,\"kmin\":1}}}");
			EngineLoop.SendApplicationPause(false);
			Until(() => RalsaTro.GetInstance().IsShowingNativeMessage());
			Assert.Equal(RalsaTro.eNativeMessageType.NATIVE_MESSAGE_SUGGEST_UPDATE_VERSION, RalsaTro.GetInstance().GetLastShownNativeMessage());
			TestGame.Run("message RalsaTro onNativeAlertCallback 0");
			Assert.DoesNotContain("OpenURL", m_Log.ToString());
			Game.Frames(301);
			Clear();
			EngineLoop.SendApplicationPause(false);
			Until(() => Fetched("crc.json") == 1);
			Game.Frames(30);
			Assert.False(RalsaTro.GetInstance().IsShowingNativeMessage());

			// kmin goes above it: a force-update alert; OK opens the store, and back in the app it shows again
			Put(cdn, "config.json", "{\"config\":{\"misc\":{\"v\":231,\"vmin\":1,\"kmin\":231}}}");
			Game.Frames(301);
			EngineLoop.SendApplicationPause(false);
			Until(() => RalsaTro.GetInstance().IsShowingNativeMessage());
			Assert.Equal(RalsaTro.eNativeMessageType.NATIVE_MESSAGE_FORCE_UPDATE_VERSION, RalsaTro.GetInstance().GetLastShownNativeMessage());
			TestGame.Run("message RalsaTro onNativeAlertCallback 0");
			Assert.Contains("OpenURL: market://details?id=", m_Log.ToString());
			Assert.False(RalsaTro.GetInstance().IsShowingNativeMessage());
			EngineLoop.SendApplicationPause(false);
			Assert.True(RalsaTro.GetInstance().IsShowingNativeMessage());
		}

		static cTweakablesManager Tweakables()
		{
			return cMasterManager.GetInstance().m_TweakablesManager;
		}

		static cRemoteData Remote(string name)
		{
			return cRemoteDataManager.GetInstance().GetRemoteDataSetWithName(name);
		}

		// a fresh run has all its files (adverts come last)
		static bool Downloaded()
		{
			return Remote("adverts").GetSavedCRCValue().Length > 0 && !Remote("adverts").IsDownloading();
		}

		static int s_Port;

		// the server's port (the last one, while it is stopped)
		static int Port()
		{
			s_Port = LocalServer.Authority != null ? int.Parse(LocalServer.Authority.Split(':')[1]) : s_Port;
			return s_Port;
		}

		// runs frames (giving the loopback requests real time) until done, at most 10 s of game time
		static void Until(Func<bool> done)
		{
			for (int i = 0; i < 300 && !done(); i++)
			{
				Game.Frames(1);
				System.Threading.Thread.Sleep(2);
			}
		}

		// how many times the game fetched a file from the CDN since the log was cleared
		int Fetched(string file)
		{
			return Regex.Matches(m_Log.ToString(), "GET /futbolfury/google/" + Regex.Escape(file) + "\\?").Count;
		}

		void Clear()
		{
			m_Log.GetStringBuilder().Clear();
		}

		// the server (same port) serves a copy of the CDN's files; returns the copy's folder of the game's files
		string ServeCopy()
		{
			string root = Path.Combine(Path.GetTempPath(), "ff-cdn-" + Guid.NewGuid().ToString("N"));
			string from = Path.Combine(AppContext.BaseDirectory, "cdn", "futbolfury", "google");
			string to = Path.Combine(root, "futbolfury", "google");
			Directory.CreateDirectory(to);
			foreach (string file in Directory.GetFiles(from))
			{
				File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
			}
			LocalServer.Start(Port(), root);
			m_ServerChanged = true;
			return to;
		}

		// writes a file of the CDN and its CRC in crc.json (its real CRC-32, as the game computes it, unless given)
		static void Put(string cdn, string file, string text, int? crc = null)
		{
			File.WriteAllText(Path.Combine(cdn, file), text);
			int value = crc ?? (int)new Crc32().ComputeChecksum(Encoding.UTF8.GetBytes(text));
			string crcs = Path.Combine(cdn, "crc.json");
			string name = Path.GetFileNameWithoutExtension(file);
			File.WriteAllText(crcs, Regex.Replace(File.ReadAllText(crcs), "\"" + name + "\":-?\\d+", "\"" + name + "\":" + value));
		}
	}
}
