namespace ElneRex.Store
{
	// Marks a component that sells an item of the store (cStoreItemIAP, cLocker, cRemoveAdsPurchase).
	public interface iStoreItem
	{
	}
}
