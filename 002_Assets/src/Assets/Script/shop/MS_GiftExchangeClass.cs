/*
 * Shows a gift exchange shop panel and handles exchanges and shop refreshes for it. Show stores
 * the shop id in TableID, and BuildList clears the old rows and clones a template button for each
 * gift that has a matching goods definition and lies inside its time window. The price icon and
 * amount show the player's balance of the one currency the shop uses, picked in the order money,
 * magic stone, friend point, exchange point, then ticket. Each purchase or refresh is confirmed in
 * a dialog first. A coroutine then polls a network command every frame until a reply arrives,
 * handing a restart callback to the reconnect dialog on timeout or parse error.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MS_GiftExchangeClass : MonoBehaviour
{
    /// <summary>
    /// Its content length is set at the end of BuildList from the number of rows shown.
    /// </summary>
    public tk2dUIScrollableArea ScrollableArea;
    /// <summary>
    /// Template for each gift row. Clones copy its parent and scale and are stacked 0.3 units apart
    /// below its local position.
    /// </summary>
    public GameObject DummyButton;
    /// <summary>
    /// Shown only when the whole shop table has no entries, not when every gift was filtered out.
    /// </summary>
    public GameObject EmptyText;
    /// <summary>
    /// Visible when the shop can be reset or has a reset timer. The button and ShopInfoButton need
    /// canReset.
    /// </summary>
    public GameObject RefleshBG;
    public GameObject RefleshButton;
    /// <summary>
    /// Countdown text written once a second by updateResetTime and cleared when the reset time
    /// passes.
    /// </summary>
    public TextMesh RefleshTime;
    public GameObject ShopInfoButton;

    public MS_SlotIconClass ShopPriceIcon;
    public tk2dTextMesh ShopPrice;

    /// <summary>
    /// Set by Show. Every table and data lookup in this class, including those in the retry paths,
    /// uses it.
    /// </summary>
    private int TableID;
    private int shardID;

    /// <summary>
    /// Set by ExchangeGift before the confirmation dialog, because the callback takes no arguments.
    /// A reconnect retry sends the same gift again.
    /// </summary>
    private int BuyItemID;
    private int UseItemID;

    /// <summary>
    /// Clones created by BuildList. They are destroyed and the list is emptied at the start of
    /// every rebuild.
    /// </summary>
    private List<GameObject> ButtonList = new List<GameObject>();

    /// <summary>
    /// Activates the panel before reading its UIFadeInOut and slides it from an offset of 1000 to
    /// 0. The list is built at once, without waiting for the slide.
    /// </summary>
    public void Show(int id)
    {
        gameObject.SetActive(true);
        gameObject.GetComponent<UIFadeInOut>().MoveEffect(1000f, 0f, UIFadeInOut.DefSpeed);

        TableID = id;

        BuildList();
    }
    /// <summary>
    /// Waits one frame at a time until the fade reports that its move has ended, then builds the
    /// list.
    /// </summary>
    private IEnumerator coShow()
    {
        UIFadeInOut fade = GetComponent<UIFadeInOut>();
        while (!fade.IsMoveEnd())
            yield return null;
        
        BuildList();
    }

    private void BuildList()
    {
        // Clear
        for (int i = 0; i < ButtonList.Count; i++)
        {
            // Unity destroys these at the end of the frame. Clearing the list drops the references
            // so no later loop touches them.
            Destroy(ButtonList[i]);
        }
        ButtonList.Clear();

        MS_GiftExchangeData giftData;
        // Server-side state for the shop: the gift ids to show, NextResetTime and ResetCount. If
        // it is missing, the list stays empty after the clear above.
        if (!AS_GlobalData.Instance.giftExchangeDataList.TryGetValue(TableID, out giftData))
        {
            AS_Log.Log("Shop not exist ! "+TableID);
            return;
        }
        MS_GiftExchangeDefine shopData = MS_GiftExchangeTable.Instance.ShopList.Find(x => x.id == TableID);
        EmptyText.SetActive(MS_GiftExchangeTable.Instance.ShopList.Count==0);
        // The rows are already cleared by this point, so a missing definition leaves an empty
        // panel behind the dialog.
        if (shopData == null)
        {
            AS_MessageDialogClass.Show("Not have shop!");

            return;
        }
        // Only the first flag that is true picks the icon. If no flag is set and exTicketID is 0
        // or less, the icon keeps whatever it showed before.
        if (shopData.money)
        {
            ShopPriceIcon.SetItemIcon(9990);
        }
        else if (shopData.magicStone)
        {
            ShopPriceIcon.SetItemIcon(9991);
        }
        else if (shopData.friendPoint)
        {
            ShopPriceIcon.SetItemIcon(9992);
        }
        else if (shopData.exchangePoint)
        {
            ShopPriceIcon.SetItemIcon(9993);
        }
        else if (shopData.exTicketID > 0)
        {
            ShopPriceIcon.SetTicketIcon(shopData.exTicketID);
        }
        RefrechPrice(shopData);

        RefleshBG.SetActive((shopData.canReset || shopData.resetTime>0));
        RefleshButton.SetActive(shopData.canReset);
        ShopInfoButton.SetActive(shopData.canReset);

        RefleshTime.text = string.Empty;
        // Unity only stops a coroutine by name if it was started by the same string name. Without
        // this stop, rebuilding after a refresh would run two countdowns side by side.
        StopCoroutine("updateResetTime");
        if (shopData.resetTime > 0)
        {
            StartCoroutine("updateResetTime", giftData.NextResetTime);
        }

        // Current time corrected by the server offset. For example, an offset of 30 moves it 30
        // seconds earlier.
        DateTime dtLocal = System.DateTime.Now.AddSeconds(-1 * AS_GlobalData.Instance.serverTSOffset);

        int idx = 0;
        // idx counts only the rows actually created, so skipped gifts leave no gaps in the layout.
        for (int i = 0; i < giftData.giftList.Count; ++i)
        {
            int giftID = giftData.giftList[i];
            MS_GiftExchangeGoodsDefine goodsData = shopData.goodsList.Find(x => x.id == giftID);
            if (goodsData == null)
                continue;
            
            if (!string.IsNullOrEmpty(goodsData.startTime))
            {
                DateTime sdt;
                // If parsing fails, sdt is DateTime.MinValue, which is never later than dtLocal,
                // so the gift stays visible.
                DateTime.TryParseExact(goodsData.startTime, "d-M-yyyy H:m:s", null, System.Globalization.DateTimeStyles.None, out sdt);
                if (sdt > dtLocal)
                    continue;
            }
            if (!string.IsNullOrEmpty(goodsData.endTime))
            {
                DateTime edt;
                // If parsing fails, edt is DateTime.MinValue, which is earlier than dtLocal, so
                // the gift is hidden.
                DateTime.TryParseExact(goodsData.endTime, "d-M-yyyy H:m:s", null, System.Globalization.DateTimeStyles.None, out edt);
                if (edt < dtLocal)
                    continue;
            }

            GameObject obj = Instantiate(DummyButton) as GameObject;
            ButtonList.Add(obj);
            obj.name = goodsData.id.ToString();
            obj.SetActive(true);
            // Assigning transform.parent keeps the world scale, so the template's local scale is
            // copied back in the next line.
            obj.transform.parent = DummyButton.transform.parent;
            obj.transform.localScale = DummyButton.transform.localScale;

            // The button receives the panel's GameObject together with its goods definition.
            obj.GetComponent<MS_GiftExchangeButtonClass>().SetInfo(goodsData, this.gameObject);

            // Row 0 sits at the template position, row 1 at -0.3 and row 2 at -0.6.
            obj.transform.localPosition = DummyButton.transform.localPosition + new Vector3(0f, idx * -0.3f, 0f);
            idx++;
        }

        // For example, 3 rows give 0.9 + 0.25 = 1.15. With no rows the length is 0.25.
        ScrollableArea.ContentLength = Mathf.Abs(idx * -0.3f) + 0.25f;
    }

    /// <summary>
    /// Shows the player's current balance of the shop currency, using the same flag order as the
    /// icon. A null table shows "0". The format "#,#0" turns 12345 into "12,345" and 0 into "0".
    /// </summary>
    private void RefrechPrice(MS_GiftExchangeDefine table)
    {
        if (table == null)
        {
            ShopPrice.text = "0";
        }
        else if (table.money)
        {
            ShopPrice.text = AS_GlobalData.Instance.playerData.playerMoney.ToString("#,#0");
        }
        else if (table.magicStone)
        {
            ShopPrice.text = AS_GlobalData.Instance.playerData.totalMagicStone.ToString("#,#0");
        }
        else if (table.friendPoint)
        {
            ShopPrice.text = AS_GlobalData.Instance.playerData.friendPoint.ToString("#,#0");
        }
        else if (table.exchangePoint)
        {
            ShopPrice.text = AS_GlobalData.Instance.systemItem.exchangePoint.ToString("#,#0");
        }
        else if (table.exTicketID > 0)
        {
            AS_ItemData exTicket = AS_GlobalData.Instance.GetExGachaTicketData(table.exTicketID);
            ShopPrice.text = exTicket.count.ToString("#,#0");
        }
    }

    /// <summary>
    /// nextReset is in seconds from dateTimeZero, shifted by the server time zone offset and
    /// converted to local time. The text shows the largest whole unit left: 26 hours gives 1 day,
    /// 90 minutes gives 1 hour, 45 seconds gives seconds. The loop ends only once the time has
    /// passed or when StopCoroutine is called.
    /// </summary>
    private IEnumerator updateResetTime(double nextReset)
    {
        DateTime TimeReset = AS_GlobalData.Instance.dateTimeZero.AddSeconds(nextReset + AS_GlobalData.Instance.serverTimeZoneOffset).ToLocalTime();
        bool loop = true;
        do{
            DateTime TimeNow = System.DateTime.Now.AddSeconds(-1 * AS_GlobalData.Instance.serverTSOffset);
            if (TimeNow < TimeReset)
            {
                TimeSpan ts = (TimeReset - TimeNow);
                if ((int)ts.TotalDays > 0)
                    RefleshTime.text = string.Format(ST.sys(9061), TimeReset, (int)ts.TotalDays);
                else if ((int)ts.TotalHours > 0)
                    RefleshTime.text = string.Format(ST.sys(9062), TimeReset, (int)ts.TotalHours);
                else if ((int)ts.TotalMinutes > 0)
                    RefleshTime.text = string.Format(ST.sys(9063), TimeReset, (int)ts.TotalMinutes);
                else
                    RefleshTime.text = string.Format(ST.sys(9064), TimeReset, (int)ts.TotalSeconds);
                RefleshTime.text = StringCommand.LimitMultiLine(RefleshTime.text, 40);
            }
            else
            {
                RefleshTime.text = string.Empty;
                break;
            }
            
            yield return new WaitForSeconds(1);
        }while(loop);
    }

    private void InfoButtonClick()
    {
        AS_MessageDialogClass.Show(ST.sys(9067), null, null, true);
    }

    //==============================
    // 兌換
    //==============================

    /// <summary>
    /// 兌換
    /// </summary>
    /// <param name="giftID"></param>
    /// <param name="giftName"></param>
    public void ExchangeGift(int giftID, string giftName)
    {
        // The shop and goods lookups that follow are not used by the dialog. Only giftName is
        // shown.
        BuyItemID = giftID;

        MS_GiftExchangeDefine shop = MS_GiftExchangeTable.Instance.ShopList.Find(x => x.id == TableID);
        MS_GiftExchangeGoodsDefine goods = shop.goodsList.Find(x => x.id == giftID);
        AS_MessageDialogClass.Show(ST.sys(1230) + "\n\n" + giftName, 
                                   ComfirmBuyCallback);
    }
    /// <summary>
    /// NewSeqNo runs once per confirmation. It is not inside CliendGiftExchange, which is also the
    /// reconnect retry callback.
    /// </summary>
    private void ComfirmBuyCallback()
    {
        AS_ConnectingMsgClass.Show();
        AS_Client.NewSeqNo();
        CliendGiftExchange();
    }
    /// <summary>
    /// 兌換
    /// </summary>
    private void CliendGiftExchange()
    {
        StartCoroutine(SendCliendGiftExchange());
    }

    /// <summary>
    /// A timeout or a parse error ends this coroutine. The retry through CliendGiftExchange then
    /// starts a new coroutine with a new command for the same TableID and BuyItemID.
    /// </summary>
    private IEnumerator SendCliendGiftExchange()
    {
        MS_ClientExchangeGift command = new MS_ClientExchangeGift();

        command.Execute(TableID, BuyItemID, UseItemID);

        do
        {
            yield return null;
            if (command.IsTimeout())
            {
                AS_ConnectingMsgClass.ReConnecting(CliendGiftExchange);
                yield break;
            }
        } while (!command.CheckReply());

        AS_ConnectingMsgClass.hide();

        // 解封包
        if (command.ParseError())
        {
            AS_Log.Error("Parse Reply Fail");
            AS_ConnectingMsgClass.Show();
            AS_ConnectingMsgClass.ReConnecting(CliendGiftExchange);
            yield break;
        }

        // On success, every row is refreshed with the bought gift id and the balance is shown
        // again. The list is not rebuilt.
        if (command.result)
        {
            AS_MessageClass.ShowSys(9052);

            // 更新 刷新 價格 按鈕
            for (int i = 0; i < ButtonList.Count; i++)
            {
                ButtonList[i].GetComponent<MS_GiftExchangeButtonClass>().Refrech(BuyItemID);
            }
            MS_GiftExchangeDefine shopData = MS_GiftExchangeTable.Instance.ShopList.Find(x => x.id == TableID);
            RefrechPrice(shopData);

            // 強法師成就檢查
            MS_GiftExchangeGoodsDefine goods = shopData.goodsList.Find(x => x.id == BuyItemID);
            // The daily achievement state is reset first if needed, with its connecting display
            // enabled, and this waits for that reset to finish before checking exchange
            // achievements.
            if (AS_GlobalData.Instance.achievementEnabled)
            {
                // 抓成就 重置 日常成就
                AS_AchievementDailyStateClass daily = AS_AchievementDailyStateClass.CheckNResetDaily();
                if (daily != null)
                {
                    AS_AchievementDailyStateClass.HideConnect = false;
                    
                    while (!daily.resetComplete)
                        yield return null;

                    AS_AchievementDailyStateClass.DestroyUI();
                }

                List<String> CompleteMsg = new List<String>();
                List<AS_AchievementDefine> newAchievement = new List<AS_AchievementDefine>();
                
                // 礼物交换成就：礼物兑换类型
                newAchievement.AddRange(AS_AchievementsCheck.getUpdateByAdd(AS_AchievementType.GROUP_N, AS_AchievementType.GIFT_EXCHANGE));
                // The GIFT_EXCHANGE type is counted in both groups for every exchange. The money
                // and exchangePoint types below are added only when the goods grant that amount.
                newAchievement.AddRange(AS_AchievementsCheck.getUpdateByAdd(AS_AchievementType.GROUP_T, AS_AchievementType.GIFT_EXCHANGE));
                
                // 礼物交换成就：金贝
                if (goods.money > 0)
                {
                    newAchievement.AddRange(AS_AchievementsCheck.getUpdateByAdd(AS_AchievementType.GROUP_N, AS_AchievementType.GIFT_EXCHANGE_MONEY));
                    newAchievement.AddRange(AS_AchievementsCheck.getUpdateByAdd(AS_AchievementType.GROUP_T, AS_AchievementType.GIFT_EXCHANGE_MONEY));
                }
                
                // 礼物交换成就：灵魂结晶
                if (goods.exchangePoint > 0)
                {
                    newAchievement.AddRange(AS_AchievementsCheck.getUpdateByAdd(AS_AchievementType.GROUP_N, AS_AchievementType.GIFT_EXCHANGE_SOUL));
                    newAchievement.AddRange(AS_AchievementsCheck.getUpdateByAdd(AS_AchievementType.GROUP_T, AS_AchievementType.GIFT_EXCHANGE_SOUL));
                }
                
                AS_AchievementState.SetAchievement(newAchievement, CompleteMsg);
                
                // SetAchievement is followed by a wait until the state reports loaded. The two
                // later rounds submit any follow-up completions returned by getAllUpdateComplete.
                while (!AS_AchievementState.instance.loaded)
                    yield return null;

                newAchievement.Clear();
                newAchievement.AddRange(AS_AchievementsCheck.getAllUpdateComplete());
                AS_AchievementState.SetAchievement(newAchievement, CompleteMsg);

                while (!AS_AchievementState.instance.loaded)
                    yield return null;


                newAchievement.Clear();
                newAchievement.AddRange(AS_AchievementsCheck.getAllUpdateComplete());
                AS_AchievementState.SetAchievement(newAchievement, CompleteMsg);

                // This final wait also ends at once when there were no further completions to
                // submit.
                while ((newAchievement.Count > 0) && !AS_AchievementState.instance.loaded)
                    yield return null;

                newAchievement.Clear();

                // Restores the hidden connecting displays and removes the overlay that was kept up
                // during the achievement updates.
                AS_AchievementDailyStateClass.HideConnect = true;
                AS_AchievementState.HideConnect = true;
                AS_ConnectingMsgClass.hide();
            }
        }
        else
        {
            AS_Log.Error("MS_ClientExchangeGift Fail");

            // On failure, the server's prompt message is shown and the list stays as it is.
            AS_MessageClass.Show(command.promptMsg);
        }
    }

    //==============================
    // 刷新
    //==============================

    private void RefleshButtonClick()
    {
        // A missing definition, missing server data or an empty price list all show system message
        // 41 and stop here.
        MS_GiftExchangeDefine shopData = MS_GiftExchangeTable.Instance.ShopList.Find(x => x.id == TableID);
        if (shopData == null)
        {
            AS_MessageClass.ShowSys(41);
            return;
        }
        MS_GiftExchangeData giftData;
        if (!AS_GlobalData.Instance.giftExchangeDataList.TryGetValue(TableID, out giftData))
        {
            AS_MessageClass.ShowSys(41);
            return;
        }
        if (shopData.resetPrice == null || shopData.resetPrice.Count <= 0)
        {
            AS_MessageClass.ShowSys(41);
            return;
        }
        // The price tier is clamped to the last entry. With resetPrice [10, 20, 50], ResetCount 1
        // costs 20 and ResetCount 5 costs 50.
        int cost = shopData.resetPrice[giftData.ResetCount < shopData.resetPrice.Count ? giftData.ResetCount : shopData.resetPrice.Count - 1];

        string priceName = string.Empty;
        if (shopData.money)
        {
            priceName = ST.sys(9070);
        }
        else if (shopData.magicStone)
        {
            priceName = ST.sys(1017);
        }
        else if (shopData.friendPoint)
        {
            priceName = ST.sys(9071);
        }
        else if (shopData.exchangePoint)
        {
            priceName = ST.sys(9072);
        }
        else if (shopData.exTicketID > 0)
        {
            // Ticket names come from string id 1900000 plus the ticket id.
            priceName = ST.s(1900000 + shopData.exTicketID);
        }

        // Confirming the dialog calls RefleshCallback, which repeats every check with the data
        // current at that moment.
        AS_MessageDialogClass.Show(string.Format(ST.sys(9051), priceName, cost),
                                   RefleshCallback);
    }

    private void RefleshCallback()
    {
        MS_GiftExchangeDefine shopData = MS_GiftExchangeTable.Instance.ShopList.Find(x => x.id == TableID);
        if (shopData == null)
        {
            AS_MessageClass.ShowSys(41);
            return;
        }
        MS_GiftExchangeData giftData;
        if (!AS_GlobalData.Instance.giftExchangeDataList.TryGetValue(TableID, out giftData))
        {
            AS_MessageClass.ShowSys(41);
            return;
        }
        if (shopData.resetPrice == null || shopData.resetPrice.Count <= 0)
        {
            AS_MessageClass.ShowSys(41);
            return;
        }
        int cost = shopData.resetPrice[giftData.ResetCount < shopData.resetPrice.Count ? giftData.ResetCount : shopData.resetPrice.Count - 1];

        // A shortage shows a message for that currency and returns before any request is sent.
        // Only the first flag that is set is checked.
        if (shopData.money)
        {
            if (AS_GlobalData.Instance.playerData.playerMoney < cost)
            {
                AS_MessageClass.ShowSys(301);
                return;
            }
        }
        else if (shopData.magicStone)
        {
            if (AS_GlobalData.Instance.playerData.totalMagicStone < cost)
            {
                AS_MessageClass.ShowSys(602);
                return;
            }
        }
        else if (shopData.friendPoint)
        {
            if (AS_GlobalData.Instance.playerData.friendPoint < cost)
            {
                AS_MessageClass.ShowSys(601);
                return;
            }
        }
        else if (shopData.exchangePoint)
        {
            if (AS_GlobalData.Instance.systemItem.exchangePoint < cost)
            {
                AS_MessageClass.ShowSys(1233);
                return;
            }
        }
        else if (shopData.exTicketID > 0)
        {
            AS_ItemData exTicket = AS_GlobalData.Instance.GetExGachaTicketData(shopData.exTicketID);
            if (exTicket.count < cost)
            {
                AS_MessageClass.Show(string.Format(ST.sys(1234), ST.s(1900000 + shopData.exTicketID)));
                return;
            }
        }

        // The overlay and sequence number are set up once here. Reconnect retries go straight to
        // CliendRefleshGiftExchangeNormal.
        AS_ConnectingMsgClass.Show();
        AS_Client.NewSeqNo();

        CliendRefleshGiftExchangeNormal();
    }

    private void CliendRefleshGiftExchangeNormal()
    {
        StartCoroutine(SendCliendRefleshGiftExchange(false));
    }

    /// <summary>
    /// byAd is passed to the command. The normal path and its retries always pass false.
    /// </summary>
    private IEnumerator SendCliendRefleshGiftExchange(bool byAd)
    {
        MS_ClientGiftExchangeResfresh command = new MS_ClientGiftExchangeResfresh();

        int useStone = 0;
        MS_GiftExchangeDefine shopData = MS_GiftExchangeTable.Instance.ShopList.Find(x => x.id == TableID);
        if (shopData != null && shopData.magicStone)
        {
            MS_GiftExchangeData giftData = null;
            if (AS_GlobalData.Instance.giftExchangeDataList.TryGetValue(TableID, out giftData))
            {
                useStone = giftData.ResetCount >= shopData.resetPrice.Count ? shopData.resetPrice.Count : giftData.ResetCount;
            }
        }

        // The request sends only the shop id and the byAd flag.
        command.Execute(TableID, byAd);

        do
        {
            yield return null;
            if (command.IsTimeout())
            {
                AS_ConnectingMsgClass.ReConnecting(CliendRefleshGiftExchangeNormal);
                yield break;
            }
        } while (!command.CheckReply());

        AS_ConnectingMsgClass.hide();

        // 解封包
        if (command.ParseError())
        {
            AS_Log.Error("Parse Reply Fail");
            AS_ConnectingMsgClass.Show();
            AS_ConnectingMsgClass.ReConnecting(CliendRefleshGiftExchangeNormal);
            yield break;
        }

        if (command.result)
        {
            // shopData was read before the request. BuildList then recreates every row and
            // restarts the countdown from the updated NextResetTime.
            RefrechPrice(shopData);

            BuildList();
        }
        else
        {
            AS_Log.Error("MS_ClientExchangeGift Fail");

			AS_MessageDialogClass.Show(command.promptMsg);
        }
    }

    private void ShopInfoButtonClick()
    {
        // Uses the same checks as the refresh button. System message 41 is shown on any failure.
        MS_GiftExchangeDefine shopData = MS_GiftExchangeTable.Instance.ShopList.Find(x => x.id == TableID);
        if (shopData == null)
        {
            AS_MessageClass.ShowSys(41);
            return;
        }
        MS_GiftExchangeData giftData;
        if (!AS_GlobalData.Instance.giftExchangeDataList.TryGetValue(TableID, out giftData))
        {
            AS_MessageClass.ShowSys(41);
            return;
        }
        if (shopData.resetPrice == null || shopData.resetPrice.Count <= 0)
        {
            AS_MessageClass.ShowSys(41);
            return;
        }

        string priceName = string.Empty;
        if (shopData.money)
        {
            priceName = ST.sys(9070);
        }
        else if (shopData.magicStone)
        {
            priceName = ST.sys(1017);
        }
        else if (shopData.friendPoint)
        {
            priceName = ST.sys(9071);
        }
        else if (shopData.exchangePoint)
        {
            priceName = ST.sys(9072);
        }
        else if (shopData.exTicketID > 0)
        {
            priceName = ST.s(1900000 + shopData.exTicketID);
        }

        string infoMsg = ST.sys(9068);
        int v = 0;
        for (int i = 0; i < shopData.resetPrice.Count; ++i)
        {
            v = shopData.resetPrice[i];
            infoMsg += "\n" + string.Format(ST.sys(9081 + (i < 3 ? i : 3)), i + 1, priceName, v);
        }
        infoMsg += "\n" + string.Format(ST.sys(9085), shopData.resetPrice.Count, priceName, v);
        AS_MessageDialogClass.Show(infoMsg, null, null, true);
    }
}
