using System.Collections.Generic;
using System.IO;
using System.Reflection;
using ElneRex.SaveData;
using ElneRex.Store;
using ElneRex.ZendeNor;
using FutbolFury.Host;
using Xunit;
using Achievement = ElneRex.SaveData.cSaveDataComponent_Achievements.cAchievements.eAchievements;
using Stat = cSaveDataComponent_Player.eStats;

namespace FutbolFury.Tests
{
	public class SaveDataTests
	{
		const cSaveDataComponent_Player.eStatType Saved = cSaveDataComponent_Player.eStatType.SAVE_STAT;

		static cSaveDataComponent_Player.cSaveDataPlayer Player { get { return cSaveDataComponent_Player.GetInstance().GetSaveData(); } }
		static cSaveDataComponent_Achievements Achievements { get { return cSaveDataComponent_Achievements.GetInstance(); } }
		static cPeltaZaManager Store { get { return cPeltaZaManager.GetInstance(); } }

		static float Progress(Achievement a)
		{
			return Achievements.GetSaveData().m_AchievementProgressData[(int)a];
		}

		// a match's stats as the game commits them at its results (the match itself is not played here)
		static void CommitMatch(int goals, int defendersPassed)
		{
			cSaveDataComponent_Player.GetInstance().SetRunStat(Stat.GOALS, goals);
			cSaveDataComponent_Player.GetInstance().SetRunStat(Stat.PASSED_DEFENDER, defendersPassed);
			cSaveDataComponent_Player.GetInstance().CommitRunStatsToSaveData();
		}

		// the native social network's side: what the game submits to it
		sealed class RecordingAgent : NativeSocialAgent
		{
			public readonly List<Dictionary<string, double>> Submitted = new List<Dictionary<string, double>>();
			public string SocialName { get { return "recorder"; } }
			public bool IsLoggedIn() { return true; }
			public bool IsBusy() { return false; }
			public void DoLogInButtonAction() { }
			public void DoLogOutButtonAction() { }
			public void ShowLeaderboard(string leaderboard) { }
			public void ShowAchievements() { }
			public void ClearGlobalLoadedLeaderboards() { }
			public cNativeSocialLeaderboard GetLeaderboardWithName(string name, bool useScopeFilter, cNativeSocialManager.eLeaderboardPlayerScope scopeFilter) { return null; }
			public void GetLeaderboardScores(cNativeSocialLeaderboard leaderboard) { }
			public void SubmitScore(string name, int score, int additionalData) { }
			public void SubmitAchievements(Dictionary<string, double> achievementProgress, bool showNotification) { Submitted.Add(new Dictionary<string, double>(achievementProgress)); }
			public void ResetAchievements() { }
		}

		[Fact]
		public void ProgressSavedInOneGameIsWhatTheNextGameOnTheSameDataFolderStartsWith()
		{
			string data = TestGame.Start();
			TestGame.Run("press SETTINGS_SCREEN_ENTER", "frames 30", "press TOGGLE_SOUND_AND_SFX",
				"click cGiveKeys.GiveKey", "click cGiveKeys.GiveKey", "press SETTINGS_SCREEN_LEAVE", "frames 30", "tap", "frames 5");
			Assert.Equal(cGameManager.eState.GAME_SIMULATION, Game.GameState);
			CommitMatch(2, 1);
			Player.IncreaseTrophiesWon(cTournamentManager.eCup.ROOKIE_CUP);
			Player.SaveTournamentState(cTournamentManager.eRound.SEMI_FINAL);
			Game.Quit();

			TestGame.Start(data);
			Assert.Contains(cPage.ePage.TITLE_SCREEN, Game.OpenPages());
			Assert.True(Player.GetPlayerSetting(cSaveDataComponent_Player.ePlayerSettings.PLAYER_HAS_DISBLED_MUSIC));
			Assert.Equal(2, Store.GetItemBalance(PeltaZa.KEYS_CURRENCY_ITEM_ID));
			Assert.Equal(cTournamentManager.eRound.SEMI_FINAL, Player.GetCurrentRound());
			Assert.Equal(2, Player.GetStatAsInt(Stat.GOALS, Saved));
			Assert.Equal(1, Player.GetNumberOfCompletedRuns());
			Assert.Equal(1, Player.GetNumTrophiesWon(cTournamentManager.eCup.ROOKIE_CUP));
			Assert.Equal(100f, Progress(Achievement.SCORE_GOAL));
			Assert.Equal(100f, Progress(Achievement.REACHED_SEMI_FINAL));
			Assert.Equal(100f, Progress(Achievement.WIN_ROOKIE_CUP));
			Assert.Equal(0f, Progress(Achievement.WIN_ALL_CUPS));
			Assert.Contains("saved: matches 1, goals 2, trophies 1, achievements 4, sound off", Game.State());
		}

		[Fact]
		public void ResetDataDeletesTheSaveAndEmptiesTheStoreAndNothingOfItComesBack()
		{
			string data = TestGame.Start();
			TestGame.Run("press SETTINGS_SCREEN_ENTER", "frames 30", "click cGiveKeys.GiveKey", "click cGiveKeys.GiveKey", "click cGiveKeys.GiveKey");
			CommitMatch(1, 0);
			Assert.True(File.Exists(Path.Combine(data, "ffsvg01_player.ffg")));
			Assert.Equal(100f, Progress(Achievement.COLLECT_3_KEYS));

			TestGame.Run("click cResetData.ResetData");
			Assert.Empty(Directory.GetFiles(data, "ffsvg01_*.ffg"));
			Assert.All(Soomla.Store.StoreInventory.BuildLocalItemBalances().Values, b => Assert.Equal(0, (int)b));
			Assert.Equal(0, Player.GetStatAsInt(Stat.GOALS, Saved));
			Assert.Equal(0f, Progress(Achievement.SCORE_GOAL));

			// a save after the reset (each key saves) holds only what came after it
			TestGame.Run("click cGiveKeys.GiveKey");
			Game.Quit();
			TestGame.Start(data);
			Assert.Equal(1, Store.GetItemBalance(PeltaZa.KEYS_CURRENCY_ITEM_ID));
			Assert.Equal(0, Player.GetNumberOfCompletedRuns());
			Assert.Equal(0f, Progress(Achievement.SCORE_GOAL));
			Assert.Equal(0f, Progress(Achievement.COLLECT_3_KEYS));
			Assert.Equal("character_rookie", Store.GetEquippedItem("Characters"));
		}

		[Fact]
		public void AcceptingAFacebookAccountConflictEmptiesTheStoreAndThePlayersData()
		{
			TestGame.Start();
			TestGame.Run("press SETTINGS_SCREEN_ENTER", "frames 30", "click cGiveKeys.GiveKey");
			CommitMatch(3, 2);

			// what accepting the conflict (keeping the Facebook account's remote data) announces
			cFacebookManager.OnFBConflictContinue();
			Assert.All(Soomla.Store.StoreInventory.BuildLocalItemBalances().Values, b => Assert.Equal(0, (int)b));
			Assert.Equal(0, Player.GetStatAsInt(Stat.GOALS, Saved));
			Assert.Equal(0, Player.GetNumberOfCompletedRuns());
		}

		[Theory]
		[InlineData("garbage")]
		[InlineData("truncated")]
		[InlineData("another component's file")]
		public void AnUnreadableSaveFileStartsThatPartFreshAndTheNextSaveReplacesIt(string damage)
		{
			string data = TestGame.Start();
			CommitMatch(4, 0);
			Game.Quit();
			string player = Path.Combine(data, "ffsvg01_player.ffg");
			byte[] saved = File.ReadAllBytes(player);
			switch (damage)
			{
				case "garbage":
					File.WriteAllText(player, "not a save file");
					break;
				case "truncated":
					File.WriteAllBytes(player, saved[..(saved.Length / 2)]);
					break;
				default:
					File.Copy(Path.Combine(data, "ffsvg01_achievements.ffg"), player, true);
					break;
			}

			TestGame.Start(data);
			Assert.Contains(cPage.ePage.TITLE_SCREEN, Game.OpenPages());
			Assert.Equal(0, Player.GetStatAsInt(Stat.GOALS, Saved));
			Assert.Equal(100f, Progress(Achievement.SCORE_GOAL));
			CommitMatch(1, 0);
			Game.Quit();
			TestGame.Start(data);
			Assert.Equal(1, Player.GetStatAsInt(Stat.GOALS, Saved));
		}

		[Fact]
		public void AchievementsUnlockAtTheirThresholdsAndOnlyChangedProgressIsSubmittedOnce()
		{
			TestGame.Start();
			RecordingAgent agent = new RecordingAgent();
			typeof(cNativeSocial).GetField("g_Agent", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, agent);

			CommitMatch(9, 14);
			Assert.Equal(100f, Progress(Achievement.SCORE_GOAL));
			Assert.Equal(0f, Progress(Achievement.SCORE_10_GOALS));
			Assert.Equal(100f, Progress(Achievement.DRIBBLE_PAST_DEFENDER));
			Assert.Equal(0f, Progress(Achievement.DRIBBLE_PAST_15_DEFENDERS));
			CommitMatch(1, 1);
			Assert.Equal(100f, Progress(Achievement.SCORE_10_GOALS));
			Assert.Equal(100f, Progress(Achievement.DRIBBLE_PAST_15_DEFENDERS));
			Assert.Equal(0f, Progress(Achievement.SCORE_50_GOALS));

			// progress is a share of 1 kept as 0 to 100; setting the same value again is no change
			Assert.True(Achievements.SetAchievementProgress(Achievement.SHARE_AN_IMAGE, 0.5f));
			Assert.Equal(50f, Progress(Achievement.SHARE_AN_IMAGE));
			Assert.False(Achievements.SetAchievementProgress(Achievement.SHARE_AN_IMAGE, 0.5f));
			Achievements.SetAchievementProgress(Achievement.UNLOCK_5_CHARACTERS, 3f);
			Assert.Equal(100f, Progress(Achievement.UNLOCK_5_CHARACTERS));
			Achievements.SetAchievementProgress(Achievement.DUPLICATE, -1f);
			Assert.Equal(0f, Progress(Achievement.DUPLICATE));

			Achievements.SubmitAchievements();
			Dictionary<string, double> sent = Assert.Single(agent.Submitted);
			Assert.Equal(6, sent.Count);
			Assert.Equal(100.0, sent["ANDROID_ACHIEVEMENT_ID_01"]);
			Assert.Equal(50.0, sent["ANDROID_ACHIEVEMENT_ID_23"]);
			Achievements.SubmitAchievements();
			Assert.Single(agent.Submitted);

			// the third key unlocks its achievement and submits it at once
			TestGame.Run("press SETTINGS_SCREEN_ENTER", "frames 30", "click cGiveKeys.GiveKey", "click cGiveKeys.GiveKey");
			Assert.Single(agent.Submitted);
			TestGame.Run("click cGiveKeys.GiveKey");
			Assert.Equal(new[] { "ANDROID_ACHIEVEMENT_ID_17" }, agent.Submitted[1].Keys);

			// every cup won once: all cups
			for (cTournamentManager.eCup cup = cTournamentManager.eCup.ROOKIE_CUP; cup < cTournamentManager.eCup.INVITATIONAL_CUP; cup++)
			{
				Player.IncreaseTrophiesWon(cup);
			}
			Assert.Equal(100f, Progress(Achievement.WIN_EURO_CUP));
			Assert.Equal(0f, Progress(Achievement.WIN_ALL_CUPS));
			Player.IncreaseTrophiesWon(cTournamentManager.eCup.INVITATIONAL_CUP);
			Assert.Equal(100f, Progress(Achievement.WIN_ALL_CUPS));
		}
	}
}
