/*
 * Runs the kick phase of a round. SetShootingEnabled sets up the scene for either a normal shot or
 * a penalty, and Update then runs a small aim, kick and result state machine each frame until it
 * hands control back to the game manager. A second state, m_State, tracks which input step is
 * pending: direction then power for the player, or picking a goal panel when the AI takes a
 * penalty. The character controller performs the kick, while the public SetShotSuccesful records
 * the outcome and plays the goal or miss message. Goal panels, the goalkeeper, the key UI and the
 * kit UI register themselves here before use.
 */
using System;
using UnityEngine;

public class cShootingManager : MonoBehaviour
{
	/// <summary>
	/// The order matters, because Update advances from each DIRECTION value to the POWER value
	/// after it with ++.
	/// </summary>
	public enum eState { SHOOTING_DIRECTION, SHOOTING_POWER, PENALTY_PLAYER_DIRECTION, PENALTY_PLAYER_POWER, PENALTY_AI }
	/// <summary>
	/// Update steps from AIM to KICK to RESULT with ++, so these values must stay in this order.
	/// NONE means no shot is in progress.
	/// </summary>
	private enum eShootingState { AIM, KICK, RESULT, NONE }
	/// <summary>
	/// COUNT is not a direction. It sizes m_GoalPanels and bounds the random pick in
	/// DefendPenaltyShot.
	/// </summary>
	public enum eShotDirection { TOP, BOTTOM, TOP_LEFT, BOTTOM_LEFT, TOP_RIGHT, BOTTOM_RIGHT, COUNT }

	private bool m_bShotSuccesful;
	/// <summary>
	/// Set once a successful shot is reported. It ends the KICK state early and stops the goal
	/// message from firing twice.
	/// </summary>
	private bool m_bReachedTarget;
	private eShotDirection m_ShotDirection;
	private eShotDirection m_GoalkeeperDirection;
	/// <summary>
	/// Holds one panel per direction, filled by RegisterGoalPanel at the index of each panel's
	/// direction.
	/// </summary>
	private cGoalPanel[] m_GoalPanels = new cGoalPanel[(int)eShotDirection.COUNT];
	private eState m_State;
	private eShootingState m_ShootingState = eShootingState.NONE;

	private cParticlesManager m_ParticlesManager;

	public Vector3[] m_BallPositionShooting = new Vector3[]	{ 
	new Vector3(-12, 0.25f, 10), 
	new Vector3(-6, 0.25f, 10), 
	new Vector3(0, 0.25f, 10), 
	new Vector3(6, 0.25f, 10), 
	new Vector3(12, 0.25f, 10),	
	};

	public Vector3 m_BallPositionPenalties = new Vector3(0, 0, 0);
	public Vector3[] m_PlayerPositionShooting = new Vector3[]{	        
	new Vector3(-12,0,6.5f),
	new Vector3(-6,0,6.5f),
	new Vector3(0,0,6.5f),
	new Vector3(6,0,6.5f),
	new Vector3(12,0,6.5f)
	};

	public Vector3 m_PlayerPositionPenalties = new Vector3(0, 0, 0);
	public Vector3[] m_PlayerRotationShooting = new Vector3[]
	{ 
	new Vector3(0,0,0),
	new Vector3(0,0,0),
	new Vector3(0,0,0),
	new Vector3(0,0,0),
	new Vector3(0,0,0),
	};

	public Vector3 m_PlayerRotationPenalties = new Vector3(0, 0, 0);

	public Vector3[] m_ArrowRotationShooting = new Vector3[]
	{ 
	new Vector3(0,0,0),
	new Vector3(0,0,0),
	new Vector3(0,0,0),
	new Vector3(0,0,0),
	new Vector3(0,0,0),
	};

	public Vector3 m_ArrowRotationPenalties = new Vector3(0, 0, 0);
	public GameObject m_ShootingGrass;
	public GameObject m_PenaltiesGrass;
	public GameObject m_ShootingContents;
	[HideInInspector]
	private cDefender[] m_Defenders;
	[HideInInspector]
	public cGoalkeeper m_Goalkeeper;
	[HideInInspector]
	public cShootingArrow m_ShootingArrow;
	public GameObject m_PenaltiesDefendPanelObject;
	private Material m_PitchSharedMaterial;
	private Material m_PitchShootingSharedMaterial;
	/// <summary>
	/// COUNT here means no pitch texture has been applied yet, so the first TryUpdatePitchTexture
	/// call applies one unless the equipped type is itself COUNT.
	/// </summary>
	private cPitchManager.eType m_CurrentPitchType = cPitchManager.eType.COUNT;
	private GameObject m_InGameUIPlayerKit;
	private bool m_bTutorialActive;
	private bool m_bPenaltiesTutorialActive;
	/// <summary>
	/// Counts up to 1 second in RESULT. A goal starts it at 0.7, so the wait is 0.3 s. A miss
	/// starts it at 0, so the wait is the full 1 s.
	/// </summary>
	private float m_fResultsDelayTimer;
	private GameObject m_KeysUIObject;

	void Awake()
	{
		// Without a master manager nothing is registered, and the component stays enabled.
		if (cMasterManager.GetInstance() == null)
		{
			return;
		}

		cMasterManager.GetInstance().m_ShootingManager = this;
		m_ParticlesManager = cMasterManager.GetInstance().m_ParticlesManager;
		// Update stays off until SetShootingEnabled(true) turns it on.
		this.enabled = false;
	}

	public void SetShootingEnabled(bool bEnabled)
	{

		// Fetched lazily on the first call, so the obstacles manager only has to be ready by then,
		// not at Awake.
		if (m_Defenders == null)
		{
			m_Defenders = cMasterManager.GetInstance().m_ObstaclesManager.GetDefenders();
		}

		m_ShootingContents.SetActive(bEnabled);

		if (m_KeysUIObject != null)
		{
			m_KeysUIObject.SetActive(bEnabled);
		}

		if (m_InGameUIPlayerKit != null)
		{
			// The kit UI is shown only while shooting is off.
			m_InGameUIPlayerKit.SetActive(!bEnabled);
		}

		// Runs on both enabling and disabling, so a pitch changed between kicks is picked up.
		TryUpdatePitchTexture();

		if (bEnabled)
		{
			bool bPenalties = cMasterManager.GetInstance().m_TournamentManager.ArePenaltiesActive();
			cShootingDifficulty defenderSet = null;

			if (!bPenalties)
			{
				defenderSet = cMasterManager.GetInstance().m_DifficultyManager.GetDefendersSet(cMasterManager.GetInstance().m_TournamentManager.GetCurrentRound());
				// During the tutorial the defenders are left as they are instead of being set from
				// the round's set.
				if (m_bTutorialActive == false)
				{
					if (defenderSet != null)
					{
						int numDefendersInThisRound = defenderSet.m_Defender.Count;

						// The first N defenders take the round's setups and the rest are hidden.
						// With 3 setups and 5 defenders, indices 0 to 2 show and 3 and 4 hide.
						// Setups beyond the number of defenders are ignored.
						for (int i = 0; i < m_Defenders.Length; i++)
						{
							if (i < numDefendersInThisRound)
							{
								m_Defenders[i].gameObject.SetActive(true);
								m_Defenders[i].SetupDefender(defenderSet.m_Defender[i]);
							}
							else
							{
								m_Defenders[i].gameObject.SetActive(false);
							}
						}
					}
				}
			}
			m_ParticlesManager.SetActive(cParticle.ePFX.TOUCHDOWN_CONFETTI, false);
			cMasterManager.GetInstance().m_CameraManager.SetCameraType(cCameraManager.eCamera.SHOOTING);
			// Every enable starts a fresh shot in AIM with no result recorded.
			m_ShootingState = eShootingState.AIM;
			m_bShotSuccesful = false;
			m_bReachedTarget = false;

			if (bPenalties)
			{
				DisableDefenders();

				if (m_PenaltiesGrass != null)
				{
					m_PenaltiesGrass.SetActive(true);
				}

				if (m_ShootingGrass != null)
				{
					m_ShootingGrass.SetActive(false);
				}

				// Penalties always place the keeper at this fixed spot, since no defender set is
				// read for them.
				m_Goalkeeper.StartShooting(new Vector3(0, 0, 30));

				//is this player or AI
				if (cMasterManager.GetInstance().m_TournamentManager.IsPlayerTurnPenaltyShot())
				{
					if (m_PenaltiesDefendPanelObject)
					{
						m_PenaltiesDefendPanelObject.SetActive(false);
					}

					m_State = eState.PENALTY_PLAYER_DIRECTION;
					m_ShootingArrow.gameObject.SetActive(true);
					m_ShootingArrow.SetTutorialActive(m_bTutorialActive);
				}
				else
				{
					// The penalties tutorial page shows only on the AI's turn and only until that
					// tutorial is marked complete. DefendPenaltyShot closes it again.
					if (!cMasterManager.GetInstance().m_PlayerSave.GetSaveData().GetHasCompletedTutorial((int)cTutorialManager.eTutorialIndex.PENALITES))
					{
						cMasterManager.GetInstance().m_UIMAnager.ShowPage(cPage.ePage.TUTORIAL_PENALITES);
						m_bPenaltiesTutorialActive = true;
					}

					if (m_PenaltiesDefendPanelObject)
					{
						m_PenaltiesDefendPanelObject.SetActive(true);
					}

					// On the AI's turn the player defends, so the arrow is hidden and Update
					// routes presses to the defend panels.
					m_State = eState.PENALTY_AI;
					m_ShootingArrow.gameObject.SetActive(false);
				}
			}
			else
			{
				if (m_PenaltiesDefendPanelObject)
				{
					m_PenaltiesDefendPanelObject.SetActive(false);
				}
				if (m_PenaltiesGrass != null)
				{
					m_PenaltiesGrass.SetActive(false);
				}

				if (m_ShootingGrass != null)
				{
					m_ShootingGrass.SetActive(true);
				}
				// Outside the tutorial the round's set decides the keeper position. Otherwise the
				// same default as for penalties is used.
				if (defenderSet != null && m_bTutorialActive == false)
				{
					m_Goalkeeper.StartShooting(defenderSet.m_GoalkeeperPosition);
				}
				else
				{
					m_Goalkeeper.StartShooting(new Vector3(0, 0, 30));
				}
				m_State = eState.SHOOTING_DIRECTION;
				m_ShootingArrow.gameObject.SetActive(true);
				m_ShootingArrow.SetTutorialActive(m_bTutorialActive);
			}

			cMasterManager.GetInstance().m_FieldManager.UpdateWeatherPFX(m_CurrentPitchType, true);
		}
		else
		{
			cMasterManager.GetInstance().m_FieldManager.UpdateWeatherPFX(m_CurrentPitchType, false);
			DisableDefenders();
		}

		// Enabling comes last, so Update only runs once all the setup above has happened.
		this.enabled = bEnabled;
	}    

	void Update()
	{
		switch (m_ShootingState)
		{
			case eShootingState.AIM:
				if (cMasterManager.GetInstance().m_InputManager.IsPressed())
				{
					//Up, Down
					if (m_State == eState.SHOOTING_DIRECTION || m_State == eState.PENALTY_PLAYER_DIRECTION)
					{
						// Moves from a DIRECTION state to the matching POWER state and locks the
						// arrow's direction into the character.
						m_State++;
						cMasterManager.GetInstance().m_CharacterManager.m_CharacterController.SetShotDirection(m_ShootingArrow.GetShotDirection());
					}
					//Left, Right
					else if (m_State == eState.SHOOTING_POWER || m_State == eState.PENALTY_PLAYER_POWER)
					{
						// Moves from AIM to KICK. The character then takes the shot using the
						// locked direction and this power.
						m_ShootingState++;

						cCharacterController characterController = cMasterManager.GetInstance().m_CharacterManager.m_CharacterController;
						characterController.SetShotPower(m_ShootingArrow.GetShotPower());
						characterController.SetState(cCharacterController.eState.SHOOTING);
					}
					//AI Penalties Defend				
					else
					{
						// Only PENALTY_AI reaches this branch. A press that hits a panel picks the
						// keeper's dive.
						ProcessDefendPanelInput();
					}
				}


				break;
			case eShootingState.KICK:
				// The kick ends when a goal is reported or the ball comes to rest, whichever is
				// seen first.
				if (m_bReachedTarget || cMasterManager.GetInstance().m_CharacterManager.m_CharacterController.HasBallStopped())
				{
					m_ShootingState++;
					if (m_bShotSuccesful)
					{
						m_fResultsDelayTimer = 0.7f;
						cMasterManager.GetInstance().m_CharacterManager.m_CharacterController.StartKickoffCelebration();
						m_ParticlesManager.SetActive(cParticle.ePFX.TOUCHDOWN_CONFETTI, true, new Vector3(0, 5, 7.5f));
						cAudioManager.GetInstance().TryPlaySound(cAudioManager.eSound.CROWD_CHEER, null, true);
						cMasterManager.GetInstance().m_FieldManager.ActivateReferees();
					}
					else
					{
						// A miss is recorded here through SetShotSuccesful(false), which also
						// plays the miss message. A goal was recorded earlier, when the success
						// flag was set.
						m_fResultsDelayTimer = 0.0f;
						SetShotSuccesful(false);
						cAudioManager.GetInstance().TryPlaySound(cAudioManager.eSound.CROWD_GROAN, null, true);
					}
				}
				break;
			case eShootingState.RESULT:
				// The result wait does not start until the character has left its SHOOTING state.
				if (cMasterManager.GetInstance().m_CharacterManager.m_CharacterController.GetState() == cCharacterController.eState.SHOOTING)
				{
					return;
				}

				m_fResultsDelayTimer += Time.deltaTime;
				if (m_fResultsDelayTimer >= 1.0f)
				{
					m_ShootingState = eShootingState.NONE;
					// Disabling stops Update, so this block runs once per shot.
					this.enabled = false;

					// Analytics log only non-penalty kicks.
					if (cMasterManager.GetInstance().m_TournamentManager.ArePenaltiesActive() == false)
					{
						cMasterManager.GetInstance().m_AnalyticsManager.LogKickResult(m_bShotSuccesful);
					}

					// In penalties both outcomes are scored and play goes to the round-up. Outside
					// penalties a goal is scored and counted as a run stat, while a miss ends the
					// round and opens the continue-by-video screen.
					if (cMasterManager.GetInstance().m_TournamentManager.ArePenaltiesActive())
					{
						if (m_bShotSuccesful)
						{
							cMasterManager.GetInstance().m_TournamentManager.ScorePointForRound(true);
						}
						else
						{
							cMasterManager.GetInstance().m_TournamentManager.ScorePointForRound(false);
						}

						if (m_PenaltiesDefendPanelObject)
						{
							m_PenaltiesDefendPanelObject.SetActive(false);
						}

						cMasterManager.GetInstance().m_GameManager.StartState(cGameManager.eState.RESULTS_ROUND_UP);

					}
					else
					{
						if (m_bShotSuccesful)
						{
							cMasterManager.GetInstance().m_TournamentManager.ScorePointForRound(true);
							cMasterManager.GetInstance().m_PlayerSave.IncreaseRunStat(cSaveDataComponent_Player.eStats.GOALS, 1);
							cMasterManager.GetInstance().m_GameManager.StartState(cGameManager.eState.RESULTS_ROUND_UP);
						}
						else
						{
							cMasterManager.GetInstance().m_TournamentManager.EndRound(true);
							cMasterManager.GetInstance().m_GameManager.StartState(cGameManager.eState.CONTINUE_BY_WATCHING_VIDEO_SCREEN);
						}

					}

				}
				break;

		} //end switch (m_ShootingState)


	}

	public void SetShotSuccesful(bool bSuccess)
	{
		m_bShotSuccesful = bSuccess;

		if (!cMasterManager.GetInstance().m_UIMAnager.IsPageActive(cPage.ePage.GAME_TEXT))
		{
			cMasterManager.GetInstance().m_UIMAnager.ShowPage(cPage.ePage.GAME_TEXT);
		}

		Animator animator = cMasterManager.GetInstance().m_UIMAnager.GetPageAnimator(cPage.ePage.GAME_TEXT);
		if (m_bShotSuccesful)
		{
			// m_bReachedTarget keeps the goal trigger from firing again if success is reported
			// more than once.
			if (animator && !m_bReachedTarget)
			{
				animator.enabled = true;
				animator.SetTrigger("GoalMessage");
			}
			m_bReachedTarget = true;
		}
		else
		{
			if (animator)
			{
				animator.enabled = true;
				bool endlessMode = cMasterManager.GetInstance().m_PlayerSave.GetStatAsInt(cSaveDataComponent_Player.eStats.VIDEO_CONTINUE, cSaveDataComponent_Player.eStatType.RUN_STAT) == 0;

				if (endlessMode)
				{
					animator.SetTrigger("MissedMessage_NoTap");
				}
				else
				{
					animator.SetTrigger("MissedMessage");
				}
			}
		}
	}

	public void RegisterGoalkeeper(cGoalkeeper goalkeeper)
	{
		m_Goalkeeper = goalkeeper;
		// The goalkeeper receives the current tutorial flag at once, since SetTutorialActive may
		// have run before it registered.
		m_Goalkeeper.SetTutorialActive(m_bTutorialActive);
	}

	/// <summary>
	/// Picks where the AI's penalty goes, given the panel the player chose for the keeper. A roll
	/// at or under the round's save chance sends the shot to the keeper's side, which is a save.
	/// Otherwise the shot goes in a random direction, and if that matches the keeper's side the
	/// keeper is moved one step. For example, with a save chance of 0.4 and a roll of 0.7, a random
	/// TOP against a keeper choice of TOP shifts the keeper to BOTTOM.
	/// </summary>
	public void DefendPenaltyShot(eShotDirection dir)
	{
		float random = UnityEngine.Random.Range(0.0f, 1.0f);
		cTournamentManager.eRound round = cMasterManager.GetInstance().m_TournamentManager.GetCurrentRound();
		float fChance = cMasterManager.GetInstance().m_DifficultyManager.GetGoalkeeperSaveChance(round);
		//Saved
		if (fChance >= random)
		{
			m_ShotDirection = dir;
		}
		//Invalid Save
		else
		{
			m_ShotDirection = (eShotDirection)(UnityEngine.Random.Range(0, (int)eShotDirection.COUNT));
			if (m_ShotDirection == dir)
			{
				if (dir > 0)
				{
					dir--;
				}
				else
				{
					dir++;
				}
			}
		}
		m_GoalkeeperDirection = dir;
		// Moves from AIM to KICK, so Update then waits for the ball.
		m_ShootingState++;

		cCharacterController characterController = cMasterManager.GetInstance().m_CharacterManager.m_CharacterController;
		// The second argument is true only in the save branch, because the miss branch always
		// separates the two directions.
		characterController.SetPenaltyShotDirection(m_ShotDirection, (m_ShotDirection == dir));
		characterController.SetState(cCharacterController.eState.SHOOTING);

		if (m_bPenaltiesTutorialActive)
		{
			cMasterManager.GetInstance().m_TutorialManager.AdvancePenaltiesTutorial();
			cMasterManager.GetInstance().m_UIMAnager.HidePage(cPage.ePage.TUTORIAL_PENALITES);
			m_bPenaltiesTutorialActive = false;
		}

		// Flashes the panel for the keeper's direction and hides the others. Every slot has to
		// have been filled by RegisterGoalPanel before this loop runs.
		for (int i = 0; i < m_GoalPanels.Length; i++)
		{
			if (m_GoalPanels[i].m_ShotDirection == dir)
			{
				m_GoalPanels[i].FlashPanel();
			}
			else
			{
				m_GoalPanels[i].HidePanel();
			}
		}
	}

	public eShotDirection GetShotDirection()
	{
		return m_ShotDirection;
	}

	public eShotDirection GetGoalkeeperDirection()
	{
		return m_GoalkeeperDirection;
	}

	public eState GetState()
	{
		return m_State;
	}

	public void DisableDefenders()
	{
		if (m_Defenders != null)
		{
			for (int i = 0; i < m_Defenders.Length; i++)
			{

				m_Defenders[i].gameObject.SetActive(false);
			}
		}
	}

	public void RegisterKeyUIObject(GameObject keysUIObject)
	{
		m_KeysUIObject = keysUIObject;
		// Matches the key UI to whether shooting is currently running.
		m_KeysUIObject.SetActive(this.enabled);
	}

	void ProcessDefendPanelInput()
	{
		GameObject hitObject = cMasterManager.GetInstance().m_InputManager.GetScreenRaycast();
		if (hitObject != null)
		{
			// The hit object is expected to carry a cPenaltiesInput whose input type gives the
			// chosen direction.
			this.DefendPenaltyShot(hitObject.GetComponent<cPenaltiesInput>().m_InputType);
		}
	}


	void TryUpdatePitchTexture()
	{
		// The two materials are looked up by name once and then cached. Both grass objects must be
		// assigned, and each must carry a material named Pitch_Shooting.
		if (m_PitchSharedMaterial == null || m_PitchShootingSharedMaterial == null)
		{
			Renderer renderer = m_ShootingGrass.GetComponent<Renderer>();
			for (int i = 0; i < renderer.sharedMaterials.Length; i++)
			{
				if (renderer.sharedMaterials[i].name == "Pitch_Shooting")
				{
					m_PitchSharedMaterial = renderer.sharedMaterials[i];
					break;
				}
			}

			renderer = m_PenaltiesGrass.GetComponent<Renderer>();
			for (int i = 0; i < renderer.sharedMaterials.Length; i++)
			{
				if (renderer.sharedMaterials[i].name == "Pitch_Shooting")
				{
					m_PitchShootingSharedMaterial = renderer.sharedMaterials[i];
					break;
				}
			}
		}

		cPitchManager.cPitch equippedPitch = cMasterManager.GetInstance().m_PitchManager.m_EquippedPitch;
		cPitchManager.eType type = equippedPitch.m_Type;
		// Textures are reassigned only when the equipped pitch type changes. Because these are
		// shared materials, the new texture shows on every renderer that uses them.
		if (type != m_CurrentPitchType)
		{
			m_CurrentPitchType = type;
			m_PitchSharedMaterial.mainTexture = equippedPitch.m_ShootingTexture;
			m_PitchShootingSharedMaterial.mainTexture = equippedPitch.m_ShootingTexture;
			cMasterManager.GetInstance().m_FieldManager.UpdateWeatherPFX(m_CurrentPitchType, true);
		}
	}

	public void RegisterInGameUIPlayerKit(GameObject playerKitObject)
	{
		m_InGameUIPlayerKit = playerKitObject;
	}

	public void SetTutorialActive(bool bActive)
	{
		if (m_ShootingArrow != null)
		{
			m_ShootingArrow.SetTutorialActive(bActive);
		}

		if (m_Goalkeeper != null)
		{
			m_Goalkeeper.SetTutorialActive(bActive);
		}
		this.m_bTutorialActive = bActive;
	}

	public void RegisterGoalPanel(cGoalPanel goalPanel)
	{
		// A later panel for the same direction replaces the earlier one.
		m_GoalPanels[(int)goalPanel.m_ShotDirection] = goalPanel;
	}
}
