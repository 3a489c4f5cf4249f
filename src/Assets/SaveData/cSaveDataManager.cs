/*
 * Coordinates the save-data components on its own GameObject: it finds them at Start, checks their
 * keys, loads each one's file, and saves or deletes all of them or one by key. Each component's
 * file name is built from a prefix, its save key and an extension. A counter kept in PlayerPrefs
 * goes up by one with every full save. Static events announce the first load, each full save and
 * each full load, and a store currency change can trigger a full save.
 */
using UnityEngine;
using System.IO;
using ElneRex;
using System.Collections.Generic;
using System;

namespace ElneRex.SaveData
{
	public class cSaveDataManager : MonoBehaviour 
	{
		/// <summary>
		/// PlayerPrefs key holding the full-save counter.
		/// </summary>
		private const string m_SaveDataVersionKey = "savedata_ver";
		
		public string m_SaveFilePrefix = "ffsvg01";
		public string m_FileExtension = "ffg";

		public bool m_SavePlayerPrefsToo = true;
		public bool m_SaveGameOnPurchaseEvent = true;		
		private cSaveDataComponent[] m_SaveDataComponents;
		private bool m_RegistrationComplete = false;
		private int m_SaveDataVersion;
		
		private static cSaveDataManager m_Instance = null;

		public static Action OnGameDataStart = delegate(){};
		public static Action OnGameDataSaved = delegate(){};
		public static Action OnGameDataLoaded = delegate(){};

		void Awake ()
		{
			if(m_Instance == null)
			{
				// Set before any component uses BinaryFormatter; it is a Mono runtime switch
				// selecting the reflection-based serializer.
				System.Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");
				
				m_Instance = this;
				DontDestroyOnLoad(gameObject);

				if(PlayerPrefs.HasKey(m_SaveDataVersionKey))
				{
					m_SaveDataVersion = PlayerPrefs.GetInt(m_SaveDataVersionKey);
				}
				else
				{
					// On first run the key is stored as 0, matching the field's default.
					PlayerPrefs.SetInt(m_SaveDataVersionKey, 0);
				}
			}
			else
			{
				DestroyImmediate(gameObject);				
			}
		}
		void Start()
		{
			if(m_SaveGameOnPurchaseEvent)
			{
				Soomla.Store.StoreEvents.OnCurrencyBalanceChanged += OnCurrencyChanged;
			}
			RegisterSaveDataComponents();
			// A duplicate or empty key skips the initial load and the OnGameDataStart event.
			if(CheckForDuplicates())
			{
				LoadSaveGame();
				OnGameDataStart();
			}
		}
		void OnDestroy()
		{
			if(m_SaveGameOnPurchaseEvent)
			{
				Soomla.Store.StoreEvents.OnCurrencyBalanceChanged -= OnCurrencyChanged;			
			}
		}
		
		public static cSaveDataManager GetInstance()
		{
			return m_Instance;
		}
		
		/// <summary>
		/// Any balance change saves every component when the option is on.
		/// </summary>
		private void OnCurrencyChanged(Soomla.Store.VirtualCurrency vc , int balance , int amountAdded )
		{ 
			if(m_SaveGameOnPurchaseEvent)
			{
				SaveGame();
			}
		}


		private void RegisterSaveDataComponents()
		{
			if(!m_RegistrationComplete)
			{
				//Register all the components that need saving!
				m_SaveDataComponents = GetComponents<cSaveDataComponent>();
				m_RegistrationComplete = true;
			}
		}
		
		//Make sure that each saveDataComponent has unique keys
		private bool CheckForDuplicates()
		{
			List<string> keys = new List<string>();
	
			int count = m_SaveDataComponents.Length;
			for(int i=0;i<count;++i)
			{
				if(m_SaveDataComponents[i] == null) continue;
				
				// Keys are checked in component order; the first duplicate or empty key logs an
				// error and ends the check with false.
				if(keys.Contains(m_SaveDataComponents[i].SaveKey))
				{
					Debug.LogError("A duplicate save game component with game key " + m_SaveDataComponents[i].SaveKey + " has been found");
					return false;
				}
				else if(m_SaveDataComponents[i].SaveKey.Length == 0)
				{
					Debug.LogError("Save Data must have a key set");
					return false;
				}
				
				keys.Add(m_SaveDataComponents[i].SaveKey);
			}
			
			
			return true;
		}
		
		private string GetFileName(cSaveDataComponent saveDataComponent)
		{
			// With prefix ffsvg01, extension ffg and a key of scores, this gives
			// ffsvg01_scores.ffg.
			return m_SaveFilePrefix + "_" + saveDataComponent.SaveKey + "." + m_FileExtension;
		}

		public int GetSaveDataVersion()
		{
			return m_SaveDataVersion;
		}
		public void SetSaveDataVersion(int versionNum, bool commit = false)
		{
			m_SaveDataVersion = versionNum;
			PlayerPrefs.SetInt(m_SaveDataVersionKey, versionNum);
			if(commit)
			{
				// Without commit the value waits for the next PlayerPrefs.Save, which SaveGame
				// calls only when m_SavePlayerPrefsToo is set.
				PlayerPrefs.Save();
			}
		}

		
		public void SaveGame()
		{
			if(m_SaveDataComponents == null)
			{
				return;
			}
			
			int count = m_SaveDataComponents.Length;
			for(int i=0;i<count;++i)
			{
				if(m_SaveDataComponents[i] == null) continue;
				
				SaveGame(m_SaveDataComponents[i]);
			}

			// Only full saves bump the counter; saving one component by key leaves it as is.
			SetSaveDataVersion(m_SaveDataVersion + 1, false);
			
			if(m_SavePlayerPrefsToo)
			{
				PlayerPrefs.Save();
			}
			OnGameDataSaved();
		}
		public void DeleteSave()
		{
			
			if(m_SaveDataComponents == null)
			{
				return;
			}
			
			int count = m_SaveDataComponents.Length;
			for(int i=0;i<count;++i)
			{
				if(m_SaveDataComponents[i] == null) continue;
				
				
				string fileName = GetFileName(m_SaveDataComponents[i]);
				m_SaveDataComponents[i].DeleteFile(fileName);
			}
		}

		
		public void SaveGame(string key)
		{
			if(m_SaveDataComponents == null)
			{
				return;
			}
			
			int count = m_SaveDataComponents.Length;
			for(int i=0;i<count;++i)
			{
				if(m_SaveDataComponents[i] == null) continue;
				
				
				// Only the first component with a matching key is saved.
				if(string.Compare(m_SaveDataComponents[i].SaveKey, key) == 0)
				{
					SaveGame(m_SaveDataComponents[i]);
					break;
				}
			}
			
		}
		public void SaveGame(cSaveDataComponent saveDataComponent)
		{
			string fileName = GetFileName(saveDataComponent);
			saveDataComponent.SaveFile(fileName);
		}



		
		/// <summary>
		/// Needs m_SaveDataComponents filled by Start; OnGameDataLoaded fires even when no file
		/// existed.
		/// </summary>
		public void LoadSaveGame()
		{
			for(int i=0;i<m_SaveDataComponents.Length;++i)
			{
				LoadSaveGame(m_SaveDataComponents[i]);
			}		
			OnGameDataLoaded();
		}
		public void LoadSaveGame(string key)
		{
			
			int count = m_SaveDataComponents.Length;
			for(int i=0;i<count;++i)
			{
				if(m_SaveDataComponents[i] == null) continue;
				
				
				if(string.Compare(m_SaveDataComponents[i].SaveKey, key) == 0)
				{
					LoadSaveGame(m_SaveDataComponents[i]);
					break;
				}
			}

		}
		public void LoadSaveGame(cSaveDataComponent saveDataComponent)
		{
			string fileName = GetFileName(saveDataComponent);
			// A missing file skips LoadFile, so its hooks don't run and the component keeps its
			// current data.
			if(File.Exists(Application.persistentDataPath + "/" + fileName))
			{
				saveDataComponent.LoadFile(fileName);
			}
			else
			{
				//File doesn't exist, no save data.. no worries
			}
		}


		public cSaveDataComponent GetSaveDataComponent(string key)
		{
			int count = m_SaveDataComponents.Length;
			for(int i=0;i<count;++i)
			{
				if(m_SaveDataComponents[i] == null) continue;
				
				if(string.Compare(m_SaveDataComponents[i].SaveKey, key) == 0)
				{
					return m_SaveDataComponents[i];
				}
			}
			// No component has the key.
			return null;
		}
	}

}
