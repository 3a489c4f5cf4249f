using System;
using System.Collections.Generic;
using FutbolFury.Host;
using UnityEngine;
using Xunit;

namespace FutbolFury.Tests
{
	// A player for the match and tournament tests: a frame at a time it looks at what the screen shows and answers through
	// the start's commands, as a player would: the tutorial's swipe and tap pages, a swipe away from a blocker about to
	// tackle (unless Lazy), the arrow tapped when it points at AimAt (metres right of the goal's centre on the goal line)
	// and the power at about 0.55, a dive (Dive, or any) for each of the opponent's penalties, the results, the ladder and
	// the title screen (a tap plays on), the popups' "later", the simulation's buttons. It counts what ended each chance
	// and notes the tutorial pages it saw.
	static class MatchPlayer
	{
		public static float AimAt;
		public static bool Lazy;
		public static string Dive;
		public static int Goals, Misses, Tackles;
		public static readonly HashSet<cPage.ePage> Seen = new HashSet<cPage.ePage>();
		static cGameManager.eState? s_Last;
		static float s_LastAim, s_LastPower;
		static int s_Dived;

		static readonly Dictionary<cPage.ePage, string> s_Answers = new Dictionary<cPage.ePage, string>
		{
			{ cPage.ePage.TUTORIAL_SPINNER, "tap" }, { cPage.ePage.TUTORIAL_SPRINT, "tap" }, { cPage.ePage.TUTORIAL_SHOOTING_DIRECTION, "tap" },
			{ cPage.ePage.TUTORIAL_SHOOTING_POWER, "tap" }, { cPage.ePage.RESULTS_LADDER, "tap" },
			{ cPage.ePage.CONTINUE_WITH_VIDEO, "press CONTINUE_WATCHING_VIDEO_NO" }, { cPage.ePage.SHOW_ADS, "press CLOSE_ADS" },
			{ cPage.ePage.RESULTS_FINAL, "press RESULTS_FINAL_CONTINUE" }, { cPage.ePage.TROPHY_SCREEN, "press TROPHY_CABINET_LEAVE" },
			{ cPage.ePage.RATE_ME_SCREEN, "press RATE_ME_SCREEN_LATER" }, { cPage.ePage.ALLOW_NOTIFICATIONS_SCREEN, "press ALLOW_NOTIFICATIONS_LATER" },
			{ cPage.ePage.FF_MESSAGE_SCREEN, "press FF_MESSAGE_CLOSE" }, { cPage.ePage.LOCKER_SCREEN, "press LOCKER_SCREEN_LEAVE" },
			{ cPage.ePage.SHARE_CHARACTER_UNLOCK, "press SHARE_CHARACTER_LEAVE" },
		};

		static cMasterManager Master { get { return cMasterManager.GetInstance(); } }

		public static void Reset(float aimAt = 0f, bool lazy = false, string dive = null)
		{
			AimAt = aimAt;
			Lazy = lazy;
			Dive = dive;
			Goals = Misses = Tackles = 0;
			Seen.Clear();
			s_Last = null;
			s_Dived = -1;
		}

		public static bool Shown(cPage.ePage page)
		{
			return Master.m_UIMAnager.IsPageActive(page) && !Master.m_UIMAnager.IsTransitioning();
		}

		// plays until `done` (at most `seconds` of game time); returns whether it is done
		public static bool PlayUntil(Func<bool> done, float seconds = 400f)
		{
			for (int frame = 0; frame < seconds * Game.FramesPerSecond && !done(); frame++)
			{
				Step();
			}
			return done();
		}

		public static bool PlayUntil(cGameManager.eState state, float seconds = 400f)
		{
			return PlayUntil(() => Game.GameState == state, seconds);
		}

		// completes the tutorials (save data), as for a player who has played before
		public static void TutorialsDone()
		{
			foreach (cTutorialManager.eTutorialIndex t in Enum.GetValues(typeof(cTutorialManager.eTutorialIndex)))
			{
				Master.m_PlayerSave.GetSaveData().SetHasCompletedTutorial((int)t, true);
			}
		}

		static void Count(cGameManager.eState? state)
		{
			if (s_Last == cGameManager.eState.SHOOTING && state == cGameManager.eState.RESULTS_ROUND_UP && !Master.m_TournamentManager.ArePenaltiesActive())
			{
				Goals++;
			}
			Misses += s_Last == cGameManager.eState.SHOOTING && state == cGameManager.eState.CONTINUE_BY_WATCHING_VIDEO_SCREEN ? 1 : 0;
			Tackles += s_Last == cGameManager.eState.RUNNING && state == cGameManager.eState.RESULTS_ROUND_UP ? 1 : 0;
			s_Last = state;
		}

		public static void Step()
		{
			cGameManager.eState? state = Game.GameState;
			foreach (cPage.ePage page in Game.OpenPages())
			{
				if (page.ToString().StartsWith("TUTORIAL_"))
				{
					Seen.Add(page);
				}
			}
			string answer = null;
			foreach (KeyValuePair<cPage.ePage, string> a in s_Answers)
			{
				answer = answer ?? (Shown(a.Key) ? a.Value : null);
			}
			if (Shown(cPage.ePage.TUTORIAL_MOVE))
			{
				cSwipeTutorialController t = UnityEngine.Object.FindObjectOfType<cSwipeTutorialController>();
				answer = t.m_ArrowRight.gameObject.activeSelf ? "swipe right" : t.m_ArrowLeft.gameObject.activeSelf ? "swipe left" : "tap";
			}
			else if (state == cGameManager.eState.RESULTS_ROUND_UP || (state == cGameManager.eState.TITLE_SCREEN_MENU && Shown(cPage.ePage.TITLE_SCREEN) && Game.OpenPages().Count == 1))
			{
				answer = "tap";
			}
			if (answer != null)
			{
				Game.Run(answer);
			}
			else if (!(state == cGameManager.eState.RUNNING && Dodge()) && !((state == cGameManager.eState.SHOOTING || state == cGameManager.eState.PENALITES) && (Shoot() || Defend()))
				&& !(state == cGameManager.eState.GAME_SIMULATION && Simulation()))
			{
				Game.Frames(1);
			}
			Count(Game.GameState);
		}

		// one dive for each of the opponent's penalties, when the dive buttons are up
		static bool Defend()
		{
			cShootingManager s = Master.m_ShootingManager;
			int round = Master.m_TournamentManager.GetPenaltiesRound();
			if (s.GetState() != cShootingManager.eState.PENALTY_AI || !s.m_PenaltiesDefendPanelObject.activeInHierarchy || Master.m_UIMAnager.IsTransitioning() || s_Dived == round)
			{
				return false;
			}
			s_Dived = round;
			Game.Run("press DEFEND_PENALTY_" + (Dive ?? ((cShootingManager.eShotDirection)UnityEngine.Random.Range(0, 6)).ToString()));
			return true;
		}

		// a swipe to a clear lane when a blocker in the player's lane is about to tackle, or a chaser is close behind
		static bool Dodge()
		{
			cCharacterController c = Master.m_CharacterManager.m_CharacterController;
			if (Lazy || c.GetState() != cCharacterController.eState.RUNNING || c.m_CurrentLane != c.m_TargetLane)
			{
				return false;
			}
			var near = new bool[(int)cFieldManager.eLane.COUNT];
			bool threat = false;
			foreach (cObstacle o in UnityEngine.Object.FindObjectsOfType<cObstacle>())
			{
				float dz = o.transform.position.z - c.transform.position.z;
				if (!o.IsKicker() && dz > -4f && dz < 7f)
				{
					near[(int)o.m_TargetLane] = true;
					threat |= o.m_TargetLane == c.m_TargetLane && ((o.m_Type == cObstacle.eType.BLOCKER && o.m_bTackleReady && !o.m_bBlockerPassed)
						|| (o.m_Type == cObstacle.eType.CHASER && dz < 0f));
				}
			}
			if (!threat)
			{
				return false;
			}
			int lane = (int)c.m_TargetLane;
			bool left = lane > 0 && (!near[lane - 1] || lane == near.Length - 1 || near[lane + 1]);
			Game.Run(left ? "swipe left" : "swipe right");
			return true;
		}

		// the direction tapped when the arrow will point at AimAt, the power at about 0.55
		static bool Shoot()
		{
			cShootingManager s = Master.m_ShootingManager;
			cShootingArrow a = s.m_ShootingArrow;
			if (!a.gameObject.activeInHierarchy)
			{
				return false;
			}
			Vector3 from = a.m_StartPoint.position, dir = a.m_EndPoint.position - from;
			float aim = from.x + dir.x / dir.z * (31f - from.z), power = a.m_ArrowRenderer.material.GetFloat("_Gradient");
			bool tap = s.GetState() == cShootingManager.eState.SHOOTING_DIRECTION || s.GetState() == cShootingManager.eState.PENALTY_PLAYER_DIRECTION
				? Math.Abs(2f * aim - s_LastAim - AimAt) <= Math.Abs(aim - s_LastAim) * 0.5f + 0.01f
				: Math.Abs(2f * power - s_LastPower - 0.55f) <= Math.Abs(power - s_LastPower) * 0.5f + 0.01f;
			s_LastAim = aim;
			s_LastPower = power;
			if (tap)
			{
				Game.Run("tap");
			}
			return tap;
		}

		static bool Simulation()
		{
			cGameSimulation g = UnityEngine.Object.FindObjectOfType<cGameSimulation>();
			if (g == null || !(g.m_TapToSpin.activeSelf || g.m_Continue.activeSelf || g.m_ContinueLong.activeSelf || g.m_TapToContinue.activeSelf))
			{
				return false;
			}
			Game.Run(g.m_TapToSpin.activeSelf ? "click cGameSimulation.StartSpin" : "click cGameSimulation.ContinueGame");
			return true;
		}
	}

	public class MatchTests
	{
		static cMasterManager Master { get { return cMasterManager.GetInstance(); } }
		static cTournamentManager Tournament { get { return Master.m_TournamentManager; } }
		static cCharacterController Player { get { return Master.m_CharacterManager.m_CharacterController; } }

		static int Keys()
		{
			return Master.m_StoreManager.GetItemBalance("currency_keys");
		}

		// the simulation's page (shown after the title screen's tap)
		static cGameSimulation Simulation()
		{
			cGameSimulation simulation = UnityEngine.Object.FindObjectOfType<cGameSimulation>();
			Assert.NotNull(simulation);
			return simulation;
		}

		[Fact]
		public void AMatchFromTheTitleScreenIsPlayedToItsResults()
		{
			TestGame.Start();
			MatchPlayer.Reset();
			TestGame.Run("tap");
			Assert.Equal(cGameManager.eState.GAME_SIMULATION, Game.GameState);
			cGameTimer clock = Simulation().m_GameTimer;

			Assert.True(MatchPlayer.PlayUntil(cGameManager.eState.RESULTS_ROUND_UP));
			Assert.True(MatchPlayer.PlayUntil(() => Game.GameState == cGameManager.eState.RESULTS_FINAL || Game.GameState == cGameManager.eState.PENALITES));

			Assert.Equal("90:00", clock.GetTimeAsString());
			Assert.Equal(MatchPlayer.Goals, Tournament.GetTournamentPlayerScore());
			Assert.True(MatchPlayer.Goals + MatchPlayer.Misses + MatchPlayer.Tackles >= 2);
			Assert.True(MatchPlayer.Goals >= 1); // the tutorial's shot always finds the goal
		}

		[Fact]
		public void ASwipeMovesThePlayerOneLaneAndTheEdgeStopsIt()
		{
			TestGame.Start();
			MatchPlayer.Reset(lazy: true);
			MatchPlayer.TutorialsDone();
			TestGame.Run("tap");
			Assert.True(MatchPlayer.PlayUntil(() => Player.GetState() == cCharacterController.eState.RUNNING, 60f));

			int lane = (int)Player.m_CurrentLane;
			for (int i = lane; i >= 0; i--)
			{
				TestGame.Run("swipe left", "frames 6");
				Assert.Equal((cFieldManager.eLane)Math.Max(i - 1, 0), Player.m_CurrentLane);
			}
			TestGame.Run("swipe right", "frames 6");
			Assert.Equal(cFieldManager.eLane.LEFT, Player.m_CurrentLane);
			Assert.Equal(-3.75f + 1.875f, Player.transform.position.x, 2);
		}

		[Fact]
		public void ABlockerThatReachesThePlayerTacklesHimAndEndsTheChance()
		{
			TestGame.Start();
			MatchPlayer.TutorialsDone();
			MatchPlayer.Reset(lazy: true);
			TestGame.Run("tap");

			Assert.True(MatchPlayer.PlayUntil(cGameManager.eState.RESULTS_ROUND_UP));
			Assert.Equal(1, MatchPlayer.Tackles);
			Assert.True(Tournament.GetWasPlayerTacked());
			Assert.Equal(0, Tournament.GetTournamentPlayerScore());
			Assert.Equal(1, Master.m_PlayerSave.GetStatAsInt(cSaveDataComponent_Player.eStats.TIMES_TACKLED, cSaveDataComponent_Player.eStatType.RUN_STAT));

			TestGame.Run("tap", "frames 10");
			Assert.Equal(cGameManager.eState.GAME_SIMULATION, Game.GameState);
			Assert.True(UnityEngine.Object.FindObjectOfType<cGameSimulationText>().m_TackledText.activeSelf);
		}

		[Fact]
		public void AnObstaclePoolThatHasToGrowHandsOutANewObstacleActiveLikeAReusedOne()
		{
			TestGame.Start();
			cObstaclePooler pool = Master.m_ObstaclesManager.m_EnemyBlockerPool;
			var handedOut = new HashSet<cObstacle>();
			for (int i = 0, pooled = pool.m_PooledObjects.Count; i < pooled + 2; i++)
			{
				cObstacle blocker = pool.GetPooledbject();
				Assert.True(handedOut.Add(blocker));
				Assert.True(blocker.gameObject.activeInHierarchy);
			}

			// the plain object pool grows the same way
			cObjectPooler objects = new GameObject("Pool").AddComponent<cObjectPooler>();
			objects.m_SourceObject = new GameObject("Template");
			GameObject first = objects.GetPooledbject();
			Assert.True(first.activeSelf);
			Assert.NotSame(first, objects.GetPooledbject());
		}

		[Fact]
		public void AShotIntoTheGoalScoresAndAWideOneMisses()
		{
			TestGame.Start();
			MatchPlayer.Reset(aimAt: 8f);
			TestGame.Run("tap");

			// the first chance is the tutorial's: its shot (direction and power held for the player) finds the goal
			Assert.True(MatchPlayer.PlayUntil(cGameManager.eState.RESULTS_ROUND_UP));
			Assert.Equal(1, MatchPlayer.Goals);
			Assert.Equal(1, Tournament.GetTournamentPlayerScore());
			Assert.Equal(1, Master.m_PlayerSave.GetStatAsInt(cSaveDataComponent_Player.eStats.GOALS, cSaveDataComponent_Player.eStatType.RUN_STAT));

			// aimed 8 m right of the centre, the next shot misses: the chance is spent and a video is offered
			Assert.True(MatchPlayer.PlayUntil(() => MatchPlayer.Misses == 1 || Game.GameState == cGameManager.eState.RESULTS_FINAL));
			Assert.Equal(1, MatchPlayer.Misses);
			Assert.True(MatchPlayer.PlayUntil(() => MatchPlayer.Shown(cPage.ePage.CONTINUE_WITH_VIDEO), 5f));
			Assert.Equal(1, Tournament.GetTournamentPlayerScore());
		}

		[Fact]
		public void AShotThroughTheKeyAddsAKeyButNotAFourth()
		{
			// the tutorial's shot goes through the key it places (the key flies to the counter in a second)
			TestGame.Start();
			MatchPlayer.Reset();
			TestGame.Run("tap");
			Assert.True(MatchPlayer.PlayUntil(cGameManager.eState.RESULTS_ROUND_UP));
			TestGame.Run("frames 30");
			Assert.Equal(1, Keys());
			Assert.Equal(1, Master.m_PlayerSave.GetStatAsInt(cSaveDataComponent_Player.eStats.KEYS_COLLECTED, cSaveDataComponent_Player.eStatType.RUN_STAT));

			TestGame.Start();
			Master.m_StoreManager.GiveItemForFree("currency_keys", 3, "test");
			MatchPlayer.Reset();
			TestGame.Run("tap");
			Assert.True(MatchPlayer.PlayUntil(cGameManager.eState.RESULTS_ROUND_UP));
			TestGame.Run("frames 30");
			Assert.Equal(3, Keys());
			Assert.Equal(0, Master.m_PlayerSave.GetStatAsInt(cSaveDataComponent_Player.eStats.KEYS_COLLECTED, cSaveDataComponent_Player.eStatType.RUN_STAT));
		}

		[Fact]
		public void TheClockStopsAtHalfTimeUntilATapAndTheRoundEndsAtFullTime()
		{
			TestGame.Start();
			MatchPlayer.TutorialsDone();
			MatchPlayer.Reset(lazy: true);
			TestGame.Run("tap");

			cGameSimulation simulation = Simulation();
			Func<string> clock = simulation.m_GameTimer.GetTimeAsString;
			Assert.True(MatchPlayer.PlayUntil(() => simulation.m_TapToContinue.activeInHierarchy));
			Assert.Equal("45:00", clock());
			TestGame.Run("frames 90");
			Assert.Equal("45:00", clock());
			Assert.True(simulation.m_GameText.m_HalfTimeText.activeSelf);

			TestGame.Run("click cGameSimulation.ContinueGame");
			Assert.True(MatchPlayer.PlayUntil(() => clock() == "90:00" && simulation.m_TapToContinue.activeInHierarchy));
			Assert.True(Tournament.HasRoundEnded() || Tournament.ArePenaltiesActive());
			Assert.True(simulation.m_GameText.m_FullTimeText.activeSelf || simulation.m_GameText.m_PenaltiesText.activeSelf);
		}
	}
}
