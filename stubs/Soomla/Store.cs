// Stand-in for the Soomla Store SDK (Soomla is absent): a billing stand-in around a working virtual economy.
// SoomlaStore.Initialize registers the catalogue and loads the balances, equipped goods and upgrades from
// soomla-store.json under Application.persistentDataPath; every change is written back and fires the StoreEvents
// that src/ listens to. Buying with a virtual currency takes the price and gives the item. A market (real-money)
// purchase answers unpaid (cancelled) unless a test's own call sets SoomlaStore.BillingPaid; restoring restores nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace Soomla.Store
{
	public static class StoreEvents
	{
		public static Action OnSoomlaStoreInitialized = delegate { };
		public static Action OnBillingSupported = delegate { };
		public static Action OnBillingNotSupported = delegate { };
		public static Action OnIabServiceStarted = delegate { };
		public static Action OnIabServiceStopped = delegate { };
		public static Action<int> OnUnexpectedStoreError = delegate { };
		public static Action<VirtualCurrency, int, int> OnCurrencyBalanceChanged = delegate { };
		public static Action<VirtualGood, int, int> OnGoodBalanceChanged = delegate { };
		public static Action<EquippableVG> OnGoodEquipped = delegate { };
		public static Action<EquippableVG> OnGoodUnEquipped = delegate { };
		public static Action<VirtualGood, UpgradeVG> OnGoodUpgrade = delegate { };
		public static Action<PurchasableVirtualItem> OnItemPurchaseStarted = delegate { };
		public static Action<PurchasableVirtualItem, string> OnItemPurchased = delegate { };
		public static Action<PurchasableVirtualItem> OnMarketPurchaseStarted = delegate { };
		public static Action<PurchasableVirtualItem, string, Dictionary<string, string>> OnMarketPurchase = delegate { };
		public static Action<PurchasableVirtualItem> OnMarketPurchaseCancelled = delegate { };
		public static Action<PurchasableVirtualItem> OnMarketRefund = delegate { };
		public static Action<List<MarketItem>> OnMarketItemsRefreshFinished = delegate { };
		public static Action OnRestoreTransactionsStarted = delegate { };
		public static Action<bool> OnRestoreTransactionsFinished = delegate { };
	}

	public static class SoomlaStore
	{
		// The billing stand-in's answer to a market purchase: false (unpaid, the default) cancels it.
		// Nothing in the game or the start sets it; only a test's own call may.
		public static bool BillingPaid = false;

		public static void Initialize(IStoreAssets storeAssets)
		{
			StoreInfo.SetStoreAssets(storeAssets);
			StoreInventory.Load();
			StoreEvents.OnSoomlaStoreInitialized();
		}

		// There is no market to bring purchases back from, so the inventory stays as it is.
		public static void RefreshInventory()
		{
		}

		// The market answers with the catalogue's own prices.
		public static void RefreshMarketItemsDetails()
		{
			List<MarketItem> items = new List<MarketItem>();
			foreach (VirtualItem item in StoreInfo.Items.Values)
			{
				PurchasableVirtualItem pvi = item as PurchasableVirtualItem;
				if (pvi != null && pvi.PurchaseType is PurchaseWithMarket)
				{
					MarketItem marketItem = ((PurchaseWithMarket)pvi.PurchaseType).MarketItem;
					marketItem.MarketPriceAndCurrency = "$" + marketItem.Price.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
					items.Add(marketItem);
				}
			}
			StoreEvents.OnMarketItemsRefreshFinished(items);
		}

		public static void RestoreTransactions()
		{
			StoreEvents.OnRestoreTransactionsStarted();
			Debug.Log("Soomla stand-in: restore purchases finished, nothing to restore");
			StoreEvents.OnRestoreTransactionsFinished(true);
		}

		internal static void BuyWithMarket(PurchasableVirtualItem pvi, string payload)
		{
			StoreEvents.OnMarketPurchaseStarted(pvi);
			if (!BillingPaid)
			{
				Debug.Log("Soomla stand-in: market purchase of " + pvi.ItemId + " unpaid, cancelled");
				StoreEvents.OnMarketPurchaseCancelled(pvi);
				return;
			}
			StoreInventory.GiveItem(pvi.ItemId, 1);
			StoreEvents.OnMarketPurchase(pvi, "stand-in-" + Guid.NewGuid().ToString("N"), new Dictionary<string, string>());
			StoreEvents.OnItemPurchased(pvi, payload);
		}
	}

	public static class StoreInfo
	{
		internal static readonly Dictionary<string, VirtualItem> Items = new Dictionary<string, VirtualItem>();
		public static List<VirtualCategory> Categories = new List<VirtualCategory>();

		internal static void SetStoreAssets(IStoreAssets assets)
		{
			Items.Clear();
			var all = new List<VirtualItem>(assets.GetCurrencies());
			all.AddRange(assets.GetCurrencyPacks());
			all.AddRange(assets.GetGoods());
			foreach (VirtualItem item in all)
			{
				Items[item.ItemId] = item;
			}
			Categories = new List<VirtualCategory>(assets.GetCategories());
		}

		// null when the catalogue has no such item
		public static VirtualItem GetItemByItemId(string itemId)
		{
			VirtualItem item;
			return itemId != null && Items.TryGetValue(itemId, out item) ? item : null;
		}

		public static VirtualCategory GetCategoryForVirtualGood(string goodItemId)
		{
			return Categories.Find(c => c.GoodItemIds.Contains(goodItemId));
		}

		public static UpgradeVG GetFirstUpgradeForVirtualGood(string goodItemId)
		{
			foreach (VirtualItem item in Items.Values)
			{
				UpgradeVG upgrade = item as UpgradeVG;
				if (upgrade != null && upgrade.GoodItemId == goodItemId && string.IsNullOrEmpty(upgrade.PrevItemId))
				{
					return upgrade;
				}
			}
			return null;
		}
	}

	public static class VirtualGoodsStorage
	{
		public static UpgradeVG GetCurrentUpgrade(VirtualGood good)
		{
			return StoreInfo.GetItemByItemId(StoreInventory.GetGoodCurrentUpgrade(good.ItemId)) as UpgradeVG;
		}
	}

	public static class StoreInventory
	{
		static readonly Dictionary<string, int> s_Balances = new Dictionary<string, int>();
		static readonly HashSet<string> s_Equipped = new HashSet<string>();
		static readonly Dictionary<string, string> s_Upgrades = new Dictionary<string, string>(); // good id -> current upgrade id

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "soomla-store.json"); } }

		static VirtualItem Find(string itemId)
		{
			VirtualItem item = StoreInfo.GetItemByItemId(itemId);
			if (item == null)
			{
				throw new VirtualItemNotFoundException(itemId);
			}
			return item;
		}

		public static int GetItemBalance(string itemId)
		{
			int balance;
			return itemId != null && s_Balances.TryGetValue(itemId, out balance) ? balance : 0;
		}

		public static void GiveItem(string itemId, int amount)
		{
			VirtualItem item = Find(itemId);
			if (item is VirtualCurrencyPack)
			{
				GiveItem(((VirtualCurrencyPack)item).CurrencyItemId, ((VirtualCurrencyPack)item).CurrencyAmount * amount);
			}
			else if (item is SingleUsePackVG)
			{
				GiveItem(((SingleUsePackVG)item).GoodItemId, ((SingleUsePackVG)item).GoodAmount * amount);
			}
			else if (item is UpgradeVG)
			{
				SetUpgrade((UpgradeVG)item);
			}
			else if (item is LifetimeVG)
			{
				SetBalance(item, amount > 0 ? 1 : GetItemBalance(itemId));
			}
			else
			{
				SetBalance(item, GetItemBalance(itemId) + amount);
			}
		}

		public static void TakeItem(string itemId, int amount)
		{
			VirtualItem item = Find(itemId);
			SetBalance(item, item is LifetimeVG && amount > 0 ? 0 : Math.Max(0, GetItemBalance(itemId) - amount));
		}

		public static void BuyItem(string itemId, string payload = "")
		{
			PurchasableVirtualItem pvi = Find(itemId) as PurchasableVirtualItem;
			if (pvi == null)
			{
				throw new VirtualItemNotFoundException(itemId);
			}
			if (pvi.PurchaseType is PurchaseWithMarket)
			{
				SoomlaStore.BuyWithMarket(pvi, payload);
				return;
			}
			PurchaseWithVirtualItem price = (PurchaseWithVirtualItem)pvi.PurchaseType;
			if (GetItemBalance(price.TargetItemId) < price.Amount)
			{
				throw new InsufficientFundsException(itemId, price.TargetItemId);
			}
			StoreEvents.OnItemPurchaseStarted(pvi);
			if (price.Amount > 0)
			{
				TakeItem(price.TargetItemId, price.Amount);
			}
			GiveItem(itemId, 1);
			StoreEvents.OnItemPurchased(pvi, payload);
		}

		static void SetBalance(VirtualItem item, int balance)
		{
			int old = GetItemBalance(item.ItemId);
			s_Balances[item.ItemId] = balance;
			if (balance <= 0)
			{
				UnEquipVirtualGood(item.ItemId);
			}
			Save();
			if (item is VirtualCurrency)
			{
				StoreEvents.OnCurrencyBalanceChanged((VirtualCurrency)item, balance, balance - old);
			}
			else if (item is VirtualGood)
			{
				StoreEvents.OnGoodBalanceChanged((VirtualGood)item, balance, balance - old);
			}
		}

		// Equipping a good the player does not own is refused.
		public static void EquipVirtualGood(string itemId)
		{
			EquippableVG good = Find(itemId) as EquippableVG;
			if (good == null || GetItemBalance(itemId) <= 0)
			{
				Debug.LogWarning("Soomla stand-in: cannot equip " + itemId + " (not an owned equippable good)");
				return;
			}
			if (good.Equipping != EquippableVG.EquippingModel.LOCAL)
			{
				VirtualCategory category = StoreInfo.GetCategoryForVirtualGood(itemId);
				foreach (string other in new List<string>(s_Equipped))
				{
					bool sameCategory = category != null && category.GoodItemIds.Contains(other);
					if (other != itemId && (good.Equipping == EquippableVG.EquippingModel.GLOBAL || sameCategory))
					{
						UnEquipVirtualGood(other);
					}
				}
			}
			s_Equipped.Add(itemId);
			Save();
			StoreEvents.OnGoodEquipped(good);
		}

		public static void UnEquipVirtualGood(string itemId)
		{
			if (s_Equipped.Remove(itemId))
			{
				Save();
				StoreEvents.OnGoodUnEquipped(StoreInfo.GetItemByItemId(itemId) as EquippableVG);
			}
		}

		public static bool IsVirtualGoodEquipped(string itemId)
		{
			return itemId != null && s_Equipped.Contains(itemId);
		}

		public static EquippableVG GetEquippedVirtualGood(VirtualCategory category)
		{
			string itemId = category.GoodItemIds.Find(IsVirtualGoodEquipped);
			return itemId == null ? null : StoreInfo.GetItemByItemId(itemId) as EquippableVG;
		}

		// Buys the good's next upgrade level (the first when it has none yet); nothing when fully upgraded.
		public static void UpgradeGood(string goodItemId)
		{
			UpgradeVG current = VirtualGoodsStorage.GetCurrentUpgrade((VirtualGood)Find(goodItemId));
			string next = current != null ? current.NextItemId : StoreInfo.GetFirstUpgradeForVirtualGood(goodItemId)?.ItemId;
			if (!string.IsNullOrEmpty(next))
			{
				BuyItem(next);
			}
		}

		public static string GetGoodCurrentUpgrade(string goodItemId)
		{
			string upgradeId;
			return goodItemId != null && s_Upgrades.TryGetValue(goodItemId, out upgradeId) ? upgradeId : string.Empty;
		}

		// 0 with no upgrade, 1 at the first level, and so on
		public static int GetGoodUpgradeLevel(string goodItemId)
		{
			int level = 0;
			for (UpgradeVG u = StoreInfo.GetItemByItemId(GetGoodCurrentUpgrade(goodItemId)) as UpgradeVG; u != null; u = StoreInfo.GetItemByItemId(u.PrevItemId ?? string.Empty) as UpgradeVG)
			{
				level++;
			}
			return level;
		}

		static void SetUpgrade(UpgradeVG upgrade)
		{
			s_Upgrades[upgrade.GoodItemId] = upgrade.ItemId;
			Save();
			StoreEvents.OnGoodUpgrade(StoreInfo.GetItemByItemId(upgrade.GoodItemId) as VirtualGood, upgrade);
		}

		// --- Cloud-save sync: the local state as dictionaries, and the remote state (as JSON) applied to it ---

		public static Dictionary<string, object> BuildLocalItemBalances()
		{
			var balances = new Dictionary<string, object>();
			foreach (VirtualItem item in StoreInfo.Items.Values)
			{
				if ((item is VirtualCurrency || item is VirtualGood) && !(item is UpgradeVG))
				{
					balances[item.ItemId] = GetItemBalance(item.ItemId);
				}
			}
			return balances;
		}

		public static Dictionary<string, object> BuildLocalItemUpgrades()
		{
			var upgrades = new Dictionary<string, object>();
			foreach (KeyValuePair<string, string> pair in s_Upgrades)
			{
				upgrades[pair.Key] = pair.Value;
			}
			return upgrades;
		}

		public static Dictionary<string, object> BuildLocalItemEquips()
		{
			var equips = new Dictionary<string, object>();
			foreach (VirtualItem item in StoreInfo.Items.Values)
			{
				if (item is EquippableVG)
				{
					equips[item.ItemId] = IsVirtualGoodEquipped(item.ItemId);
				}
			}
			return equips;
		}

		// Each returns whether anything changed.
		public static bool UpdateStoreItemBalancesFromSync(string json)
		{
			bool changed = false;
			foreach (KeyValuePair<string, JsonElement> pair in ParseObject(json))
			{
				VirtualItem item = StoreInfo.GetItemByItemId(pair.Key);
				int balance = ToInt(pair.Value);
				if (item != null && !(item is UpgradeVG) && balance != GetItemBalance(pair.Key))
				{
					SetBalance(item, balance);
					changed = true;
				}
			}
			return changed;
		}

		public static bool UpdateStoreItemUpgradesFromSync(string json)
		{
			bool changed = false;
			foreach (KeyValuePair<string, JsonElement> pair in ParseObject(json))
			{
				UpgradeVG upgrade = StoreInfo.GetItemByItemId(pair.Value.ToString()) as UpgradeVG;
				if (upgrade != null && upgrade.GoodItemId == pair.Key && GetGoodCurrentUpgrade(pair.Key) != upgrade.ItemId)
				{
					SetUpgrade(upgrade);
					changed = true;
				}
			}
			return changed;
		}

		public static bool UpdateStoreEquipFromSync(string json)
		{
			bool changed = false;
			foreach (KeyValuePair<string, JsonElement> pair in ParseObject(json))
			{
				EquippableVG good = StoreInfo.GetItemByItemId(pair.Key) as EquippableVG;
				bool equip = ToBool(pair.Value);
				if (good != null && equip != IsVirtualGoodEquipped(pair.Key))
				{
					if (equip)
					{
						s_Equipped.Add(pair.Key);
						Save();
						StoreEvents.OnGoodEquipped(good);
					}
					else
					{
						UnEquipVirtualGood(pair.Key);
					}
					changed = true;
				}
			}
			return changed;
		}

		static Dictionary<string, JsonElement> ParseObject(string json)
		{
			try
			{
				return JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(json) ?? new Dictionary<string, JsonElement>();
			}
			catch (Exception e) when (e is JsonException || e is ArgumentNullException)
			{
				Debug.LogWarning("Soomla stand-in: unreadable store data: " + e.Message);
				return new Dictionary<string, JsonElement>();
			}
		}

		static int ToInt(JsonElement value)
		{
			int i;
			if (value.ValueKind == JsonValueKind.Number)
			{
				return (int)value.GetDouble();
			}
			return int.TryParse(value.ToString(), out i) ? i : 0;
		}

		static bool ToBool(JsonElement value)
		{
			return value.ValueKind == JsonValueKind.True || value.ToString().ToLowerInvariant() == "true" || value.ToString() == "1";
		}

		// --- Persistence: read when the store initializes, written on every change ---

		internal static void Load()
		{
			s_Balances.Clear();
			s_Equipped.Clear();
			s_Upgrades.Clear();
			if (!File.Exists(FilePath))
			{
				return;
			}
			Dictionary<string, JsonElement> root = ParseObject(File.ReadAllText(FilePath));
			JsonElement part;
			if (root.TryGetValue("balances", out part) && part.ValueKind == JsonValueKind.Object)
			{
				foreach (JsonProperty p in part.EnumerateObject())
				{
					s_Balances[p.Name] = ToInt(p.Value);
				}
			}
			if (root.TryGetValue("upgrades", out part) && part.ValueKind == JsonValueKind.Object)
			{
				foreach (JsonProperty p in part.EnumerateObject())
				{
					s_Upgrades[p.Name] = p.Value.ToString();
				}
			}
			if (root.TryGetValue("equips", out part) && part.ValueKind == JsonValueKind.Object)
			{
				foreach (JsonProperty p in part.EnumerateObject())
				{
					if (ToBool(p.Value))
					{
						s_Equipped.Add(p.Name);
					}
				}
			}
		}

		static void Save()
		{
			var root = new Dictionary<string, object>
			{
				{ "balances", BuildLocalItemBalances() },
				{ "upgrades", BuildLocalItemUpgrades() },
				{ "equips", BuildLocalItemEquips() },
			};
			File.WriteAllText(FilePath, JsonSerializer.Serialize(root));
		}
	}
}
