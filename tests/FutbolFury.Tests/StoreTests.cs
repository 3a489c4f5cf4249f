using System.Collections.Generic;
using ElneRex.Store;
using FutbolFury.Host;
using Soomla.Store;
using Xunit;

namespace FutbolFury.Tests
{
	// The store through the start's scene: keys, the locker, character select, pitch select, remove ads, restore.
	public class StoreTests
	{
		static cMasterManager Master { get { return cMasterManager.GetInstance(); } }
		static cPeltaZaManager Store { get { return Master.m_StoreManager; } }
		static cCharacterManager Characters { get { return Master.m_CharacterManager; } }
		static cPitchManager Pitches { get { return Master.m_PitchManager; } }
		static int Keys { get { return Store.GetItemBalance(PeltaZa.KEYS_CURRENCY_ITEM_ID); } }

		// the locker doors' screen points, in the order of cLockerManager.m_Lockers
		static readonly string[] s_Doors = { "240 1160", "540 1160", "840 1160", "240 760", "540 760", "840 760" };

		static T Shown<T>() where T : UnityEngine.Object
		{
			return UnityEngine.Object.FindObjectOfType<T>();
		}

		static void GiveKeys(int keys)
		{
			Store.GiveItemForFree(PeltaZa.KEYS_CURRENCY_ITEM_ID, keys, "test");
		}

		// the locker opened as the free gift's next button (or a won round) opens it, once its shuffle is over
		static cLockerManager OpenLocker()
		{
			Master.m_GameManager.StartState(cGameManager.eState.LOCKER_SCREEN_DISPLAY_TITLE_SCREEN);
			TestGame.Run("seconds 10");
			cLockerManager locker = Shown<cLockerManager>();
			Assert.True(locker.PlayerCanTouch());
			return locker;
		}

		static void TapDoor(int door)
		{
			TestGame.Run("tap " + s_Doors[door], "seconds 1");
		}

		// the doors that hold a team's helmet
		static List<int> DoorsOf(cLockerManager locker, cCharacterManager.cCharacterItem team)
		{
			var doors = new List<int>();
			for (int i = 0; i < locker.m_Lockers.Length; i++)
			{
				if (locker.m_Lockers[i].GetLockerContents() == team)
				{
					doors.Add(i);
				}
			}
			return doors;
		}

		// the first `count` teams the player does not own yet, given as the store gives a won team
		static void GiveTeams(int count)
		{
			foreach (cCharacterManager.cCharacterItem team in Characters.m_Characters)
			{
				if (count > 0 && Store.GetItemBalance(team.m_SoomlaID) == 0)
				{
					Store.GiveItemForFreeIfNotOwned(team.m_SoomlaID, "test");
					count--;
				}
			}
		}

		[Fact]
		public void TheLockerTakesAKeyADoorAndThreeHelmetsOfATeamWinIt()
		{
			TestGame.Start();
			GiveKeys(5);
			cLockerManager locker = OpenLocker();
			Assert.Equal(3, Keys);

			TapDoor(0);
			Assert.True(locker.m_Lockers[0].IsLockerOpen());
			Assert.Equal(2, Keys);
			Assert.Equal("Choose 2 lockers", locker.m_NumLockers.text);
			Assert.Equal(new[] { true, true, false }, System.Array.ConvertAll(Shown<cKeyDisplay>().m_KeyIcons, k => k.activeSelf));
			TapDoor(1);
			TapDoor(5);

			// the first play is fixed so that three doors win
			cCharacterManager.cCharacterItem won = locker.GetMostProminentTeam();
			Assert.Equal(new List<int> { 0, 1, 5 }, DoorsOf(locker, won).FindAll(d => locker.m_Lockers[d].IsLockerOpen()));
			Assert.Equal(0, Keys);
			Assert.Equal(1, Store.GetItemBalance(won.m_SoomlaID));
			Assert.Equal("You've won!", locker.m_NumLockers.text);
			Assert.Contains(cPage.ePage.SHARE_CHARACTER_UNLOCK, Game.OpenPages());
			Assert.Equal(Store.GetItemName(won.m_SoomlaID), Shown<cCharacterUnlockedScreen>().m_TeamName.text);

			TestGame.Run("press SHARE_CHARACTER_LEAVE", "seconds 1");
			Assert.DoesNotContain(cPage.ePage.LOCKER_SCREEN, Game.OpenPages());
			Assert.Equal("0", Shown<cItemBalanceDisplay>().m_Text.text);
		}

		[Fact]
		public void ADoorWithNoKeyStaysShutAndTheNextKeyOpensIt()
		{
			TestGame.Start();
			GiveKeys(3);
			cLockerManager locker = OpenLocker();
			Store.TakeItem(PeltaZa.KEYS_CURRENCY_ITEM_ID, 3);

			TapDoor(2);
			Assert.False(locker.m_Lockers[2].IsLockerOpen());
			Assert.Equal(0, Keys);
			Assert.False(Characters.IsWaitingForPurchaseToComplete());

			GiveKeys(1);
			TapDoor(2);
			Assert.True(locker.m_Lockers[2].IsLockerOpen());
			Assert.Equal(0, Keys);
		}

		[Fact]
		public void AMixedThreeWinsNothingAndOffersAKeyForAVideoWhileThreeHelmetsOfATeamWinIt()
		{
			TestGame.Start();
			// played before, a video watched there: no result is fixed any more
			cSaveDataComponent_Player.cSaveDataPlayer save = Master.m_PlayerSave.GetSaveData();
			save.SetPlayerSetting(cSaveDataComponent_Player.ePlayerSettings.PLAYER_HAS_PLAYED_LOCKER_SCREEN, true);
			save.SetPlayerSetting(cSaveDataComponent_Player.ePlayerSettings.PLAYER_HAS_WATCHED_VIDEO_ON_LOCKER_SCREEN, true);
			GiveKeys(3);
			cLockerManager locker = OpenLocker();
			cCharacterManager.cCharacterItem teamA = locker.m_Lockers[0].GetLockerContents();
			List<int> doorsA = DoorsOf(locker, teamA);
			int doorB = System.Array.FindIndex(locker.m_Lockers, l => l.GetLockerContents() != teamA);
			cCharacterManager.cCharacterItem teamB = locker.m_Lockers[doorB].GetLockerContents();
			TapDoor(doorsA[0]);
			TapDoor(doorsA[1]);
			TapDoor(doorB);
			Assert.Equal(0, Store.GetItemBalance(teamA.m_SoomlaID));
			Assert.Equal(0, Store.GetItemBalance(teamB.m_SoomlaID));
			Assert.Equal(locker.m_LostText, locker.m_TitleText.text);
			Assert.True(locker.m_FailedObject.activeSelf);
			Assert.False(locker.m_SuccessObject.activeSelf);
			Assert.False(locker.PlayerCanTouch());
			TestGame.Run("press LOCKER_SCREEN_LEAVE", "seconds 1");

			GiveKeys(3);
			locker = OpenLocker();
			teamA = locker.m_Lockers[0].GetLockerContents();
			foreach (int door in DoorsOf(locker, teamA).GetRange(0, 3))
			{
				TapDoor(door);
			}
			Assert.Equal(1, Store.GetItemBalance(teamA.m_SoomlaID));
			Assert.Equal(locker.m_WonText, locker.m_TitleText.text);
			Assert.True(locker.m_SuccessObject.activeSelf);
			Assert.Contains(cPage.ePage.SHARE_CHARACTER_UNLOCK, Game.OpenPages());
		}

		[Fact]
		public void CharacterSelectOpensOnANewTeamAndEquipsItOnceTheChangeIsConfirmed()
		{
			TestGame.Start();
			cCharacterManager.cCharacterItem rookie = Characters.m_Characters[0], team = Characters.m_Characters[2];
			Store.GiveItemForFreeIfNotOwned(team.m_SoomlaID, "test");
			cSaveDataComponent_Player.cSaveDataPlayer save = Master.m_PlayerSave.GetSaveData();
			save.SaveTournamentState(cTournamentManager.eRound.SEMI_FINAL);

			TestGame.Run("press CHARACTER_SELECT_ENTER", "seconds 1");
			cCharacterSelectScreen screen = Shown<cCharacterSelectScreen>();
			Assert.Equal(2, screen.GetCurrentCharacter());
			Assert.True(screen.m_SelectButton.activeSelf);
			TestGame.Run("click cCharacterSelectScreen.MoveToPreviousCharacter", "seconds 2");
			Assert.Equal(1, screen.GetCurrentCharacter());
			Assert.True(screen.m_PurchaseButton.activeSelf);
			Assert.False(screen.m_SelectButton.activeSelf);

			// mid-tournament, a change of team asks first: cancelled, nothing changes
			TestGame.Run("click cCharacterSelectScreen.MoveToNextCharacter", "seconds 2", "click cCharacterSelectScreen.EquipCharacter", "seconds 1");
			Assert.Contains(cPage.ePage.CHANGE_CHARACTER_SURE, Game.OpenPages());
			TestGame.Run("press CHANGE_CHARACTER_CANCEL", "seconds 1");
			Assert.Same(rookie, Characters.GetEquippedCharacter());
			Assert.Equal(cTournamentManager.eRound.SEMI_FINAL, save.GetCurrentRound());
			Assert.Equal(cGameManager.eState.TITLE_SCREEN_MENU, Game.GameState);

			// confirmed, the team is equipped and the tournament ends
			TestGame.Run("press CHARACTER_SELECT_ENTER", "seconds 1", "click cCharacterSelectScreen.MoveToNextCharacter",
				"click cCharacterSelectScreen.MoveToNextCharacter", "seconds 2", "click cCharacterSelectScreen.EquipCharacter", "seconds 1", "press CHANGE_CHARACTER_CONFIRM", "seconds 1");
			Assert.Same(team, Characters.GetEquippedCharacter());
			Assert.Equal(team.m_SoomlaID, Store.GetEquippedItem("Characters"));
			Assert.Equal(cTournamentManager.eRound.NONE, save.GetCurrentRound());
			Assert.DoesNotContain(cPage.ePage.CHARACTER_SELECT, Game.OpenPages());
		}

		[Fact]
		public void PitchSelectUnlocksAPitchForFiveTeamsMarksItNewAndEquipsIt()
		{
			TestGame.Start();
			GiveTeams(4);
			cPitchManager.cPitch indoor = Pitches.m_Pitches[1];
			UnityEngine.GameObject marker = Shown<cNewPitchExclamation>().m_ExclamationMarker;
			Assert.False(marker.activeSelf);

			TestGame.Run("press PITCH_SELECT_ENTER", "seconds 1");
			Assert.Equal(1, Store.GetItemBalance(indoor.m_SoomlaID));
			Assert.Equal(0, Store.GetItemBalance(Pitches.m_Pitches[2].m_SoomlaID));
			Assert.Equal(0, Shown<cPitchSelectScreen>().GetCurrentPitch());
			TestGame.Run("press PITCH_SELECT_LEAVE", "seconds 1");
			Assert.True(marker.activeSelf);

			TestGame.Run("press PITCH_SELECT_ENTER", "seconds 1", "click cPitchSelectScreen.MoveToNextPitch", "seconds 2", "click cPitchSelectScreen.EquipPitch",
				"press PITCH_SELECT_LEAVE", "seconds 1");
			Assert.Same(indoor, Pitches.m_EquippedPitch);
			Assert.Equal(indoor.m_SoomlaID, Store.GetEquippedItem("Pitches"));
			Assert.False(marker.activeSelf);
		}

		[Fact]
		public void PitchesUnlockAtTheirCountOfOwnedTeamsAndALockedOneIsNotEquipped()
		{
			TestGame.Start();
			GiveTeams(3);
			Assert.Equal(1, Pitches.GetNumUnlockedPitches());
			Pitches.EquipPitch(Pitches.m_Pitches[1].m_SoomlaID);
			Assert.Same(Pitches.m_Pitches[0], Pitches.m_EquippedPitch);

			GiveTeams(6);
			Assert.Equal(3, Pitches.GetNumUnlockedPitches());
			Assert.Equal(1, Store.GetItemBalance(Pitches.m_Pitches[2].m_SoomlaID));
			Assert.Equal(0, Store.GetItemBalance(Pitches.m_Pitches[3].m_SoomlaID));
		}

		[Fact]
		public void UnpaidPurchasesLeaveTheirItemsLockedAndTheGameGoesOn()
		{
			TestGame.Start();
			cCharacterManager.cCharacterItem team = Characters.m_Characters[1];
			TestGame.Run("press CHARACTER_SELECT_ENTER", "seconds 1", "click cCharacterSelectScreen.MoveToNextCharacter", "seconds 2",
				"click cCharacterSelectScreen.PurchaseCharacter", "seconds 1");
			cCharacterSelectScreen screen = Shown<cCharacterSelectScreen>();
			Assert.Equal(0, Store.GetItemBalance(team.m_SoomlaID));
			Assert.False(team.m_Unlocked);
			Assert.False(Characters.IsWaitingForPurchaseToComplete());
			Assert.True(screen.m_PurchaseButton.activeSelf);
			Assert.DoesNotContain(cPage.ePage.SHARE_CHARACTER_UNLOCK, Game.OpenPages());
			TestGame.Run("press CHARACTER_SELECT_LEAVE", "seconds 1");
			Assert.Equal(cGameManager.eState.TITLE_SCREEN_MENU, Game.GameState);

			// the remove-ads offer the game shows between tournaments, once a match has been played
			Master.m_PlayerSave.IncreaseRunStat(cSaveDataComponent_Player.eStats.MATCHES_PLAYED, 1);
			Master.m_PlayerSave.CommitRunStatsToSaveData();
			Master.m_GameManager.StartState(cGameManager.eState.SHOWING_ADS);
			TestGame.Run("seconds 1", "click cRemoveAdsPurchase.PurchaseItem", "seconds 1");
			Assert.Equal(0, Store.GetItemBalance(PeltaZa.REMOVE_ADVERTS_01_ITEM_ID));
			Assert.False(Characters.IsWaitingForPurchaseToComplete());
			Assert.True(Master.ShouldShowAdverts());
			Assert.Contains(cPage.ePage.SHOW_ADS, Game.OpenPages());
			TestGame.Run("press CLOSE_ADS", "seconds 1");
			Assert.Equal(cGameManager.eState.TITLE_SCREEN_MENU, Game.GameState);

			// the team a match's results suggest
			Master.m_UIMAnager.ShowPage(cPage.ePage.RESULTS_FINAL);
			TestGame.Run("seconds 1");
			cSuggestedPurchase suggestion = Shown<cSuggestedPurchase>();
			cCharacterManager.cCharacterItem suggested = System.Array.Find(Characters.m_Characters, c => Store.GetItemName(c.m_SoomlaID) == suggestion.m_ItemName.text);
			Assert.Equal(0, Store.GetItemBalance(suggested.m_SoomlaID));
			TestGame.Run("click cSuggestedPurchase.PurchaseItem", "seconds 1");
			Assert.Equal(0, Store.GetItemBalance(suggested.m_SoomlaID));
			Assert.False(Characters.IsWaitingForPurchaseToComplete());
			Assert.True(suggestion.m_BuyButton.activeSelf);
			Assert.False(suggestion.m_OwnedButton.activeSelf);
			Master.m_UIMAnager.HidePage(cPage.ePage.RESULTS_FINAL);

			// restoring finds nothing bought
			TestGame.Run("press SETTINGS_SCREEN_ENTER", "seconds 1", "press RESTORE_PURCHASES", "seconds 1");
			Assert.Equal(0, Store.GetItemBalance(PeltaZa.REMOVE_ADVERTS_01_ITEM_ID));
			Assert.Equal(0, Store.GetItemBalance(team.m_SoomlaID));
			Assert.Contains(cPage.ePage.SETTINGS_SCREEN, Game.OpenPages());
		}

		[Fact]
		public void APaidPurchaseUnlocksTheTeamAndShowsIt()
		{
			TestGame.Start();
			cCharacterManager.cCharacterItem team = Characters.m_Characters[1];
			TestGame.Run("press CHARACTER_SELECT_ENTER", "seconds 1", "click cCharacterSelectScreen.MoveToNextCharacter", "seconds 2");
			SoomlaStore.BillingPaid = true;
			try
			{
				TestGame.Run("click cCharacterSelectScreen.PurchaseCharacter", "seconds 1");
			}
			finally
			{
				SoomlaStore.BillingPaid = false;
			}
			Assert.Equal(1, Store.GetItemBalance(team.m_SoomlaID));
			Assert.True(team.m_Unlocked);
			Assert.False(Characters.IsWaitingForPurchaseToComplete());
			Assert.True(Shown<cCharacterSelectScreen>().m_SelectButton.activeSelf);
			Assert.Contains(cPage.ePage.SHARE_CHARACTER_UNLOCK, Game.OpenPages());
			Assert.Equal(Store.GetItemName(team.m_SoomlaID), Shown<cCharacterUnlockedScreen>().m_TeamName.text);
		}
	}
}
