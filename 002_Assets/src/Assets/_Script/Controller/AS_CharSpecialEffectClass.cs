/*
 * Plays the full-screen animation shown when a character is upgraded by feeding it material
 * characters, or evolved into a new character. ShowUpgradeEff and ShowEvolveEff create the layer
 * from a Resources prefab when no instance exists, then start a setup coroutine. That coroutine
 * hides the top bars, loads the portrait through LoadCharFull, lays out up to five material icons
 * and starts StartEffect. StartEffect waits for the LockCharComplete flag that LoadCharFull sets,
 * pulls the materials into the character, then branches on IsUpgrade to UpgradeEffect or
 * EvolveEffect. Each branch ends by showing a close button, and CloseButtonClick runs the caller's
 * callback and tears everything down.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TextureLoaderClass = AS_AssetsBundleLoaderClass;

/// <summary>
/// Single-instance UI controller; the static entry points reach the live component through
/// instance, and all animation state lives in fields shared between the coroutines below.
/// </summary>
public class AS_CharSpecialEffectClass : MonoBehaviour
{
    public GameObject CharSpecialEffectLayer;
    public float Step1BlackScreen = 0.25f;

    public bool isDebug = false;

    /// <summary>
    /// Caller's completion callback, stored by whichever setup coroutine ran last and invoked once
    /// from CloseButtonClick before the layer is destroyed.
    /// </summary>
    private event System.Action ReturnCallBack;

    /// <summary>
    /// Scene bars found by name in Awake; they are hidden while the effect plays and shown again on
    /// close, and each may be null when the scene lacks it.
    /// </summary>
    GameObject TopBarLayer = null, MainButtonBar = null;

    /// <summary>
    /// CharFull_ holds the character portrait. CharFullEff_ holds either a glow copy of that
    /// portrait (upgrade) or the evolved character's portrait (evolve).
    /// </summary>
    GameObject CharFull_ = null;
    MeshRenderer MeshCharFull = null;
    GameObject CharFullEff_ = null;
    MeshRenderer MeshCharFullEff = null;
    UIFadeInOut CharFullFadeInOut, CharFullEffFadeInOut;

    /// <summary>
    /// StuffCenter is the parent that is moved and spun as a group; the five Stuff slots beneath it
    /// each carry an icon, an element sprite and a light.
    /// </summary>
    GameObject StuffCenter = null;
    GameObject[] Stuff = new GameObject[5];
    GameObject[] Icon = new GameObject[5];
    MeshRenderer[] MeshCharIcon = new MeshRenderer[5];
    tk2dSprite[] SpriteElement = new tk2dSprite[5];
    GameObject[] StuffLight = new GameObject[5];
    tk2dSprite[] SpriteStuffLight = new tk2dSprite[5];
    UIFadeInOut StuffFadeInOut;

    GameObject BGLight = null;
    tk2dSprite SpriteBGLight = null;

    /// <summary>
    /// Magic and Magic2 are instantiated per run from Resources (one for upgrade, one for evolve)
    /// and destroyed in CloseButtonClick.
    /// </summary>
    GameObject Magic = null, Magic2 = null;
    UIFadeInOut MagicFadeInOut, Magic2FadeInOut;

    GameObject SuccessLayer = null;
    GameObject SuccessText = null;
    GameObject SuccessSkillUp = null;
    GameObject SuccessSyncRate = null;
    GameObject SuccessAdd = null;
    /// <summary>
    /// Bonus rows in a fixed order: HP, ATK, DEF, HEL. The index of each row matches the index in
    /// SyncAdd.
    /// </summary>
    GameObject[] SuccessAddList = new GameObject[4];
    GameObject ExpEffect = null;
    GameObject ExpBarCover = null;
    tk2dTextMesh TextMeshLevel = null, TextMeshExp = null, TextMeshSkill = null;
    GameObject TextLevelUp = null;
    /// <summary>
    /// Children Sprite0..Sprite7 of TextLevelUp. LevelUpEffect starts them in turn, and
    /// UpgradeEffect gives each one a second move once its first move has ended.
    /// </summary>
    UIFadeInOut[] LevelUpFadeInOut = new UIFadeInOut[8];
    UIEffectColor[] LevelUpColor = new UIEffectColor[8];
    GameObject TextSkillUp = null;
    /// <summary>
    /// Children Sprite0..Sprite12 of TextSkillUp, scaled in one after another for each skill point
    /// gained.
    /// </summary>
    UIFadeInOut[] SkillUpFadeInOut = new UIFadeInOut[13];
    GameObject CloseButton = null;
    GameObject Close2Button = null;

    /// <summary>
    /// Set by the setup coroutine that ran (true for upgrade, false for evolve) and read by
    /// StartEffect to choose the second half of the animation.
    /// </summary>
    bool IsUpgrade = false;
    int CharId = 0, Level = 0;
    /// <summary>
    /// Exp is a float so the bar can advance by fractional amounts each frame. It is clamped to
    /// whole level thresholds, which lets the exact equality test against expNext succeed.
    /// </summary>
    float Exp = 0;
    /// <summary>
    /// TargetExp is where the exp count stops. When the result reaches max level it is replaced by
    /// the exp needed for that level.
    /// </summary>
    int TargetExp = 0, SkillLevel = 0, SkillUp = 0;
    bool IsLevelMax = false;
    bool IsSync = false;
    /// <summary>
    /// Per-stat bonus values from the caller; an entry above zero shows the matching SuccessAddList
    /// row. The array can have at most four entries, one for each row.
    /// </summary>
    int[] SyncAdd;
    /// <summary>
    /// Zero plays the "Success01" clip and the normal sound; any other value plays "Success0" +
    /// (BigSuccess + 1) and the good sound.
    /// </summary>
    int BigSuccess = 0;
    /// <summary>
    /// Cleared when LoadCharFull starts and set when it finishes; StartEffect polls it so the
    /// materials fly in only after the portrait is placed.
    /// </summary>
    bool LockCharComplete = false;

    /// <summary>
    /// Held true between SkipButtonDown and SkipButtonUp. UpgradeEffect reads it to jump straight
    /// to the final exp, and LevelUpEffect reads it to stop early.
    /// </summary>
    bool isSkipClick = false;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy or DestroyUI; the static Show methods test it to
    /// decide whether the prefab must be created.
    /// </summary>
    public static AS_CharSpecialEffectClass instance = null;

    /// <summary>
    /// Jagged table: RunePos[n - 1] holds the n positions used when n materials are shown, so row
    /// lengths are 1 to 5.
    /// </summary>
    Vector3[][] RunePos = new Vector3[5][];

    /// <summary>
    /// Caches every child reference used later, so the prefab must contain each named path;
    /// Transform.Find returns null for a missing child, and the following .gameObject or
    /// GetComponent call then throws.
    /// </summary>
    void Awake()
    {
        instance = this;

        // The bars are looked up once here, so bars created after this component wakes are not
        // hidden or restored.
        if (GameObject.Find("TopBar") != null)
        {
            TopBarLayer = GameObject.Find("TopBar").gameObject;
        }
        if (GameObject.Find("MainButtonBar") != null)
        {
            MainButtonBar = GameObject.Find("MainButtonBar").gameObject;
        }

        CharFull_ = CharSpecialEffectLayer.transform.Find("CharFull").gameObject;
        MeshCharFull = CharFull_.transform.Find("CharFull").GetComponent<MeshRenderer>();
        // The portrait quads are switched to an alpha-blended unlit shader and hidden until
        // LoadCharFull gives them a texture.
        MeshCharFull.GetComponent<Renderer>().material.shader = Shader.Find("Unlit Texture Alpha Blended");
        MeshCharFull.GetComponent<Renderer>().enabled = false;
        CharFullEff_ = CharSpecialEffectLayer.transform.Find("CharFullEff").gameObject;
        MeshCharFullEff = CharFullEff_.transform.Find("CharFullEff").GetComponent<MeshRenderer>();
        MeshCharFullEff.GetComponent<Renderer>().material.shader = Shader.Find("Unlit Texture Alpha Blended");
        MeshCharFullEff.GetComponent<Renderer>().enabled = false;
        CharFullFadeInOut = CharFull_.gameObject.GetComponent<UIFadeInOut>();
        CharFullEffFadeInOut = CharFullEff_.gameObject.GetComponent<UIFadeInOut>();

        StuffCenter = CharSpecialEffectLayer.transform.Find("Center").gameObject;
        StuffFadeInOut = StuffCenter.GetComponent<UIFadeInOut>();
        // All five slots start inactive; the setup coroutines activate only the slots that have a
        // valid material id.
        for (int i = 0; i < 5; i++)
        {
            Stuff[i] = StuffCenter.transform.Find("Stuff" + i).gameObject;
            Stuff[i].SetActive(false);
            Icon[i] = Stuff[i].transform.Find("Icon").gameObject;
            MeshCharIcon[i] = Icon[i].transform.Find("Char").GetComponent<MeshRenderer>();
            // Icon quads get a particle alpha-blend shader so their textures draw with
            // transparency.
            MeshCharIcon[i].GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
            SpriteElement[i] = Icon[i].transform.Find("Element").GetComponent<tk2dSprite>();
            StuffLight[i] = Stuff[i].transform.Find("Light").gameObject;
            SpriteStuffLight[i] = StuffLight[i].GetComponent<tk2dSprite>();
        }

        BGLight = CharSpecialEffectLayer.transform.Find("Light").gameObject;
        SpriteBGLight = BGLight.GetComponent<tk2dSprite>();

        SuccessLayer = CharSpecialEffectLayer.transform.Find("Success").gameObject;
        SuccessText = SuccessLayer.transform.Find("TextSuccess").gameObject;
        SuccessSkillUp = SuccessLayer.transform.Find("TextSkillUp").gameObject;
        SuccessSyncRate = SuccessLayer.transform.Find("TextSync").gameObject;
        SuccessAdd = SuccessLayer.transform.Find("TextAdd").gameObject;
        SuccessAddList[0] = SuccessAdd.transform.Find("AddHp").gameObject;
        SuccessAddList[1] = SuccessAdd.transform.Find("AddAtk").gameObject;
        SuccessAddList[2] = SuccessAdd.transform.Find("AddDef").gameObject;
        SuccessAddList[3] = SuccessAdd.transform.Find("AddHel").gameObject;

        ExpEffect = SuccessLayer.transform.Find("Exp").gameObject;

        ExpBarCover = ExpEffect.transform.Find("ExpBarCover").gameObject;

        TextMeshExp = ExpEffect.transform.Find("Exp").GetComponent<tk2dTextMesh>();
        TextMeshLevel = ExpEffect.transform.Find("Level").GetComponent<tk2dTextMesh>();
        TextMeshSkill = ExpEffect.transform.Find("SkillLevel").GetComponent<tk2dTextMesh>();

        TextLevelUp = SuccessLayer.transform.Find("TextLevelUp").gameObject;
        // The indices must match the Sprite0..Sprite7 names under TextLevelUp.
        for (int i = 0; i < 8; i++)
        {
            LevelUpFadeInOut[i] = TextLevelUp.transform.Find("Sprite" + i).GetComponent<UIFadeInOut>();
            LevelUpColor[i] = TextLevelUp.transform.Find("Sprite" + i).GetComponent<UIEffectColor>();
        }

        TextSkillUp = SuccessLayer.transform.Find("TextSkillUp").gameObject;
        for (int i = 0; i < 13; i++)
        {
            SkillUpFadeInOut[i] = TextSkillUp.transform.Find("Sprite" + i).GetComponent<UIFadeInOut>();
        }

        CloseButton = CharSpecialEffectLayer.transform.Find("CloseButton").gameObject;

        Close2Button = CharSpecialEffectLayer.transform.Find("Close2Button").gameObject;

        // Rows sized 1 to 5, so that row i holds exactly i + 1 positions.
        for (int i = 0; i < 5; i++)
        {
            RunePos[i] = new Vector3[i + 1];
        }
        // The flat lists are read in row order: 1 entry for one material, then 2, 3, 4 and 5. The
        // five rows form a point, a pair, a triangle, a diamond and a pentagon.
        float[] RunePosX = new float[] { 
            0,
            -250, 250,
            0, 300, -300,
            0, 350, 0, -350,
            0, 330, 200, -200, -330 
        };
        float[] RunePosY = new float[] {
            350,
            0, 0,
            300, -150, -150,
            350, 0, -350, 0,
            350, 100, -270, -270, 100 
        };
        // index walks the flat arrays across all rows, 0 to 14. For example, row 2 takes entries 3
        // to 5, giving (0,300), (300,-150) and (-300,-150).
        int index = 0;
        for (int i = 0; i < 5; i++)
        {
            for (int j = 0; j < i + 1; j++)
            {
                // Vector3 is a struct held in the array, so Set writes into the stored element in
                // place.
                RunePos[i][j].Set(RunePosX[index], RunePosY[index], 0);
                index++;
            }
        }
    }

    /// <summary>
    /// Clears the static handle so the next Show call rebuilds the layer and never reaches a
    /// destroyed component.
    /// </summary>
    void OnDestroy()
    {
        instance = null;
    }

    /// <summary>
    /// Instantiates the layer prefab under the main UI camera's middle-center anchor and leaves it
    /// inactive. instance is expected to be assigned by this component's Awake during
    /// instantiation, and does nothing if a layer already exists.
    /// </summary>
    public static void CreateUI()
    {
        if (instance == null)
        {
            GameObject loadPrefab = Resources.Load("UIPrefabs/CharSpecialEffectLayer", typeof(GameObject)) as GameObject;
            GameObject theObject = (GameObject)Instantiate(loadPrefab);
            // Transform.Find on the returned object throws if the anchor path is absent from the
            // scene.
            theObject.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
            // Parenting changes the local position, so the prefab's own local position is copied
            // back afterwards.
            theObject.transform.localPosition = loadPrefab.transform.localPosition;
            theObject.SetActive(false);
        }
    }

    /// <summary>
    /// Destroys the layer object and drops the static handle; does nothing when no layer exists.
    /// </summary>
    public static void DestroyUI()
    {
        if (instance != null)
        {
            Destroy(instance.CharSpecialEffectLayer);
            instance = null;
        }
    }

    /// <summary>
    /// Ends the effect for either close button. The caller's callback runs first, while the layer
    /// still exists. The layer is then hidden, the bars restored, the per-run magic objects
    /// destroyed, and finally the whole layer.
    /// </summary>
    void CloseButtonClick()
    {
        if (ReturnCallBack != null)
        {
            ReturnCallBack();
        }
        CharSpecialEffectLayer.SetActive(false);
        if (TopBarLayer != null)
        {
            TopBarLayer.gameObject.SetActive(true);
        }
        if (MainButtonBar != null)
        {
            MainButtonBar.gameObject.SetActive(true);
        }
        if (Magic != null)
        {
            Destroy(Magic);
        }
        Magic = null;
        if (Magic2 != null)
        {
            Destroy(Magic2);
        }
        Magic2 = null;
        MagicFadeInOut = null;
        Magic2FadeInOut = null;
        DestroyUI();
        // Frees textures and prefabs loaded for this run now that the layer and magic objects are
        // gone.
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Press and release handlers drive isSkipClick; a held press makes the exp counter finish at
    /// once.
    /// </summary>
    public void SkipButtonDown()
    {
        isSkipClick = true;
    }

    public void SkipButtonUp()
    {
        isSkipClick = false;
    }

    /// <summary>
    /// Entry point for the upgrade effect. stuffId lists material character ids, where an id of
    /// zero or less leaves that slot empty. exp and targetExp are the character's exp before and
    /// after the upgrade. skillUp counts skill levels gained. add holds the per-stat bonuses.
    /// </summary>
    public static void ShowUpgradeEff(int charId, int[] stuffId, int skillLevel, int skillUp, int bigSuccess, int exp, int targetExp, bool sync, int[] add, System.Action callBack)
    {
        if (instance == null)
        {
            CreateUI();
        }
        // Checked again because CreateUI only succeeds in setting instance if the prefab's Awake
        // ran.
        if (instance != null)
        {
            instance.UpgradeEff(charId, stuffId, skillLevel, skillUp, bigSuccess, exp, targetExp, sync, add, callBack);
        }
    }

    /// <summary>
    /// Activates the layer, then runs the whole sequence from coUpgradeEff.
    /// </summary>
    public void UpgradeEff(int charId, int[] stuffId, int skillLevel, int skillUp, int bigSuccess, int exp, int targetExp, bool sync, int[] add, System.Action callBack)
    {
        CharSpecialEffectLayer.SetActive(true);
        StartCoroutine(coUpgradeEff(charId, stuffId, skillLevel, skillUp, bigSuccess, exp, targetExp, sync, add, callBack));
    }

    /// <summary>
    /// Setup half of the upgrade effect. It prepares exp and level text, loads the portrait and
    /// material icons, resets every result element to hidden, then hands off to StartEffect.
    /// </summary>
    IEnumerator coUpgradeEff(int charId, int[] stuffId, int skillLevel, int skillUp, int bigSuccess, int exp, int targetExp, bool sync, int[] add, System.Action callBack)
    {
        IsUpgrade = true;
        if (TopBarLayer != null)
        {
            TopBarLayer.gameObject.SetActive(false);
        }
        if (MainButtonBar != null)
        {
            MainButtonBar.gameObject.SetActive(false);
        }

        CharId = charId;
        Level = 1;
        // Starting exp is capped at the target so the counter never runs backwards; exp 900 with
        // target 700 starts at 700.
        Exp = exp > targetExp ? targetExp : exp;
        SkillLevel = skillLevel;
        SkillUp = skillUp;
        BigSuccess = bigSuccess;
        IsSync = sync;
        SyncAdd = add;
        AS_CharacterDefine CharDef = AS_CharacterTable.Instance.GetCharDefine(CharId);
        // The starting level is looked up from the character's exp table, beginning at level 1. A
        // result of zero or less is raised to 1.
        Level = AS_CharacterExpTable.instance.FindNextLevel(CharDef.expTableID, Level, (int)Exp);
        Level = Level <= 0 ? 1 : Level;
        int TargetLevel = AS_CharacterExpTable.instance.FindNextLevel(CharDef.expTableID, Level, targetExp);
        IsLevelMax = false;
        // When the target lands on max level, counting stops at that level's exp threshold rather
        // than at the raw target.
        if (TargetLevel == CharDef.maxLevel)
        {//達最高等
            IsLevelMax = true;
            if (Exp != targetExp)
            {
                TargetExp = AS_CharacterExpTable.instance.GetExp(CharDef.expTableID, TargetLevel);
                TextMeshLevel.text = Level + "/" + CharDef.maxLevel;
            }
            else
            {//原本已為Max
                // Start and target exp are equal at max level, so there is nothing to count; the
                // text shows MAX with an empty bar (cover scale x 0).
                TextMeshExp.text = "0";
                TextMeshLevel.text = "MAX";
                ExpBarCover.transform.localScale = new Vector3(0, 1, 1);
            }
        }
        else
        {
            TargetExp = targetExp;
            TextMeshLevel.text = Level + "/" + CharDef.maxLevel;
        }
        TextMeshSkill.text = SkillLevel.ToString();

        // The callback is stored before any yield, so it is in place even if the layer is closed
        // partway through.
        ReturnCallBack = callBack;

        Magic = Instantiate(Resources.Load("Prefabs/MagicPrefab")) as GameObject;
        Magic.transform.parent = CharSpecialEffectLayer.transform;
        MagicFadeInOut = Magic.GetComponent<UIFadeInOut>();

        CharFull_.gameObject.SetActive(false);
        CharFullEff_.gameObject.SetActive(false);
        // Yielding on the nested coroutine blocks until the portrait texture is loaded and
        // positioned.
        yield return StartCoroutine(LoadCharFull(charId));

        StuffCenter.SetActive(false);
        StuffCenter.transform.localRotation = new Quaternion(0, 0, 0, 0);
        Vector3 _v = new Vector3(1, 1, 1);
        StuffCenter.transform.localScale = _v;
        // Slot i is used only when stuffId has an entry at i and that id is positive; all other
        // slots are switched off.
        for (int i = 0; i < 5; i++)
        {
            if (i < stuffId.Length && stuffId[i] > 0)
            {
                Stuff[i].SetActive(true);
                // The position row is chosen by the array length, not by how many ids are valid,
                // so zero ids leave gaps in the shape. The length must be 1 to 5; for length 3,
                // slot 1 goes to (300,-150).
                Stuff[i].transform.localPosition = RunePos[stuffId.Length - 1][i];
                Icon[i].transform.localScale = _v;
                Icon[i].transform.localRotation = new Quaternion(0, 0, 0, 0);
                AS_CharacterDefine def = AS_CharacterTable.Instance.GetCharDefine(stuffId[i]);
                SpriteElement[i].SetSprite(AS_Define.ParseElement(def.element1, def.spCard));
                AssetsBundleObj obj = AS_AssetsBundleManageClass.instance.LoadIconResolvingAlias(stuffId[i], false);
                // Icons load one after another, and the coroutine waits on each before moving to
                // the next slot.
                while (!obj.Loaded)
                {
                    yield return null;
                }
                MeshCharIcon[i].material.mainTexture = obj.texture;
                // A failed icon load leaves a null texture, and the renderer is then turned off
                // instead of drawing a blank quad.
                MeshCharIcon[i].GetComponent<Renderer>().enabled = obj.texture != null;
                StuffLight[i].SetActive(false);
                StuffLight[i].transform.localScale = _v;
            }
            else
            {
                Stuff[i].SetActive(false);
            }
        }

        Magic.SetActive(true);
        MagicFadeInOut.ScaleEffect(0.01f, 1.05f, 1, false);

        SuccessLayer.SetActive(false);
        SuccessText.SetActive(false);
        SuccessSkillUp.SetActive(false);
        SuccessAdd.SetActive(false);
        SuccessSyncRate.SetActive(false);
        ExpEffect.SetActive(true);
        TextLevelUp.SetActive(false);
        TextSkillUp.SetActive(false);

        // The background light starts dim at alpha 0.375.
        SpriteBGLight.color = new Color(1, 1, 1, 0.375f);

        CloseButton.SetActive(false);
        Close2Button.SetActive(false);

        // Started without yielding, so this coroutine finishes here and StartEffect drives the
        // rest.
        StartCoroutine(StartEffect());
    }

    /// <summary>
    /// Entry point for the evolve effect. charId is shown first and then replaced by newCharId.
    /// Material ids of zero or less are skipped.
    /// </summary>
    public static void ShowEvolveEff(int charId, int[] stuffId, int newCharId, System.Action callBack)
    {
        if (instance == null)
        {
            CreateUI();
        }
        if (instance != null)
        {
            instance.EvolveEff(charId, stuffId, newCharId, callBack);
        }
    }

    /// <summary>
    /// Activates the layer, then runs the sequence from coEvolveEff.
    /// </summary>
    public void EvolveEff(int charId, int[] stuffId, int newCharId, System.Action callBack)
    {
        CharSpecialEffectLayer.SetActive(true);
        StartCoroutine(coEvolveEff(charId, stuffId, newCharId, callBack));
    }

    /// <summary>
    /// Setup half of the evolve effect. It differs from the upgrade setup in three ways: it loads
    /// two portraits, packs the materials into consecutive positions, and leaves the exp panel
    /// hidden.
    /// </summary>
    IEnumerator coEvolveEff(int charId, int[] stuffId, int newCharId, System.Action callBack)
    {
        IsUpgrade = false;
        if (TopBarLayer != null)
        {
            TopBarLayer.gameObject.SetActive(false);
        }
        if (MainButtonBar != null)
        {
            MainButtonBar.gameObject.SetActive(false);
        }

        ReturnCallBack = callBack;

        Magic2 = Instantiate(Resources.Load("Prefabs/Magic2Prefab")) as GameObject;
        Magic2.transform.parent = CharSpecialEffectLayer.transform;
        Magic2FadeInOut = Magic2.GetComponent<UIFadeInOut>();

        CharFull_.gameObject.SetActive(false);
        CharFullEff_.gameObject.SetActive(false);
        // Loads the current portrait into MeshCharFull and the evolved one into MeshCharFullEff;
        // the evolved portrait stays invisible until EvolveEffect fades it in.
        yield return StartCoroutine(LoadCharFull(charId, newCharId));

        StuffCenter.SetActive(false);
        StuffCenter.transform.localRotation = new Quaternion(0, 0, 0, 0);
        Vector3 _v = new Vector3(1, 1, 1);
        StuffCenter.transform.localScale = _v;

        // Valid ids are counted first so the position row matches the number actually shown.
        int stuffCount = 0;
        int slot = 0;
        for (int i = 0; i < 5; i++)
        {
            if (i < stuffId.Length && stuffId[i] > 0)
            {
                stuffCount++;
            }
        }

        for (int i = 0; i < 5; i++)
        {
            if (i < stuffId.Length && stuffId[i] > 0)
            {
                Stuff[i].SetActive(true);
                // slot advances only for valid ids, so positions stay packed. With stuffId {0, 5,
                // 0, 7}, the count is 2, slot 1 gets RunePos[1][0] = (-250,0) and slot 3 gets
                // RunePos[1][1] = (250,0).
                Stuff[i].transform.localPosition = RunePos[stuffCount - 1][slot++];
                Icon[i].transform.localScale = _v;
                Icon[i].transform.localRotation = new Quaternion(0, 0, 0, 0);
                AS_CharacterDefine def = AS_CharacterTable.Instance.GetCharDefine(stuffId[i]);
                SpriteElement[i].SetSprite(AS_Define.ParseElement(def.element1, def.spCard));
                AssetsBundleObj obj = AS_AssetsBundleManageClass.instance.LoadIconResolvingAlias(stuffId[i], false);
                while (!obj.Loaded)
                {
                    yield return null;
                }
                MeshCharIcon[i].material.mainTexture = obj.texture;
                MeshCharIcon[i].GetComponent<Renderer>().enabled = obj.texture != null;
                StuffLight[i].SetActive(false);
                StuffLight[i].transform.localScale = _v;
            }
            else
            {
                Stuff[i].SetActive(false);
            }
        }

        Magic2.SetActive(true);
        Magic2FadeInOut.ScaleEffect(0.01f, 1.1f, 1, false);

        SuccessLayer.SetActive(false);
        SuccessText.SetActive(false);
        SuccessSkillUp.SetActive(false);
        // Evolve shows no exp or level panel.
        ExpEffect.SetActive(false);
        TextLevelUp.SetActive(false);
        TextSkillUp.SetActive(false);

        CloseButton.SetActive(false);
        Close2Button.SetActive(false);

        StartCoroutine(StartEffect());
    }

    /// <summary>
    /// Shared middle of both effects. It blocks UI input, waits for the portrait, drops the
    /// materials in from above, flashes their lights and then pulls them into the character. At the
    /// end it chooses UpgradeEffect or EvolveEffect from IsUpgrade.
    /// </summary>
    IEnumerator StartEffect()
    {
        // Input stays off until the result phase, so neither close button nor the skip button can
        // act during the intro.
        if (tk2dUIManager.Instance != null)
        {
            tk2dUIManager.Instance.InputEnabled = false;
        }

        // One extra frame after the load flag lets the portrait's new position and scale take
        // effect before the materials move.
        while (!LockCharComplete)
        {
            yield return null;
        }
        yield return null;

        // StuffCenter is moved on its vertical axis from 1500 down to 0 and activated after the
        // move is started.
        StuffFadeInOut.MoveEffectV(1500, 0, 3000, false);
        StuffCenter.SetActive(true);

        do
        {
            yield return null;
        }
        while (!StuffFadeInOut.IsMoveEnd());
        yield return new WaitForSeconds(0.5f);

        // Each shown slot grows its light and shrinks its icon over the same duration value, so
        // the icon appears to dissolve into light.
        for (int i = 0; i < 5; i++)
        {
            if (Stuff[i].activeSelf)
            {
                StuffLight[i].GetComponent<UIFadeInOut>().ScaleEffect(0.01f, 1.05f, 2, false);
                StuffLight[i].SetActive(true);
                Icon[i].GetComponent<UIFadeInOut>().ScaleHideEffect(2, false);
            }
        }
        // The light in slot 0 is used as the timing reference for all slots, since they all start
        // together.
        UIFadeInOut lastF = StuffLight[0].GetComponent<UIFadeInOut>();
        do
        {
            yield return null;
        }
        while (!lastF.IsScaleEnd());
        yield return new WaitForSeconds(0.5f);

        // The sound loader component is added on first use and reset before each load, so one
        // component serves every sound played here.
        AS_AssetsBundleSoundClass sound = this.gameObject.GetComponent<AS_AssetsBundleSoundClass>();
        if (sound == null)
        {
            sound = this.gameObject.AddComponent<AS_AssetsBundleSoundClass>();
        }
        sound.Reset();
        sound.Load("light");

        AudioClip adc = sound.voiceClip;
        if (adc != null)
        {
            // The clip plays through the AudioSource on this object at the global sound-effect
            // volume, and is skipped when loading produced no clip.
            this.GetComponent<AudioSource>().PlayOneShot(adc, AS_GlobalData.Instance.sfxVolume);
        }

        // Slot 1 is active only when there is more than one material. In that case the group spins
        // for 0.2 s at 750 degrees per second, about 150 degrees, before converging.
        if (Stuff[1].activeSelf)
        {
            float RotateTime = 0.2f;
            do
            {
                RotateTime -= Time.deltaTime;
                StuffCenter.transform.Rotate(0, 0, -Time.deltaTime * 750f);
                yield return null;
            }
            while (RotateTime >= 0);
        }
        // The group moves toward a point 80 units above the portrait's origin while the loop below
        // pulls each material toward the group's center.
        StuffFadeInOut.MoveEffectV(0, CharFull_.transform.localPosition.y + 80, 4000, false);
        bool RotEnd = false;
        do
        {
            if (Stuff[1].activeSelf)
            {
                StuffCenter.transform.Rotate(0, 0, -Time.deltaTime * 750f);
            }
            for (int i = 0; i < 5; i++)
            {
                if (Stuff[i].activeSelf)
                {
                    Vector3  _v2, _v;
                    _v = _v2 = Stuff[i].transform.localPosition;
                    _v.Normalize();
                    _v = _v * Time.deltaTime * 1200;
                    // Each frame a material steps 1200 units per second toward the center. Once a
                    // step would be as long as the remaining distance, the whole convergence ends.
                    // For example, from (300,-150), about 335 units away, this takes roughly 0.28
                    // s.
                    if (_v.x * _v.x + _v.y * _v.y < _v2.x * _v2.x + _v2.y * _v2.y)
                    {
                        Stuff[i].transform.localPosition -= _v;
                    }
                    else
                    {
                        // break leaves only the slot loop; the frame still yields, and then the
                        // outer loop ends.
                        RotEnd = true;
                        break;
                    }
                    _v = StuffLight[i].transform.localScale;
                    // Light scale shrinks by 1.5 per second in x and y together while the
                    // materials travel.
                    _v.x = _v.y = _v.x - Time.deltaTime * 1.5f;
                    StuffLight[i].transform.localScale = _v;
                }
            }
            yield return null;
        }
        while (!RotEnd);
        // The materials are hidden before the result phase begins.
        StuffCenter.SetActive(false);

        if (IsUpgrade)
        {
            StartCoroutine(UpgradeEffect());
        }
        else
        {
            StartCoroutine(EvolveEffect());
        }
    }

    /// <summary>
    /// Result phase of the upgrade. It pulses the portrait, shows the success banner and sound,
    /// then counts exp up level by level with level-up text. After that it plays one skill-up burst
    /// per gained skill level, then shows the sync text and the stat bonus rows, and finally shows
    /// CloseButton.
    /// </summary>
    IEnumerator UpgradeEffect()
    {
        // The portrait and its glow copy scale together. The portrait's own scale is the one
        // awaited, and the glow is hidden once it ends.
        CharFullFadeInOut.ScaleEffect(1, 1.1f, 6.5f, false);
        CharFullEff_.gameObject.SetActive(true);
        CharFullEffFadeInOut.ScaleEffect(0.8f, 1.4f, 7.5f, false);
        do
        {
            yield return null;
        }
        while (!CharFullFadeInOut.IsScaleEnd());
        CharFullEff_.gameObject.SetActive(false);

        yield return new WaitForSeconds(0.25f);

        SuccessLayer.SetActive(true);
        // The animation clip is picked by name from BigSuccess; 0 plays "Success01".
        SuccessText.transform.Find("Compose_Eff01").GetComponent<Animation>().Play("Success0" + (BigSuccess + 1));
        SuccessText.SetActive(true);

        AS_AssetsBundleSoundClass sound = this.gameObject.GetComponent<AS_AssetsBundleSoundClass>();
        if (sound == null)
        {
            sound = this.gameObject.AddComponent<AS_AssetsBundleSoundClass>();
        }
        sound.Reset();

        if (BigSuccess == 0)
        {
            sound.Load("Comp_Normal");
        }
        else
        {
            sound.Load("Comp_Good");
        }

        AudioClip adc = sound.voiceClip;
        if (adc != null)
        {
            this.GetComponent<AudioSource>().PlayOneShot(adc, AS_GlobalData.Instance.sfxVolume);
        }

        // Input is enabled here so the skip button can be held during the exp count; isSkipClick
        // is cleared so a press from earlier does not carry over.
        if (tk2dUIManager.Instance != null)
        {
            tk2dUIManager.Instance.InputEnabled = true;
        }
        isSkipClick = false;

        AS_CharacterDefine CharDef = AS_CharacterTable.Instance.GetCharDefine(CharId);
        // The level is looked up again from the current Exp, and the thresholds for that level and
        // the next set the bar's range.
        Level = AS_CharacterExpTable.instance.FindNextLevel(CharDef.expTableID, Level, (int)Exp);
        int expCur = AS_CharacterExpTable.instance.GetExp(CharDef.expTableID, Level);
        int expNext = AS_CharacterExpTable.instance.GetExp(CharDef.expTableID, Level + 1);
        // A next threshold of zero, or a level already at the cap, means there is no bar to fill,
        // so exp jumps to the target and the bar shows empty.
        if (expNext == 0 || Level >= CharDef.maxLevel)
        {//Max
            Exp = TargetExp;
            TextMeshExp.text = "0";
            ExpBarCover.transform.localScale = new Vector3(0, 1, 1);
        }
        else
        {
            do
            {
                // While skip is held, the loop sets exp to the target, finds the final level,
                // draws the final text and bar in one step, and ends the count without any
                // level-up animation.
                if (isSkipClick)
                {
                    Exp = TargetExp;
                    Level = AS_CharacterExpTable.instance.FindNextLevel(CharDef.expTableID, Level, (int)Exp);
                    if (Level >= CharDef.maxLevel)
                    {
                        TextMeshExp.text = "0";
                        ExpBarCover.transform.localScale = new Vector3(0, 1, 1);
                        TextMeshLevel.text = CharDef.maxLevel + "/" + CharDef.maxLevel;
                    }
                    else
                    {
                        expCur = AS_CharacterExpTable.instance.GetExp(CharDef.expTableID, Level);
                        expNext = AS_CharacterExpTable.instance.GetExp(CharDef.expTableID, Level + 1);
                        TextMeshExp.text = ((int)(expNext - Exp)).ToString();
                        TextMeshLevel.text = Level + "/" + CharDef.maxLevel;
                        Vector3 _s = new Vector3(1, 1, 1);
                        // The cover scale is the unfilled fraction of the current level. With
                        // expCur 100, expNext 300 and Exp 150, x is 1 - 50/200 = 0.75. The value
                        // is kept at zero or above.
                        _s.x = 1 - ((Exp - expCur) / (expNext - expCur));
                        if (_s.x < 0)
                        {
                            _s.x = 0;
                        }
                        ExpBarCover.transform.localScale = _s;
                    }
                    break;
                }

                // The rate is proportional to the level's span, so any level fills in about 1/1.5,
                // roughly 0.67 s, whatever its size.
                Exp += Time.deltaTime * (expNext - expCur) * 1.5f;
                if (isSkipClick)
                {
                    Exp = TargetExp;
                }
                // Exp is clamped first to the level threshold, then to the target, so a frame
                // never skips past a level-up or past the end.
                if (Exp > expNext)
                {
                    Exp = expNext;
                }
                if (Exp > TargetExp)
                {
                    Exp = TargetExp;
                }
                Vector3 _s2 = new Vector3(1, 1, 1);
                TextMeshExp.text = ((int)(expNext - Exp)).ToString();
                _s2.x = 1 - ((Exp - expCur) / (expNext - expCur));
                if (_s2.x < 0)
                {
                    _s2.x = 0;
                }
                ExpBarCover.transform.localScale = _s2;

                // Exact equality holds only when the clamp above set Exp to the threshold, which
                // marks a level-up.
                if (Exp == expNext)
                {
                    if (Level + 1 <= CharDef.maxLevel)
                    {
                        Level++;
                    }
                    TextMeshLevel.text = Level + "/" + CharDef.maxLevel;
                    StartCoroutine(LevelUpEffect());

                    // For each of the eight sprites, the loop waits until its current move ends
                    // and then starts a second move on it. A held skip stops the waiting at once.
                    for (int i = 0; i < 8; i++)
                    {
                        do
                        {
                            if (isSkipClick)
                            {
                                break;
                            }
                            yield return null;
                        }
                        while (!LevelUpFadeInOut[i].IsMoveEnd());
                        LevelUpFadeInOut[i].MoveEffectV(150, 50, 2500, false);
                    }
                    do
                    {
                        if (isSkipClick)
                        {
                            break;
                        }
                        yield return null;
                    }
                    while (!LevelUpFadeInOut[7].IsMoveEnd());
                    // Hiding TextLevelUp also makes a LevelUpEffect still running stop at its next
                    // check.
                    TextLevelUp.SetActive(false);
                    // At the cap the count ends even if Exp is below TargetExp. Otherwise the bar
                    // range moves to the next level, and a missing threshold (zero) also ends the
                    // count.
                    if (Level >= CharDef.maxLevel)
                    {
                        break;
                    }
                    else
                    {
                        expCur = AS_CharacterExpTable.instance.GetExp(CharDef.expTableID, Level);
                        expNext = AS_CharacterExpTable.instance.GetExp(CharDef.expTableID, Level + 1);
                        if (expNext == 0)
                        {
                            break;
                        }
                    }
                }

                // While skip is held the loop does not yield, so the next pass immediately takes
                // the skip branch.
                if (!isSkipClick)
                {
                    yield return null;
                }
            }
            while (Exp < TargetExp);
        }

        isSkipClick = false;

        // Each pass adds one skill level to the text and replays all 13 sprites, staggered by 0.03
        // s. It then waits for the last sprite's scale to end, plus one second.
        while (SkillUp > 0)
        {
            TextSkillUp.SetActive(true);
            SkillUp--;
            SkillLevel++;
            TextMeshSkill.text = SkillLevel.ToString();

            for (int i = 0; i < 13; i++)
            {
                SkillUpFadeInOut[i].gameObject.SetActive(false);
            }
            for (int i = 0; i < 13; i++)
            {
                SkillUpFadeInOut[i].gameObject.SetActive(true);
                SkillUpFadeInOut[i].ScaleEffect(0.01f, 1.5f, 3, false);
                yield return new WaitForSeconds(0.03f);
            }
            do
            {
                yield return null;
            }
            while (!SkillUpFadeInOut[12].IsScaleEnd());
            yield return new WaitForSeconds(1f);
            TextSkillUp.SetActive(false);
        }

        if (IsSync)
        {
            SuccessSyncRate.SetActive(true);
            yield return new WaitForSeconds(0.75f);
        }

        // Rows slide in 0.4 s apart, one for each positive bonus. The second loop waits for each
        // row's move to end before hiding it.
        for (int i = 0; i < SyncAdd.Length; i++)
        {
            if (SyncAdd[i] > 0)
            {
                SuccessAdd.SetActive(true);
                SuccessAddList[i].SetActive(true);
                SuccessAddList[i].GetComponent<UIFadeInOut>().MoveEffectV(-400, -250, 1000, false);
                SuccessAddList[i].transform.Find("Value").GetComponent<tk2dTextMesh>().text = "+" + SyncAdd[i];
                yield return new WaitForSeconds(0.4f);
            }
        }
        for (int i = 0; i < SyncAdd.Length; i++)
        {
            if (SyncAdd[i] > 0)
            {
                while (!SuccessAddList[i].GetComponent<UIFadeInOut>().IsMoveEnd())
                {
                    yield return null;
                }
                SuccessAddList[i].SetActive(false);
            }
        }
        SuccessAdd.SetActive(false);
        yield return new WaitForSeconds(0.75f);

        // Input is enabled again here because the skip phase may have been skipped or ended early.
        if (tk2dUIManager.Instance != null)
        {
            tk2dUIManager.Instance.InputEnabled = true;
        }
        CloseButton.SetActive(true);
    }

    /// <summary>
    /// Runs beside UpgradeEffect's counting loop. It starts the eight level-up sprites 0.025 s
    /// apart, each moving upward and fading alpha from 0 to 1 over 0.35 s.
    /// </summary>
    IEnumerator LevelUpEffect()
    {
        TextLevelUp.SetActive(true);
        for (int i = 0; i < 8; i++)
        {
            // All sprites are hidden first so a second level-up restarts the sequence from
            // Sprite0.
            LevelUpFadeInOut[i].gameObject.SetActive(false);
        }
        for (int i = 0; i < 8; i++)
        {
            if (isSkipClick)
            {
                break;
            }
            // The run stops early when skip is held or when UpgradeEffect has already hidden
            // TextLevelUp.
            if (!TextLevelUp.activeSelf)
            {
                break;
            }
            LevelUpFadeInOut[i].gameObject.SetActive(true);
            LevelUpFadeInOut[i].MoveEffectV(0, 150, 3500, false);
            LevelUpColor[i].ColorStart.a = 0;
            LevelUpColor[i].ColorEnd.a = 1;
            LevelUpColor[i].LifeTime = 0.35f;
            LevelUpColor[i].ReStart();
            yield return new WaitForSeconds(0.025f);
        }
    }

    /// <summary>
    /// Result phase of the evolve effect. The old portrait fades to black while the background
    /// light flares. The old portrait then fades out as the new one fades in from transparent. The
    /// light shrinks back, the evolve sound plays and Close2Button appears.
    /// </summary>
    IEnumerator EvolveEffect()
    {
        UIEffectColor eff = MeshCharFull.GetComponent<UIEffectColor>();
        eff.ColorStart = new Color(1, 1, 1, 1);
        eff.ColorEnd = new Color(0, 0, 0, 1);
        eff.LifeTime = 0.5f;
        eff.ReStart();
        eff = BGLight.GetComponent<UIEffectColor>();
        eff.ColorStart.a = 0;
        eff.ColorEnd.a = 1;
        eff.LifeTime = 0.5f;
        eff.ReStart();

        Vector3 _v;
        // The light grows 10 units of scale per second until it reaches 4; from a scale of 1 that
        // takes about 0.3 s.
        do
        {
            _v = BGLight.transform.localScale;
            _v.x += Time.deltaTime * 10;
            _v.y = _v.x;
            BGLight.transform.localScale = _v;
            yield return null;
        }
        while (_v.x < 4);
        yield return new WaitForSeconds(0.5f);

        // The old portrait goes from opaque black to transparent while the new one goes from
        // transparent black to full white, both over 0.5 s.
        eff = MeshCharFull.GetComponent<UIEffectColor>();
        eff.ColorStart = new Color(0, 0, 0, 1);
        eff.ColorEnd = new Color(0, 0, 0, 0);
        eff.LifeTime = 0.5f;
        eff.ReStart();
        eff = MeshCharFullEff.GetComponent<UIEffectColor>();
        eff.ColorStart = new Color(0, 0, 0, 0);
        eff.ColorEnd = new Color(1, 1, 1, 1);
        eff.LifeTime = 0.5f;
        eff.ReStart();
        // eff now refers to the new portrait's color effect, so the wait ends when the fade-in
        // finishes.
        do
        {
            yield return null;
        }
        while (!eff.IsEnd());
        yield return new WaitForSeconds(0.5f);

        eff = BGLight.GetComponent<UIEffectColor>();
        eff.ColorStart.a = 1;
        eff.ColorEnd.a = 0.7f;
        eff.LifeTime = 0.5f;
        eff.ReStart();
        // The light shrinks at the same rate and is clamped at 1, which also ends the loop; its
        // alpha settles at 0.7.
        do
        {
            _v = BGLight.transform.localScale;
            _v.x -= Time.deltaTime * 10;
            if (_v.x < 1)
            {
                _v.x = 1;
            }
            _v.y = _v.x;
            BGLight.transform.localScale = _v;
            yield return null;
        }
        while (_v.x > 1);

        AS_AssetsBundleSoundClass sound = this.gameObject.GetComponent<AS_AssetsBundleSoundClass>();
        if (sound == null)
        {
            sound = this.gameObject.AddComponent<AS_AssetsBundleSoundClass>();
        }
        sound.Reset();
        sound.Load("Evolve");

        AudioClip adc = sound.voiceClip;
        if (adc != null)
        {
            this.GetComponent<AudioSource>().PlayOneShot(adc, AS_GlobalData.Instance.sfxVolume);
        }

        yield return new WaitForSeconds(0.3f);

        if (tk2dUIManager.Instance != null)
        {
            tk2dUIManager.Instance.InputEnabled = true;
        }
        Close2Button.SetActive(true);
    }

    /// <summary>
    /// Loads the portrait for the upgrade effect. It first tries the Resources file for the
    /// alias-resolved id, then falls back to the asset bundle loader. It places the portrait and
    /// its glow copy according to texture height, and sets LockCharComplete at the end.
    /// </summary>
    IEnumerator LoadCharFull(int charID)
    {
        LockCharComplete = false;
        int charID2 = AS_CharacterTable.Instance.ResolveCharFullPicAlias(charID);
        // The id is zero-padded to four digits, so 12 looks for "CharFull/Mon_0012_n".
        MeshCharFull.material.mainTexture = Resources.Load("CharFull/Mon_" + string.Format("{0:D4}", charID2) + "_n", typeof(Texture)) as Texture;
        if (MeshCharFull.material.mainTexture == null)
        {
            // The fallback asks the bundle loader on this object with the unresolved charID. The
            // loader is reset before the request and after its texture is taken.
            TextureLoaderClass tlc = this.gameObject.GetComponent<TextureLoaderClass>();
            tlc.Reset();
            tlc.CharFull(charID, false);
            while (!tlc.Loaded)
            {
                yield return null;
            }
            MeshCharFull.material.mainTexture = tlc.texture;
            tlc.Reset();
        }
        // The glow copy shares the portrait's texture but stays inactive until UpgradeEffect turns
        // it on.
        if (MeshCharFull.material.mainTexture != null)
        {
            CharFull_.gameObject.SetActive(true);
            MeshCharFullEff.material.mainTexture = MeshCharFull.material.mainTexture;
            CharFullEff_.gameObject.SetActive(false);
            MeshCharFull.GetComponent<Renderer>().enabled = true;
            MeshCharFullEff.GetComponent<Renderer>().enabled = true;
            // The vertical offset depends on texture height: 256 or less uses -390; exactly 512
            // uses -420 for the portrait and -440 for the glow; any other height uses -450 and
            // -490.
            if (MeshCharFull.material.mainTexture.height <= 256)
            {
                CharFull_.transform.localPosition = new Vector3(0, -390, -1);
                CharFullEff_.transform.localPosition = new Vector3(0, -390, -1.5f);
            }
            else if (MeshCharFull.material.mainTexture.height == 512)
            {
                CharFull_.transform.localPosition = new Vector3(0, -420, -1);
                CharFullEff_.transform.localPosition = new Vector3(0, -440, -1.5f);
            }
            else
            {
                CharFull_.transform.localPosition = new Vector3(0, -450, -1);
                CharFullEff_.transform.localPosition = new Vector3(0, -490, -1.5f);
            }
            // The quad is scaled to the texture's pixel size and raised by half its height within
            // its parent.
            MeshCharFull.transform.localPosition = new Vector3(0, MeshCharFull.material.mainTexture.height * 0.5f, 0);
            MeshCharFullEff.transform.localPosition = new Vector3(0, MeshCharFull.material.mainTexture.height * 0.5f, 0);
            MeshCharFull.transform.localScale = MeshCharFullEff.transform.localScale = new Vector3(MeshCharFull.material.mainTexture.width, MeshCharFull.material.mainTexture.height, 1);
        }
        else
        {
            MeshCharFull.GetComponent<Renderer>().enabled = false;
            MeshCharFullEff.GetComponent<Renderer>().enabled = false;
        }
        // The glow draws at alpha 0.375 and 1.2 times the portrait's scale.
        MeshCharFull.GetComponent<Renderer>().material.color = new Color(1, 1, 1, 1);
        MeshCharFullEff.GetComponent<Renderer>().material.color = new Color(1, 1, 1, 0.375f);
        CharFullEff_.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);

        // The flag is set even when no texture was found, so StartEffect never waits forever on a
        // failed load.
        LockCharComplete = true;
    }

    /// <summary>
    /// Evolve variant. It uses the ids as given, with no alias resolution, loading the old
    /// character into MeshCharFull and the new one into MeshCharFullEff. Each portrait is placed by
    /// its own texture height.
    /// </summary>
    IEnumerator LoadCharFull(int charID, int newCharId)
    {
        LockCharComplete = false;
        MeshCharFull.material.mainTexture = Resources.Load("CharFull/Mon_" + string.Format("{0:D4}", charID) + "_n", typeof(Texture)) as Texture;
        if (MeshCharFull.material.mainTexture == null)
        {
            TextureLoaderClass tlc = this.gameObject.GetComponent<TextureLoaderClass>();
            tlc.Reset();
            tlc.CharFull(charID, false);
            while (!tlc.Loaded)
            {
                yield return null;
            }
            MeshCharFull.material.mainTexture = tlc.texture;
            tlc.Reset();
        }
        if (MeshCharFull.material.mainTexture != null)
        {
            CharFull_.gameObject.SetActive(true);
            MeshCharFull.GetComponent<Renderer>().enabled = true;
            CharFull_.transform.localPosition = new Vector3(0, -390, -1);
            MeshCharFull.transform.localPosition = new Vector3(0, MeshCharFull.material.mainTexture.height * 0.5f, 0);
            MeshCharFull.transform.localScale = new Vector3(MeshCharFull.material.mainTexture.width, MeshCharFull.material.mainTexture.height, 1);
        }
        else
        {
            MeshCharFull.GetComponent<Renderer>().enabled = false;
        }
        MeshCharFull.GetComponent<Renderer>().material.color = new Color(1, 1, 1, 1);

        // The first position is overwritten by height: a missing texture or a height of 256 or
        // less uses -190, exactly 512 uses -290, and any other height uses -390.
        if (MeshCharFull.material.mainTexture == null || MeshCharFull.material.mainTexture.height <= 256)
        {
            CharFull_.transform.localPosition = new Vector3(0, -190, -1);
        }
        else if (MeshCharFull.material.mainTexture.height == 512)
        {
            CharFull_.transform.localPosition = new Vector3(0, -290, -1);
        }
        else
        {
            CharFull_.transform.localPosition = new Vector3(0, -390, -1);
        }

        // Same Resources-then-bundle lookup for the evolved character, reusing the loader after it
        // was reset above.
        MeshCharFullEff.material.mainTexture = Resources.Load("CharFull/Mon_" + string.Format("{0:D4}", newCharId) + "_n", typeof(Texture)) as Texture;
        if (MeshCharFullEff.material.mainTexture == null)
        {
            TextureLoaderClass tlc = this.gameObject.GetComponent<TextureLoaderClass>();
            tlc.Reset();
            tlc.CharFull(newCharId, false);
            while (!tlc.Loaded)
            {
                yield return null;
            }
            MeshCharFullEff.material.mainTexture = tlc.texture;
            tlc.Reset();
        }
        if (MeshCharFullEff.material.mainTexture != null)
        {
            CharFullEff_.gameObject.SetActive(true);
            MeshCharFullEff.GetComponent<Renderer>().enabled = true;
            CharFullEff_.transform.localPosition = new Vector3(0, -390, -1.5f);
            MeshCharFullEff.transform.localPosition = new Vector3(0, MeshCharFullEff.material.mainTexture.height * 0.5f, 0);
            MeshCharFullEff.transform.localScale = new Vector3(MeshCharFullEff.material.mainTexture.width, MeshCharFullEff.material.mainTexture.height, 1);
        }
        else
        {
            MeshCharFullEff.GetComponent<Renderer>().enabled = false;
        }
        // The new portrait starts fully transparent and black so it is hidden until EvolveEffect
        // fades it to white.
        MeshCharFullEff.material.color = new Color(0, 0, 0, 0);
        CharFullEff_.transform.localScale = new Vector3(1, 1, 1);

        if (MeshCharFullEff.material.mainTexture == null || MeshCharFullEff.material.mainTexture.height <= 256)
        {
            CharFullEff_.transform.localPosition = new Vector3(0, -190, -1.5f);
        }
        else if (MeshCharFullEff.material.mainTexture.height == 512)
        {
            CharFullEff_.transform.localPosition = new Vector3(0, -290, -1.5f);
        }
        else
        {
            CharFullEff_.transform.localPosition = new Vector3(0, -390, -1.5f);
        }

        // Set only after both portraits are loaded, so StartEffect waits for the slower of the two
        // loads.
        LockCharComplete = true;
    }
}
