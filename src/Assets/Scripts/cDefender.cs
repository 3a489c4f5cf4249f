/*
 * Drives one defender that either stands still or strafes sideways. It shows either a coloured
 * player model or a mascot model that matches the enemy team. Awake builds one hidden mascot per
 * mascot character, keyed by its ID. SetupDefender then picks the model, animation, colours and
 * movement. Update sways a strafing defender, and the first ball hit stops it and plays a sound
 * once.
 */
using UnityEngine;
using System.Collections.Generic;

public class cDefender : MonoBehaviour
{
	public enum eMoveType
	{
		STATIC,
		MOVE
	}

	public eMoveType 	m_Type;
	public float		m_fSpeed = 1.0f;
	public float		m_fRange;

	private float	m_fTimer;

	private Animation	m_Animation;
	private cCharacterColours	m_CharacterColours;
	private	Vector3		m_InitialPosition = new Vector3(0, 0, 0);

	private Dictionary<string, cObstacleReferences>	m_Mascots = new Dictionary<string, cObstacleReferences>();
	private bool m_bMascot;
	private cObstacleReferences m_ActiveMascot;

	private bool bPlayedHitByBallSound;

	private void Awake()
	{
		m_Animation 		= GetComponentInChildren<Animation>();
		m_CharacterColours 	= GetComponentInChildren<cCharacterColours>();

		// Starts inactive; without a master manager no mascots are built at all.
		gameObject.SetActive( false);

		if( cMasterManager.GetInstance() == null)
		{
			return;
		}

		cCharacterManager.cCharacterItem[] characters = cMasterManager.GetInstance().m_CharacterManager.m_Characters;

		for( int ii = 0; ii < characters.Length; ii++)
		{
			if( characters[ii].m_bMascot)
			{
				GameObject go = Instantiate( characters[ii].m_CharacterPrefab );
				go.transform.SetParent( transform );
				go.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
				go.transform.localEulerAngles = new Vector3( 270.0f, 180.0f, 0.0f);
			
				// Add throws on a repeated ID, so each mascot character needs a distinct ID.
				m_Mascots.Add( characters[ii].m_SoomlaID, go.GetComponent<cObstacleReferences>() );

				go.SetActive( false );
			}
		}
	}

	public void SetupDefender( cDefenderSetup data)
	{
		cCharacterManager.cCharacterItem enemyTeam = cMasterManager.GetInstance().m_TournamentManager.GetEnemyTeam();

		m_bMascot = enemyTeam.m_bMascot;

		// Hides the previous mascot so that a reused defender shows only one model.
		if( m_ActiveMascot)
		{
			m_ActiveMascot.gameObject.SetActive( false );
			m_ActiveMascot = null;
		}

		if( this.m_bMascot)
		{
			// The indexer throws if this team's ID got no mascot in Awake.
			m_ActiveMascot = m_Mascots[enemyTeam.m_SoomlaID ];

			m_ActiveMascot.gameObject.SetActive( true );
			m_CharacterColours.gameObject.SetActive( false );

		}
		else
		{
			m_CharacterColours.gameObject.SetActive( true );
		}

		m_fTimer  				= 0.0f;
		m_Type					=	data.m_MoveType;
		m_fSpeed 				= 	data.m_fMovementSpeed;
		m_fRange 				= 	data.m_fMovementRange;
		m_InitialPosition    	= 	data.m_DefenderPosition;
		transform.localPosition   		= 	data.m_DefenderPosition;
		transform.localEulerAngles 		= 	data.m_Rotation;

		if( m_Type == eMoveType.MOVE)
		{
			if( m_bMascot)
			{
				m_ActiveMascot.m_Animation.Play( "defender_strafing");
			}
			else
			{
				m_Animation.Play( "defender_strafing" );
			}
		}
		else
		{
			if( m_bMascot)
			{
				m_ActiveMascot.m_Animation.Play( "defender_idle");
			}
			else
			{
				m_Animation.Play( "defender_idle" );
			}
		}

		if( !m_bMascot)
		{
			cColoursManager		coloursManager = cMasterManager.GetInstance().m_ColoursManager;
			cTeamColours		playerTeamColor = cMasterManager.GetInstance().m_CharacterManager.m_EquippedCharacter.m_TeamColours;
			cTeamColours		enemyTeamColours = cMasterManager.GetInstance().m_TournamentManager.GetEnemyTeamColours( playerTeamColor.ColourGroup );

			// Skin and hair are randomised on every setup.
			enemyTeamColours.Skin = coloursManager.GetRandomSkinColour();
			enemyTeamColours.Hair = coloursManager.GetRandomHairColour();

			m_CharacterColours.UpdateColours(enemyTeamColours);
		}

		bPlayedHitByBallSound = false;
	}

	private void Update() 
	{
		if( m_Type == eMoveType.MOVE)
		{
			// The timer is a phase in 0..1 advanced by speed in cycles per second: at speed 0.5,
			// one full sweep takes 2 seconds.
			m_fTimer += Time.deltaTime * m_fSpeed ;

			if( m_fTimer > 1.0f)
			{
				m_fTimer-=1.0f;
			}

			// Sways along local x: phase 0.25 gives +range and 0.75 gives -range around the
			// initial position.
			transform.localPosition = m_InitialPosition + new Vector3(Mathf.Sin( 2.0f * Mathf.PI * m_fTimer) * m_fRange, 0.0f, 0.0f);
		}
	}

	void OnCollisionEnter(Collision collision)
	{
		if (collision.gameObject.CompareTag("BALL"))
		{
			// A ball hit freezes the defender in place; the flag limits the sound to once per
			// setup.
			m_Type = eMoveType.STATIC;

			if(	!bPlayedHitByBallSound)
			{
				bPlayedHitByBallSound = true;

				cAudioManager.GetInstance().TryPlaySound( cAudioManager.eSound.DEFENDER_HIT_BY_BALL, null, true );
			}
		}
	}
}
