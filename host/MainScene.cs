// Not part of the game: MainScene, the match's world (pitch, player, obstacles, shooting, cameras) and its managers;
// the UI is in Pages.cs. Roots wake in the order made here; cGameManager is added last so that its Start (which opens
// the title screen) runs after every other Start, as the scene's script order has it.
using System.Collections.Generic;
using UnityEngine;

namespace FutbolFury.Host
{
	public static partial class Scenes
	{
		static void BuildMainScene()
		{
			s_Prefabs = new GameObject("Prefabs (MainScene)");
			s_Prefabs.SetActive(false);

			// the UI camera looks at the canvas so that one world unit is one screen pixel: the canvas's centre is the
			// screen's (the stand-in's screen is 1080 x 1920, its cameras have a 60 degree field of view)
			GameObject uiCamera = Root("UICamera");
			uiCamera.transform.position = new Vector3(0f, 0f, -Screen.height * 0.5f / (float)System.Math.Tan(System.Math.PI / 6.0));
			Camera uiCam = Add<Camera>(uiCamera);
			Add<cScreenShotHelper>(uiCamera);

			GameObject penaltyPanel = BuildUI(uiCam);

			GameObject rig = Root("CameraRig");
			Camera running = Add<Camera>(Child(rig, "RunningCamera", new Vector3(0f, 4f, -7f)));
			running.tag = "MainCamera";
			running.transform.localEulerAngles = new Vector3(20f, 0f, 0f);
			Add<cCameraShake>(running.gameObject);
			Camera shooting = Add<Camera>(Child(rig, "ShootingCamera", new Vector3(0f, 3f, -2f)));
			shooting.tag = "MainCamera";
			shooting.transform.localEulerAngles = new Vector3(10f, 0f, 0f);
			Add<cCameraManager>(rig, c => c.m_Cameras = new[] { running, shooting });

			Add<cColoursManager>(Root("ColoursManager"), c =>
			{
				c.m_GoalkeeperColours = Kit(2, 5);
				c.m_SkinColours = new[] { new Color(0.96f, 0.8f, 0.69f), new Color(0.76f, 0.57f, 0.45f), new Color(0.55f, 0.38f, 0.26f), new Color(0.36f, 0.24f, 0.16f) };
				c.m_HairColours = new[] { new Color(0.1f, 0.07f, 0.05f), new Color(0.3f, 0.2f, 0.1f), new Color(0.85f, 0.7f, 0.4f), new Color(0.6f, 0.25f, 0.1f) };
			});

			BuildParticles();

			GameObject numbers = Root("ObstacleNumbers");
			for (int i = 0; i < 29 + 9; i++)
			{
				GameObject n = Child(numbers, (i < 29 ? "Number_" : "KickerNumber_") + i);
				n.tag = i < 29 ? "MARKER_NUMBER" : "KICKER_NUMBER";
				Mesh(n);
			}
			Add<cObstacleNumbersManager>(numbers);

			Add<cTournamentManager>(Root("TournamentManager"), t => t.m_EnemyScoresPerCup = EnemyScores());
			Add<cDifficultyManager>(Root("DifficultyManager"), d => d.m_DefenderSets = DefenderSets());
			Add<cFreeGiftManager>(Root("FreeGiftManager"), f =>
			{
				f.m_FreeGiftTimeIntervals = new[] { 300, 1800, 3600, 7200, 14400, 28800 };
				f.m_FreeGiftItems = new[]
				{
					new cFreeGiftManager.cFreeGiftItems { m_SoomlaID = "currency_keys", m_Amount = 1, m_Weighting = 50 },
					new cFreeGiftManager.cFreeGiftItems { m_SoomlaID = "currency_keys", m_Amount = 2, m_Weighting = 35 },
					new cFreeGiftManager.cFreeGiftItems { m_SoomlaID = "currency_keys", m_Amount = 3, m_Weighting = 15 },
				};
				f.m_ForceItemIndexOnFirstGift = 2;
			});
			Add<cTutorialManager>(Root("TutorialManager"));
			Add<cInputManager>(Root("InputManager"));

			BuildField();
			cObstaclesManager obstacles = BuildObstacles();
			BuildPickups();
			BuildPlayer();
			obstacles.m_Defenders = BuildShooting(penaltyPanel);

			Add<cGameManager>(Root("GameManager"));

			WakeRoots();
		}

		static void BuildParticles()
		{
			var prefabs = new Dictionary<cParticle.ePFX, cParticle>();
			foreach (cParticle.ePFX type in All<cParticle.ePFX>())
			{
				if (type != cParticle.ePFX.NONE && type != cParticle.ePFX.COUNT)
				{
					GameObject p = Prefab("PFX_" + type);
					Add<ParticleSystem>(p, s => s.duration = 1f);
					prefabs[type] = Add<cParticle>(p, c => { c.m_Type = type; c.m_bDisableAfterPlay = true; });
				}
			}
			Add<cParticlesManager>(Root("ParticlesManager"), m =>
			{
				m.PFX_Confettti = prefabs[cParticle.ePFX.TOUCHDOWN_CONFETTI];
				m.PFX_PlayerImpact = prefabs[cParticle.ePFX.PLAYER_IMPACT];
				m.PFX_PlayerImpactCloud = prefabs[cParticle.ePFX.PLAYER_IMPACT_CLOUD];
				m.PFX_PickupCollection = prefabs[cParticle.ePFX.PICKUP_COLLECTED];
				m.PFX_BeachImpactCloud = prefabs[cParticle.ePFX.BEACH_IMPACT_CLOUD];
				m.PFX_MudImpactCloud = prefabs[cParticle.ePFX.MUD_IMPACT_CLOUD];
				m.PFX_SnowImpactCloud = prefabs[cParticle.ePFX.SNOW_IMPACT_CLOUD];
				m.PFX_GrassImpactCloud = prefabs[cParticle.ePFX.GRASS_IMPACT_CLOUD];
			});
		}

		static cTournamentManager.cEnemyScore[] EnemyScores()
		{
			var scores = new cTournamentManager.cEnemyScore[(int)cTournamentManager.eCup.COUNT];
			for (int c = 0; c < scores.Length; c++)
			{
				int hard = c == 0 ? 0 : c <= 4 ? 1 : c <= 6 ? 2 : 3;
				scores[c] = new cTournamentManager.cEnemyScore
				{
					m_QuarterFinalScore = new[] { hard / 2, 1, (hard + 1) / 2 },
					m_SemiFinalScores = new[] { 1, (hard + 1) / 2 + 1, hard / 2 + 1 },
					m_FinalScores = new[] { 1, hard / 2 + 1, (hard + 3) / 2 },
				};
			}
			return scores;
		}

		// for each difficulty and shooting lane, a set of defenders on the line from the ball (cShootingManager's lane
		// positions) to the goal: more, and moving, the harder the round
		static List<cShootingDifficulty> DefenderSets()
		{
			var sets = new List<cShootingDifficulty>();
			for (int d = 0; d < (int)cDifficultyManager.eDifficulty.INVALID; d++)
			{
				for (int lane = 0; lane < (int)cFieldManager.eLane.COUNT; lane++)
				{
					var set = new cShootingDifficulty
					{
						m_Difficulty = (cDifficultyManager.eDifficulty)d,
						m_Lane = (cFieldManager.eLane)lane,
						m_GoalkeeperPosition = new Vector3(0f, 0f, 30f),
					};
					for (int k = 0; k <= d; k++)
					{
						set.m_Defender.Add(new cDefenderSetup
						{
							m_MoveType = k % 2 == 0 ? cDefender.eMoveType.STATIC : cDefender.eMoveType.MOVE,
							m_DefenderPosition = new Vector3((6f * lane - 12f) * (1f - (8f + 3f * k) / 21f) + (k % 2 == 0 ? -1f : 1f), 0f, 18f + 3f * k),
							m_Rotation = new Vector3(0f, 180f, 0f),
							m_fMovementSpeed = 0.4f + 0.1f * d,
							m_fMovementRange = k % 2 == 0 ? 0f : 2f,
						});
					}
					sets.Add(set);
				}
			}
			return sets;
		}

		static void BuildField()
		{
			GameObject field = Root("Field");
			Material pitch = Mat("Pitch_Texture");
			GameObject centre = Child(field, "PitchCentre");
			Mesh(centre, pitch);
			GameObject goalZone = Child(field, "PitchGoalZone");
			Mesh(goalZone, pitch);
			var blocks = new Transform[4];
			for (int i = 0; i < blocks.Length; i++)
			{
				GameObject b = Child(field, "PitchBlock_" + i, new Vector3(0f, 0f, 15f + 15f * i));
				Mesh(b, pitch);
				blocks[i] = b.transform;
			}
			GameObject snow = Child(field, "SnowPFX");
			Add<ParticleSystem>(snow);
			GameObject rain = Child(field, "RainPFX");
			Add<ParticleSystem>(rain);
			for (int i = 0; i < 2; i++)
			{
				GameObject referee = Child(field, "Referee_" + i, new Vector3(i == 0 ? -6f : 6f, 0f, 0f));
				Mesh(referee);
				Anim(referee, "character_reset", "0.1", "referee_arm_raise", "1.0");
				Add<cReferee>(referee);
			}
			Add<Light>(Child(field, "RunningLight"));
			GameObject crowd = Child(field, "Crowd", new Vector3(0f, 2f, 40f));
			Mesh(crowd, Mat("TeamColour1"), Mat("TeamColour2"));
			Add<cCrowdTeamColour>(crowd);
			Add<cFieldManager>(field, f =>
			{
				f.m_PitchCentre = centre.transform;
				f.m_PitchGoalZone = goalZone.transform;
				f.m_PitchBlocks = blocks;
				f.m_SnowPFX = snow;
				f.m_RainPFX = rain;
			});
		}

		// an obstacle prefab: the pooled root, its cObstacle (with the collider the player runs into) and, for a team
		// player, its model; a mascot's model is added when the game makes its pool
		static GameObject ObstaclePrefab(string name, bool mascot)
		{
			GameObject root = Prefab(name);
			GameObject obstacle = Child(root, "Obstacle");
			Add<BoxCollider>(obstacle, b => { b.center = new Vector3(0f, 1f, 0f); b.size = new Vector3(0.8f, 2f, 0.8f); });
			Add<AudioSource>(obstacle, a => a.playOnAwake = false);
			cIngameSound sounds = Add<cIngameSound>(obstacle, s =>
			{
				s.m_bAutoPlay = false;
				s.m_AvailableSounds = new AudioClip[] { new AudioClip { name = "footstep_right" }, new AudioClip { name = "footstep_left" } };
			});
			cCharacterColours colours = null;
			cCharacterNumbers number = null;
			if (!mascot)
			{
				GameObject model = Child(root, "Model");
				GameObject back = Child(model, "BackNumberMarker", new Vector3(0f, -0.2f, 1.3f));
				Mesh(model);
				Anim(model, s_CharacterClips);
				colours = Add<cCharacterColours>(model);
				number = Add<cCharacterNumbers>(model, n => n.m_BackNumberMarker = back.transform);
			}
			cObstacle o = Add<cObstacle>(obstacle, c =>
			{
				c.m_LaneChangeCurve = Curve(0f, 0f, 1f, 1f);
				c.m_ForwardOffsetCurve = Curve(0f, 0f, 0.5f, 0.25f, 1f, 0f);
				c.m_CharacterColours = colours;
				c.m_CharacterNumber = number;
				c.m_Sounds = sounds;
			});
			Add<cPooledObject>(root, p => p.m_Obstacle = o);
			return root;
		}

		static cObstaclesManager BuildObstacles()
		{
			GameObject blocker = ObstaclePrefab("EnemyBlocker", false);
			GameObject mascot = ObstaclePrefab("EnemyMascot", true);
			return Add<cObstaclesManager>(Root("ObstaclesManager"), m =>
			{
				m.m_EnemyBlockerTemplate = blocker;
				m.m_EnemyMascotTemplate = mascot;
			});
		}

		static void BuildPickups()
		{
			GameObject key = Prefab("PickupKey");
			Add<BoxCollider>(key, b => b.size = new Vector3(0.5f, 0.5f, 0.5f));
			GameObject model = Child(key, "Key");
			Mesh(model);
			Animation spin = Anim(model, "key_spin", "1.0");
			Add<cKeyCollider>(key, k => { k.m_PickupKey = model.transform; k.m_Animation = spin; });
			Add<cPickupsManager>(Root("PickupsManager"), p => p.m_PickupKeyTemplate = key);
		}

		// the player: the root the run moves (cCharacterController's parent), the stamina bar, the character and the ball
		static void BuildPlayer()
		{
			GameObject player = Root("Player");
			GameObject staminaHolder = Child(player, "StaminaBarHolder");
			GameObject stamina = Child(staminaHolder, "StaminaBar");
			Mesh(stamina, Mat("StaminaBar"));
			Add<cStaminaBar>(stamina);

			GameObject ball = Child(player, "Ball");
			ball.tag = "BALL";
			ball.layer = 17;
			Mesh(ball);
			Add<SphereCollider>(ball);
			Add<Rigidbody>(ball, r => r.mass = 3f);
			Add<TrailRenderer>(Child(ball, "Trail"));

			GameObject character = Child(player, "Character");
			character.layer = 8;
			Add<BoxCollider>(character, b => { b.center = new Vector3(0f, 1f, 0f); b.size = new Vector3(0.8f, 2f, 0.8f); });
			GameObject numberTemplate = Prefab("PlayerNumber");
			numberTemplate.tag = "MARKER_NUMBER";
			Mesh(numberTemplate);
			TeamPlayerModel(Child(character, "Model"), numberTemplate);
			Add<cCharacterController>(character, c =>
			{
				c.m_Ball = ball;
				c.m_JumpCurve = Curve(0f, 0f, 0.5f, 0.2f, 1f, 0f);
				c.m_LaneChangeCurve = Curve(0f, 0f, 1f, 1f);
			});
			Add<cCharacterMainCollider>(character);
		}

		// the shot: pitch ends, goal, goalkeeper, arrow and the defenders; returns the defenders (cObstaclesManager's)
		static cDefender[] BuildShooting(GameObject penaltyPanel)
		{
			GameObject root = Root("ShootingManager");
			GameObject grass = Child(root, "ShootingGrass");
			Mesh(grass, Mat("Pitch_Shooting"));
			GameObject penaltyGrass = Child(root, "PenaltiesGrass");
			Mesh(penaltyGrass, Mat("Pitch_Shooting"));
			GameObject contents = Child(root, "ShootingContents");

			GameObject keeper = Child(contents, "Goalkeeper", new Vector3(0f, 0f, 30f));
			Add<BoxCollider>(keeper, b => { b.center = new Vector3(0f, 1f, 0f); b.size = new Vector3(1.2f, 2f, 1f); });
			GameObject keeperModel = Child(keeper, "Model");
			Mesh(keeperModel);
			Anim(keeperModel, "goalkeeper_idle", "1.0", "goalkeeper_save_jump", "1.0", "goalkeeper_save_forward", "1.0",
				"goalkeeper_save_top_left", "1.0", "goalkeeper_save_bottom_left", "1.0", "goalkeeper_save_top_right", "1.0",
				"goalkeeper_save_bottom_right", "1.0");
			Add<cCharacterColours>(keeperModel);
			Add<cGoalkeeper>(keeper);

			GameObject arrow = Child(contents, "ShootingArrow");
			GameObject arrowMesh = Child(arrow, "Arrow");
			MeshRenderer arrowRenderer = Mesh(arrowMesh, Mat("ShootingArrow"));
			GameObject start = Child(arrow, "StartPoint");
			GameObject end = Child(arrow, "EndPoint", new Vector3(0f, 0f, 1f));
			Add<cShootingArrow>(arrow, a => { a.m_ArrowRenderer = arrowRenderer; a.m_StartPoint = start.transform; a.m_EndPoint = end.transform; });

			var defenders = new cDefender[4];
			for (int i = 0; i < defenders.Length; i++)
			{
				GameObject d = Child(contents, "Defender_" + i);
				Add<BoxCollider>(d, b => { b.center = new Vector3(0f, 1f, 0f); b.size = new Vector3(1f, 2f, 1f); });
				GameObject model = Child(d, "Model");
				Mesh(model);
				Anim(model, s_CharacterClips);
				Add<cCharacterColours>(model);
				defenders[i] = Add<cDefender>(d);
			}

			// the goal mouth (7.32 x 2.44) on the goal line, where the keys are placed
			GameObject target = Child(contents, "GoalTarget", new Vector3(0f, 1.22f, 31f));
			target.layer = 17;
			Add<BoxCollider>(target, b => b.size = new Vector3(7.32f, 2.44f, 1f));
			Add<cTargetTrigger>(target);
			GameObject posts = Child(contents, "GoalPosts", new Vector3(0f, 0f, 31f));
			Add<BoxCollider>(posts);
			Add<cGoalPosts>(posts);
			GameObject crowdWall = Child(contents, "CrowdCollider", new Vector3(0f, 0f, 45f));
			Add<BoxCollider>(crowdWall);
			Add<cCrowdCollider>(crowdWall);

			Add<cShootingManager>(root, s =>
			{
				s.m_ShootingGrass = grass;
				s.m_PenaltiesGrass = penaltyGrass;
				s.m_ShootingContents = contents;
				s.m_PenaltiesDefendPanelObject = penaltyPanel;
				// each lane's shot faces the goal's centre; penalties are taken 11 m out
				for (int lane = 0; lane < s.m_BallPositionShooting.Length; lane++)
				{
					float aim = (float)System.Math.Atan2(-s.m_BallPositionShooting[lane].x, 31f - s.m_BallPositionShooting[lane].z) * Mathf.Rad2Deg;
					s.m_ArrowRotationShooting[lane] = s.m_PlayerRotationShooting[lane] = new Vector3(0f, aim, 0f);
				}
				s.m_BallPositionPenalties = new Vector3(0f, 0.25f, 20f);
				s.m_PlayerPositionPenalties = new Vector3(0f, 0f, 16.5f);
			});
			return defenders;
		}
	}
}
