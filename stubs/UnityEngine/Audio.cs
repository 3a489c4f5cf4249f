// Stand-in for UnityEngine's audio types (Unity is absent): AudioSource, AudioClip, AudioListener. Nothing is heard:
// a source keeps its settings and whether it was told to play, pause or stop.
namespace UnityEngine
{
	public class AudioClip : Object
	{
	}

	public class AudioListener : Behaviour
	{
		public static bool pause { get; set; }
	}

	public class AudioSource : Behaviour
	{
		bool m_Paused;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public float time { get; set; }
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public bool ignoreListenerVolume { get; set; }
		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = true; m_Paused = false; }
		public void PlayDelayed(float delay) { Play(); }
		public void Stop() { isPlaying = false; m_Paused = false; time = 0f; }
		public void Pause()
		{
			m_Paused = isPlaying;
			isPlaying = false;
		}
		public void UnPause()
		{
			isPlaying |= m_Paused;
			m_Paused = false;
		}
	}
}
