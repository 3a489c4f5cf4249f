/*
 * Keeps the local player's progress, scores and store inventory in step with a remote document
 * database over HTTPS, as a single persistent Unity component. A Facebook access token obtains a
 * session cookie for all later requests. Public request methods mostly just set m_State. Update
 * reads that state each frame and starts the matching coroutine, which switches at once to a
 * *_REQUESTED state so the next frame does not start it again. A login fetches the player's own
 * document and applies its scores, game data and any newer store balances, then chains into
 * fetching the documents of the listed Facebook players. Uploads are delayed, built from local
 * data plus whatever the static upload hooks add, and discarded while a download has marked
 * uploading unsafe.
 */
using UnityEngine;
using System.Collections;
using Facebook.Unity;
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using Soomla.Store;
using I2.Loc;
using ElneRex;
using ElneRex.ZendeNor;
using ElneRex.SaveData;
using ElneRex.Store;

namespace ElneRex.Sync
{
    public class cFFDatabaseController : MonoBehaviour
    {
        /// <summary>
        /// Declaration order matters: IsBusy compares values numerically, so NONE is 0, the login
        /// and data states run 1 to 5, and the two upload states are 6 and 7. Each action state is
        /// followed by a *_REQUESTED state that its coroutine holds while the request is in flight.
        /// </summary>
        enum eState
        {
            STATE_NONE,
            STATE_LOGIN_REQUEST,
            STATE_RE_GET_MY_DATA,
            STATE_GET_MY_DATA_REQUESTED,
            STATE_GET_FRIENDS_DATA,
            STATE_GET_FRIENDS_DATA_REQUESTED,
            STATE_UPLOAD_MY_DATA,
            STATE_UPLOAD_MY_DATA_REQUESTED
        }

        [HeaderAttribute("Cloudant Setup")]
        public string m_DatabaseLoginServer = "login.example/v2/login.php";
        public string m_DatabaseDataServer   = "data.example";
        public string m_DatabaseSchemaName   = "runner_scores";
        public string m_GetFriendsDataCall   = "/_all_docs?include_docs=true";
        public string m_PutDocName           = "putdoc";
        /// <summary>
        /// When true, DoGetFriendsData asks for possibly stale index results, but only while the
        /// cached processed_week still matches the current week.
        /// </summary>
        public bool m_UseStaleUpdates = true;

        [HeaderAttribute("Tournaments")]
        const int m_TournamentBaseTime = 1333321200;

        [HeaderAttribute("Cache Avoidace")]
        public bool m_AddRandomSeedToAvoidCache = true;

        [HeaderAttribute("Upload / Download Rules")]
        [Tooltip("Time in seconds between possible refreshes / retrieving player data")]
        public int m_TimeBetweenRefreshes = 300; //five mintues
        [Tooltip("Setting a delay for the upload will stop multiple upload requests from occuring quickly after each other if multiple scores are updated.")]
        public float m_DelayForUpload     = 1.0f;
        public bool m_ReRequestMyDataOnAppResume = true;
        [Tooltip("Do you want to upload soomla store data to Cloudant?")]
        public bool m_UploadSoomlaStoreData = true;
        [Tooltip("Do you want to upload soomla equips to Cloudant? This will always upload but setting this to false will prevent processing on the download (This can cause issues when downloading")]
        public bool m_SyncSoomlaEquips      = false;
        [Tooltip("If you want to check that the economey store data on the remote side matches the build version, tick this (needs fully implementing still)")]
        public bool m_CompareSoomlaDataStructureVersions = false;
        [Tooltip("Should the balances be encrypted where possible?")]
        public bool m_StoreEncryptBalances  = true;
        /// <summary>
        /// Cleared in Start and set when the update alert is shown, so the version-mismatch alert
        /// appears at most once for this component.
        /// </summary>
        private bool m_HasShownStructureMismatchMessage;

        [HeaderAttribute("In-Editor Debug")]
        [Tooltip("If you are testing weekly leaderboards, you can set this to a number greater than one to trigger re-processing. Works by reducing the 'processed' week number returned from the server by the number entered. Only works in debug.")]
        public int m_ReduceWeekNumberForTest = 0;
        
        
        [HeaderAttribute("Game Key / DB Field Setup")]
        [Tooltip("What key should be used to store the save data version. Note changing this may break existing data")]
        public string m_SaveVersionKey      = "ver";
        [Tooltip("Save data version can be used to ignore player data where the save data version is lower / doesn't exist. Set to 0 if you want to ignore this check")]
        public int m_SaveDataVersion        = 0;
        [Tooltip("What key should be used to store game data. Note changing this may break existing data")]
        public string m_GameDataKey         = "gamedata";
        [Tooltip("What key should be used to store scores. Note changing this may break existing data")]
        public string m_ScoresKey           = "scores";
        [Tooltip("What key should be used to store highscores. Note changing this may break existing data")]
        public string m_HighscoresKey       = "highscores";
        [Tooltip("What key should be used to store social data. Note changing this may break existing data")]
        public string m_SocialGameDataKey   = "socialdata";
        [Tooltip("What key should be used to store game data. Note changing this may break existing data")]
        public string m_StoreDataKey        = "store";
        
        /// <summary>
        /// Keys inside the store sub-document. BuildJsonForSync writes them and DoGetMyData reads
        /// them, so both sides must keep the same names.
        /// </summary>
        private const string m_StoreDataEconomyVersionKey   = "sd_ev";
        private const string m_StoreDataSaveVersionKey      = "sd_v";
        private const string m_StoreDataBalancesKey         = "balances";
        private const string m_StoreDataUpgradesKey         = "upgrades";
        private const string m_StoreDataEquipsKey           = "equips";

        /// <summary>
        /// Current step of the sync state machine; it starts as STATE_NONE, the enum's zero value.
        /// </summary>
        private cFFDatabaseController.eState m_State;

        //tournament
        public int m_TournamentLength      = 604800;
        /// <summary>
        /// Lengths in seconds: 604800 is 7 × 86400, one week of daily periods.
        /// </summary>
        public int m_DailyTournamentLength = 86400;

        //login
        private string m_UserId         = string.Empty;
        /// <summary>
        /// Sent as the access_token query parameter of the login request, together with m_UserId
        /// and m_FacebookAppId.
        /// </summary>
        private string m_accessToken  = string.Empty;
        private string m_FacebookAppId  = string.Empty;

        //verification
        private string m_SessionCookie  = string.Empty;

        //house keeping
        private bool m_IsLoggedIn               = false;
        /// <summary>
        /// Seconds spent idle while logged in. RefreshDataRequest compares it with
        /// m_TimeBetweenRefreshes, and the two my-data states reset it.
        /// </summary>
        private float m_Timer                   = 0.0f;
        private bool m_HasReceivedFreindDataAtLeastOnce = false;
        /// <summary>
        /// Time accumulated in STATE_UPLOAD_MY_DATA, compared against m_DelayForUpload.
        /// </summary>
        private float m_DelayTimer              = 0.0f;
        /// <summary>
        /// Last dictionary returned by the login call. It is kept when a later response is not a
        /// dictionary, and DoGetFriendsData reads its processed_week value.
        /// </summary>
        private Dictionary<string, object> m_MyData = new Dictionary<string, object>();
        /// <summary>
        /// Local save version last known to be on the server. It starts at -1, so any local version
        /// of 0 or more counts as not yet synced when the device comes back online.
        /// </summary>
        private int m_LastUploadedSaveVersion   = -1;

        private int m_ServerTime;
        /// <summary>
        /// Server seconds minus device seconds. It is refreshed from server_time at login and from
        /// timestamp after an upload, and the tournament helpers add it to device time. Example:
        /// server 1000 and device 990 give 10. It stays 0 until a response sets it.
        /// </summary>
        private int m_ServerTimeDiff;

        /// <summary>
        /// Static hooks initialized to empty lambdas, so they can be invoked without a null check
        /// while nothing has subscribed. The upload hooks receive the outgoing document, or its
        /// game-data part, and may add entries before serialization.
        /// </summary>
        public static Action<Dictionary<string, object>> OnDatabaseUploadScore      = (a) => { };
        public static Action<Dictionary<string, object>> OnDatabaseUploadGameData   = (a) => { };
        public static Action<Dictionary<string, object>> OnDatabaseDownloadGameData = (a) => { };


        public static Action<Dictionary<string, object>> OnDatabaseDownloadLegacyData        = (a) => { };
        public static Action OnDownloadedFriendData         = () => { };
        public static Action OnDownloadedDataError          = () => { };
        public static Action OnDownloadedNewDataAfterConflict            = () => { };
        public static Action OnDownloadedNewDataOnFirstDeviceLoginWithNoFBData          = () => { };

        public static Action OnDownloadedStoreData          = () => { };

        /// <summary>
        /// Starts false and is set only at the end of a DoGetMyData that parsed a response. Until
        /// then, Update drops any upload that was requested.
        /// </summary>
        private bool m_bSafeToUploadData = false;

        private static cFFDatabaseController m_Instance = null;
        public static cFFDatabaseController GetInstance()
        {
            return m_Instance;
        }

        void Awake()
        {
            // The first instance becomes the singleton and survives scene loads; any later copy
            // destroys its own GameObject at once.
            if (m_Instance == null)
            {
                m_Instance = this;
                GameObject.DontDestroyOnLoad(gameObject);
            }
            else
            {
                GameObject.DestroyImmediate(gameObject);
            }
        }

        void Start()
        {
            m_HasShownStructureMismatchMessage = false;
            // Subscribed here and removed in OnDestroy, so the static event stops calling this
            // component once it is destroyed.
            RalsaTro.OnReachabilityChanged += OnReachabilityChanged; 
        }

        void OnDestroy()
        {
            RalsaTro.OnReachabilityChanged -= OnReachabilityChanged;
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            // pauseStatus false means the app is resuming. RequestMyData then acts only if the
            // component is idle and logged in.
            if (pauseStatus == false)
            {
                if (m_ReRequestMyDataOnAppResume == true)
                {
                    RequestMyData();
                }
            }
        }

        void OnReachabilityChanged(RalsaTro.eOnlineStatus status, bool bWasOffline)
        {
            // Only a transition from offline to some online status is handled.
            if (bWasOffline && status != RalsaTro.eOnlineStatus.ONLINE_STATUS_NONE)
            {
                //see if we should request a re-download of data
                if(cSaveDataManager.GetInstance() != null)
                {
                    // A local save version above the last synced one triggers a fresh fetch of the
                    // player's document. That fetch also ends by setting the upload-safety flag
                    // again.
                    if(m_LastUploadedSaveVersion < cSaveDataManager.GetInstance().GetSaveDataVersion())
                    {
                        RequestMyData();
                    }
                }
            }
        }

        /// <summary>
        /// Drives the state machine once per frame. Each action state starts a coroutine, and the
        /// coroutine switches to its *_REQUESTED state before its first yield, so the same case
        /// does not fire again on the next frame.
        /// </summary>
        void Update()
        {
            switch (m_State)
            {
                case eState.STATE_NONE:
                    {
                        //refresh if needed
                        if (m_IsLoggedIn == true)
                        {
                            // The refresh timer grows only while idle and logged in, so time spent
                            // waiting on requests does not count toward m_TimeBetweenRefreshes.
                            m_Timer += Time.deltaTime;
                        }
                    }
                    break;
                case eState.STATE_LOGIN_REQUEST:
                    {
                        m_Timer = 0f;
                        
                        // Uploads stay blocked until DoGetMyData finishes and decides whether the
                        // remote document may be overwritten.
                        SetSafeToUploadData(false);
                        // Login fetch: it handles the cookie, server time and conflict waiting,
                        // then chains into a friend-data refresh.
                        StartCoroutine(DoGetMyData(true, true));
                    }
                    break;
                case eState.STATE_RE_GET_MY_DATA:
                    {
                        m_Timer = 0;
                        
                        SetSafeToUploadData(false);
                        // Re-fetch without login handling; it returns to STATE_NONE afterwards
                        // instead of refreshing friends.
                        StartCoroutine(DoGetMyData(false, false));
                    }
                    break;
                case eState.STATE_GET_FRIENDS_DATA:
                    {
                        StartCoroutine(DoGetFriendsData());
                    }
                    break;
                case eState.STATE_UPLOAD_MY_DATA:
                    {
                        // Waits out the upload delay; the timer restarts whenever a new upload is
                        // requested.
                        if (m_DelayTimer >= m_DelayForUpload)
                        {
                            // While the flag is false, the pending upload is discarded rather than
                            // kept for later, and the state returns to idle.
                            if(!m_bSafeToUploadData)
                            {
                                m_State = eState.STATE_NONE;
                                m_DelayTimer = 0f;
                                return;
                            }
                            
                            // DoUploadMyData sets STATE_UPLOAD_MY_DATA_REQUESTED at once, which
                            // stops this case from starting a second upload.
                            StartCoroutine(DoUploadMyData());
                            m_DelayTimer = 0;
                        }
                        else
                        {
                            m_DelayTimer += Time.deltaTime;
                        }
                    }
                    break;
            }
        }

        void SetSafeToUploadData( bool state )
        {
            m_bSafeToUploadData = state;
        }

        //-------------
        //MAIN PUBLIC FUNCTIONS
        //-------------

        public bool IsBusy()
        {
            // Busy means a login, my-data or friend-data step is queued or running, which is enum
            // values 1 to 5. Example: STATE_GET_FRIENDS_DATA_REQUESTED (4) is busy, while
            // STATE_UPLOAD_MY_DATA (6) and STATE_UPLOAD_MY_DATA_REQUESTED (7) are not, so uploads
            // never report busy.
            return (m_State > eState.STATE_NONE && m_State < eState.STATE_UPLOAD_MY_DATA);
        }

        //login
        public void RequestLogin( string userId, string accessToken )
        {
            // Ignored unless the Facebook SDK already holds a session.
            if (FB.IsLoggedIn == false)
            {
                return;
            }

            // A second call while already logged in here is ignored and keeps the existing cookie
            // and credentials. RequestLogout must run first before logging in again.
            if (m_IsLoggedIn == false)
            {
                m_UserId        = userId;
                m_accessToken   = accessToken;
                m_FacebookAppId = FB.AppId;
                // Update picks this up on the next frame and starts the login fetch.
                m_State = eState.STATE_LOGIN_REQUEST;
            }
        }

        public void RequestLogout()
        {
            // Clears local session state only; m_ServerTimeDiff and the cached m_MyData keep their
            // last values.
            m_IsLoggedIn                      = false;
            m_HasReceivedFreindDataAtLeastOnce = false;
            m_SessionCookie                   = string.Empty;
            m_ServerTime                      = 0;
            m_State                           = eState.STATE_NONE;
        }

        public void RequestMyData()
        {
            // Only queues a fetch from idle, so it never interrupts a request that is already in
            // progress.
            if (m_State == eState.STATE_NONE)
            {
                if (FB.IsLoggedIn == false)
                {
                    return;
                }

                if (m_IsLoggedIn == false)
                {
                    return;
                }

                m_State = eState.STATE_RE_GET_MY_DATA;
            }
        }

        public void RequestDataUpload()
        {
            if (m_IsLoggedIn == true)
            {
                // Replaces whatever state is current and restarts the delay, so repeated calls
                // postpone a single upload.
                m_State = eState.STATE_UPLOAD_MY_DATA;
                m_DelayTimer = 0f;
            }
        }

        public void RefreshDataRequest( bool force = false )
        {
            if (m_IsLoggedIn == true)
            {
                if (force == true)
                {
                    // Forcing adds a whole interval, so the check below passes. Example: m_Timer
                    // 12 and interval 300 give 312, which is at least 300, so the timer resets and
                    // friend data is fetched.
                    m_Timer += m_TimeBetweenRefreshes;
                }

                if (m_Timer >= m_TimeBetweenRefreshes)
                {
                    m_Timer = 0;
                    m_State = eState.STATE_GET_FRIENDS_DATA;
                }
            }
        }

	    //-------------
	    // INTERNAL CO ROUTINES
	    //-------------
	    IEnumerator DoGetMyData(bool bLogin, bool bGetFriendsData)
	    {
		    // Set before the first yield, so Update sees a non-action state on the next frame.
		    m_State = eState.STATE_GET_MY_DATA_REQUESTED;

		    var sb = new System.Text.StringBuilder();

		    sb.Append("https://");
		    sb.Append(m_DatabaseLoginServer);
            sb.Append("?access_token=");
		    sb.Append(m_accessToken);
		    sb.Append("&fid=");
		    sb.Append(m_UserId);
		    sb.Append("&app_id=");
		    sb.Append(m_FacebookAppId);

		    string url = sb.ToString();
		    // The login URL already has a query string, so BuildUrl appends the cache parameter
		    // with '&'.
		    if(m_AddRandomSeedToAvoidCache == true)
		    {
			    url = BuildUrl(url);
		    }
		
		    WWW request = new WWW(url);

		    // Suspends the coroutine until the WWW request completes.
		    yield return request;

		    // Network or HTTP error: return to idle and notify listeners. The upload-safety flag
		    // stays false from Update, so uploads remain blocked until a later fetch succeeds.
		    if (!(request.isDone) || !(string.IsNullOrEmpty(request.error)))
		    {
			    m_State = eState.STATE_NONE;
			    OnDownloadedDataError();
			    yield break;
		    }

		    // MiniJSON yields Dictionary<string, object> for objects and List<object> for arrays,
		    // with numbers as long or double, which is why the values below go through Convert.
		    IDictionary data = Facebook.MiniJSON.Json.Deserialize(request.text) as IDictionary;

		    // Keeps the previous document when the body is not a JSON object.
		    m_MyData = data as Dictionary<string, object> ?? m_MyData;

		    if (data != null)
		    {
			    if(bLogin == true)
			    {
                    // Logged-in status is set before any conflict wait, so refresh and upload
                    // requests are accepted even while this coroutine is still waiting.
                    m_IsLoggedIn = true;

                    bool haveConflict = false;

                    // Polls once per frame until the Facebook manager finishes resolving an
                    // account conflict, and remembers that one occurred.
                    while(cFacebookManager.GetInstance ().IsWaitingForConflictResolution() == true )
                    {
                        haveConflict = true;
                        yield return null;
                    }

                    if(haveConflict == true)
                    {
                        float timer = 0.0f;

                        // After a conflict, waits about two seconds of frame time before checking
                        // whether the player is still signed in.
                        while( timer < 2.0f )
                        {
                            timer += Time.deltaTime;
                            yield return null;
                        }

                        // If resolution ended in sign-out, the error event fires and the rest of
                        // the response is not applied.
                        if(cFacebookManager.GetInstance().IsLoggedIn() == false)
                        {
                            Debug.Log("Signed out of FB as a result of a conflict");
                            OnDownloadedDataError();
                            yield break;
                        }
                        
                    }

				    if(data.Contains ("db_cookie") == true )
				    {
					    // Session cookie for later data requests; a response without it leaves the
					    // previous value.
					    m_SessionCookie = (string)data["db_cookie"];
				    }

				    if(data.Contains ("server_time") == true )
				    {
					    // Device time is read right after the response, so the offset reflects the
					    // server clock at that moment.
					    int deviceTime = GetDeviceTimeSeconds();
					    m_ServerTime   = Convert.ToInt32(data["server_time"]);
					    m_ServerTimeDiff = m_ServerTime - deviceTime;
				    }

				    // Only the key's presence matters; its value is not read. On a first login,
				    // the Facebook manager's conflict answers decide which of the two events
				    // announces that remote data replaced local data.
				    if(data.Contains ("first_time_login") == true )
				    {
					    cFacebookManager.GetInstance ().SetFirstTimeLogin (true);

                        if (cFacebookManager.GetInstance().ShouldConflictAcceptRemoteData() == true)
                        {
                            OnDownloadedNewDataAfterConflict();
                        }

                        if (cFacebookManager.GetInstance().ShouldConflictAcceptRemoteFirstDeviceLogin() == true )
                        {
                            OnDownloadedNewDataOnFirstDeviceLoginWithNoFBData();
                        }
				    }
				    else
				    {
					    // Any other login clears the first-time flag.
					    cFacebookManager.GetInstance ().SetFirstTimeLogin (false);
				    }

			    }

			    //scores
			    if (data.Contains(m_ScoresKey) == true)
			    {
				    // Position of each entry in the scores list, passed along as the score's
				    // index. Example: [{"Main":10,"Daily":5},7] sets Main 10 and Daily 5 at index
				    // 0, then the bare 7 becomes Main at index 1.
				    int counter = 0;

				    // When a conflict was settled in favour of remote data, scores and high scores
				    // are forced to the downloaded values instead of going through SetScore.
				    bool bForceUpdate = cFacebookManager.GetInstance().ShouldConflictAcceptRemoteData();

                    List<object> scores = ((List<object>)data[m_ScoresKey]);
                    foreach (var score in scores)
				    {
					    //new leaderboard style ({"leaderboard name": score}), or a legacy score of "Main"
					    foreach (KeyValuePair<string, object> entry in score as Dictionary<string, object> ?? new Dictionary<string, object> { { "Main", score } })
					    {
						    if (bForceUpdate == true)
						    {
							    cSocialPlayerManager.GetInstance ().GetMe ().ForceScoreUpdate (Convert.ToInt32 (entry.Value), entry.Key, counter);
							    cSocialPlayerManager.GetInstance ().GetMe ().ForceHighScoreUpdate (Convert.ToInt32 (entry.Value), entry.Key);
						    }
						    else
						    {
							    cSocialPlayerManager.GetInstance().GetMe().SetScore(Convert.ToInt32(entry.Value), entry.Key, counter);
						    }
					    }

					    counter += 1;
				    }
			    }

			    //social game data
			    if(data.Contains (m_SocialGameDataKey) == true)
			    {
				    // A payload that is not a dictionary makes the cast throw; the catch logs it,
				    // and the remaining sections are still applied.
				    try{
					    cSocialPlayerManager.GetInstance ().GetMe ().GetPlayerGameData ().UpdateDataFromSync( (Dictionary<string, object>)data [m_SocialGameDataKey] );
				    }
				    catch
				    {
					    Debug.Log ("Using old FB data structures");
				    }
			    }

			    //my game data
			    if(data.Contains (m_GameDataKey) == true)
			    {
				    // A value that is not an object is skipped silently.
				    Dictionary<string, object> doc = data[m_GameDataKey] as Dictionary<string, object>;

				    if(doc != null )
				    {
					    if(doc.ContainsKey ("rewards") == true )
					    {
						    // The reward count is applied before listeners receive the document
						    // through OnDatabaseDownloadGameData.
						    int rewardCount = Convert.ToInt32 (doc["rewards"]);
						    cFacebookManager.GetInstance().SetRewardCount( rewardCount );
					    }
					
					    OnDatabaseDownloadGameData(doc);
				    }
			    }

                // Only the economy-version check below can turn this off. The final value opens or
                // keeps closed the upload gate once every section is processed.
                bool bSafeToUploadData = true;

			    if(m_UploadSoomlaStoreData == true)
			    {
				    if(data.Contains (m_StoreDataKey) == true )
				    {
					    // Store data is applied only when the remote save version is higher than
					    // the local one, or when a conflict chose remote data.
					    int thisSaveDataVersion = cSaveDataManager.GetInstance().GetSaveDataVersion();
					    int remoteSaveDataVersion = 0;
					
					    Dictionary<string, object> storeDict = (Dictionary<string, object>)data[m_StoreDataKey];
					
					    //verify economy structure (prompt for update if mismatched)
					    if(m_CompareSoomlaDataStructureVersions == true )
					    {
						    // A remote economy structure newer than this build's blocks uploads,
						    // so this build's store layout does not overwrite it, and asks the
						    // player once to update.
						    if(storeDict.ContainsKey (m_StoreDataEconomyVersionKey) == true )
						    {
							    int remoteStoreDataEconomyDataVersion = Convert.ToInt32( storeDict[m_StoreDataEconomyVersionKey].ToString() );
							    int localStoreDataEconomyDataVersion  = cPeltaZaManager.GetInstance().GetEconomySaveStructureVersion();
							
							    if(remoteStoreDataEconomyDataVersion > localStoreDataEconomyDataVersion)
							    {
								    bSafeToUploadData = false;
								    if(m_HasShownStructureMismatchMessage == false)
								    {
									    m_HasShownStructureMismatchMessage = true;

									    string messageTitle      = "Upgrade";
									    string messageBody       = "It looks like you have been playing a newer version of this game on a different device. If you would like to restore and save progress please update now.";
									    string messageNotNow    = "Not Now";
									    string messageOK         = "OK";

									    string translation;
									    // Each string keeps its English default when the I2 term
									    // has no translation.
									    if(LocalizationManager.TryGetTermTranslation("UPDATE_HEADING_01", out translation)) messageTitle = translation;
									    if(LocalizationManager.TryGetTermTranslation("UPDATE_BODY_01", out translation)) messageBody = translation;
									    if(LocalizationManager.TryGetTermTranslation("UPDATE_BUTTON_01", out translation)) messageNotNow = translation;
									    if(LocalizationManager.TryGetTermTranslation("UPDATE_BUTTON_02", out translation)) messageOK = translation;
									    
									    RalsaTro.GetInstance().ShowNativeAlert( RalsaTro.eNativeMessageType.NATIVE_MESSAGE_SUGGEST_UPDATE_VERSION, messageTitle, messageBody, messageNotNow, messageOK );
								    }
							    }
						    }
					    }
					
					    if(storeDict.ContainsKey (m_StoreDataSaveVersionKey) == true )
					    {
						    // A missing key leaves remoteSaveDataVersion at 0, so any local
						    // version of 0 or more wins unless remote data is forced.
						    remoteSaveDataVersion = Convert.ToInt32( storeDict[m_StoreDataSaveVersionKey].ToString() );
					    }
					
					    //only download and set balances if the save version is higher than local save data, since this represents 'newer' data
					    bool bForceRemoteData = cFacebookManager.GetInstance().ShouldConflictAcceptRemoteData();
					    // Example: local 5 and remote 7 applies the remote store data. Local 7 and
					    // remote 5 keeps the local data and records 7 as already synced.
					    if(remoteSaveDataVersion > thisSaveDataVersion || bForceRemoteData == true )
					    {
						    bool bDataChanged = false;
						    bool bVerificationError = false;
						
						    //try to set balances
						    if(storeDict.ContainsKey( m_StoreDataBalancesKey) == true)
						    {
							    string balances = storeDict[m_StoreDataBalancesKey].ToString();
							    if(m_StoreEncryptBalances == true )
							    {
								    // The encrypted format is "[crc]ciphertext", as written by
								    // BuildJsonForSync; a value without the leading bracket is
								    // treated as older plaintext.
								    if(balances.StartsWith("[") == true )
								    {
									    //verify checksum and decrypt balances
									    System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
									
									    // Example: "[12345]abc" has ']' at index 6, so crcValue is
									    // "12345" and the ciphertext is "abc".
									    int closingCRCindex = balances.IndexOf("]");
									    string crcValue = balances.Substring( 1, closingCRCindex - 1 );
									    string encryptedbalances = balances.Substring(closingCRCindex + 1);
									
									    SimplerAES mSimplerAES = new SimplerAES();
									    string decryptedBalances = mSimplerAES.Decrypt(encryptedbalances);
									
									    Crc32 crc32 = new Crc32();
									    // The CRC is taken over the decrypted text and cast to
									    // int, as on the upload side. The two decimal strings
									    // therefore compare equal when the balances arrived
									    // intact.
									    int crcHashInt = (int) crc32.ComputeChecksum(encoding.GetBytes(decryptedBalances));
									
									    if(string.Compare( crcHashInt.ToString(), crcValue) == 0 )
									    {
										    bool bBalances = StoreInventory.UpdateStoreItemBalancesFromSync( decryptedBalances );
										    bDataChanged = bDataChanged || bBalances;
									    }
									    else
									    {
										    // A mismatch skips upgrades, equips and the version
										    // update, so the local save version stays lower and
										    // the next download takes this branch again.
										    bVerificationError = true;
									    }
								    }
								    else //legacy, just process it
								    {
									    bool bBalances = StoreInventory.UpdateStoreItemBalancesFromSync( balances );
									    bDataChanged = bDataChanged || bBalances;
								    }
							    }
							    else
							    {
								    // With encryption disabled, the value is applied as plaintext.
								    bool bBalances = StoreInventory.UpdateStoreItemBalancesFromSync( balances );
								    bDataChanged = bDataChanged || bBalances;
							    }
							
						    }
						
						    if(bVerificationError == false )
						    {
							    //try to set upgrades
							    if(storeDict.ContainsKey (m_StoreDataUpgradesKey) == true)
							    {
								    bool bUpgrades = StoreInventory.UpdateStoreItemUpgradesFromSync( storeDict[m_StoreDataUpgradesKey].ToString() );
								    bDataChanged = bDataChanged || bUpgrades;
							    }
							
							    //try to set equips
							    if(m_SyncSoomlaEquips == true && storeDict.ContainsKey (m_StoreDataEquipsKey) == true)
							    {
								    // Equips are always uploaded but are only applied when
								    // m_SyncSoomlaEquips is on.
								    bool bEquips = StoreInventory.UpdateStoreEquipFromSync( storeDict[m_StoreDataEquipsKey].ToString() );
								    bDataChanged = bDataChanged || bEquips;
							    }
						    }
						
						    if(bVerificationError == false )
						    {
							    // Adopting the remote version makes the local and server versions
							    // agree, and records that version as already synced.
							    cSaveDataManager.GetInstance().SetSaveDataVersion( remoteSaveDataVersion, false );
							    m_LastUploadedSaveVersion = remoteSaveDataVersion;
						    }
					    }
					    else
					    {
						    //ahead or same version as us, its safe to upload later
						    m_LastUploadedSaveVersion = thisSaveDataVersion;
					    }
                        // Fires whenever the document held store data, whether or not that data
                        // was applied.
                        OnDownloadedStoreData();
				    }
                    else if (m_UploadSoomlaStoreData == true && cFacebookManager.GetInstance().ShouldConflictAcceptRemoteData() == true)
                    {
                        // The document has no store data but remote data won a conflict, so the
                        // local store state is reset.
                        cPeltaZaManager.GetInstance().ResetStoreState();
                    }
			    }
			
                // Runs on every parsed response, whether or not it came from a login.
                cFacebookManager.GetInstance().ProcessLoginRewards();

			    if(bGetFriendsData == true)
			    {
				    // The login path chains straight into a forced friend refresh, leaving
				    // STATE_GET_FRIENDS_DATA for the next frame.
				    RefreshDataRequest(true);
			    }
			    else
			    {
				    m_State = eState.STATE_NONE;
			    }

                // Reopens uploads unless a newer remote economy structure was found.
                SetSafeToUploadData(bSafeToUploadData);
		    }
		    else
		    {
			    m_State = eState.STATE_NONE;
			    if (bLogin == true)
			    {
				    // An unparsable login response undoes the login.
				    RequestLogout();
			    }
		    }	
	    }

	    IEnumerator DoGetFriendsData()
	    {
		    m_State = eState.STATE_GET_FRIENDS_DATA_REQUESTED;

		    // Without a social player manager there is no one to fetch for, so it reports an error
		    // and goes idle.
		    if (cSocialPlayerManager.GetInstance() == null)
            {
			    m_State = eState.STATE_NONE;
			    OnDownloadedDataError();
			    yield break;
		    }

            // Each listed ID becomes a document key in the request; rows are later matched back to
            // players through GetSocialPlayerWithID.
            List<string> playerIds = cSocialPlayerManager.GetInstance().GetSocialPlayerIds(eSocialType.SOCIAL_FACEBOOK, false);

            // With no IDs, no request is sent, but the completion calls at the end still run.
            if (playerIds.Count > 0)
            {
			    var encoding = new System.Text.UTF8Encoding ();
			    var postHeader = new Dictionary<string, string>();

			    var sb = new System.Text.StringBuilder();

			    sb.Append("https://");
			    sb.Append(m_DatabaseDataServer);
			    sb.Append("/");
			    sb.Append(m_DatabaseSchemaName);
			    sb.Append(m_GetFriendsDataCall);


			    string url = sb.ToString ();


			    var jsonString = new System.Text.StringBuilder ();
			    // The body is a keys list. Example: IDs a and b give {"keys":["a","b"]}, or
			    // {"keys":["a","b"], "stale":"update_after"} when stale reads apply.
			    jsonString.Append ("{\"keys\":[");

			    int counter = 0;

			    foreach (string player in playerIds)
			    {
				    if (counter > 0)
				    {
					    jsonString.Append (",");
				    }

				    jsonString.Append ("\"");
				    jsonString.Append (player);
				    jsonString.Append ("\"");

				    counter++;
			    }

                //doing stale updates, where possible (performance boost)
                int nServerWeek = GetCurrentWeek();
                // Without a processed_week in the cached login document, the current week is
                // assumed, which allows stale reads.
                int nProcessFromWeek = nServerWeek;

                if (m_MyData.ContainsKey("processed_week"))
                {
                    nProcessFromWeek = Convert.ToInt32(m_MyData["processed_week"]);
                }

                if (m_UseStaleUpdates == true)
                {
                    // The week has changed since the last processed week, so fresh results are
                    // needed and the stale option is left out.
                    if(nServerWeek != nProcessFromWeek)
                    {
                        jsonString.Append("]}");
                    }
                    else
                    {
                        jsonString.Append("], \"stale\":\"update_after\"}");
                    }
                }
                else
                {
                    jsonString.Append("]}");
                }

			    string json = jsonString.ToString();

			    // The cookie from the login response authenticates this request.
			    postHeader.Add ("Content-Type", "application/json");
			    postHeader.Add ("Content-Length", json.ToString ().Length.ToString ());
			    postHeader.Add ("Cookie", m_SessionCookie);

			    if(m_AddRandomSeedToAvoidCache == true)
			    {
				    url = BuildUrl(url);
			    }

			    // Passing a body makes WWW send a POST.
			    var request = new WWW (url, encoding.GetBytes (json.ToString ()), postHeader);
			
			    yield return request;

			    if (!(request.isDone) || !(string.IsNullOrEmpty(request.error)))
			    {
				    m_State = eState.STATE_NONE;

				    OnDownloadedDataError ();

				    yield break;
			    }

			    IDictionary data = Facebook.MiniJSON.Json.Deserialize (request.text) as IDictionary;

			    // Only a response with a rows list is processed; any other response still runs the
			    // completion steps below.
			    if (data != null && data.Contains ("rows") == true)
			    {
                    List<object> rows = data["rows"] as List<object>;

				    if(rows != null)
				    {
					    // Each row pairs a document ID with its doc. Rows without an ID or doc,
					    // and rows for unknown players, are skipped.
					    foreach (Dictionary<string, object> row in rows)
					    {
						    string playerId = string.Empty;

						    if (row.ContainsKey ("id") == true)
						    {
							    playerId = (string)row ["id"];
						    }

						    if (playerId.Length > 0 && row.ContainsKey ("doc") == true)
						    {
							    Dictionary<string, object> doc = row["doc"] as Dictionary<string, object>;

							    if (doc != null)
							    {
								    cSocialPlayer player = cSocialPlayerManager.GetInstance ().GetSocialPlayerWithID (playerId);
								    if (player == null)
								    {
									    continue;
								    }

								    // The local player's own document is handled differently: it
								    // is kept despite the version check, forced on conflict, and
								    // its social data is merged instead of replaced.
								    bool isMe = (player == cSocialPlayerManager.GetInstance ().GetMe ());
								    bool acceptRemoteDataOnConflict = cFacebookManager.GetInstance ().ShouldConflictAcceptRemoteData ();

								    bool bSaveDataVersionOK = true;
								    // Example: with m_SaveDataVersion 3, a doc at version 2 or
								    // without the key fails, and one at 3 or above passes. At 0
								    // the check is off.
								    if (m_SaveDataVersion > 0)
								    {
									    if (doc.ContainsKey (m_SaveVersionKey) == true)
									    {
										    int existingSaveVersion = Convert.ToInt32 (doc [m_SaveVersionKey]);
										    if (existingSaveVersion < m_SaveDataVersion)
										    {
											    bSaveDataVersionOK = false;
										    }
									    }
									    else
									    {
										    bSaveDataVersionOK = false;
									    }
								    }

								    if (bSaveDataVersionOK == false)
								    {
									    // Players whose documents fail are removed from the
									    // manager. The local player's document falls through and
									    // is processed anyway.
									    if (player != cSocialPlayerManager.GetInstance ().GetMe ())
									    {
										    cSocialPlayerManager.GetInstance ().RemoveSocialPlayer (eSocialType.SOCIAL_FACEBOOK, playerId);
										    continue;
									    }
								    }
								
								    //social ids
								    if(doc.ContainsKey ("social_services") == true)
								    {
									    // Each non-empty service ID is added to the player; the
									    // service name itself is not stored.
									    Dictionary<string, object> socialServices = doc["social_services"] as Dictionary<string, object>;
									    foreach(KeyValuePair<string, object> service in socialServices)
									    {
										    if(string.IsNullOrEmpty( service.Key ) == false && string.IsNullOrEmpty( (string) service.Value) == false )
										    {
											    player.AddAdditionalSocialID((string)service.Value );
										    }
									    }
								    }
								
								    //getting leaderboard stats
								    int numHighscoreModes = cSocialPlayerManager.GetInstance().GetNumberOfLeaderboardModes();

								    //if highest score is legacy (nonlist) data
								    if(doc.ContainsKey (m_HighscoresKey) == true && numHighscoreModes == 1)
								    {
									    //proceed with legacy
                                        try{
									    // Legacy path, used only with one leaderboard mode: a
									    // single number becomes the Main high score with index -1.
									    player.SetHighscore(Convert.ToInt32 (doc[m_HighscoresKey]), "Main", -1 );
                                        }catch
										{
										    // Conversion throws for a list, so each element that
										    // parses as an integer is applied instead. A
										    // dictionary yields no elements here and is handled by
										    // the new-format block below.
										    foreach (var highscore in (doc[m_HighscoresKey] as List<object> ?? new List<object>()))
                                            {
                                                int parsedScore = 0;
                                                if (Int32.TryParse(Convert.ToString(highscore), out parsedScore))
                                                {
                                                    player.SetHighscore(parsedScore, "Main", -1);
                                                }
                                            }

										}
								    }

								    //new highscores format
								    if (doc.ContainsKey (m_HighscoresKey) == true)
								    {
									    // A value that is not a dictionary yields null here and is
									    // ignored by this block.
									    Dictionary<string, object> highscores = doc[m_HighscoresKey] as Dictionary<string, object>;
									
									    if (highscores != null)
									    {
										    foreach(KeyValuePair<string, object> highscore in highscores)
										    {
											    if(isMe == true && acceptRemoteDataOnConflict == true)
											    {
												    player.ForceHighScoreUpdate( Convert.ToInt32( highscore.Value), highscore.Key );
											    }
											    else
											    {
												    player.SetHighscore( Convert.ToInt32( highscore.Value), highscore.Key );
											    }
										    }
									    }
								    }

								    //scores
								    if (doc.ContainsKey (m_ScoresKey) == true && player != null)
								    {
									    // Falls back to the current week when the doc has no
									    // processed_week.
									    int lastProcessed = GetCurrentWeek ();
									    if(doc.ContainsKey ("processed_week") == true )
									    {
										    lastProcessed = Convert.ToInt32( doc["processed_week"] );
									    }
									    player.SetLastProcessedWeek( lastProcessed );
									
									    // Index of each entry in the scores list, used the same
									    // way as the index in DoGetMyData.
									    int rowCounter = 0;
                                        List<object> scores = ((List<object>)doc[m_ScoresKey]);
                                        foreach(var score in scores)
									    {
										    //new leaderboard style ({"leaderboard name": score})
										    if(score is Dictionary<string, object>)
										    {
											    foreach(KeyValuePair<string, object> scoreEntry in (Dictionary<string, object>)score)
											    {
												    if (isMe == true && acceptRemoteDataOnConflict == true)
												    {
													    player.ForceScoreUpdate( Convert.ToInt32( scoreEntry.Value), scoreEntry.Key, rowCounter );
												    }
												    else
												    {
													    player.SetScoreFromExternalSource( Convert.ToInt32( scoreEntry.Value), scoreEntry.Key, rowCounter );
												    }
											    }
											
											    // A dictionary entry advances the index once per
											    // list entry, not once per leaderboard inside it.
											    rowCounter++; //legacy support
										    }
										    else //legacy leaderboard
										    {
											    if (isMe == true && acceptRemoteDataOnConflict == true)
											    {
												    player.ForceScoreUpdate(Convert.ToInt32 (score), "Main", rowCounter);
											    }
											    else
											    {
												    player.SetScoreFromExternalSource(Convert.ToInt32 (score), "Main", rowCounter);
											    }

											    rowCounter += 1;
										    }
									    }
								    }

								    //social game data
								    if(doc.ContainsKey (m_SocialGameDataKey) == true)
								    {
									    // Other players' game data is cleared first, so fields
									    // absent from the download do not linger; the local
									    // player's data is merged instead.
									    if(isMe == false )
									    {
										    player.GetPlayerGameData().ClearData();
									    }
									    player.GetPlayerGameData().UpdateDataFromSync((Dictionary<string, object>)doc[m_SocialGameDataKey]);
								    }

							    }
						    }
					    }
					    // Called once, after every row has been applied.
					    cSocialPlayerManager.GetInstance ().AlignFriendsScores ();
				    }
			    }
			    // Set only when a request was actually sent and succeeded, whatever the response
			    // contained.
			    m_HasReceivedFreindDataAtLeastOnce = true;

		    }

		    // Exceptions from this call are swallowed, so the event and state reset below always
		    // run.
		    try{
			    if(cSocialPlayerManager.GetInstance() != null)
			    {
				    cSocialPlayerManager.GetInstance ().HasDownloadedDataFromDatabase ();
			    }
		    }
		    catch{}

		    OnDownloadedFriendData ();
		    // Runs after each friend fetch, which is the last step of the login chain, so the
		    // conflict answers read above remain in effect until this point.
		    cFacebookManager.GetInstance ().ResetConflictState ();
		    m_State = eState.STATE_NONE;
	    }

	    IEnumerator DoUploadMyData()
	    {
		    m_State = eState.STATE_UPLOAD_MY_DATA_REQUESTED;

		    var jsonString = BuildJsonForSync ();

		    // An empty document means there is nothing to send.
		    if (jsonString.Length == 0)
		    {
                m_State = eState.STATE_NONE;
			    yield break;
		    }

		    var myId = m_UserId;
		    // Without a user ID there is no document ID to write to.
		    if (myId.Length == 0)
		    {
                m_State = eState.STATE_NONE;
			    yield break;
		    }

		    var encoding = new System.Text.UTF8Encoding ();
		    var postHeader = new Dictionary<string, string> ();
		    // The document ID is the user ID, and m_PutDocName names the server-side update
		    // function that receives the body.
		    string url = "https://" + m_DatabaseDataServer + "/" + m_DatabaseSchemaName + "/_design/main/_update/" + m_PutDocName + "/" + myId;

		    postHeader.Add ("Content-Type", "application/json");
		    postHeader.Add ("Content-Length", jsonString.Length.ToString ());
		    postHeader.Add ("Cookie", m_SessionCookie);

		    if(m_AddRandomSeedToAvoidCache == true)
		    {
			    url = BuildUrl(url);
		    }

		    // Passing a body makes WWW send a POST.
		    var request = new WWW (url, encoding.GetBytes (jsonString), postHeader);

		    yield return request;

		    if (!(request.isDone) || !(string.IsNullOrEmpty(request.error)))
		    {
			    // On failure, m_LastUploadedSaveVersion is not advanced, so coming back online can
			    // trigger a re-fetch.
			    Debug.LogError("Error in request: " + request.error);

                m_State = eState.STATE_NONE;

			    yield break;
		    }

		    // An empty or unparsable body still counts as a successful upload, and the uploaded
		    // version is recorded below either way.
		    if (request.text.Length > 0)
		    {
			    IDictionary data = Facebook.MiniJSON.Json.Deserialize (request.text) as Dictionary<string, object>;
			
			    if (data != null)
			    {
				    if (data.Contains ("timestamp") == true)
				    {
					    // Upload responses also refresh the server clock offset.
					    int nServerTime   = Convert.ToInt32(data["timestamp"]);
					    int deviceTime    = GetDeviceTimeSeconds();
					    m_ServerTimeDiff = nServerTime - deviceTime;
				    }
				
				    if(data.Contains ("_rev") == true )
				    {
					    ProcessMyData(data as Dictionary<string, object>);
				    }
			    }

		    }
		
		    //update the save data version that we have uploaded
		    m_LastUploadedSaveVersion = cSaveDataManager.GetInstance().GetSaveDataVersion();

		    m_State = eState.STATE_NONE;

            if (cSocialPlayerManager.GetInstance() != null)
            {
                // Notifies the social manager after each successful upload.
                cSocialPlayerManager.GetInstance().HasUploadedDataFromDatabase();
            }
	    }

	    //-------------
	    //MISC
	    //-------------

	    public int GetDeviceTimeSeconds()
	    {
		    // Seconds since the Unix epoch, taken from the current UTC time; Convert.ToInt32
		    // rounds the fractional seconds to the nearest whole number.
		    DateTime dateTime = DateTime.UtcNow;
		    DateTime unixEpoch = new DateTime (1970, 1, 1);
		    TimeSpan t = dateTime - unixEpoch;
		    int secondsSinceUnixEpoch = Convert.ToInt32(t.TotalSeconds);
		    return secondsSinceUnixEpoch;
	    }

	    public int GetTimeSinceTounamentStart()
	    {
		    // Uses device time only; the server offset is not applied here.
		    int secondsSinceUnixEpoch = GetDeviceTimeSeconds ();
		    return (secondsSinceUnixEpoch - m_TournamentBaseTime);
	    }

        public int GetTimeLeftThisWeek()
        {
		    int secondsSinceUnixEpoch = GetDeviceTimeSeconds ();
		    long result = secondsSinceUnixEpoch + m_ServerTimeDiff;
		    result = result - m_TournamentBaseTime;
		    // Example with offset 0: 1,000,000 seconds after the base leaves 1,000,000 % 604800 =
		    // 395200 seconds into the week, so 209600 remain. At an exact week boundary the result
		    // is the full 604800.
		    result = result % m_TournamentLength; //returns the week we are currently in
		    result = m_TournamentLength - result;
		    return (int)(result > 0 ? result : 0);
	    }

        private int GetTimeLeftThisDay()
        {
		    // Daily counterpart of the weekly calculation. Example: 100,000 seconds after the base
		    // is 13,600 seconds into day 1, leaving 72,800.
		    int secondsSinceUnixEpoch = GetDeviceTimeSeconds ();
		    long result = secondsSinceUnixEpoch + m_ServerTimeDiff;
		    result = result - m_TournamentBaseTime;
		    result = result % m_DailyTournamentLength; //returns the day we are currently in
		    result = m_DailyTournamentLength - result;
		    return (int)(result > 0 ? result : 0);
	    }

	
	    public int GetTimeLeftFromPoint ( DateTime timeAtPoint)
	    {
		    // The same weekly calculation for an arbitrary moment. The DateTime is measured from
		    // the epoch without converting its Kind, and the current server offset is still added.
		    DateTime dateTime = timeAtPoint;
		    DateTime unixEpoch = new DateTime (1970, 1, 1);
		    TimeSpan t = dateTime - unixEpoch;
		    int secondsSinceUnixEpoch = Convert.ToInt32(t.TotalSeconds);

		    long result = secondsSinceUnixEpoch + m_ServerTimeDiff;
		    result = result - m_TournamentBaseTime;
		    result = result % m_TournamentLength; //returns the week we are currently in
		    result = m_TournamentLength - result;
		    return (int)(result > 0 ? result : 0);
	    }

	
	    public int GetCurrentWeek()
	    {
		    // Week index since the base time, using server-adjusted seconds. Example: 1,000,000
		    // seconds gives week 1.
		    return GetCurrentServerTime () / m_TournamentLength;
	    }
	
	    public int GetCurrentDay ()
	    {
		    // Example: 1,000,000 / 86400 gives day 11.
		    return GetCurrentServerTime () / m_DailyTournamentLength;
	    }
	
	    public int GetCurrentDayOfWeek ()
	    {
		    // Example: day 11 gives 11 % 7 = 4; the count starts from the base time's day.
		    return (GetCurrentServerTime () / m_DailyTournamentLength) % 7;
	    }
	
	    public int GetDayForTimestamp (int nTimestamp)
	    {
		    // Converts an absolute Unix timestamp to the same day index and applies the server
		    // offset. Example: base + 172800 with offset 0 gives day 2.
		    nTimestamp = (nTimestamp - m_TournamentBaseTime) + m_ServerTimeDiff;
		    return nTimestamp / m_DailyTournamentLength;
	    }

	    public int GetCurrentServerTime()
	    {
		    int secondsSinceUnixEpoch = GetDeviceTimeSeconds ();
		
		    // Returns server-adjusted seconds since the base time, not since the epoch; the week
		    // and day helpers divide this value.
		    long result = (secondsSinceUnixEpoch - m_TournamentBaseTime) + m_ServerTimeDiff;
		
		    return (int)result;
	    }

	    string BuildJsonForSync()
	    {
		    //build up a document of data to upload 
		    //(note: this will probably change depending on the games needs!)
		    Dictionary<string, object> doc = new Dictionary<string, object>();

		    // The timestamp is device time, not server-adjusted time.
		    doc.Add ("timestamp", GetDeviceTimeSeconds());
		    // The configured save-data version is stored as a string, and DoGetFriendsData reads
		    // it back through Convert.ToInt32.
		    doc.Add (m_SaveVersionKey, m_SaveDataVersion.ToString ());
		    // Empty game-data section that OnDatabaseUploadGameData handlers fill below.
		    doc.Add (m_GameDataKey, new Dictionary<string, object>());

		    if(m_UploadSoomlaStoreData == true)
		    {
			    // Balances, upgrades and equips are each serialized to a JSON string and stored as
			    // string values inside the document, which is why the download side passes them on
			    // with ToString.
			    string balances = Facebook.MiniJSON.Json.Serialize(StoreInventory.BuildLocalItemBalances()).ToString();
			    string upgrades = Facebook.MiniJSON.Json.Serialize(StoreInventory.BuildLocalItemUpgrades()).ToString();
			    string equips   = Facebook.MiniJSON.Json.Serialize(StoreInventory.BuildLocalItemEquips()).ToString();

			    if(m_StoreEncryptBalances == true )
			    {
				    SimplerAES mSimplerAES = new SimplerAES();

                    Crc32 crc32 = new Crc32();
                    System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
                    // CRC of the plaintext, cast to int so its decimal text matches the
                    // download-side check. The final value is "[crc]" followed by the ciphertext.
                    int crcHashInt = (int) crc32.ComputeChecksum(encoding.GetBytes(balances));

                    System.Text.StringBuilder encryptedBalances = new System.Text.StringBuilder();
                    encryptedBalances.Append("[");
                    encryptedBalances.Append(crcHashInt.ToString());
                    encryptedBalances.Append("]");
                    encryptedBalances.Append( mSimplerAES.Encrypt(balances));

				    balances = encryptedBalances.ToString();
			    }

			    Dictionary<string, object> storeData = new Dictionary<string, object>();
			    // The economy structure version lets other builds detect a newer store layout; the
			    // save version decides which side's store data counts as newer on download.
			    storeData.Add(m_StoreDataEconomyVersionKey, cPeltaZaManager.GetInstance().GetEconomySaveStructureVersion ().ToString());
			    storeData.Add(m_StoreDataSaveVersionKey, cSaveDataManager.GetInstance().GetSaveDataVersion ().ToString ());
			    storeData.Add(m_StoreDataBalancesKey, balances);
			    storeData.Add(m_StoreDataUpgradesKey, upgrades);
			    storeData.Add(m_StoreDataEquipsKey, equips);

			    doc.Add (m_StoreDataKey, storeData);
		    }

            // Score handlers receive the whole document and may add entries to it before
            // serialization.
            OnDatabaseUploadScore(doc);
			    
            // Game-data handlers receive only the nested dictionary, which is the same object
            // stored in doc.
            OnDatabaseUploadGameData((Dictionary<string, object>) doc [m_GameDataKey]);
		
		    // An empty string tells DoUploadMyData to skip the request.
		    if (doc.Count > 0)
            {
                string jsonToReturn = Facebook.MiniJSON.Json.Serialize (doc);
                return jsonToReturn;
		    }

		    return string.Empty;
	    }
	
	    void ProcessMyData (Dictionary<string, object> myData)
	    {

	    }

	    public string GetGameDataKey()
	    {
		    return m_GameDataKey;
	    }

	    public string GetScoreDataKey()
	    {
		    return m_ScoresKey;
	    }

	    public string GetHighscoreDataKey()
	    {
		    return m_HighscoresKey;
	    }

	    public string GetSocialDataKey()
	    {
		    return m_SocialGameDataKey;
	    }

	    private string BuildUrl( string existingURL )
	    {
		    // Random.Range with ints excludes the upper bound, giving an 8- or 9-digit number.
		    int randomSeed = UnityEngine.Random.Range(10000000, 999999999);

		    // Example: "a?x=1" becomes "a?x=1&n_c=12345678"; a URL without a query string gets "?"
		    // instead.
		    if(existingURL.Contains ("?") == true )
		    {
			    return (existingURL + "&n_c=" + randomSeed.ToString());
		    }
			
		    return (existingURL + "?n_c=" + randomSeed.ToString());
	    }

    }
}
