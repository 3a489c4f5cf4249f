// Not part of the game: MainScene's UI. A canvas with cUIManager and one cPage per cPage.ePage; each page's first child
// is its content (shown and hidden by cPage), holding the page's own components and a cButton for each button the page
// has (a UI Button whose click calls cButton.ButtonPressed). Other clicks are wired to the components' public methods
// (the start's `click` command calls them). Each page's Animator plays its transitions as the page's clips would:
// "TransitionIn" then the static-on state (cPageStaticOn), "TransitionOut" then the static-off state (cPageStaticOff).
//
// Layout: the canvas fills the 1080 x 1920 screen, its centre at the screen's centre; a position below is an offset
// from its parent's centre in pixels (screen point = (540 + x, 960 + y) for an element of the canvas or a full page).
using System;
using System.Collections.Generic;
using ElneRex;
using ElneRex.UI;
using ElneRex.ZendeNor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FutbolFury.Host
{
	public static partial class Scenes
	{
		// length of a page's transition clips, in seconds
		public const float PageTransitionTime = 0.25f;

		static readonly Dictionary<GameObject, int> s_ButtonRows = new Dictionary<GameObject, int>();

		// a UI element: `w` x `h` pixels at (x, y) from its parent's centre, or stretched over its parent when w = h = 0
		static GameObject UI(GameObject parent, string name, float x = 0f, float y = 0f, float w = 0f, float h = 0f)
		{
			GameObject go = Child(parent, name, true);
			var rt = (RectTransform)go.transform;
			if (w == 0f && h == 0f)
			{
				rt.anchorMin = Vector2.zero;
				rt.anchorMax = new Vector2(1f, 1f);
			}
			else
			{
				rt.sizeDelta = new Vector2(w, h);
			}
			rt.anchoredPosition = new Vector2(x, y);
			return go;
		}

		static TextMeshProUGUI Label(GameObject parent, string name, string text = "", float x = 0f, float y = 0f)
		{
			return Add<TextMeshProUGUI>(UI(parent, name, x, y, 600f, 100f), t => t.text = text);
		}

		static cTextUpdater TextUpdater(GameObject parent, cTextUpdater.eText type, float x = 0f, float y = 0f)
		{
			GameObject go = UI(parent, "Text_" + type, x, y, 400f, 100f);
			Add<TextMeshProUGUI>(go);
			return Add<cTextUpdater>(go, t => t.m_TextType = type);
		}

		// a button whose click calls `onClick`, placed at (x, y), or in the next free row of its parent when x = y = NaN
		static GameObject Clickable(GameObject parent, string name, UnityEngine.Events.UnityAction onClick, float x = float.NaN, float y = float.NaN)
		{
			if (float.IsNaN(x))
			{
				s_ButtonRows.TryGetValue(parent, out int row);
				s_ButtonRows[parent] = row + 1;
				x = 0f;
				y = -200f - 150f * row;
			}
			GameObject go = UI(parent, name, x, y, 300f, 120f);
			Add<Image>(go);
			Button b = Add<Button>(go);
			if (onClick != null)
			{
				b.onClick.AddListener(onClick);
			}
			return go;
		}

		static cButton Btn(GameObject parent, cButton.eButton button, bool backButton = false, float x = float.NaN, float y = float.NaN)
		{
			GameObject go = Clickable(parent, "Button_" + button, null, x, y);
			cButton b = Add<cButton>(go, c => { c.m_Button = button; c.m_RespondToBackButton = backButton; });
			go.GetComponent<Button>().onClick.AddListener(b.ButtonPressed);
			Label(go, "Label", button.ToString());
			return b;
		}

		static cTrophyDisplay[] Trophies(GameObject parent)
		{
			var trophies = new cTrophyDisplay[(int)cTournamentManager.eCup.COUNT];
			for (int i = 0; i < trophies.Length; i++)
			{
				GameObject t = UI(parent, "Trophy_" + (cTournamentManager.eCup)i, -420f + 120f * i, 300f, 100f, 150f);
				Mesh(t, Mat("Trophy"));
				trophies[i] = Add<cTrophyDisplay>(t);
			}
			return trophies;
		}

		static GameObject[] KeyIcons(GameObject parent)
		{
			var icons = new GameObject[3];
			for (int i = 0; i < icons.Length; i++)
			{
				icons[i] = UI(parent, "KeyIcon_" + i, -60f + 60f * i, 0f, 50f, 50f);
				Add<Image>(icons[i]);
			}
			return icons;
		}

		static cDisplayCharacter DisplayCharacter(GameObject parent, cDisplayCharacter.eCharacterType type, float x, float y)
		{
			GameObject go = UI(parent, "Display_" + type, x, y, 300f, 400f);
			GameObject container = UI(go, "CharacterContainer");
			TextMeshProUGUI name = Label(go, "Name", "", 0f, -250f);
			return Add<cDisplayCharacter>(go, d => { d.m_CharacterType = type; d.m_CharacterPrefabContainer = container.transform; d.m_ItemName = name; });
		}

		// one page: its object (cPage, Animator) and its content, which `build` fills
		static void Page(GameObject canvas, cPage.ePage page, Action<GameObject> build = null, StateMachineBehaviour transitionIn = null)
		{
			GameObject go = UI(canvas, "Page_" + page);
			GameObject content = UI(go, "Content");
			build?.Invoke(content);
			Animator animator = Add<Animator>(go);
			animator.AddState("TransitionIn", new Clip(PageTransitionTime, transitionIn ?? new cPageStaticOn()));
			animator.AddState("TransitionOut", new Clip(PageTransitionTime, new cPageStaticOff()));
			Add<cPage>(go, p => p.m_Page = page);
		}

		// the canvas and its pages; returns the penalty defence panel (cShootingManager's, outside the pages)
		static GameObject BuildUI(Camera uiCamera)
		{
			s_ButtonRows.Clear();
			GameObject canvas = Root("UICanvas", true);
			var rt = (RectTransform)canvas.transform;
			rt.anchorMin = Vector2.zero;
			rt.anchorMax = new Vector2(1f, 1f);
			Add<Canvas>(canvas);
			Add<cUIManager>(canvas, u => u.m_UICamera = uiCamera);

			Page(canvas, cPage.ePage.TITLE_SCREEN, TitleScreen);
			Page(canvas, cPage.ePage.RESULTS_SCREEN_SUCCESS, c => Btn(c, cButton.eButton.RESULTS_CONTINUE));
			Page(canvas, cPage.ePage.RESULTS_SCREEN_FAILED, c => Btn(c, cButton.eButton.RESULTS_RESTART));
			Page(canvas, cPage.ePage.SHOW_ADS, ShowAds);
			Page(canvas, cPage.ePage.LOCKER_SCREEN, LockerScreen);
			Page(canvas, cPage.ePage.FREE_GIFT_SCREEN, FreeGiftScreen);
			Page(canvas, cPage.ePage.RATE_ME_SCREEN, c =>
			{
				Label(c, "Title", "Enjoying Blocky Soccer? Rate us!", 0f, 300f);
				Btn(c, cButton.eButton.RATE_ME_SCREEN_OK);
				Btn(c, cButton.eButton.RATE_ME_SCREEN_LATER, true);
			});
			Page(canvas, cPage.ePage.ALLOW_NOTIFICATIONS_SCREEN, c =>
			{
				Label(c, "Title", "Get told when your free gift is ready?", 0f, 300f);
				Btn(c, cButton.eButton.ALLOW_NOTIFICATIONS_OK);
				Btn(c, cButton.eButton.ALLOW_NOTIFICATIONS_LATER, true);
			});
			Page(canvas, cPage.ePage.GAME_TEXT, GameText);
			Page(canvas, cPage.ePage.CHARACTER_SELECT, CharacterSelect);
			Page(canvas, cPage.ePage.SETTINGS_SCREEN, Settings);
			Page(canvas, cPage.ePage.CREDITS_SCREEN, c =>
			{
				GameObject roll = UI(c, "CreditsRoll", 0f, 0f, 1000f, 3000f);
				Add<cCreditsScreenPosition>(c, p => p.m_RectTransform = (RectTransform)roll.transform);
				TextMeshProUGUI version = Label(roll, "Version", "", 0f, 1400f);
				Add<cGetVersionForCredits>(version.gameObject, g => g.m_CreditsText = version);
				Btn(c, cButton.eButton.CREDITS_SCREEN_LEAVE, true);
			});
			Page(canvas, cPage.ePage.FF_MESSAGE_SCREEN, c =>
			{
				TextMeshProUGUI title = Label(c, "Title", "", 0f, 400f);
				TextMeshProUGUI body = Label(c, "Body", "", 0f, 200f);
				GameObject one = UI(c, "OneButtonLayout");
				Btn(one, cButton.eButton.FF_MESSAGE_CLOSE, true);
				GameObject two = UI(c, "TwoButtonLayout");
				Btn(two, cButton.eButton.FF_MESSAGE_OK);
				Btn(two, cButton.eButton.FF_MESSAGE_CLOSE, true);
				Add<cFFMessageScreen>(c, m => { m.m_Title = title; m.m_Body = body; m.m_OneButtonLayout = one; m.m_TwoButtonLayout = two; });
			});
			Page(canvas, cPage.ePage.CONTINUE_WITH_VIDEO, c =>
			{
				cContinueVideoAd video = Add<cContinueVideoAd>(c);
				Label(c, "Title", "Watch a video to take your shot again?", 0f, 300f);
				Btn(c, cButton.eButton.CONTINUE_WATCHING_VIDEO_OK).GetComponent<Button>().onClick.AddListener(video.AttemptToWatchVideo);
				Btn(c, cButton.eButton.CONTINUE_WATCHING_VIDEO_NO, true);
			});
			Page(canvas, cPage.ePage.TUTORIAL_MOVE, TutorialMove);
			Page(canvas, cPage.ePage.SHARE_CHARACTER_UNLOCK, c =>
			{
				TextMeshProUGUI team = Label(c, "TeamName", "", 0f, 500f);
				GameObject container = UI(c, "CharacterContainer", 0f, 100f, 400f, 600f);
				Add<cCharacterUnlockedScreen>(c, u => { u.m_TeamName = team; u.m_CharacterPrefabContainer = container.transform; });
				Btn(c, cButton.eButton.SHARE_CHARACTER_SHARE);
				Btn(c, cButton.eButton.SHARE_CHARACTER_LEAVE, true);
			});
			Page(canvas, cPage.ePage.TUTORIAL_KICK, c => Label(c, "Text", "Tap to kick"));
			Page(canvas, cPage.ePage.TUTORIAL_LOCKERS, c => Label(c, "Text", "Tap a locker to open it with a key"));
			Page(canvas, cPage.ePage.PITCH_SELECT, PitchSelect);
			Page(canvas, cPage.ePage.PITCH_UNLOCKED, c => Label(c, "Text", "New pitch unlocked!"));
			Page(canvas, cPage.ePage.VIDEO_LOADING, c => Label(c, "Text", "Loading video..."));
			Page(canvas, cPage.ePage.PENALTIES_DEFEND_PANEL);
			Page(canvas, cPage.ePage.SHOOTING);
			Page(canvas, cPage.ePage.TOURNAMENT_PRE_RUN, c =>
			{
				DisplayCharacter(c, cDisplayCharacter.eCharacterType.PLAYER_CHARACTER, -250f, 200f);
				DisplayCharacter(c, cDisplayCharacter.eCharacterType.ENEMY_CHARACTER, 250f, 200f);
				TextUpdater(c, cTextUpdater.eText.TOURNAMENT_STAGE_NAME, 0f, 600f);
				TextUpdater(c, cTextUpdater.eText.PRE_RUN_BLOCKERS, 0f, 500f);
				Btn(c, cButton.eButton.PRE_RUN_TOURNAMENT_PLAY);
				Btn(c, cButton.eButton.PRE_RUN_TOURNAMENT_BACK, true);
			});
			Page(canvas, cPage.ePage.RESULTS_ROUND_UP, c =>
			{
				TextUpdater(c, cTextUpdater.eText.ROUNDUP_SCORE_PLAYER, -150f, 300f);
				TextUpdater(c, cTextUpdater.eText.ROUNDUP_SCORE_ENEMY, 150f, 300f);
			});
			Page(canvas, cPage.ePage.RESULTS_LADDER, ResultsLadder, new cLadderStateBasedOnRound());
			Page(canvas, cPage.ePage.RESULTS_WON_THE_CUP, c =>
			{
				GameObject cup = UI(c, "WonTrophy");
				cTrophyDisplay[] t = Trophies(cup);
				Add<cWonTrophyDisplay>(cup, w =>
				{
					w.m_RookieCup = t[0]; w.m_EnglishCup = t[1]; w.m_ItalienCup = t[2]; w.m_GermanCup = t[3];
					w.m_SpanishCup = t[4]; w.m_EuropeanCup = t[5]; w.m_InternationalCup = t[6]; w.m_InvitationalCup = t[7];
				});
				TextUpdater(c, cTextUpdater.eText.TOURNAMENT_CUP_NAME, 0f, 600f);
			});
			Page(canvas, cPage.ePage.RESULTS_FINAL, ResultsFinal);
			Page(canvas, cPage.ePage.RESULTS_PENALITES, ResultsPenalties);
			Page(canvas, cPage.ePage.CHANGE_CHARACTER_SURE, c =>
			{
				Label(c, "Title", "Changing team ends your tournament. Are you sure?", 0f, 300f);
				Btn(c, cButton.eButton.CHANGE_CHARACTER_CONFIRM);
				Btn(c, cButton.eButton.CHANGE_CHARACTER_CANCEL, true);
			});
			Page(canvas, cPage.ePage.GAME_SIMULATION, GameSimulation);
			Page(canvas, cPage.ePage.END_RUN_TRANSITION, null, new cTransitionScreenSwitchGameState());
			Page(canvas, cPage.ePage.GAME_SIMULATION_QUIT_CONFIRM, c =>
			{
				Label(c, "Title", "Quit the match? You will lose this tournament.", 0f, 300f);
				Btn(c, cButton.eButton.GAME_SIMULATION_QUIT_CANCEL, true);
				Btn(c, cButton.eButton.GAME_SIMULATION_QUIT_CONFIRM);
			});
			Page(canvas, cPage.ePage.TROPHY_SCREEN, c =>
			{
				cTrophyDisplay[] t = Trophies(c);
				var won = new TextMeshProUGUI[t.Length];
				for (int i = 0; i < won.Length; i++)
				{
					won[i] = Label(t[i].gameObject, "CupsWon", "0", 0f, -100f);
				}
				Add<cTrophyCabinet>(c, cab =>
				{
					cab.m_RookieCup = t[0]; cab.m_EnglishCup = t[1]; cab.m_ItalienCup = t[2]; cab.m_GermanCup = t[3];
					cab.m_SpanishCup = t[4]; cab.m_EuropeanCup = t[5]; cab.m_InternationalCup = t[6]; cab.m_InvitationalCup = t[7];
					cab.m_RookieCupsWon = won[0]; cab.m_EnglishCupsWon = won[1]; cab.m_ItalianCupsWon = won[2]; cab.m_GermanCupsWon = won[3];
					cab.m_SpanishCupsWon = won[4]; cab.m_EuropeanCupsWon = won[5]; cab.m_InternationalCupsWon = won[6]; cab.m_InvitationalCupsWon = won[7];
				});
				Btn(c, cButton.eButton.TROPHY_CABINET_SHARE);
				Btn(c, cButton.eButton.TROPHY_CABINET_LEAVE, true);
			});
			Page(canvas, cPage.ePage.TUTORIAL_SHOOTING_DIRECTION, c => Label(c, "Text", "Tap to set the direction"));
			Page(canvas, cPage.ePage.TUTORIAL_SHOOTING_POWER, c => Label(c, "Text", "Tap to set the power"));
			Page(canvas, cPage.ePage.TUTORIAL_SPINNER, c => Label(c, "Text", "Your opponent has a chance: tap to spin"));
			Page(canvas, cPage.ePage.TUTORIAL_PENALITES, c => Label(c, "Text", "Pick where to dive"));
			Page(canvas, cPage.ePage.TUTORIAL_SPRINT, c => Label(c, "Text", "Tap to sprint"));

			// the goalkeeper's dive buttons for the opponent's penalties, one panel per direction (cShootingManager
			// shows this while the player defends)
			GameObject panel = UI(canvas, "PenaltiesDefendPanel");
			panel.SetActive(false);
			for (int i = 0; i < (int)cShootingManager.eShotDirection.COUNT; i++)
			{
				var dir = (cShootingManager.eShotDirection)i;
				cButton b = Btn(panel, cButton.eButton.DEFEND_PENALTY_TOP + i, false, dir.ToString().Contains("LEFT") ? -250f : dir.ToString().Contains("RIGHT") ? 250f : 0f, dir.ToString().StartsWith("TOP") ? 300f : -100f);
				Add<Animator>(b.gameObject);
				Add<cGoalPanel>(b.gameObject, g => g.m_ShotDirection = dir);
				Add<cPenaltiesInput>(b.gameObject, p => p.m_InputType = dir);
			}
			return panel;
		}

		static void TitleScreen(GameObject c)
		{
			TextMeshProUGUI tapFG = Label(c, "TapToPlayFG", "", 0f, -300f), tapBG = Label(c, "TapToPlayBG", "", 0f, -300f);
			TextMeshProUGUI stageFG = Label(c, "TournamentFG", "", 0f, 300f), stageBG = Label(c, "TournamentBG", "", 0f, 300f);

			GameObject characters = Btn(c, cButton.eButton.CHARACTER_SELECT_ENTER, false, -360f, -720f).gameObject;
			GameObject newCharacter = UI(characters, "NewMarker", 120f, 50f, 40f, 40f);
			Add<cNewCharacterExclamation>(characters, e => e.m_ExclamationMarker = newCharacter);
			TextMeshProUGUI unlocked = Label(characters, "NumUnlocked", "", 0f, -80f);
			Add<cDisplayNumUnlockedCharacters>(unlocked.gameObject, d => d.m_Text = unlocked);
			GameObject pitches = Btn(c, cButton.eButton.PITCH_SELECT_ENTER, false, 0f, -720f).gameObject;
			GameObject newPitch = UI(pitches, "NewMarker", 120f, 50f, 40f, 40f);
			Add<cNewPitchExclamation>(pitches, e => e.m_ExclamationMarker = newPitch);
			GameObject leaderboards = Btn(c, cButton.eButton.SHOW_LEADERBOARDS, false, 360f, -720f).gameObject;
			GameObject gift = UI(c, "FreeGift", 360f, -560f, 300f, 120f);
			GameObject giftButton = Btn(gift, cButton.eButton.FREE_GIFT_ENTER, false, 0f, 0f).gameObject;
			Add<cFreeGiftButtonDisplay>(gift, g => g.m_Button = giftButton);
			GameObject settings = Btn(c, cButton.eButton.SETTINGS_SCREEN_ENTER, false, 360f, 760f).gameObject;
			GameObject achievements = Btn(c, cButton.eButton.VIEW_ACHIEVEMENTS, false, -360f, 760f).gameObject;
			GameObject keys = Btn(c, cButton.eButton.LOCKER_SCREEN_ENTER, false, 0f, 760f).gameObject;
			GameObject[] keyIcons = KeyIcons(keys);
			Add<cKeyDisplay>(keys, k => k.m_KeyIcons = keyIcons);
			TextMeshProUGUI keyCount = Label(keys, "KeyCount", "", 0f, -80f);
			Add<ElneRex.Store.cItemBalanceDisplay>(keyCount.gameObject, d => d.m_SoomlaItemId = ElneRex.Store.PeltaZa.KEYS_CURRENCY_ITEM_ID);

			Add<cTapToPlay>(c, t =>
			{
				t.m_ButtonRect = Array.ConvertAll(new[] { characters, pitches, leaderboards, giftButton, settings, achievements, keys }, b => (RectTransform)b.transform);
				t.m_TapToPlayFG = tapFG;
				t.m_TapToPlayBG = tapBG;
				t.m_TournamentFG = stageFG;
				t.m_TournamentBG = stageBG;
			});
			Add<cBackButtonTitlePage>(c, b => b.m_CheckForActivePagesBeforeQuitting = new[]
			{
				cPage.ePage.SETTINGS_SCREEN, cPage.ePage.CREDITS_SCREEN, cPage.ePage.FREE_GIFT_SCREEN, cPage.ePage.CHARACTER_SELECT,
				cPage.ePage.PITCH_SELECT, cPage.ePage.LOCKER_SCREEN, cPage.ePage.RATE_ME_SCREEN, cPage.ePage.ALLOW_NOTIFICATIONS_SCREEN,
				cPage.ePage.FF_MESSAGE_SCREEN, cPage.ePage.SHOW_ADS, cPage.ePage.SHARE_CHARACTER_UNLOCK, cPage.ePage.CHANGE_CHARACTER_SURE,
				cPage.ePage.TROPHY_SCREEN, cPage.ePage.TOURNAMENT_PRE_RUN,
			});
		}

		static void ShowAds(GameObject c)
		{
			Label(c, "Title", "Remove adverts?", 0f, 500f);
			GameObject video = Clickable(c, "WatchVideo", null);
			TextMeshProUGUI videoText = Label(video, "Label", "");
			Add<cDisableAdsText>(video, t => t.m_DisableText = videoText);
			cDisableAdsVideo watch = Add<cDisableAdsVideo>(video);
			video.GetComponent<Button>().onClick.AddListener(watch.AttemptToWatchVideo);
			GameObject buy = Clickable(c, "RemoveAdsPurchase", null);
			TextMeshProUGUI name = Label(buy, "Name", ""), description = Label(buy, "Description", "", 0f, -60f), price = Label(buy, "Price", "", 0f, -120f);
			cRemoveAdsPurchase purchase = Add<cRemoveAdsPurchase>(buy, p =>
			{
				p.m_SoomlaItemID = ElneRex.Store.PeltaZa.REMOVE_ADVERTS_01_ITEM_ID;
				p.m_ItemName = name;
				p.m_ItemDescription = description;
				p.m_ItemPrice = price;
			});
			buy.GetComponent<Button>().onClick.AddListener(purchase.ButtonPressed);
			Btn(c, cButton.eButton.CLOSE_ADS, true);
		}

		static void LockerScreen(GameObject c)
		{
			TextMeshProUGUI title = Label(c, "Title", "", 0f, 700f);
			TextMeshProUGUI count = Label(c, "NumLockers", "", 0f, 600f);
			GameObject keys = UI(c, "Keys", 0f, 800f, 300f, 100f);
			GameObject[] keyIcons = KeyIcons(keys);
			Add<cKeyDisplay>(keys, k => k.m_KeyIcons = keyIcons);
			var keyStarts = new Transform[3];
			for (int i = 0; i < keyStarts.Length; i++)
			{
				keyStarts[i] = keyIcons[i].transform;
			}

			// six lockers: doors at screen points (240|540|840, 1160) and (240|540|840, 760)
			GameObject lockers = UI(c, "Lockers");
			Animator shuffle = Add<Animator>(lockers);
			var all = new cLocker[6];
			for (int i = 0; i < all.Length; i++)
			{
				GameObject l = UI(lockers, "Locker_" + i, -300f + 300f * (i % 3), i < 3 ? 200f : -200f, 250f, 350f);
				GameObject contents = UI(l, "Contents");
				GameObject door = UI(l, "Door", 0f, 0f, 250f, 350f);
				Add<Image>(door);
				GameObject key = UI(l, "KeyIcon", 0f, 0f, 50f, 50f);
				Add<Image>(key);
				GameObject effect = UI(l, "OpenEffect");
				ParticleSystem ps = Add<ParticleSystem>(effect);
				all[i] = Add<cLocker>(l, locker =>
				{
					locker.m_Door = (RectTransform)door.transform;
					locker.m_KeyIcon = (RectTransform)key.transform;
					locker.m_OpenEffect = ps;
					locker.m_LockerContentsContainer = contents.transform;
				});
			}
			GameObject success = UI(c, "Success");
			TextMeshProUGUI successText = Label(success, "Text");
			GameObject failed = UI(c, "Failed");
			GameObject extraKey = Clickable(failed, "WatchVideoForKey", null);
			GameObject failedAgain = UI(c, "FailedAgain");
			Label(failedAgain, "Text", "Unlucky!");
			cLockerManager manager = Add<cLockerManager>(c, m =>
			{
				m.m_Animator = shuffle;
				m.m_Lockers = all;
				m.m_TitleText = title;
				m.m_NumLockers = count;
				m.m_SuccessObject = success;
				m.m_SuccessText = successText;
				m.m_FailedObject = failed;
				m.m_FailedAgain = failedAgain;
				m.m_KeyStartPositions = keyStarts;
			});
			extraKey.GetComponent<Button>().onClick.AddListener(manager.AttemptToWatchVideo);
			Add<cShuffleEndedAnimTrigger>(lockers, t => t.m_LockerManager = manager);
			shuffle.AddState("Shuffle", new Clip(1.9f, "LockerShuffleAnimEnded"));
			Btn(c, cButton.eButton.LOCKER_SCREEN_LEAVE, true, 0f, -700f);
		}

		static void FreeGiftScreen(GameObject c)
		{
			GameObject box = UI(c, "GiftBox", 0f, 0f, 400f, 400f);
			Animator animator = Add<Animator>(box);
			GameObject tapToOpen = UI(c, "TapToOpen", 0f, -300f, 400f, 100f);
			TextMeshProUGUI reward = Label(c, "RewardText", "", 0f, 400f);
			GameObject keys = UI(c, "KeyDisplay", 0f, 700f, 300f, 100f);
			GameObject[] keyIcons = KeyIcons(keys);
			cKeyDisplay display = Add<cKeyDisplay>(keys, k => k.m_KeyIcons = keyIcons);
			var prizes = new Transform[3];
			for (int i = 0; i < prizes.Length; i++)
			{
				GameObject k = UI(c, "PrizeKey_" + i, -150f + 150f * i, 0f, 80f, 80f);
				Add<Image>(k);
				prizes[i] = k.transform;
			}
			cFreeGiftScreen screen = Add<cFreeGiftScreen>(c, s =>
			{
				s.m_Animator = animator;
				s.m_RewardText = reward;
				s.m_TapToOpen = tapToOpen;
				s.m_Keys = prizes;
				s.m_KeyDisplay = display;
				s.m_EndPosition = new Vector3(0f, 700f, 0f);
			});
			Add<cGiftAnimationTrigger>(box, t => t.m_FreeGiftScreen = screen);
			animator.AddState("OpenBox", new Pose(prizes), new Clip(1f, "AnimationComplete"));
			screen.m_NextButton = Btn(c, cButton.eButton.FREE_GIFT_LEAVE, true, 0f, -600f).gameObject;
		}

		static void GameText(GameObject c)
		{
			TextUpdater(c, cTextUpdater.eText.TOURNAMENT_PLAYER_SCORE, -150f, 850f);
			TextUpdater(c, cTextUpdater.eText.TOURNAMENT_ENEMY_SCORE, 150f, 850f);
			TextUpdater(c, cTextUpdater.eText.TIMER_TEXT, 0f, 850f);
			TextUpdater(c, cTextUpdater.eText.BLOCKERS_LEFT, 0f, 750f);
			TextUpdater(c, cTextUpdater.eText.ROUND_CHANCES_LEFT, 0f, 650f);
			GameObject keys = UI(c, "Keys", 400f, 850f, 200f, 60f);
			GameObject[] keyIcons = KeyIcons(keys);
			Add<cKeyDisplay>(keys, k => k.m_KeyIcons = keyIcons);
			Add<cDisableKeysDuringRun>(keys);
			Add<cInGameUIPlayerKit>(UI(c, "PlayerKit", -400f, 850f, 100f, 100f));
		}

		static GameObject ScrollScreen(GameObject c, out GameObject container, out RectTransform panel, out TextMeshProUGUI name, out TextMeshProUGUI count)
		{
			GameObject scroll = UI(c, "Scroll", 0f, 0f, 1080f, 800f);
			Add<ScrollRect>(scroll);
			container = UI(scroll, "Container", 0f, 0f, 1080f, 800f);
			panel = (RectTransform)UI(c, "Panel", 0f, 0f, 600f, 800f).transform;
			name = Label(c, "Name", "", 0f, 500f);
			count = Label(c, "Count", "", 0f, 600f);
			return scroll;
		}

		static void CharacterSelect(GameObject c)
		{
			GameObject scroll = ScrollScreen(c, out GameObject container, out RectTransform panel, out TextMeshProUGUI name, out TextMeshProUGUI count);
			GameObject lockIcon = Prefab("LockIcon", true);
			Add<Image>(lockIcon);
			GameObject flags = UI(c, "Flags");
			var flag = new Image[(int)cTournamentManager.eCup.COUNT];
			for (int i = 0; i < flag.Length; i++)
			{
				flag[i] = Add<Image>(UI(flags, "Flag_" + (cTournamentManager.eCup)i, -420f + 120f * i, 400f, 80f, 50f));
			}
			cTrophyDisplay[] t = Trophies(c);
			TextMeshProUGUI price = Label(c, "Price", "", 0f, -450f), owned = Label(c, "Owned", "", 0f, -450f);
			TextMeshProUGUI cup = Label(c, "Cup", "", 0f, 450f), league = Label(c, "League", "", 0f, 420f), trophies = Label(c, "NumTrophies", "", 0f, 350f);
			GameObject dev = UI(c, "DevCharacter");
			dev.SetActive(false);
			cCharacterSelectScreen screen = Add<cCharacterSelectScreen>(scroll, s =>
			{
				s.m_Panel = panel;
				s.m_CharacterContainer = container;
				s.m_CharacterName = name;
				s.m_CharacterCount = count;
				s.m_LeftNewCharacterMarker = UI(c, "LeftNewMarker", -450f, 100f, 40f, 40f);
				s.m_RightNewCharacterMarker = UI(c, "RightNewMarker", 450f, 100f, 40f, 40f);
				s.m_DevCharacter = dev;
				s.m_CharacterPrice = price;
				s.m_CharacterOwned = owned;
				s.m_CharacterCup = cup;
				s.m_CharacterLeague = league;
				s.m_LockIcon = lockIcon;
				s.m_RookieCup = t[0]; s.m_EnglishCup = t[1]; s.m_ItalienCup = t[2]; s.m_GermanCup = t[3];
				s.m_SpanishCup = t[4]; s.m_EuropeanCup = t[5]; s.m_InternationalCup = t[6]; s.m_InvitationalCup = t[7];
				s.m_NumTrophiesOwned = trophies;
				s.m_RookieFlag = flag[0]; s.m_EnglishFlag = flag[1]; s.m_ItalienFlag = flag[2]; s.m_GermanFlag = flag[3];
				s.m_SpanishFlag = flag[4]; s.m_EuropeanFlag = flag[5]; s.m_InternationalFlag = flag[6]; s.m_InvitationalFlag = flag[7];
				s.m_StepSize = 300f;
			});
			screen.m_LeftButton = Clickable(c, "Left", screen.MoveToPreviousCharacter, -450f, 0f);
			screen.m_RightButton = Clickable(c, "Right", screen.MoveToNextCharacter, 450f, 0f);
			screen.m_PurchaseButton = Clickable(c, "Purchase", screen.PurchaseCharacter, 0f, -550f);
			screen.m_SpecialPurchaseButton = Clickable(c, "SpecialPurchase", screen.SpecialPurchaseCharacter, 0f, -550f);
			screen.m_SelectButton = Clickable(c, "Select", screen.EquipCharacter, 0f, -550f);
			Btn(c, cButton.eButton.CHARACTER_SELECT_LEAVE, true, 0f, -750f);
		}

		static void PitchSelect(GameObject c)
		{
			GameObject scroll = ScrollScreen(c, out GameObject container, out RectTransform panel, out TextMeshProUGUI name, out TextMeshProUGUI count);
			GameObject lockIcon = Prefab("LockIcon", true);
			Add<Image>(lockIcon);
			TextMeshProUGUI description = Label(c, "Description", "", 0f, -450f);
			cPitchSelectScreen screen = Add<cPitchSelectScreen>(scroll, s =>
			{
				s.m_Panel = panel;
				s.m_PitchContainer = container;
				s.m_PitchName = name;
				s.m_PitchCount = count;
				s.m_PitchDescription = description;
				s.m_LockIcon = lockIcon;
				s.m_StepSize = 300f;
			});
			screen.m_LeftButton = Clickable(c, "Left", screen.MoveToPreviousPitch, -450f, 0f);
			screen.m_RightButton = Clickable(c, "Right", screen.MoveToNextPitch, 450f, 0f);
			screen.m_SelectButton = Clickable(c, "Select", screen.EquipPitch, 0f, -550f);
			Btn(c, cButton.eButton.PITCH_SELECT_LEAVE, true, 0f, -750f);
		}

		static void Settings(GameObject c)
		{
			// eleven buttons: their rows start high enough that the last is on the screen
			s_ButtonRows[c] = -6;
			cButton sound = Btn(c, cButton.eButton.TOGGLE_SOUND_AND_SFX);
			cSoundEnabledText soundText = Add<cSoundEnabledText>(sound.gameObject, s => s.m_ButtonText = Label(sound.gameObject, "State", "", 0f, -60f));
			sound.GetComponent<Button>().onClick.AddListener(soundText.UpdateButtonText);
			cButton replay = Btn(c, cButton.eButton.TOGGLE_REPLAY_KIT);
			Add<cReplayKitEnabledText>(replay.gameObject, s => s.m_ButtonText = Label(replay.gameObject, "State", "", 0f, -60f));
			Btn(c, cButton.eButton.CREDITS_SCREEN_ENTER);
			Btn(c, cButton.eButton.RESTORE_PURCHASES);
			cButton google = Btn(c, cButton.eButton.NATIVE_SERVICE_LOGIN);
			TextMeshProUGUI googleText = Label(google.gameObject, "State", "", 0f, -60f);
			Add<cNativeServiceSigninButtonTextToggle>(google.gameObject, t => t.m_Text = googleText);
			Add<cNativeSocialLoginStatusDisplay>(google.gameObject, d => d.m_TMProLoginTextComponent = Label(google.gameObject, "Status", "", 0f, 60f));

			GameObject facebook = Clickable(c, "FacebookLogInOut", null);
			cFacebookLogInOut logInOut = Add<cFacebookLogInOut>(facebook);
			facebook.GetComponent<Button>().onClick.AddListener(logInOut.ToggleFacebookLoginState);
			Add<cFBLoginStatusDisplay>(facebook, d => d.m_TMProLoginTextComponent = Label(facebook, "Label", ""));
			cButton like = Btn(c, cButton.eButton.FB_LIKE_BUTTON);
			Add<cFBLikeButton>(c, l => l.m_FBLikeButton = like.gameObject);
			cButton invite = Btn(c, cButton.eButton.FB_INVITE);
			Add<cFBInviteButton>(c, i => i.m_FBLikeButton = invite.gameObject);
			GameObject reset = Clickable(c, "ResetData", null);
			cResetData resetData = Add<cResetData>(reset);
			reset.GetComponent<Button>().onClick.AddListener(resetData.ResetData);
			GameObject giveKey = Clickable(c, "GiveKey", null);
			giveKey.GetComponent<Button>().onClick.AddListener(Add<cGiveKeys>(giveKey).GiveKey);
			Btn(c, cButton.eButton.SETTINGS_SCREEN_LEAVE, true);
		}

		static void TutorialMove(GameObject c)
		{
			GameObject background = UI(c, "Background");
			Image left = Add<Image>(UI(c, "ArrowLeft", -300f, 0f, 150f, 150f));
			Image right = Add<Image>(UI(c, "ArrowRight", 300f, 0f, 150f, 150f));
			GameObject finger = UI(c, "Finger", 0f, -100f, 150f, 150f);
			Image fingerImage = Add<Image>(finger);
			Animation fingerAnim = Anim(finger, "Tutorial_Swipe_Left", "1.0", "Tutorial_Swipe_Right", "1.0", "Tutorial_Tap_To_Sprint", "1.0");
			TextMeshProUGUI text = Label(c, "Text");
			Add<cSwipeTutorialController>(c, t =>
			{
				t.m_Background = background;
				t.m_ArrowLeft = left;
				t.m_ArrowRight = right;
				t.m_FingerImage = fingerImage;
				t.m_Text = text;
				t.m_FingerAnimation = fingerAnim;
				t.m_FingerAlphaCurve = Curve(0f, 1f, 0.5f, 1f, 1f, 0f);
			});
		}

		static void ResultsLadder(GameObject c)
		{
			TextUpdater(c, cTextUpdater.eText.TOURNAMENT_CUP_NAME, 0f, 800f);
			TextUpdater(c, cTextUpdater.eText.PLAYER_TEAM_NAME, 0f, -700f);
			DisplayCharacter(c, cDisplayCharacter.eCharacterType.ENEMY_CHARACTER_QUARTER_FINAL, -300f, -300f);
			DisplayCharacter(c, cDisplayCharacter.eCharacterType.ENEMY_CHARACTER_SEMI_FINAL, 0f, 0f);
			DisplayCharacter(c, cDisplayCharacter.eCharacterType.ENEMY_CHARACTER_FINAL, 300f, 300f);
			TextUpdater(c, cTextUpdater.eText.ROUND_QUARTER_FINAL_TEAM_NAME, -300f, -550f);
			TextUpdater(c, cTextUpdater.eText.ROUND_SEMI_FINAL_TEAM_NAME, 0f, -250f);
			TextUpdater(c, cTextUpdater.eText.ROUND_FINAL_TEAM_NAME, 300f, 50f);
			Add<cResultsLadderScreen>(c);
			Btn(c, cButton.eButton.RESULTS_LADDER_CONTINUE, false, 0f, -850f);
		}

		static void ResultsFinal(GameObject c)
		{
			TextUpdater(c, cTextUpdater.eText.ROUNDUP_SCORE_PLAYER, -150f, 700f);
			TextUpdater(c, cTextUpdater.eText.ROUNDUP_SCORE_ENEMY, 150f, 700f);
			GameObject won = UI(c, "Won");
			Label(won, "Text", "You won!", 0f, 800f);
			GameObject lost = UI(c, "Lost");
			Label(lost, "Text", "You lost!", 0f, 800f);
			Add<cWonLostResults>(c, w => { w.m_Won = won; w.m_Lost = lost; });
			cDisplayCharacter player = DisplayCharacter(c, cDisplayCharacter.eCharacterType.PLAYER_CHARACTER, -250f, 300f);
			cDisplayCharacter enemy = DisplayCharacter(c, cDisplayCharacter.eCharacterType.ENEMY_CHARACTER, 250f, 300f);

			GameObject suggested = UI(c, "SuggestedPurchase", 0f, -200f, 500f, 400f);
			GameObject container = UI(suggested, "CharacterContainer");
			TextMeshProUGUI itemName = Label(suggested, "Name", "", 0f, 150f), itemCost = Label(suggested, "Cost", "", 0f, -150f);
			cSuggestedPurchase suggestion = Add<cSuggestedPurchase>(suggested, s =>
			{
				s.m_ItemName = itemName;
				s.m_ItemCost = itemCost;
				s.m_CharacterPrefabContainer = container.transform;
			});
			suggestion.m_BuyButton = Clickable(suggested, "Buy", suggestion.PurchaseItem, 0f, -200f);
			suggestion.m_OwnedButton = Clickable(suggested, "Owned", null, 0f, -200f);

			GameObject noAds = UI(c, "NoAdsPopup", 0f, -200f, 500f, 400f);
			TextMeshProUGUI name = Label(noAds, "Name", ""), description = Label(noAds, "Description", "", 0f, -60f), price = Label(noAds, "Price", "", 0f, -120f);
			cRemoveAdsPurchase purchase = Add<cRemoveAdsPurchase>(noAds, p =>
			{
				p.m_SoomlaItemID = ElneRex.Store.PeltaZa.REMOVE_ADVERTS_01_ITEM_ID;
				p.m_ItemName = name;
				p.m_ItemDescription = description;
				p.m_ItemPrice = price;
			});
			Clickable(noAds, "Buy", purchase.ButtonPressed, 0f, -200f);

			GameObject confetti = UI(c, "Confetti");
			Add<ParticleSystem>(confetti);
			Add<cResultsFailedScreen>(c, r =>
			{
				r.m_SuggestedCharacterObject = suggestion;
				r.m_NoAdsPopup = purchase;
				r.m_PlayerCharacter = player;
				r.m_EnemyCharacter = enemy;
				r.m_Confetti = confetti;
			});

			GameObject board = UI(c, "FriendsLeaderboard", 0f, 0f, 1000f, 400f);
			GameObject items = UI(board, "Items");
			Add<ScrollRect>(board);
			GameObject item = Prefab("LeaderboardItem", true);
			Add<CanvasGroup>(item);
			Add<cAvatarDisplay>(item, a =>
			{
				a.m_Avatar = Add<Image>(UI(item, "Avatar", -300f, 0f, 80f, 80f));
				a.m_MeBackgroundVarient = UI(item, "MeBackground");
				a.m_FriendBackgroundVarient = UI(item, "FriendBackground");
				a.m_PlayerName = Label(item, "Name");
				a.m_Score = Label(item, "Score", "", 300f);
				a.m_Rank = Label(item, "Rank", "", -400f);
			});
			Add<cLeaderboardDisplay>(board, l =>
			{
				l.m_AddItemsToObject = items;
				l.m_ItemTemplate = item;
				l.m_InitialPoolSize = 5;
				l.m_SocialTypes = new List<eSocialType> { eSocialType.SOCIAL_SELF, eSocialType.SOCIAL_FACEBOOK };
				l.m_DisplayType = cLeaderboardDisplay.eLeaderboardDisplayType.WEEKLY_SCORES;
				l.m_BeforeEnable = new UnityEngine.Events.UnityEvent();
				l.m_AfterRefresh = new UnityEngine.Events.UnityEvent();
			});

			Btn(c, cButton.eButton.SHARE, false, -250f, -700f);
			Btn(c, cButton.eButton.RESULTS_FINAL_CONTINUE, false, 250f, -700f);
		}

		static void ResultsPenalties(GameObject c)
		{
			TextUpdater(c, cTextUpdater.eText.PENALTY_SUDDEN_DEATH, 0f, 700f);
			GameObject bestOfThree = UI(c, "BestOfThree");
			GameObject suddenDeath = UI(c, "SuddenDeath");
			Add<cSuddenDeathToggle>(c, t => { t.m_BestOfThreeScreen = bestOfThree; t.m_SuddenDeathScreen = suddenDeath; });
			for (int side = 0; side < 2; side++)
			{
				foreach (cPenaltyShotDisaply.ePenaltyRound round in All<cPenaltyShotDisaply.ePenaltyRound>())
				{
					GameObject shot = UI(c, (side == 0 ? "Player_" : "Enemy_") + round, -300f + 200f * (int)round, side == 0 ? 200f : 0f, 100f, 100f);
					Add<Image>(shot);
					Add<cPenaltyShotDisaply>(shot, p => { p.m_bPlayerScore = side == 0; p.m_PenaltyRound = round; });
				}
			}
			Add<cTapToContinue>(c);
		}

		static void GameSimulation(GameObject c)
		{
			Animator animator = Add<Animator>(UI(c, "Animation"));
			TextMeshProUGUI title = Label(c, "Title", "", 0f, 850f);
			GameObject words = UI(c, "Words");
			cGameSimulationText text = Add<cGameSimulationText>(words, t =>
			{
				t.m_WonText = UI(words, "Won"); t.m_LostText = UI(words, "Lost"); t.m_HalfTimeText = UI(words, "HalfTime");
				t.m_FullTimeText = UI(words, "FullTime"); t.m_MissedText = UI(words, "Missed"); t.m_ClearedText = UI(words, "Cleared");
				t.m_ChanceText = UI(words, "Chance"); t.m_KickOffText = UI(words, "KickOff"); t.m_PenaltiesText = UI(words, "Penalties");
				t.m_TackledText = UI(words, "Tackled");
			});
			GameObject spinner = UI(c, "EnemySpinner", 0f, 0f, 400f, 400f);
			MeshRenderer spinnerRenderer = Mesh(spinner, Mat("EnemySpinner"));
			Animation spinnerAnim = Anim(spinner, "spinner_goal", "1.0");
			cGameSimulationEnemySpinner enemySpinner = Add<cGameSimulationEnemySpinner>(spinner, s => { s.m_Animation = spinnerAnim; s.m_SpinnerRenderer = spinnerRenderer; });
			TextUpdater(c, cTextUpdater.eText.TOURNAMENT_PLAYER_SCORE, -150f, 700f);
			cTextUpdater enemyScore = TextUpdater(c, cTextUpdater.eText.TOURNAMENT_ENEMY_SCORE, 150f, 700f);
			TextMeshProUGUI timerText = Label(c, "Timer", "", 0f, 600f);
			cGameTimer timer = Add<cGameTimer>(timerText.gameObject, t => t.m_TimerText = timerText);
			GameObject pitch = UI(c, "Pitch", 0f, 300f, 1000f, 200f);
			GameObject leftGoal = UI(pitch, "LeftGoal", -450f, 0f, 50f, 100f);
			GameObject rightGoal = UI(pitch, "RightGoal", 450f, 0f, 50f, 100f);
			GameObject ball = UI(pitch, "Ball", 0f, 0f, 40f, 40f);
			GameObject bar = UI(pitch, "AwayPossessionBar", 0f, -120f, 596f, 30f);
			Image playerBar = Add<Image>(UI(pitch, "PlayerPossession", 0f, -120f, 596f, 30f));
			Image enemyBar = Add<Image>(bar);
			// the simulation's own object comes after its texts, so that they are awake when it first refreshes them
			cGameSimulation simulation = Add<cGameSimulation>(UI(c, "Simulation"), s =>
			{
				s.m_Animation = animator;
				s.m_Title = title;
				s.m_GameText = text;
				s.m_EnemySpinner = enemySpinner;
				s.m_EnemyScore = enemyScore;
				s.m_GameTimer = timer;
				s.m_LeftGoal = (RectTransform)leftGoal.transform;
				s.m_RightGoal = (RectTransform)rightGoal.transform;
				s.m_Ball = (RectTransform)ball.transform;
				s.m_AwayTeamPossessionBar = (RectTransform)bar.transform;
				s.m_PlayerPossessionImage = playerBar;
				s.m_EnemyPossessionImage = enemyBar;
				s.m_PlayerShirtHolder = UI(c, "PlayerShirt", -400f, 850f, 100f, 100f);
				s.m_EnemyShirtHolder = UI(c, "EnemyShirt", 400f, 850f, 100f, 100f);
				s.m_PlayerShirtChanceHolder = UI(words, "PlayerShirtChance", 0f, 100f, 100f, 100f);
				s.m_EnemyShirtChanceHolder = UI(words, "EnemyShirtChance", 0f, 100f, 100f, 100f);
				s.m_PlayerScoreFX = Add<ParticleSystem>(UI(c, "PlayerScoreFX"));
			});
			simulation.m_TapToSpin = Clickable(c, "TapToSpin", simulation.StartSpin, 0f, -400f);
			simulation.m_SpinAgain = Clickable(c, "SpinAgain", simulation.WatchSpinAgainVideo, -200f, -550f);
			simulation.m_Continue = Clickable(c, "Continue", simulation.ContinueGame, 200f, -550f);
			simulation.m_ContinueLong = Clickable(c, "ContinueLong", simulation.ContinueGame, 0f, -550f);
			simulation.m_TapToContinue = Clickable(c, "TapToContinue", simulation.ContinueGame, 0f, -700f);
			Add<cGameSimulationBackButtonPressed>(c, b => b.m_CheckForActivePagesBeforeAction = new[]
			{
				cPage.ePage.GAME_SIMULATION_QUIT_CONFIRM, cPage.ePage.TUTORIAL_SPINNER, cPage.ePage.VIDEO_LOADING, cPage.ePage.SHOW_ADS,
			});
		}
	}
}
