using System;
using System.IO;
using System.Threading;
using FutbolFury.Host;
using Soomla.Store;
using UnityEngine;
using Xunit;

namespace FutbolFury.Tests
{
	// Adverts through the start's scene: interstitials after a match and the remove-ads popup, the rewarded videos
	// (the reward arrives as the ad plugin's UnitySendMessage, which the `message` command delivers), and analytics.
	public class AdvertTests
	{
		const string Interstitial = "AdFramework - Show Interstitial started";

		static cMasterManager Master { get { return cMasterManager.GetInstance(); } }

		static int Keys { get { return Master.m_StoreManager.GetItemBalance("currency_keys"); } }

		// a match from the title screen played to its results by MatchPlayer (MatchTests.cs) and lost, so that the next
		// is a new tournament: the opponent has two chances and both score; then the results, the ladder and what comes
		// after it
		static string PlayMatch()
		{
			MatchPlayer.Reset(lazy: true);
			Master.m_TournamentManager.m_EnemyScoresPerCup[(int)cTournamentManager.eCup.ROOKIE_CUP].m_QuarterFinalScore = new[] { 2 };
			TestGame.Run("tap");
			Assert.True(MatchPlayer.PlayUntil(() =>
			{
				Master.m_TweakablesManager.m_EnemyGoalWeighting = 100;
				Master.m_TweakablesManager.m_EnemyMissWeighting = 0;
				return MatchPlayer.Shown(cPage.ePage.RESULTS_FINAL);
			}));
			return TestGame.Printed("press RESULTS_FINAL_CONTINUE", "seconds 6");
		}

		[Fact]
		public void ADisableAdsVideoBlocksInterstitialsForItsMinutesAndThenTheyComeBack()
		{
			TestGame.Start();
			PlayMatch();
			Assert.Equal(cGameManager.eState.SHOWING_ADS, Game.GameState);
			Assert.Equal(new[] { cPage.ePage.SHOW_ADS }, Game.OpenPages());
			// the minutes come from the remote ads table, as the game pushed it to the plugin
			Assert.Equal("Disable Ads\nfor 5 mins.", UnityEngine.Object.FindObjectOfType<cDisableAdsText>().m_DisableText.text);

			TestGame.Run("message AdFramework RewardGivenCallBack {\"DisableAds\":5}", "click cDisableAdsVideo.AttemptToWatchVideo", "frames 30");
			Assert.Equal(cGameManager.eState.TITLE_SCREEN_MENU, Game.GameState);
			Assert.InRange(AdFrameworkInterface.GetInstance().GetInterstitialBlockTime(), 295, 300);
			Assert.False(Master.ShouldShowAdverts());
			string blocked = PlayMatch();
			Assert.Equal(cGameManager.eState.TITLE_SCREEN_MENU, Game.GameState);
			Assert.DoesNotContain(Interstitial, blocked);

			// once the block time has run out (shortened here to a second), the next match ends with an interstitial
			AdFrameworkInterface.GetInstance().SetInterstitialBlockTime(1);
			Thread.Sleep(1100);
			Assert.True(Master.ShouldShowAdverts());
			Assert.Contains(Interstitial, PlayMatch());
			Assert.Equal(cGameManager.eState.TITLE_SCREEN_MENU, Game.GameState);
		}

		[Theory]
		[InlineData("press CLOSE_ADS", true)]
		[InlineData("click cRemoveAdsPurchase.ButtonPressed", false)]
		public void NoAdvertsBeforeTheFirstMatchThenThePopupThenInterstitialsUntilRemoveAdsIsOwned(string choice, bool adverts)
		{
			TestGame.Start();
			Assert.False(Master.ShouldShowAdverts());
			Assert.DoesNotContain(Interstitial, PlayMatch());
			Assert.Equal(new[] { cPage.ePage.SHOW_ADS }, Game.OpenPages());

			// the purchase button ignores presses in the first half second (real time) after it was made
			Thread.Sleep(600);
			SoomlaStore.BillingPaid = !adverts;
			string closed;
			try
			{
				closed = TestGame.Printed(choice, "frames 30");
			}
			finally
			{
				SoomlaStore.BillingPaid = false;
			}
			Assert.Equal(cGameManager.eState.TITLE_SCREEN_MENU, Game.GameState);
			Assert.Equal(new[] { cPage.ePage.TITLE_SCREEN }, Game.OpenPages());
			Assert.Equal(adverts ? 0 : 1, Master.m_StoreManager.GetItemBalance("remove_adverts_01"));
			Assert.Equal(adverts, closed.Contains(Interstitial));

			// the next match ends with an interstitial at once (the popup is not shown again so soon), or with nothing
			Assert.Equal(adverts, Master.ShouldShowAdverts());
			Assert.Equal(adverts, PlayMatch().Contains(Interstitial));
			Assert.Equal(cGameManager.eState.TITLE_SCREEN_MENU, Game.GameState);
		}

		[Fact]
		public void AContinueVideosRewardGivesTheMissedShotAgainOncePerRun()
		{
			// the player's shots are aimed 8 m right of the goal's centre: the first that is taken misses
			TestGame.Start();
			MatchPlayer.TutorialsDone();
			MatchPlayer.Reset(aimAt: 8f);
			TestGame.Run("tap");
			Assert.True(MatchPlayer.PlayUntil(cGameManager.eState.CONTINUE_BY_WATCHING_VIDEO_SCREEN, 1000f));
			TestGame.Run("frames 30");
			Assert.Contains(cPage.ePage.CONTINUE_WITH_VIDEO, Game.OpenPages());

			TestGame.Run("message AdFramework RewardGivenCallBack {\"ContinueRun\":1}", "press CONTINUE_WATCHING_VIDEO_OK", "frames 30");
			Assert.Equal(cGameManager.eState.SHOOTING, Game.GameState);
			Assert.DoesNotContain(cPage.ePage.CONTINUE_WITH_VIDEO, Game.OpenPages());
			Assert.Equal(1, Master.m_PlayerSave.GetStatAsInt(cSaveDataComponent_Player.eStats.VIDEO_CONTINUE, cSaveDataComponent_Player.eStatType.RUN_STAT));

			// a second miss in the same run goes to the round's results
			Assert.True(MatchPlayer.PlayUntil(() => Game.GameState != cGameManager.eState.SHOOTING, 20f));
			Assert.Equal(cGameManager.eState.RESULTS_ROUND_UP, Game.GameState);
		}

		[Fact]
		public void ALockerVideosRewardGivesAKeyForTheFourthDoorAndALaterVideoWithoutOneGivesNothing()
		{
			TestGame.Start();
			// the locker has been played before and no video watched there: the designed last chance
			Master.m_PlayerSave.GetSaveData().SetPlayerSetting(cSaveDataComponent_Player.ePlayerSettings.PLAYER_HAS_PLAYED_LOCKER_SCREEN, true);
			cLockerManager locker = FailInTheLocker();
			TestGame.Run("message AdFramework RewardGivenCallBack {\"LockerAds\":1}", "click cLockerManager.AttemptToWatchVideo", "seconds 1");
			Assert.Equal(1, Keys);
			Assert.True(locker.PlayerCanTouch());
			TestGame.Run("tap " + s_Doors[MixedDoors(locker)[2]], "seconds 1");
			Assert.Equal(locker.m_WonText, locker.m_TitleText.text);
			TestGame.Run("press LOCKER_SCREEN_LEAVE", "seconds 1");

			// the next visit's video is closed before its reward: the earlier reward does not count for it
			locker = FailInTheLocker();
			TestGame.Run("click cLockerManager.AttemptToWatchVideo", "seconds 1");
			Assert.Equal(0, Keys);
			Assert.True(locker.m_FailedObject.activeSelf);
			Assert.False(locker.PlayerCanTouch());
			Assert.DoesNotContain(cPage.ePage.VIDEO_LOADING, Game.OpenPages());
		}

		// three keys from the settings page, the locker as the free gift's next button opens it, two helmets of a
		// team and one of the other: no keys left and no team won
		static cLockerManager FailInTheLocker()
		{
			TestGame.Run("press SETTINGS_SCREEN_ENTER", "frames 30", "click cGiveKeys.GiveKey", "click cGiveKeys.GiveKey", "click cGiveKeys.GiveKey",
				"press SETTINGS_SCREEN_LEAVE", "frames 30");
			Master.m_GameManager.StartState(cGameManager.eState.LOCKER_SCREEN_DISPLAY_TITLE_SCREEN);
			TestGame.Run("seconds 10");
			cLockerManager locker = UnityEngine.Object.FindObjectOfType<cLockerManager>();
			int[] doors = MixedDoors(locker);
			foreach (int door in new[] { doors[0], doors[1], doors[3] })
			{
				TestGame.Run("tap " + s_Doors[door], "seconds 1");
			}
			Assert.True(locker.m_FailedObject.activeSelf);
			Assert.Equal(0, Keys);
			return locker;
		}

		// the locker doors' screen points (host/Pages.cs), in the order of cLockerManager.m_Lockers
		static readonly string[] s_Doors = { "240 1160", "540 1160", "840 1160", "240 760", "540 760", "840 760" };

		// three doors of the team in the first door, then one of the other team
		static int[] MixedDoors(cLockerManager locker)
		{
			var a = new System.Collections.Generic.List<int>();
			int b = -1;
			for (int i = 0; i < locker.m_Lockers.Length; i++)
			{
				if (locker.m_Lockers[i].GetLockerContents() == locker.m_Lockers[0].GetLockerContents())
				{
					a.Add(i);
				}
				else
				{
					b = i;
				}
			}
			return new[] { a[0], a[1], a[2], b };
		}

		[Fact]
		public void PlayTimeAddsUpOverStartsAndPausesAndALoadingSceneLoadedAgainAddsNoSecondManager()
		{
			string data = TestGame.Start();
			Game.Quit();
			long first = long.Parse(PlayerPrefs.GetString("PLAY_TIME"));
			Assert.InRange(first, 0, 60);

			// LoadingScene loaded again (as cGameManager does when the store is missing) brings a second of each persistent
			// manager, which goes at once
			TestGame.Start(data);
			Application.LoadLevel("LoadingScene");
			TestGame.Run("seconds 2");
			Assert.Equal(first.ToString(), PlayerPrefs.GetString("PLAY_TIME"));
			Assert.NotEqual("3+ days", cAnalyticsManager.GetInstance().GetTimePlayedCategory());
			Assert.Single(UnityEngine.Object.FindObjectsOfType<ElneRex.Store.cPeltaZaManager>());
			Assert.Single(UnityEngine.Object.FindObjectsOfType<ElneRex.cUserNotificationManager>());
			Thread.Sleep(1000);

			// the app goes to the background (where the system may kill it): the play time so far is kept
			EngineLoop.SendApplicationPause(true);
			long paused = long.Parse(PlayerPrefs.GetString("PLAY_TIME"));
			Assert.InRange(paused, first + 1, first + 60);
			Assert.Contains("PLAY_TIME\t" + paused, File.ReadAllText(Path.Combine(data, "playerprefs.txt")));
			EngineLoop.SendApplicationPause(false);
			Game.Quit();
			Assert.InRange(long.Parse(PlayerPrefs.GetString("PLAY_TIME")), paused, paused + 1);
		}
	}
}
