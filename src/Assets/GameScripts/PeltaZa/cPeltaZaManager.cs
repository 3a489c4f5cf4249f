/*
 * Runs the game's store layer as a single persistent Unity object on top of Soomla Store, with I2
 * Localization used for item text. Awake keeps the first instance and builds name-to-index lookups
 * for the icon lists, and Start initializes Soomla with the PeltaZa asset set and subscribes to
 * reachability and market-refresh events. One static purchase slot carries the caller's callbacks:
 * StartPurchaseItem fills it and runs the purchase, and ProcessPurchase or an insufficient-funds
 * failure later fires the success or failure callback and clears the slot. The remaining methods
 * read prices, balances, upgrade chains and categories from Soomla, or grant, take, equip and
 * upgrade goods, with static Action events telling UI code about waits, restores, shortfalls and
 * free grants.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace ElneRex.Store
{
    public class cPeltaZaManager : MonoBehaviour
    {
        /// <summary>
        /// Selects which texture a cCurrencyIcons entry returns from GetCurrencyIcon; the values
        /// run from 0 for small up to 2 for large.
        /// </summary>
        public enum eCurrencyIconSizes
        {
            CURRENCY_ICON_SMALL = 0,
            CURRENCY_ICON_MEDIUM,
            CURRENCY_ICON_LARGE,
        };

        /// <summary>
        /// Filled in the Inspector; Awake indexes it by currency name into m_CurrencyIconLookup,
        /// and the icon getters look names up there before indexing this list.
        /// </summary>
        public List<cCurrencyIcons> m_CurrencyIcons = new List<cCurrencyIcons>();
        /// <summary>
        /// Maps a currency name to its position in m_CurrencyIcons, built once in Awake; when two
        /// entries share a name, the first position is kept.
        /// </summary>
        public Dictionary<string, int> m_CurrencyIconLookup = new Dictionary<string, int>();

        /// <summary>
        /// Filled in the Inspector; Awake indexes it by Soomla item id into m_IAPIconLookup, and
        /// GetIAPIcon reads through that map.
        /// </summary>
        public List<cIAPIcons> m_IAPIcons = new List<cIAPIcons>();
        public Dictionary<string, int> m_IAPIconLookup = new Dictionary<string, int>();

        /// <summary>
        /// Caller hooks for one purchase, stored in sPurchaseItem: start runs when the purchase
        /// begins, success or failed when it ends.
        /// </summary>
        public delegate void StartPurchaseCallback();
        public delegate void SuccessfulPurchaseCallback();
        public delegate void FailedPurchaseCallback();

        /// <summary>
        /// Lifecycle of the single tracked purchase; ProcessPurchase only acts on
        /// STATE_WAITING_FOR_COMPLETION and resets the slot in every other state.
        /// </summary>
        private enum ePurchaseState
        {
            STATE_NONE = 0,
            STATE_START_PURCHASE,
            STATE_WAITING_FOR_COMPLETION,
            STATE_COMPLETED,
            STATE_ERROR,
        };

        /// <summary>
        /// Holds the one purchase in flight: its item id, state, wait-panel flag and the three
        /// caller callbacks; each terminal method fires its callback before clearing everything.
        /// </summary>
        private class sPurchaseItem
        {
            public sPurchaseItem() { }
            public string m_ItemID = string.Empty;
            public ePurchaseState m_PurchaseState;
            public bool m_ShowWaitPanel;
            public StartPurchaseCallback m_StartCallback;
            public SuccessfulPurchaseCallback m_SuccessfulCallback;
            public FailedPurchaseCallback m_FailedCallback;

            /// <summary>
            /// Overwrites every field, so a purchase that was still waiting loses its callbacks
            /// when a new one is set up.
            /// </summary>
            public void Setup(string itemId, ePurchaseState state, bool showWait, StartPurchaseCallback start = null, SuccessfulPurchaseCallback success = null, FailedPurchaseCallback failed = null)
            {
                m_ItemID = itemId;
                m_PurchaseState = state;
                m_ShowWaitPanel = showWait;

                m_StartCallback = start;
                m_SuccessfulCallback = success;
                m_FailedCallback = failed;
            }

            public void ResetToDefault()
            {
                m_ItemID = string.Empty;
                m_PurchaseState = ePurchaseState.STATE_NONE;
                m_ShowWaitPanel = false;

                m_StartCallback = null;
                m_SuccessfulCallback = null;
                m_FailedCallback = null;
            }

            /// <summary>
            /// Fires the start callback first and then moves to WAITING_FOR_COMPLETION, the one
            /// state in which ProcessPurchase can complete or fail the purchase.
            /// </summary>
            public void OnPurchaseStarted()
            {
                if (m_StartCallback != null)
                    m_StartCallback();

                m_PurchaseState = ePurchaseState.STATE_WAITING_FOR_COMPLETION;
            }

            /// <summary>
            /// The success callback runs while the slot still holds its data; ResetToDefault then
            /// sets the state back to STATE_NONE and drops the callbacks, so a second
            /// ProcessPurchase for the same item does nothing but reset again.
            /// </summary>
            public void OnPurchaseSuccess()
            {
                if (m_SuccessfulCallback != null)
                    m_SuccessfulCallback();

                m_PurchaseState = ePurchaseState.STATE_COMPLETED;
                ResetToDefault();
            }

            /// <summary>
            /// Same order as success: the failed callback runs first, then the slot is cleared to
            /// STATE_NONE, so a later ProcessPurchase finds nothing to fail.
            /// </summary>
            public void OnPurchaseFailed()
            {
                if (m_FailedCallback != null)
                    m_FailedCallback();

                m_PurchaseState = ePurchaseState.STATE_ERROR;
                ResetToDefault();
            }
        };

        // Handler for events
        private static StoreEventHandler handler;

        // Store register instance of this game object so we can get its details
        private static cPeltaZaManager m_Instance = null;

        // Store if the plugin has been successfully initialised
        private bool m_SoomlaInitialised = false;

        // Store if we are using soomla profile
        private bool m_UseSoomlaProfile = false;

        // Store purchase item so that it can be used with the callbacks
        private static sPurchaseItem m_PurchaseItem = new sPurchaseItem();

        // Allow for delegates from clients to hook into
        // any of these happening
        public static Action OnStartMarketPurchase = delegate { };
        /// <summary>
        /// Each of these static events starts with an empty delegate, so the manager invokes them
        /// directly without a null check even when no client has subscribed.
        /// </summary>
        public static Action OnEndMarketPurchase = delegate { };
        public static Action OnStartMarketRestore = delegate { };
        public static Action OnEndMarketRestore = delegate { };
        /// <summary>
        /// Raised by HandleCantAffordItem with item id, currency id, full cost and the shortfall
        /// (cost minus current balance).
        /// </summary>
        public static Action<string, string, int, int> OnCantAffordVirtualItem = delegate { };
        /// <summary>
        /// Raised by GiveCurrencyForFree after the balance change, with currency id, amount given
        /// and the reason string.
        /// </summary>
        public static Action<string, int, string> OnGiveCurrencyForFree = delegate { };
        /// <summary>
        /// Raised after a non-currency grant with item id, reason and the caller's silent flag,
        /// which listeners can use to skip UI.
        /// </summary>
        public static Action<string, string, bool> OnGiveItemForFree = delegate { };

        /// <summary>
        /// Set by StartPurchaseItem and kept after the purchase slot is cleared, so
        /// GetLastPurchaseItemName still works after success or failure.
        /// </summary>
        private string m_LastAttemptedPurchase = string.Empty;
        /// <summary>
        /// Becomes true only when Soomla reports a finished market refresh; until then each
        /// reachability change asks for another refresh.
        /// </summary>
        private bool m_HasRefreshedStoreMarketPrices = false;
        /// <summary>
        /// Starts at zero and holds PeltaZa.GetVersion() once SetupStore has run in Start.
        /// </summary>
        private int m_EconomySaveStructureVersion = new int();

        /// <summary>
        /// DontDestroyOnLoad runs before the singleton check, so a duplicate briefly becomes
        /// persistent before DestroyImmediate removes it; only the first instance builds the
        /// lookups.
        /// </summary>
        void Awake()
        {
            // Make the PeltaZaManager GameObject persist between scene changes
            DontDestroyOnLoad(gameObject);

            if (m_Instance == null)
            {
                m_Instance = this;

                // idx counts every entry, including skipped duplicates, so stored values stay real
                // list positions; for icons [Coins, Gems, Coins] the map becomes Coins→0, Gems→1.
                int idx = 0;
                foreach (cCurrencyIcons csi in m_CurrencyIcons)
                {
                    if (!m_CurrencyIconLookup.ContainsKey(csi.GetCurrencyName()))
                        m_CurrencyIconLookup.Add(csi.GetCurrencyName(), idx);

                    ++idx;
                }

                idx = 0;
                foreach (cIAPIcons ici in m_IAPIcons)
                {
                    if (!m_IAPIconLookup.ContainsKey(ici.GetSoomlaID()))
                        m_IAPIconLookup.Add(ici.GetSoomlaID(), idx);

                    ++idx;
                }
            }
            else
            {
                // A second manager, for example from reloading the scene that holds one, is
                // removed at once so m_Instance and the lookups stay with the first object.
                DestroyImmediate(gameObject);
            }
        }

        // Use this for initialization
        void Start()
        {
            // Load up the items from the game definition config
            SetupStore();

            // Sign up for changes to online offline status
            RalsaTro.OnReachabilityChanged += RefreshMarketDetails;
            // The completion event sets m_HasRefreshedStoreMarketPrices, which stops
            // RefreshMarketDetails from requesting further refreshes.
            Soomla.Store.StoreEvents.OnMarketItemsRefreshFinished += OnRefreshMarketItemDetails;
        }

        /// <summary>
        /// Returns null before the first Awake has run.
        /// </summary>
        public static cPeltaZaManager GetInstance()
        {
            return m_Instance;
        }

        /// <summary>
        /// Any status other than ONLINE_STATUS_NONE counts as online; bWasOffline is not read.
        /// </summary>
        private void RefreshMarketDetails(RalsaTro.eOnlineStatus status, bool bWasOffline)
        {
            if (status != RalsaTro.eOnlineStatus.ONLINE_STATUS_NONE)
            {
                if (!m_HasRefreshedStoreMarketPrices)
                {
                    Soomla.Store.SoomlaStore.RefreshMarketItemsDetails();
                }
            }
        }

        private void OnRefreshMarketItemDetails(List<Soomla.Store.MarketItem> items)
        {
            m_HasRefreshedStoreMarketPrices = true;
        }

        /// <summary>
        /// Returns null for a currency name not in the lookup; the size choice is passed on to the
        /// cCurrencyIcons entry.
        /// </summary>
        public Texture2D GetCurrencyIcon(string currencyName, eCurrencyIconSizes iconSize)
        {
            Texture2D tex = null;

            if (m_CurrencyIconLookup.ContainsKey(currencyName))
            {
                tex = m_CurrencyIcons[m_CurrencyIconLookup[currencyName]].GetCurrencyIcon(iconSize);
            }
            return tex;
        }

        public Texture2D GetCurrencyIconSmall(string currencyName)
        {
            Texture2D tex = null;

            if (m_CurrencyIconLookup.ContainsKey(currencyName))
            {
                tex = m_CurrencyIcons[m_CurrencyIconLookup[currencyName]].GetIconSmall();
            }
            return tex;
        }

        public Texture2D GetCurrencyIconMedium(string currencyName)
        {
            Texture2D tex = null;

            if (m_CurrencyIconLookup.ContainsKey(currencyName))
            {
                tex = m_CurrencyIcons[m_CurrencyIconLookup[currencyName]].GetIconMedium();
            }
            return tex;
        }

        public Texture2D GetCurrencyIconLarge(string currencyName)
        {
            Texture2D tex = null;

            if (m_CurrencyIconLookup.ContainsKey(currencyName))
            {
                tex = m_CurrencyIcons[m_CurrencyIconLookup[currencyName]].GetIconLarge();
            }
            return tex;
        }

        public Texture2D GetIAPIcon(string soomlaId)
        {
            Texture2D tex = null;

            if (m_IAPIconLookup.ContainsKey(soomlaId))
            {
                tex = m_IAPIcons[m_IAPIconLookup[soomlaId]].GetTexture();
            }

            return tex;
        }

        /// <summary>
        /// Out-parameter form: tex is set to null first, so an unknown id still leaves the caller
        /// with a defined null.
        /// </summary>
        public void GetIAPIcon(string soomlaId, out Texture2D tex)
        {
            tex = null;
            if (m_IAPIconLookup.ContainsKey(soomlaId))
            {
                m_IAPIcons[m_IAPIconLookup[soomlaId]].GetTexture(out tex);
            }
        }

        /// <summary>
        /// Returns an empty string for a null or empty id or an item Soomla does not return; with
        /// translate set, the item's Name is used as an I2 term key, and the raw Name is returned
        /// when no translation exists.
        /// </summary>
        public string GetItemName(string soomlaItemID, bool translate = false)
        {
            if (string.IsNullOrEmpty(soomlaItemID))
            {
                return string.Empty;
            }

            Soomla.Store.VirtualItem foundItem = Soomla.Store.StoreInfo.GetItemByItemId(soomlaItemID);
            if (foundItem == null)
            {
                return string.Empty;
            }

            if (translate)
            {
                string termName = string.Empty;
                if (I2.Loc.LocalizationManager.TryGetTermTranslation(foundItem.Name, out termName))
                    return termName;
            }

            return foundItem.Name;
        }

        /// <summary>
        /// Same lookup and fallback rules as GetItemName, applied to the item's Description.
        /// </summary>
        public string GetItemDescription(string soomlaItemID, bool translate = false)
        {
            if (string.IsNullOrEmpty(soomlaItemID))
            {
                return string.Empty;
            }

            Soomla.Store.VirtualItem foundItem = Soomla.Store.StoreInfo.GetItemByItemId(soomlaItemID);
            if (foundItem == null)
            {
                return string.Empty;
            }

            if (translate)
            {
                string termValue = string.Empty;
                if (I2.Loc.LocalizationManager.TryGetTermTranslation(foundItem.Description, out termValue))
                    return termValue;
            }

            return foundItem.Description;
        }

        /// <summary>
        /// The item must be a PurchasableVirtualItem or the cast throws; real-money items give an
        /// empty string, and any other purchase type is treated as PurchaseWithVirtualItem and
        /// yields the currency id it costs.
        /// </summary>
        public string GetItemCurrencyID(string soomlaItemID)
        {
            Soomla.Store.PurchasableVirtualItem foundItem = (Soomla.Store.PurchasableVirtualItem)Soomla.Store.StoreInfo.GetItemByItemId(soomlaItemID);
            if (foundItem == null)
            {
                return string.Empty;
            }

            //If it is a real money purchase
            if (foundItem.PurchaseType is Soomla.Store.PurchaseWithMarket)
                return string.Empty;

            //Otherwise it must be a virtual item
            return ((Soomla.Store.PurchaseWithVirtualItem)foundItem.PurchaseType).TargetItemId;
        }

        /// <summary>
        /// For market items the live localized price is returned and also cached in PlayerPrefs;
        /// when the live price is empty, the cached value is returned if present, else defaultText.
        /// </summary>
        public virtual string GetItemCost(string itemId, string defaultText = "")
        {
            Soomla.Store.PurchasableVirtualItem foundItem = (Soomla.Store.PurchasableVirtualItem)Soomla.Store.StoreInfo.GetItemByItemId(itemId);
            if (foundItem == null)
            {
                return string.Empty;
            }

            //If it is a real money purchase
            if (foundItem.PurchaseType is Soomla.Store.PurchaseWithMarket)
            {
                // The key is "RealMoney_", the item id and the platform newline, so "gems_10" maps
                // to "RealMoney_gems_10" followed by the newline; reads and writes must build the
                // same string to hit the cache.
                string key = "RealMoney_" + itemId + System.Environment.NewLine;
                string foundCost = ((Soomla.Store.PurchaseWithMarket)foundItem.PurchaseType).MarketItem.MarketPriceAndCurrency;
                if (string.IsNullOrEmpty(foundCost))
                {
                    if (PlayerPrefs.HasKey(key.ToString()))
                        return PlayerPrefs.GetString(key.ToString());
                    else
                        return defaultText;
                }

                // A first write stores the price; the compare below then finds equal strings and
                // does not write again, and a changed live price overwrites the cached one.
                if (!PlayerPrefs.HasKey(key.ToString()))
                {
                    PlayerPrefs.SetString(key.ToString(), foundCost);
                    PlayerPrefs.Save();
                }
                if (string.Compare(PlayerPrefs.GetString(key.ToString()), foundCost) != 0)
                {
                    PlayerPrefs.SetString(key.ToString(), foundCost);
                    PlayerPrefs.Save();
                }
                return foundCost;
            }

            //Otherwise it must be a virtual item
            if (foundItem.PurchaseType is Soomla.Store.PurchaseWithVirtualItem)
            {
                //Format it as a number
                return ((Soomla.Store.PurchaseWithVirtualItem)foundItem.PurchaseType).Amount.ToString("#,##0");
            }

            //Return an empty string by default
            return string.Empty;
        }

        /// <summary>
        /// Gives the market Price for real-money items and the currency Amount for virtual ones, so
        /// the units differ by purchase type; returns 0 for a null item or any other purchase type.
        /// </summary>
        public virtual double GetItemCostAsDouble(string itemId)
        {
            Soomla.Store.PurchasableVirtualItem foundItem = (Soomla.Store.PurchasableVirtualItem)Soomla.Store.StoreInfo.GetItemByItemId(itemId);
            if (foundItem == null)
            {
                return 0;
            }

            //If it is a real money purchase
            if (foundItem.PurchaseType is Soomla.Store.PurchaseWithMarket)
            {
                return ((Soomla.Store.PurchaseWithMarket)foundItem.PurchaseType).MarketItem.Price;
            }

            //Otherwise it must be a virtual item
            if (foundItem.PurchaseType is Soomla.Store.PurchaseWithVirtualItem)
            {
                return ((Soomla.Store.PurchaseWithVirtualItem)foundItem.PurchaseType).Amount;
            }

            //Return zero by default
            return 0;
        }

        /// <summary>
        /// True only for PurchaseWithMarket items; empty ids, null items and every other purchase
        /// type give false.
        /// </summary>
        public bool IsRealMoneyPurchase(string itemId)
        {
            if(string.IsNullOrEmpty(itemId))
            {
                return false;
            }

            Soomla.Store.PurchasableVirtualItem foundItem = (Soomla.Store.PurchasableVirtualItem)Soomla.Store.StoreInfo.GetItemByItemId(itemId);
            if(foundItem == null)
            {
                return false;
            }

            //If it is a real money purchase
            if (foundItem.PurchaseType is Soomla.Store.PurchaseWithMarket)
                return true;

            //If it is a virtual item purchase
            if (foundItem.PurchaseType is Soomla.Store.PurchaseWithVirtualItem)
                return false;

            return false;
        }

        /// <summary>
        /// The exact type check means only a SingleUsePackVG itself reports its GoodAmount; any
        /// other good gives 0, and a non-VirtualGood item makes the cast throw.
        /// </summary>
        public int GetNumItemsInPack(string itemId)
        {
            if (string.IsNullOrEmpty(itemId))
            {
                return 0;
            }

            Soomla.Store.VirtualGood foundItem = (Soomla.Store.VirtualGood)Soomla.Store.StoreInfo.GetItemByItemId(itemId);
            if (foundItem == null)
            {
                return 0;
            }

            if (foundItem.GetType() == typeof(Soomla.Store.SingleUsePackVG))
            {
                return ((Soomla.Store.SingleUsePackVG)foundItem).GoodAmount;
            }

            return 0;
        }

        /// <summary>
        /// Counts the upgrade chain from the first upgrade; for a chain U1→U2→U3 maxLevel goes 1,
        /// 2, 3 and stops when U3 has no NextItemId; a good with no upgrades gives 0.
        /// </summary>
        private int getUpgradeVGMaximumLevel(string itemId)
        {
            Soomla.Store.UpgradeVG foundItem = Soomla.Store.StoreInfo.GetFirstUpgradeForVirtualGood(itemId);
            if (foundItem == null)
            {
                return 0;
            }

            int maxLevel = 1;

            string nextItem = string.Empty;
            while (!string.IsNullOrEmpty(nextItem = foundItem.NextItemId))
            {
                foundItem = (Soomla.Store.UpgradeVG)Soomla.Store.StoreInfo.GetItemByItemId(nextItem);
                maxLevel++;
            }

            return maxLevel;
        }
        
        // Setup the store with the configuration file that contains the data
        private void SetupStore()
        {
            // The handler and version are set before Soomla starts, so the version is already
            // available when initialization begins.
            handler = new StoreEventHandler();
            PeltaZa storeAssets = new PeltaZa();
            m_EconomySaveStructureVersion = storeAssets.GetVersion();
            Soomla.Store.SoomlaStore.Initialize(storeAssets);

            m_UseSoomlaProfile = true;
            Soomla.Profile.SoomlaProfile.Initialize();
        }

        public int GetEconomySaveStructureVersion()
        {
            return m_EconomySaveStructureVersion;
        }

        /// <summary>
        /// Sets m_SoomlaInitialised; nothing else in this class sets it, so
        /// HasSoomlaBeenInitialised stays false until some caller invokes this.
        /// </summary>
        public void SoomlaHasBeenInitialised()
        {
           m_SoomlaInitialised = true;
        }

        public bool HasSoomlaBeenInitialised()
        {
            return m_SoomlaInitialised;
        }

        public bool UsingProfileComponent()
        {
            return m_UseSoomlaProfile;
        }

        // Show a wait popup
        public void ShowWaitPopup()
        {
            OnStartMarketPurchase();
        }

        // Close the wait popup
        public void CloseWaitPopup()
        {
            OnEndMarketPurchase();
        }

        /// <summary>
        /// Runs one virtual purchase for the slot in m_PurchaseItem; an UpgradeVG id upgrades its
        /// base good, anything else is bought directly, and insufficient funds fails the slot and,
        /// unless bSilent, raises OnCantAffordVirtualItem.
        /// </summary>
        private void purchaseVirtualGood(string itemId, bool bSilent)
        {
            bool bValid = false;
            var nextItem = Soomla.Store.StoreInfo.GetItemByItemId(itemId);

            if (nextItem is Soomla.Store.UpgradeVG)
            {
                bValid = true;
            }

            if (bValid)
            {
                try
                {
                    var upgrade = (Soomla.Store.UpgradeVG)Soomla.Store.StoreInfo.GetItemByItemId(itemId);
                    string itemNextActualId = upgrade.GoodItemId;
                    // The slot's id becomes the base good's id rather than the upgrade's, so
                    // ProcessPurchase must be given the base good id for the success callback to
                    // fire.
                    m_PurchaseItem.m_ItemID = itemNextActualId;
                    Soomla.Store.StoreInventory.UpgradeGood(itemNextActualId);
                }
                catch (Soomla.Store.InsufficientFundsException)
                {
                    // The failure callback runs and the slot is cleared before the shortfall
                    // event, so listeners of OnCantAffordVirtualItem see no purchase in progress.
                    m_PurchaseItem.OnPurchaseFailed();

                    if (!bSilent)
                    {
                        Soomla.Store.UpgradeVG upgradeFailed = (Soomla.Store.UpgradeVG)Soomla.Store.StoreInfo.GetItemByItemId(itemId);
                        if (upgradeFailed != null)
                        {
                            // The cost is read as PurchaseWithVirtualItem, so this path assumes
                            // upgrades are priced in a virtual currency.
                            HandleCantAffordItem(upgradeFailed.ItemId, ((Soomla.Store.PurchaseWithVirtualItem)upgradeFailed.PurchaseType).TargetItemId, ((Soomla.Store.PurchaseWithVirtualItem)upgradeFailed.PurchaseType).Amount);
                        }
                    }
                }
            }
            else
            {
                //Dont buy it again if its on lifetime
                if (Soomla.Store.StoreInfo.GetItemByItemId(itemId) is Soomla.Store.LifetimeVG)
                {
                    // A lifetime good with a positive balance is not bought again; the slot fails
                    // at once and no shortfall event is raised.
                    int amount = GetItemBalance(itemId);
                    if (amount > 0)
                    {
                        m_PurchaseItem.OnPurchaseFailed();
                        return;
                    }
                }

                //Do regular event
                try
                {
                    Soomla.Store.StoreInventory.BuyItem(itemId);
                }
                catch (Soomla.Store.InsufficientFundsException)
                {
                    m_PurchaseItem.OnPurchaseFailed();

                    if (!bSilent)
                    {
                        Soomla.Store.PurchasableVirtualItem purchasableVirtualItem = (Soomla.Store.PurchasableVirtualItem)Soomla.Store.StoreInfo.GetItemByItemId(itemId);
                        if (purchasableVirtualItem != null)
                        {
                            // Same virtual-currency cast as the upgrade path; the item's own id,
                            // currency and price feed the shortfall calculation.
                            HandleCantAffordItem(purchasableVirtualItem.ItemId, ((Soomla.Store.PurchaseWithVirtualItem)purchasableVirtualItem.PurchaseType).TargetItemId, ((Soomla.Store.PurchaseWithVirtualItem)purchasableVirtualItem.PurchaseType).Amount);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The start callback fires and the slot enters WAITING_FOR_COMPLETION before the purchase
        /// runs, so a synchronous insufficient-funds failure already finds the slot waiting;
        /// success is reported later through ProcessPurchase.
        /// </summary>
        public void StartPurchaseItem(string itemId, bool showWait, StartPurchaseCallback start = null, SuccessfulPurchaseCallback success = null, FailedPurchaseCallback failed = null)
        {
            m_LastAttemptedPurchase = itemId;
            m_PurchaseItem.Setup(itemId, ePurchaseState.STATE_START_PURCHASE, showWait, start, success, failed);
            m_PurchaseItem.OnPurchaseStarted();
            // Do the purchase
            {
                purchaseVirtualGood(itemId, false);
            }
        }

        /// <summary>
        /// Uses the untranslated name and gives an empty string when no purchase has been
        /// attempted.
        /// </summary>
        public string GetLastPurchaseItemName()
        {
            return GetItemName(m_LastAttemptedPurchase);
        }

        /// <summary>
        /// needAmt is cost minus balance, e.g. cost 500 with 320 held gives 180; listeners get both
        /// the full cost and that shortfall.
        /// </summary>
        public void HandleCantAffordItem(string itemID, string currency, int cost)
        {
            int haveAmt = GetItemBalance(currency);
            int needAmt = cost - haveAmt;

            //Here just fire off and event to do something, generic store wont handle this popup
            OnCantAffordVirtualItem(itemID, currency, cost, needAmt);
        }

        /// <summary>
        /// Each stored balance must be boxed as an int for the casts; only positive balances are
        /// taken, and each is removed in one TakeItem call for its full amount.
        /// </summary>
        public void ResetStoreState()
        {
            // Every item back to a nil balance (which also unequips it)
            foreach (KeyValuePair<string, object> balance in Soomla.Store.StoreInventory.BuildLocalItemBalances())
            {
                if ((int)balance.Value > 0)
                {
                    Soomla.Store.StoreInventory.TakeItem(balance.Key, (int)balance.Value);
                }
            }
        }

        // Called by a button press on the restore panel
        public void RestorePurchases()
        {
            // The start event fires before the restore request, so listeners can show their wait
            // UI first; RestorePurchasesComplete raises the matching end event and ignores status.
            OnStartMarketRestore();
            Soomla.Store.SoomlaStore.RestoreTransactions();
        }

        public void RestorePurchasesComplete(bool status)
        {
            OnEndMarketRestore();
        }

        /// <summary>
        /// Completes or fails the single tracked purchase; in any state but WAITING_FOR_COMPLETION
        /// it only clears the slot.
        /// </summary>
        public void ProcessPurchase(bool success, string itemId = "")
        {
            switch (m_PurchaseItem.m_PurchaseState)
            {
                case ePurchaseState.STATE_NONE:
                case ePurchaseState.STATE_START_PURCHASE:
                default:
                    // -Set to default
                    {
                        m_PurchaseItem.ResetToDefault();
                    }
                    break;

                case ePurchaseState.STATE_WAITING_FOR_COMPLETION:
                    {
                        if (success)
                        {
                            // A success for a different item id leaves the slot waiting with its
                            // callbacks intact; a failure below ends it whatever id was passed.
                            if (string.Compare(itemId, m_PurchaseItem.m_ItemID) == 0)
                            {
                                m_PurchaseItem.OnPurchaseSuccess();
                            }
                        }
                        else
                        {
                            m_PurchaseItem.OnPurchaseFailed();
                        }
                    }
                    break;
            }

        }

        /// <summary>
        /// The balance changes before the event fires, so listeners read the new amount.
        /// </summary>
        private void GiveCurrencyForFree(string currencyId, int amount, string why)
        {
            Soomla.Store.StoreInventory.GiveItem(currencyId, amount);
            OnGiveCurrencyForFree(currencyId, amount, why);
        }

        /// <summary>
        /// A null item is ignored; the exact type check sends only VirtualCurrency itself down the
        /// currency path, and every other type raises OnGiveItemForFree with the silent flag.
        /// </summary>
        public void GiveItemForFree(Soomla.Store.VirtualItem item, int amount, string why, bool bSilent = false)
        {
            if (item != null)
            {
                if (item.GetType() == typeof(Soomla.Store.VirtualCurrency))
                {
                    GiveCurrencyForFree(item.ItemId, amount, why);
                }
                else
                {
                    Soomla.Store.StoreInventory.GiveItem(item.ItemId, amount);
                    OnGiveItemForFree(item.ItemId, why, bSilent);
                }
            }
        }

        /// <summary>
        /// An unknown id is logged and skipped rather than thrown to the caller.
        /// </summary>
        public void GiveItemForFree(string itemId, int amount, string why, bool bSilent = false)
        {
            try
            {
                var item = Soomla.Store.StoreInfo.GetItemByItemId(itemId);
                GiveItemForFree(item, amount, why, bSilent);
            }
            catch (Soomla.Store.VirtualItemNotFoundException)
            {
                Debug.Log("GiveItemForFree : virtual item '" + itemId + "' not found in store");
            }
        }

        /// <summary>
        /// Acts only when the balance is exactly zero, then grants one, raises the grant event and,
        /// if asked, equips afterwards; an id Soomla does not return is skipped.
        /// </summary>
        public void GiveItemForFreeIfNotOwned(string itemId, string why, bool bEquip = false, bool bSilent = false)
        {
            if (Soomla.Store.StoreInventory.GetItemBalance(itemId) != 0)
                return;

            Soomla.Store.VirtualItem item = Soomla.Store.StoreInfo.GetItemByItemId(itemId);
            if (item == null)
                return;

            Soomla.Store.StoreInventory.GiveItem(itemId, 1);
            OnGiveItemForFree(itemId, why, bSilent);

            if (bEquip)
                Soomla.Store.StoreInventory.EquipVirtualGood(itemId);
        }

        /// <summary>
        /// The equip runs before the lookup, so an unknown id is still passed to Soomla; bReduce
        /// then removes one from the balance after equipping.
        /// </summary>
        public void EquipItem(string itemId, bool bReduce = false)
        {
            Soomla.Store.StoreInventory.EquipVirtualGood(itemId);

            var item = Soomla.Store.StoreInfo.GetItemByItemId(itemId);
            if (item == null)
            {
                return;
            }

            if (bReduce)
            {
                Soomla.Store.StoreInventory.TakeItem(itemId, 1);
            }
        }

        /// <summary>
        /// Mirrors EquipItem: unequip first, then remove one unit when bReduce is set and the item
        /// exists.
        /// </summary>
        public void UnEquipItem(string itemId, bool bReduce = false)
        {
            Soomla.Store.StoreInventory.UnEquipVirtualGood(itemId);

            var item = Soomla.Store.StoreInfo.GetItemByItemId(itemId);
            if (item == null)
            {
                return;
            }

            if (bReduce)
            {
                Soomla.Store.StoreInventory.TakeItem(itemId, 1);
            }
        }

        /// <summary>
        /// why is not used; a null good is ignored.
        /// </summary>
        public void TakeItem(Soomla.Store.VirtualGood item, int amount = 1, string why = "")
        {
            if (item != null)
                Soomla.Store.StoreInventory.TakeItem(item.ItemId, amount);
        }

        public void TakeItem(string itemId, int amount = 1, string why = "")
        {
            var item = Soomla.Store.StoreInfo.GetItemByItemId(itemId);
            if (item != null)
                Soomla.Store.StoreInventory.TakeItem(itemId, amount);
        }

        /// <summary>
        /// Market items always count as affordable and a price of 0 always passes; otherwise the
        /// balance in the price currency must be at least the price, e.g. price 200 with balance
        /// 150 gives false. The good must not be null.
        /// </summary>
        public bool CanAffordItem(Soomla.Store.VirtualGood vg)
        {
            // Real money purchases can always be attempted
            if (vg.PurchaseType is Soomla.Store.PurchaseWithMarket)
            {
                return true;
            }

            int price = ((Soomla.Store.PurchaseWithVirtualItem)vg.PurchaseType).Amount;
            if (price == 0) return true;

            string currId = ((Soomla.Store.PurchaseWithVirtualItem)vg.PurchaseType).TargetItemId;
            int bal = GetItemBalance(currId);
            if (bal >= price)
                return true;

            return false;
        }

        /// <summary>
        /// Always true, whatever the pack costs.
        /// </summary>
        public bool CanAffordItem(Soomla.Store.VirtualCurrencyPack cp)
        {
            return true;
        }

        public bool CanAffordItem(string currencyId, int amountNeeded)
        {
            int bal = GetItemBalance(currencyId);
            if (bal >= amountNeeded)
                return true;

            return false;
        }

        public int GetItemBalance(Soomla.Store.VirtualGood vg)
        {
            if (vg != null)
            {
                return GetItemBalance(vg.ItemId);
            }

            return 0;
        }

        public int GetItemBalance(string itemId)
        {
            return Soomla.Store.StoreInventory.GetItemBalance(itemId);
        }

        /// <summary>
        /// Grants the base good when none is held, then gives each upgrade after the current one
        /// until the requested level or the end of the chain; from level 1 with level 3, U2 then U3
        /// are given and the loop stops at i = 3.
        /// </summary>
        public void UpgradeVirtualGoodToLevel(string itemId, int level, bool forFree, string why)
        {
            //Should always assume that the item is free and we are granting it

            //Get the item
            Soomla.Store.VirtualItem vg = Soomla.Store.StoreInfo.GetItemByItemId(itemId);

            //Check if we need to grant the free item
            if (Soomla.Store.StoreInventory.GetItemBalance(itemId) == 0)
            {
                // Goes through GiveItemForFree, so this grant raises OnGiveItemForFree with the
                // reason given.
                GiveItemForFree(itemId, 1, why);
            }

            //Get the items upgrades
            Soomla.Store.UpgradeVG upgradeTo = Soomla.Store.VirtualGoodsStorage.GetCurrentUpgrade((Soomla.Store.VirtualGood)vg);
            if (upgradeTo == null)
            {
                //Get first upgrade
                upgradeTo = Soomla.Store.StoreInfo.GetFirstUpgradeForVirtualGood(itemId);
            }
            else
            {
                //Get next level acording to Soomla
                string nextUpgrade = upgradeTo.NextItemId;
                if (string.IsNullOrEmpty(nextUpgrade))
                    upgradeTo = null;
                else
                    upgradeTo = (Soomla.Store.UpgradeVG)Soomla.Store.StoreInfo.GetItemByItemId(nextUpgrade);
            }

            // Either the good has no upgrades or it is already at the last one, so there is
            // nothing to give.
            if (upgradeTo == null)
                return;
            
            //Keep upgrading acording to what Soomla says and the level passed in
            int startUpgrade = Soomla.Store.StoreInventory.GetGoodUpgradeLevel(itemId);
            // When level is at or below the current upgrade level the loop runs zero times and
            // nothing is given.
            for (int i= startUpgrade; i < level; ++i)
            {
                upgradeTo.Give(1);
                string nextUpgrade = upgradeTo.NextItemId;

                if (string.IsNullOrEmpty(nextUpgrade))
                    break;

                upgradeTo = (Soomla.Store.UpgradeVG)Soomla.Store.StoreInfo.GetItemByItemId(nextUpgrade);
            }
        }

        /// <summary>
        /// Gives one of the base good when none is held, without raising any event, then walks the
        /// chain from the current upgrade (or the first when there is none) to the last, giving
        /// each one.
        /// </summary>
        public void FullyUpgradeVirtualGood(string itemId, bool forFree)
        {
            //We should always be upgrading it for free here....

            //Get the item
            Soomla.Store.VirtualItem vg = Soomla.Store.StoreInfo.GetItemByItemId(itemId);

            //Make sure we own at least one before upgrading
            if (Soomla.Store.StoreInventory.GetItemBalance(itemId) == 0)
            {
                Soomla.Store.StoreInventory.GiveItem(itemId, 1);
            }

            //Get the items upgrades
            Soomla.Store.UpgradeVG upgradeTo = Soomla.Store.VirtualGoodsStorage.GetCurrentUpgrade((Soomla.Store.VirtualGood)vg);
            if (upgradeTo == null)
            {
                upgradeTo = Soomla.Store.StoreInfo.GetFirstUpgradeForVirtualGood(itemId);
            }

            if (upgradeTo == null)
                return;

            // Ends only when an upgrade has an empty NextItemId, so the good is left on the last
            // upgrade of its chain.
            while (true)
            {
                upgradeTo.Give(1);
                string nextUpgrade = upgradeTo.NextItemId;

                if (string.IsNullOrEmpty(nextUpgrade))
                    break;

                upgradeTo = (Soomla.Store.UpgradeVG)Soomla.Store.StoreInfo.GetItemByItemId(nextUpgrade);
            }
        }

        public string GetVirtualGoodCurrentUpgrade(string goodItemId)
        {
            return Soomla.Store.StoreInventory.GetGoodCurrentUpgrade(goodItemId);
        }

        public int GetVirtualGoodUpgradeLevel(string goodItemId)
        {
            return Soomla.Store.StoreInventory.GetGoodUpgradeLevel(goodItemId);
        }

        /// <summary>
        /// True only when the good has a current upgrade and that upgrade has no next one; a good
        /// with no upgrade gives false.
        /// </summary>
        public bool IsVirtualGoodFullyUpgraded(string goodItemId)
        {
            string upgradeId = Soomla.Store.StoreInventory.GetGoodCurrentUpgrade(goodItemId);
            if (string.IsNullOrEmpty(upgradeId))
            {
                return false;
            }

            Soomla.Store.UpgradeVG upgradeVG = (Soomla.Store.UpgradeVG)Soomla.Store.StoreInfo.GetItemByItemId(upgradeId);

            return upgradeVG != null && string.IsNullOrEmpty(upgradeVG.NextItemId);
        }

        public bool IsEquipped(string itemId)
        {
            return Soomla.Store.StoreInventory.IsVirtualGoodEquipped(itemId);
        }

        /// <summary>
        /// Matches the first category whose Name equals categoryName with a case-sensitive compare;
        /// returns an empty string for an unknown category or one with nothing equipped.
        /// </summary>
        public string GetEquippedItem(string categoryName)
        {
            var categories = Soomla.Store.StoreInfo.Categories;
            int numcats = categories.Count;
            for (int j = 0; j < numcats; ++j)
            {
                if (string.Compare(categoryName, categories[j].Name) == 0)
                {
                    var eqItem = Soomla.Store.StoreInventory.GetEquippedVirtualGood(categories[j]);
                    if (eqItem == null)
                        return string.Empty;

                    return eqItem.ItemId;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// With ownedOnly false it returns how many goods the category lists; otherwise it counts
        /// goods with a positive balance, or sums their units when totalNumberOfItemsOwned is set,
        /// e.g. balances 0, 2 and 5 give 2 or 7.
        /// </summary>
        public int GetNumberOfItemsInCategory(string categoryName, bool ownedOnly = true, bool totalNumberOfItemsOwned = false)
        {
            var categories = Soomla.Store.StoreInfo.Categories;
            int numcats = categories.Count;
            for (int j = 0; j < numcats; ++j)
            {
                if (string.Compare(categoryName, categories[j].Name) == 0)
                {
                    List<string> items = categories[j].GoodItemIds;
                    if (ownedOnly == false)
                    {
                        return categories[j].GoodItemIds.Count;
                    }

                    //Otherwise just count the number owned
                    int numItems = items.Count;
                    int count = 0;
                    int numItemsOwned = 0;
                    for (int item = 0; item < numItems; ++item)
                    {
                        int numOwned = GetItemBalance(items[item]);
                        if (numOwned > 0)
                        {
                            count += 1;
                            numItemsOwned += numOwned;
                        }
                    }

                    if (totalNumberOfItemsOwned)
                    {
                        return numItemsOwned;
                    }

                    return count;
                }
            }

            // An unknown category name gives 0 in every mode.
            return 0;
        }
    }
}
