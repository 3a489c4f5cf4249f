// Stand-in for the Soomla Store SDK's catalogue types (Soomla is absent): the items, purchase types and
// categories that the game's store assets (ElneRex.Store.PeltaZa) build. Written from their callers in src/.
using System;
using System.Collections.Generic;

namespace Soomla.Store
{
	public interface IStoreAssets
	{
		int GetVersion();
		VirtualCurrency[] GetCurrencies();
		VirtualGood[] GetGoods();
		VirtualCurrencyPack[] GetCurrencyPacks();
		VirtualCategory[] GetCategories();
	}

	public abstract class VirtualItem
	{
		public string Name;
		public string Description;
		public string ItemId;

		protected VirtualItem(string name, string description, string itemId)
		{
			Name = name;
			Description = description;
			ItemId = itemId;
		}

		public void Give(int amount)
		{
			StoreInventory.GiveItem(ItemId, amount);
		}
	}

	public class VirtualCurrency : VirtualItem
	{
		public VirtualCurrency(string name, string description, string itemId) : base(name, description, itemId)
		{
		}
	}

	public abstract class PurchasableVirtualItem : VirtualItem
	{
		public PurchaseType PurchaseType;

		protected PurchasableVirtualItem(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId)
		{
			PurchaseType = purchaseType;
		}
	}

	public class VirtualCurrencyPack : PurchasableVirtualItem
	{
		public int CurrencyAmount;
		public string CurrencyItemId;

		public VirtualCurrencyPack(string name, string description, string itemId, int currencyAmount, string currencyItemId, PurchaseType purchaseType)
			: base(name, description, itemId, purchaseType)
		{
			CurrencyAmount = currencyAmount;
			CurrencyItemId = currencyItemId;
		}
	}

	public abstract class VirtualGood : PurchasableVirtualItem
	{
		protected VirtualGood(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId, purchaseType)
		{
		}
	}

	// Any number can be owned.
	public class SingleUseVG : VirtualGood
	{
		public SingleUseVG(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId, purchaseType)
		{
		}
	}

	// Giving or buying it gives GoodAmount of another single-use good.
	public class SingleUsePackVG : VirtualGood
	{
		public string GoodItemId;
		public int GoodAmount;

		public SingleUsePackVG(string goodItemId, int goodAmount, string name, string description, string itemId, PurchaseType purchaseType)
			: base(name, description, itemId, purchaseType)
		{
			GoodItemId = goodItemId;
			GoodAmount = goodAmount;
		}
	}

	// Owned once or not at all (balance 0 or 1).
	public class LifetimeVG : VirtualGood
	{
		public LifetimeVG(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId, purchaseType)
		{
		}
	}

	public class EquippableVG : LifetimeVG
	{
		// LOCAL: equipping leaves the others alone; CATEGORY: unequips the rest of its category; GLOBAL: unequips every other good.
		public enum EquippingModel { LOCAL, CATEGORY, GLOBAL }

		public EquippingModel Equipping;

		public EquippableVG(EquippingModel equippingModel, string name, string description, string itemId, PurchaseType purchaseType)
			: base(name, description, itemId, purchaseType)
		{
			Equipping = equippingModel;
		}
	}

	// One level of a good's upgrade chain; owning it means the good stands at this level.
	public class UpgradeVG : LifetimeVG
	{
		public string GoodItemId;
		public string PrevItemId;
		public string NextItemId;

		public UpgradeVG(string goodItemId, string prevItemId, string nextItemId, string name, string description, string itemId, PurchaseType purchaseType)
			: base(name, description, itemId, purchaseType)
		{
			GoodItemId = goodItemId;
			PrevItemId = prevItemId;
			NextItemId = nextItemId;
		}
	}

	public class VirtualCategory
	{
		public string Name;
		public List<string> GoodItemIds;

		public VirtualCategory(string name, List<string> goodItemIds)
		{
			Name = name;
			GoodItemIds = goodItemIds;
		}
	}

	public abstract class PurchaseType
	{
	}

	// Real money through the platform's market (the billing stand-in in SoomlaStore).
	public class PurchaseWithMarket : PurchaseType
	{
		public MarketItem MarketItem;

		public PurchaseWithMarket(MarketItem marketItem)
		{
			MarketItem = marketItem;
		}
	}

	// Paid with Amount of another item (a currency), taken from the inventory.
	public class PurchaseWithVirtualItem : PurchaseType
	{
		public string TargetItemId;
		public int Amount;

		public PurchaseWithVirtualItem(string targetItemId, int amount)
		{
			TargetItemId = targetItemId;
			Amount = amount;
		}
	}

	public class MarketItem
	{
		public string ProductId;
		public double Price;
		// The price as the market shows it; empty until SoomlaStore.RefreshMarketItemsDetails.
		public string MarketPriceAndCurrency = string.Empty;

		public MarketItem(string productId, double price)
		{
			ProductId = productId;
			Price = price;
		}
	}

	public class InsufficientFundsException : Exception
	{
		public InsufficientFundsException(string itemId, string currencyId)
			: base("Not enough " + currencyId + " to buy " + itemId)
		{
		}
	}

	public class VirtualItemNotFoundException : Exception
	{
		public VirtualItemNotFoundException(string itemId) : base("No virtual item with id '" + itemId + "' in the store")
		{
		}
	}
}
