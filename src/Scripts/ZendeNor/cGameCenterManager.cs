using System.Collections.Generic;
using UnityEngine;

namespace ElneRex.ZendeNor
{
	// The iOS twin of cGoogleServicesManager: signs the local player in to Game Center through
	// UnityEngine.SocialPlatforms (Social.localUser) and adds them as the native social player.
	public class cGameCenterManager : cNativeSocialManager
	{
		private const string m_GameCenterFirstTimeKey = "GameCenter_Logged_In_Before";

		private static cGameCenterManager m_Instance = null;

		public static cGameCenterManager GetInstance()
		{
			return m_Instance;
		}

		void Awake()
		{
			if (m_Instance == null)
			{
				m_Instance = this;
				DontDestroyOnLoad(gameObject);
			}
			else
			{
				DestroyImmediate(this);
			}
		}

		public void Authenticate()
		{
			Social.localUser.Authenticate(OnAuthenticated);
		}

		private void OnAuthenticated(bool success)
		{
			if (!success)
			{
				cNativeSocialManager.OnAuthenticatedFailed.Invoke();
				return;
			}

			Dictionary<string, string> player = new Dictionary<string, string>();
			player.Add("id", Social.localUser.id);
			player.Add("username", Social.localUser.userName);
			player.Add("underage", "FALSE");
			player.Add("avatar", string.Empty);

			cSocialPlayerManager.GetInstance().AddSocialPlayer(eSocialType.SOCIAL_NATIVE, player, true);

			if (PlayerPrefs.GetInt(m_GameCenterFirstTimeKey) == 0)
			{
				PlayerPrefs.SetInt(m_GameCenterFirstTimeKey, 1);
				cNativeSocialManager.OnFirstEverAuthenticatedSuccess.Invoke();
			}

			cNativeSocialManager.OnAuthenticatedSuccess.Invoke();
		}
	}
}
