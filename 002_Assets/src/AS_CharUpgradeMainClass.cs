/*
 * Drives the character upgrade screen: the player picks one target character, picks material
 * characters for the slots, previews the gain and cost, and then sends the upgrade request. Awake
 * caches every UI node under CharUpgradeLayer. Control passes back and forth with
 * AS_CharacterListUpgradeClass: Show and BackButton put the list into single-select mode with
 * UIDSelectCallBack, and SlotButton puts it into multi-select mode with UIDMultiSelectCallBack.
 * The chosen UIDs live in AS_GlobalData (CharUIDSelect for the target, CharUIDsSelect for the
 * material slots), and LoadInfo, the preview, ExecuteCharUpgrade and SendClientCharUpgrade all
 * read them from there. After a successful reply, AS_CharEffectUpgradeClass plays the result and
 * then calls EffectCallBack, which redraws the target and clears the slots.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TextureLoaderClass = AS_AssetsBundleLoaderClass;

/// <summary>
/// Works as a scene singleton: Awake sets Instance, and both OnDestroy and DestroyUI clear it.
/// CreateUI uses Instance to decide whether the prefab still has to be created.
/// </summary>
public class AS_CharUpgradeMainClass : MonoBehaviour
{
    /// <summary>
    /// Star_0..Star_7. LoadInfo shows the first CharDefine.rare of them and hides the rest.
    /// </summary>
    private GameObject[] Star = new GameObject[8];
    /// <summary>
    /// These four arrays share one stat index: 0 HP, 1 ATK, 2 DEF, 3 the fourth stat (node "Rej",
    /// filled from HEL). Within each array, SyncRateEffect fades all four entries together as one
    /// row.
    /// </summary>
    private tk2dTextMesh[] TextMeshValue = new tk2dTextMesh[4];
    private tk2dTextMesh[] TextMeshSync = new tk2dTextMesh[4];
    private tk2dTextMesh[] TextMeshSync2 = new tk2dTextMesh[4];
    private tk2dTextMesh[] TextMeshBreak = new tk2dTextMesh[4];
    /// <summary>
    /// The three slot arrays run parallel to AS_GlobalData.CharUIDsSelect: the entries at index i
    /// draw the material in slot i, and the length is MAX_SELECT * 2 everywhere.
    /// </summary>
    private tk2dSprite[] SpriteStuffElement = new tk2dSprite[AS_Define.MAX_SELECT * 2];
    private MeshRenderer[] MeshIcon = new MeshRenderer[AS_Define.MAX_SELECT * 2];
    private tk2dTextMesh[] TextMeshStuffLevel = new tk2dTextMesh[AS_Define.MAX_SELECT * 2];
    public GameObject CharUpgradeLayer;
    public bool isDebug = false;
    private GameObject TitleLayer;
    private AS_CharacterListUpgradeClass CharListMain;
    private tk2dSprite SpriteElement;
    private TextMesh TextMeshName;
    private TextMesh TextMeshNameShd;
    private tk2dSprite SpriteType;
    private UIFadeInOut InfoFadeInOut;
    private TextMesh TextMeshSkName;
    private tk2dTextMesh TextMeshSkLevel;
    private tk2dTextMesh TextMeshSkPoint;
    private MeshRenderer CharCutin;
    private TextureLoaderClass Loader;
    private tk2dTextMesh TextMeshLevel;
    private tk2dTextMesh TextMeshLevelNext;
    private tk2dTextMesh TextMeshExp;
    private GameObject ExpNextTextSprite;
    private GameObject ExpBarCover;
    /// <summary>
    /// Both exp strings are cached by RefreshExpDetails, so UpdateExpTextByStyle can switch the
    /// display style without asking the exp table again.
    /// </summary>
    private string expPortionStr;
    private string expRemainStr;
    private UIFadeInOut StuffFadeInOut;
    private UIFadeInOut PayFadeInOut;
    private tk2dTextMesh TextMeshExpense;
    private tk2dTextMesh TextMeshGetExp;
    /// <summary>
    /// Indexed directly by (int)element1, so element values must lie between 0 and 5.
    /// </summary>
    private string[] iconElement = new string[] { "ele_light", "ele_fire", "ele_water", "ele_wind", "ele_light", "ele_dark" };
    /// <summary>
    /// Cost of the current material selection, computed in UIDMultiSelectCallBack.
    /// ExecuteCharUpgrade checks it against the player's money before sending.
    /// </summary>
    private int TotalExpense;
    /// <summary>
    /// Bonus sums taken from the selected materials that qualify (see UIDMultiSelectCallBack).
    /// updateSyncData adds them to the target's own bonuses for the preview. LoadInfo and
    /// EffectCallBack reset them to zero.
    /// </summary>
    private int totalAddAtk = 0;
    private int totalAddDef = 0;
    private int totalAddHP = 0;
    private int totalAddHel = 0;
    private int totalAddAtk2 = 0;
    private int totalAddDef2 = 0;
    private int totalAddHP2 = 0;
    private int totalAddHel2 = 0;
    /// <summary>
    /// Extra break points the current materials would add, on top of the target's breakMaxSync.
    /// </summary>
    private int curSyncRate;
    /// <summary>
    /// Set while HideEffect is sliding the panels out, so that a second Hide call during the
    /// animation does nothing.
    /// </summary>
    private bool WaitFadeOut = false;
    public static AS_CharUpgradeMainClass Instance;

    private void Awake()
    {
        // Set in Awake rather than Start, because CreateUI checks Instance right after
        // instantiating the prefab.
        Instance = this;
        // need other class before Start
        CharListMain = AS_CharacterListUpgradeClass.instance;

        // The same title object is handed to the list class. Hide and HideEffect later re-parent
        // it under CharUpgradeLayer, so it deactivates and is destroyed along with the layer.
        CharListMain.TitleLayer = TitleLayer = CharUpgradeLayer.transform.Find("Title").gameObject;

        Transform tf = CharUpgradeLayer.transform.Find("Info");
        InfoFadeInOut = tf.GetComponent<UIFadeInOut>();
        SpriteElement = tf.Find("Element").GetComponent<tk2dSprite>();
        // use TextMesh for auto-switch for different language
        TextMeshName = tf.Find("Name").GetComponent<TextMesh>();
        TextMeshNameShd = tf.Find("NameShd").GetComponent<TextMesh>();
        for (int i = 0; i < 8; i++)
        {
            Star[i] = tf.Find("Star").Find("Star_" + i).gameObject;
        }

        SpriteType = tf.Find("Type").GetComponent<tk2dSprite>();

        TextMeshSkName = tf.Find("SkillName").GetComponent<TextMesh>();
        TextMeshSkLevel = tf.Find("SkillLevel").GetComponent<tk2dTextMesh>();
        TextMeshSkPoint = tf.Find("SkillPoint").GetComponent<tk2dTextMesh>();
        Transform tfCutIn = tf.Find("CutIn");
        CharCutin = tfCutIn.GetComponent<MeshRenderer>();
        Loader = tfCutIn.gameObject.GetComponent<TextureLoaderClass>();

        TextMeshValue[0] = tf.Find("Hp").GetComponent<tk2dTextMesh>();
        TextMeshValue[1] = tf.Find("Atk").GetComponent<tk2dTextMesh>();
        TextMeshValue[2] = tf.Find("Def").GetComponent<tk2dTextMesh>();
        TextMeshValue[3] = tf.Find("Rej").GetComponent<tk2dTextMesh>();
        TextMeshSync[0] = tf.Find("SyncRateHp").GetComponent<tk2dTextMesh>();
        TextMeshSync2[0] = tf.Find("SyncRateHp2").GetComponent<tk2dTextMesh>();
        TextMeshSync[1] = tf.Find("SyncRateAtk").GetComponent<tk2dTextMesh>();
        TextMeshSync2[1] = tf.Find("SyncRateAtk2").GetComponent<tk2dTextMesh>();
        TextMeshSync[2] = tf.Find("SyncRateDef").GetComponent<tk2dTextMesh>();
        TextMeshSync2[2] = tf.Find("SyncRateDef2").GetComponent<tk2dTextMesh>();
        TextMeshSync[3] = tf.Find("SyncRateRej").GetComponent<tk2dTextMesh>();
        TextMeshSync2[3] = tf.Find("SyncRateRej2").GetComponent<tk2dTextMesh>();
        TextMeshBreak[0] = tf.Find("BreakHp").GetComponent<tk2dTextMesh>();
        TextMeshBreak[1] = tf.Find("BreakAtk").GetComponent<tk2dTextMesh>();
        TextMeshBreak[2] = tf.Find("BreakDef").GetComponent<tk2dTextMesh>();
        TextMeshBreak[3] = tf.Find("BreakRej").GetComponent<tk2dTextMesh>();

        TextMeshLevel = tf.Find("Level").GetComponent<tk2dTextMesh>();
        TextMeshLevelNext = tf.Find("LevelNext").GetComponent<tk2dTextMesh>();
        TextMeshExp = tf.Find("Exp").GetComponent<tk2dTextMesh>();
        ExpNextTextSprite = tf.Find("TypeExp").gameObject;
        ExpBarCover = tf.Find("ExpBarCover").gameObject;

        // The sync-rate panel stays hidden for the whole lifetime of the screen when the global
        // flag is off. LoadInfo and UIDMultiSelectCallBack check the same flag before touching it.
        tf.transform.Find("SyncRateBG").gameObject.SetActive(AS_GlobalData.Instance.syncRateUIEnabled);

        Transform tf2 = CharUpgradeLayer.transform.Find("Slot");
        StuffFadeInOut = tf2.GetComponent<UIFadeInOut>();
        for (int i = 0; i < AS_Define.MAX_SELECT * 2; i++)
        {
            SpriteStuffElement[i] = tf2.Find("Cover" + i).GetComponent<tk2dSprite>();
            MeshIcon[i] = tf2.Find("Icon" + i).GetComponent<MeshRenderer>();
            // Gives each icon its own material instance, since Renderer.material instantiates it.
            // This allows each slot to receive a different texture later.
            MeshIcon[i].GetComponent<Renderer>().material.shader = Shader.Find("Unlit Texture Alpha Blended");
            TextMeshStuffLevel[i] = tf2.Find("Level" + i).GetComponent<tk2dTextMesh>();
        }

        Transform tf3 = CharUpgradeLayer.transform.Find("Pay");
        PayFadeInOut = tf3.GetComponent<UIFadeInOut>();
        TextMeshExpense = tf3.Find("Expense").GetComponent<tk2dTextMesh>();
        TextMeshGetExp = tf3.Find("GetExp").GetComponent<tk2dTextMesh>();

        // Allocates a fresh slot array each time the screen is created. Show, BackButton and the
        // callbacks index it from 0 to MAX_SELECT * 2 - 1.
        AS_GlobalData.Instance.CharUIDsSelect = new int[AS_Define.MAX_SELECT * 2];
    }

    private void Start()
    {
        StartCoroutine(LoadCollectionData());
    }

    IEnumerator LoadCollectionData()
    {
        // The list class loads its sprite collection on its own schedule, so the labels are only
        // re-skinned once CollectionData exists. Until then the coroutine yields every frame.
        while (CharListMain == null || CharListMain.CollectionData == null)
        {
            yield return null;
        }

        Transform tf = CharUpgradeLayer.transform.Find("Info");
        AS_EditorSetSprite.SetSprite(tf, "TextType1", CharListMain.CollectionData, "text_hp");
        AS_EditorSetSprite.SetSprite(tf, "TextType2", CharListMain.CollectionData, "text_atk");
        AS_EditorSetSprite.SetSprite(tf, "TextType3", CharListMain.CollectionData, "text_hel");
        AS_EditorSetSprite.SetSprite(tf, "TextType4", CharListMain.CollectionData, "text_def");
        AS_EditorSetSprite.SetSprite(tf, "SkillType", CharListMain.CollectionData, "Title_UniqueSk");
        AS_EditorSetSprite.SetSprite(tf, "SyncRateBG/Text", CharListMain.CollectionData, "text_synchronism");
        AS_EditorSetSprite.SetSprite(CharUpgradeLayer, "Pay/BasicButton/ButtonGraphic/Sprite", CharListMain.CollectionData, "StartUpgade");
        AS_EditorSetSprite.SetSprite(CharUpgradeLayer, "Pay/Text1", CharListMain.CollectionData, "EXPGet");
        AS_EditorSetSprite.SetSprite(CharUpgradeLayer, "Pay/Text2", CharListMain.CollectionData, "Expense");
    }

    void OnDestroy()
    {
        // Releases whatever the cut-in loader still holds before the singleton reference is
        // dropped.
        Loader.Reset();
        Instance = null;
    }

    public static void CreateUI()
    {
        // Creates the list UI first, because Awake on this prefab reads
        // AS_CharacterListUpgradeClass.instance.
        AS_CharacterListUpgradeClass.CreateUI();
        if (Instance == null)
        {
            GameObject Prefab = Resources.Load("UIPrefabs/CharUpgradeLayer", typeof(GameObject)) as GameObject;
            GameObject cls = (GameObject)GameObject.Instantiate(Prefab);
            // Assigning transform.parent keeps the world position, so the next line restores the
            // prefab's own local offset under the anchor.
            cls.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
            cls.transform.localPosition = Prefab.transform.localPosition;
            // The screen starts hidden. Show and the callbacks decide when CharUpgradeLayer is
            // made visible.
            cls.SetActive(false);
        }
    }

    public static void DestroyUI()
    {
        if (Instance != null)
        {
            // Destroys the layer and clears the singleton, then tears down the list UI. This is
            // the reverse of the order CreateUI uses.
            GameObject.Destroy(Instance.CharUpgradeLayer);
            Instance = null;
        }
        AS_CharacterListUpgradeClass.DestroyUI();
    }

    public void Show()
    {
        // Entry point from outside. It clears any stale fade guard and every selection, so the
        // screen always opens on the character list with no target and empty slots.
        WaitFadeOut = false;
        AS_GlobalData.Instance.CharUIDSelect = 0;
        for (int i = 0; i < AS_Define.MAX_SELECT * 2; i++)
        {
            AS_GlobalData.Instance.CharUIDsSelect[i] = 0;
        }
        TextMeshExpense.text = "0";
        TextMeshGetExp.text = "0";

        // Shows the title without a back callback. The list is then shown in single-select mode,
        // and its choice arrives in UIDSelectCallBack.
        AS_BackBarClass.Show(TitleLayer);
        CharListMain.Mode(false, UIDSelectCallBack);
        CharUpgradeLayer.SetActive(false);
        AS_TutorialClass.Upgrade(0);
    }

    public void Hide()
    {
        // When the upgrade panel is visible, its slide-out animation runs first. When only the
        // list is visible, the title is moved back under the layer and the list hides itself
        // directly.
        if (CharUpgradeLayer.activeSelf)
        {
            if (WaitFadeOut)
            {
                return;
            }

            WaitFadeOut = true;
            StartCoroutine(HideEffect());
        }
        else
        {
            TitleLayer.transform.parent = CharUpgradeLayer.transform;
            CharListMain.Hide();
        }
    }

    IEnumerator HideEffect()
    {
        AS_BackBarClass.Hide();
        // The info panel slides off to the left and the pay and slot panels slide off to the
        // right, each over 1100 units.
        InfoFadeInOut.MoveEffect(0, -1100, UIFadeInOut.DefSpeed, false);
        PayFadeInOut.MoveEffect(0, 1100, UIFadeInOut.DefSpeed, false);
        StuffFadeInOut.MoveEffect(0, 1100, UIFadeInOut.DefSpeed, false);

        // Only the info panel's move is awaited. All three panels use DefSpeed and the same
        // distance, so they finish together.
        while (!InfoFadeInOut.IsMoveEnd())
        {
            yield return null;
        }

        // The title returns under CharUpgradeLayer before the layer is deactivated, so it goes
        // inactive with it. Only then is the main button bar told that hiding has finished.
        TitleLayer.transform.parent = CharUpgradeLayer.transform;
        CharUpgradeLayer.SetActive(false);
        WaitFadeOut = false;

        AS_MainButtonBarClass.instance.HideComplete();
    }

    private void LoadInfo(int UID)
    {
        // Fills the info panel for one character. If the UID or its definition is missing, it logs
        // and returns, leaving the previous content on screen.
        AS_CharData CharData = AS_GlobalData.Instance.FindCharByUID(UID);
        if(CharData == null) 
        {
            AS_Log.Log("no find Char UID" + UID);
            return; 
        }

        AS_CharacterDefine CharDefine = AS_CharacterTable.Instance.GetCharDefine(CharData.ID);
        if (CharDefine == null) 
        {
            AS_Log.Log("no find Char Define " + CharData.ID);
            return; 
        }

        // display name

        switch (AS_ProjectSetting.Instance.localization)
        {
            case AS_Localization.JP:
                // Japanese names use a smaller font and tighter spacing and are wrapped by
                // LimitMultiLine with the value 12. The name and its shadow always receive
                // identical text.
                TextMeshName.characterSize = TextMeshNameShd.characterSize = 8;
                TextMeshName.lineSpacing = TextMeshNameShd.lineSpacing = 0.75F;
                string str = StringCommand.LimitMultiLine(ST.s(600000 + CharData.ID), 12);
                TextMeshName.text = TextMeshNameShd.text = str;
                break;
            default:
                TextMeshNameShd.text = TextMeshName.text = ST.s(600000 + CharData.ID);

                break;
        }

        // display element and star
        SpriteElement.SetSprite(iconElement[(int)CharDefine.element1]);
        // Example: rare 5 shows Star_0 to Star_4 and hides Star_5 to Star_7. Any value of 8 or
        // more shows all eight stars.
        for (int i = 0; i < 8; i++)
        {
            Star[i].SetActive(i < CharDefine.rare);
        }

        // display skill
        string sMessage = "";
        // Skill names are keyed by skill ID + 1000000. On a miss, TryGetValue sets the string to
        // null, so the label shows nothing.
        AS_StringTable.Instance.stringMap.TryGetValue(CharDefine.skill + 1000000, out sMessage);
        TextMeshSkName.text = sMessage;

        // Characters with SP 0 or less have both skill labels hidden, although the texts are still
        // written.
        TextMeshSkLevel.text = (CharData.skillLevel >= CharDefine.maxSkillLevel) ? "MAX" : CharData.skillLevel + "/" + CharDefine.maxSkillLevel;
        TextMeshSkLevel.gameObject.SetActive(CharDefine.SP > 0);

        // Remaining skill points are SP minus the levels already gained above 1. For example, SP 5
        // at skill level 3 shows "3".
        TextMeshSkPoint.text = (CharDefine.SP - (CharData.skillLevel - 1)).ToString();
        TextMeshSkPoint.gameObject.SetActive(CharDefine.SP > 0);

        // display cut in
        if (CharCutin != null)
        {
            // The object is activated but its renderer stays off until LoadCuteIn has assigned the
            // new texture, so the previous face is never shown.
            CharCutin.gameObject.SetActive(true);
            CharCutin.enabled = false;
        }

        StartCoroutine(LoadCuteIn(CharData.ID));

        // display element type
        SpriteType.SetSprite("Icon_Type" + (int)(CharDefine.type1));

        // display level
        TextMeshLevelNext.gameObject.SetActive(false);
        // The level preview is hidden here and only comes back in UIDMultiSelectCallBack, once the
        // materials give exp. The current level shows "cur/max", or "MAX" once it reaches
        // maxLevel.
        if (CharData.level < CharDefine.maxLevel)
        {
            TextMeshLevel.text = CharData.level + "/" + CharDefine.maxLevel;
        }
        else
        {
            TextMeshLevel.text = "MAX";
        }

        // exp
        RefreshExpDetails(CharData.level, CharDefine.maxLevel, CharDefine.expTableID, CharData.exp);

        // The stat array is indexed directly by the current level, so the level table must hold an
        // entry at that index.
        var lvlTbl = AS_LevelTable.Instance.GetLevelTable(CharData.ID);
        AS_LevelStat levelValue = lvlTbl.stat[CharData.level];

        TextMeshValue[0].text = levelValue.HP.ToString();
        TextMeshValue[1].text = levelValue.ATK.ToString();
        TextMeshValue[2].text = levelValue.DEF.ToString();
        TextMeshValue[3].text = levelValue.HEL.ToString();

        if (AS_GlobalData.Instance.syncRateUIEnabled)
        {
            AS_SyncRateDefine syncRate = AS_SyncRateTable.instance.Find(CharData.ID);
            Transform tf = CharUpgradeLayer.transform.Find("Info/SyncRateBG");
            // Up to five break points use full-width cells spaced 32 apart. Larger limits use
            // half-width cells spaced 20 apart. For example, breakLimit 10 places Point0..Point9
            // at x = 0, 20, ..., 180.
            float gridDeltaX = (syncRate.breakLimit <= 5) ? 32 : 20;
            float gridScaleX = (syncRate.breakLimit <= 5) ? 1f : 0.5f;

            // Only Point0..Point9 are handled. Each point's animator is turned off and its color
            // reset to white, which clears any highlight left by a previous preview in
            // UIDMultiSelectCallBack.
            for (int i = 0; i < 10; i++)
            {
                Transform tfPoint = tf.Find("Point" + i);
                Animator ani = tfPoint.transform.GetComponent<Animator>();
                ani.enabled = false;
                tfPoint.GetComponent<tk2dAnimationAdapter>().color = Color.white;

                // Points below breakMaxSync show a filled cell, using the "_2" sprite once the
                // character is fully broken. Points up to breakLimit show an empty cell, and the
                // rest are hidden.
                if (i < CharData.breakMaxSync)
                {
                    tfPoint.gameObject.SetActive(true);
                    tfPoint.localPosition = new Vector3((float)i * gridDeltaX, 0, -0.5f);
                    tfPoint.localScale = new Vector3(gridScaleX, 1f, 1f);
                    tfPoint.GetComponent<tk2dSprite>().SetSprite((CharData.breakMaxSync == syncRate.breakLimit) ? "synchronism_grid_2" : "synchronism_grid_1");
                }
                else if (i < syncRate.breakLimit)
                {
                    tfPoint.gameObject.SetActive(true);
                    tfPoint.localPosition = new Vector3((float)i * gridDeltaX, 0, -0.5f);
                    tfPoint.localScale = new Vector3(gridScaleX, 1f, 1f);
                    tfPoint.GetComponent<tk2dSprite>().SetSprite("synchronism_gridbg");
                }
                else
                {
                    tfPoint.gameObject.SetActive(false);
                }
            }

            int totalAd = CharData.addHp + CharData.addAtk + CharData.addDef + CharData.addHel;
            int totalAd2 = CharData.addHp2 + CharData.addAtk2 + CharData.addDef2 + CharData.addHel2;

            // All material totals and curSyncRate are zeroed first, so updateSyncData shows only
            // the character's own bonuses and break values.
            totalAddAtk = totalAddDef = totalAddHel = totalAddHP = curSyncRate = 0;
            totalAddAtk2 = totalAddDef2 = totalAddHel2 = totalAddHP2 = 0;
            updateSyncData(CharData, syncRate);

            for (int i = 0; i < 4; i++)
            {
                // A bonus row is shown only if the character has any bonus of that kind. The break
                // row depends on breakMaxSync here, since curSyncRate was just reset to 0.
                TextMeshSync[i].gameObject.SetActive(totalAd > 0);
                TextMeshSync2[i].gameObject.SetActive(totalAd2 > 0);
                TextMeshBreak[i].gameObject.SetActive((CharData.breakMaxSync > 0) || (curSyncRate > 0));
            }

            // The effect is started by name, so the string overload of StopCoroutine can stop the
            // earlier run before a new one starts. It is also started after updateSyncData,
            // because that method writes fully opaque colors, which the effect must then fade out.
            StopCoroutine("SyncRateEffect");
            if ((CharData.breakMaxSync > 0) || (totalAd > 0) || (totalAd2 > 0) || (curSyncRate>0))
            {
                StartCoroutine("SyncRateEffect");
            }
            else
            {
                // With nothing to cycle, the effect is not restarted. An earlier run may have left
                // the stat values transparent, so their alpha is restored to 1.
                for (int i = 0; i < 4; i++)
                {
                    Color newColor = TextMeshValue[i].color;
                    newColor.a = 1f;
                    TextMeshValue[i].color = newColor;
                }
            }
        }
        else
        {
            for (int i = 0; i < 4; i++)
            {
                TextMeshSync[i].gameObject.SetActive(false);
                TextMeshSync2[i].gameObject.SetActive(false);
                TextMeshBreak[i].gameObject.SetActive(false);
            }
        }
    }

    private IEnumerator LoadCuteIn(int id)
    {
        // The loader is shared, so it is cleared before a new request and again after the texture
        // has been copied onto the material.
        Loader.Reset();
        if (CharCutin != null)
        {
            Loader.CharCutInFace(id, false);
            // The do-while always yields at least once before checking Loaded, so the renderer is
            // never enabled in the same frame the load was requested.
            do
            {
                yield return null;
            }
            while (!Loader.Loaded);
            CharCutin.enabled = true;
            CharCutin.material.color = new Color(1f, 1f, 1f, 1f);
            CharCutin.material.shader = Shader.Find("Unlit Texture Alpha Blended");
            CharCutin.material.mainTexture = Loader.texture;
            if (CharCutin.material.mainTexture != null)
            {
                // The width is fixed at 512 and the height keeps the texture's aspect ratio. For
                // example, a 256 by 512 texture gives a scale of 512 by 1024.
                float ratio = (512f * (float)CharCutin.material.mainTexture.height) / (float)(CharCutin.material.mainTexture.width);
                CharCutin.transform.localScale = new Vector3(512f, ratio, 1f);
            }
        }
        Loader.Reset();
    }
	
	IEnumerator SyncRateEffect()
	{
		// Runs until stopped by name. It cycles the four rows in one shared position: values (swh
		// 0), first bonuses (1), second bonuses (2) and break values (3). Only one row is visible
		// at a time.
		float t = 0f;
        int swh = 0;
        Color ccolor;
        for (int i = 0; i < 4; i++)
        {
            ccolor = TextMeshSync[i].color;
            ccolor.a = 0f;
            TextMeshSync[i].color = ccolor;
            ccolor = TextMeshSync2[i].color;
            ccolor.a = 0f;
            TextMeshSync2[i].color = ccolor;
            ccolor = TextMeshBreak[i].color;
            ccolor.a = 0f;
            TextMeshBreak[i].color = ccolor;

            ccolor = TextMeshValue[i].color;
            ccolor.a = 0f;
            TextMeshValue[i].color = ccolor;
        }

        // The initial value of tm only has to be non-null. The loop below reassigns tm every frame
        // before the first cycle can end.
        tk2dTextMesh[] tm = TextMeshSync;
        while (true)
		{
			// The timer advances 1.25 units per second, so one 2-unit cycle lasts 1.6 seconds.
			t += (Time.deltaTime * 1.25f);
			if(t > 2f)
			{
                t -= 2f;
                if (tm != null)
                {
                    for (int i = 0; i < tm.Length; i++)
                    {
                        ccolor = tm[i].color;
                        ccolor.a = 0f;
                        tm[i].color = ccolor;
                    }
                }

                // At the end of a cycle, the current row is faded out and swh moves on. Bonus and
                // break rows are skipped when their first entry is inactive. The value row (0) is
                // never skipped, so the cycle always comes back to it.
                swh++;
                if (swh == 1 && !TextMeshSync[0].gameObject.activeSelf)
                {
                    swh++;
                }

                if (swh == 2 && !TextMeshSync2[0].gameObject.activeSelf)
                {
                    swh++;
                }

                if (swh == 3 && !TextMeshBreak[0].gameObject.activeSelf)
                {
                    swh++;
                }

                // Example: with both bonus rows hidden and break shown, swh goes 0, 3, 0, 3, and
                // so on.
                if (swh > 3)
                {
                    swh = 0;
                }
			}

            // The alpha curve is 2t(2 - t), capped at 1. It rises from 0, is held at 1 between
            // about t = 0.29 and t = 1.71, and then falls to about 0.38 at t = 1.9, just before
            // the row is switched.
            float alpha = ((-1f * t * t + 2f * t) * 2f);
            if (alpha > 1f)
                alpha = 1f;

            if (swh == 0)
                tm = TextMeshValue;
            else if (swh == 1)
                tm = TextMeshSync;
            else if (swh == 2)
                tm = TextMeshSync2;
            else
                tm = TextMeshBreak;

            for (int i=0;i<tm.Length;i++)
            {
                ccolor = tm[i].color;
                ccolor.a = alpha;
                tm[i].color = ccolor;
            }

			yield return null;
		}
	}

    /// <summary>
    /// Writes the bonus and break texts for the preview. Each stat shows the character's own bonus
    /// plus the material totals, capped at the table maximum.
    /// </summary>
    private void updateSyncData(AS_CharData CharData, AS_SyncRateDefine syncRate)
    {
        Color GoldColor = new Color(0.989f, 0.848f, 0f, 1f);
        Color GreenColor = new Color(0.598f, 0.989f, 0.41f, 1f);
        Color PurpleColor = new Color(0.848f, 0.543f, 1f, 1f);
        Color BlueColor = new Color(0.543f, 0.848f, 1f, 1f);
        Color WhiteColor = new Color(1f, 1f, 1f, 1f);

        // hp
        int AddHP = CharData.addHp + totalAddHP;
        // Example: own addHp 30, material total 50 and maxAddHp 60 give 80, which is capped to 60,
        // so the text reads "+60" in gold.
        if (AddHP > syncRate.maxAddHp)
            AddHP = syncRate.maxAddHp;
        TextMeshSync[0].text = (AddHP > 0) ? ("+" + AddHP) : string.Empty;
        // The first bonus row is gold once the cap is reached, green when materials add to it, and
        // white otherwise. A sum of 0 gives an empty text.
        TextMeshSync[0].color = AddHP == syncRate.maxAddHp ? GoldColor : totalAddHP > 0 ? GreenColor : WhiteColor;

        int AddHP2 = CharData.addHp2 + totalAddHP2;
        if (AddHP2 > syncRate.maxAddHp2)
            AddHP2 = syncRate.maxAddHp2;
        TextMeshSync2[0].text = (AddHP2 > 0) ? ("+" + AddHP2) : string.Empty;
        // The second bonus row uses the same rule, with purple for the cap and blue when materials
        // add to it.
        TextMeshSync2[0].color = AddHP2 == syncRate.maxAddHp2 ? PurpleColor : totalAddHP2 > 0 ? BlueColor : WhiteColor;

        // atk
        int AddAtk = CharData.addAtk + totalAddAtk;
        if (AddAtk > syncRate.maxAddAtk)
            AddAtk = syncRate.maxAddAtk;
        TextMeshSync[1].text = (AddAtk > 0) ? ("+" + AddAtk) : string.Empty;
        TextMeshSync[1].color = AddAtk == syncRate.maxAddAtk ? GoldColor : totalAddAtk > 0 ? GreenColor : WhiteColor;

        int AddAtk2 = CharData.addAtk2 + totalAddAtk2;
        if (AddAtk2 > syncRate.maxAddAtk2)
            AddAtk2 = syncRate.maxAddAtk2;
        TextMeshSync2[1].text = (AddAtk2 > 0) ? ("+" + AddAtk2) : string.Empty;
        TextMeshSync2[1].color = AddAtk2 == syncRate.maxAddAtk2 ? PurpleColor : totalAddAtk2 > 0 ? BlueColor : WhiteColor;

        // def
        int AddDef = CharData.addDef + totalAddDef;
        if (AddDef > syncRate.maxAddDef)
            AddDef = syncRate.maxAddDef;
        TextMeshSync[2].text = (AddDef > 0) ? ("+" + AddDef) : string.Empty;
        TextMeshSync[2].color = AddDef == syncRate.maxAddDef ? GoldColor : totalAddDef > 0 ? GreenColor : WhiteColor;

        int AddDef2 = CharData.addDef2 + totalAddDef2;
        if (AddDef2 > syncRate.maxAddDef2)
            AddDef2 = syncRate.maxAddDef2;
        TextMeshSync2[2].text = (AddDef2 > 0) ? ("+" + AddDef2) : string.Empty;
        TextMeshSync2[2].color = AddDef2 == syncRate.maxAddDef2 ? PurpleColor : totalAddDef2 > 0 ? BlueColor : WhiteColor;

        // hel
        int AddHel = CharData.addHel + totalAddHel;
        if (AddHel > syncRate.maxAddHel)
            AddHel = syncRate.maxAddHel;
        TextMeshSync[3].text = (AddHel > 0) ? ("+" + AddHel) : string.Empty;
        TextMeshSync[3].color = AddHel == syncRate.maxAddHel ? GoldColor : totalAddHel > 0 ? GreenColor : WhiteColor;

        int AddHel2 = CharData.addHel2 + totalAddHel2;
        if (AddHel2 > syncRate.maxAddHel2)
            AddHel2 = syncRate.maxAddHel2;
        TextMeshSync2[3].text = (AddHel2 > 0) ? ("+" + AddHel2) : string.Empty;
        TextMeshSync2[3].color = AddHel2 == syncRate.maxAddHel2 ? PurpleColor : totalAddHel2 > 0 ? BlueColor : WhiteColor;

        //break
        int breakSync = CharData.breakMaxSync + curSyncRate;
        // Each break point adds the table's per-break value. For example, breakSync 3 with breakHp
        // 20 shows "+60". A breakSync of 0 or less leaves all four texts empty.
        TextMeshBreak[0].text = (breakSync > 0) ? ("+" + breakSync * syncRate.breakHp) : string.Empty;
        TextMeshBreak[1].text = (breakSync > 0) ? ("+" + breakSync * syncRate.breakAtk) : string.Empty;
        TextMeshBreak[2].text = (breakSync > 0) ? ("+" + breakSync * syncRate.breakDef) : string.Empty;
        TextMeshBreak[3].text = (breakSync > 0) ? ("+" + breakSync * syncRate.breakHel) : string.Empty;
    }

    private void LoadStuffIcon(int Slot, int UID)
    {
        // A positive UID fills the slot. A UID of 0 or less hides the cover, icon and level. If
        // the character or its definition is missing, the method logs and returns, leaving the
        // slot's previous content in place.
        if (UID > 0)
        {
            AS_CharData CharData = AS_GlobalData.Instance.FindCharByUID(UID);
            if (CharData == null) 
            {
                AS_Log.Log("no find Char UID" + UID);
                return;
            }

            AS_CharacterDefine CharDefine = AS_CharacterTable.Instance.GetCharDefine(CharData.ID);
            if (CharDefine == null) 
            {
                AS_Log.Log("no find Char Define " + CharData.ID);
                return;
            }

            // The cover sprite name comes from AS_Define.ParseElement, using the element and the
            // spCard value.
            SpriteStuffElement[Slot].gameObject.SetActive(true);
            SpriteStuffElement[Slot].SetSprite(AS_Define.ParseElement(CharDefine.element1, CharDefine.spCard));

            MeshIcon[Slot].gameObject.SetActive(true);
            TextMeshStuffLevel[Slot].gameObject.SetActive(true);
            // A material below its max level shows its level in white. One at max level shows
            // "MAX" in red.
            if (CharData.level < CharDefine.maxLevel)
            {
                TextMeshStuffLevel[Slot].text = CharData.level.ToString();
                TextMeshStuffLevel[Slot].color = new Color(1f, 1f, 1f, 1f);
            }
            else
            {
                TextMeshStuffLevel[Slot].text = "MAX";
                TextMeshStuffLevel[Slot].color = new Color(1f, 0.25f, 0.25f, 1f);
            }
            // The icon stays hidden until LoadStuffIconTexture has assigned a texture. The shader
            // is switched from the one set in Awake for these slots.
            MeshIcon[Slot].GetComponent<Renderer>().enabled = false;
            MeshIcon[Slot].GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");

            StartCoroutine(LoadStuffIconTexture(Slot, CharData.ID));
        }
        else
        {
            SpriteStuffElement[Slot].gameObject.SetActive(false);
            MeshIcon[Slot].gameObject.SetActive(false);
            TextMeshStuffLevel[Slot].gameObject.SetActive(false);
        }
    }
    private IEnumerator LoadStuffIconTexture(int Slot, int CharID)
    {
        // The icon request resolves aliases for the character ID. The coroutine yields each frame
        // until the bundle object reports Loaded.
        AssetsBundleObj obj = AS_AssetsBundleManageClass.instance.LoadIconResolvingAlias(CharID, true);

        while (!obj.Loaded)
        {
            yield return null;
        }
        MeshIcon[Slot].material.mainTexture = obj.texture;
        // The icon stays hidden if the loaded texture is null.
        MeshIcon[Slot].GetComponent<Renderer>().enabled = MeshIcon[Slot].material.mainTexture != null;
    }
    /// <summary>
    /// Called by the list in single-select mode. The chosen UID is stored first, so LoadInfo reads
    /// the new target.
    /// </summary>
    public void UIDSelectCallBack()
    {
        AS_GlobalData.Instance.CharUIDSelect = CharListMain.charUIDSelected;
        if (CharListMain.CancelSelect == false)
        {
            AS_TutorialClass.Upgrade(1);

            // Only the slot visuals are cleared here. The slot array itself was cleared by Show or
            // BackButton before the list opened.
            CharUpgradeLayer.SetActive(true);
            for (int i = 0; i < AS_Define.MAX_SELECT * 2; i++)
            {
                LoadStuffIcon(i, 0);
            }

            AS_BackBarClass.Show(BackButton, TitleLayer);
            LoadInfo(AS_GlobalData.Instance.CharUIDSelect);
            TextMeshExpense.text = "0";
            TextMeshGetExp.text = "0";
            // The panels slide in from the same offsets that HideEffect uses for sliding out.
            InfoFadeInOut.MoveEffect(-1100, 0, UIFadeInOut.DefSpeed, true);
            PayFadeInOut.MoveEffect(1100, 0, UIFadeInOut.DefSpeed, true);
            StuffFadeInOut.MoveEffect(1100, 0, UIFadeInOut.DefSpeed, true);
        }
        else
        {
            // Cancelling the target choice leaves the upgrade screen for the home screen.
            AS_MainButtonBarClass.instance.ToHome();
        }
    }

    /// <summary>
    /// Called by the list in multi-select mode. It merges the chosen materials into the slots,
    /// packs them to the front, and previews the exp, cost, level and sync changes.
    /// </summary>
    public void UIDMultiSelectCallBack()
    {
        if (!CharListMain.CancelSelect)
        {
            for (int i = 0; i < AS_Define.MAX_SELECT * 2; i++)
            {
                // Locked characters are never taken as materials. A slot whose new pick is locked
                // keeps its previous UID.
                if (!AS_GlobalData.Instance.GetLockChar(CharListMain.charUIDMultiSelected[i]))
                {
                    AS_GlobalData.Instance.CharUIDsSelect[i] = CharListMain.charUIDMultiSelected[i];
                }
            }
        }
        else
        {
            // On cancel, the previous slots are kept, except for any that now hold a locked
            // character, which are cleared.
            for (int i = 0; i < AS_Define.MAX_SELECT * 2; i++)
            {
                if (AS_GlobalData.Instance.CharUIDsSelect[i] != 0 && AS_GlobalData.Instance.GetLockChar(AS_GlobalData.Instance.CharUIDsSelect[i]))
                {
                    AS_GlobalData.Instance.CharUIDsSelect[i] = 0;
                }
            }
        }

        CharUpgradeLayer.SetActive(true);
        AS_CharData charData = AS_GlobalData.Instance.FindCharByUID(AS_GlobalData.Instance.CharUIDSelect);
        int charID = 0;
        if (charData != null)
        {
            charID = charData.ID;
        }
        curSyncRate = 0;

        // The totals are rebuilt from scratch on every selection, so removing a material also
        // removes its bonus from the preview.
        totalAddAtk = totalAddDef = totalAddHP = totalAddHel = curSyncRate = 0;
        totalAddAtk2 = totalAddDef2 = totalAddHel2 = totalAddHP2 = 0;
        int TotalCharNum = 0;
        for (int i = 0; i < AS_Define.MAX_SELECT * 2; i++)
        {
            // move the empty to right;
            if (AS_GlobalData.Instance.CharUIDsSelect[i] == 0)
            {
                // Packs filled slots to the front in their original order. For example, [0, 7, 0,
                // 9] becomes [7, 9, 0, 0]. SendClientCharUpgrade relies on this when it reads only
                // the first slots.
                for (int j = i + 1; j < AS_Define.MAX_SELECT * 2; j++)
                {
                    if (AS_GlobalData.Instance.CharUIDsSelect[j] != 0)
                    {
                        AS_GlobalData.Instance.CharUIDsSelect[i] = AS_GlobalData.Instance.CharUIDsSelect[j];
                        AS_GlobalData.Instance.CharUIDsSelect[j] = 0;
                        break;
                    }
                }
            }

            LoadStuffIcon(i, AS_GlobalData.Instance.CharUIDsSelect[i]);

            if (AS_GlobalData.Instance.CharUIDsSelect[i] > 0)
            {
                TotalCharNum++;

                // Sync contributions are only computed when the target exists (charID above 0).
                // Slot counting and icons still happen when it doesn't.
                if (charID > 0)
                {
                    AS_CharacterDefine charDefine = AS_CharacterTable.Instance.GetCharDefine(charID);
                    AS_CharData CharData = AS_GlobalData.Instance.FindCharByUID(AS_GlobalData.Instance.CharUIDsSelect[i]);
                    if (CharData != null)
                    {
                        AS_CharacterDefine defineSyncRate = AS_CharacterTable.Instance.GetCharDefine(CharData.ID);
                        // A material in the target's nonzero sync group, or with the same ID, adds
                        // its breakMaxSync + 1 break points. For example, breakMaxSync 2 adds 3. A
                        // material in ALL_SYNC_GROUP adds exactly 1.
                        if (charDefine.syncGroup != 0 && charDefine.syncGroup == defineSyncRate.syncGroup)
                            curSyncRate += CharData.breakMaxSync + 1;
                        else if (charDefine.ID == defineSyncRate.ID)
                            curSyncRate += CharData.breakMaxSync + 1;
                        else if (defineSyncRate.syncGroup == AS_Define.ALL_SYNC_GROUP)
                            curSyncRate++;

                        // Bonuses are passed on for four cases: the same sync group, the same ID,
                        // keepFoodAdd == 1, or ALL_SYNC_GROUP. The keepFoodAdd case adds bonuses
                        // without adding break points. Each qualifying material adds all eight
                        // values at most once.
                        if (charDefine.syncGroup != 0 && charDefine.syncGroup == defineSyncRate.syncGroup)
                        {
                            totalAddAtk += CharData.addAtk;
                            totalAddDef += CharData.addDef;
                            totalAddHel += CharData.addHel;
                            totalAddHP += CharData.addHp;

                            totalAddAtk2 += CharData.addAtk2;
                            totalAddDef2 += CharData.addDef2;
                            totalAddHel2 += CharData.addHel2;
                            totalAddHP2 += CharData.addHp2;
                        }
                        else if (charDefine.ID == defineSyncRate.ID)
                        {
                            totalAddAtk += CharData.addAtk;
                            totalAddDef += CharData.addDef;
                            totalAddHel += CharData.addHel;
                            totalAddHP += CharData.addHp;

                            totalAddAtk2 += CharData.addAtk2;
                            totalAddDef2 += CharData.addDef2;
                            totalAddHel2 += CharData.addHel2;
                            totalAddHP2 += CharData.addHp2;
                        }
                        else if (defineSyncRate.keepFoodAdd == 1)
                        {
                            totalAddAtk += CharData.addAtk;
                            totalAddDef += CharData.addDef;
                            totalAddHel += CharData.addHel;
                            totalAddHP += CharData.addHp;

                            totalAddAtk2 += CharData.addAtk2;
                            totalAddDef2 += CharData.addDef2;
                            totalAddHel2 += CharData.addHel2;
                            totalAddHP2 += CharData.addHp2;
                        }
                        else if (defineSyncRate.syncGroup == AS_Define.ALL_SYNC_GROUP)
                        {
                            totalAddAtk += CharData.addAtk;
                            totalAddDef += CharData.addDef;
                            totalAddHel += CharData.addHel;
                            totalAddHP += CharData.addHp;

                            totalAddAtk2 += CharData.addAtk2;
                            totalAddDef2 += CharData.addDef2;
                            totalAddHel2 += CharData.addHel2;
                            totalAddHP2 += CharData.addHp2;
                        }
                    }
                }
            }
        }
        // compute the expense here;
        int totalExp = 0;
        TotalExpense = 0;
        // Exp and cost stay 0 unless there is a target and at least one material. Both receive the
        // whole slot array, including its empty entries.
        if (AS_GlobalData.Instance.CharUIDSelect > 0 && TotalCharNum > 0)
        {
            totalExp = AS_CharacterUpgrade.Exp(AS_GlobalData.Instance.CharUIDSelect, AS_GlobalData.Instance.CharUIDsSelect);
            TotalExpense = AS_CharacterUpgrade.Expense(AS_GlobalData.Instance.CharUIDSelect, AS_GlobalData.Instance.CharUIDsSelect);
        }

        TextMeshLevelNext.gameObject.SetActive(false);
        // The level preview appears only when the materials give exp and the target is below the
        // global MAX_LEVEL. The next level is found from the current exp plus the gained exp.
        if (totalExp > 0)
        {
            AS_CharData CharData = AS_GlobalData.Instance.FindCharByUID(AS_GlobalData.Instance.CharUIDSelect);
            if (CharData.level < AS_Define.MAX_LEVEL)
            {
                if (charData != null)
                {
                    AS_CharacterDefine charDefine = AS_CharacterTable.Instance.GetCharDefine(charData.ID);

                    // total exp = selected char exp + materials exp
                    int nextCharLvl = AS_CharacterExpTable.instance.FindNextLevel(charDefine.expTableID, charData.level, charData.exp + totalExp);
                    // Reaching the character's own maxLevel shows "MAX". Otherwise the preview
                    // shows "next/max".
                    if (nextCharLvl >= charDefine.maxLevel)
                    {
                        TextMeshLevelNext.text = "MAX";
                    }
                    else
                    {
                        TextMeshLevelNext.text = nextCharLvl + "/" + charDefine.maxLevel;
                    }

                    TextMeshLevelNext.gameObject.SetActive(true);
                }
            }
        }

        // UI
        if (TotalExpense > AS_GlobalData.Instance.playerData.playerMoney)
        {
            // The cost turns red when it exceeds the player's money. ExecuteCharUpgrade refuses
            // the same case with message 301.
            TextMeshExpense.color = new Color(1f, 0f, 0f, 1f);
        }
        else
        {
            TextMeshExpense.color = new Color(114f / 255f, 85f / 255f, 77f / 255f, 255f / 255f);
        }
        TextMeshExpense.text = TotalExpense.ToString();
        TextMeshGetExp.text = totalExp.ToString();

        InfoFadeInOut.MoveEffect(-1100, 0, UIFadeInOut.DefSpeed, true);
        PayFadeInOut.MoveEffect(1100, 0, UIFadeInOut.DefSpeed, true);
        StuffFadeInOut.MoveEffect(1100, 0, UIFadeInOut.DefSpeed, true);

        // Preview of the break points: points from breakMaxSync up to breakLimit - 1 are redrawn.
        // Those within the gained curSyncRate are filled and animated, and the rest stay empty.
        if (AS_GlobalData.Instance.syncRateUIEnabled && charData != null)
        {
            AS_SyncRateDefine syncRate = AS_SyncRateTable.instance.Find(charData.ID);
            Transform tf = CharUpgradeLayer.transform.Find("Info/SyncRateBG");
            // Example: breakMaxSync 2, curSyncRate 3 and breakLimit 10 animate Point2..Point4 and
            // leave Point5..Point9 empty. A Point object must exist for every index below
            // breakLimit.
            for (int i = charData.breakMaxSync; i < syncRate.breakLimit; i++)
            {
                Transform tfPoint = tf.Find("Point" + i);
                tfPoint.GetComponent<tk2dAnimationAdapter>().color = Color.white;
                tfPoint.GetComponent<tk2dSprite>().SetSprite(i < (charData.breakMaxSync + curSyncRate) ? "synchronism_grid_1" : "synchronism_gridbg");
                Animator ani = tfPoint.transform.GetComponent<Animator>();
                ani.enabled = (i < charData.breakMaxSync + curSyncRate);
            }

            // The totals are filled in by this point, so the texts now show the capped sums, with
            // green or blue for values raised by materials.
            updateSyncData(charData, syncRate);

            int totalAd = charData.addHp + charData.addAtk + charData.addDef + charData.addHel;
            int totalAd2 = charData.addHp2 + charData.addAtk2 + charData.addDef2 + charData.addHel2;

            int total = totalAddAtk + totalAddDef + totalAddHel + totalAddHP;
            int total2 = totalAddAtk2 + totalAddDef2 + totalAddHel2 + totalAddHP2;
            for (int i = 0; i < 4; i++)
            {
                // Unlike LoadInfo, the bonus rows are also shown when only the materials carry
                // bonuses.
                TextMeshSync[i].gameObject.SetActive(totalAd > 0 || total > 0);
                TextMeshSync2[i].gameObject.SetActive(totalAd2 > 0 || total2 > 0);
                TextMeshBreak[i].gameObject.SetActive((charData.breakMaxSync > 0) || (curSyncRate > 0));
            }

            // Restarted by name after updateSyncData, for the same reason as in LoadInfo.
            StopCoroutine("SyncRateEffect");
            if ((charData.breakMaxSync > 0) || (totalAd > 0) || (totalAd2 > 0) || (total > 0) || (total2 > 0) || (curSyncRate>0))
            {
                StartCoroutine("SyncRateEffect");
            }
        }

        // The back button returns to the target list through BackButton.
        AS_BackBarClass.Show(BackButton, TitleLayer);
        AS_TutorialClass.Upgrade(2);
    }

    public void OnCharExpDispStyleChange()
    {
        // Switches the global display style, then redraws from the cached strings.
        AS_GlobalData.Instance.NextCharExpDisplayStyle();
        UpdateExpTextByStyle();
    }

    public void RefreshExpDetails(int currLevel, int maxLevel, int expType, int currExp)
    {
        // Builds both exp texts from the exp table: "earned / required" for this level, and the
        // amount still needed.
        var expInfo = AS_CharacterExpTable.instance.GetExpInfo(expType, currLevel, currExp);
        expPortionStr = expInfo.EarnedThisLevel.ToString() + " / " + expInfo.RequiredToLevelUp.ToString();
        expRemainStr = expInfo.RemainingToLevelUp.ToString();

        // The cover hides the unfilled part of the bar. For example, a progress of 0.3 gives a
        // cover width of 0.7.
        float barScale = 1f - expInfo.LevelProgress;

        // clear values at max level
        if (currLevel >= maxLevel)
        {
            // At max level both texts are emptied and the cover shrinks to 0, which shows a full
            // bar.
            expPortionStr = expRemainStr = string.Empty;
            barScale = 0;
        }
        ExpBarCover.transform.localScale = new Vector3(barScale, 1, 1);

        UpdateExpTextByStyle();
    }

    public void UpdateExpTextByStyle()
    {
        // The "next" label sprite belongs only to the remaining-exp style, and is hidden when that
        // text is empty, as it is at max level.
        if (AS_GlobalData.Instance.charExpDispStyle == AS_ExpDisplayStyle.PORTION)
        {
            TextMeshExp.text = expPortionStr;
            ExpNextTextSprite.SetActive(false);
        }
        else
        {
            TextMeshExp.text = expRemainStr;
            ExpNextTextSprite.SetActive(TextMeshExp.text != string.Empty);
        }
    }

    public void BackButton()
    {
        // Returns from the upgrade panel to the target list. It clears the selection both in
        // global data and on the slot visuals.
        AS_GlobalData.Instance.CharUIDSelect = 0;
        for (int i = 0; i < AS_Define.MAX_SELECT * 2; i++)
        {
            AS_GlobalData.Instance.CharUIDsSelect[i] = 0;
        }
        for (int i = 0; i < AS_Define.MAX_SELECT * 2; i++)
        {
            LoadStuffIcon(i, 0);
        }

        AS_BackBarClass.Show(TitleLayer);
        CharListMain.Mode(false, UIDSelectCallBack);
        CharUpgradeLayer.SetActive(false);
        AS_TutorialClass.Upgrade(0);
    }

    public void EffectCallBack()
    {
        // Called when the upgrade effect ends. It redraws the upgraded target and empties the
        // slots.
        CharUpgradeLayer.SetActive(true);
        TextMeshExpense.text = "0";
        TextMeshGetExp.text = "0";

        // LoadInfo also zeroes these totals and curSyncRate. The second bonus set is cleared here
        // as well.
        totalAddAtk = totalAddDef = totalAddHel = totalAddHP = 0;
        totalAddAtk2 = totalAddDef2 = totalAddHel2 = totalAddHP2 = 0;
        LoadInfo(AS_GlobalData.Instance.CharUIDSelect);
        for (int i = 0; i < AS_Define.MAX_SELECT * 2; i++)
        {
            LoadStuffIcon(i, 0);
        }

        // load achievement data
        if (!isDebug && AS_GlobalData.Instance.achievementEnabled && !AS_TutorialClass.IsTutorial())
        {
            // Materials are counted before the loop below zeroes CharUIDsSelect. The count is
            // passed by value, so SetAchievement is not affected by the clearing.
            int charStuffCount = 0;
            for (int i = 0; i < AS_Define.MAX_SELECT * 2; i++)
            {
                if (AS_GlobalData.Instance.CharUIDsSelect[i] != 0)
                {
                    charStuffCount++;
                }
            }

            if (charStuffCount > 0)
            {
                // Achievements are skipped in debug, when they are disabled, and during the
                // tutorial.
                StartCoroutine(SetAchievement(charStuffCount));
            }
        }

        // The list's multi-select and the slots are cleared, so the next material pick starts
        // empty.
        for (int i = 0; i < AS_Define.MAX_SELECT * 2; i++)
        {
            CharListMain.charUIDMultiSelected[i] = 0;
            AS_GlobalData.Instance.CharUIDsSelect[i] = 0;
        }

        if (CharCutin != null)
        {
            // The renderer stays off until the LoadCuteIn started by LoadInfo has the new face
            // ready.
            CharCutin.enabled = false;
        }
        AS_BackBarClass.Show(BackButton, TitleLayer);
        // The panels slide back in from the same offsets, this time with the last argument false.
        InfoFadeInOut.MoveEffect(-1100f, 0f, UIFadeInOut.DefSpeed, false);
        PayFadeInOut.MoveEffect(1100f, 0f, UIFadeInOut.DefSpeed, false);
        StuffFadeInOut.MoveEffect(1100f, 0f, UIFadeInOut.DefSpeed, false);

        AS_TutorialClass.Home(0);
    }
    IEnumerator SetAchievement(int StuffCount)
    {
        // Two rounds of checks, one for the upgrade count and one for the target's new level. Each
        // round collects the N and T groups, waits for the daily check, then adds group E.
        if (AS_GlobalData.Instance.achievementEnabled)
        {
            List<string> completeMsg = new List<string>();
            List<string> completeMsg2 = new List<string>();
            List<AS_AchievementDefine> newAchievement = new List<AS_AchievementDefine>();
            newAchievement.AddRange(AS_AchievementsCheck.getUpdateByAdd(AS_AchievementType.GROUP_N, AS_AchievementType.UPGRADE, StuffCount));
            newAchievement.AddRange(AS_AchievementsCheck.getUpdateByAdd(AS_AchievementType.GROUP_T, AS_AchievementType.UPGRADE, StuffCount));
            // The daily state is settled before the group E achievements are collected.
            yield return StartCoroutine(CheckAchievemetDailyList());
            newAchievement.AddRange(AS_AchievementsCheck.getUpdateByAdd(AS_AchievementType.GROUP_E, AS_AchievementType.UPGRADE, StuffCount));

            // The completion messages for upgrade-count achievements go to completeMsg, and those
            // for level achievements go to completeMsg2.
            yield return StartCoroutine(coSetAchievement(newAchievement, completeMsg));
            newAchievement.Clear();
            AS_CharData CharData = AS_GlobalData.Instance.FindCharByUID(AS_GlobalData.Instance.CharUIDSelect);
            if (CharData != null)
            {
                newAchievement.AddRange(AS_AchievementsCheck.getUpdate(AS_AchievementType.GROUP_N, AS_AchievementType.CHAR_LEVEL, CharData.ID, CharData.level));
                newAchievement.AddRange(AS_AchievementsCheck.getUpdate(AS_AchievementType.GROUP_T, AS_AchievementType.CHAR_LEVEL, CharData.ID, CharData.level));
                yield return StartCoroutine(CheckAchievemetDailyList());
                newAchievement.AddRange(AS_AchievementsCheck.getUpdate(AS_AchievementType.GROUP_E, AS_AchievementType.CHAR_LEVEL, CharData.ID, CharData.level));

                yield return StartCoroutine(coSetAchievement(newAchievement, completeMsg2));
                newAchievement.Clear();
            }

            // coSetAchievement turns HideConnect off while it runs. It is turned back on here, and
            // the connecting message is closed.
            AS_AchievementState.HideConnect = true;
            AS_ConnectingMsgClass.HideImmediately();

            if (completeMsg.Count > 0)
            {
                AS_AchievementResultClass.CreateUI();
                // Upgrade-count completions get their own result window.
                AS_AchievementResultClass.instance.Show(completeMsg);
            }

            // display bonus after completed achievement
            while (AS_AchievementResultClass.instance != null)
            {
                yield return null;
            }

            // The loop above waits until no result window exists, which ends at once when none was
            // created. Only then are the level completions shown.
            if (completeMsg2.Count > 0)
            {
                string sMsg = string.Empty;

                // Each message is preceded by a newline. For example, ["A", "B"] becomes "\nA\nB".
                for (int i = 0; i < completeMsg2.Count; i++)
                {
                    sMsg += "\n" + completeMsg2[i];
                }
                AS_MessageDialogClass.Show(sMsg, null, null, true);
            }
        }
    }

    private IEnumerator CheckAchievemetDailyList()
    {
        // CheckNResetDaily returns null when there is nothing to wait for. Otherwise the coroutine
        // waits for the reset to finish and then closes that UI.
        AS_AchievementDailyStateClass daily = AS_AchievementDailyStateClass.CheckNResetDaily();
        if (daily != null)
        {
            while (!daily.resetComplete)
            {
                yield return null;
            }
            AS_AchievementDailyStateClass.DestroyUI();
        }
    }

    private IEnumerator coSetAchievement(List<AS_AchievementDefine> list, List<string> completeMsg)
    {
        // An empty list skips the request entirely, so HideConnect keeps its current value.
        if (list.Count <= 0)
        {
            yield break;
        }

        // The request is made and then polled every frame until AS_AchievementState.instance
        // reports it loaded.
        AS_AchievementState.HideConnect = false;
        AS_AchievementState.SetAchievement(list, completeMsg);
        while (!AS_AchievementState.instance.loaded)
        {
            yield return null;
        }
    }

    public void SlotButton()
    {
        // Opens the list in multi-select mode. Its back button and UIDMultiSelectCallBack both
        // bring control back to this panel.
        AS_BackBarClass.Show(CharListMain.ButtonBack, TitleLayer);
        CharListMain.Mode(true, UIDMultiSelectCallBack);
        CharUpgradeLayer.SetActive(false);

        AS_TutorialClass.Upgrade(3);
    }

    public void ExecuteCharUpgrade()
    {
        // During the upgrade tutorial, the tutorial takes over and receives this method as its
        // callback.
        if (AS_TutorialClass.Upgrade())
        {
            AS_TutorialClass.instance.UpgradeEnd(ExecuteCharUpgrade);
            return;
        }

        // The cost from the last preview is checked before anything else about the materials.
        if (TotalExpense > AS_GlobalData.Instance.playerData.playerMoney)
        {
            AS_MessageClass.ShowSys(301);
            return;
        }

        // Works only as a presence flag: the loop stops at the first filled slot, so HaveMaterial
        // is either 0 or 1.
        int HaveMaterial = 0;
        for (int i = 0; i < AS_Define.MAX_SELECT * 2; i++)
        {
            if (AS_GlobalData.Instance.CharUIDsSelect[i] > 0)
            {
                HaveMaterial++;
                break;
            }
        }
        if (HaveMaterial == 0)
        {
            AS_MessageClass.ShowSys(401);
            return;
        }

        // Using any material of rarity 3 or more first asks for confirmation. The dialog calls
        // ClientStartCharUpgrade if the player agrees.
        for (int i = 0; i < AS_Define.MAX_SELECT * 2; i++)
        {
            if (AS_GlobalData.Instance.CharUIDsSelect[i] > 0)
            {
                AS_CharData MaterialChar = AS_GlobalData.Instance.FindCharByUID(AS_GlobalData.Instance.CharUIDsSelect[i]);
                if (MaterialChar != null)
                {
                    AS_CharacterDefine charDefine = AS_CharacterTable.Instance.GetCharDefine(MaterialChar.ID);
                    if (charDefine.rare >= 3)
                    {
                        AS_MessageDialogClass.Show(ST.sys(205), ClientStartCharUpgrade, null, false);
                        return;
                    }
                }
            }
        }

        ClientStartCharUpgrade();
    }
    public void ClientStartCharUpgrade()
    {
        // A new sequence number is taken once per upgrade. Retries go through ClientCharUpgrade,
        // which keeps the same sequence number.
        AS_ConnectingMsgClass.Show();
        AS_Client.NewSeqNo();
        ClientCharUpgrade();
    }
    public void ClientCharUpgrade()
    {
        // Used both for the first send and as the retry callback for
        // AS_ConnectingMsgClass.ReConnecting.
        StartCoroutine(SendClientCharUpgrade());
    }

    IEnumerator SendClientCharUpgrade()
    {
        // The ID, exp and skill level before the upgrade are kept for the result effect.
        AS_CharData CharData = AS_GlobalData.Instance.FindCharByUID(AS_GlobalData.Instance.CharUIDSelect);
        int charID = CharData.ID;
        int Exp = CharData.exp;
        int SkillLevel = CharData.skillLevel;
        int stuff = 0;

        for (int i = 0; i < AS_Define.MAX_SELECT * 2; i++)
        {
            if (AS_GlobalData.Instance.CharUIDsSelect[i] > 0)
            {
                stuff++;
            }
        }

        // Only the first stuff slots are read, which relies on UIDMultiSelectCallBack packing the
        // filled UIDs to the front.
        int[] stuffID = new int[stuff];
        for (int i = 0; i < stuff; i++)
        {
            if (AS_GlobalData.Instance.CharUIDsSelect[i] > 0)
            {
                AS_CharData material = AS_GlobalData.Instance.FindCharByUID(AS_GlobalData.Instance.CharUIDsSelect[i]);
                if (material != null)
                {
                    stuffID[i] = material.ID;
                }
            }
        }

        AS_ClientCharComposite command = new AS_ClientCharComposite();
        // The break count and the eight bonuses before the upgrade are saved, so the differences
        // can be computed after the reply.
        int syncOld = CharData.breakMaxSync;
        int[] AddOld = new int[8];
        AddOld[0] = CharData.addHp;
        AddOld[1] = CharData.addAtk;
        AddOld[2] = CharData.addDef;
        AddOld[3] = CharData.addHel;

        AddOld[4] = CharData.addHp2;
        AddOld[5] = CharData.addAtk2;
        AddOld[6] = CharData.addDef2;
        AddOld[7] = CharData.addHel2;

        // The request carries the target UID and the whole slot array.
        command.Execute(
            AS_GlobalData.Instance.CharUIDSelect
            , AS_GlobalData.Instance.CharUIDsSelect
        );

        // Polls once per frame. A timeout hands the retry to ReConnecting and ends this coroutine,
        // and a reply leaves the loop.
        while (true)
        {
            yield return null;
            if (command.IsTimeout())
            {
                AS_ConnectingMsgClass.ReConnecting(ClientCharUpgrade, null);
                yield break;
            }
            if (command.CheckReply()) break;
        }

        AS_ConnectingMsgClass.hide();

        // A reply that cannot be parsed is treated like a lost connection: the connecting message
        // is shown again and the same request is retried.
        if (command.ParseError())
        {
            AS_Log.Error("Parse Reply Fail");
            AS_ConnectingMsgClass.Show();
            AS_ConnectingMsgClass.ReConnecting(ClientCharUpgrade, null);
            yield break;
        }
        // On success, each non-zero UID the reply lists as deleted has its button removed from the
        // list.
        if (command.result)
        {
            int i;
            for (i = 0; i < command.deletedCharUID.Count; i++)
            {
                int UID = command.deletedCharUID[i];
                if (UID != 0)
                {
                    CharListMain.RemoveButton(UID);
                }
            }

            bool newSync = false;
            int[] add = new int[8];

            // The target is looked up again so the new level and exp can be shown, and the break
            // and bonus gains computed against the saved values.
            CharData = AS_GlobalData.Instance.FindCharByUID(AS_GlobalData.Instance.CharUIDSelect);
            if (CharData != null)
            {
                AS_CharacterDefine cDefine = AS_CharacterTable.Instance.GetCharDefine(CharData.ID);

                string tmpStr = CharData.level + "/" + cDefine.maxLevel;
                TextMeshLevel.text = tmpStr;
                RefreshExpDetails(CharData.level, cDefine.maxLevel, cDefine.expTableID, CharData.exp);

                // newSync is true when the break count rose. add[0..7] holds the gain of each
                // bonus, in the same order as AddOld.
                newSync = CharData.breakMaxSync > syncOld;
                add[0] = CharData.addHp - AddOld[0];
                add[1] = CharData.addAtk - AddOld[1];
                add[2] = CharData.addDef - AddOld[2];
                add[3] = CharData.addHel - AddOld[3];

                add[4] = CharData.addHp2 - AddOld[4];
                add[5] = CharData.addAtk2 - AddOld[5];
                add[6] = CharData.addDef2 - AddOld[6];
                add[7] = CharData.addHel2 - AddOld[7];
            }

            TextMeshLevelNext.gameObject.SetActive(false);

            AS_BackBarClass.HideImmid();
            CharUpgradeLayer.SetActive(false);

            // The panel is hidden while the effect plays. EffectCallBack restores it once the
            // effect ends.
            AS_CharEffectUpgradeClass.ShowUpgradeEff(
                charID
                , stuffID
                , SkillLevel
                , command.totalSkillUp
                , command.bigSuccess
                , Exp
                , CharData.exp
                , newSync
                , add
                , EffectCallBack
                );
        }
        else
        {
            // A reply with result false shows the server's message. The panel and the selection
            // are left as they were.
            AS_MessageClass.Show(command.promptMsg);
            AS_Log.Error("Fail");
        }
    }
}
