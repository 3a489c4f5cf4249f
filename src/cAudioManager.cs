using System.Collections.Generic;
using UnityEngine;

public class cAudioManager : MonoBehaviour 
{
	public enum eAmbient
	{
		CROWD_IDLE_LOOP = 0,
		CROWD_IDLE_LOOP_SIMULATOR,
		
		NOT_SET
	}

	public enum eSound
	{
		PICKUP = 0,
		AI_COLLISION,
		PLAYER_COLLISION,
		KICKED_BALL,
		CHANGE_LANE,
		CROWD_CHEER,
		CROWD_GROAN,
		CATCH,
		BUTTON_PRESS,
		CELEBRATORY_STING,
		FOOTSTEP_LEFT,
		FOOTSTEP_RIGHT,
		REFEREE_WHISTLE,
		PLAYER_COLLISION_VOICE,
		FLYING_BALL,
        LOCKER_OPEN,
        KEYS_TICK_UP,
        GIFT_BOX_OPEN,
        CHARACTER_SELECT_LEFT_RIGHT,
        FAILED_LOCKER_SCREEN,
        SUCCESSFUL_LOCKER_STING,
        LOCKER_CLOSING,
        LOCKER_SHUFFLE,
        CROWD_EXCITED,
        REFEREE_WHISTLE_LONG,
        REFEREE_WHISTLE_SHORT,
        SPIN_ENEMY_SPINNER,
        MOVE_UP_LADDER,
        MOVE_DOWN_LADDER,
        WON_TROPHY,
        WARNING,
        SLIDE_TACKLE,
        DEFENDER_HIT_BY_BALL,
        HIT_GOALPOSTS,
        KEEPER_HIT_BY_BALL,
        SCORE_INCREASE,
        COUNT,
		NOT_SET = -1
	}

	public enum eMusic 
	{
		MAIN_MUSIC = 0,
		RESULTS_STING,

		NOT_SET
	}

	private struct cSoundData
	{
		public eSound			m_Type;
		public bool				m_bLoop;
		public AudioClip		m_AudioClip;
        public float delay;
		public float volume;
	};

	[System.Serializable]
	public class cSoundClipInfo 
	{
		[HideInInspector]
		public string name;

		public eSound sound;

		[HideInInspector]
		public string filePath;

		public bool looped;

        public float delay;

        public bool UISound;

		public float volume = 1.0f;
	}

	[System.Serializable]
	public class cMusicClipInfo 
	{
		[HideInInspector]
		public string name;

		public eMusic music;

		[HideInInspector]
		public string filePath;

		public bool looped;

		public float volume = 1.0f;
	}

	[System.Serializable]
	public class cAmbientClipInfo 
	{
		[HideInInspector]
		public string name;

		public eAmbient ambient;

		[HideInInspector]
		public string filePath;

		public float volume = 1.0f;
	}

	private struct sQueue
	{
		public eMusic m_Music;
		public bool m_bOverrideFade;
		public float m_fFadeTime;
		public bool m_bFade;
		public float? m_fFadeAfter;
	}

	private eMusic m_CurrentMusic = eMusic.NOT_SET;
	//This is set when we choose a new ambient sound.  It is then used again when an ad is played
	//in order to restart the correct ambient
	private cAmbientClipInfo m_CurrentAmbient = null;

	// This is the index of the audio channel that will be used for playing the next sound.
	private int m_NextFreeChannel = 0;

	// Music will alternate between these two sources.
	private int m_CurrentMusicSource = 0;

	// All sounds that have been loaded.
	private Dictionary<eSound, cSoundData> m_SoundsLoaded = new Dictionary<eSound, cSoundData>();

	// Temporary, used to store sound data when we load it.
	private cSoundData m_TemporarySoundData;

    // All sounds that should be faded out.
    private List<int> m_SoundsToFadeOut = new List<int>();

    // Reference to audio sources.
    private AudioSource[] m_MusicSource = new AudioSource[2];
	private AudioSource m_Ambient;

	[Header("List of audio clips used in the game")]
    public List<cSoundClipInfo> m_SoundsList = new List<cSoundClipInfo>();

    private bool[] m_ChannelAudioPaused;

    private eSound[] m_SoundsPlayedOnChannel;

    private AudioSource[] m_Channels;

	private List<cIngameSound> m_IngameSounds = new List<cIngameSound>();

	public List<cMusicClipInfo> m_MusicList = new List<cMusicClipInfo>();

	public List<cAmbientClipInfo> m_AmbientList = new List<cAmbientClipInfo>();

	private AudioClip[] m_Musiclips;

	private ResourceRequest m_AmbientRequest = null;

	private Dictionary<eSound, bool> m_SoundIsUsedInUI = new Dictionary<eSound, bool>();
	private Dictionary<eSound, float> m_SoundIsDelayed = new Dictionary<eSound, float>();
	private Dictionary<eSound, bool> m_SoundIsLooped = new Dictionary<eSound, bool>();
	private Dictionary<eSound, float> m_SoundVolume = new Dictionary<eSound, float>();
	private Dictionary<eSound, string> m_SoundsPath = new Dictionary<eSound, string>();
	private Dictionary<eAmbient, cAmbientClipInfo> m_AmbientClipInfo = new Dictionary<eAmbient, cAmbientClipInfo>();
	private Dictionary<eMusic, cMusicClipInfo> m_MusicClipInfo = new Dictionary<eMusic, cMusicClipInfo>();

	private bool m_bMusicEnabled = true;
	private bool m_bSoundEnabled = true;
	private bool m_bSoundsPaused = false;


	//This allows public access to the Audio Manager from anywhere
	private static cAudioManager m_Instance = null;
	public static cAudioManager GetInstance() 
	{
		return m_Instance;
	}

	[Tooltip("If set to true, the script will find Audio Listener and set it as parent of this GameObject")]
	[Space(2)]
	public bool m_AutoAttachToAudioListener = true;
	[Tooltip("How many sounds (max) do you want to be able to play simultaneously?")]
	[Range(2, 128)]
	public int m_AudioChannels = 32;

	[Header("Music fade in/out global settings")]
	public bool m_MusicShouldFadeInOut = true;
	public float m_MusicFadeTime = 0.5f;

	private float m_fCurrentMusicFadeTime = 0.5f;
	private float m_fMusicFadeTimer = 0.0f;
	private float m_fMusicFadeStartVolume = 0.0f;
	private float m_fMusicFadeEndVolume = 0.0f;

	private enum eAmbientSwitchState
	{
		FADE_OUT = 0,
		RELOAD,
		FADE_IN,
		DONE
	}

	private enum eMusicSwitchState
	{
		FADE_OUT_THEN_IN = 0,
		FADE_IN,
		FADE_OUT,
		DONE
	}
	private eAmbientSwitchState m_AmbientSwitchState = eAmbientSwitchState.DONE;

	private eMusicSwitchState m_MusicSwitchState = eMusicSwitchState.DONE;
	
	private cAudioManager.sQueue m_BatchQueue = new cAudioManager.sQueue();

	private List<cAudioManager.sQueue> m_MusicQueue = new List<cAudioManager.sQueue>();
	
	void Awake()
	{
		if(m_Instance == null)
		{
			m_Instance = this;
			DontDestroyOnLoad(gameObject);
		}
		else
		{
			Destroy(this);
			return;
		}
		
		if(m_AutoAttachToAudioListener)
		{
			AudioListener al = FindObjectOfType<AudioListener>();
			if(al)
			{
				transform.parent = al.transform;
				transform.localPosition = Vector3.zero;
			}
			else
			{
				Debug.LogError("There is no Audio Listener in the scene!");
			}
		}

		//This just fills our dictionaries up with all the stuff we need
		//to load the audio.
		for (int i = 0; i < m_SoundsList.Count; ++i)
		{
			if (m_SoundsList[i].sound == eSound.NOT_SET)
			{
				continue;
			}

            if (m_SoundsList[i].looped)
            {
                m_SoundIsLooped.Add(m_SoundsList[i].sound, true);
            }
            m_SoundVolume.Add(m_SoundsList[i].sound, m_SoundsList[i].volume);
            m_SoundsPath.Add(m_SoundsList[i].sound, m_SoundsList[i].filePath);
			if (m_SoundsList[i].delay > 0.0f)
            {
				m_SoundIsDelayed.Add(m_SoundsList[i].sound, m_SoundsList[i].delay);
			}
			if (m_SoundsList[i].UISound)
			{
				m_SoundIsUsedInUI.Add(m_SoundsList[i].sound, true);
			}
		}

		for (int i = 0; i < m_MusicList.Count; ++i)
		{
			m_MusicClipInfo.Add(m_MusicList[i].music, m_MusicList[i]);
		}

		for (int i = 0; i < m_AmbientList.Count; ++i)
		{
			m_AmbientClipInfo.Add(m_AmbientList[i].ambient, m_AmbientList[i]);
		}

        // Set up audio channels.
        m_ChannelAudioPaused = new bool[m_AudioChannels];
        m_SoundsPlayedOnChannel = new eSound[m_AudioChannels];
        m_Channels = new AudioSource[m_AudioChannels];
        m_Musiclips = new AudioClip[(int)eMusic.NOT_SET];
		for (int i = 0; i < m_Channels.Length; ++i)
		{
			GameObject ag = new GameObject ("Channel_" + i);
			ag.transform.parent = gameObject.transform;
			ag.transform.localPosition = Vector3.zero;
			m_Channels[i] = ag.AddComponent<AudioSource>();
			m_Channels[i].playOnAwake = false;
			m_SoundsPlayedOnChannel[i] = eSound.COUNT;
            m_ChannelAudioPaused[i] = false;
        }

		GameObject a = new GameObject ("Ambient");
		a.transform.parent = gameObject.transform;
		a.transform.localPosition = Vector3.zero;
		m_Ambient = a.AddComponent<AudioSource>();
		m_Ambient.loop = true;
		m_Ambient.playOnAwake = false;
		m_Ambient.ignoreListenerVolume = true;

		for (int i = 0; i < m_MusicSource.Length; ++i)
        {
			GameObject M = new GameObject ("Music_" + i);
			M.transform.parent = gameObject.transform;
			M.transform.localPosition = Vector3.zero;
			m_MusicSource[i] = M.AddComponent<AudioSource>();
			m_MusicSource[i].ignoreListenerVolume = true;
			m_MusicSource[i].playOnAwake = false;
		}

		LoadCommonSounds ();
		LoadMusic();
    }

	void Start()
	{
		bool bNoAudioSave = cMasterManager.GetInstance().m_PlayerSave.GetSaveData().GetPlayerSetting(cSaveDataComponent_Player.ePlayerSettings.PLAYER_HAS_DISBLED_MUSIC);

		m_bMusicEnabled = !bNoAudioSave;
		m_bSoundEnabled = !bNoAudioSave;
	}

	private bool m_IsWaitingForAdvertToFinish = false;	

	void Update () 
	{
		bool isAdActive = AdFrameworkManager.GetInstance().IsActive();

		//If our state is the wrong way around then fix it now
		if (!m_IsWaitingForAdvertToFinish && isAdActive)
		{
			//Ad has just started
			Debug.Log("Ad has now started, stopping sound");
			AudioListener.pause = true;
			m_IsWaitingForAdvertToFinish = true;
		}
		if (m_IsWaitingForAdvertToFinish && !isAdActive)
		{
			//Ad has just stopped
			Debug.Log("Ad has now finished, restore sound");
			m_IsWaitingForAdvertToFinish = false;
			AudioListener.pause = false;
		}

		//Ambients can have been switched during an ad.  Make sure the change in ambience is applied
		
		if (m_AmbientSwitchState != eAmbientSwitchState.DONE && !m_bSoundsPaused)
		{
			switch (m_AmbientSwitchState)
			{
			case eAmbientSwitchState.FADE_OUT:
				if (m_Ambient.clip != null)
				{
					m_Ambient.volume = Mathf.Max(m_Ambient.volume - Time.deltaTime * 6.0f, 0.0f);
					if (m_Ambient.volume == 0.0f)
					{
						if( m_bSoundEnabled )
						{
							m_Ambient.Stop();
						}
						Resources.UnloadAsset(m_Ambient.clip);
						m_Ambient.clip = null;
					}
				}
				else
				{
					if (m_CurrentAmbient == null)
					{
						m_AmbientSwitchState = eAmbientSwitchState.DONE;
					}
					else
					{
						m_AmbientSwitchState = eAmbientSwitchState.RELOAD;
					}
				}
				break;
			case eAmbientSwitchState.RELOAD:
				if (m_AmbientRequest != null && m_AmbientRequest.isDone)
				{
					m_Ambient.clip = m_AmbientRequest.asset as AudioClip;
					if( m_bSoundEnabled )
					{
						m_Ambient.Play();
					}
					m_AmbientRequest = null;
					m_AmbientSwitchState = eAmbientSwitchState.FADE_IN;
				}
				break;
			case eAmbientSwitchState.FADE_IN:
				m_Ambient.volume = Mathf.Min(m_CurrentAmbient.volume, m_Ambient.volume + Time.deltaTime * 6.0f);
				if (m_Ambient.volume == m_CurrentAmbient.volume)
				{
					m_AmbientSwitchState = eAmbientSwitchState.DONE;
				}
				break;
			}
		}

		if ( m_bMusicEnabled && m_MusicSwitchState != eMusicSwitchState.DONE && m_MusicSource[m_CurrentMusicSource] != null )
		{			 
			switch ( m_MusicSwitchState )
			{
			case eMusicSwitchState.FADE_OUT:
                m_fMusicFadeTimer = Mathf.Min(1.0f, m_fMusicFadeTimer+(Time.deltaTime/m_fCurrentMusicFadeTime));
                

                //	Ok, we need to take the end volume and start volume in consideration here now!
                float currentVolumeOut = Mathf.Lerp(m_fMusicFadeStartVolume, 0.0f, m_fMusicFadeTimer);
				m_MusicSource[m_CurrentMusicSource].volume = currentVolumeOut;
				if (m_fMusicFadeTimer == 1.0f)
				{
					m_MusicSource[m_CurrentMusicSource].Stop();
					m_MusicSwitchState = eMusicSwitchState.DONE;
				}
				break;
			
			case eMusicSwitchState.FADE_IN:
                m_fMusicFadeTimer = Mathf.Min(1.0f, m_fMusicFadeTimer+(Time.deltaTime/m_fCurrentMusicFadeTime));

                //	Ok, we need to take the end volume and start volume in consideration here now!
                float currentVolumeIn = Mathf.Lerp(m_fMusicFadeStartVolume, m_fMusicFadeEndVolume, m_fMusicFadeTimer);
				m_MusicSource[m_CurrentMusicSource].volume = currentVolumeIn;
				if (m_fMusicFadeTimer == 1.0f)
				{
					m_MusicSwitchState = eMusicSwitchState.DONE;
				}
				break;
			
			case eMusicSwitchState.FADE_OUT_THEN_IN:
                m_fMusicFadeTimer = Mathf.Min(1.0f, m_fMusicFadeTimer+(Time.deltaTime/m_fCurrentMusicFadeTime));

                //	Ok, we need to take the end volume and start volume in consideration here now!
                float currentVolumeOutThenIn = Mathf.Lerp(m_fMusicFadeStartVolume, 0.0f, m_fMusicFadeTimer);
				m_MusicSource[m_CurrentMusicSource].volume = currentVolumeOutThenIn;
				if (m_fMusicFadeTimer == 1.0f)
				{
					m_MusicSource[m_CurrentMusicSource].Stop();
					m_MusicSwitchState = eMusicSwitchState.FADE_IN;
					m_CurrentMusicSource = 1 - m_CurrentMusicSource;
					m_fMusicFadeTimer = 0.0f;
					m_fMusicFadeStartVolume = 0.0f;
					if (m_bMusicEnabled)
					{
						m_MusicSource[m_CurrentMusicSource].Play();
					}
				}
				break;
			}
		}
		
		//Now tell any channels which are waiting on a sound to fade out... to do just that
		if(m_SoundsToFadeOut.Count > 0)
		{
			int i = 0;
			while(i < m_SoundsToFadeOut.Count)
			{
				m_Channels[m_SoundsToFadeOut[i]].volume = Mathf.Max(m_Channels[m_SoundsToFadeOut[i]].volume - Time.deltaTime * 3.0f, 0.0f);

				if(m_Channels[m_SoundsToFadeOut[i]].volume == 0.0f)
				{
					m_Channels[m_SoundsToFadeOut[i]].Stop();
					m_Channels[m_SoundsToFadeOut[i]].loop = false;

					m_SoundsPlayedOnChannel[m_SoundsToFadeOut[i]] = eSound.COUNT; 

					m_SoundsToFadeOut.RemoveAt(i);
				}
				else
				{
					++i;
				}
			}
		}

		//Finally we have the optional queue features therefore check for stuff in the queue
		if( m_MusicQueue.Count > 0 )
		{
			if( m_MusicSwitchState == eMusicSwitchState.DONE )
			{
				if( m_MusicSource[ m_CurrentMusicSource ] == null || m_MusicSource[ m_CurrentMusicSource ].isPlaying == false )
				{
					//play straight away!
					if( m_MusicQueue[0].m_bOverrideFade )
					{
						PlayMusic( m_MusicQueue[0].m_Music, m_MusicQueue[0].m_bFade, m_MusicQueue[0].m_fFadeTime );
					}
					else
					{
						PlayMusic( m_MusicQueue[0].m_Music );
					}
					
					//Remove from queue
					m_MusicQueue.RemoveAt(0);
				}
				else
				{
					if( m_MusicSource[ m_CurrentMusicSource ] && m_MusicSource[ m_CurrentMusicSource ].isPlaying )
					{
						if( m_MusicQueue[0].m_fFadeAfter != null )
						{
							float fFadeDuration = m_MusicQueue[0].m_fFadeAfter.Value;
							
							if( m_MusicSource[ m_CurrentMusicSource ].time > fFadeDuration )
							{
								if( m_MusicQueue[0].m_bOverrideFade )
								{
									PlayMusic( m_MusicQueue[0].m_Music, m_MusicQueue[0].m_bFade, m_MusicQueue[0].m_fFadeTime );
								}
								else
								{
									PlayMusic( m_MusicQueue[0].m_Music );
								}
								
								//Remove from queue
								m_MusicQueue.RemoveAt(0);
							}
						}
					}
				}
			}
		}
	}
	
	public void StopAllSounds()
	{
		//Just tells the audio manager to stop absolutely all sounds no matter what they are.
		//Used by the gameplay manager
		for(int i=0; i<m_Channels.Length; ++i)
		{
			m_ChannelAudioPaused[i] = false;

            if (m_SoundsPlayedOnChannel[i] != eSound.COUNT)
            {
				StopSound( m_SoundsPlayedOnChannel[i], false );
            }
		}
	}

	public void QueueMusic( eMusic music, float? fFadeAfter = null )
	{
		m_BatchQueue.m_bOverrideFade = false;
		m_BatchQueue.m_Music = music;
		m_BatchQueue.m_fFadeAfter = fFadeAfter;
		m_MusicQueue.Add( m_BatchQueue );
	}
	
	public void QueueMusic( eMusic music, bool bFade, float fFadeTime, float? fFadeAfter = null )
	{
		m_BatchQueue.m_bOverrideFade = true;
		m_BatchQueue.m_Music = music;
		m_BatchQueue.m_bFade = bFade;
		m_BatchQueue.m_fFadeTime = fFadeTime;
		m_BatchQueue.m_fFadeAfter = fFadeAfter;
		m_MusicQueue.Add( m_BatchQueue );
	}
	
	public void ClearQueue()
	{
		m_MusicQueue.Clear();
	}

	//The methods that control music
	public void PlayMusic( eMusic music ) 
	{
		if(m_Musiclips.Length == 0)
			return;

		if (m_CurrentMusic == music && m_MusicSource[m_CurrentMusicSource].clip != null && m_MusicSource[m_CurrentMusicSource].isPlaying && m_MusicSource[m_CurrentMusicSource].volume != 0.0 && m_MusicSwitchState == eMusicSwitchState.DONE)
		{
			//We are already playing that music
			return;
		}

		else if( !m_MusicShouldFadeInOut )
		{
			//Code to execute when our music is fade in/out disabled
			//Stop playing current track then begin playing next
			if (m_MusicSource[m_CurrentMusicSource].clip != null && m_bMusicEnabled)
			{
				m_MusicSource[m_CurrentMusicSource].Stop();
			}
			m_CurrentMusicSource = 1 - m_CurrentMusicSource;
			m_CurrentMusic = music;
			m_MusicSource[m_CurrentMusicSource].clip = m_Musiclips[(int)music];
			m_MusicSource[m_CurrentMusicSource].loop = m_MusicClipInfo[music].looped;
			m_MusicSource[m_CurrentMusicSource].volume = m_MusicClipInfo[music].volume;
			if (m_bMusicEnabled)
			{
				m_MusicSource[m_CurrentMusicSource].Play();
			}
		}
		
		else if (m_MusicSource[m_CurrentMusicSource].clip != null && !m_MusicSource[m_CurrentMusicSource].isPlaying || m_MusicSource[m_CurrentMusicSource].clip == null)
		{
			//Code to execute when we haven't got any music playing
			m_MusicSource[m_CurrentMusicSource].clip = m_Musiclips[(int)music];
			m_MusicSource[m_CurrentMusicSource].loop = m_MusicClipInfo[music].looped;
			m_MusicSource[m_CurrentMusicSource].volume = 0.0f;
			m_CurrentMusic = music;
			m_fCurrentMusicFadeTime = m_MusicFadeTime;
			m_fMusicFadeTimer = 0.0f;
			if (m_bMusicEnabled)
			{
				m_MusicSource[m_CurrentMusicSource].Play();
			}
			m_MusicSwitchState = eMusicSwitchState.FADE_IN;
			m_fMusicFadeStartVolume = 0.0f;
			m_fMusicFadeEndVolume = m_MusicClipInfo[music].volume;
		}
		else if( m_MusicShouldFadeInOut )
		{
			//Code to execute when our music is turned on, but we are playing something
			//we need to do a fade in out to our new track
			m_fCurrentMusicFadeTime = m_MusicFadeTime;
			m_MusicSource[1 - m_CurrentMusicSource].clip = m_Musiclips[(int)music];
			m_MusicSource[1 - m_CurrentMusicSource].loop = m_MusicClipInfo[music].looped;
			m_MusicSource[1 - m_CurrentMusicSource].volume = 0.0f;
			m_MusicSwitchState = eMusicSwitchState.FADE_OUT_THEN_IN;
			m_fMusicFadeStartVolume = m_MusicSource[m_CurrentMusicSource].volume;
			m_fMusicFadeEndVolume = m_MusicClipInfo[music].volume;
			m_fMusicFadeTimer = 0.0f;
			m_CurrentMusic = music;
		}
	}
	
	//Overload game music play method to allow for animation code!
	public void PlayMusic( eMusic music, bool bFade, float fFadeTime  )
	{
		if (m_CurrentMusic == music && m_MusicSource[m_CurrentMusicSource].clip != null && m_MusicSource[m_CurrentMusicSource].isPlaying && m_MusicSource[m_CurrentMusicSource].volume != 0.0 && m_MusicSwitchState == eMusicSwitchState.DONE)
		{
			//We are already playing that music
			return;
		}
		else if( !bFade )
		{
			//Code to execute when our music is fade in/out disabled
			//Stop playing current track then begin playing next
			if (m_MusicSource[m_CurrentMusicSource].clip != null && m_bMusicEnabled)
			{
				m_MusicSource[m_CurrentMusicSource].Stop();
			}
			m_CurrentMusicSource = 1 - m_CurrentMusicSource;
			m_CurrentMusic = music;
			m_MusicSource[m_CurrentMusicSource].clip = m_Musiclips[(int)music];
			m_MusicSource[m_CurrentMusicSource].loop = m_MusicClipInfo[music].looped;
			m_MusicSource[m_CurrentMusicSource].volume = m_MusicClipInfo[music].volume;
			if (m_bMusicEnabled)
			{
				m_MusicSource[m_CurrentMusicSource].Play();
			}
		}
		else if (m_MusicSource[m_CurrentMusicSource].clip != null && !m_MusicSource[m_CurrentMusicSource].isPlaying || m_MusicSource[m_CurrentMusicSource].clip == null)
		{
			//Code to execute when we haven't got any music playing
			m_MusicSource[m_CurrentMusicSource].clip = m_Musiclips[(int)music];
			m_MusicSource[m_CurrentMusicSource].loop = m_MusicClipInfo[music].looped;
			m_MusicSource[m_CurrentMusicSource].volume = 0.0f;
			m_CurrentMusic = music;
			m_fCurrentMusicFadeTime = fFadeTime;
			m_fMusicFadeTimer = 0.0f;
			if (m_bMusicEnabled)
			{
				m_MusicSource[m_CurrentMusicSource].Play();
			}
			m_MusicSwitchState = eMusicSwitchState.FADE_IN;
			m_fMusicFadeStartVolume = 0.0f;
			m_fMusicFadeEndVolume = m_MusicClipInfo[music].volume;
		}
		else if( bFade )
		{
			//Code to execute when our music is turned on, but we are playing something
			//we need to do a fade in out to our new track
			m_fCurrentMusicFadeTime = fFadeTime;
			m_MusicSource[1 - m_CurrentMusicSource].clip = m_Musiclips[(int)music];
			m_MusicSource[1 - m_CurrentMusicSource].loop = m_MusicClipInfo[music].looped;
			m_MusicSource[1 - m_CurrentMusicSource].volume = 0.0f;
			m_MusicSwitchState = eMusicSwitchState.FADE_OUT_THEN_IN;
			m_fMusicFadeStartVolume = m_MusicSource[m_CurrentMusicSource].volume;
			m_fMusicFadeTimer = 0.0f;
			m_CurrentMusic = music;
			m_fMusicFadeEndVolume = m_MusicClipInfo[music].volume;
		}
	}
	

	

	//Overload game music stop method to allow for animation code!
	public void StopMusic( bool bFadeOut, float fFadeOutTime, bool clearQueue = false  )
	{
		m_fCurrentMusicFadeTime = fFadeOutTime;
		if (bFadeOut)
		{
			m_fMusicFadeStartVolume = m_MusicSource[m_CurrentMusicSource].volume;
			//Smoothly fade music out
			m_fMusicFadeTimer = 0.0f;
			m_MusicSwitchState = eMusicSwitchState.FADE_OUT;
		}
		else if (m_MusicSource[m_CurrentMusicSource] != null)
		{
			//Immediately stop and unload music
			m_MusicSource[m_CurrentMusicSource].Stop();
		}

		//Can optionally stop the music from the music queue as well
		if( clearQueue )
		{
			ClearQueue();
		}
	}

	public void StopMusic()
	{
		m_fCurrentMusicFadeTime = m_MusicFadeTime;
		if (m_MusicShouldFadeInOut)
		{
			m_fMusicFadeStartVolume = m_MusicSource[m_CurrentMusicSource].volume;
			//Smoothly fade music out
			m_fMusicFadeTimer = 0.0f;
			m_MusicSwitchState = eMusicSwitchState.FADE_OUT;

		}
		else if (m_MusicSource[m_CurrentMusicSource] != null)
		{
			//Immediately stop and unload music
			m_MusicSource[m_CurrentMusicSource].Stop();
		}
	}

	void LoadMusic()
	{
		for(int i=0; i<(int)eMusic.NOT_SET; ++i)
		{
			m_Musiclips[i] = (AudioClip) Resources.Load(m_MusicClipInfo[(eMusic)i].filePath, typeof(AudioClip));
		}
	}

	public void ToggleMusicGlobal(bool bEnabled)
	{
		if (m_bMusicEnabled != bEnabled)
		{
			m_bMusicEnabled = bEnabled;
			if (bEnabled)
			{
				PlayMusic(m_CurrentMusic);
			}
			else
			{
				if (m_MusicSource[m_CurrentMusicSource].clip != null)
				{
					m_MusicSource[m_CurrentMusicSource].Stop();
				}
				if (m_MusicSource[1 - m_CurrentMusicSource].clip != null)
				{
					m_MusicSource[1 - m_CurrentMusicSource].Stop();
				}
			}
		}
		m_bMusicEnabled = bEnabled;
	}

	//The methods that control the ambient sound
	public void ChangeAmbient( eAmbient newAmbient )
	{
		if (newAmbient == eAmbient.NOT_SET)
		{
			m_CurrentAmbient = null;
			m_AmbientSwitchState = eAmbientSwitchState.FADE_OUT;
		}
		else if( m_CurrentAmbient == null || newAmbient != m_CurrentAmbient.ambient)
		{
			m_AmbientRequest = Resources.LoadAsync(m_AmbientClipInfo[newAmbient].filePath);
			m_CurrentAmbient = m_AmbientClipInfo[newAmbient];
			m_AmbientSwitchState = eAmbientSwitchState.FADE_OUT;
		}
	}

	public void StopAmbient()
	{
		m_CurrentAmbient = null;
		m_AmbientSwitchState = eAmbientSwitchState.FADE_OUT;
	}

	public void TryPlaySound(eSound sound, float? delay = null, bool allowDuplicates = true)
	{
		m_SoundsLoaded.TryGetValue(sound, out m_TemporarySoundData);
		if (!allowDuplicates)
        {
			for (int i = 0; i < m_SoundsPlayedOnChannel.Length; ++i)
            {
				if (m_SoundsPlayedOnChannel[i] == sound && m_Channels[i].isPlaying)
                {
					return;
                }
            }
        }
		if (m_TemporarySoundData.m_AudioClip != null)
        {
			if (!delay.HasValue && m_SoundIsDelayed.ContainsKey(sound))
            {
				delay = m_SoundIsDelayed[sound];
            }
			PlaySound(m_TemporarySoundData.m_AudioClip, sound, m_TemporarySoundData.m_bLoop, delay, m_TemporarySoundData.volume);
		}
        else
        {
			Debug.LogError("Trying to play sound which was not loaded properly -> " + sound + ". Check sounds list.");
        }
	}

	public void StopSound(eSound sound, bool bFadeOut = false)
	{
		if (m_SoundsLoaded.ContainsKey(sound))
		{
			for(int i=0; i<m_Channels.Length; ++i)
			{
				if (m_SoundsPlayedOnChannel[i] == sound && (m_Channels[i].isPlaying || m_ChannelAudioPaused[i]))
				{
					if (!bFadeOut)
					{
						m_Channels[i].Stop();
						m_Channels[i].loop = false;

						m_SoundsPlayedOnChannel[i] = eSound.COUNT;
					}
					else
					{
						m_SoundsToFadeOut.Add(i);
					}
					break;
				}
			}
		}
	}
	
	//More private methods than the last
	void PlaySound(AudioClip soundToPlay, eSound sound, bool bLoop, float? delay, float fVolume)
	{
		if(m_Channels[m_NextFreeChannel].loop && m_Channels[m_NextFreeChannel].isPlaying)
		{
			//Loop through all channels to see if there is an empty one available that
			//doesn't have looped audio playing
			for(int i=0; i < m_Channels.Length; ++i)
			{
				m_NextFreeChannel++;
				if(m_NextFreeChannel >= m_Channels.Length)
				{
					m_NextFreeChannel = 0;
				}

				if(!m_Channels[m_NextFreeChannel].loop || !m_Channels[m_NextFreeChannel].isPlaying)
				{
					break;
				}
			}
		}

		if(m_Channels[m_NextFreeChannel].isPlaying && m_bSoundEnabled)
		{
			m_Channels[m_NextFreeChannel].Stop ();
		}

		m_SoundsPlayedOnChannel[m_NextFreeChannel] = sound;

		m_Channels[m_NextFreeChannel].clip = soundToPlay;
		if (m_bSoundEnabled)
		{
			m_Channels[m_NextFreeChannel].volume = fVolume;
			if (!delay.HasValue)
			{
				m_Channels[m_NextFreeChannel].Play ();
			}
			else
			{
				m_Channels[m_NextFreeChannel].PlayDelayed(delay.Value);
			}
		}
		m_Channels[m_NextFreeChannel].loop = bLoop;

		//Iterate which channel is next in queue...
		m_NextFreeChannel++;
		if(m_NextFreeChannel >= m_Channels.Length)
		{
			m_NextFreeChannel = 0;
		}
	}
	
	//Load common sound system... loads sounds which are common to all levels and encounters
	void LoadCommonSounds()
	{
		for (eSound i = eSound.PICKUP; i < eSound.COUNT; ++i)
		{
			m_TemporarySoundData.m_Type = i;

            string filePath;
            if (m_SoundsPath.TryGetValue(i, out filePath))
            {
                m_TemporarySoundData.m_AudioClip = (AudioClip)Resources.Load(filePath, typeof(AudioClip));
                m_TemporarySoundData.m_bLoop = m_SoundIsLooped.ContainsKey(i);
                m_TemporarySoundData.volume = m_SoundVolume[i];
                m_SoundsLoaded.Add(i, m_TemporarySoundData);
            }
		}
	}

    public void RegisterInGameSound(cIngameSound sound)
    {
        m_IngameSounds.Add(sound);
    }

    //Pass in true to stop all sounds from playing
	public void PauseIngameSounds(bool bPaused)
	{
		if (!m_bSoundEnabled) //Prevent special case where we Pause again when audio is already disabled.
		{
			return;
		}

		for (int i = 0; i < m_IngameSounds.Count; ++i)
		{
			m_IngameSounds[i].SetSoundPaused(bPaused);
		}
		
		if (!bPaused)
		{
			if (m_CurrentAmbient != null)
			{
				m_Ambient.UnPause();
			}

			for (int i = 0; i < m_Channels.Length; ++i)
			{
				if (m_ChannelAudioPaused[i] == true)
				{
					m_ChannelAudioPaused[i] = false;
					m_Channels[i].UnPause();
				}
			}
		}
		else
		{
			if (m_CurrentAmbient != null)
			{
				m_Ambient.Pause();
			}

			for (int i = 0; i < m_Channels.Length; ++i)
			{
				if (m_Channels[i].isPlaying && !m_SoundIsUsedInUI.ContainsKey( m_SoundsPlayedOnChannel[i] ))
				{
					//We are playing a sound, but it isn't a sound used in the HUD, and we need to pause it
					m_ChannelAudioPaused[i] = true;
					m_Channels[i].Pause();
				}
			}
		}
		m_bSoundsPaused = bPaused;
	}

	public void ToggleSoundsGlobal(bool bEnabled)
	{
		if (m_bSoundEnabled && !bEnabled)
		{
			for (int i = 0; i < m_Channels.Length; i++)
			{
				if( m_Channels[i].clip != null )
				{
					m_Channels[i].Stop();
				}
				m_SoundsPlayedOnChannel[i] = eSound.COUNT;
			}
		}

		m_bSoundEnabled = bEnabled;
		
		for (int i = 0; i < m_IngameSounds.Count; ++i)
		{
			m_IngameSounds[i].SetSoundEnabled(bEnabled);
		}

		if (bEnabled)
		{
			m_Ambient.Play();
		}
		else
		{
			m_Ambient.Stop();
		}
	}

	//Simple way to check the state of global variables
	public bool IsAudioEnabled()
	{
		return m_bSoundEnabled;
	}

	public bool IsMusicEnabled()
	{
		return m_bMusicEnabled;
	}

	public bool IsSoundPlaying(eSound sound)
	{
		if (m_SoundsLoaded.ContainsKey(sound))
		{
			for(int i=0; i<m_SoundsPlayedOnChannel.Length; ++i)
			{
				if (m_SoundsPlayedOnChannel[i] == sound)
				{
					if( m_Channels[i].isPlaying == true )
					{
						return true;
					}
					else
					{
						continue;
					}
				}
			}
		}
		return false;
	}
}
