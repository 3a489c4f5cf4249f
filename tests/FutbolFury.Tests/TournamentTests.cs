using System;
using System.Collections.Generic;
using System.IO;
using FutbolFury.Host;
using UnityEngine;
using Xunit;
using Achievement = ElneRex.SaveData.cSaveDataComponent_Achievements.cAchievements.eAchievements;

namespace FutbolFury.Tests
{
	// The tournament through the start's scene, played by MatchPlayer (MatchTests.cs): the rounds, the ladder, penalties,
	// the cup and the trophy cabinet.
	public class TournamentTests
	{
		static cMasterManager Master { get { return cMasterManager.GetInstance(); } }
		static cTournamentManager Tournament { get { return Master.m_TournamentManager; } }
		static cSaveDataComponent_Player.cSaveDataPlayer Save { get { return Master.m_PlayerSave.GetSaveData(); } }

		static cTournamentManager.cEnemyScore RookieCupScores { get { return Tournament.m_EnemyScoresPerCup[(int)cTournamentManager.eCup.ROOKIE_CUP]; } }

		static bool Unlocked(Achievement achievement)
		{
			return Master.m_Achievements.GetSaveData().m_AchievementProgressData[(int)achievement] >= 100f;
		}

		static bool AtTitle()
		{
			return Game.GameState == cGameManager.eState.TITLE_SCREEN_MENU && MatchPlayer.Shown(cPage.ePage.TITLE_SCREEN) && Game.OpenPages().Count == 1;
		}

		static string[] Teams()
		{
			return (string[])Save.GetTournamentTeams().Clone();
		}

		// a quarter-final with the tutorials done, where the opponent has no chance and every run ends in a tackle: a 0 - 0
		// that goes to penalties, the player's shot into the corner
		static void StartADrawnQuarterFinal()
		{
			TestGame.Start();
			MatchPlayer.TutorialsDone();
			MatchPlayer.Reset(aimAt: 3f, lazy: true);
			RookieCupScores.m_QuarterFinalScore = new[] { 0 };
			TestGame.Run("tap");
		}

		[Fact]
		public void ATournamentIsPlayedFromTheQuarterFinalToTheCup()
		{
			// the player shoots for the goal's corner (out of the goalkeeper's reach, also from the penalty spot); the
			// opponent's chances all miss
			TestGame.Start();
			MatchPlayer.Reset(aimAt: 3f);
			var rounds = new List<cTournamentManager.eRound> { Tournament.GetCurrentRound() };
			TestGame.Run("tap");
			Assert.True(MatchPlayer.PlayUntil(() =>
			{
				Master.m_TweakablesManager.m_EnemyGoalWeighting = 0;
				if (rounds[rounds.Count - 1] != Tournament.GetCurrentRound())
				{
					rounds.Add(Tournament.GetCurrentRound());
				}
				return MatchPlayer.Shown(cPage.ePage.TROPHY_SCREEN);
			}, 1000f));
			Assert.Equal(new[] { cTournamentManager.eRound.QUARTER_FINAL, cTournamentManager.eRound.SEMI_FINAL, cTournamentManager.eRound.FINAL, cTournamentManager.eRound.WON_THE_CUP }, rounds);
			Assert.Equal(cGameManager.eState.TROPHY_CABINET, Game.GameState);
			Assert.Equal(1, Save.GetNumTrophiesWon(cTournamentManager.eCup.ROOKIE_CUP));
			Assert.Equal("x1", UnityEngine.Object.FindObjectOfType<cTrophyCabinet>().m_RookieCupsWon.text);

			// the tutorials of the first play showed and are marked complete
			Assert.True(Save.GetHasCompletedTutorial((int)cTutorialManager.eTutorialIndex.RUNNING));
			Assert.True(Save.GetHasCompletedTutorial((int)cTutorialManager.eTutorialIndex.SHOOTING));
			Assert.Contains(cPage.ePage.TUTORIAL_MOVE, MatchPlayer.Seen);
			Assert.Equal(MatchPlayer.Seen.Contains(cPage.ePage.TUTORIAL_SPINNER), Save.GetHasCompletedTutorial((int)cTutorialManager.eTutorialIndex.SPINNER));
			Assert.Equal(MatchPlayer.Seen.Contains(cPage.ePage.TUTORIAL_PENALITES), Save.GetHasCompletedTutorial((int)cTutorialManager.eTutorialIndex.PENALITES));

			// leaving the cabinet, the next play is a new tournament from the quarter-final
			string[] teams = Teams();
			Assert.True(MatchPlayer.PlayUntil(AtTitle, 60f));
			Assert.Equal(cTournamentManager.eRound.QUARTER_FINAL, Tournament.GetCurrentRound());
			Assert.Equal(cTournamentManager.eRound.NONE, Save.GetCurrentRound());
			TestGame.Run("tap");
			Assert.Equal(cTournamentManager.eRound.QUARTER_FINAL, Save.GetCurrentRound());
			Assert.NotEqual(teams, Teams());
		}

		[Fact]
		public void TheLadderAdvancesOnAWinAndALossStartsTheTournamentAgain()
		{
			TestGame.Start();
			MatchPlayer.Reset(lazy: true);
			RookieCupScores.m_QuarterFinalScore = new[] { 0 };
			RookieCupScores.m_SemiFinalScores = new[] { 2 };
			string[] teams = null;
			TestGame.Run("tap");

			// the tutorial's goal wins the quarter-final 1 - 0: the ladder moves to the semi-final, which is saved
			Assert.True(MatchPlayer.PlayUntil(cGameManager.eState.RESULTS_FINAL));
			Assert.Equal(1, Tournament.GetTournamentPlayerScore());
			Assert.Equal(0, Tournament.GetTournamentEnemyScore());
			Assert.True(MatchPlayer.PlayUntil(cGameManager.eState.RESULTS_LADDER));
			Assert.Equal(cTournamentManager.eRound.SEMI_FINAL, Tournament.GetCurrentRound());
			Assert.Equal(cTournamentManager.eRound.SEMI_FINAL, Save.GetCurrentRound());
			teams = Teams();

			// the semi-final is lost 0 - 2 (the opponent's spins always score): the ladder does not move, the tournament is over
			Assert.True(MatchPlayer.PlayUntil(AtTitle, 60f));
			Master.m_TweakablesManager.m_EnemyGoalWeighting = 100;
			Master.m_TweakablesManager.m_EnemyMissWeighting = 0;
			TestGame.Run("tap");
			Assert.True(MatchPlayer.PlayUntil(cGameManager.eState.RESULTS_FINAL));
			Assert.Equal(0, Tournament.GetTournamentPlayerScore());
			Assert.Equal(2, Tournament.GetTournamentEnemyScore());
			Assert.True(MatchPlayer.PlayUntil(cGameManager.eState.RESULTS_LADDER));
			Assert.Equal(cTournamentManager.eRound.QUARTER_FINAL, Tournament.GetCurrentRound());
			Assert.Equal(cTournamentManager.eRound.NONE, Save.GetCurrentRound());

			Assert.True(MatchPlayer.PlayUntil(AtTitle, 60f));
			TestGame.Run("tap");
			Assert.Equal(cTournamentManager.eRound.QUARTER_FINAL, Save.GetCurrentRound());
			Assert.NotEqual(teams, Teams());
		}

		[Fact]
		public void ADrawAtFullTimeGoesToPenaltiesWhereThePlayerShootsFirst()
		{
			StartADrawnQuarterFinal();
			cGameSimulation simulation = UnityEngine.Object.FindObjectOfType<cGameSimulation>();

			Assert.True(MatchPlayer.PlayUntil(() => simulation.m_GameText.m_PenaltiesText.activeInHierarchy));
			Assert.Equal(0, Tournament.GetTournamentPlayerScore());
			Assert.True(Tournament.ArePenaltiesActive());

			// a penalty into the corner, out of the goalkeeper's reach, scores
			Assert.True(MatchPlayer.PlayUntil(cGameManager.eState.PENALITES, 10f));
			Assert.True(Tournament.IsPlayerTurnPenaltyShot());
			Assert.True(MatchPlayer.PlayUntil(cGameManager.eState.RESULTS_ROUND_UP, 20f));
			Assert.Contains(cPage.ePage.RESULTS_PENALITES, Game.OpenPages());
			Assert.Equal(1, Tournament.GetPenaltyScoreForRound(true, 0));
			Assert.Equal(-1, Tournament.GetPenaltyScoreForRound(false, 0));

			// then the opponent's, which the player dives for
			Assert.True(MatchPlayer.PlayUntil(() => Master.m_ShootingManager.GetState() == cShootingManager.eState.PENALTY_AI, 20f));
			Assert.True(Master.m_ShootingManager.m_PenaltiesDefendPanelObject.activeInHierarchy);
			Assert.True(MatchPlayer.PlayUntil(() => Tournament.GetPenaltyScoreForRound(false, 0) != -1, 20f));
		}

		[Fact]
		public void AfterAShootoutThatEndsOnTheOpponentsKickTheDiveButtonsAreGoneInTheNextMatch()
		{
			// the player's penalties all score, so the shootout ends on a kick of the opponent's that misses
			StartADrawnQuarterFinal();
			Assert.True(MatchPlayer.PlayUntil(cGameManager.eState.PENALITES));
			Assert.True(MatchPlayer.PlayUntil(cGameManager.eState.RESULTS_FINAL, 120f));
			Assert.True(Tournament.IsPlayerTurnPenaltyShot());
			GameObject panel = Master.m_ShootingManager.m_PenaltiesDefendPanelObject;
			Assert.False(panel.activeInHierarchy);

			// the semi-final plays its run
			Assert.True(MatchPlayer.PlayUntil(() => Game.GameState == cGameManager.eState.RUNNING && Tournament.GetCurrentRound() == cTournamentManager.eRound.SEMI_FINAL, 120f));
			Assert.False(panel.activeInHierarchy);
			Assert.True(MatchPlayer.PlayUntil(cGameManager.eState.RESULTS_ROUND_UP, 60f));
		}

		[Fact]
		public void PenaltiesAreBestOfThreeThenSuddenDeath()
		{
			TestGame.Start();

			// two scored against two missed: decided after two each
			Tournament.StartPenalties();
			foreach (bool scored in new[] { true, false, true, false })
			{
				Tournament.ScorePointForRound(scored);
			}
			Assert.True(Tournament.HavePenaltiesCompleted());
			Assert.True(Tournament.HasPlayerWonTheRound());

			// level after three each: sudden death, a round at a time until one side scores and the other misses
			TestGame.Start();
			Tournament.StartPenalties();
			foreach (bool scored in new[] { true, true, false, false, true, true, false, false })
			{
				Tournament.ScorePointForRound(scored);
			}
			Assert.True(Tournament.IsSuddenDeathMode());
			Assert.False(Tournament.HavePenaltiesCompleted());
			Tournament.ScorePointForRound(false);
			Tournament.ScorePointForRound(true);
			Assert.True(Tournament.HavePenaltiesCompleted());
			Assert.False(Tournament.ArePenaltiesActive());
			Assert.False(Tournament.HasPlayerWonTheRound());
		}

		[Fact]
		public void WinningTheFinalSavesTheCupAndAllEightCupsUnlockTheirAchievement()
		{
			// a saved tournament at its final
			string data = TestGame.Start();
			var final = new List<cCharacterManager.cCharacterItem>();
			foreach (cCharacterManager.cCharacterItem team in Master.m_CharacterManager.m_Characters)
			{
				if (!team.m_bMascot && team != Master.m_CharacterManager.GetEquippedCharacter() && final.Count < 3)
				{
					final.Add(team);
				}
			}
			Save.SaveTournamentTeams(final.ToArray());
			Save.SaveTournamentState(cTournamentManager.eRound.FINAL);
			Game.Quit();
			TestGame.Start(data);
			MatchPlayer.Reset(lazy: true);
			RookieCupScores.m_FinalScores = new[] { 1 };
			Assert.True(MatchPlayer.PlayUntil(AtTitle, 30f));
			Master.m_TweakablesManager.m_EnemyGoalWeighting = 0;
			Master.m_TweakablesManager.m_EnemyMissWeighting = 100;
			TestGame.Run("tap");
			Assert.Equal(cTournamentManager.eRound.FINAL, Tournament.GetCurrentRound());

			// the opponent's one chance misses and the tutorial's goal wins it; a share from the results as they leave names the team beaten in the final
			Assert.True(MatchPlayer.PlayUntil(() => MatchPlayer.Shown(cPage.ePage.RESULTS_FINAL)));
			var printed = new StringWriter();
			TextWriter console = Console.Out;
			Console.SetOut(printed);
			TestGame.Run("press RESULTS_FINAL_CONTINUE", "press SHARE", "frames 5");
			Console.SetOut(console);
			Assert.DoesNotContain("Exception", printed.ToString());
			Assert.Equal(cTournamentManager.eRound.WON_THE_CUP, Tournament.GetCurrentRound());
			Assert.True(Tournament.HasWonTheTrounament());
			Assert.Equal(1, Save.GetNumTrophiesWon(cTournamentManager.eCup.ROOKIE_CUP));
			Assert.True(Unlocked(Achievement.WIN_ROOKIE_CUP));
			Assert.False(Unlocked(Achievement.WIN_ALL_CUPS));
			Assert.True(MatchPlayer.PlayUntil(() => MatchPlayer.Shown(cPage.ePage.TROPHY_SCREEN), 20f));

			// the cup is kept over a restart; a cup of every kind unlocks "all cups"
			Game.Quit();
			TestGame.Start(data);
			Assert.Equal(1, Save.GetNumTrophiesWon(cTournamentManager.eCup.ROOKIE_CUP));
			for (var cup = cTournamentManager.eCup.ENGLISH_CUP; cup < cTournamentManager.eCup.INVITATIONAL_CUP; cup++)
			{
				Save.IncreaseTrophiesWon(cup);
			}
			Assert.False(Unlocked(Achievement.WIN_ALL_CUPS));
			Save.IncreaseTrophiesWon(cTournamentManager.eCup.INVITATIONAL_CUP);
			Assert.True(Unlocked(Achievement.WIN_ALL_CUPS));
		}

		[Fact]
		public void TheRunningDifficultiesReadTheTweakablesDecimalsOnAPhoneWhoseLanguageWritesDecimalCommas()
		{
			System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
			System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			try
			{
				TestGame.Start();
			}
			finally
			{
				System.Globalization.CultureInfo.CurrentCulture = culture;
			}
			// the CDN's runningDifficultyEasy: "2,7,5,3.5,10,0.8,..."
			Assert.Equal(3.5f, Master.m_DifficultyManager.m_RunningDifficultyEasy.m_fDistanceFromBlockerToPlayer);
			Assert.Equal(0.8f, Master.m_DifficultyManager.m_RunningDifficultyEasy.m_fLaneChangeDelayMin);
		}

		[Fact]
		public void ARoundsOpponentScoreComesFromTheEquippedTeamsCupAndTheRoundBeingPlayed()
		{
			// a team of the English cup: its quarter-final draws the English cup's scores
			TestGame.Start();
			cCharacterManager.cCharacterItem english = Array.Find(Master.m_CharacterManager.m_Characters, c => c.m_CupType == cTournamentManager.eCup.ENGLISH_CUP);
			Master.m_StoreManager.GiveItemForFreeIfNotOwned(english.m_SoomlaID, "test");
			Master.m_CharacterManager.EquipCharacter(english.m_SoomlaID, true);
			TestGame.Run("tap");
			Assert.Same(Tournament.m_EnemyScoresPerCup[(int)cTournamentManager.eCup.ENGLISH_CUP].m_QuarterFinalScore, Tournament.GetPossibleEnemyScores());

			// a semi-final saved by an earlier session is played with the semi-final's scores
			string data = TestGame.Start();
			Save.SaveTournamentTeams(new[] { english, english, english });
			Save.SaveTournamentState(cTournamentManager.eRound.SEMI_FINAL);
			Game.Quit();
			TestGame.Start(data);
			MatchPlayer.Reset();
			Assert.True(MatchPlayer.PlayUntil(AtTitle, 30f));
			TestGame.Run("tap");
			Assert.Equal(cTournamentManager.eRound.SEMI_FINAL, Tournament.GetCurrentRound());
			Assert.Same(RookieCupScores.m_SemiFinalScores, Tournament.GetPossibleEnemyScores());
		}
	}
}
