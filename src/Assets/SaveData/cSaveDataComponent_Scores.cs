/*
 * Keeps a score per leaderboard slot and the highest level reached, synced with the social player
 * manager around file operations. Before a save, scores and level are copied from the social
 * player into the save object; after a load they are pushed back, the level only if larger.
 * Deleting the file also resets all of the social player's data. One instance survives scene loads
 * and creates fresh data in Awake.
 */
using UnityEngine;
using System.Collections.Generic;
using ElneRex.ZendeNor;

namespace ElneRex.SaveData
{
	[RequireComponent(typeof(cSaveDataManager))]
	public class cSaveDataComponent_Scores : cSaveDataComponent 
	{
		[System.Serializable]
		public class cSaveDataScores : cSaveData
		{
			/// <summary>
			/// Score index i matches leaderboard mode index i in the social manager, so the order
			/// of modes must stay the same between save and load.
			/// </summary>
			public const int m_MaxNumLeaderboards = 1000;
			/// <summary>
			/// Private fields are still written by BinaryFormatter, so this level is saved with the
			/// scores.
			/// </summary>
			private int m_HighestLevel = 0;

			[SerializeField]
			private List<int> m_Scores = new List<int>();
			public cSaveDataScores()
			{
				ResetToDefault();
			}
			
			private void ResetToDefault()
			{
				m_Scores.Clear ();
				m_Scores.Capacity = m_MaxNumLeaderboards;
				
				for(int i=0;i<m_MaxNumLeaderboards;++i)
				{
					m_Scores.Add (0);
				}
				m_HighestLevel = 0;
			}
			public void UpdateSocialData()
			{
				if(cSocialPlayerManager.GetInstance() != null)
				{
					m_HighestLevel = cSocialPlayerManager.GetInstance ().GetMe ().GetPlayerGameData ().GetHighestLevel ();
				}
			}
			public void LoadSocialData()
			{
				if(cSocialPlayerManager.GetInstance() != null)
				{
					// ONLY_IF_LARGER keeps a higher level the social player already holds.
					cSocialPlayerManager.GetInstance ().GetMe ().GetPlayerGameData ().UpdateHighestLevel (m_HighestLevel, cSocialPlayerGameData.eUpdateDataRules.ONLY_IF_LARGER);
				}
			}


			public void UpdateHighscores ()
			{
				if(cSocialPlayerManager.GetInstance() != null)
				{
					int numLeaderboards = cSocialPlayerManager.GetInstance().GetNumberOfLeaderboardModes();
					for(int i=0;i<numLeaderboards;++i)
					{
						m_Scores[i] = cSocialPlayerManager.GetInstance().GetMe().GetHighscore(cSocialPlayerManager.GetInstance().m_LeaderboardModes[i].m_LeaderboardName);
					}
				}
			}

			public void LoadSocialPlayerHighscores()
			{
				if(cSocialPlayerManager.GetInstance() != null)
				{
					int numLeaderboards = cSocialPlayerManager.GetInstance().GetNumberOfLeaderboardModes();
					for(int i=0;i<numLeaderboards;++i)
					{
						cSocialPlayerManager.GetInstance().GetMe().SetHighscore(m_Scores[i], cSocialPlayerManager.GetInstance().m_LeaderboardModes[i].m_LeaderboardName);
					}
				}
			}
		};
		
		private static cSaveDataComponent_Scores m_sInstance = null;
		
		void Awake () 
		{
			if(m_sInstance == null)
			{
				DontDestroyOnLoad(gameObject);
				m_sInstance = this;
				// Zeroed data exists before any load, so saving works even when no file was read.
				m_SaveData = new cSaveDataScores();
			}
			else
			{
				DestroyImmediate(gameObject);
			}
		}
		
		public static cSaveDataComponent_Scores GetInstance()
		{
			return m_sInstance;
		}
		
		public cSaveDataScores GetSaveData()
		{
			return (cSaveDataScores)m_SaveData;
		}

		protected override void BeforeSave ()
		{
			((cSaveDataScores)m_SaveData).UpdateHighscores();
			((cSaveDataScores)m_SaveData).UpdateSocialData();
		}

		/// <summary>
		/// Runs whenever LoadFile is called, even after a failed read, and then pushes whatever
		/// data the component currently holds.
		/// </summary>
		protected override void AfterLoad ()
		{
			((cSaveDataScores)m_SaveData).LoadSocialPlayerHighscores();
			((cSaveDataScores)m_SaveData).LoadSocialData();
		}

		protected override void AfterDelete ()
		{
			if(cSocialPlayerManager.GetInstance() != null)
			{
				cSocialPlayerManager.GetInstance().GetMe().ResetAllData();
			}
		}
		
		public override void ObjectToSaveData (object obj)
		{
			m_SaveData = (cSaveDataScores)obj;
		}
	}

}
