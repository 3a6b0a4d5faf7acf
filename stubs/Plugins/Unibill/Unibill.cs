// Stand-in for Unibill (Unibiller, PurchasableItem, PurchaseEvent), the in-app billing plug-in: a plain stand-in with
// the members the scripts call, that answers unpaid. The store has no catalogue (AllPurchasableItems is empty) and
// initiatePurchase fails at once: it raises onPurchaseFailed. Only a test's own call of CompletePurchaseForTest makes
// a purchase succeed (raises onPurchaseCompleteEvent). (AS_ShopPurchase subscribes to both.)
using System;
using System.Collections.Generic;

public class PurchasableItem
{
	public string Id { get; private set; }
	public string localizedPriceString { get; private set; }
	internal PurchasableItem(string id) { Id = id ?? ""; localizedPriceString = ""; }
}

/// <summary>A completed purchase: the item and the store's receipt.</summary>
public class PurchaseEvent
{
	public PurchasableItem PurchasedItem { get; private set; }
	public string Receipt { get; private set; }
	internal PurchaseEvent(PurchasableItem item, string receipt) { PurchasedItem = item; Receipt = receipt ?? ""; }
}

public static class Unibiller
{
	public static event Action<PurchasableItem> onPurchaseFailed;
	public static event Action<PurchaseEvent> onPurchaseCompleteEvent;

	static Unibiller() { UnityEngine.Engine.ResetHooks.Add(() => { onPurchaseFailed = null; onPurchaseCompleteEvent = null; Requests.Clear(); }); }

	/// <summary>The ids of the purchases asked for, in order.</summary>
	public static readonly List<string> Requests = new List<string>();

	public static PurchasableItem[] AllPurchasableItems { get { return new PurchasableItem[0]; } }

	/// <summary>Asks the store to buy the item: unpaid, so the purchase fails (onPurchaseFailed).</summary>
	public static void initiatePurchase(string purchasableId, string developerPayload = "")
	{
		Requests.Add(purchasableId);
		if (onPurchaseFailed != null) onPurchaseFailed(new PurchasableItem(purchasableId));
	}

	/// <summary>TEST ONLY: the store reports the item bought (raises onPurchaseCompleteEvent with this receipt).
	/// Nothing in the game or the start calls this; only a test may.</summary>
	public static void CompletePurchaseForTest(string purchasableId, string receipt = "")
	{
		if (onPurchaseCompleteEvent != null) onPurchaseCompleteEvent(new PurchaseEvent(new PurchasableItem(purchasableId), receipt));
	}
}
