using System;
using System.IO;
using ElneRex;
using FutbolFury.Host;
using UnityEngine;
using Xunit;

namespace FutbolFury.Tests
{
	// Rate-me, notification permission, news, settings (sound, credits) and the back button, through the start's scenes.
	public class PopupTests
	{
		static cMasterManager Master { get { return cMasterManager.GetInstance(); } }

		static cRateMeRules_BlockyFootball RateMeRules { get { return (cRateMeRules_BlockyFootball)Master.m_RateMeManager.GetRateMeRules(); } }

		static cLocalNotificationRules_BF NotificationRules { get { return (cLocalNotificationRules_BF)Master.m_NotificationManager.GetLocalNotificationRules(); } }

		static int Now { get { return (int)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds; } }

		// the player leaves the game and starts it again (a new session on the same data)
		static void Restart(string data)
		{
			Game.Quit();
			TestGame.Start(data);
		}

		// the player looks at the pitches and comes back to the title screen
		static void BackToTitle()
		{
			TestGame.Run("press PITCH_SELECT_ENTER", "frames 10", "press PITCH_SELECT_LEAVE", "frames 10");
		}

		// a match ends (its play is the match's own job) and the player goes on from its results to the ladder
		static void MatchEnds()
		{
			Master.m_GameManager.StartState(cGameManager.eState.RESULTS_FINAL);
			TestGame.Run("frames 10", "press RESULTS_FINAL_CONTINUE", "frames 10", "tap", "frames 15");
		}

		[Fact]
		public void RateMeShowsAfterAMatchLaterAsksAgainNextDayOkOpensTheStorePage()
		{
			string data = TestGame.Start();
			Restart(data);
			Restart(data);
			Master.m_PlayerSave.CommitRunStatsToSaveData();
			RateMeRules.SetHasPassedAdditionalConditions(true);
			MatchEnds();
			Assert.Equal(cGameManager.eState.RATE_ME_SCREEN, Game.GameState);
			Assert.Contains(cPage.ePage.RATE_ME_SCREEN, Game.OpenPages());

			// later: on to the adverts' offer (if it shows) and the title screen
			TestGame.Run("press RATE_ME_SCREEN_LATER", "frames 10");
			Assert.DoesNotContain(cPage.ePage.RATE_ME_SCREEN, Game.OpenPages());
			TestGame.Run("press CLOSE_ADS", "frames 10");
			Assert.Equal(cGameManager.eState.TITLE_SCREEN_MENU, Game.GameState);
			MatchEnds();
			Assert.NotEqual(cGameManager.eState.RATE_ME_SCREEN, Game.GameState);

			// a day later
			PlayerPrefs.SetInt("RateMeLastAsked", Now - 86400);
			Restart(data);
			MatchEnds();
			Assert.Equal(cGameManager.eState.RATE_ME_SCREEN, Game.GameState);
			string printed = TestGame.Printed("press RATE_ME_SCREEN_OK", "frames 10");
			Assert.Contains("OpenURL: market://details?id=" + Application.bundleIdentifier, printed);
			Assert.Equal(cGameManager.eState.TITLE_SCREEN_MENU, Game.GameState);
			Assert.Equal(new[] { cPage.ePage.TITLE_SCREEN }, Game.OpenPages());

			// rated: never asked again, not even a day later
			PlayerPrefs.SetInt("RateMeLastAsked", Now - 86400);
			Restart(data);
			MatchEnds();
			Assert.NotEqual(cGameManager.eState.RATE_ME_SCREEN, Game.GameState);
		}

		[Fact]
		public void RateMeFirstAsksFromTheThirdSessionAfterTwoRunsAndALockerWin()
		{
			string data = TestGame.Start();
			Restart(data);
			Restart(data);
			Assert.Equal(3, PlayerPrefs.GetInt(cRateMeRules_BlockyFootball.m_SessionsStartedKey));
			Master.m_PlayerSave.CommitRunStatsToSaveData();
			RateMeRules.SetHasPassedAdditionalConditions(true);
			Assert.False(Master.m_RateMeManager.CanShowRateMePopup());
			Master.m_PlayerSave.CommitRunStatsToSaveData();
			// the locker win counts for one check only
			Assert.False(Master.m_RateMeManager.CanShowRateMePopup());
			RateMeRules.SetHasPassedAdditionalConditions(true);
			Assert.True(Master.m_RateMeManager.CanShowRateMePopup());
			PlayerPrefs.SetInt(cRateMeRules_BlockyFootball.m_SessionsStartedKey, 2);
			RateMeRules.SetHasPassedAdditionalConditions(true);
			Assert.False(Master.m_RateMeManager.CanShowRateMePopup());
		}

		[Fact]
		public void RateMeAfterAnUpgradeSavesTheNewVersionSoSessionsCountOn()
		{
			string data = TestGame.Start();
			PlayerPrefs.SetInt("RateMeP4Version", RalsaTro.GetInstance().GetP4Version() - 1);
			Restart(data);
			Assert.Equal(1, PlayerPrefs.GetInt(cRateMeRules_BlockyFootball.m_SessionsStartedKey));
			Assert.Equal(RalsaTro.GetInstance().GetP4Version(), PlayerPrefs.GetInt("RateMeP4Version"));
			Restart(data);
			Restart(data);
			Assert.Equal(3, PlayerPrefs.GetInt(cRateMeRules_BlockyFootball.m_SessionsStartedKey));
		}

		[Fact]
		public void NotificationPermissionIsAskedAfterAFreeGiftAndOkIsSaved()
		{
			string data = TestGame.Start();
			NotificationRules.SetFreeGiftGiven();
			BackToTitle();
			Assert.Equal(cGameManager.eState.ALLOW_NOTIFICATIONS_SCREEN, Game.GameState);
			Assert.Contains(cPage.ePage.ALLOW_NOTIFICATIONS_SCREEN, Game.OpenPages());

			TestGame.Run("press ALLOW_NOTIFICATIONS_OK", "frames 10");
			Assert.Equal(cGameManager.eState.TITLE_SCREEN_MENU, Game.GameState);
			Assert.DoesNotContain(cPage.ePage.ALLOW_NOTIFICATIONS_SCREEN, Game.OpenPages());
			Restart(data);
			// the news the first start may have fetched shows first
			TestGame.Run("if FFMESSAGE_SCREEN press FF_MESSAGE_CLOSE", "frames 10");
			Assert.True(Master.m_NotificationManager.ArePermissionsGranted());
			Assert.True(Master.m_NotificationManager.CanScheduleNotifications());
			for (int i = 0; i < 3; i++)
			{
				NotificationRules.SetFreeGiftGiven();
			}
			BackToTitle();
			Assert.Equal(cGameManager.eState.TITLE_SCREEN_MENU, Game.GameState);
		}

		[Fact]
		public void NotificationLaterWaitsThreeMoreGiftsBeforeAskingAgain()
		{
			TestGame.Start();
			int[] askedAfter = new int[2];
			for (int asked = 0, gifts = 0; asked < askedAfter.Length && gifts < 6; )
			{
				NotificationRules.SetFreeGiftGiven();
				gifts++;
				BackToTitle();
				if (Game.GameState == cGameManager.eState.ALLOW_NOTIFICATIONS_SCREEN)
				{
					askedAfter[asked++] = gifts;
					TestGame.Run("press ALLOW_NOTIFICATIONS_LATER", "frames 10");
					Assert.True(Master.m_NotificationManager.ArePermissionsDenied());
					gifts = 0;
				}
			}
			Assert.Equal(new[] { 1, 3 }, askedAfter);
		}

		[Fact]
		public void NewsFromRemoteDataShowsOnceAndOkOpensItsLink()
		{
			string data = TestGame.Start();
			Assert.Equal(cGameManager.eState.TITLE_SCREEN_MENU, Game.GameState);
			// the server answers in real time: frames run until the news is in the cache (10 s at most)
			for (System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew(); !File.Exists(Path.Combine(data, "ffmessage01.dat")) && clock.ElapsedMilliseconds < 10000; )
			{
				Game.Frames(1);
			}
			Restart(data);
			Assert.Equal(cGameManager.eState.FFMESSAGE_SCREEN, Game.GameState);
			cFFMessageScreen news = UnityEngine.Object.FindObjectOfType<cFFMessageScreen>();
			Assert.Equal("Futbol Fury news", news.m_Title.text);
			Assert.Equal("The cup is back: win three rounds to lift the trophy!", news.m_Body.text);
			Assert.True(news.m_TwoButtonLayout.activeSelf);

			string printed = TestGame.Printed("press FF_MESSAGE_OK", "frames 10");
			Assert.Contains("OpenURL: https://news.example/futbolfury", printed);
			Assert.Equal(cGameManager.eState.TITLE_SCREEN_MENU, Game.GameState);
			Assert.Equal(new[] { cPage.ePage.TITLE_SCREEN }, Game.OpenPages());
			Restart(data);
			Assert.Equal(cGameManager.eState.TITLE_SCREEN_MENU, Game.GameState);
			Assert.DoesNotContain(cPage.ePage.FF_MESSAGE_SCREEN, Game.OpenPages());
		}

		[Fact]
		public void SoundToggleMutesTheAudioAndIsSaved()
		{
			string data = TestGame.Start();
			TestGame.Run("press SETTINGS_SCREEN_ENTER", "frames 10", "press TOGGLE_SOUND_AND_SFX");
			cSoundEnabledText text = UnityEngine.Object.FindObjectOfType<cSoundEnabledText>();
			Assert.Equal("Off", text.m_ButtonText.text);
			Assert.False(cAudioManager.GetInstance().IsAudioEnabled());
			Assert.False(cAudioManager.GetInstance().IsMusicEnabled());

			Restart(data);
			Assert.False(cAudioManager.GetInstance().IsAudioEnabled());
			TestGame.Run("press SETTINGS_SCREEN_ENTER", "frames 10");
			text = UnityEngine.Object.FindObjectOfType<cSoundEnabledText>();
			Assert.Equal("Off", text.m_ButtonText.text);
			TestGame.Run("press TOGGLE_SOUND_AND_SFX");
			Assert.Equal("On", text.m_ButtonText.text);
			Assert.True(cAudioManager.GetInstance().IsAudioEnabled());
			Assert.True(cAudioManager.GetInstance().IsMusicEnabled());
		}

		[Fact]
		public void MusicPlayedAfterAFadedStopFadesInAgain()
		{
			TestGame.Start();
			cAudioManager audio = cAudioManager.GetInstance();
			foreach (bool fadeGiven in new[] { false, true })
			{
				audio.StopMusic(true, 0.5f);
				TestGame.Run("frames 30");
				if (fadeGiven)
				{
					audio.PlayMusic(cAudioManager.eMusic.MAIN_MUSIC, true, 0.5f);
				}
				else
				{
					audio.PlayMusic(cAudioManager.eMusic.MAIN_MUSIC);
				}
				TestGame.Run("frames 1");
				UnityEngine.AudioSource music = Array.Find(audio.GetComponentsInChildren<UnityEngine.AudioSource>(), s => s.name.StartsWith("Music_") && s.isPlaying);
				Assert.InRange(music.volume, 0.01f, 0.2f);
			}
		}

		[Fact]
		public void BackButtonClosesTheTopPageThenQuitsOnTheTitle()
		{
			TestGame.Start();
			TestGame.Run("press SETTINGS_SCREEN_ENTER", "frames 10", "press CREDITS_SCREEN_ENTER", "frames 10");
			ElneRex.UI.cGetVersionForCredits credits = UnityEngine.Object.FindObjectOfType<ElneRex.UI.cGetVersionForCredits>();
			Assert.Equal("2.3.0.0 - 230", credits.m_CreditsText.text);

			TestGame.Run("key Escape", "frames 10");
			Assert.Equal(new[] { cPage.ePage.TITLE_SCREEN, cPage.ePage.SETTINGS_SCREEN }, Game.OpenPages());
			TestGame.Run("key Escape", "frames 10");
			Assert.Equal(new[] { cPage.ePage.TITLE_SCREEN }, Game.OpenPages());
			Assert.False(Game.HasQuit);
			TestGame.Run("key Escape");
			Assert.True(Game.HasQuit);
		}
	}
}
