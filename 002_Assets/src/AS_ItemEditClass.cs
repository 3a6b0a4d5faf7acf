/*
 * Runs the screen where the player assigns owned items to the battle carry slots stored in
 * AS_GlobalData.Instance.itemCarryID. CreateUI instantiates the prefab, Awake caches child objects
 * and Start loads localized sprites. Show slides the slot panel and item list in, reloads the
 * slots and rebuilds the list; Hide slides them out and then reports HideComplete. A chosen slot
 * and a chosen item are tracked separately in SelectSlot and SelectItem, and once both are set
 * ValiEquip writes the item into the slot and clears both. ItemInfo fills the info panel from the
 * current choice, and the panel rises to y 0 or drops to y -310 as the selection changes.
 */
#region namespace

using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

#endregion

public partial class AS_ItemEditClass: MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy and DestroyUI; CreateUI checks it so that at most one
    /// screen exists.
    /// </summary>
    public static AS_ItemEditClass instance;
    public GameObject ItemEditLayer;
    private GameObject TitleLayer;
    private GameObject scrollAreaObject;
    private tk2dUIScrollableArea scrollAreaClass;
    private UIFadeInOut ItemListFadeInOut;
    private GameObject SlotLayer;
    private UIFadeInOut SlotFadeInOut;
    private GameObject InfoLayer;
    private List<AS_ItemButtonClass> ItemButton = new List<AS_ItemButtonClass>();

    /// <summary>
    /// One highlight object per carry slot, found as Slot&lt;n&gt;/Select under the Equip panel.
    /// </summary>
    private GameObject[] SelectLayer = new GameObject[AS_Define.MAX_BATTLE_ITEM_LIST];
    /// <summary>
    /// Carry slot waiting for an assignment, or -1 when no slot is chosen.
    /// </summary>
    private int SelectSlot = -1;
    /// <summary>
    /// Item ID waiting for an assignment, or 0 when no item is chosen.
    /// </summary>
    private int SelectItem = 0;
    /// <summary>
    /// True only when the screen was opened through ShowFromBattle; BackButton uses it to pick
    /// where to return.
    /// </summary>
    private bool FromeBattle = false;

    /// <summary>
    /// Keeps Hide from starting a second HideEffect while one is still running.
    /// </summary>
    private bool WaitFade = false;

    tk2dSpriteCollectionData itemSpriteCollection = null;
    private tk2dSpriteCollectionData CollectionData;

    void Awake()
    {
        instance = this;
        TitleLayer = ItemEditLayer.transform.Find("Title").gameObject;
        scrollAreaObject = ItemEditLayer.transform.Find("ScrollableArea").gameObject;
        scrollAreaClass = scrollAreaObject.GetComponent<tk2dUIScrollableArea>();
        ItemListFadeInOut = scrollAreaObject.GetComponent<UIFadeInOut>();
        SlotLayer = ItemEditLayer.transform.Find("Equip").gameObject;
        SlotFadeInOut = SlotLayer.GetComponent<UIFadeInOut>();
        // Every slot highlight starts hidden.
        for (int Slot = 0; Slot < AS_Define.MAX_BATTLE_ITEM_LIST; Slot++)
        {
            SelectLayer[Slot] = SlotLayer.transform.Find("Slot" + Slot + "/Select").gameObject;
            SelectLayer[Slot].SetActive(false);
        }
        InfoLayer = ItemEditLayer.transform.Find("ItemInfo").gameObject;
        // The list's scroll bar stays hidden, although calcListLayerSize still resizes it.
        scrollAreaClass.scrollBar.gameObject.SetActive(false);
    }

    void Start()
    {
        StartCoroutine(LoadCollectionData());
    }

    private IEnumerator LoadCollectionData()
    {
        AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(ItemEditLayer, AS_Define.GetLocalizationPath() + "/UI/ItemEditTextSpriteCollection");
        // Polls once per frame until the asset bundle loader reports that it is done.
        while (!loader.Loaded)
            yield return null;
        CollectionData = loader.Data;
        // Data is read from the loader before Reset is called on it.
        loader.Reset();
        // If loading gave no collection, the title, empty-slot, equipped and count-box sprites
        // keep whatever the prefab set.
        if (CollectionData != null)
        {
            TitleLayer.GetComponent<tk2dSprite>().SetSprite(CollectionData, "title-itemarrange");
            AS_EditorSetSprite.SetSprite(SlotLayer, "Slot0/Empty", CollectionData, "item_empty");
            AS_EditorSetSprite.SetSprite(SlotLayer, "Slot1/Empty", CollectionData, "item_empty");
            AS_EditorSetSprite.SetSprite(SlotLayer, "Slot2/Empty", CollectionData, "item_empty");
            AS_EditorSetSprite.SetSprite(SlotLayer, "Slot3/Empty", CollectionData, "item_empty");
            AS_EditorSetSprite.SetSprite(SlotLayer, "Slot4/Empty", CollectionData, "item_empty");
            AS_EditorSetSprite.SetSprite(scrollAreaObject, "Content/DummyButton/Equip", CollectionData, "equipped");
            AS_EditorSetSprite.SetSprite(InfoLayer, "CountBox/Text", CollectionData, "Box_Space");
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
            // Instantiating the prefab runs this component's Awake, which sets instance, so the
            // static can be used right afterwards.
            GameObject prefab = Resources.Load("UIPrefabs/ItemEditLayer", typeof(GameObject)) as GameObject;
            GameObject uiLayer = GameObject.Instantiate(prefab) as GameObject;
            // Assigning transform.parent keeps the world position, so the prefab's local position
            // is applied again afterwards.
            uiLayer.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (UpperCenter)").transform;
            uiLayer.transform.localPosition = prefab.transform.localPosition;
            instance.calcListLayerSize();
            // The screen stays inactive until Show is called.
            uiLayer.SetActive(false);
        }
    }

    public static void DestroyUI()
    {
        if (instance != null)
        {
            // Clears instance here as well, so a later CreateUI builds a new screen.
            GameObject.Destroy((UnityEngine.Object)instance.ItemEditLayer);
            instance = null;
        }
    }

    /// <summary>
    /// Fits the list mask, scroll collider and info panels to the UI height from ScreenCmd.HightUI,
    /// with 1920 as the reference height.
    /// </summary>
    private void calcListLayerSize()
    {
        int nowHight;
        nowHight = ScreenCmd.HightUI();

        Transform maskSprite = scrollAreaObject.transform.Find("Masks/BottomMask");
        Vector3 spritePos = maskSprite.localPosition;
        // Each 300 units of height moves the mask by 0.3: at 1920 y is -0.93, at 1620 it is -0.93
        // + 0.3 = -0.63, and at 2220 it is -1.23.
        spritePos.y = -0.93f - (1920 - nowHight) * -0.3f / 300;
        maskSprite.transform.localPosition = spritePos;

        // The visible length equals the mask depth, for example 0.63 at height 1620, and the
        // collider is then made that tall.
        scrollAreaClass.VisibleAreaLength = Math.Abs(spritePos.y);
        BoxCollider bc = scrollAreaClass.GetComponent<BoxCollider>();
        spritePos = bc.size;
        spritePos.y = scrollAreaClass.VisibleAreaLength;
        bc.size = spritePos;
        spritePos = bc.center;
        // A center at minus half the height makes the collider reach down from the area's origin
        // to the mask.
        spritePos.y = bc.size.y * -0.5f;
        bc.center = spritePos;

        maskSprite = InfoLayer.transform.Find("CountBox");
        spritePos = maskSprite.localPosition;
        // Integer math that divides exactly because the product is a multiple of 300: at 1920 y is
        // -1970 + 330 = -1640, and at 1620 it is -1340.
        spritePos.y = -1970 - (1920 - nowHight) * -300 / 300 + 330;
        maskSprite.localPosition = spritePos;
        maskSprite = InfoLayer.transform.Find("BGFrame");
        // BGFrame takes the same position as CountBox.
        maskSprite.localPosition = spritePos;

        spritePos = InfoLayer.transform.localPosition;
        // -310 is the lowered position of the info panel; it rises to 0 when there is something to
        // show.
        spritePos.y = -310;
        InfoLayer.transform.localPosition = spritePos;

        //Scroll
        if (scrollAreaClass.scrollBar != null)
        {
            // The bar is 0.05 shorter than the visible area. Its background sprite uses that
            // length times 1000, and its collider is sized and anchored the same way as the
            // area's.
            scrollAreaClass.scrollBar.scrollBarLength = scrollAreaClass.VisibleAreaLength - 0.05f;
            tk2dSlicedSprite barSprite = scrollAreaClass.scrollBar.transform.Find("Background").GetComponent<tk2dSlicedSprite>();
            spritePos = barSprite.dimensions;
            spritePos.y = scrollAreaClass.scrollBar.scrollBarLength * 1000;
            barSprite.dimensions = spritePos;

            bc = scrollAreaClass.scrollBar.gameObject.GetComponent<BoxCollider>();
            spritePos = bc.size;
            spritePos.y = scrollAreaClass.scrollBar.scrollBarLength;
            bc.size = spritePos;
            spritePos = bc.center;
            spritePos.y = bc.size.y * -0.5f;
            bc.center = spritePos;
        }
    }

    public void Show()
    {
        // Every opening starts as a non-battle visit with nothing selected.
        FromeBattle = false;
        AS_TopBarClass.instance.Show();
        AS_BackBarClass.Show(BackButton, TitleLayer);
        ItemEditLayer.SetActive(true);
        SelectSlot = -1;
        SelectItem = 0;
        // The panels are placed off screen first so the slide starts from there: the slot panel
        // moves from x 1100 to 0 and the list from -1600 to -500.
        Vector3 spritePos = SlotFadeInOut.transform.localPosition;
        spritePos.x = 1100;
        SlotFadeInOut.transform.localPosition = spritePos;
        spritePos = ItemListFadeInOut.transform.localPosition;
        spritePos.x = -1600;
        ItemListFadeInOut.transform.localPosition = spritePos;
        SlotFadeInOut.MoveEffect(1100, 0, UIFadeInOut.DefSpeed, true);
        ItemListFadeInOut.MoveEffect(-1600, -500, UIFadeInOut.DefSpeed, true);

        // Clears the highlights and redraws five slots from the current carry IDs, then rebuilds
        // the item list.
        for (int Slot = 0; Slot < 5; Slot++)
        {
            SelectLayer[Slot].SetActive(false);
            LoadSlot(Slot);
        }
        BuildList();
    }

    public void ShowFromBattle()
    {
        // Show clears FromeBattle, so the flag must be set after Show returns.
        Show();
        FromeBattle = true;

    }

    public void Hide()
    {
        // Takes the title back under ItemEditLayer after Show handed it to AS_BackBarClass, then
        // hides it.
        TitleLayer.transform.parent = ItemEditLayer.transform;
        TitleLayer.SetActive(false);
        AS_BackBarClass.Hide();
        // A second Hide during the slide only repeats the title and back bar steps.
        if (!WaitFade)
        {
            WaitFade = true;
            StartCoroutine(HideEffect());
        }
    }

    private IEnumerator HideEffect()
    {
        // Both panels travel 1100 units at the same speed, so waiting on the slot panel alone also
        // covers the list.
        SlotFadeInOut.MoveEffect(0, -1100, UIFadeInOut.DefSpeed, true);
        ItemListFadeInOut.MoveEffect(-500, -1600, UIFadeInOut.DefSpeed, true);

        // The info panel is lowered here only if it is fully raised.
        if (InfoLayer.transform.localPosition.y == 0)
            InfoLayer.GetComponent<UIFadeInOut>().MoveEffectV(0, -310, UIFadeInOut.DefSpeed, false);

        do
        {
            yield return null;
        } while (SlotFadeInOut.IsMoveEnd() == false);

        // The flag is reset before notifying, so a later Hide can run again.
        WaitFade = false;
        ItemEditLayer.SetActive(false);
        AS_MainButtonBarClass.instance.HideComplete();
    }

    #region ButtonFun
    public void BackButton()
    {
        // Returns to battle party setup when the screen was opened from battle, and to alchemy
        // otherwise.
        if (FromeBattle)
        {
            AS_MainButtonBarClass.instance.ToBattleParty();
        }
        else
        {
            AS_MainButtonBarClass.instance.ToAlchemy();
        }
    }

    #endregion

    /// <summary>
    /// A slot is drawn as filled only when its carry ID is positive, the ID has an item definition
    /// and the owned count is above zero; in every other case it shows the empty graphic and a
    /// blank name.
    /// </summary>
    private void LoadSlot(int slot)
    {
        Transform slotParent = SlotLayer.transform.Find("Slot" + slot);
        Transform itemLayer = slotParent.Find("ButtonGraphic");
        bool bEmpty = true;

        if (AS_GlobalData.Instance.itemCarryID[slot] > 0)
        {
            AS_ItemDefine itemDefine = AS_ItemDataDefine.GetInstance().Find(AS_GlobalData.Instance.itemCarryID[slot]);
            if (itemDefine != null)
            {
                AS_ItemData itemData = AS_GlobalData.Instance.GetItemData(AS_GlobalData.Instance.itemCarryID[slot]);
                if (itemData.count > 0)
                {
                    bEmpty = false;
                    itemLayer.gameObject.SetActive(true);
                    slotParent.Find("Empty").gameObject.SetActive(false);
                    TextMesh nameMesh = slotParent.Find("Name").GetComponent<TextMesh>();
                    // Katakana localization leaves the slot name blank; other languages use text
                    // key 100000 + item ID.
                    switch (AS_ProjectSetting.Instance.localization)
                    {
                        case AS_Localization.kJP_Katakana:
                            nameMesh.text = "";
                            break;
                        default:
                            nameMesh.text = ST.s(100000 + itemDefine.ID);
                            break;
                    }
                    //Icon
                    itemLayer.Find("Icon/Icon").GetComponent<MS_SlotIconClass>().SetItemIcon(itemDefine.icon);
                    //Count
                    tk2dTextMesh countMesh = itemLayer.Find("Count").GetComponent<tk2dTextMesh>();
                    // The count shown is capped at maxCarry: owning 12 with maxCarry 9 shows 9.
                    if (itemData.count > itemDefine.maxCarry)
                    {
                        countMesh.text = itemDefine.maxCarry.ToString();
                    }
                    else
                    {
                        countMesh.text = itemData.count.ToString();
                    }
                    if (itemData.count == 0)
                    {
                        countMesh.color = new Color(1, 0.3f, 0.3f);
                        nameMesh.color = new Color(1, 0.3f, 0.3f);
                    }
                    else
                    {
                        countMesh.color = new Color(1, 1, 1);
                        nameMesh.color = new Color(1, 1, 1);
                    }
                }
            }
        }
        if (bEmpty)
        {
            itemLayer.gameObject.SetActive(false);
            slotParent.Find("Empty").gameObject.SetActive(true);
            slotParent.Find("Name").GetComponent<TextMesh>().text = "";
        }
    }

    /// <summary>
    /// Handles a slot tap according to the current state. Tapping the selected slot again deselects
    /// it, tapping with no slot selected selects it, and tapping another slot while one is selected
    /// swaps their items.
    /// </summary>
    private void SlotSelect(int slot)
    {
        if (SelectSlot == slot)
        {
            SelectLayer[slot].SetActive(false);
            SelectSlot = -1;
            ItemInfo();
            // The panel is lowered only if it is not already at -310.
            if (InfoLayer.transform.localPosition.y > -310)
            {
                InfoLayer.GetComponent<UIFadeInOut>().MoveEffectV(0, -310, UIFadeInOut.DefSpeed, false);
            }
        }
        else if (SelectSlot == -1)
        {
            SelectLayer[slot].SetActive(true);
            SelectSlot = slot;
            // If an item was already picked, ValiEquip assigns it to this slot and clears both
            // selections.
            ValiEquip();
            ItemInfo();
            // Both selections being cleared means the assignment happened. ItemInfo has then
            // blanked the panel, so ItemInfoHide finds the icon inactive and lowers the panel at
            // once.
            if ((SelectSlot < 0) && (SelectItem <= 0))
            {
                // Started by name so that ItemInfo's StopCoroutine("ItemInfoHide") can cancel it,
                // because Unity stops by name only coroutines that were started by name.
                StartCoroutine("ItemInfoHide");
            }
            else
            {
                // The panel rises only when the slot holds an owned item, the same rule ItemInfo
                // uses.
                if (AS_GlobalData.Instance.GetItemData(AS_GlobalData.Instance.itemCarryID[SelectSlot]).count > 0)
                    InfoLayer.GetComponent<UIFadeInOut>().MoveEffectV(-310, 0, UIFadeInOut.DefSpeed, false);
            }
        }
        else
        {
            SelectLayer[SelectSlot].SetActive(false);
            SelectLayer[slot].SetActive(false);

            // Swap example: with slot 1 holding A and slot 3 holding B, selecting 1 and then 3
            // leaves slot 1 with B and slot 3 with A.
            int temp;
            temp = AS_GlobalData.Instance.itemCarryID[slot];
            AS_GlobalData.Instance.itemCarryID[slot] = AS_GlobalData.Instance.itemCarryID[SelectSlot];
            AS_GlobalData.Instance.itemCarryID[SelectSlot] = temp;
            LoadSlot(SelectSlot);
            LoadSlot(slot);

            SelectSlot = -1;
            ItemInfo();
            if (InfoLayer.transform.localPosition.y > -310)
            {
                StartCoroutine("ItemInfoHide");
            }
        }
    }

    public void SlotSelect0()
    {
        SlotSelect(0);
    }

    public void SlotSelect1()
    {
        SlotSelect(1);
    }

    public void SlotSelect2()
    {
        SlotSelect(2);
    }

    public void SlotSelect3()
    {
        SlotSelect(3);
    }

    public void SlotSelect4()
    {
        SlotSelect(4);
    }

    /// <summary>
    /// Called with an item ID from the list. The same ID toggles the selection off, a different ID
    /// replaces the current one, and a first pick may complete an assignment to a waiting slot.
    /// </summary>
    public void SelectCallback(int id)
    {
        if (SelectItem == id)
        {
            SelectItem = 0;
            ItemInfo();
            InfoLayer.GetComponent<UIFadeInOut>().MoveEffectV(0, -310, UIFadeInOut.DefSpeed, false);
        }
        else if (SelectItem > 0)
        {
            // Closes the highlight on the previously picked button before switching.
            for (int i = 0; i < ItemButton.Count; i++)
            {
                if (ItemButton[i].GetItemID() == SelectItem)
                {
                    ItemButton[i].CloseSelect();
                    break;
                }
            }
            SelectItem = id;
            ItemInfo();
            InfoLayer.GetComponent<UIFadeInOut>().MoveEffectV(-310, 0, UIFadeInOut.DefSpeed, false);
        }
        else
        {
            SelectItem = id;
            // If a slot is waiting, this pick is assigned to it immediately.
            ValiEquip();
            ItemInfo();
            if ((SelectSlot < 0) && (SelectItem <= 0))
            {
                StartCoroutine("ItemInfoHide");
            }
            else
            {
                InfoLayer.GetComponent<UIFadeInOut>().MoveEffectV(-310, 0, UIFadeInOut.DefSpeed, false);
            }
        }
    }

    /// <summary>
    /// Acts only when both a slot and an item are chosen.
    /// </summary>
    private void ValiEquip()
    {
        if ((SelectSlot >= 0) && (SelectItem > 0))
        {
            // Keeps each item in at most one slot: a slot that already holds the item receives the
            // target slot's old item. With slot 0 holding A and slot 2 holding B, assigning A to
            // slot 2 leaves slot 0 with B and slot 2 with A.
            for (int i = 0; i < AS_Define.MAX_BATTLE_ITEM_LIST; i++)
            {
                if ((i != SelectSlot) && (AS_GlobalData.Instance.itemCarryID[i] == SelectItem))
                {
                    AS_GlobalData.Instance.itemCarryID[i] = AS_GlobalData.Instance.itemCarryID[SelectSlot];
                    LoadSlot(i);
                }
            }
            AS_GlobalData.Instance.itemCarryID[SelectSlot] = SelectItem;
            // Each list button is then marked equipped exactly when its ID appears in some carry
            // slot.
            for (int i = 0; i < ItemButton.Count; i++)
            {
                ItemButton[i].SetEquip(false);
                for (int j = 0; j < AS_Define.MAX_BATTLE_ITEM_LIST; j++)
                {
                    if (ItemButton[i].GetItemID() == AS_GlobalData.Instance.itemCarryID[j])
                    {
                        ItemButton[i].SetEquip(true);
                        break;
                    }
                }
            }

            // Clears the slot highlight and the button highlight, redraws the slot, then resets
            // both selections.
            SelectLayer[SelectSlot].SetActive(false);
            for (int i = 0; i < ItemButton.Count; i++)
            {
                if (ItemButton[i].GetItemID() == SelectItem)
                {
                    ItemButton[i].CloseSelect();
                    break;
                }
            }
            LoadSlot(SelectSlot);
            SelectSlot = -1;
            SelectItem = 0;
        }
    }

    /// <summary>
    /// Fills the info panel. A picked item takes priority over the selected slot's item, and a
    /// slot's item counts only when it is owned.
    /// </summary>
    private void ItemInfo()
    {
        // Cancels any pending timed hide, because the panel's content is about to change.
        StopCoroutine("ItemInfoHide");

        int ItemID = 0;
        if (SelectSlot >= 0)
        {
            if (AS_GlobalData.Instance.GetItemData(AS_GlobalData.Instance.itemCarryID[SelectSlot]).count > 0)
                ItemID = AS_GlobalData.Instance.itemCarryID[SelectSlot];
        }
        if (SelectItem > 0)
            ItemID = SelectItem;
        GameObject ItemLayer = InfoLayer.transform.Find("BGFrame").gameObject;
        // ID 0 blanks every field and hides the icon, which ItemInfoHide reads as an empty panel.
        if (ItemID != 0)
        {
            AS_ItemDefine itemDefine = AS_ItemDataDefine.GetInstance().Find(ItemID);
            if (itemDefine != null)
            {
                AS_ItemData itemData = AS_GlobalData.Instance.GetItemData(ItemID);
                ItemLayer.transform.Find("Count").GetComponent<tk2dTextMesh>().text = itemData.count.ToString();
                ItemLayer.transform.Find("Name").GetComponent<TextMesh>().text = ST.s(100000 + itemDefine.ID);
                ItemLayer.transform.Find("Icon").gameObject.SetActive(true);
                ItemLayer.transform.Find("Icon/Icon").GetComponent<MS_SlotIconClass>().SetItemIcon(itemDefine.icon);
                // The description uses text key 200000 + item ID, alongside the 100000 + ID name
                // key.
                ItemLayer.transform.Find("Dec").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.s(200000 + itemDefine.ID), 17);
            }
        }
        else
        {
            ItemLayer.transform.Find("Count").GetComponent<tk2dTextMesh>().text = "";
            ItemLayer.transform.Find("Name").GetComponent<TextMesh>().text = "";
            ItemLayer.transform.Find("Icon").gameObject.SetActive(false);
            ItemLayer.transform.Find("Dec").GetComponent<TextMesh>().text = "";
        }
    }

    /// <summary>
    /// Waits up to 2.5 seconds while the panel shows an item, or stops waiting as soon as the icon
    /// is hidden, then lowers the panel from 0 to -310.
    /// </summary>
    private IEnumerator ItemInfoHide()
    {
        GameObject ItemLayer = InfoLayer.transform.Find("BGFrame/Icon").gameObject;
        float time = 2.5f;
        do
        {
            time -= Time.deltaTime;
            if (ItemLayer.activeSelf == false)
                break;
            yield return null;
        } while (time > 0);
        InfoLayer.GetComponent<UIFadeInOut>().MoveEffectV(0, -310, UIFadeInOut.DefSpeed, false);
    }
}
