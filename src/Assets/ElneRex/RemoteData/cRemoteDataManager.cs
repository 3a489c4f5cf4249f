using UnityEngine;
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using Facebook.MiniJSON;

// --------------------------------------------------------------
// System to manage downloading all the CRCs (Assets) from the CDN
// and to tell us whether we have updated them
// --------------------------------------------------------------
namespace ElneRex.RemoteData {
	// ------------------------------------------------------
	// The actual manager ( we should only need to have one )
	// ------------------------------------------------------
	public class cRemoteDataManager : MonoBehaviour
	{


		// ------------------------------------------------------
		// Enums for tracking internal states ( probably not needed elsewhere )
		// ------------------------------------------------------
		private enum eState
		{
			STATE_NONE,						// Doing Nothing
			STATE_DOWNLOAD_CRC_REQUEST,		// Download Requested
			STATE_DOWNLOAD_CRC_REQUESTED,	// Download in process
			STATE_DOWNLOADED_CRC			// Downlaod completed
		}

		// ------------------------------------------------------
		// Enum for tracking the ff_message states
		// ------------------------------------------------------
		private enum eFFMessageState {
			STATE_NO_MESSAGE,		// No Message to display
			STATE_GOT_NEW_MESSAGE,	// Got a new Message
			STATE_DISPLAYED_MESSAGE	// We have displayed the message
		}
		
		private cRemoteDataManager.eState m_State			= eState.STATE_NONE;		// Track the current state of the CRC Download
		
		//tracking of successive downloads
		private const int m_FailureMaxLimit = 1;										// If we download x amount of times how can we't then just quit out, maybe there is no internet connection available or something else

		// root defaults
		public string[] m_InitialDownloadRoots = new string[] {"cdn1.remote-content.example/DC", "cdn2.remote-content.example/DC"};			// Initial download root ( ie if this fails, try this one )
		
		// tracking
		// persistant roots
		private const string m_PrefKey_CRC = "main_cdns";		// PlayerPref Save key
		private List<string> m_DownloadRoots = new List<string>();						// Download Roots
		private int m_FailureCount 			= 0;										// How many times did we fail to download the CRC completely
		private int m_CurrentDownloadRoot	= 0;										// Last Download Root
		
		// game details
		// remote game name
		[Header("Basic Setup")]
		public string m_RemoteGameName = String.Empty;
		// platform remote folder names
		public string m_RemotePlatformNameIPhone		= "ios";			// ios live
		public string m_RemotePlatformNameIPhone_Dev	= "ios_dev";		// ios dev
		public string m_RemotePlatformNameAndroid		= "google";			// android live
		public string m_RemotePlatformNameAndroid_Dev	= "google_dev";		// android dev
		
		// crc folders names
		public string m_CrcFileName = "crc.json";

		// run times
		[Header("Execution Times")]
		[Tooltip("How long till this is run again")]
		public int m_NextRunTimeInSeconds		= 600;		// How long till this is run again
		public bool m_ReRunOnAppResume			= true;		// On app resume re-run this
		
		// min time between forced requests
		[Tooltip("Resuming the app will force a new request. How long should we be waiting between force requests (in seconds)")]
		public float m_MinTimeBetweenForceRequests = 10.0f;
		
		// if this is true then the FF Message should appear at this point
		[Tooltip("If this is set to true, the VMin message will show everytime you re-enter the app, if false then it's only when starting from fresh.")]
		[Header("VMin Rules")]
		public bool m_ShowVMinMessageWhenResuming = false;
		
		// timing
		private float m_Timer				= 0.0f;		// Timer Instance used for counting down run time

		// simulate background in editor
		[Header("In-Editor Debug")]
		[Tooltip("If this is set to true then taking focus away from the editor will simulate the app going into and out of background (Editor only)")]
		public bool m_SimulateApplicationInBackgroundInEditor = false;
		
		// have we shown the vmin message this session
		private bool m_HasShownVMinMessage = false;
		
		// setting this to true will cause the entire download and restart all our remotedata components from the beginning ( cdn has changed )
		private bool m_ForceRestartOfComponents 	= false;

		// track how many times we try and do the crc download
		private int m_CRCAttempts = 0;
		private Coroutine m_CRCDownload = null;		// the running crc download
		
		// store the remote data sources
		private Dictionary<string, cRemoteData> m_RemoteDataSources = new Dictionary<string, cRemoteData>();

		// add a random seed to the crc url so it is not cached
		[Header("Cache Avoidance")]
		public bool m_AddRandomSeedToAvoidCache = true;

		// If set to true the system will add the config automatically
		[Header("Auto-Setup Options")]
		public bool m_AutomaticallyAddConfigAtRunTime	= true;		// Add the config.dat file automatically
		public bool m_AutomaticallyAddFFMessageAtRunTime	= true;		// Add the ff_message.dat file automatically
		[Tooltip("Ticking this will prevent the FF message from reporting a new message if this is a first boot from a clean game or an update install")]
		public bool m_DontShowFFMessageOnFirstBoot 		= true;		// On new installs we totally a new version so this also means we would immediately display the ff message, turning this to true stops that
		
		// preferences
		// FF Message data
		private string m_ff_message_title_key = "crc_ff_message_title_key";			// FF Message Title
		private string m_ff_message_url_key = "crc_ff_message_url_key";				// FF Message URL
		private string m_ff_message_message_key = "crc_ff_message_message_key";		// FF Message Message
		private string m_ff_message_id_key = "crc_ff_message_id_key";				// FF Message Id
		private string m_ff_message_state_key = "crc_ff_message_state_key";			// FF Message State
		private string m_ff_message_shown_time_key = "crc_ff_message_shown_time_key";	// FF Message Time when it was last shown
		private string m_ff_message_last_p4_key = "crc_ff_message_last_p4_key";			// Last P4 we ran the app with, if this is ticked then it's not for first boot from clean
		private string m_ff_message_has_had_restart_key = "crc_ff_message_had_restart_key";	// Store whether or not we have had a restart or not

		// config keys
		private string m_config_v_key = "crc_config_v_key"; 							// config V value
		private string m_config_vmin_key = "crc_config_vmin_key"; 						// config VMin value 
		private string m_config_kmin_key = "crc_config_kmin_key"; 						// config KMin value
		
		// crc names
		private const string m_FFMessageCRCName = "ff_message";						// FF Message crc name ( same as config )
		private const string m_ConfigCRCName = "config";
		
		// if we start forcing a request, track the last force time
		private float m_LastForceTime = -1.0f;
		
		// manager instance
		private static cRemoteDataManager m_Instance = null;		// Singleton instance
		
		// awake all the things
		void Awake()
		{
			if( m_Instance == null )
			{
				m_Instance = this;
				
				// make sure this stays
				DontDestroyOnLoad( this.gameObject );
				
				// clear out all the download roots
				m_DownloadRoots.Clear();
				
				// if we have persisted download roots, load them
				if( PlayerPrefs.HasKey( m_PrefKey_CRC ) )
				{
					string downloadRootsArray = PlayerPrefs.GetString( m_PrefKey_CRC );
					List<object> deserializedRoots = Json.Deserialize( downloadRootsArray ) as List<object>;
					int totalRoots = deserializedRoots.Count;
					if( totalRoots > 0 )
					{
						foreach( string s in deserializedRoots )
						{
							m_DownloadRoots.Add( s );
						}
					}
				}

				// now check to see if we added any new cdns and will need to append them to the end
				foreach( string s in m_InitialDownloadRoots )
				{
					if( !m_DownloadRoots.Contains( s ) )
					{
						m_DownloadRoots.Add( s );
					}
				}
				
			}
			else
			{
				DestroyImmediate( this.gameObject );
				return;
			}
		}

		// This gets fired when the game gets paused / re-opened
		void OnApplicationPause( bool pauseStatus )
		{
			// Just been brought back into the app. Paused will be true when we are leaving, so we need to be false to resume
			if( !pauseStatus )
			{
				// process vmin/kmin
				ProcessKMinVMin();
			
				// set as zero so that we can re-run immediately on reaching the application
				if( m_ReRunOnAppResume )
				{
					// force download				// This was actually per component, we want to do this for all components so use force instead because of cache reasons
					ForceDownload();
				}
			}
			else
			{
				// Store the current P4 version, the currently screen has been ran and ", upon registering updates, checking if the P4 version at this point was different
				PlayerPrefs.SetInt( m_ff_message_last_p4_key, RalsaTro.GetInstance().GetP4Version() );
			}
		}
		
		void Start () 
		{
			// if the last p4 version isn't set in prefs then we want to set it here
			if( !PlayerPrefs.HasKey( m_ff_message_last_p4_key ) )
			{
				PlayerPrefs.SetInt( m_ff_message_last_p4_key, 0 );
			}
			
			// now make a note if we are getting restarted this time around or not
			if( PlayerPrefs.HasKey( m_ff_message_has_had_restart_key ) )
			{
				// we are in a restart state, if the current stored P4 and what's in global data is the same it's NOT a restart so we can treat the base game as if a new restart again
				if( PlayerPrefs.GetInt( m_ff_message_last_p4_key ) == RalsaTro.GetInstance().GetP4Version() )
				{
					PlayerPrefs.SetInt( m_ff_message_has_had_restart_key, 1 );
				}
			}
			else
			{
				PlayerPrefs.SetInt( m_ff_message_has_had_restart_key, 0 );
			}
			
			
			// Subscribe to events if we are using the auto setup for the config file
			if( m_AutomaticallyAddConfigAtRunTime )
			{
				// Add the components
				cRemoteData newRemoteData = this.gameObject.AddComponent<cRemoteData>();
				newRemoteData.m_SaveAsFileName = "ffconf01.dat";
				newRemoteData.m_CRCName = m_ConfigCRCName;
				newRemoteData.m_FileType = cRemoteData.eFileType.JSON;

				// Subscribe to the data processed event
				cRemoteData.OnRemoteDataProcessed += ProcessConfigJson;
				
			}
			
			// Subscribe to events if we are using the auto setup for the ff_message file
			if( m_AutomaticallyAddFFMessageAtRunTime )
			{
				// if pref states don't exist, add them
				if( !PlayerPrefs.HasKey( m_ff_message_state_key ) )
				{
					PlayerPrefs.SetInt( m_ff_message_state_key, (int)eFFMessageState.STATE_NO_MESSAGE );
				}
				if( !PlayerPrefs.HasKey( m_ff_message_shown_time_key ) )
				{
					PlayerPrefs.SetInt( m_ff_message_shown_time_key, -1 );
				}
				
				// Add the components
				cRemoteData newRemoteData = this.gameObject.AddComponent<cRemoteData>();
				newRemoteData.m_SaveAsFileName = "ffmessage01.dat";
				newRemoteData.m_CRCName = m_FFMessageCRCName;
				newRemoteData.m_FileType = cRemoteData.eFileType.XML;
				
				// Subscribe to the data processed event
				cRemoteData.OnRemoteDataProcessed += ProcessFFMessgeJson;
			}
			
			// config defaults
			SetupKminVminParams();
			
			// Setup the name lookup dictionary
			cRemoteData[] components = this.GetComponents<cRemoteData>();
			List<string> fileNames = new List<string>();
			foreach( cRemoteData component in components )
			{
				// check that the name isn't empty
				if( component.m_CRCName.Length == 0 )
				{
					Debug.LogError( "Remote Data Name can not be empty" );
				}
				else
				{
					// check to see if the lookup dictionary already contains this name, if it does this is an error
					if( m_RemoteDataSources.ContainsKey( component.m_CRCName ) )
					{
						Debug.LogError( "Remote Data Names must be unique. At least two occurances of " + component.m_CRCName + " have been found" );
					}
					else
					{
						// check if the save as file name already exists
						if( fileNames.Contains( component.m_SaveAsFileName ) )
						{
							Debug.LogError( "Remote Data Save Names must be unique. At least two occurances of " + component.m_SaveAsFileName + " have been found" );
						}
						else
						{
							fileNames.Add( component.m_SaveAsFileName );
							m_RemoteDataSources.Add( component.m_CRCName, component );
						}
					}
				}
			}
			
			// Initialise all component parts now
			InitialiseRemoteDataComponents();
			
			// download the CRC
			m_CRCAttempts = 0;
			m_LastForceTime = -1.0f;
			StartCRCDownload();
		}
		
		// update
		void Update () 
		{
			if( m_NextRunTimeInSeconds > 0 )
			{
				m_Timer += Time.deltaTime;
				if( m_Timer >= m_NextRunTimeInSeconds )
				{
					if( m_State == eState.STATE_DOWNLOADED_CRC || m_State == eState.STATE_NONE )
					{
						m_CRCAttempts = 0;
						// Start CRC Download
						StartCRCDownload();

						// reset timer
						m_Timer = 0.0f;
					}
				}
			}
			
			switch( m_State )
			{
				case eState.STATE_DOWNLOAD_CRC_REQUEST:
				{
					// Do crc download
					StartCRCDownload();
					
				}break;
			}
		}
		
		// get singleton instance
		public static cRemoteDataManager GetInstance()
		{
			return m_Instance;
		}
		
		// restart all components
		public bool HasForceDownloadBeenRequested()
		{
			return m_ForceRestartOfComponents;
		}
		
		// set download state	
		private void SetDownloadState( eState state )
		{
			// Only set state if we need to
			if( state != m_State )
			{
				m_State = state;
			}
		}
		
		// force a download
		// in order to avoid spam we set the last force time and use that to make sure we don't
		// allow more forces for this time
		public void ForceDownload()
		{
			// Only Force if we never forced before or if the time between forced updates has elapsed longer than our time period
			if( m_LastForceTime == -1.0f || ( Time.time - m_LastForceTime ) > m_MinTimeBetweenForceRequests )
			{
				m_LastForceTime = Time.time;
				// set timer
				m_Timer = m_NextRunTimeInSeconds;
			}
		}
		
		// Force a total restart of all components
		private void InitialiseRemoteDataComponents()
		{
			foreach( KeyValuePair<string, cRemoteData> pair in m_RemoteDataSources )
			{
				pair.Value.Init();
			}
		}
		
		// get a remote data source
		public cRemoteData GetRemoteDataSetWithName( string crcName )
		{
			if( m_RemoteDataSources.ContainsKey( crcName ) )
			{
				return m_RemoteDataSources[ crcName ];
			}
			return null;
		}
		
		// Start a download of the MainData.CRC which contains all the assorted CRC values
		public void StartCRCDownload()
		{
			if( m_CRCAttempts <= 10 )
			{
				// start downloading
				m_CRCDownload = StartCoroutine( DoCRCDownload() );
				SetDownloadState( eState.STATE_DOWNLOAD_CRC_REQUESTED );
			}
		}
		
		// get the location of the bundles / etc
		public string GetCRCPath()
		{
			return GetComponentPath() + m_CrcFileName;
		}

		// get slot landing downloss path
		public string GetComponentPath ()
		{
			string platformName = Application.platform == RuntimePlatform.IPhonePlayer ? ( Debug.isDebugBuild ? m_RemotePlatformNameIPhone_Dev : m_RemotePlatformNameIPhone ) : ( Debug.isDebugBuild ? m_RemotePlatformNameAndroid_Dev : m_RemotePlatformNameAndroid );
			return "https://" + GetDownloadRoot () + "/" + m_RemoteGameName + "/" + platformName + "/";
		}

		// get the location of the bundles / etc
		public string GetComponentPathFBStories()
		{
			return "https://" + GetDownloadRoot() + "/" + m_RemoteGameName + "/external/fbstories/img/"; 
		}
		
		// get current download root
		public string GetDownloadRoot()
		{
			if( m_DownloadRoots.Count > 0 )
			{
				return m_DownloadRoots[m_CurrentDownloadRoot];
			}
			return String.Empty;
		}
		
		// set the download root
		private bool SetDownloadRoot( string[] roots )
		{
			if( roots.Length > 0 )
			{
				string serializedRoots = Json.Serialize( roots );
				
				// clear out all the download roots
				m_DownloadRoots.Clear();
				foreach( string s in roots )
				{
					m_DownloadRoots.Add( s );
				}
				
				// correct the fact that our download root might be outside our range ( ie we had 5 but have 4 now )
				if( m_CurrentDownloadRoot >= m_DownloadRoots.Count )
				{
					m_CurrentDownloadRoot = 0;
				}
				
				// now check if the new one we downloaded is the same as the original set, if not then we should re-download everything
				if( PlayerPrefs.HasKey( m_PrefKey_CRC ) )
				{
					string downloadRootsArray = PlayerPrefs.GetString( m_PrefKey_CRC );
					if( String.Compare( serializedRoots, downloadRootsArray ) != 0 )
					{
						// The download roots are different, and we should re-download everything
						PlayerPrefs.SetString( m_PrefKey_CRC, serializedRoots );

						// we need to tell the system to re-download everything
						return true;

					}
				}
				else
				{
					// What we have downloaded is NOT the same as what it originally had
					PlayerPrefs.SetString( m_PrefKey_CRC, serializedRoots );
					
					// we need to tell the system to re-download everything
					return true;
				}
			}
			return false;
		}
		
		// do crc download
		private IEnumerator DoCRCDownload()
		{
			
			// this is called many ,many times and while it might be beneficial to try again at a later date,
			// like screenshots (where they are large) doing this over and over doesn't make much sense given 
			// we will never want to force a restart of all our components because the cdn cycle has changed
			
			// ( well at least it will need to be thought about lot more)
			if( m_CRCAttempts > 10 )
			{
				// set success
				SetDownloadState( eState.STATE_NONE );
				ProcessKMinVMin();

				// break out of the routine
				yield break;
			}
			m_CRCAttempts++;
			
			// If we have forced a restart then remove the flag
			if( m_ForceRestartOfComponents )
			{
				m_ForceRestartOfComponents = false;
			}
			
			string url = GetCRCPath();
			
			// no url, do nothing
			if( url.Length == 0 )
			{
				// set success
				SetDownloadState( eState.STATE_NONE );
				yield break;
			}
			
			// if we should add a random seed of # characters
			if( m_AddRandomSeedToAvoidCache )
			{
				int randomInt = UnityEngine.Random.Range( 10000000, 999999999 );
				string randomSeed = "?rnd=" + randomInt;
				// add to the url
				url = url + randomSeed;
			}
			
			// download crc
			using var request = new WWW( url );
			yield return request;
			
			// fail, have another go?
			if( request.isDone == false || string.IsNullOrEmpty( request.error ) == false )
			{
				// we need lots of fail check,
				if( m_FailureCount < m_FailureMaxLimit )
				{
					// At this state we need to redo the download with the new download roots
					SetDownloadState( eState.STATE_DOWNLOAD_CRC_REQUEST );
				}
				else
				{
					// no download needed
					SetDownloadState( eState.STATE_NONE );
					ProcessKMinVMin();
				}

				// Go and try the next root
				m_CurrentDownloadRoot++;
				if( m_CurrentDownloadRoot >= m_DownloadRoots.Count )
				{
					m_CurrentDownloadRoot = 0;
					m_FailureCount += 1;
				}
				
				// break out
				yield break;
			}
			
			// parse the data
			Dictionary<string, object> data = Json.Deserialize(request.text) as Dictionary<string, object>;
			
			if( data != null )
			{
				// we got the crc file downloaded, we might need to double check that I guess
				SetDownloadState( eState.STATE_DOWNLOADED_CRC );
				
				// all the asset crc data
				if( data.ContainsKey( "crcs" ) )
				{
					Dictionary<string, object> crcs = data[ "crcs" ] as Dictionary<string, object>;
					if( crcs != null )
					{
						bool bDownloadedConfig = false;
						
						// we should always download the config first
						if( crcs.ContainsKey( m_ConfigCRCName ) )
						{
							cRemoteData remoteComponent = GetRemoteDataSetWithName( m_ConfigCRCName );
							if( remoteComponent != null )
							{
								// download the remote config
								if( remoteComponent.RequestDownload( Convert.ToString( (long)crcs[ m_ConfigCRCName ] ) ) )
								{
									bDownloadedConfig = true;
									
									// we want to wait until the config is downloaded before starting the others
									while( remoteComponent.IsDownloading() == true )
									{
										// want for completion
										yield return null;
									}
									
									// we should stop everything else
									if( m_ForceRestartOfComponents )
									{
										// abort everything
										yield break;
									}
								}
							}
						}
						
						// loop through and process
						foreach( KeyValuePair<string, object> pair in crcs )
						{
							// check if the item has already been downloaded and skip it
							if( bDownloadedConfig && String.Compare( pair.Key, m_ConfigCRCName ) == 0 )
							{
								// Skip
							}
							else
							{
								// get the crc
								string crcName = pair.Key;
								string crcValue = Convert.ToString( (long)pair.Value );
								
								cRemoteData remoteComponent = GetRemoteDataSetWithName( crcName );
								if( remoteComponent != null )
								{
									// download this asset
									if( remoteComponent.RequestDownload( crcValue ) )
									{
										while( remoteComponent.IsDownloading() == true )
										{
											// want for completion
											yield return null;
										}
									}
								}
							}
						}
					}
				}
				
				// misc data
				if( data.ContainsKey( "misc" ) )
				{
					Dictionary<string, object> misc = data[ "misc" ] as Dictionary<string, object>;
					
					bool gotKminVminValue = false;
					
					// kmin vmin / etc
					if( misc != null && !m_AutomaticallyAddConfigAtRunTime )
					{
						if( misc.ContainsKey( "v" ) )
						{
							gotKminVminValue = true;
							SetConfigParameter_V( Convert.ToInt32( misc[ "v" ] ) );
						}
						if( misc.ContainsKey( "vmin" ) )
						{
							gotKminVminValue = true;
							SetConfigParameter_VMin( Convert.ToInt32( misc[ "vmin" ] ) );
						}
						if( misc.ContainsKey( "kmin" ) )
						{
							gotKminVminValue = true;
							SetConfigParameter_KMin( Convert.ToInt32( misc[ "kmin" ] ) );
						}
						
						// process messages
						if( gotKminVminValue )
						{
							ProcessKMinVMin();
						}
					}
					
				}
				
				// reset failure
				m_FailureCount = 0;
				// reset counter
				m_CurrentDownloadRoot = 0;
			} // <- Success
			else
			{
				// we need lots of fail check,
				if( m_FailureCount < m_FailureMaxLimit )
				{
					// At this state we need to redo the download with the new download roots
					SetDownloadState( eState.STATE_DOWNLOAD_CRC_REQUEST );
				}
				else
				{
					// nothing
					SetDownloadState( eState.STATE_NONE );
				}
				
				// Go and try the next root
				m_CurrentDownloadRoot++;
				if( m_CurrentDownloadRoot >= m_DownloadRoots.Count )
				{
					m_CurrentDownloadRoot = 0;
					m_FailureCount += 1;
				}
				
			}
		}
		
		// process the kmin vmin checks
		public void ProcessKMinVMin()
		{
			// do some basic sanity checks
			if( RalsaTro.GetInstance() == null )
			{
				return;
			}

			// current app version
			int playerP4 = RalsaTro.GetInstance().GetP4Version();

			// config values
			int config_v = PlayerPrefs.GetInt( m_config_v_key );
			int config_kmin = PlayerPrefs.GetInt( m_config_kmin_key );

			// if the current app version is less than the minimum requirement, trigger the FULL force update first
			if( playerP4 < config_kmin && playerP4 != 0 && config_kmin != 0 )
			{
				// need to trigger a vmin style message
				RalsaTro.GetInstance().ShowVersionForceUpdate();
			}
			// now see if the current version is less than vmin, in which case show the vmin message
			else if( playerP4 < config_v && playerP4 != 0 && config_v != 0 )
			{
				// only show the vmin message once per app session ( ie does resume count as a new app session? )
				if( m_ShowVMinMessageWhenResuming || ( !m_HasShownVMinMessage && !m_ShowVMinMessageWhenResuming ) )
				{
					m_HasShownVMinMessage = true;
					// Show dialog box
				
					// need to trigger a vmin style message
					RalsaTro.GetInstance().ShowVersionUpdate();
				}
			}
			
		}
		
		// process the Ff Message / pricing json files
		public void ProcessFFMessgeJson( cRemoteData remoteData, string crcName )
		{
			if( String.Compare( m_FFMessageCRCName, crcName ) == 0 )
			{
				// get root
				XmlNode root = remoteData.GetNodeFromXML( "MoreGames", null );
				if( root == null )
				{
					return;
				}
				
				// we want to output it as a config file
				XmlNode notification = remoteData.GetNodeFromXML( "GameNotification", root );
				if( notification == null )
				{
					return;
				}
				
				// process it
				int remoteID = remoteData.GetIntFromXmlAttribute( "ID", notification, 0 );

				// let's assume we're new initially
				bool bIsNew = false;
				if( !PlayerPrefs.HasKey( m_ff_message_id_key ) )
				{
					bIsNew = true;
				}
				else
				{
					// get current id and see if we're new
					int currentMessageID = PlayerPrefs.GetInt( m_ff_message_id_key );
					if( remoteID > currentMessageID )
					{
						bIsNew = true;
					}
				}
				
				if( bIsNew )
				{
					// load message attributes
					string title = remoteData.GetStringFromXmlAttribute( "Title", notification, String.Empty );
					string url = remoteData.GetStringFromXmlAttribute( "URL", notification, String.Empty );
					string messageContents = remoteData.GetStringFromXmlAttribute( "Message", notification, String.Empty );
					

					// update prefs
					PlayerPrefs.SetInt( m_ff_message_id_key, remoteID );
					PlayerPrefs.SetString( m_ff_message_title_key, title );
					PlayerPrefs.SetString( m_ff_message_url_key, url );
					PlayerPrefs.SetString( m_ff_message_message_key, messageContents );
					
					// if all the entries are empty, no new message!
					if( title == String.Empty || messageContents == String.Empty )
					{
						PlayerPrefs.SetInt( m_ff_message_state_key, (int)eFFMessageState.STATE_NO_MESSAGE );
					}
					else
					{
						PlayerPrefs.SetInt( m_ff_message_state_key, (int)eFFMessageState.STATE_GOT_NEW_MESSAGE );
					}
					
				}
				
			}
		}
		
		// have we got a new ff message that hasn't been dismissed yet?
		public bool HasGotNewFFMessage( bool ignoreFirstBootPreference = false )
		{
			if( !PlayerPrefs.HasKey( m_ff_message_state_key ) )
			{
				return false;
			}
			
			// If we are checking whether first boot is set and we have 1) not had a restart or 2) The P4 version matches the stored one
			// ignoring first boot preference can even if the preference is not ticked off means if you open up a screen that used to allow pop ups (such as registration screen) will load pop ups even if first boot. We want a separate screen for it to be allowed on.
			if( m_DontShowFFMessageOnFirstBoot && !ignoreFirstBootPreference )
			{
				// We can just check then if has has a restart or not
				if( PlayerPrefs.GetInt( m_ff_message_has_had_restart_key, 0 ) == 0 ||
				   PlayerPrefs.GetInt( m_ff_message_last_p4_key, 0 ) != RalsaTro.GetInstance().GetP4Version() )		// Just for some amplification, if the last P4 is different it resets ff message to spam the screen
				{
					return false;
				}
			}
			
			return PlayerPrefs.GetInt( m_ff_message_state_key ) == (int)eFFMessageState.STATE_GOT_NEW_MESSAGE;
		}
		
		// have we got a ff message?
		public bool HasGotAnyFFMessage( bool ignoreFirstBootPreference = false )
		{
			if( !PlayerPrefs.HasKey( m_ff_message_state_key ) )
			{
				return false;
			}
			
			// If we are checking whether first boot is set and we have 1) not had a restart or 2) The P4 version matches the stored one
			if( m_DontShowFFMessageOnFirstBoot && !ignoreFirstBootPreference )
			{
				// We can just check then if has has a restart or not
				if( PlayerPrefs.GetInt( m_ff_message_has_had_restart_key, 0 ) == 0 ||
				   PlayerPrefs.GetInt( m_ff_message_last_p4_key, 0 ) != RalsaTro.GetInstance().GetP4Version() )		// Just for some amplification, if the last P4 is different it resets ff message to spam the screen
				{
					return false;
				}
			}
			
			return PlayerPrefs.GetInt( m_ff_message_state_key ) != (int)eFFMessageState.STATE_NO_MESSAGE;
		}

		// set the ff message as shown
		public void SetFFMessageShown()
		{
			DateTime epochStart		= new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc );
			int unixtime	        = (int) ( DateTime.UtcNow - epochStart ).TotalSeconds;
		    PlayerPrefs.SetInt( m_ff_message_state_key, (int)eFFMessageState.STATE_DISPLAYED_MESSAGE );
			PlayerPrefs.SetInt( m_ff_message_shown_time_key, unixtime );
		}		
		
		// get the time (in seconds) since the ff message was shown
		public int GetTimeSinceFFMessageShown()
		{
			if( !PlayerPrefs.HasKey( m_ff_message_shown_time_key ) )
			{
				return -1;
			}
			int timeWhenShown = PlayerPrefs.GetInt( m_ff_message_shown_time_key );
			DateTime epochStart = new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc );
			int unixtime	    = (int) ( DateTime.UtcNow - epochStart ).TotalSeconds;
			return unixtime - timeWhenShown;
		}

		// get the ff message contents
		public void GetFFMessageContents( out string title, out string message, out string url )
		{
			title = String.Empty;
			message = String.Empty;
			url = String.Empty;

			if( PlayerPrefs.HasKey( m_ff_message_title_key ) )
			{
				title = PlayerPrefs.GetString( m_ff_message_title_key );
			}
			if( PlayerPrefs.HasKey( m_ff_message_message_key ) )
			{
				message = PlayerPrefs.GetString( m_ff_message_message_key );
			}
			if( PlayerPrefs.HasKey( m_ff_message_url_key ) )
			{
				url = PlayerPrefs.GetString( m_ff_message_url_key );
			}
		}

		// process the config json file
		public void ProcessConfigJson( cRemoteData remoteData, string crcName )
		{
			if( String.Compare( m_ConfigCRCName, crcName ) == 0 )
			{
				Dictionary< string, object > jsonData = remoteData.ParseJsonString();
				if( jsonData != null && jsonData.ContainsKey( m_ConfigCRCName ) )
				{
					Dictionary< string, object > configJson = jsonData[ m_ConfigCRCName ] as Dictionary<string, object>;
			
					// cdn root
					string[] cdnRoots = m_InitialDownloadRoots;
					// init as the default / original cdn
					if( configJson.ContainsKey( "cdn" ) )
					{
						List<object> rootsArray = configJson[ "cdn" ] as List<object>;
						int totalRoots = rootsArray.Count;
						if( totalRoots > 0 )
						{
							cdnRoots = new string[ totalRoots ];
							int cnt = 0;
							foreach( string s in rootsArray )
							{
								cdnRoots[ cnt ] = s;
								cnt++;
							}
						}
					}
					// old style failover
					else if( configJson.ContainsKey( "urls" ) )
					{
						Dictionary<string, object> urlsDict = configJson[ "urls" ] as Dictionary<string, object>;
						if( urlsDict.ContainsKey( "root" ) )
						{
							cdnRoots = new string[ 1 ];
							cdnRoots[ 0 ] = (string)urlsDict[ "root" ];
						}
					}
						
					// set the download root
					if( SetDownloadRoot( cdnRoots ) )
					{
						// We have flagged that the CDN's have changed and this basically means that we should
						// restart everything, incase any assets have changed as part of it
						m_ForceRestartOfComponents = true;
						StopCoroutine( m_CRCDownload );
				
						// set state back initially
						SetDownloadState( eState.STATE_DOWNLOAD_CRC_REQUEST );
					}
					// misc data
					if( configJson.ContainsKey( "misc" ) )
					{
						Dictionary<string, object> misc = configJson[ "misc" ] as Dictionary<string, object>;
						if( misc != null )
						{
							ParseConfigJson( misc );
						}
					}
				}
				// misc data
				else if( jsonData != null && jsonData.ContainsKey( "misc" ) )
				{
					Dictionary<string, object> misc = jsonData[ "misc" ] as Dictionary<string, object>;
					if( misc != null )
					{
						ParseConfigJson( misc );
					}
				}
			}
		}
		
		// parse the config json dict
		private void ParseConfigJson( Dictionary<string, object> dict )
		{
			if( dict != null )
			{
				if( dict.ContainsKey( "v" ) )
				{
					SetConfigParameter_V( Convert.ToInt32( dict[ "v" ] ) );
				}
				if( dict.ContainsKey( "vmin" ) )
				{
					SetConfigParameter_VMin( Convert.ToInt32( dict[ "vmin" ] ) );
				}
				if( dict.ContainsKey( "kmin" ) )
				{
					SetConfigParameter_KMin( Convert.ToInt32( dict[ "kmin" ] ) );
				}
			}
			
			// always process it
			ProcessKMinVMin();
		}
		
		// setup kmin/vmin
		private void SetupKminVminParams()
		{
			// store vmin / kmin
			if( !PlayerPrefs.HasKey( m_config_v_key ) )
			{
				SetConfigParameter_V( 0 );
			}
			
			if( !PlayerPrefs.HasKey( m_config_vmin_key ) )
			{
				SetConfigParameter_VMin( 0 );
			}
			
			if( !PlayerPrefs.HasKey( m_config_kmin_key ) )
			{
				SetConfigParameter_KMin( 0 );
			}
		}
		
		// set v
		public void SetConfigParameter_V( int value )
		{
			PlayerPrefs.SetInt( m_config_v_key, value );
		}
		
		// set vmin
		public void SetConfigParameter_VMin( int value )
		{
			PlayerPrefs.SetInt( m_config_vmin_key, value );
		}
		
		// set kmin
		public void SetConfigParameter_KMin( int value )
		{
			PlayerPrefs.SetInt( m_config_kmin_key, value );
		}
	}
}
