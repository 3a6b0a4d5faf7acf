using UnityEngine;
using System;

// The store's answer to a purchase that AS_ShopGoogleClass.ClientBuyItem starts (Unibiller.initiatePurchase).
// A completed purchase joins the purchase log (AS_GlobalData.purchaseLogList, saved), whose receipt
// AS_MainInfoClass.CheckUnreceivedPurchase posts to the server (as_add_magic_stone) at once or on the next home;
// the stones come only from that reply. A failed purchase adds nothing and says so.
public static class AS_ShopPurchase
{
	public static void Listen()
	{
		// Remove before add, so calling Listen again never registers a handler twice and logs one
		// purchase twice.
		Unibiller.onPurchaseCompleteEvent -= PurchaseComplete;
		Unibiller.onPurchaseCompleteEvent += PurchaseComplete;
		Unibiller.onPurchaseFailed -= PurchaseFailed;
		Unibiller.onPurchaseFailed += PurchaseFailed;
	}

	static void PurchaseComplete(PurchaseEvent e)
	{
		AS_ConnectingMsgClass.hide();

		AS_PurchaseLog log = new AS_PurchaseLog();
		log.id = e.PurchasedItem.Id;
		// Unix seconds on the server's clock: UTC now shifted back by serverTSOffset, truncated to
		// int.
		log.timstamp = (int)(DateTime.UtcNow.AddSeconds(-AS_GlobalData.Instance.serverTSOffset) - new DateTime(1970, 1, 1)).TotalSeconds;
		log.receipt = e.Receipt;
		AS_GlobalData.Instance.purchaseLogList.Add(log);
		AS_GlobalData.Instance.purchaseLogChecked = false;
		// Saved before any posting, so the receipt stays in the log if the app stops first.
		AS_GlobalData.Instance.Save();

		// Otherwise purchaseLogChecked stays false and the receipt waits for the home screen.
		if (AS_MainInfoClass.instance != null && AS_MainInfoClass.instance.gameObject.activeInHierarchy)
		{
			AS_GlobalData.Instance.purchaseLogChecked = true;
			AS_MainInfoClass.instance.CheckUnreceivedPurchase();
		}
	}

	static void PurchaseFailed(PurchasableItem item)
	{
		AS_Log.Warning("IAP: purchase failed: [" + item.Id + "]");
		AS_ConnectingMsgClass.hide();
		AS_MessageDialogClass.Show(ST.sys(6), null, null, true);
	}
}
