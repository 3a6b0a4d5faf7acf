/*
 * Runs the screen for selling owned items. CreateUI builds it from a prefab, Awake caches the
 * info, detail and sell-confirm panels, and Show slides the list in from the right and loads it.
 * Tapping an item through SellItem fills the detail and confirm panels and raises the info panel.
 * The scroll bar then sets how many to sell, SellConfirm asks for confirmation, and
 * SendClientSellItem sends the request, retrying on timeout or on a parse error. SelectID,
 * TotalCount, SellPrice and SellCount carry the chosen item's state between these steps.
 */
#region namespace

using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

#endregion

public partial class AS_ItemListClass: MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy and DestroyUI.
    /// </summary>
    public static AS_ItemListClass instance;
    public GameObject ItemListLayer;
    private UIFadeInOut ItemLayerFadeInOut;
    private GameObject TitleLayer;
    private GameObject ItemInfoLayer;
    private UIFadeInOut ItemInfoFadeInOut;
    private GameObject ItemDeital;
    private GameObject ConfirmLayer;

    private GameObject CountBox;
    private tk2dUIScrollbar CountScrollbar;

    /// <summary>
    /// ID of the item whose panels are shown, or 0 when no item is chosen.
    /// </summary>
    private int SelectID = 0;
    /// <summary>
    /// Owned count of the chosen item, set in SellItem along with SellPrice; SellCount is the
    /// amount sent to the server.
    /// </summary>
    private int TotalCount = 0;
    private int SellPrice = 0;
    private int SellCount = 0;

    private List<AS_ItemButtonClass> ItemButton = new List<AS_ItemButtonClass>();

    tk2dSpriteCollectionData itemSpriteCollection = null;
    /// <summary>
    /// WaitInfo keeps HideInfo from running twice at once, as WaitFade does for Hide.
    /// </summary>
    private bool WaitInfo = false;
    private bool WaitFade = false;

    private tk2dSpriteCollectionData CollectionData;

    void Awake()
    {
        instance = this;
        ItemLayerFadeInOut = ItemListLayer.GetComponent<UIFadeInOut>();
        TitleLayer = ItemListLayer.transform.Find("Title").gameObject;
        ItemInfoLayer = ItemListLayer.transform.Find("ItemInfo").gameObject;
        ItemInfoFadeInOut = ItemInfoLayer.GetComponent<UIFadeInOut>();
        ConfirmLayer = ItemInfoLayer.transform.Find("SellFrame").gameObject;
        ItemDeital = ItemInfoLayer.transform.Find("BGFrame").gameObject;

        CountBox = ItemInfoLayer.transform.Find("CountBox").gameObject;
        // Scroll bar in the sell frame that picks the sell count as a fraction of TotalCount.
        CountScrollbar = ConfirmLayer.transform.Find("SellScroll").GetComponent<tk2dUIScrollbar>();
    }

    void Start()
    {
        StartCoroutine(LoadCollectionData());
    }

    private IEnumerator LoadCollectionData()
    {
        AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(ItemListLayer, AS_Define.GetLocalizationPath() + "/UI/ItemEditTextSpriteCollection");
        // Polls once per frame until loading finishes; if no collection results, the prefab's
        // sprites stay as they are.
        while (!loader.Loaded)
            yield return null;
        CollectionData = loader.Data;
        loader.Reset();
        if (CollectionData != null)
        {
            TitleLayer.GetComponent<tk2dSprite>().SetSprite(CollectionData, "title-itemsold");
            AS_EditorSetSprite.SetSprite(ItemInfoLayer, "CountBox/Text", CollectionData, "Box_Space");
            AS_EditorSetSprite.SetSprite(ItemListLayer, "ScrollableArea/Content/DummyButton/Equip", CollectionData, "equipped");
            AS_EditorSetSprite.SetSprite(ItemInfoLayer, "SellFrame/SellButton/ButtonGraphic/Text", CollectionData, "bu_Sell");
        }
    }

    void OnDestroy()
    {
        instance = null;
    }

    public static void CreateUI()
    {
        if (instance == null)
        {
            GameObject prefab = Resources.Load("UIPrefabs/ItemListLayer", typeof(GameObject)) as GameObject;
            GameObject uiLayer = GameObject.Instantiate(prefab) as GameObject;
            // Assigning parent keeps the world position, so the prefab's local position is applied
            // again afterwards.
            uiLayer.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (UpperCenter)").transform;
            uiLayer.transform.localPosition = prefab.transform.localPosition;
            // Instantiation already ran Awake, which set instance, so this call works; the layer
            // then stays inactive until Show.
            instance.calcListLayerSize();
            uiLayer.SetActive(false);
        }
    }

    public static void DestroyUI()
    {
        if (instance != null)
        {
            GameObject.Destroy((UnityEngine.Object)instance.ItemListLayer);
            instance = null;
        }
    }

    /// <summary>
    /// Fits the bottom panels and the list's mask and collider to the UI height, with 1920 as the
    /// reference height.
    /// </summary>
    private void calcListLayerSize()
    {
        int nowHight;
        nowHight = ScreenCmd.HightUI();

        Vector3 spritePos;
        spritePos = CountBox.transform.localPosition;
        // Integer math: at height 1920 y is -1990 + 330 = -1660, and at 1620 it is -1360. The
        // detail, confirm and count panels all share this position.
        spritePos.y = -1990 - (1920 - nowHight) * -300 / 300 + 330;
        ItemDeital.transform.localPosition = spritePos;
        ConfirmLayer.transform.localPosition = spritePos;
        CountBox.transform.localPosition = spritePos;

        Transform maskSprite = ItemListLayer.transform.Find("ScrollableArea/Masks/BottomMask");
        spritePos = maskSprite.localPosition;
        // At 1920 the mask sits at -1.24, and each 300 units less height raises it by 0.3, for
        // example to -0.94 at 1620. The visible length and collider height follow that depth.
        spritePos.y = -1.24f - (1920 - nowHight) * -0.3f / 300;
        maskSprite.transform.localPosition = spritePos;

        tk2dUIScrollableArea saClass = ItemListLayer.transform.Find("ScrollableArea").GetComponent<tk2dUIScrollableArea>();
        saClass.VisibleAreaLength = Math.Abs(spritePos.y);
        BoxCollider bc = saClass.GetComponent<BoxCollider>();
        spritePos = bc.size;
        spritePos.y = saClass.VisibleAreaLength;
        bc.size = spritePos;
        spritePos = bc.center;
        // A negative half-height center makes the collider extend down from the area's origin.
        spritePos.y = bc.size.y * -0.5f;
        bc.center = spritePos;

        if (saClass.scrollBar != null)
        {
            // The bar is 0.05 shorter than the visible area, and its background uses that length
            // times 1000.
            saClass.scrollBar.scrollBarLength = saClass.VisibleAreaLength - 0.05f;
            tk2dSlicedSprite barSprite = saClass.scrollBar.transform.Find("Background").GetComponent<tk2dSlicedSprite>();
            Vector2 dimventions = barSprite.dimensions;
            dimventions.y = saClass.scrollBar.scrollBarLength * 1000;
            barSprite.dimensions = dimventions;

            bc = saClass.scrollBar.gameObject.GetComponent<BoxCollider>();
            spritePos = bc.size;
            spritePos.y = saClass.scrollBar.scrollBarLength;
            bc.size = spritePos;
            spritePos = bc.center;
            spritePos.y = bc.size.y * -0.5f;
            bc.center = spritePos;
        }
        // The bar is hidden once it has been sized.
        saClass.scrollBar.gameObject.SetActive(false);
    }

    public void Show()
    {
        AS_BackBarClass.Show(BackButton, TitleLayer);
        ItemListLayer.SetActive(true);
        ConfirmLayer.SetActive(false);
        ItemDeital.SetActive(false);
        // -580 is the lowered position of the info panel; SellItem raises it to -55.
        Vector3 spritePos = ItemInfoLayer.transform.localPosition;
        spritePos.y = -580;
        ItemInfoLayer.transform.localPosition = spritePos;
        spritePos = ItemLayerFadeInOut.transform.localPosition;
        spritePos.x = 1100;
        ItemLayerFadeInOut.transform.localPosition = spritePos;
        ItemLayerFadeInOut.MoveEffect(1100, 0, UIFadeInOut.DefSpeed, true);

        LoadItemList();
    }

    public void Hide()
    {
        TitleLayer.transform.parent = ItemListLayer.transform;
        TitleLayer.SetActive(false);
        if (!WaitFade)
        {
            WaitFade = true;
            StartCoroutine(HideEffect());
        }
    }

    private IEnumerator HideEffect()
    {
        AS_BackBarClass.Hide();
        // When the slide ends, the layer is deactivated and HideComplete is reported.
        ItemLayerFadeInOut.MoveEffect(0, -1100, UIFadeInOut.DefSpeed, true);

        do
        {
            yield return null;
        } while (ItemLayerFadeInOut.IsMoveEnd() == false);

        WaitFade = false;
        ItemListLayer.SetActive(false);
        AS_MainButtonBarClass.instance.HideComplete();
    }

    #region ButtonFun
    public void BackButton()
    {
        AS_MainButtonBarClass.instance.ToAlchemy();
    }

    public void ScrollButton()
    {
        // The sell count is the scroll value times TotalCount, truncated, with a minimum of 1, or
        // 0 when nothing is owned. A value of 0.5 with 7 owned gives 3, and a value of 0 gives 1.
        // The expense shown is that count times SellPrice.
        int iCount = (int)(CountScrollbar.Value * TotalCount);
        iCount = iCount > 0 ? iCount : 1;
        iCount = TotalCount > 0 ? iCount : 0;

        ConfirmLayer.transform.Find("Count").GetComponent<tk2dTextMesh>().text = iCount.ToString();
        ConfirmLayer.transform.Find("Expense").GetComponent<tk2dTextMesh>().text = (iCount * SellPrice).ToString();
    }

    public void SellItem(int id)
    {
        // Tapping a new item shows and fills its panels; tapping the selected item again clears
        // the selection and hides them.
        if (SelectID != id)
        {
            SelectID = id;
            ConfirmLayer.SetActive(true);
            ItemDeital.SetActive(true);
            AS_ItemDefine itemDefine = AS_ItemDataDefine.GetInstance().Find(id);
            if (itemDefine != null)
            {
                AS_ItemData itemData = AS_GlobalData.Instance.GetItemData(id);
                //ブロック判定処理
                if (itemData.count > 0)
                {
                    ConfirmLayer.transform.Find("SellButton/ButtonGraphic").GetComponent<tk2dSlicedSprite>().color = new Color(1, 1, 1, 1);
                    ConfirmLayer.transform.Find("SellButton/ButtonGraphic/Text").GetComponent<tk2dSprite>().color = new Color(1, 1, 1, 1);
                }
                else
                {
                    ConfirmLayer.transform.Find("SellButton/ButtonGraphic").GetComponent<tk2dSlicedSprite>().color = new Color(0.5f, 0.5f, 0.5f, 1);
                    ConfirmLayer.transform.Find("SellButton/ButtonGraphic/Text").GetComponent<tk2dSprite>().color = new Color(0.5f, 0.5f, 0.5f, 1);
                }
                ItemDeital.transform.Find("Count").GetComponent<tk2dTextMesh>().text = itemData.count.ToString();
                ItemDeital.transform.Find("Name").GetComponent<TextMesh>().text = ST.s(100000 + itemDefine.ID);
                ItemDeital.transform.Find("Icon/Icon").GetComponent<MS_SlotIconClass>().SetItemIcon(itemDefine.icon);
                ItemDeital.transform.Find("Dec").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.s(200000 + itemDefine.ID), 16);
                // The count and price texts reset to selling one unit.
                TotalCount = itemData.count;
                ConfirmLayer.transform.Find("Count").GetComponent<tk2dTextMesh>().text = "1";
                SellPrice = itemDefine.sellPrice;
                ConfirmLayer.transform.Find("Expense").GetComponent<tk2dTextMesh>().text = SellPrice.ToString();
            }
            // Moves the thumb back to local x 0 and sets the value to 0, matching the count of 1
            // shown.
            CountScrollbar.thumbTransform.localPosition = CountScrollbar.thumbTransform.localPosition - new Vector3(CountScrollbar.thumbTransform.localPosition.x, 0, 0);
            CountScrollbar.Value = 0;
            ItemInfoFadeInOut.MoveEffectV(-580, -55, UIFadeInOut.DefSpeed, false);
        }
        else
        {
            SelectID = 0;
			StartCoroutine (HideInfo ());
        }
    }

	private IEnumerator HideInfo()
	{
		// Only one hide runs at a time. The panels are deactivated only after the slide, so their
		// content stays visible while moving.
		if (WaitInfo == true) {
			yield break;
		} else {
			WaitInfo = true;
			ItemInfoFadeInOut.MoveEffectV(-55, -580, UIFadeInOut.DefSpeed, false);
			do {
				yield return null;
			} while (!ItemInfoFadeInOut.IsMoveEnd ());
			WaitInfo = false;
			ConfirmLayer.SetActive (false);
			ItemDeital.SetActive (false);
		}
	}

    public void BGButton()
    {
        SelectID = 0;
        // Tapping the background clears every button's highlight and hides the panels.
        for (int i = 0; i < ItemButton.Count; i++)
        {
            ItemButton[i].CloseSelect();
        }
		StartCoroutine (HideInfo ());
    }

    public void SellConfirm()
    {
        // Uses the same count rule as ScrollButton; when nothing is owned, no dialog is shown.
        SellCount = (int)(CountScrollbar.Value * TotalCount);
        if (TotalCount == 0)
        {
            return;
        }
        else
        {
            if (SellCount == 0)
                SellCount = 1;
        }
        // System message 611 is formatted with the item name read from the detail panel and the
        // count; confirming calls ClientSellItem.
        AS_MessageDialogClass.Show(string.Format(ST.sys(611) , ItemDeital.transform.Find("Name").GetComponent<TextMesh>().text , SellCount.ToString()), ClientSellItem);
    }

    public void ClientSellItem()
    {
        AS_ConnectingMsgClass.Show();
        // A new sequence number is taken only here. RedoClientSellItem resends without taking one,
        // so retries keep the same number.
        AS_Client.NewSeqNo();
        StartCoroutine(SendClientSellItem());
    }

    public void RedoClientSellItem()
    {
        StartCoroutine(SendClientSellItem());
    }

    private IEnumerator SendClientSellItem()
    {
        AS_ClientSellItem CCommand = new AS_ClientSellItem();
        // Sends SelectID and SellCount, then each frame checks for a timeout before checking for a
        // reply. A timeout hands RedoClientSellItem to the reconnect prompt.
        CCommand.Execute(SelectID, SellCount);
        do
        {
            yield return null;
            if (CCommand.IsTimeout())
            {
                AS_ConnectingMsgClass.ReConnecting(RedoClientSellItem,null);
                yield break;
            }
        } while (!CCommand.CheckReply());
        AS_ConnectingMsgClass.hide();
        // A reply that cannot be parsed is retried the same way.
        if (CCommand.ParseError())
        {
            AS_Log.Error("Parse Reply Fail");
            AS_ConnectingMsgClass.Show();
            AS_ConnectingMsgClass.ReConnecting(RedoClientSellItem,null);
            yield break;
        }
        // On success the panels hide, the list reloads with the new counts, and the selection,
        // count and scroll bar reset. On failure the server's prompt message is shown.
        if (CCommand.result)
        {
            AS_MessageClass.ShowSys(612);
            StartCoroutine(HideInfo());
            LoadItemList();
            SelectID = 0;
            SellCount = 1;
            CountScrollbar.thumbTransform.localPosition = CountScrollbar.thumbTransform.localPosition - new Vector3(CountScrollbar.thumbTransform.localPosition.x, 0, 0);
            CountScrollbar.Value = 0;
        }
        else
        {
            AS_MessageClass.Show(CCommand.promptMsg);
        }
    }
    #endregion
}
