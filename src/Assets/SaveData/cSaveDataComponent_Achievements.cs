/*
 * Tracks achievement progress as percentages in a float array, saved through the base component,
 * and reports changed values to the native social layer. One instance survives scene loads, and
 * later copies destroy themselves in Awake. SetAchievementProgress records a value and marks its
 * slot dirty, SubmitAchievements sends only dirty slots and clears their marks, and
 * ResubmitCompletedAchievements resends every finished one. A store currency event completes the
 * key-collecting achievement once the key balance reaches three.
 */
using UnityEngine;
using System.Collections.Generic;
using ElneRex.SaveData;
using ElneRex.ZendeNor;

namespace ElneRex.SaveData
{
	/// <summary>
	/// The manager finds save components with GetComponents on its own GameObject, so they must sit
	/// beside it.
	/// </summary>
	[RequireComponent(typeof(cSaveDataManager))]
	public class cSaveDataComponent_Achievements : cSaveDataComponent 
	{
		[System.Serializable]
		public class cSaveDataAchievements : cSaveData
		{
			[SerializeField]
			public float[] m_AchievementProgressData = new float[128];

			public cSaveDataAchievements()
			{
				for(int i=0;i<m_AchievementProgressData.Length;++i)
				{
					m_AchievementProgressData[i] = 0;
				}
			}
		};

		public class cAchievements
		{
			/// <summary>
			/// Each value is the index into both ID tables, the progress array and the dirty flags,
			/// so new entries go before ACHIEVEMENT_COUNT with matching rows added to both tables.
			/// </summary>
			public enum eAchievements
			{
				SCORE_GOAL,
				SCORE_10_GOALS,
				SCORE_50_GOALS,
				SCORE_100_GOALS,
				DRIBBLE_PAST_DEFENDER,
				DRIBBLE_PAST_15_DEFENDERS,
				DRIBBLE_PAST_50_DEFENDERS,
				DRIBBLE_PAST_100_DEFENDERS,
				WIN_ROOKIE_CUP,
				WIN_ENGLISH_CUP,
				WIN_ITALIAN_CUP,
				WIN_GERMAN_CUP,
				WIN_SPANISH_CUP,
				WIN_EURO_CUP,
				WIN_INTERNATIONAL_CUP,
				WIN_INVITATIONAL_CUP,
				WIN_ALL_CUPS,
				COLLECT_3_KEYS,
				SCORE_5_GOALS_IN_ONE_GAME,
				UNLOCK_5_CHARACTERS,
				UNLOCK_10_CHARACTERS,
				UNLOCK_25_CHARACTERS,
				UNLOCK_50_CHARACTERS,
				SHARE_AN_IMAGE,
				GET_TACKLED_100_TIMES,
				DUPLICATE,
				REACHED_SEMI_FINAL,
				REACHED_FINAL,

				ACHIEVEMENT_COUNT
			}

			/// <summary>
			/// One platform ID per enum value in the same order; the trailing entry lines up with
			/// ACHIEVEMENT_COUNT.
			/// </summary>
			private static string[] achievementIDs_iOS =
			{
				"bsoccer_seethat", //SCORE_GOAL,
				"bsoccer_goal", //SCORE_10_GOALS,
				"bsoccer_yes", //SCORE_50_GOALS,
				"bsoccer_striker", //SCORE_100_GOALS,
				"bsoccer_eatmygoal", //DRIBBLE_PAST_DEFENDER,
				"bsoccer_traction", //DRIBBLE_PAST_15_DEFENDERS,
				"bsoccer_bingbang", //DRIBBLE_PAST_50_DEFENDERS,
				"bsoccer_liquid", //DRIBBLE_PAST_100_DEFENDERS,
				"bsoccer_starter", //WIN_ROOKIE_CUP,
				"bsoccer_cup", //WIN_ENGLISH_CUP,
				"bsoccer_tazza", //WIN_ITALIAN_CUP,
				"bsoccer_tasse", //WIN_GERMAN_CUP,
				"bsoccer_copa", //WIN_SPANISH_CUP,
				"bsoccer_kalikon", //WIN_EURO_CUP,
				"bsoccer_xicara", //WIN_INTERNATIONAL_CUP,
				"bsoccer_master", //WIN_INVITATIONAL_CUP,
				"bsoccer_cuptied", //WIN_ALL_CUPS,
				"bsoccer_keymaster", //COLLECT_3_KEYS,
				"bsoccer_glut", //SCORE_5_GOALS_IN_ONE_GAME,
				"bsoccer_fiveaside", //UNLOCK_5_CHARACTERS,
				"bsoccer_decima", //UNLOCK_10_CHARACTERS,
				"bsoccer_quarter", //UNLOCK_25_CHARACTERS,
				"bsoccer_big50", //UNLOCK_50_CHARACTERS,
				"bsoccer_sharing", //SHARE_AN_IMAGE,
				"bsoccer_finched", //GET_TACKLED_100_TIMES,
				"bsoccer_swaps", // DUPLICATE,
				"bsoccer_nearly", //REACHED_SEMI_FINAL,
				"bsoccer_biggame", //REACHED_FINAL,

				"invalid", //ACHIEVEMENT_COUNT
			};
			
			/// <summary>
			/// Same order and length as the iOS table, so any enum value indexes either one.
			/// </summary>
			private static string[] achievementIDs_android =
			{

				"ANDROID_ACHIEVEMENT_ID_00", //SCORE_GOAL,
				"ANDROID_ACHIEVEMENT_ID_01", //SCORE_10_GOALS,
				"ANDROID_ACHIEVEMENT_ID_02", //SCORE_50_GOALS,
				"ANDROID_ACHIEVEMENT_ID_03", //SCORE_100_GOALS,
				"ANDROID_ACHIEVEMENT_ID_04", //DRIBBLE_PAST_DEFENDER,
				"ANDROID_ACHIEVEMENT_ID_05", //DRIBBLE_PAST_15_DEFENDERS,
				"ANDROID_ACHIEVEMENT_ID_06", //DRIBBLE_PAST_50_DEFENDERS,
				"ANDROID_ACHIEVEMENT_ID_07", //DRIBBLE_PAST_100_DEFENDERS,
				"ANDROID_ACHIEVEMENT_ID_08", //WIN_ROOKIE_CUP,
				"ANDROID_ACHIEVEMENT_ID_09", //WIN_ENGLISH_CUP,
				"ANDROID_ACHIEVEMENT_ID_10", //WIN_ITALIAN_CUP,
				"ANDROID_ACHIEVEMENT_ID_11", //WIN_GERMAN_CUP,
				"ANDROID_ACHIEVEMENT_ID_12", //WIN_SPANISH_CUP,
				"ANDROID_ACHIEVEMENT_ID_13", //WIN_EURO_CUP,
				"ANDROID_ACHIEVEMENT_ID_14", //WIN_INTERNATIONAL_CUP,
				"ANDROID_ACHIEVEMENT_ID_15", //WIN_INVITATIONAL_CUP,
				"ANDROID_ACHIEVEMENT_ID_16", //WIN_ALL_CUPS,
				"ANDROID_ACHIEVEMENT_ID_17", //COLLECT_3_KEYS,
				"ANDROID_ACHIEVEMENT_ID_18", //SCORE_5_GOALS_IN_ONE_GAME,
				"ANDROID_ACHIEVEMENT_ID_19", //UNLOCK_5_CHARACTERS,
				"ANDROID_ACHIEVEMENT_ID_20", //UNLOCK_10_CHARACTERS,
				"ANDROID_ACHIEVEMENT_ID_21", //UNLOCK_25_CHARACTERS,
				"ANDROID_ACHIEVEMENT_ID_22", //UNLOCK_50_CHARACTERS,
				"ANDROID_ACHIEVEMENT_ID_23", //SHARE_AN_IMAGE,
				"ANDROID_ACHIEVEMENT_ID_24", //GET_TACKLED_100_TIMES,
				"ANDROID_ACHIEVEMENT_ID_25", // DUPLICATE,
				"ANDROID_ACHIEVEMENT_ID_26", //REACHED_SEMI_FINAL,
				"ANDROID_ACHIEVEMENT_ID_27", //REACHED_FINAL,
				
				"invalid", //ACHIEVEMENT_COUNT
			};

			public static string[] achievementIDs
			{
				get
				{
					// Every platform other than Android, the editor included, gets the iOS table.
					if(Application.platform == RuntimePlatform.Android)
					{
						return achievementIDs_android;
					}
					return achievementIDs_iOS;
				}
			}
		};
		
		private static cSaveDataComponent_Achievements m_sInstance = null;			
		
		public override void ObjectToSaveData (object obj)
		{
			m_SaveData = (cSaveDataAchievements)obj;
		}
		public cSaveDataAchievements GetSaveData()
		{
			return (cSaveDataAchievements)m_SaveData;
		}
		
		/// <summary>
		/// One dirty flag per achievement, set when progress changes and cleared once sent.
		/// </summary>
		private bool[] m_bAchievementChanged = new bool[(int)cAchievements.eAchievements.ACHIEVEMENT_COUNT];
		
		private void Load()
		{
			// Keeps data that already exists; otherwise every slot starts at zero.
			if (GetSaveData () == null)
			{
				m_SaveData = new cSaveDataAchievements();				
			}
		}
		protected override void BeforeDelete()
		{
			// Clears in-memory progress before DeleteFile removes the file, so the component
			// doesn't keep the old values.
			m_SaveData = new cSaveDataAchievements();
		}
		
		public static cSaveDataComponent_Achievements GetInstance()
		{
			return m_sInstance;
		}

		void Awake () 
		{
			if(m_sInstance == null)
			{
				DontDestroyOnLoad(gameObject);
				m_sInstance = this;
				for(int i=0;i<m_bAchievementChanged.Length;++i)
				{
					m_bAchievementChanged[i] = false;
				}
				Load();
			}
			else
			{
				// A second copy removes its whole GameObject, along with any other components on
				// it.
				DestroyImmediate(gameObject);
			}
		}
		void Start()
		{
			Soomla.Store.StoreEvents.OnCurrencyBalanceChanged += onCurrencyBalanceChanged;
		}
		void OnDestroy()
		{
			Soomla.Store.StoreEvents.OnCurrencyBalanceChanged -= onCurrencyBalanceChanged;
		}

		/// <summary>
		/// progress is a fraction: 0.5 is stored as 50, 1.5 becomes 150 and is clamped to 100, and
		/// -0.2 becomes 0; the default marks the achievement complete. Returns true only when the
		/// stored value changed.
		/// </summary>
		public bool SetAchievementProgress(cAchievements.eAchievements achievement, float progress = 1f, bool forceSubmit = false)
		{
			progress *= 100;
			
			if(progress > 100f) progress = 100f;
			if(progress < 0f) progress = 0f;
			
			bool bChanged = false;

			// Unchanged values aren't marked dirty, so repeating the same progress sends nothing
			// new, though forceSubmit still sends other pending changes.
			if(GetSaveData().m_AchievementProgressData[(int)achievement] != progress)
			{
				GetSaveData().m_AchievementProgressData[(int)achievement] = progress;			
				m_bAchievementChanged[(int)achievement] = true;
				bChanged = true;
			}

			if(forceSubmit)
			{
				SubmitAchievements();
			}
			return bChanged;
		}
		public void SubmitAchievements()
		{
			Dictionary<string, double> achievementResults = new Dictionary<string, double>();
			
			//Create dictionary of achievements to publish!
			for(int i=0;i<m_bAchievementChanged.Length;++i)
			{
				if(m_bAchievementChanged[i])
				{
					cSaveDataAchievements saveData = GetSaveData();
					// Each index is visited once and the IDs differ, so Add never meets a repeated
					// key.
					achievementResults.Add(cAchievements.achievementIDs[i], saveData.m_AchievementProgressData[i]);
					
					// Flags are cleared even when no social agent exists, so those changes are not
					// sent again by later calls.
					m_bAchievementChanged[i] = false;
				}									
			}
			
			if(achievementResults.Count > 0)
			{
				if(cNativeSocial.Agent != null)
				{
					cNativeSocial.Agent.SubmitAchievements(achievementResults, true);
				}
			}
		}

		public void ResubmitCompletedAchievements()
		{
			Dictionary<string, double> achievementResults = new Dictionary<string, double>();
			
			//Create dictionary of achievements to publish!
			int nAchievementCount = cAchievements.achievementIDs.Length;
			cSaveDataAchievements saveData = GetSaveData();
			for(int i=0;i<nAchievementCount;++i)
			{
				
				// Completed means a stored value of at least 100; the loop covers every ID table
				// entry, including the final one.
				if(saveData.m_AchievementProgressData[i] >= 100f)
				{
					achievementResults.Add(cAchievements.achievementIDs[i], saveData.m_AchievementProgressData[i]);
				}									
			}
			
			if(achievementResults.Count > 0)
			{
				if(cNativeSocial.Agent != null)
				{
					cNativeSocial.Agent.SubmitAchievements(achievementResults, true);
				}
			}
		}
		
		private void onCurrencyBalanceChanged(Soomla.Store.VirtualCurrency vc , int balance , int amountAdded )
		{
			// Only this currency counts; later events with three or more keys set the same value
			// again, so nothing new is marked dirty.
			if(string.Compare(vc.ItemId, "currency_keys") == 0)
			{
				if(balance >= 3)
				{
					SetAchievementProgress(cAchievements.eAchievements.COLLECT_3_KEYS, 1f, true);
				}
			}
		}
	}

}
