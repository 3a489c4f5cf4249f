/*
 * Base for MonoBehaviour components that each own one serializable save-data object and move it
 * between local files and a remote database. Save, load and delete go through SaveFile, LoadFile
 * and DeleteFile, each wrapped in virtual before and after hooks that subclasses override, while
 * ObjectToSaveData lets a subclass cast the loaded object into its own type. Database sync
 * subscribes to the controller's upload and download events once the controller exists. It then
 * either stores the whole object as a base64 binary string under m_DBSyncKey or hands the
 * dictionary to subclass overrides. Downloaded objects wait in m_DownloadedSaveData and are copied
 * over m_SaveData either at once or when a subclass calls ReplaceSaveDataWithDownloadedData.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace ElneRex.SaveData
{
	public abstract class cSaveDataComponent : MonoBehaviour 
	{
		/// <summary>
		/// Chooses how the upload and download handlers treat the shared dictionary: skip it, write
		/// or read the whole save object under m_DBSyncKey, or defer to ProcessDBSyncForUpload and
		/// ProcessDBSyncForDownload.
		/// </summary>
		public enum eDataSyncType
		{
			NO_SYNC,
			SERIALIZE_WHOLE_CLASS,
			MANUALLY_SELECT_DATA
		};
		
		/// <summary>
		/// Only DeserialiseClassForDBSync reads this, so it has effect only with whole-class sync.
		/// </summary>
		public enum eDataSyncReceivedAction
		{
			IGNORE,
			REPLACE_DATA_IMMEDIATLY,
			REPLACE_DATA_WHEN_REQUESTED
		};
		
		/// <summary>
		/// Base for each component's data; files, database strings and DeepClone all pass it
		/// through BinaryFormatter, so subclasses need the attribute too.
		/// </summary>
		[System.Serializable]
		public class cSaveData
		{
			/// <summary>
			/// Copies by serializing to memory and reading back, so the clone shares no references
			/// with the source; T and everything it reaches must be serializable or Serialize
			/// throws.
			/// </summary>
			public static T DeepClone<T>(T obj)
			{
				using (var ms = new MemoryStream())
				{
					var formatter = new BinaryFormatter();
					formatter.Serialize(ms, obj);
					// Rewinds the stream so Deserialize starts at the first byte written.
					ms.Position = 0;
					
					return (T)formatter.Deserialize(ms);
				}
			}
		}
		
		protected cSaveData m_SaveData;
		/// <summary>
		/// Holds the last object received from the database; m_HasDownloadedSaveData says whether
		/// it is still waiting to replace m_SaveData.
		/// </summary>
		protected cSaveData m_DownloadedSaveData = null;
		protected bool m_HasDownloadedSaveData = false;
		
		[TooltipAttribute("When syncing to the database what, key name should be used. This must be filled in to allow Database syncing")]
		public string m_DBSyncKey = string.Empty;
		
		[TooltipAttribute("What type of data sync do we want? Serialise whole class will binarise and serialise everything (could be a lot of data but allows stright forward swapping. Manual select lets you take the bits out of the passed dictionary and do what you want with them. Good if you only want to sync certain values")]
		public eDataSyncType m_DataSyncType = eDataSyncType.NO_SYNC;

		[TooltipAttribute("When receiving data from the database, what action should be taken. This is only really effective if serializing the whole class, otherwise you need to handle this manually =")]		
		public eDataSyncReceivedAction m_DataSyncReceivedAction = eDataSyncReceivedAction.IGNORE;

		/// <summary>
		/// Set once both database events are subscribed, so repeated calls from Start and Update
		/// never subscribe twice.
		/// </summary>
		private bool m_bLinked = false;

		public string m_SaveKey = string.Empty;
		public string SaveKey { get{ return m_SaveKey; }}
		
		public cSaveData SaveData { get { return m_SaveData; } set { m_SaveData = value; } }
		public cSaveData DownloadedSaveData { get { return m_DownloadedSaveData; } set { m_DownloadedSaveData = value; } }
		
		public abstract void ObjectToSaveData(object obj);

		// Use this for initialization
		void Awake () 
		{
			if(cSaveDataManager.GetInstance() != null)
			{
				DontDestroyOnLoad(gameObject);
			}
		}
		void Start()
		{
			LinkRemoteData();
			LinkToDBSync();
		}
		void Update()
		{
			// Polls each frame until the database controller exists; once linked the call returns
			// at once.
			LinkToDBSync();
		}

		protected virtual void LinkRemoteData()
		{
		}
		protected virtual void LinkToDBSync()
		{
			if(m_bLinked)
			{
				return;
			}
			
			if(ElneRex.Sync.cFFDatabaseController.GetInstance() != null)
			{
				// These are static events, so every linked component writes into or reads from the
				// same dictionary during one upload or download.
				ElneRex.Sync.cFFDatabaseController.OnDatabaseUploadGameData += OnDatabaseUploadGameData;
				ElneRex.Sync.cFFDatabaseController.OnDatabaseDownloadGameData += OnDatabaseDownloadGameData;
				m_bLinked = true;
			}
		}
		protected void OnDatabaseUploadGameData(Dictionary<string, object> dict)
		{
			// Does nothing when the dictionary is null or no sync key is set.
			if(dict != null)
			{
				if(string.IsNullOrEmpty(m_DBSyncKey))
				{
					return;
				}
				
				
				//Add serialized version of class
				switch(m_DataSyncType)
				{
				case eDataSyncType.SERIALIZE_WHOLE_CLASS:
					SerialiseClassForDBSync(dict);
					break;
				case eDataSyncType.MANUALLY_SELECT_DATA:
					ProcessDBSyncForUpload(dict);
					break;
				default:
				case eDataSyncType.NO_SYNC:
					break;
				}
			}
		}

		protected void OnDatabaseDownloadGameData(Dictionary<string, object> dict)
		{

				if(dict != null)
				{
					if(string.IsNullOrEmpty(m_DBSyncKey))
					{
						return;
					}
					
					switch(m_DataSyncType)
					{
					case eDataSyncType.SERIALIZE_WHOLE_CLASS:
						DeserialiseClassForDBSync(dict);
						break;
					case eDataSyncType.MANUALLY_SELECT_DATA:
						ProcessDBSyncForDownload(dict);
						break;
					default:
					case eDataSyncType.NO_SYNC:
						break;
					}
					
					// Runs after every non-null download with a sync key, even for NO_SYNC or when
					// nothing was stored under the key.
					AfterDatabaseDownloadGameData();
				}


		}

		protected virtual void AfterDatabaseDownloadGameData()
		{
		}
		protected bool HasDataBeenDownloaded()
		{
			return m_HasDownloadedSaveData;
		}		
		protected void ReplaceSaveDataWithDownloadedData()
		{
			if(m_HasDownloadedSaveData)
			{
				// The type check stops, for example, a scores object from replacing achievements
				// data; a null or mismatched object is dropped but the pending flag is still
				// cleared.
				if(m_DownloadedSaveData != null && m_DownloadedSaveData.GetType() == m_SaveData.GetType())
				{
					// Cloning means later changes to m_SaveData don't alter the downloaded copy.
					m_SaveData = cSaveData.DeepClone(m_DownloadedSaveData);
				}
				m_HasDownloadedSaveData = false;
			}
		}
		protected virtual void SerialiseClassForDBSync(Dictionary<string, object> dict)
		{
			if(string.IsNullOrEmpty(m_DBSyncKey) || dict == null)
			{
				return;
			}
			
			// Dictionary.Add throws if the key is already present, so each component's m_DBSyncKey
			// must differ from every other key added to the dictionary.
			dict.Add(m_DBSyncKey, SerializeObjectToString(m_SaveData));
		}
		
		protected virtual void DeserialiseClassForDBSync(Dictionary<string, object> dict)
		{
			if(string.IsNullOrEmpty(m_DBSyncKey) || dict == null)
			{
				return;
			}
			
			// The cast assumes the stored value is a string; an empty string counts as no data.
			if(dict.ContainsKey(m_DBSyncKey) && !string.IsNullOrEmpty((string)dict[m_DBSyncKey]))
			{
				try
				{
				// Any failure here (bad base64, a type rejected by the binder, a failed cast)
				// jumps to the catch before assignment, leaving m_DownloadedSaveData and the
				// pending flag unchanged.
				m_DownloadedSaveData = (cSaveData)DeserializeObjectFromString((string)dict[m_DBSyncKey]);
				if(m_DownloadedSaveData != null)
				{
					switch(m_DataSyncReceivedAction)
					{
					case eDataSyncReceivedAction.REPLACE_DATA_IMMEDIATLY:
				        		// The flag is set first because ReplaceSaveDataWithDownloadedData
				        		// only acts when it is true.
				        		m_HasDownloadedSaveData = true;
						ReplaceSaveDataWithDownloadedData();
						break;
					case eDataSyncReceivedAction.REPLACE_DATA_WHEN_REQUESTED:
						m_HasDownloadedSaveData = true;
						break;
					default:
					case eDataSyncReceivedAction.IGNORE:
						break;
					}
				}
				}
				catch(System.Exception e)
				{
					//Error deserializing... 
				}
			}
		}
		
		protected virtual void ProcessDBSyncForUpload(Dictionary<string, object> dict)
		{
		}
		protected virtual void ProcessDBSyncForDownload(Dictionary<string, object> dict)
		{
		}		
		
		protected virtual void BeforeSave(){}
		protected virtual void AfterSave(){}
		
		protected virtual void BeforeLoad(){}
		protected virtual void AfterLoad(){}
	
		protected virtual void BeforeDelete(){}
		protected virtual void AfterDelete(){}
		
		public void SaveFile(string fileName)
		{
			BeforeSave();
			
			BinaryFormatter bf = new BinaryFormatter();
			// Writes into Unity's per-application persistent data folder; File.Create overwrites
			// an existing file of the same name.
			FileStream file = File.Create (Application.persistentDataPath + "/" + fileName);
			
			bf.Serialize(file, SaveData);
			
			file.Close();	
			
			AfterSave();
		}
		
		public void LoadFile(string fileName)
		{
			BeforeLoad();
			
			// Any failure, such as a missing or unreadable file or a failed cast in
			// ObjectToSaveData, is swallowed and m_SaveData keeps its current value; AfterLoad
			// runs either way.
			try{
				BinaryFormatter bf = new BinaryFormatter();
				using(FileStream file = File.Open (Application.persistentDataPath + "/" + fileName, FileMode.Open))
				{
					object saveData = bf.Deserialize(file);
					
					ObjectToSaveData(saveData);
				}
			}
			catch
			{
				//Output file doesn't exist!
			}
			
			AfterLoad();
		}
		
		public void DeleteFile(string fileName)
		{
			BeforeDelete();
			
			// File.Delete does not throw for a file that is absent, so both hooks run in that case
			// too.
			File.Delete(Application.persistentDataPath + "/" + fileName);
			
			AfterDelete();
		}

		protected string SerializeObjectToString(object o)
		{
			// Returns null for a non-serializable type, and whole-class sync then uploads that
			// null as the value.
			if (!o.GetType().IsSerializable)
			{
				return null;
			}
			using (MemoryStream memoryStream = new MemoryStream())
			{
				new BinaryFormatter().Serialize(memoryStream, o);
				// Base64 turns the binary bytes into text that can travel as a string value in the
				// dictionary.
				return (System.Convert.ToBase64String(memoryStream.ToArray()));

			}
		}
		protected object DeserializeObjectFromString(string str)
		{
			var data = System.Convert.FromBase64String(str);
			using(MemoryStream memoryStream = new MemoryStream(data))
			{
				return new BinaryFormatter { Binder = new cSaveDataBinder() }.Deserialize(memoryStream);
			}
		}
		// downloaded data may only hold the game's save data classes and the enums in them
		sealed class cSaveDataBinder : System.Runtime.Serialization.SerializationBinder
		{
			/// <summary>
			/// Resolves the name only in the assembly that defines cSaveData, ignoring the assembly
			/// name in the stream; throwing makes Deserialize fail, which DeserialiseClassForDBSync
			/// catches.
			/// </summary>
			public override System.Type BindToType(string assemblyName, string typeName)
			{
				System.Type type = typeof(cSaveData).Assembly.GetType(typeName);
				if(type == null || !(type.IsEnum || typeof(cSaveData).IsAssignableFrom(type)))
				{
					throw new System.Runtime.Serialization.SerializationException("Not save data: " + typeName);
				}
				return type;
			}
		}
		public string GetXMLSerialisationString()
		{
			// Returns this fixed message in every case; no XML is produced.
			return "Can't get xml serialsation in non editor builds";
		}
	};

}
