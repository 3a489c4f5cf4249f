/*
 * Downloads one remote XML or JSON payload, checks it against an expected CRC32 value, keeps it in
 * memory and caches it in persistent storage so the last good copy survives without a connection.
 * Init must run first: it picks the file extension, creates the XmlDocument that SetData loads
 * into, and restores any cached file. RequestDownload compares the expected CRC with the one
 * stored in PlayerPrefs and only starts the DoDownload coroutine when they differ. Each outcome
 * ends in one of three virtual hooks that raise the static OnRemoteDataProcessed event with
 * m_CRCName. The typed getters then read values from the loaded XML, falling back to defaults.
 */
using Facebook.MiniJSON;
using System.IO;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using UnityEngine;
using UnityEngine.Serialization;

namespace ElneRex.RemoteData
{
	public class cRemoteData : MonoBehaviour
	{
		[System.Serializable]
		public enum eDownloadStatus
		{
			IDLE,
			DOWNLOADING
		};
		public enum eFileType
		{
			XML,
			JSON
		}

		/// <summary>
		/// Static event shared by every instance, so listeners tell sources apart by the name
		/// string passed with the instance.
		/// </summary>
		public static System.Action<cRemoteData,string> OnRemoteDataProcessed = (_data,_type) => {  };

		// Defaults to an empty string, set this to id the downloaded data
		public string m_CRCName = string.Empty;
		private string m_CRCFileExtension = ".xml";	
		/// <summary>
		/// Set to DOWNLOADING when DoDownload starts and back to IDLE by the outcome hooks.
		/// </summary>
		protected eDownloadStatus m_DownloadStatus = eDownloadStatus.IDLE;

		public eFileType m_FileType;

		/// <summary>
		/// Stays null until Init runs with the XML file type; an XML SetData before that throws.
		/// </summary>
		XmlDocument m_DownloadedXml;

		[TooltipAttribute("Saving the downloaded XML to a file will make sure that even if a connection isn't found, the data from the last download is still present"),FormerlySerializedAs("m_SaveDownloadedXmlAsFile")]
		public bool m_SaveDownloadedFile = true;
		public string m_SaveAsFileName = "ffdl001.dat";
		string m_DownloadedJson = string.Empty;

		/// <summary>
		/// Holds the CRC from RequestDownload until DoDownload checks the fetched text against it.
		/// </summary>
		string m_ExpectedCRCValue = string.Empty;

		// Initialization method, this will load any saved data that might have been downloaded on a previous attempt
		public virtual void		Init()
		{
			
			switch( m_FileType )
			{
			case eFileType.XML:
				m_CRCFileExtension = ".xml";
				if( m_DownloadedXml == null )
				{
					m_DownloadedXml = new XmlDocument();
				}
				break;
			case eFileType.JSON:
				m_CRCFileExtension = ".json";
				break;
			}
			LoadSavedFile();
		}
		
		public bool				IsDownloading()
		{
			return m_DownloadStatus == eDownloadStatus.DOWNLOADING;
		}

		private void NotifyRemoteDataProcessed()
		{
			m_DownloadStatus = eDownloadStatus.IDLE;

			OnRemoteDataProcessed.Invoke(this, m_CRCName);
		}

		/// <summary>
		/// Subclasses can override these hooks, but listeners are only notified through the base
		/// implementation.
		/// </summary>
		protected virtual void DataHasChanged()
		{
			m_DownloadStatus = eDownloadStatus.IDLE;
			NotifyRemoteDataProcessed();
		}

		protected virtual void DataHasNotChanged()
		{
			m_DownloadStatus = eDownloadStatus.IDLE;
			NotifyRemoteDataProcessed();
		}

		protected virtual void RemoteDataFailed()
		{
			m_DownloadStatus = eDownloadStatus.IDLE;
			NotifyRemoteDataProcessed();
		}		
		
		public string GetSavedCRCValue()
		{
			// The PlayerPrefs key is "m_Prefs_" plus m_CRCName, so each distinct name keeps its
			// own stored CRC.
			if( PlayerPrefs.HasKey( "m_Prefs_"+m_CRCName ) )
				return PlayerPrefs.GetString( "m_Prefs_"+m_CRCName );
			else return String.Empty;
		}
		
		public void		SetCRCValue( string value )
		{
			Debug.Log ("Setting CRC value to: " + value);
			PlayerPrefs.SetString( "m_Prefs_"+m_CRCName, value);
		}
		
		public string	GetDownloadPath()
		{
			// URL is the manager's component path plus name plus extension, e.g. name "config"
			// with XML gives ".../config.xml"; the extension is ".xml" until Init changes it.
			return cRemoteDataManager.GetInstance().GetComponentPath()+m_CRCName+m_CRCFileExtension;
		}
		
		private string	GetFileName()
		{
			return Application.persistentDataPath+"/"+m_SaveAsFileName;
		}

		// XML Acquisition helper methods


		public XmlNode GetNodeFromXML(string nodeName, XmlNode passedNode = null )
		{
			if(passedNode == null)
				passedNode = m_DownloadedXml;
			
			if( passedNode == null || m_FileType != eFileType.XML )
				return null;
			
			// nodeName is an XPath expression evaluated relative to passedNode, or to the whole
			// document when none is given.
			return passedNode.SelectSingleNode( nodeName );
		}
		
		public string GetStringFromXml(string nodeName, XmlNode passedNode = null, string defaultValue = "")
		{
			if(passedNode == null)
				passedNode = m_DownloadedXml;
			
			if( passedNode == null || m_FileType != eFileType.XML )
				return defaultValue;
			
			XmlNode node = passedNode.SelectSingleNode( nodeName );
			if( node != null )
			{
				return node.InnerText;
			}
			return defaultValue;
		}
		
		public string GetStringFromXmlAttribute(string attributeName, XmlNode passedNode = null, string defaultValue = "")
		{
			if(passedNode == null)
				passedNode = m_DownloadedXml;
			
			if( passedNode == null || m_FileType != eFileType.XML )
				return defaultValue;
			
			if( passedNode.Attributes == null)
				return defaultValue;
			if( passedNode.Attributes[attributeName] == null)
				return defaultValue;
			
			return passedNode.Attributes[attributeName].Value;
		}

		public int GetIntFromXml(string nodeName, XmlNode passedNode = null, int defaultValue = 0)
		{
			if(passedNode == null)
				passedNode = m_DownloadedXml;
			
			if( passedNode == null || m_FileType != eFileType.XML )
				return defaultValue;
			
			XmlNode node = passedNode.SelectSingleNode( nodeName );
			if( node != null )
			{
				int value = defaultValue;
				// int.TryParse uses the current culture; text such as "abc" falls back to
				// defaultValue.
				if( !int.TryParse( node.InnerText, out value) ) value = defaultValue;
				return value;
			}

			return defaultValue;
		}
		public int GetIntFromXmlAttribute(string attributeName, XmlNode passedNode = null, int defaultValue = 0)
		{
			if(passedNode == null)
				passedNode = m_DownloadedXml;
			
			if( passedNode == null || m_FileType != eFileType.XML )
				return defaultValue;
			
			if( passedNode.Attributes == null)
				return defaultValue;
			if( passedNode.Attributes[attributeName] == null)
				return defaultValue;
			
			string textValue = passedNode.Attributes[attributeName].Value;
			int value = defaultValue;
			if( !int.TryParse(textValue, out value) ) value = defaultValue;
			return value;
		}

		public float GetFloatFromXml(string nodeName, XmlNode passedNode = null, float defaultValue = 0.0f)
		{
			if(passedNode == null)
				passedNode = m_DownloadedXml;
			
			if( passedNode == null || m_FileType != eFileType.XML )
				return defaultValue;
			
			XmlNode node = passedNode.SelectSingleNode( nodeName );
			if( node != null )
			{
				float value = defaultValue;
				// Parsing uses the invariant culture, so "1.5" reads as 1.5 whatever the device
				// locale.
				if( !float.TryParse( node.InnerText, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value) ) value = defaultValue;
				return value;
			}
			
			return defaultValue;
		}

		public float GetFloatFromXmlAttribute(string attributeName, XmlNode passedNode = null, float defaultValue = 0.0f)
		{
			if(passedNode == null)
				passedNode = m_DownloadedXml;
			
			if( passedNode == null || m_FileType != eFileType.XML )
				return defaultValue;
			
			if( passedNode.Attributes == null)
				return defaultValue;
			if( passedNode.Attributes[attributeName] == null)
				return defaultValue;
			
			string textValue = passedNode.Attributes[attributeName].Value;
			float value = defaultValue;
			if( !float.TryParse(textValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value) ) value = defaultValue;
			return value;
		}

		public bool GetBoolFromXml(string nodeName, XmlNode passedNode = null, bool defaultValue = false)
		{
			if(passedNode == null)
				passedNode = m_DownloadedXml;
			
			if( passedNode == null || m_FileType != eFileType.XML )
				return defaultValue;
			
			XmlNode node = passedNode.SelectSingleNode( nodeName );
			if( node != null )
			{
				bool value = defaultValue;
				// bool.TryParse accepts "true" or "False" in any case, but "1" fails and returns
				// defaultValue.
				if( !bool.TryParse( node.InnerText, out value) ) value = defaultValue;
				return value;
			}
			
			return defaultValue;
		}

		public Dictionary<string,object> ParseJsonString() 
		{
			//can't parse if the size of the string is zero or we didn't choose JSON style
			if( string.IsNullOrEmpty( m_DownloadedJson ) || m_FileType != eFileType.JSON )
				return null;
			
			// The cast yields null when the top-level JSON value is not an object, e.g. an array.
			// The string is parsed again on every call.
			return Json.Deserialize( m_DownloadedJson ) as Dictionary<string,object>;
		}

		public string GetJsonString()
		{
			return m_DownloadedJson;
		}

		// Generic call to request a data download, use this as the generic entry point, it won't run unless the expected CRC differs from the last CRC we used
		// Returns true if a download has been requested
		public bool RequestDownload( string expectedCRC )
		{
			// While the manager reports a forced download, this returns false without invoking any
			// hook, so listeners hear nothing.
			if( cRemoteDataManager.GetInstance().HasForceDownloadBeenRequested() )
			{
				return false;
			}

			// A match with the saved CRC skips the network entirely and reports the data as
			// unchanged.
			if( string.Compare(expectedCRC, GetSavedCRCValue() ) == 0 )
			{
				this.DataHasNotChanged();
				return false;
			}

			m_ExpectedCRCValue = expectedCRC;
			
			StartCoroutine(this.DoDownload());
			return true;
		}
		
		private IEnumerator DoDownload()
		{
			m_DownloadStatus = eDownloadStatus.DOWNLOADING;
			
			System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
			
			string url = this.GetDownloadPath();
			if( url.Length == 0 ) 
				yield break;
			
			if( cRemoteDataManager.GetInstance().m_AddRandomSeedToAvoidCache )
			{
				// Random.Range with ints excludes the maximum, so the suffix runs from
				// "?rnd=10000000" to "?rnd=999999998".
				int randomInt = UnityEngine.Random.Range(10000000,999999999);
				string randomSeed = "?rnd="+randomInt.ToString();
				url+=randomSeed;
			}

			using WWW request = new WWW(url);
			yield return request;
			
			// A transport error or an unfinished request fails without touching the stored data or
			// CRC.
			if( !request.isDone || !String.IsNullOrEmpty(request.error) )
			{
				this.RemoteDataFailed();
				yield break;
			}
			
			try
			{
				// The unsigned checksum is cast to int, so values above int.MaxValue turn
				// negative, e.g. 0xFFFFFFFF becomes "-1"; the expected CRC must be written in that
				// signed decimal form.
				Crc32 crc32 = new Crc32();
				// Yield the CRC as an integer
				int hashInt = (int)crc32.ComputeChecksum(encoding.GetBytes(request.text));
				// And convert to a string
				string hash = hashInt.ToString();

				if( string.Compare( hash, m_ExpectedCRCValue ) != 0 )
				{
					this.RemoteDataFailed();
					yield break;
				}
				
				// Process Data
				this.SetData(request.text);
				this.SetCRCValue(hash);
				this.SaveAsFile();
				this.DataHasChanged();
			}
			catch
			{
				this.RemoteDataFailed();
			}
			m_DownloadStatus = eDownloadStatus.IDLE;
			yield break;
		}

		private void	LoadSavedFile()
		{
			// Reads the string written by SaveAsFile; BinaryReader.ReadString expects the length
			// prefix that BinaryWriter.Write(string) adds.
			if( m_SaveDownloadedFile && m_SaveAsFileName.Length > 0 )
			{
				string fileName = GetFileName();
				if( File.Exists(fileName) )
				{
					try
					{
						using( var inFile = new BinaryReader(File.Open(fileName, FileMode.Open)) )
						{
							string fileString = inFile.ReadString();
							if( fileString.Length > 0 )
							{
								SetData(fileString);
							}
						}
					}
					catch
					{
						Debug.LogError("Error trying to load saved downloaded file");
						// Clearing the stored CRC means the next RequestDownload with a non-empty
						// CRC downloads again instead of trusting missing data.
						SetCRCValue(String.Empty);
					}
				}
				else
				{
					SetCRCValue(String.Empty);
				}
			}
		}
		private void	SaveAsFile()
		{
			if( m_SaveDownloadedFile && m_SaveAsFileName.Length > 0 )
			{
				string fileName = GetFileName();
				try
				{

					// FileMode.Create replaces any earlier cache file.
					using( var outFile = new BinaryWriter(File.Open(fileName, FileMode.Create)) )
					{
						switch( m_FileType )
						{
						case eFileType.XML:
							if( m_DownloadedXml != null )
								outFile.Write( m_DownloadedXml.OuterXml );
							break;
						case eFileType.JSON:
							outFile.Write( m_DownloadedJson );
							break;
						}
					}
				}
				catch
				{
					Debug.LogError("Error trying to save downloaded file");
					// A failed save clears the CRC so the download is repeated next time rather
					// than assumed to be cached.
					SetCRCValue(String.Empty);
				}
			}
		}

		private void SetData( string dataText )
		{
			// XML text is parsed into the shared document; JSON is kept as raw text and parsed
			// only when ParseJsonString is called.
			switch( m_FileType )
			{
			case eFileType.XML:
				m_DownloadedXml.LoadXml( dataText );
				break;
			case eFileType.JSON:
				m_DownloadedJson = dataText;
				break;
			}

		}

	}

}
