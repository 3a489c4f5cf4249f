using System;
using System.Linq;
using FutbolFury.Host;
using UnityEngine;
using Xunit;

namespace FutbolFury.Tests
{
	// The timed free gift: its timer (saved; intervals from remote data), the gift screen, the weighted draw, the cap of
	// 3 keys.
	public class FreeGiftTests
	{
		static cFreeGiftManager Gift { get { return cMasterManager.GetInstance().m_FreeGiftManager; } }

		static int Keys { get { return cMasterManager.GetInstance().m_StoreManager.GetItemBalance("currency_keys"); } }

		// game time passes a second a frame (the timer counts Time.deltaTime), then one frame at normal speed lets the
		// title screen catch up
		static void Wait(int gameSeconds)
		{
			Time.timeScale = Game.FramesPerSecond;
			Game.Frames(gameSeconds);
			Time.timeScale = 1f;
			Game.Frames(1);
		}

		// opens the gift on the title screen and plays the screen to its end; returns the most key icons shown before
		// the prize reached the balance
		static int OpenGift(cFreeGiftScreen screen)
		{
			int before = Keys, most = 0;
			TestGame.Run("press FREE_GIFT_ENTER", "frames 30", "tap");
			for (int i = 0; i < 150; i++)
			{
				Game.Frames(1);
				if (Keys == before)
				{
					most = Math.Max(most, screen.m_KeyDisplay.m_KeyIcons.Count(k => k.activeSelf));
				}
			}
			return most;
		}

		static cFreeGiftScreen Screen()
		{
			return EngineLoop.AllObjects.Select(o => o.GetComponent<cFreeGiftScreen>()).Single(s => s != null);
		}

		[Fact]
		public void AGiftDueOpensFromTheTitleScreenAndItsKeysReachTheBalance()
		{
			TestGame.Start();
			cFreeGiftScreen screen = Screen();
			Wait(300);
			Assert.True(Gift.IsFreeGiftReady());

			// the first gift is the scene's forced prize, three keys; the counter counts each key as it arrives
			Assert.Equal(2, OpenGift(screen));
			Assert.Equal(cGameManager.eState.FREE_GIFT_DISPLAY, Game.GameState);
			Assert.Equal("You've won 3 Keys!", screen.m_RewardText.text);
			Assert.Equal(3, Keys);
			Assert.False(Gift.IsFreeGiftReady());

			// with three keys, leaving goes to the locker
			TestGame.Run("press FREE_GIFT_LEAVE", "frames 30");
			Assert.Equal(cGameManager.eState.LOCKER_SCREEN_DISPLAY_TITLE_SCREEN, Game.GameState);
			Assert.Equal(new[] { cPage.ePage.LOCKER_SCREEN }, Game.OpenPages());
		}

		[Fact]
		public void ASecondGiftOfSeveralKeysInOneSessionReachesTheBalanceAndShowsTheNextButton()
		{
			// as remote data would: the next gift 40 s after the first, and only two keys to draw
			TestGame.Start();
			Gift.m_FreeGiftTimeIntervals[0] = 40;
			Gift.m_FreeGiftItems[0].m_Weighting = Gift.m_FreeGiftItems[2].m_Weighting = 0;
			cFreeGiftScreen screen = Screen();
			Wait(300);
			OpenGift(screen);
			cMasterManager.GetInstance().m_StoreManager.TakeItem("currency_keys", 3);
			TestGame.Run("press FREE_GIFT_LEAVE", "seconds 1", "if ALLOW_NOTIFICATIONS_SCREEN press ALLOW_NOTIFICATIONS_LATER", "seconds 1");

			// the keys fly out of the box again and reach the balance
			Wait(40);
			OpenGift(screen);
			Assert.Equal("You've won 2 Keys!", screen.m_RewardText.text);
			Assert.Equal(2, Keys);
			Assert.True(screen.m_NextButton.activeSelf);
		}

		[Fact]
		public void TheGiftIsNotReadyBeforeItsSavedTimerRunsOutAndTheIntervalsComeFromRemoteData()
		{
			string data = TestGame.Start();
			Wait(Gift.GetTimeTillNextFreeGift(false) - 1);
			Assert.False(Gift.IsFreeGiftReady());
			TestGame.Run("press FREE_GIFT_ENTER");
			Assert.Equal(cGameManager.eState.TITLE_SCREEN_MENU, Game.GameState);
			Wait(2);
			Assert.True(Gift.IsFreeGiftReady());
			OpenGift(Screen());

			// the timer is kept in the save: a new start goes on counting from when the gift was given
			Game.Quit();
			TestGame.Start(data);
			Assert.False(Gift.IsFreeGiftReady());
			Assert.InRange(Gift.GetTimeTillNextFreeGift(false), 240, 300);
			Wait(300);
			Assert.True(Gift.IsFreeGiftReady());

			// the second gift's interval is the remote one (3600 s; the scene says 1800), on this later start too
			OpenGift(Screen());
			Assert.InRange(Gift.GetTimeTillNextFreeGift(false), 3590, 3600);
		}

		[Fact]
		public void TheFirstGiftIsTheForcedOneAndLaterOnesAreDrawnByTheRemoteWeights()
		{
			TestGame.Start();
			string id;
			int amount;
			Gift.GetAndAwardFreeGift(out id, out amount, false);
			Assert.Equal(("currency_keys", 3), (id, amount));

			// once a gift has been given, the prize is drawn over the table (remote weights 60/30/10 for 1/2/3 keys)
			Gift.MarkGiftAsCollected();
			var counts = new int[4];
			for (int i = 0; i < 6000; i++)
			{
				Gift.GetAndAwardFreeGift(out id, out amount, false);
				counts[amount]++;
			}
			Assert.Equal(0, Keys);
			Assert.Equal(0, counts[0]);
			Assert.InRange(counts[1], 3450, 3750);
			Assert.InRange(counts[2], 1680, 1920);
			Assert.InRange(counts[3], 520, 680);
		}

		[Theory]
		[InlineData(2, "You've won 1 Key!")]
		[InlineData(3, "You've won 0 Keys!")]
		public void TheGiftNeverTakesTheKeysAboveThree(int owned, string text)
		{
			TestGame.Start();
			TestGame.Run("press SETTINGS_SCREEN_ENTER", "frames 30");
			for (int i = 0; i < owned; i++)
			{
				TestGame.Run("click cGiveKeys.GiveKey");
			}
			TestGame.Run("press SETTINGS_SCREEN_LEAVE", "frames 30");
			cFreeGiftScreen screen = Screen();
			Wait(300);
			OpenGift(screen);
			Assert.Equal(text, screen.m_RewardText.text);
			Assert.Equal(3, Keys);
			Assert.Equal(3 - owned, screen.m_Keys.Count(k => k.gameObject.activeSelf));
		}
	}
}
