using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ElneRex.ZendeNor
{
	// this is a compenent to be placed on text in a Gamecenter login button to update it's dispaly based on it's login status
	public class cNativeSocialLoginStatusDisplay : MonoBehaviour
	{
		public Text m_UnityLoginTextComponent;
		public TextMeshProUGUI m_TMProLoginTextComponent;
		public float m_CheckFrequency = 0.5f;
		
		public string m_NotLoggedInText = "Log In";
		public string m_LoggedInText = "Open";
		public string m_LoggingInText = "Logging In";
		
		private float m_Timer;
		
		// keep a local state to avoid resetting the text each frame
		private bool m_IsLoggedIn = false;
		
		void	Start()
		{
			// With no text target it never calls SetupDefault or the first refresh, but Update
			// still polls the agent.
			if (m_UnityLoginTextComponent == null && m_TMProLoginTextComponent == null)
			{
				Debug.LogError("No Text connected to GameCenter Login Component");
			}
			else
			{
				SetupDefault();
				// SetupDefault has just cleared m_IsLoggedIn, so this refresh changes the text
				// only if the agent is already logged in.
				ForceImmediateRefresh();
			}
		}
		
		void	Update()
		{
			DoUpdate();
		}
		
		void	DoUpdate()
		{
			m_Timer += Time.deltaTime;
			if (m_Timer >= m_CheckFrequency)
			{
				NativeSocialAgent agent = cNativeSocial.Agent;
				
				// Reset to zero rather than subtracting the interval, so any extra time past the
				// threshold is dropped.
				m_Timer = 0;
				if (agent.IsLoggedIn())
				{
					if (m_IsLoggedIn == false)
					{
						SetText(m_LoggedInText);
						m_IsLoggedIn = true;
					}
				}
				else
				{
					if (m_IsLoggedIn == true)
					{
						SetText(m_NotLoggedInText);
						m_IsLoggedIn = false;
					}
				}
			}
		}
		
		void	SetupDefault()
		{
			SetText(m_NotLoggedInText);
			m_IsLoggedIn = false;
		}
		
		void	SetText(string text)
		{
			// Either or both text components may be assigned; each null one is skipped.
			if (m_TMProLoginTextComponent	!= null)	m_TMProLoginTextComponent.text = text;
			if (m_UnityLoginTextComponent	!= null)	m_UnityLoginTextComponent.text = text;
		}
		
		public void	ForceImmediateRefresh()
		{
			// Setting the timer to the frequency makes the threshold check in DoUpdate pass on
			// this call.
			m_Timer = m_CheckFrequency;
			DoUpdate();
		}
	}
}
