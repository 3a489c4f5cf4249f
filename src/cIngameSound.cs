/*
 * Plays footstep clips through the object's AudioSource and follows the audio manager's state: it
 * registers with the manager on Start, then pauses, stops or restarts the source when told, and
 * plays chosen clips only while audio is enabled.
 */
using UnityEngine;

public class cIngameSound : MonoBehaviour
{
	public bool m_bAutoPlay = true;

	private AudioSource m_AudioSource;
	private cAudioManager m_AudioManager;

	public AudioClip[] m_AvailableSounds = new AudioClip[(int)eSound.COUNT];

	public enum eSound
	{
		FOOTSTEP_RIGHT,
		FOOTSTEP_LEFT,
        COUNT // MUST ALWAYS BE LAST
    };

    void Start ()
	{
		m_AudioManager = cAudioManager.GetInstance();
		m_AudioManager.RegisterInGameSound( this );
		m_AudioSource = gameObject.GetComponent<AudioSource>();
	}

	void OnEnable()
	{
		// On first activation OnEnable runs before Start, so the source is still null and nothing
		// plays.
		if ( m_AudioSource )
		{
			if ( m_AudioManager.IsAudioEnabled() )
			{
				if ( !m_AudioSource.isPlaying && m_bAutoPlay ) 
				{
					m_AudioSource.Play();
				}
			}
			else
			{
				m_AudioSource.Stop();
			}
		}
	}

	public void SetSoundPaused( bool bPaused )
	{
		if ( m_AudioSource )
		{
			if ( bPaused )
			{
				m_AudioSource.Pause();
			}
			else
			{
				m_AudioSource.UnPause();
			}
		}
	}

	public void SetSoundEnabled( bool bEnabled )
	{
		if ( m_AudioSource )
		{
			if ( bEnabled )
			{
				if ( m_bAutoPlay ) 
				{
					m_AudioSource.Play();
				}
			}
			else
			{
				m_AudioSource.Stop();
			}
		}
	}

	public void PlaySound( eSound sound, float fMinPitch = 0.0f, float fMaxPitch = 0.0f )
	{
		if ( m_AudioManager.IsAudioEnabled() && m_AudioSource.enabled )
		{
			m_AudioSource.clip = m_AvailableSounds[(int)sound];

			if ( fMaxPitch > 0.0f )
			{
				// The random offset lowers pitch: a range of 0.1 to 0.2 gives 0.8 to 0.9; with
				// fMaxPitch at zero the last pitch stays.
				m_AudioSource.pitch = 1.0f - Random.Range( fMinPitch, fMaxPitch );
			}

			m_AudioSource.Play();
		}
	}
}
