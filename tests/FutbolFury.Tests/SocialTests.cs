using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using ElneRex.Store;
using ElneRex.Sync;
using ElneRex.ZendeNor;
using Facebook.MiniJSON;
using FutbolFury.Host;
using StandIn.Server;
using Xunit;

namespace FutbolFury.Tests
{
	// Facebook log-in, cloud save through the stand-in database server, the friends leaderboard and Google Play sign-in,
	// through the start's scenes. Every test has Facebook users of its own (the stand-in server keeps all the tests'
	// documents), named by the Facebook stand-in's environment variables.
	public class SocialTests : IDisposable
	{
		public void Dispose()
		{
			foreach (string v in new[] { "FB_USER_ID", "FB_USER_NAME", "FB_FRIENDS", "FB_INVITABLE_FRIENDS" })
			{
				Environment.SetEnvironmentVariable(v, null);
			}
		}

		static string NewId()
		{
			return Random.Shared.NextInt64(100000000000000L, 999999999999999L).ToString();
		}

		static void SetUser(string id, string name, string friends = null, string invitable = null)
		{
			Environment.SetEnvironmentVariable("FB_USER_ID", id);
			Environment.SetEnvironmentVariable("FB_USER_NAME", name);
			Environment.SetEnvironmentVariable("FB_FRIENDS", friends);
			Environment.SetEnvironmentVariable("FB_INVITABLE_FRIENDS", invitable);
		}

		// the settings page's Facebook button (the log-in dialog answers a second later)
		static void ToggleFacebook(string wait = "frames 40")
		{
			TestGame.Run("click cFacebookLogInOut.ToggleFacebookLoginState", wait);
		}

		// The server answers in real time while the frames run as fast as they can: frames run until `done` (10 s at most).
		static void Until(Func<bool> done)
		{
			Stopwatch clock = Stopwatch.StartNew();
			while (!done() && clock.ElapsedMilliseconds < 10000)
			{
				Game.Frames(1);
				Thread.Sleep(1);
			}
		}

		// the log-in reward has been dealt with (given or not), which the game does once the database log-in and the
		// friends' documents are in
		static bool RewardsDone()
		{
			return cFacebookManager.GetInstance().m_FBLoginRewards.HaveRewardsBeenProcessed();
		}

		// the database log-in has had the server's answer
		static bool DatabaseLoggedIn()
		{
			return (bool)typeof(cFFDatabaseController).GetField("m_IsLoggedIn", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cFFDatabaseController.GetInstance());
		}

		static Dictionary<string, object> Document(string id)
		{
			return (Dictionary<string, object>)Json.Deserialize(FFSyncStore.Document(id) ?? "{}");
		}

		// how many times the player's document was stored
		static int Revision(string id)
		{
			return Document(id).TryGetValue("_rev", out object rev) ? int.Parse((string)rev) : 0;
		}

		static int Keys { get { return cPeltaZaManager.GetInstance().GetItemBalance(PeltaZa.KEYS_CURRENCY_ITEM_ID); } }

		static bool SoundOff { get { return cSaveDataComponent_Player.GetInstance().GetSaveData().GetPlayerSetting(cSaveDataComponent_Player.ePlayerSettings.PLAYER_HAS_DISBLED_MUSIC); } }

		// what another player's game uploaded to the database server: this week's best (or an older week's) and the best ever
		// (after the game has started: the first start in a process starts the server, which opens its store afresh)
		static void Uploaded(string id, int weeklyScore, int highscore, int weeksAgo = 0)
		{
			long minutes = (DateTimeOffset.UtcNow.ToUnixTimeSeconds() - weeksAgo * 604800L) / 60;
			FFSyncStore.Put(id, "{\"new_score\":" + weeklyScore + ",\"new_score_time\":" + minutes + ",\"highscores\":" + highscore + ",\"social_services\":{}}");
		}

		static string Leaderboard()
		{
			foreach (string line in Game.State().Split('\n'))
			{
				if (line.StartsWith("leaderboard"))
				{
					return line.Trim();
				}
			}
			return string.Empty;
		}

		// logs in from the settings page, then opens the results page with its friends leaderboard
		static void LogInAndShowTheLeaderboard()
		{
			TestGame.Run("press SETTINGS_SCREEN_ENTER", "frames 20");
			ToggleFacebook();
			Until(RewardsDone);
			TestGame.Run("press SETTINGS_SCREEN_LEAVE", "frames 10");
			cMasterManager.GetInstance().m_UIMAnager.ShowPage(cPage.ePage.RESULTS_FINAL);
			Until(() => Leaderboard().Contains("1. "));
		}

		// the leaderboard switched to the best scores ever
		static void ShowAllTime()
		{
			cLeaderboardDisplay board = UnityEngine.Object.FindObjectOfType<cLeaderboardDisplay>();
			board.m_DisplayType = cLeaderboardDisplay.eLeaderboardDisplayType.ALL_TIME_HIGHSCORES;
			board.RequestRefresh(true);
			Until(() => Leaderboard().Contains("1. "));
		}

		[Fact]
		public void LoggingInToFacebookLoadsFriendsAndGivesTheLogInRewardOnce()
		{
			string me = NewId();
			SetUser(me, "Sam Player", NewId() + ":Ana Lopez," + NewId() + ":Ben Kim", NewId() + ":Cal Dee");
			string data = TestGame.Start();
			TestGame.Run("press SETTINGS_SCREEN_ENTER", "frames 20");
			ToggleFacebook("frames 20");
			Assert.Contains("facebook button: Logging In", Game.State());

			Until(() => RewardsDone() && Revision(me) > 1 && cFacebookManager.GetInstance().HasGotListOfInvitableFriends()
				&& cSocialPlayerManager.GetInstance().GetMe().HasAvatar(eSocialType.SOCIAL_FACEBOOK));
			TestGame.Run("frames 20");
			string state = Game.State();
			Assert.Contains("facebook: logged in as Sam Player, friends 2, invitable 1", state);
			Assert.Contains("facebook button: Log Out", state);
			Assert.True(cSocialPlayerManager.GetInstance().GetMe().HasAvatar(eSocialType.SOCIAL_FACEBOOK));
			Assert.Equal(1, Keys);
			Dictionary<string, object> doc = Document(me);
			Assert.Equal(1L, ((Dictionary<string, object>)doc["gamedata"])["rewards"]);
			Assert.Empty((Dictionary<string, object>)doc["social_services"]);
			Game.Quit();

			// the next start on this device: the kept log-in comes back, the reward does not
			TestGame.Start(data);
			Until(RewardsDone);
			Assert.Contains("facebook: logged in as Sam Player, friends 2", Game.State());
			Assert.Equal(1, Keys);
		}

		[Fact]
		public void ProgressUploadedFromOneDeviceComesBackOnAFreshDeviceForTheSameUser()
		{
			string me = NewId();
			SetUser(me, "Sam Player");
			TestGame.Start();
			// the sound goes off, then the player logs in: the log-in reward is saved and uploaded with it
			TestGame.Run("press SETTINGS_SCREEN_ENTER", "frames 20", "press TOGGLE_SOUND_AND_SFX");
			ToggleFacebook();
			Until(() => RewardsDone() && Revision(me) > 1);
			Assert.Equal(1, Keys);
			Game.Quit();

			TestGame.Start();
			Assert.False(SoundOff);
			Assert.Equal(0, Keys);
			TestGame.Run("press SETTINGS_SCREEN_ENTER", "frames 20");
			ToggleFacebook();
			Until(RewardsDone);
			Assert.True(SoundOff);
			Assert.Equal(1, Keys);
		}

		[Fact]
		public void ARemoteStoreThatFailsItsChecksumIsNotTakenAndItsNewerVersionIsNotAdopted()
		{
			string me = NewId();
			SetUser(me, "Sam Player");
			TestGame.Start();
			FFSyncStore.Put(me, "{\"store\":{\"sd_v\":\"50\",\"balances\":\"[1]" + new ElneRex.SimplerAES().Encrypt("{\"currency_keys\":5}") + "\"}}");
			TestGame.Run("press SETTINGS_SCREEN_ENTER", "frames 20");
			ToggleFacebook();
			Until(() => RewardsDone() && Revision(me) > 2);
			// only the log-in reward; the local save version stays below the remote one, so the device that holds that
			// progress still wins the next sync
			Assert.Equal(1, Keys);
			Assert.True(ElneRex.SaveData.cSaveDataManager.GetInstance().GetSaveDataVersion() < 50);
		}

		[Fact]
		public void ARefreshWhoseReplyIsNotAJsonObjectLeavesTheDatabaseFreeForTheNextRequest()
		{
			string me = NewId();
			SetUser(me, "Sam Player");
			TestGame.Start();
			TestGame.Run("press SETTINGS_SCREEN_ENTER", "frames 20");
			ToggleFacebook();
			Until(() => RewardsDone() && Revision(me) > 1);
			TestGame.Run("frames 5");
			cFFDatabaseController database = cFFDatabaseController.GetInstance();
			database.m_DatabaseLoginServer = LocalServer.Authority + "/fb/1/picture";
			database.RequestMyData();
			Assert.True(database.IsBusy());
			Until(() => !database.IsBusy());
			Assert.False(database.IsBusy());

			// and the friends' documents still come
			database.RefreshDataRequest(true);
			Until(() => !database.IsBusy());
			Assert.False(database.IsBusy());
		}

		[Fact]
		public void AnotherAccountOnTheDeviceRaisesTheConflictAndTheChoiceIsHonoured()
		{
			string other = NewId();
			SetUser(other, "Bea Other");
			TestGame.Start();
			TestGame.Run("press SETTINGS_SCREEN_ENTER", "frames 20", "press TOGGLE_SOUND_AND_SFX");
			ToggleFacebook();
			Until(() => RewardsDone() && Revision(other) > 1);
			Game.Quit();

			SetUser(NewId(), "Sam Player");
			TestGame.Start();
			TestGame.Run("press SETTINGS_SCREEN_ENTER", "frames 20");
			ToggleFacebook();
			Until(RewardsDone);
			ToggleFacebook("frames 20");
			SetUser(other, "Bea Other");
			ToggleFacebook();
			Until(DatabaseLoggedIn);
			Assert.True(cFacebookManager.GetInstance().IsWaitingForConflictResolution());

			// cancelled: logged out, and the other account's data is not applied
			TestGame.Run("click cFacebookManager.PlayerConflict_Cancel", "seconds 3");
			Assert.Contains("facebook: logged out", Game.State());
			Assert.False(SoundOff);

			ToggleFacebook();
			Until(DatabaseLoggedIn);
			Assert.True(cFacebookManager.GetInstance().IsWaitingForConflictResolution());
			TestGame.Run("click cFacebookManager.PlayerConflict_Continue");
			Until(() => SoundOff);
			Assert.Contains("facebook: logged in as Bea Other", Game.State());
			Assert.True(SoundOff);
		}

		[Fact]
		public void TheFriendsLeaderboardShowsThisWeeksScoresFromTheServerWithThePlayersRow()
		{
			string me = NewId(), ana = NewId(), ben = NewId(), dan = NewId();
			SetUser(me, "Sam Player", ana + ":Ana Lopez," + ben + ":Ben Kim," + dan + ":Dan Newman");
			TestGame.Start();
			Uploaded(ana, 3, 3);
			Uploaded(ben, 1, 1);
			Uploaded(me, 2, 2);
			LogInAndShowTheLeaderboard();
			Assert.Equal("leaderboard (WEEKLY_SCORES): 1. Ana 3, 2. Me 2, 3. Ben 1, 4. Dan 0", Leaderboard());

			// the board scrolls down to the player's row, the second of four (a vertical position of 1 is the top)
			TestGame.Run("seconds 2");
			Assert.Equal(0.75, UnityEngine.Object.FindObjectOfType<cLeaderboardDisplay>().GetComponent<UnityEngine.UI.ScrollRect>().verticalNormalizedPosition, 3);
		}

		[Fact]
		public void LastWeeksResultsHoldEveryFriendWhoPlayedLastWeek()
		{
			string me = NewId(), ana = NewId();
			SetUser(me, "Sam Player", ana + ":Ana Lopez");
			TestGame.Start();
			Uploaded(ana, 5, 5, 1);
			Uploaded(me, 2, 2, 1);
			TestGame.Run("press SETTINGS_SCREEN_ENTER", "frames 20");
			ToggleFacebook();
			Until(RewardsDone);
			cSocialPlayerManager players = cSocialPlayerManager.GetInstance();
			Until(() => !players.ShouldProcessWeeklyLeaderboards());
			// Ana's 5 came before the player's 2
			Assert.True(players.GetMyPositionForPreviousWeek("Main", 0, out int position));
			Assert.Equal(1, position);
		}

		[Fact]
		public void LeaderboardSortRules()
		{
			string me = NewId(), ana = NewId(), ben = NewId();
			SetUser(me, "Sam Player", ana + ":Ana Lopez," + ben + ":Ben Kim");
			TestGame.Start();
			Uploaded(ana, 2, 9);
			Uploaded(ben, 5, 5, 1);
			Uploaded(me, 2, 3);
			LogInAndShowTheLeaderboard();
			// this week: a tie puts the player first; a score from an older week counts nothing now
			Assert.Equal("leaderboard (WEEKLY_SCORES): 1. Me 2, 2. Ana 2, 3. Ben 0", Leaderboard());

			// all time: the best scores ever
			ShowAllTime();
			Assert.Equal("leaderboard (ALL_TIME_HIGHSCORES): 1. Ana 9, 2. Ben 5, 3. Me 3", Leaderboard());

			// the older highscore sort orders the same list
			cSocialPlayerManager players = cSocialPlayerManager.GetInstance();
			cSocialPlayer mine = players.GetMe(), anas = players.GetSocialPlayerWithID(ana), bens = players.GetSocialPlayerWithID(ben);
			players.SortListByScore("Main");
			players.SortListByScore_Highscore("Main");
			Assert.Same(anas, players.GetPlayerAtIndexForSocialService(0, eSocialType.SOCIAL_FACEBOOK));

			// ties, this week's and all time: the player goes first or last, from either side of the comparison; two others
			// are equal
			bens.ForceScoreUpdate(2, "Main");
			foreach (cSocialPlayer p in new[] { mine, anas, bens })
			{
				p.ForceHighScoreUpdate(9, "Main");
			}
			foreach (bool weekly in new[] { true, false })
			{
				IComparer<cSocialPlayer> first = weekly ? cSocialPlayer.SortByLeaderboardScore("Main") : cSocialPlayer.SortByAllTimeHighscore("Main");
				IComparer<cSocialPlayer> last = weekly ? cSocialPlayer.SortByLeaderboardScore("Main", 0, cSocialPlayerManager.eEqualResult.ME_LAST) : cSocialPlayer.SortByAllTimeHighscore("Main", cSocialPlayerManager.eEqualResult.ME_LAST);
				Assert.Equal(new[] { -1, 1, 1, -1, 0, 0 }, new[] { first.Compare(mine, anas), first.Compare(anas, mine), last.Compare(mine, anas), last.Compare(anas, mine), first.Compare(anas, bens), last.Compare(bens, anas) });
			}

			// a native rank is kept once known, then only a better one; a Soomla id goes to the account it names
			Assert.Equal(cSocialPlayerManager.eSetScoreResult.HIGHSCORE_UPDATED, anas.SetHighscore(9, "Main", -1, 4));
			Assert.Equal(cSocialPlayerManager.eSetScoreResult.NO_CHANGE, anas.SetHighscore(9, "Main", -1, 6));
			anas.AddSoomlaUID(ana, "soomla-ana");
			Assert.Equal("soomla-ana", anas.GetPlayerDataForID(ana).SoomlaUID);
		}

		[Fact]
		public void FriendsDocumentsWithKeyedScoresAndHighscoresReachTheLeaderboards()
		{
			string me = NewId(), ana = NewId();
			SetUser(me, "Sam Player", ana + ":Ana Lopez");
			TestGame.Start();
			Uploaded(ana, 3, 3);
			Uploaded(me, 1, 1);
			// Ana's document keeps this week's score and her best under the leaderboard's name, the player's his week's
			Dictionary<string, object> docs = (Dictionary<string, object>)typeof(FFSyncStore).GetField("s_Docs", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			Dictionary<string, object> doc = (Dictionary<string, object>)docs[ana];
			doc["scores"] = new List<object> { new Dictionary<string, object> { { "Main", 4L } } };
			doc["highscores"] = new Dictionary<string, object> { { "Main", 9L } };
			((Dictionary<string, object>)docs[me])["scores"] = new List<object> { new Dictionary<string, object> { { "Main", 2L } } };
			LogInAndShowTheLeaderboard();
			Assert.Equal("leaderboard (WEEKLY_SCORES): 1. Ana 4, 2. Me 2", Leaderboard());

			ShowAllTime();
			Assert.Equal("leaderboard (ALL_TIME_HIGHSCORES): 1. Ana 9, 2. Me 2", Leaderboard());
		}

		[Fact]
		public void GooglePlaySignInArrivesFromThePluginAndSignsThePlayerIn()
		{
			TestGame.Start();
			TestGame.Run("press SETTINGS_SCREEN_ENTER", "frames 40");
			Assert.Contains("google play button: Sign In", Game.State());

			TestGame.Run("press NATIVE_SERVICE_LOGIN", "message GoogleServicesManager onAuthenticationSuccess g-4242,Sam Player,", "frames 40");
			string state = Game.State();
			Assert.Contains("google play: signed in as Sam Player", state);
			Assert.Contains("google play button: Sign Out", state);
			Assert.Equal("g-4242", cSocialPlayerManager.GetInstance().GetMe().GetId(eSocialType.SOCIAL_NATIVE));

			TestGame.Run("message GoogleServicesManager onAuthenticationFailed x", "frames 40");
			Assert.Contains("google play button: Sign In", Game.State());
		}
	}
}
