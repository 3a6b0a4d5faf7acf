/*
 * Shows one gift-exchange offer as a button and handles the attempt to buy it. SetInfo must run
 * first. It stores the offer and the owning screen object, and builds the reward icon by cloning a
 * template frame. It also shows the remaining purchase count and the price, and starts a
 * once-per-second countdown to the end time. Refrech redraws only the count, stamp and collider,
 * and only when its id matches the stored offer. ButtonClick checks the player's balance in the
 * offer's price currency and, if it is enough, passes the offer to MS_GiftExchangeClass on the
 * owning object.
 */
using UnityEngine;
using System;
using System.Collections;

public class MS_GiftExchangeButtonClass : MonoBehaviour
{
    public TextMesh GiftName;
    public MS_SlotIconClass PriceIcon;
    public tk2dTextMesh GiftPrice;
    public tk2dTextMesh BuyCount;
    /// <summary>
    /// Template cloned for item rewards. Its local position and scale are also copied onto every
    /// cloned reward box, whatever its kind.
    /// </summary>
    public GameObject DummyFrame;
    /// <summary>
    /// Template for character rewards. DummyFrame3 serves system rewards and DummyFrame4 serves
    /// exchange tickets.
    /// </summary>
    public GameObject DummyFrame2;
    public GameObject DummyFrame3;
    public GameObject DummyFrame4;
    public GameObject Stamp;
    public GameObject RandomIcon;
    public TextMesh EndTime;

    private GameObject IconButton;
    private GameObject MainObject;
    /// <summary>
    /// Offer shown by this button, set in SetInfo. Refrech and ButtonClick read it, so they need
    /// SetInfo to have run.
    /// </summary>
    private MS_GiftExchangeGoodsDefine goods;

    public void SetInfo(MS_GiftExchangeGoodsDefine data, GameObject mainObject)
    {
        MainObject = mainObject;
        goods = data;

        // CreateItem writes a default name to GiftName, so a non-empty data.name must be applied
        // after it to take effect.
        CreateItem(data.gift);

        if (!string.IsNullOrEmpty(data.name))
            GiftName.text = data.name;

        int count = 0;
        // TryGetValue leaves count at 0 when the offer has no purchase record yet.
        AS_GlobalData.Instance.giftExchangeCountList.TryGetValue(goods.id, out count);
        // A positive maxCount is a purchase limit, and zero or less shows no counter. For example,
        // maxCount 5 with count 2 gives 3 / 5, and a count of 7 is clamped to 0 / 5.
        if (data.maxCount > 0)
        {
            if (count <= data.maxCount)
                BuyCount.text = (data.maxCount - count).ToString() + " / " + data.maxCount;
            else
                BuyCount.text = "0" + " / " + data.maxCount;
        }
        else
            BuyCount.text = string.Empty;
        BuyCount.gameObject.SetActive(data.maxCount > 0);
        Stamp.SetActive(data.maxCount > 0 ? count >= data.maxCount : false);

        // The collider is on only while the offer is unlimited (maxCount 0) or below its limit, so
        // a sold-out offer takes no taps.
        GetComponent<BoxCollider>().enabled = data.maxCount == 0 || count < data.maxCount;

        RandomIcon.SetActive(data.random);

        // The price uses the first positive currency in the order money, magic stone, friend
        // point, exchange point, ticket, and ButtonClick checks the balance in the same order.
        // When none is positive, the price text and icon are left untouched. The "#,#0" format
        // adds group separators, so 12345 shows as 12,345 under a culture that uses commas.
        if (data.money > 0)
        {
            GiftPrice.text = data.money.ToString("#,#0");
            PriceIcon.SetItemIcon(9990, 0);
        }
        else if (data.magicStone > 0)
        {
            GiftPrice.text = data.magicStone.ToString("#,#0");
            PriceIcon.SetItemIcon(9991, 0);
        }
        else if (data.friendPoint > 0)
        {
            GiftPrice.text = data.friendPoint.ToString("#,#0");
            PriceIcon.SetItemIcon(9992, 0);
        }
        else if (data.exchangePoint > 0)
        {
            GiftPrice.text = data.exchangePoint.ToString("#,#0");
            PriceIcon.SetItemIcon(9993, 0);
        }
        else if (data.exTicketID > 0)
        {
            GiftPrice.text = data.exTicketCount.ToString("#,#0");
            PriceIcon.SetTicketIcon(data.exTicketID, 0);
        }

        DateTime startTime;
        // A null provider means the current culture. A failed parse leaves the DateTime at
        // MinValue, which UpdateTime then shows at once as ended.
        DateTime.TryParseExact(data.startTime, "d-M-yyyy H:m:s", null, System.Globalization.DateTimeStyles.None, out startTime);
        DateTime endTime;
        DateTime.TryParseExact(data.endTime, "d-M-yyyy H:m:s", null, System.Globalization.DateTimeStyles.None, out endTime);
        // The countdown is shown only when the raw start and end strings differ, so equal strings
        // hide it.
        EndTime.gameObject.SetActive(data.startTime != data.endTime);
        if (EndTime.gameObject.activeSelf)
        {
            StartCoroutine(UpdateTime(endTime));
        }
    }

    public void Refrech(int id)
    {
        // Only the button for the given offer redraws. The visibility of BuyCount, set in SetInfo,
        // is not changed here.
        if (goods.id == id)
        {
            int count = 0;
            AS_GlobalData.Instance.giftExchangeCountList.TryGetValue(goods.id, out count);
            if (goods.maxCount > 0)
            {
                if (count <= goods.maxCount)
                    BuyCount.text = (goods.maxCount - count).ToString() + " / " + goods.maxCount;
                else
                    BuyCount.text = "0" + " / " + goods.maxCount;
            }
            else
                BuyCount.text = string.Empty;

            Stamp.SetActive(goods.maxCount > 0 ? count >= goods.maxCount : false);
            GetComponent<BoxCollider>().enabled = goods.maxCount == 0 || count < goods.maxCount;
        }
    }

    /// <summary>
    /// Builds the reward icon. One kind is chosen in the priority character, item, exchange ticket,
    /// then system item, and that kind's template is cloned, named and filled. Each template must
    /// contain ButtonGraphic/Count, and the system template also ButtonGraphic/Icon, or Find
    /// returns null and the chained call throws.
    /// </summary>
    void CreateItem(AS_Gift gift)
    {
        GameObject itemBox;

        if (gift.charID > 0)
        {
            // The name text key is the character id plus a fixed base. Items and tickets use their
            // own bases.
            GiftName.text = StringCommand.LimitMultiLine(ST.s(600000 + gift.charID), 14);
            itemBox = (GameObject)GameObject.Instantiate(DummyFrame2);
            itemBox.SetActive(true);

            itemBox.name = gift.charID.ToString();
            itemBox.GetComponent<AS_CharacterBoxButtonClass>().SetInfo(0, gift.charID, gameObject);
            itemBox.transform.Find("ButtonGraphic/Count").GetComponent<tk2dTextMesh>().text = gift.charCount.ToString();
        }
        else if (gift.itemID > 0)
        {
            GiftName.text = StringCommand.LimitMultiLine(ST.s(100000 + gift.itemID), 14);

            itemBox = (GameObject)GameObject.Instantiate(DummyFrame);
            itemBox.SetActive(true);

            itemBox.name = gift.itemID.ToString();
            var itemDefine = AS_ItemDataDefine.GetInstance().Find(gift.itemID);
            // Without a definition, the clone keeps its template graphics and only its count is
            // blanked.
            if (itemDefine != null)
            {
                itemBox.GetComponent<AS_ItemButtonClass>().SetInfo(itemDefine, gift.itemCount, null, gameObject);
            }
            else
            {
                itemBox.transform.Find("ButtonGraphic/Count").GetComponent<tk2dTextMesh>().text = string.Empty;
            }
        }
        else if (gift.exTicketID > 0)
        {
            GiftName.text = ST.s(1900000 + gift.exTicketID) + " x" + gift.exTicketCount;

            itemBox = (GameObject)GameObject.Instantiate(DummyFrame4);
            itemBox.SetActive(true);

            itemBox.name = gift.exTicketID.ToString();
            var icon = itemBox.transform.Find("ButtonGraphic/Icon/Icon");
            if (icon != null)
            {
                icon.GetComponent<MS_SlotIconClass>().SetTicketIcon(gift.exTicketID, 0);
            }
            itemBox.transform.Find("ButtonGraphic/Count").GetComponent<tk2dTextMesh>().text = gift.exTicketCount.ToString();
        }
        else //system item. 
        {
            itemBox = (GameObject)GameObject.Instantiate(DummyFrame3);
            itemBox.SetActive(true);

            itemBox.name = "SystemItem";
            var countText = itemBox.transform.Find("ButtonGraphic/Count").GetComponent<tk2dTextMesh>();
            var icon = string.Empty;
            // The first positive amount, in the order shown, decides the sprite and the label.
            // With none, a generic present sprite and an empty count are used.
            if (gift.magicStone > 0)
            {
                icon = "magicstone_big";
                GiftName.text = string.Format(ST.sys(1205), gift.magicStone);
                countText.text = gift.magicStone.ToString();
            }
            else if (gift.money > 0)
            {
                icon = "Coin_big";
                GiftName.text = gift.money + " G";
                countText.text = gift.money.ToString();
            }
            else if (gift.friendPoint > 0)
            {
                icon = "friendpoint_big";
                GiftName.text = string.Format(ST.sys(1204), gift.friendPoint);
                countText.text = gift.friendPoint.ToString();
            }
            else if (gift.gachaTicket > 0)
            {
                icon = "ticket_big";
                GiftName.text = string.Format(ST.sys(1014), gift.gachaTicket);
                countText.text = gift.gachaTicket.ToString();
            }
            else if (gift.continueTicket > 0)
            {
                icon = "continueitem_big";
                GiftName.text = string.Format(ST.sys(1013), gift.continueTicket);
                countText.text = gift.continueTicket.ToString();
            }
            else if (gift.staminaTicket > 0)
            {
                icon = "staminafruit_big";
                GiftName.text = string.Format(ST.sys(1012), gift.staminaTicket);
                countText.text = gift.staminaTicket.ToString();
            }
            else if (gift.questTicket > 0)
            {
                icon = "Icon_key";
                GiftName.text = string.Format(ST.sys(1030), gift.questTicket);
                countText.text = gift.questTicket.ToString();
                // Scaling the Icon node of the clone changes only this box, not the DummyFrame3
                // template.
                itemBox.transform.Find("ButtonGraphic/Icon").transform.localScale = new Vector3(2, 2, 1);
            }
            else if (gift.energyTicket > 0)
            {
                icon = "RaidBossIcon";
                GiftName.text = string.Format(ST.sys(1033), gift.energyTicket);
                countText.text = gift.energyTicket.ToString();
                itemBox.transform.Find("ButtonGraphic/Icon").transform.localScale = new Vector3(1.5f, 1.5f, 1);
            }
            else
            {
                icon = "Present";
                GiftName.text = ST.sys(9066);
                countText.text = string.Empty;
                itemBox.transform.Find("ButtonGraphic/Icon").transform.localScale = new Vector3(1.5f, 1.5f, 1);
            }
            itemBox.transform.Find("ButtonGraphic/Icon").GetComponent<tk2dSprite>().SetSprite(icon);
        }

        itemBox.SetActive(true);
        Transform itemBoxTransform = itemBox.transform;
        // Parenting under this button's ButtonGraphic makes the clone move with the button.
        // Position and scale are set after reparenting, because changing the parent keeps the
        // world position and alters the local values. Copying them from DummyFrame puts every
        // reward kind in the same slot.
        itemBoxTransform.parent = transform.Find("ButtonGraphic");
        itemBoxTransform.localPosition = DummyFrame.transform.localPosition;
        itemBoxTransform.localScale = DummyFrame.transform.localScale;
    }

    public void SetShardIcon(int id)
    {
        // Replaces the price icon chosen in SetInfo with the icon for the given id.
        PriceIcon.SetIcon(id);
    }

    private void InfoButtonClick()
    {

    }

    /// <summary>
    /// Rejects the exchange with a system message when the balance in the price currency is below
    /// the price. For example, a 500-money offer with 300 money shows message 301 and returns. An
    /// offer with no positive price field goes straight to ExchangeGift.
    /// </summary>
    private void ButtonClick()
    {
        if (goods.money > 0)
        {
            if (AS_GlobalData.Instance.playerData.playerMoney < goods.money)
            {
                AS_MessageClass.ShowSys(301);
                return;
            }
        }
        else if (goods.magicStone > 0)
        {
            if (AS_GlobalData.Instance.playerData.totalMagicStone < goods.magicStone)
            {
                AS_MessageClass.ShowSys(602);
                return;
            }
        }

        else if (goods.friendPoint > 0)
        {
            if (AS_GlobalData.Instance.playerData.friendPoint < goods.friendPoint)
            {
                AS_MessageClass.ShowSys(601);
                return;
            }
        }
        else if (goods.exchangePoint > 0)
        {
            if (AS_GlobalData.Instance.systemItem.exchangePoint < goods.exchangePoint)
            {
                AS_MessageClass.ShowSys(1233);
                return;
            }
        }
        else if (goods.exTicketID > 0)
        {
            // A ticket shortage builds its message from a format string and the ticket's name
            // text.
            if (AS_GlobalData.Instance.GetExGachaTicketData(goods.exTicketID).count < goods.exTicketCount)
            {
                AS_MessageClass.Show(string.Format(ST.sys(1234), ST.s(1900000 + goods.exTicketID)));
                return;
            }
        }

        // The displayed GiftName text is passed along, so it reflects data.name when that was set.
        MainObject.GetComponent<MS_GiftExchangeClass>().ExchangeGift(goods.id, GiftName.text);
    }
    /// <summary>
    /// Updates EndTime once per second until ed passes, then writes the ended text and stops. Unity
    /// stops the coroutine if this object is destroyed or deactivated.
    /// </summary>
    IEnumerator UpdateTime(DateTime ed)
    {
        var loop = true;
        while (loop)
        {
            // Local time minus serverTSOffset seconds is treated as server time. For example, an
            // offset of 60 moves now back one minute.
            var TimeNow = DateTime.Now.AddSeconds(-1 * AS_GlobalData.Instance.serverTSOffset);
            if (TimeNow < ed)
            {
                TimeSpan duration = ed - TimeNow;
                // The largest unit with at least one whole count is shown, truncated. For example,
                // 1 day 20 hours shows 1 in the day format, 5 hours 50 minutes shows 5 hours, and
                // 59.9 seconds shows 59. Each format gets ed as argument 0 and the count as
                // argument 1.
                if ((int)duration.TotalDays > 0)
                {
                    EndTime.text = string.Format(ST.sys(31), ed, (int)duration.TotalDays);
                }
                else if ((int)duration.TotalHours > 0)
                {
                    EndTime.text = string.Format(ST.sys(32), ed, (int)duration.TotalHours);
                }
                else if ((int)duration.TotalMinutes > 0)
                {
                    EndTime.text = string.Format(ST.sys(33), ed, (int)duration.TotalMinutes);
                }
                else
                {
                    EndTime.text = string.Format(ST.sys(34), ed, (int)duration.TotalSeconds);
                }
            }
            else
            {
                EndTime.text = string.Format(ST.sys(9065), ed);
                break;
            }
            yield return new WaitForSeconds(1);
        }
    }
}
