/*
 * Bridges the game's native social layer to Google Play services on Android. Awake makes the first
 * instance the singleton and the cNativeSocial agent, then opens the Java class that receives
 * every sign-in, leaderboard, score and achievement request as a static call. Results come back
 * through the on... handler methods. These update the static sign-in flag, register the signed-in
 * player with cSocialPlayerManager and raise the matching cNativeSocialManager events. Leaderboard
 * calls first go through ResolveLeaderboardNames, so a request is only sent when the given name
 * matches a configured cGoogleServicesLeaderboard.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

namespace ElneRex.ZendeNor
{
    public class cGoogleServicesManager : cNativeSocialManager, NativeSocialAgent
    {
        /// <summary>
        /// PlayerPrefs key that is set to 1 after the first successful sign-in, so
        /// OnFirstEverAuthenticatedSuccess fires only while the stored value is still 0.
        /// </summary>
        private const string m_GPGSFirstTimeKey = "GPGS_Logged_In_Before";

        private static cGoogleServicesManager m_Instance = null;
        private static bool m_PluginStarted = false;
        /// <summary>
        /// Static sign-in flag shared by every instance: set by the authentication callbacks and
        /// refreshSignInState, read by IsLoggedIn.
        /// </summary>
        private static bool m_IsSignedIn = false;

        [Header("Leaderboard Setup")]
        public List<cGoogleServicesLeaderboard> m_GPGSLeaderboardDefinitions = new List<cGoogleServicesLeaderboard>();

        private cNativeSocialManager.eLeaderboardStatus m_LeaderboardStatus = cNativeSocialManager.eLeaderboardStatus.STATE_IDLE;
        /// <summary>
        /// Ids of players registered by onAuthenticationSuccess, kept without duplicates, so
        /// ResetToDefault can remove exactly those players from cSocialPlayerManager.
        /// </summary>
        List<string> m_Players = new List<string>();

        float m_AuthCheckTimer = 0;
        float m_AuthCheckRefresh = 5f;

        public static cGoogleServicesManager GetInstance()
        {
            return m_Instance;
        }

        /// <summary>
        /// Accepts either a definition's own name or its linked name, and returns both names of the
        /// first definition that matches. For example, with a definition {m_Name "A",
        /// m_LinkToLeaderboardName "B"}, passing "B" gives "A" and "B". With no match both outputs
        /// stay empty, and callers treat that as "do not call Java".
        /// </summary>
        public void ResolveLeaderboardNames(string name, out string gpgs_leaderboardName, out string social_leaderboardName)
        {
            gpgs_leaderboardName = string.Empty;
            social_leaderboardName = string.Empty;

            foreach (cGoogleServicesLeaderboard definition in m_GPGSLeaderboardDefinitions)
            {
                if (string.Compare(definition.m_Name, name) == 0)
                {
                    gpgs_leaderboardName = definition.m_Name;
                    social_leaderboardName = definition.m_LinkToLeaderboardName;
                    break;
                }
                else if (string.Compare(definition.m_LinkToLeaderboardName, name) == 0)
                {
                    gpgs_leaderboardName = definition.m_Name;
                    social_leaderboardName = definition.m_LinkToLeaderboardName;
                    break;
                }
            }
        }

        AndroidJavaClass m_JavaClass;

        /// <summary>
        /// The first instance initialises RalsaTroTrunkInterface, becomes the agent and the
        /// singleton, survives scene loads and starts the Java side with logging on. Every agent
        /// method below calls m_JavaClass, so Awake must have run on this instance first.
        /// </summary>
        void Awake()
        {
            if(m_Instance == null)
            {
                //START Client

                RalsaTroTrunkInterface.clientAwake();

                //END Client

                cNativeSocial.setAgent(this);

                m_Instance = this;
                DontDestroyOnLoad(gameObject);

                m_JavaClass = new AndroidJavaClass("com.elnerex.android.modules.c");

                const bool should_log = true;

                m_JavaClass.CallStatic("Awake", should_log);
            }
            else
            {
                // DestroyImmediate(this) removes only this component from the duplicate and leaves
                // its GameObject in place, so the first instance remains the only agent.
                DestroyImmediate(this);
            }
        }

        /// <summary>
        /// Passes pause and resume straight on to RalsaTroTrunkInterface.
        /// </summary>
        void OnApplicationPause( bool pauseStatus )
        {
            RalsaTroTrunkInterface.clientPause( pauseStatus );
        }

        public void OnApplicationQuit()
        {
            RalsaTroTrunkInterface.clientDestroy();
        }

        void Start()
        {

        }

        void Update()
        {
            
        }

        /// <summary>
        /// The timeout timer is zeroed only when the status actually changes, so setting the same
        /// status again does not extend a pending state.
        /// </summary>
        void SetLeaderboardStatus(cNativeSocialManager.eLeaderboardStatus status)
        {
            if (status != m_LeaderboardStatus)
            {
                m_LeaderboardStatus = status;
                m_TimeOutTimer = 0;
            }
        }

        /// <summary>
        /// Undoes what the authentication callbacks set up: each id in m_Players is removed from
        /// cSocialPlayerManager, the list is cleared, the status returns to idle, and Unity is
        /// asked to unload assets nothing references any more.
        /// </summary>
        void ResetToDefault()
        {
            if (m_Players.Count > 0)
            {
                cSocialPlayerManager playerManager = cSocialPlayerManager.GetInstance();

                foreach (string id in m_Players)
                    playerManager.RemoveSocialPlayer(eSocialType.SOCIAL_NATIVE, id);
            }

            m_Players.Clear();

            SetLeaderboardStatus(cNativeSocialManager.eLeaderboardStatus.STATE_IDLE);

            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// data must hold at least three comma-separated fields in this order: player id, user
        /// name, avatar value. For example "p1,Player,img" gives id "p1", username "Player" and
        /// avatar "img". The underage field is always "FALSE".
        /// </summary>
        public void onAuthenticationSuccess(string data)
        {
            string[] returnValues = data.Split(","[0]);

            // The Contains check keeps the id list free of duplicates when the same player signs
            // in again.
            if (!m_Players.Contains(returnValues[0]))
            {
                m_Players.Add(returnValues[0]);
            }

            cSocialPlayerManager playerManager = cSocialPlayerManager.GetInstance();

            Dictionary<string, string> player = new Dictionary<string, string>();

            player.Add("id", returnValues[0]);
            player.Add("username", returnValues[1]);
            player.Add("underage", "FALSE");
            player.Add("avatar", returnValues[2]);

            // The player is registered before any event fires, so listeners of the authentication
            // events can already find it in cSocialPlayerManager.
            playerManager.AddSocialPlayer(eSocialType.SOCIAL_NATIVE, player, true);

            // GetInt returns 0 for a key that was never stored, so this branch runs on the first
            // success only.
            if (UnityEngine.PlayerPrefs.GetInt(m_GPGSFirstTimeKey) == 0)
            {
                UnityEngine.PlayerPrefs.SetInt(m_GPGSFirstTimeKey, 1);

                cNativeSocialManager.OnFirstEverAuthenticatedSuccess.Invoke();
            }

            m_IsSignedIn = true;
            cNativeSocialManager.OnAuthenticatedSuccess.Invoke();
        }

        public void onAuthenticationFailed(string data)
        {
            m_IsSignedIn = false;
            cNativeSocialManager.OnAuthenticatedFailed.Invoke();
        }

        public void refreshSignInState(string data)
        {
            // Only the exact string "1" counts as signed in; anything else clears the flag.
            m_IsSignedIn = data.Equals( "1" );
        }

        public void onSubmitScoreSuccess(string data)
        {
            cNativeSocialManager.OnSubmitScoreSuccess.Invoke();
        }

        public void onSubmitScoreFailed(string data)
        {
            cNativeSocialManager.OnSubmitScoreFailed.Invoke();
        }

        public void onAchievementProgressChanged(string data)
        {
            cNativeSocialManager.OnAchievementProgressChanged.Invoke();
        }

        public void onAchievementsReset(string data)
        {
            cNativeSocialManager.OnAchievementsResetSuccess.Invoke();
        }

        public void onAchievementsResetFailed(string data)
        {
            cNativeSocialManager.OnAchievementsResetFailed.Invoke();
        }

        #region NativeSocialAgent

        public string SocialName { get { return "GooglePlay"; } }

        public bool IsLoggedIn()
        {
            return m_IsSignedIn;
        }

        public bool IsBusy()
        {
            // Any status other than STATE_IDLE counts as busy.
            return (m_LeaderboardStatus == cNativeSocialManager.eLeaderboardStatus.STATE_IDLE ? false : true);
        }

        public void DoLogInButtonAction()
        {
            m_JavaClass.CallStatic("StartSignIn");
        }

        public void DoLogOutButtonAction()
        {
            m_JavaClass.CallStatic("StartSignOut");
        }

        public void ShowLeaderboard(string leaderboard)
        {
            // A null name falls back to the first definition. With no definitions, the name stays
            // unresolved and no activity is started.
            if(leaderboard == null)
            {
                //Default to the FIRST leaderboard definition in the list

                if(m_GPGSLeaderboardDefinitions.Count > 0)
                {
                    leaderboard = m_GPGSLeaderboardDefinitions[0].m_Name;
                }
            }

            string gpgs = string.Empty;
            string notused = string.Empty;

            ResolveLeaderboardNames(leaderboard, out gpgs, out notused);

            if(gpgs != string.Empty)
            {
                m_JavaClass.CallStatic("StartLeaderboardActivity", gpgs);
            }
        }

        public void ShowAchievements()
        {
            m_JavaClass.CallStatic("StartAchievementsActivity");
        }

        public void ClearAllLoadedLeaderboards()
        {
            
        }

        public void ClearGlobalLoadedLeaderboards()
        {

        }

        public void ClearLoadedLeaderboard(string name, bool reload)
        {

        }

        public cNativeSocialLeaderboard GetLeaderboardWithName(string name, bool useScopeFilter, cNativeSocialManager.eLeaderboardPlayerScope scopeFilter)
        {
            return null;
        }

        public void GetLeaderboardScores(cNativeSocialLeaderboard leaderboard)
        {

        }

        /// <summary>
        /// name may be either the definition's name or its linked name. The score is only sent when
        /// one matches, and then under the definition's own name, together with additionalData.
        /// </summary>
        public void SubmitScore(string name, int score, int additionalData)
        {
            string gpgs = string.Empty;
            string notused = string.Empty;

            ResolveLeaderboardNames(name, out gpgs, out notused);

            if(gpgs != string.Empty)
            {
                m_JavaClass.CallStatic("SubmitScore", gpgs, score, additionalData);
            }
        }

        public void SubmitAchievement(string achievementId, double percentageComplete, bool showNotification = false)
        {
            m_JavaClass.CallStatic("SubmitAchievement", achievementId, percentageComplete);
        }

        /// <summary>
        /// Sends the whole batch in one Java call as two parallel comma-separated lists. For
        /// example, {"a":50, "b":100} becomes "a,b" and "50,100". An empty dictionary sends two
        /// empty strings.
        /// </summary>
        public void SubmitAchievements(Dictionary<string, double> achievementProgress, bool showNotification = false)
        {
            StringBuilder names = new StringBuilder();
            StringBuilder values = new StringBuilder();

            int c = 0;

            foreach( var item in achievementProgress )
            {
                // The separator goes before every entry except the first, which avoids a leading
                // or trailing comma.
                if( c != 0 )
                {
                    names.Append(",");
                    values.Append(",");
                }

                names.Append( item.Key );
                // Invariant culture always writes '.' as the decimal point. A culture that writes
                // 12.5 as "12,5" would add a comma that splits the value list in two.
                values.Append( item.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) );

                c++;
            }

            m_JavaClass.CallStatic("SubmitAchievementsBatch", names.ToString(), values.ToString());
        }

        public void ResetAchievements()
        {
            
        }

        #endregion //NativeSocialAgent
    }
}
