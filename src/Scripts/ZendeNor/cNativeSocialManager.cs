using System;
using UnityEngine;
using UnityEngine.Profiling;

namespace ElneRex.ZendeNor
{
    /// <summary>
    /// Base for platform managers; the subclass must also implement NativeSocialAgent, or the cast
    /// in cNativeSocial.setAgent throws when becomeAgent runs.
    /// </summary>
    public abstract class cNativeSocialManager : MonoBehaviour
    {
        protected float m_TimeOutTimer = 0;
        [Header("Initialisation Options")]
        public bool m_AutoGetFriends = true; // default true as gamecenter call fails if the view controller us not
        public bool m_AutoGetScores = true;  // up yet, so if we try a get scores AND a get friends, it breaks. This fixes it
        [Header("Banner Options")]
        public bool m_ShowDefaultAchievementBanners = true;
        [Header("Timeout Options")]
        [Tooltip("How long till we time out and give up?")]
        public float m_TimeOutPeriod = 30f;
        /// <summary>
        /// Each event starts as an empty delegate so it can be invoked without a null check, as
        /// long as no subscriber assigns null.
        /// </summary>
        public static Action OnAuthenticatedSuccess = () => { };
        public static Action OnAuthenticatedFailed = () => { };
        public static Action OnFirstEverAuthenticatedSuccess = () => { };
        public static Action OnSubmitScoreSuccess = () => { };
        public static Action OnSubmitScoreFailed = () => { };
        public static Action OnAchievementProgressChanged = () => { };
        public static Action OnAchievementsResetSuccess = () => { };
        public static Action OnAchievementsResetFailed = () => { };
        /// <summary>
        /// Only one distinct manager may become the agent; a second one throws
        /// ApplicationException.
        /// </summary>
        protected void becomeAgent()
        {
            cNativeSocial.setAgent(this);
        }
        // leaderboard options
        public enum eLeaderboardPlayerScope
        {
            COLLECTION_FRIENDS_ONLY,
            COLLECTION_GLOBAL
        }
        public enum eLeaderboardTimeScope
        {
            SCOPE_TODAY,
            SCOPE_THIS_WEEK,
            SCORE_ALL_TIME
        }
        // idle, requesting personalscores, requesting players,...
        protected enum eLeaderboardStatus
        {
            STATE_IDLE,
            STATE_REQUESTING,
            STATE_REQUESTING_GLOBAL,
        }
    }
}
