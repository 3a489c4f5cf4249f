/*
 * Shows a leaderboard as a pooled set of cAvatarDisplay items, filled from cSocialPlayerManager
 * players sorted for m_LeaderboardName. RequestRefresh hides the items, shows the refreshing
 * display, queues a refresh and asks the database and native agent for fresh data. Update then
 * polls at m_TimeBetweenInitialRefreshRequests intervals until none of m_SocialTypes is still
 * refreshing, and calls RefreshLeaderboard. That step sorts, grows the pool, fills the items,
 * places the login incentives and positions the children by hand unless auto layout is on. It can
 * then animate the scroll to the local player's row. Item pool, local player index and scroll
 * target are the state these steps share.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace ElneRex.ZendeNor
{
    public class cLeaderboardDisplay : MonoBehaviour
    {
        public enum eLeaderboardDisplayType
        {
            ALL_TIME_HIGHSCORES,
            WEEKLY_SCORES,
        }

        public enum eLeaderboardScrollType
        {
            SCROLL_VERTICAL,
            SCROLL_HORIZONTAL,
        }

        public bool m_RefreshOnEnable = true;
        public bool m_UpdateFromDatabaseOnRefresh = true;

        #region public vars
        public eLeaderboardScrollType m_ScrollType;

        public GameObject m_AddItemsToObject;
        protected Transform m_AddItemsToObjectTransform;
        protected RectTransform m_RectTransform;
        protected ScrollRect m_ScrollRect;

        /// <summary>
        /// Pool of item objects that have a cAvatarDisplay. It only grows, and items that are not
        /// needed are hidden rather than destroyed.
        /// </summary>
        protected Dictionary<GameObject, cAvatarDisplay> m_LeaderboardItems = new Dictionary<GameObject, cAvatarDisplay>();
        public GameObject m_ItemTemplate;
        public float m_ItemHeight = 100f;
        public float m_ItemWidth = 100f;
        [Tooltip("How many leaderboard entries should be created on start? Getting this value right will improve performance.")]
        public int m_InitialPoolSize = 20;

        public string m_LeaderboardName = "Main";
        [Tooltip("Should be listed in order of preference")]
        public List<eSocialType> m_SocialTypes = new List<eSocialType>();

        [Tooltip("Try and use the Unity layout components (Recommended)")]
        public bool m_UseAutoLayout = false;

        public float m_FirstItemPos = 0f;

        public bool m_ScrollToMyPosition = true;
        public float m_ScrollTime = 1f;

        public eLeaderboardDisplayType m_DisplayType = eLeaderboardDisplayType.ALL_TIME_HIGHSCORES;
        public int m_HistoryIndex = 0;

        /// <summary>
        /// Count of items filled by the last PopulateLeaderboard.
        /// </summary>
        protected int m_NumActiveItems = 0;

        float m_ScrollTimer = 0;
        bool m_IsScrolling = false;
        /// <summary>
        /// Scroll target from 0 to 1 along the list, set by ScrollToPosition and animated in
        /// Update.
        /// </summary>
        float m_NormalisedScrollPos = 0;

        [Tooltip("This is the time between the initial requests to check if the services are logged in and if they are busy. These shouldn't be too frequent as the calls can be expensive")]
        public float m_TimeBetweenInitialRefreshRequests = 1.5f;

        public GameObject m_RefreshingDisplay;
        protected bool m_RefreshQueued = false;
        protected float m_InitalRefreshRequestTimer = 0;

        [Tooltip("Position you want the incentive to show (if used). Note this IS 0 based, so 0 would be the first item, 1 would be the second etc")]
        public int m_FacebookLoginIncentivePosition = 1;
        public GameObject m_FacebookLoginIncentiveDisplay;
        public int m_GameCenterLoginIncentivePosition = 1;
        public GameObject m_GameCenterLoginIncentiveDisplay;
        /// <summary>
        /// Counts refreshes since the last enable, so m_AfterRefresh is invoked only after the
        /// first one.
        /// </summary>
        protected int m_RefreshCount = 0;

        protected bool m_FBLoggedIn = false;

        public UnityEngine.Events.UnityEvent m_BeforeEnable;
        public UnityEngine.Events.UnityEvent m_AfterRefresh;

        #endregion //public vars

        /// <summary>
        /// Zero-based row of the local player from the last PopulateLeaderboard. It stays 0 when
        /// the player is not in the list.
        /// </summary>
        protected int m_MyPosition;

        #region public functions

        #region unity

        void Awake()
        {
            if(m_SocialTypes.Count == 0)
            {
                Debug.LogWarning("Leaderboard " + gameObject.name + " must have a list of social types to use");
            }

            // Called first because it caches m_AddItemsToObjectTransform, which AddNewAvatarItem
            // parents new items under.
            GetItemParent();

            for (int i = 0; i < m_InitialPoolSize; i++)
                AddNewAvatarItem();
        }

        void OnEnable()
        {
            // Zeroing the count lets m_AfterRefresh fire again after the first refresh of this
            // enable.
            m_RefreshCount = 0;

            SetScrollRect();

            ResetLeaderboardItems();

            ShowRefreshDisplay(true);
            ShowFacebookLoginIncentive(false);
            ShowGameCenterLoginIncentive(false);

            m_BeforeEnable.Invoke();

            // A forced request presets the poll timer to its threshold, so the first readiness
            // check happens on the next Update instead of after a full interval.
            if(m_RefreshOnEnable)
                RequestRefresh(true);

            // Snapshot of the Facebook login state, so Update can spot a login that happens while
            // the board is shown.
            if (cFacebookManager.GetInstance() != null)
                m_FBLoggedIn = cFacebookManager.GetInstance().IsLoggedIn();
            else
                m_FBLoggedIn = false;
        }

        void OnDisable()
        {
            m_RefreshCount = 0;
            m_RefreshQueued = false;
        }

        void Update()
        {
            #region logged in
            // A Facebook login after enable queues a non-forced refresh, which waits a full
            // interval before checking whether the services are ready.
            if(m_FBLoggedIn == false && cFacebookManager.GetInstance() != null && cFacebookManager.GetInstance().IsLoggedIn())
            {
                m_FBLoggedIn = true;

                RequestRefresh(false);
            }
            #endregion

            #region refresh
            if (m_RefreshQueued)
            {
                m_InitalRefreshRequestTimer += Time.deltaTime;

                if(m_InitalRefreshRequestTimer >= m_TimeBetweenInitialRefreshRequests)
                {
                    m_InitalRefreshRequestTimer = 0;

                    bool isWaiting = false;

                    //Have any of the services that we need finished refreshing?
                    foreach (eSocialType socialType in m_SocialTypes)
                    {
                        if (cSocialPlayerManager.GetInstance().WaitingForServiceRefresh(socialType) == true)
                        {
                            isWaiting = true;
                            break;
                        }
                    }

                    if (isWaiting == false)
                    {
                        ShowRefreshDisplay(false);

                        RefreshLeaderboard();

                        m_RefreshQueued = false;
                    }
                }
            }
            #endregion

            #region scroll

            if(m_IsScrolling == true && m_ScrollToMyPosition)
            {
                m_ScrollTimer += Time.deltaTime;

                // The timer is clamped so the last step lands exactly on the target before
                // scrolling stops.
                if (m_ScrollTimer > m_ScrollTime)
                    m_ScrollTimer = m_ScrollTime;

                if(m_ScrollType == eLeaderboardScrollType.SCROLL_HORIZONTAL)
                {
                    m_ScrollRect.horizontalNormalizedPosition = Mathf.Lerp(0, m_NormalisedScrollPos, m_ScrollTimer / m_ScrollTime);
                }
                else if (m_ScrollType == eLeaderboardScrollType.SCROLL_VERTICAL)
                {
                    // ScrollRect treats vertical 1 as the top, so the vertical target is inverted.
                    // For example, with a target of 0.4 and half the scroll time elapsed, the
                    // position is Lerp(1, 0.6, 0.5) = 0.8.
                    m_ScrollRect.verticalNormalizedPosition = Mathf.Lerp(1, 1 - m_NormalisedScrollPos, m_ScrollTimer / m_ScrollTime);
                }

                if (m_ScrollTimer >= m_ScrollTime)
                    m_IsScrolling = false;
            }
            
            #endregion
        }

        #endregion

        public List<eSocialType> GetSocialTypes()
        {
            return m_SocialTypes;
        }

        public void SetHistoryIndex(int historyIndex)
        {
            m_HistoryIndex = historyIndex;
        }

        public bool IsScrollBox()
        {
            return true;
        }

        public virtual void RequestRefresh(bool force = false)
        {
            // The board is cleared and the refreshing display shown at once. The new data is drawn
            // later, from Update, after the services report they are done.
            ResetLeaderboardItems();
            ShowFacebookLoginIncentive(false);
            ShowGameCenterLoginIncentive(false);
            ShowRefreshDisplay(true);

            if (force)
            {
                m_InitalRefreshRequestTimer = m_TimeBetweenInitialRefreshRequests;
            }

            m_RefreshQueued = true;

            //1 - Get the latest Facebook scores
            if (m_UpdateFromDatabaseOnRefresh && m_SocialTypes.Contains(eSocialType.SOCIAL_FACEBOOK) && ElneRex.Sync.cFFDatabaseController.GetInstance() != null)
            {
                ElneRex.Sync.cFFDatabaseController.GetInstance().RefreshDataRequest(false);
            }

            //2 - Get the leaderboard scores from the native social service
            if (m_UpdateFromDatabaseOnRefresh)
            {
                // The native agent may return null for the name, and then no score request is
                // made.
                cNativeSocialLeaderboard leaderboard = cNativeSocial.Agent.GetLeaderboardWithName(m_LeaderboardName, false, cNativeSocialManager.eLeaderboardPlayerScope.COLLECTION_GLOBAL);

                if (leaderboard != null)
                {
                    cNativeSocial.Agent.GetLeaderboardScores(leaderboard);
                }
            }
        }

        /// <summary>
        /// Besides returning the parent, this caches its transform, falling back to this object
        /// when no parent is set. PositionLeaderboardItems and the incentive placement read that
        /// cached transform.
        /// </summary>
        public GameObject GetItemParent()
        {
            if (m_AddItemsToObject == null)
            {
                m_AddItemsToObjectTransform = this.transform;
                return gameObject;
            }
            else
            {
                m_AddItemsToObjectTransform = m_AddItemsToObject.transform;
                return m_AddItemsToObject;
            }
        }

        public void SetRectTransform()
        {
            m_RectTransform = GetItemParent().GetComponent<RectTransform>();

            if (m_RectTransform == null)
            {
                Debug.LogError("Can not find Rect Transform on " + GetItemParent().gameObject.name);
            }
        }

        /// <summary>
        /// The scroll rect is looked up once, from this object's children.
        /// </summary>
        public void SetScrollRect()
        {
            if (IsScrollBox() && m_ScrollRect == null)
            {
                m_ScrollRect = GetComponentInChildren<ScrollRect>();
            }
        }

        /// <summary>
        /// Items are created under the item parent with worldPositionStays false, so they take the
        /// parent's local space, and are then reset to unit scale at the origin. An item without a
        /// cAvatarDisplay is still parented, so it counts as a child, but it is not added to the
        /// pool.
        /// </summary>
        protected void AddNewAvatarItem()
        {
            if(m_ItemTemplate == null)
            {
                Debug.Log("Item Template is null. You must have an avatar item template");
                return;
            }

            GameObject leaderboardItemGo = GameObject.Instantiate(m_ItemTemplate);
            leaderboardItemGo.name = "leaderboard_item_" + m_LeaderboardItems.Count;

            if (m_AddItemsToObject == null)
            {
                leaderboardItemGo.transform.SetParent(gameObject.transform, false);
            }
            else
            {
                leaderboardItemGo.transform.SetParent(m_AddItemsToObjectTransform, false);
            }

            RectTransform itemRectTransform = leaderboardItemGo.GetComponent<RectTransform>();
            itemRectTransform.localScale = new Vector3(1f, 1f, 1f);
            itemRectTransform.position = new Vector3(0f, 0f, 0f);
            itemRectTransform.localPosition = new Vector3(0f, 0f, 0f);

            cAvatarDisplay avatarDisplay = leaderboardItemGo.GetComponent<cAvatarDisplay>();

            if (avatarDisplay != null)
            {
                m_LeaderboardItems.Add(leaderboardItemGo, avatarDisplay);
                avatarDisplay.SetVisible(false);
            }
        }

        protected virtual void RefreshLeaderboard()
        {
            if (cSocialPlayerManager.GetInstance() != null)
            {
                if (m_DisplayType == eLeaderboardDisplayType.ALL_TIME_HIGHSCORES)
                {
                    // ME_FIRST is passed as the rule for equal scores. Weekly display sorts by the
                    // score at m_HistoryIndex instead of the all-time best.
                    cSocialPlayerManager.GetInstance().SortListByAllTimeHighScore(m_LeaderboardName, cSocialPlayerManager.eEqualResult.ME_FIRST);
                }
                else
                {
                    cSocialPlayerManager.GetInstance().SortListByScore(m_LeaderboardName, m_HistoryIndex, cSocialPlayerManager.eEqualResult.ME_FIRST);
                }

                #region create extra items if necessary
                //Create more avatars if the number of players warrants that we have more displays in the leaderboard
                int numDisplayItemsNeeded = cSocialPlayerManager.GetInstance().GetNumberOfSocialPlayersForSocialService(m_SocialTypes.ToArray());
                int numLeaderboardItems = m_LeaderboardItems.Count;

                // The pool grows to match the player count. For example, 20 pooled items and 27
                // players add 7 items.
                if (numDisplayItemsNeeded > numLeaderboardItems)
                {
                    for (int i = 0; i < (numDisplayItemsNeeded - numLeaderboardItems); i++)
                    {
                        AddNewAvatarItem();
                    }
                }
                #endregion

                //Reset the display stuff
                ResetLeaderboardItems();

                #region populate the display
                PopulateLeaderboard(numDisplayItemsNeeded);
                #endregion

                //Trigger incentive display
                ShowFacebookLoginIncentive(true);
                ShowGameCenterLoginIncentive(true);

                #region position items
                // Positioning comes after the incentives so that they get a slot among the items.
                PositionLeaderboardItems();
                #endregion

                AfterRefresh();

                if (m_ScrollToMyPosition)
                {
                    ScrollToMyPosition(numDisplayItemsNeeded);
                }
            }
            else
            {
                ResetLeaderboardItems();
            }
        }
		
		/// <summary>
		/// Only the first refresh after enable invokes m_AfterRefresh.
		/// </summary>
		protected void AfterRefresh()
        {
            m_RefreshCount++;

            if( m_RefreshCount == 1 )
            {
                m_AfterRefresh.Invoke();
            }
		}

        #region private functions

        protected void ResetLeaderboardItems()
        {
            // Every pooled item goes back to its default and is hidden, whether or not it was in
            // use.
            foreach (var item in m_LeaderboardItems)
            {
                item.Value.ResetToDefault();
                item.Value.SetVisible(false);
            }
        }

        protected void ShowRefreshDisplay(bool show)
        {
            if(m_RefreshingDisplay != null)
                m_RefreshingDisplay.SetActive(show);
        }

        protected void ShowFacebookLoginIncentive(bool show)
        {
            if (m_FacebookLoginIncentiveDisplay != null)
            {
                //Only show if if NOT logged in - or - IS logged in and needs showing
                if (show == false || 
                    (show == true && cSocialPlayerManager.GetInstance().IsConnetedToFacebook() == false) )
                {
                    m_FacebookLoginIncentiveDisplay.SetActive(show);

                    //Set where in the hierarchy we want the display to be (so that it appears in the correct postion)
                    if (show == true)
                    {
                        int numChildren = 0;
                        int numLeaderboardItemsWithDisplay = m_AddItemsToObjectTransform.childCount;
                        bool positionSet = false;

                        // Position 0 puts the display first. The loop below cannot override this,
                        // because its count is incremented before it is compared, so it never
                        // equals 0.
                        if (m_FacebookLoginIncentivePosition == 0)
                        {
                            m_FacebookLoginIncentiveDisplay.transform.SetAsFirstSibling();
                            positionSet = true;
                        }

                        // The display goes right after the Nth active child. For example, with
                        // position 1 and the first active child at sibling index 2, it moves to
                        // index 3. With fewer active children than the position, it goes last.
                        for (int i = 0; i < numLeaderboardItemsWithDisplay; i++)
                        {
                            if (m_AddItemsToObjectTransform.GetChild(i).gameObject.activeSelf)
                            {
                                numChildren++;

                                if (numChildren == m_FacebookLoginIncentivePosition)
                                {
                                    positionSet = true;
                                    m_FacebookLoginIncentiveDisplay.transform.SetSiblingIndex(i + 1);
                                    break;
                                }
                            }
                        }

                        if (positionSet == false)
                        {
                            m_FacebookLoginIncentiveDisplay.transform.SetAsLastSibling();
                        }
                    }
                }
            }
        }

        protected void ShowGameCenterLoginIncentive(bool show)
        {
            if (m_GameCenterLoginIncentiveDisplay != null)
            {
                //Only show if if NOT logged in - or - IS logged in and needs showing
                if (show == false || 
                    (show == true && cSocialPlayerManager.GetInstance().IsConnectedToSocialService(eSocialType.SOCIAL_NATIVE) == false) )
                {
                    m_GameCenterLoginIncentiveDisplay.SetActive(show);

                    //Set where in the hierarchy we want the display to be (so that it appears in the correct postion)
                    if (show == true)
                    {
                        int numChildren = 0;
                        int numLeaderboardItemsWithDisplay = m_AddItemsToObjectTransform.childCount;
                        bool positionSet = false;

                        if (m_GameCenterLoginIncentivePosition == 0)
                        {
                            m_GameCenterLoginIncentiveDisplay.transform.SetAsFirstSibling();
                            positionSet = true;
                        }

                        for (int i = 0; i < numLeaderboardItemsWithDisplay; i++)
                        {
                            if (m_AddItemsToObjectTransform.GetChild(i).gameObject.activeSelf)
                            {
                                numChildren++;

                                if (numChildren == m_GameCenterLoginIncentivePosition)
                                {
                                    positionSet = true;
                                    m_GameCenterLoginIncentiveDisplay.transform.SetSiblingIndex(i + 1);
                                    break;
                                }
                            }
                        }

                        if (positionSet == false)
                        {
                            m_GameCenterLoginIncentiveDisplay.transform.SetAsLastSibling();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only children whose GameObject is active count, so a shown incentive takes up room as
        /// well as the visible items.
        /// </summary>
        protected int GetNumberOfActiveChildren()
        {
            int activeChildren = 0;
            int numLeaderboardItemsWithDisplay = m_AddItemsToObjectTransform.childCount;
            for (int i = 0; i < numLeaderboardItemsWithDisplay; i++)
            {
                if (m_AddItemsToObjectTransform.GetChild(i).gameObject.activeSelf)
                {
                    activeChildren++;
                }
            }
            return activeChildren;
        }

        protected virtual void PopulateLeaderboard(int numDisplayItemsNeeded)
        {
            m_NumActiveItems = 0;
            m_MyPosition = 0;

            int index = 0;
            // index counts pool entries in the dictionary's enumeration order. Only the first
            // numDisplayItemsNeeded are filled, and each shows rank index + 1.
            foreach (var item in m_LeaderboardItems)
            {
                if (index < numDisplayItemsNeeded)
                {
                    cSocialPlayer socialPlayer = cSocialPlayerManager.GetInstance().GetPlayerAtIndexForSocialService(index, m_SocialTypes.ToArray());

                    // The first listed service the player is connected to wins, with SOCIAL_SELF
                    // skipped. For example, with [FACEBOOK, NATIVE] and a player only on NATIVE,
                    // NATIVE is used. With no match, entry 0 is kept.
                    eSocialType socialType = m_SocialTypes[0];

                    //Grab whichever is the prefered service
                    foreach (eSocialType social_service in m_SocialTypes)
                    {
                        if (socialPlayer.IsConnectedToSocialService(social_service) == true 
                            && social_service != eSocialType.SOCIAL_SELF)
                        {
                            socialType = social_service;
                            break;
                        }
                    }

                    item.Value.SetVisible(true);
                    item.Value.ChangeSocialPlayer(socialPlayer, socialType, index + 1, m_DisplayType, m_LeaderboardName, m_HistoryIndex);

                    ++m_NumActiveItems;
                    // The local player's zero-based row is recorded for ScrollToMyPosition.
                    if( socialPlayer == cSocialPlayerManager.GetInstance().GetMe() )
                        m_MyPosition = index;
                }
                ++index;

            }
        }

        /// <summary>
        /// With auto layout the layout components place the items. Otherwise the cached parent
        /// transform and RectTransform are filled in on first use, and active children are laid out
        /// in sibling order.
        /// </summary>
        public virtual void PositionLeaderboardItems()
        {
            if (m_UseAutoLayout)
            {
                //Do nothing - leave it to the layout group components to work it out
            }
            else
            {
                if (IsScrollBox())
                {
                    int numChildren;

                    if (m_AddItemsToObjectTransform == null)
                    {
                        GetItemParent();
                    }

                    if (m_RectTransform == null)
                    {
                        SetRectTransform();
                    }

                    numChildren = m_AddItemsToObjectTransform.childCount;

                    if (m_ScrollType == eLeaderboardScrollType.SCROLL_VERTICAL)
                    {
                        float height = m_ItemHeight * GetNumberOfActiveChildren();

                        //Set the size of the rect transform
                        m_RectTransform.sizeDelta = new Vector2(m_RectTransform.sizeDelta.x, height + (m_FirstItemPos * 2f));

                        float anchorDif = Mathf.Abs(m_RectTransform.anchorMax.y - m_RectTransform.anchorMin.y);
                        // With anchors stretched over the full height (difference 1), the first
                        // item sits at m_FirstItemPos. With anchors that coincide it drops half an
                        // item. For example, a height of 100 and m_FirstItemPos 0 gives rows at y
                        // = -50, -150 and so on.
                        float firstItemPos = m_FirstItemPos - ((1f - anchorDif) * (m_ItemHeight/2f));

                        Vector3 targetPosVec = new Vector3(0f, firstItemPos, 0f);

                        for (int i = 0; i < numChildren; i++)
                        {
                            Transform child = m_AddItemsToObjectTransform.GetChild(i).transform;
                            if (!child.gameObject.activeSelf) continue;
                            child.localPosition = targetPosVec;
                            child.localScale = new Vector3(1f, 1f, 1f);
                            targetPosVec.y -= m_ItemHeight;
                        }
                    }
                    else if (m_ScrollType == eLeaderboardScrollType.SCROLL_HORIZONTAL)
                    {
                        float width = m_ItemWidth * GetNumberOfActiveChildren();

                        //Set the size of the rect transform
                        m_RectTransform.sizeDelta = new Vector2(width + m_FirstItemPos, m_RectTransform.sizeDelta.y);

                        float firstItemPos = 0f;

                        Vector3 targetPosVec = new Vector3(firstItemPos, 0f, 0f);

                        for(int i = 0; i < numChildren; i++)
                        {
                            Transform child = m_AddItemsToObjectTransform.GetChild(i).transform;
                            if (!child.gameObject.activeSelf) continue;
                            child.localPosition = targetPosVec;
                            child.localScale = new Vector3(1f, 1f, 1f);
                            targetPosVec.x += m_ItemWidth;
                        }
                    }
                }
            }
        }

        public void ScrollToMyPosition(int numDisplayItemsNeeded)
        {
            ScrollToPosition(numDisplayItemsNeeded, m_MyPosition);
        }

        /// <summary>
        /// The target is the row divided by the row count, and the last row maps to 1 so the list
        /// can reach its end. For example, 10 rows with the player at row 4 give 0.4, and row 9
        /// gives 1 instead of 0.9. Row 0 or an empty list gives 0. The animation always restarts
        /// from the top or left, and Update only runs it while m_ScrollToMyPosition is set.
        /// </summary>
        public virtual void ScrollToPosition(int numDisplayItemsNeeded, int leaderboardItemPosition)
        {
            m_NormalisedScrollPos = 0f;

            if(leaderboardItemPosition > 0 && numDisplayItemsNeeded > 0)
                m_NormalisedScrollPos = (float)leaderboardItemPosition / (float)numDisplayItemsNeeded;

            if (leaderboardItemPosition == (numDisplayItemsNeeded - 1))
                m_NormalisedScrollPos = 1f;

            m_IsScrolling = true;
            m_ScrollTimer = 0f;
        }

        #endregion //private functions
        #endregion //Public Functions
    }
}
