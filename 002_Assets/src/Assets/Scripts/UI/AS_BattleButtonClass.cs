/*
 * Drives one character's battle button: the HP and barrier bar, the SP counter, the status
 * overlays, and the touch gestures that become attack, skill, charge or slot-swap requests to the
 * battle main. Init binds the button to a character object and to the battle main. SetHP and
 * SetSP, usually through UpdateHPSP, store target values and toggle sprites, and Update animates
 * toward them each frame along with the shake, terrain and charge timers. TouchDown, TouchMove and
 * TouchUp form one gesture: a press, an optional hold that starts a drag, then a release that
 * either drops the button on a slot or is read as a tap or a vertical swipe. StartLoadFace loads
 * two textures in parallel, and IsLoaded reports when both are done.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// This script controls the top character buttons.
/// </summary>
public class AS_BattleButtonClass : MonoBehaviour
{
  /// <summary>
  /// When true, Update stretches the SP text to 1.2 times its height every frame.
  /// EnablePressureState sets it and also tints the SP text.
  /// </summary>
  public bool pressureState;
  /// <summary>
  /// Length in seconds of the HP bar animation. Update and Init use the literal 0.5f for this, so
  /// those values have to stay in step with this constant.
  /// </summary>
  private const float HP_UPDATE_TOTAL_TIME = 0.5f;
    /// <summary>
    /// World width of a full HP bar. Update uses the same literal 292 to place the barrier segment
    /// just past the HP portion.
    /// </summary>
    private const float HP_BAR_SIZE = 292f;
    private const float BARRIER_BAR_X_OFFSET = 1f;
    public GameObject frameTopWhite;
    public GameObject charFace;
    private tk2dClippedSprite charFaceSprite;
    public tk2dSpriteFromTextureTest charFaceSpriteFromTexture;
    public GameObject skillName;
    public tk2dSpriteFromTextureTest charSkillSpriteFromTexture;
    public GameObject cutInObject;
    public GameObject hpBarColor;
    public GameObject hpBarColorBarrier;
    public tk2dBaseSprite barrierSprite;
    public tk2dTextMesh textHP;
    public tk2dTextMesh textSP;
    public tk2dSprite terrainEffect;
    public tk2dSprite terrainEffect2;
    public tk2dSprite deadIcon;
    public tk2dSprite chargeIcon;
    public tk2dSprite chargeEffect;
    public tk2dSprite flashEffect;
    public tk2dSprite dyingEffect;
    public tk2dSprite leaderIcon;
    public tk2dSprite itemArrow;
    public GameObject elementArrow;
    public GameObject chargeParticle;
    public tk2dSprite iconSP;
    public GameObject noSkillIcon;
    /// <summary>
    /// Seconds over which the white frame fades out after SP becomes full.
    /// </summary>
    private readonly float TOP_WHITE_TIME = 1.3f;
    /// <summary>
    /// Vertical distance between the touch-down point and the release point that turns a release
    /// into a swipe up (skill) or a swipe down (charge) instead of a tap.
    /// </summary>
    private readonly int SKILL_INPUT_Y = 160;
    /// <summary>
    /// Squared distance, 200 units, compared with sqrMagnitude so no square root is needed. A
    /// finger that has drifted farther than this when the hold time ends cancels the selection
    /// instead of starting a drag.
    /// </summary>
    private readonly int CHECK_MOVE_RANGE = 200 * 200;
    private readonly float MAX_SHAKE_TIME = 0.3f;
    /// <summary>
    /// Duration of the rise-and-fade for both the terrain effect and the charge effect.
    /// </summary>
    private readonly float MAX_TERRAIN_EFFECT_TIME = 1.5f;
    /// <summary>
    /// Time into the charge effect at which the charge icon, particles and sound appear.
    /// </summary>
    private readonly float WAIT_SHOW_CHARGE_PARTICLE_TIME = 0.5f;
    /// <summary>
    /// Hold time before the action hint's loading gauge starts to fill.
    /// </summary>
    private readonly float SHOW_LOADING_WAIT_TIME = 0.3f;
    private readonly float OVER_EFFECT_Z = -25f;
    /// <summary>
    /// Ratio of HP to MaxHP at or below which the HP text turns red, the dying overlay shows and
    /// the bar is red.
    /// </summary>
    private readonly float DYING_HP = 0.3f;
    private readonly float SHOW_SP_ADD_EFFECT_TIME = 0.2f;
    private readonly float SP_ADD_EFFECT_SCALE_ADD = 0.5f;
    private readonly float SP_ICON_ADD_EFFECT_SCALE_ADD = 1f;
    private Animator elementArrowAnimator;
    private tk2dSpriteCollectionData collectionData;
    public tk2dSpriteCollectionData battleMainUISpriteCollection;
    public bool actionEnabled = true;
    public bool skillEnabled = true;
    public bool moveEnabled = true;
    /// <summary>
    /// Rest positions. Shake returns to the local one, and a cancelled drop tweens back to the
    /// world one.
    /// </summary>
    private Vector3 originalLocalPos = Vector3.zero;
    private Vector3 originalPos = Vector3.zero;
    private Camera tk2dCamera;
    private AS_BattleMainClass battleMain;
    /// <summary>
    /// True while the button follows the finger during a drag.
    /// </summary>
    public bool isMoving { get; private set; }
    private bool isSelected;
    private static Color enableColor = new Color(1f, 1f, 1f, 1f);
    private static Color disableColor = new Color(1f, 1f, 1f, 0.4f);
    private static Color green = new Color(0.50980395f, 0.9490196f, 0.4117647f, 1f);
    private static Color yellow = new Color(1f, 0.8901961f, 0.16078432f, 1f);
    private static Color orange = new Color(1f, 0.5882353f, 0.16078432f, 1f);
    private static Color red = new Color(0.89411765f, 0.17254902f, 0.09411765f, 1f);
    private static Color barrierColor1 = new Color(0.25490198f, 0.627451f, 1f, 1f);
    public int slotID;
    public int charID;
    public AS_Element element1;
    private AS_BattleCharacterClass battleChar;
    /// <summary>
    /// Cached by SetSP. The previous values decide whether SP has just become full or has risen.
    /// </summary>
    private int sp;
    private int maxSP;
    /// <summary>
    /// Holds the real-time timestamp of the touch-down, not an interval.
    /// </summary>
    private float touchDownInterval;
    /// <summary>
    /// The bar animates from targetHPLastRatio to targetHPNextRatio as targetHPUpdateTime runs from
    /// 0 to 0.5.
    /// </summary>
    private float targetHPLastRatio = 1f;
    private float targetHPNextRatio = 1f;
    private float targetHPUpdateTime;
    private float targetBarrierRatio;
    private float shakeTime;
    private bool isShaking;
    private float terrainEffectUpdateTime;
    private float chargeEffectUpdateTime;
    /// <summary>
    /// Time elapsed in the white-frame fade that starts when SP becomes full.
    /// </summary>
    private float spTopColorTime;
    /// <summary>
    /// Update's SP-full flash pulse runs only while this is true. SetSP resets it to false whenever
    /// SP is below full.
    /// </summary>
    public bool showSPFull;
    /// <summary>
    /// Makes the hold-to-drag decision happen at most once per touch.
    /// </summary>
    private bool checkMoving = true;
    private Vector3 buttonLastPos = Vector3.zero;
    private Vector3 delta = Vector3.zero;
    private Vector3 lastPos = Vector3.zero;
    /// <summary>
    /// Captured in Awake, so the SP pulses always scale from the authored size and never from an
    /// already enlarged one.
    /// </summary>
    private Vector3 originalIconSPScale;
    private Vector3 originalTextSPScale;
    private bool showSPAddEffect;
    private float curSPAddEffectTime;
    /// <summary>
    /// Set by the two load coroutines and read by IsLoaded.
    /// </summary>
    protected bool faceLoaded;
    protected bool skillNameLoaded;

    /// <summary>
    /// Drops references so the sprite components no longer keep the loaded face and skill textures
    /// alive, and destroys the cut-in object this button owns.
    /// </summary>
    private void OnDestroy()
    {
        collectionData = null;
        Object.Destroy(cutInObject);
        cutInObject = null;
        if (charFaceSpriteFromTexture != null)
        {
            charFaceSpriteFromTexture.texture = null;
        }

        if (charSkillSpriteFromTexture != null)
        {
            charSkillSpriteFromTexture.texture = null;
        }
    }

    private void Awake()
    {
        // Every overlay starts hidden, and later calls show each one only when its condition
        // holds.
        deadIcon.gameObject.SetActive(false);
        chargeIcon.gameObject.SetActive(false);
        chargeEffect.gameObject.SetActive(false);
        flashEffect.gameObject.SetActive(false);
        dyingEffect.gameObject.SetActive(false);
        leaderIcon.gameObject.SetActive(false);
        itemArrow.gameObject.SetActive(false);
        elementArrow.SetActive(false);
        noSkillIcon.SetActive(false);
        frameTopWhite.SetActive(false);
        elementArrowAnimator = elementArrow.GetComponent<Animator>();
        // Base scales are read before any SP pulse can change them.
        originalIconSPScale = iconSP.transform.localScale;
        originalTextSPScale = textSP.scale;
    }

    private void Start()
    {
        // The camera is looked up by object name. TouchUp needs it for ScreenPointToRay, and the
        // field stays null if no object has that name.
        GameObject tk2dCameraGameObject = GameObject.Find("tk2dCamera");
        if (tk2dCameraGameObject != null)
        {
            tk2dCamera = tk2dCameraGameObject.GetComponent<Camera>();
        }

        // The effects start transparent, and their timers start at their maximum so the fade
        // branches in Update stay idle until ShowTerrainEffect or ShowChargeEffect resets them to
        // 0.
        terrainEffect.color = (terrainEffect2.color = new Color(1f, 1f, 1f, 0f));
        terrainEffectUpdateTime = MAX_TERRAIN_EFFECT_TIME;
        chargeEffect.color = new Color(1f, 1f, 1f, 0f);
        chargeEffectUpdateTime = MAX_TERRAIN_EFFECT_TIME;
        barrierSprite.color = barrierColor1;
    }

    private void Update()
    {
        // Nothing animates until Init has bound a character.
        if (battleChar == null)
        {
            return;
        }

        // With a barrier, the bar is split without animation: the width is max(HP + barrier,
        // MaxHP), shared between HP and barrier. Example: HP 600, barrier 600 and MaxHP 1000 give
        // a total of 1200, an HP scale of 0.5, a barrier scale of 0.5, and a barrier placed 292 ×
        // 0.5 + 1 = 147 units right of the bar. The color still follows HP/MaxHP, here 0.6, which
        // is orange.
        if (battleChar.barrier > 0)
        {
            int totalHP = battleChar.HP + battleChar.barrier;
            if (totalHP < battleChar.MaxHP)
            {
                totalHP = battleChar.MaxHP;
            }

            float curHpRatio = 0f;
            if (totalHP > 0)
            {
                curHpRatio = (float)((float) battleChar.HP / (float) totalHP);
            }

            hpBarColor.transform.localScale = new Vector3(curHpRatio, 1f, 1f);
            float hpBarScale = 0f;
            if (battleChar.MaxHP > 0)
            {
                hpBarScale = (float) battleChar.HP / (float) battleChar.MaxHP;
            }

            SetHPBarColor(hpBarScale);
            float barrierRatio = 0f;
            if (totalHP > 0)
            {
                barrierRatio = (float)((float) battleChar.barrier / (float) totalHP);
            }

            hpBarColorBarrier.transform.localScale = new Vector3(barrierRatio, 1f, 1f);
            hpBarColorBarrier.transform.position = new Vector3(hpBarColor.transform.position.x + 292f * curHpRatio + 1f, hpBarColorBarrier.transform.position.y, hpBarColorBarrier.transform.position.z);
        }
        else if (targetHPUpdateTime < 0.5f)
        {
            targetHPUpdateTime += Time.deltaTime;
            if (targetHPUpdateTime > 0.5f)
            {
                targetHPUpdateTime = 0.5f;
                targetHPLastRatio = targetHPNextRatio;
            }

            float hpRatio = Mathf.Lerp(targetHPLastRatio, targetHPNextRatio, targetHPUpdateTime / 0.5f);
            hpBarColor.transform.localScale = new Vector3(hpRatio, 1f, 1f);
            SetHPBarColor(hpRatio);
            // Hides any barrier segment left over from the barrier branch.
            hpBarColorBarrier.transform.localScale = new Vector3(0f, 1f, 1f);
        }

        float dyingAlpha = (float) battleChar.HP / (float) battleChar.MaxHP;
        // Only the alpha is driven here, pulsing with the battle main's factor. SetHP decides
        // whether the overlay is active.
        if (dyingAlpha <= DYING_HP)
        {
            dyingEffect.color = new Color(1f, 1f, 1f, battleMain.GetDyingColorFactor());
        }

        // For 0.3s the button jumps to a random offset of up to ±35 units on each axis every
        // frame. Afterwards it returns to its rest position and its face tint is restored from
        // actionEnabled, undoing the full brightness set by Shake.
        if (isShaking)
        {
            shakeTime += Time.deltaTime;
            if (shakeTime > MAX_SHAKE_TIME)
            {
                isShaking = false;
                gameObject.transform.localPosition = originalLocalPos;
                if (actionEnabled)
                {
                    charFaceSprite.color = enableColor;
                }
                else
                {
                    charFaceSprite.color = disableColor;
                }
            }
            else
            {
                float xShakePos = Random.Range(-35f, 35f);
                float yShakePos = Random.Range(-35f, 35f);
                gameObject.transform.localPosition = originalLocalPos + new Vector3(xShakePos, yShakePos, 0f);
            }
        }

        // The terrain effect rises 40 units per second. Its alpha follows sin(π t / 1.5), so it
        // fades in to full at 0.75s and back to 0 at 1.5s, and then the effect is deactivated.
        if (terrainEffectUpdateTime < MAX_TERRAIN_EFFECT_TIME && terrainEffect != null)
        {
            terrainEffectUpdateTime += Time.deltaTime;
            if (terrainEffectUpdateTime >= MAX_TERRAIN_EFFECT_TIME)
            {
                terrainEffectUpdateTime = MAX_TERRAIN_EFFECT_TIME;
                terrainEffect.gameObject.SetActive(false);
            }

            terrainEffect.gameObject.transform.localPosition += new Vector3(0f, Time.deltaTime * 40f, 0f);
            terrainEffect.color = (terrainEffect2.color = new Color(1f, 1f, 1f,
              Mathf.Sin(terrainEffectUpdateTime * 3.14159274f / MAX_TERRAIN_EFFECT_TIME)));
        }

        if (chargeEffectUpdateTime < MAX_TERRAIN_EFFECT_TIME && chargeEffect != null)
        {
            chargeEffectUpdateTime += Time.deltaTime;
            // The activeSelf check makes the icon, particles and sound fire once per charge
            // effect, because the icon stays active after this.
            if (chargeEffectUpdateTime >= WAIT_SHOW_CHARGE_PARTICLE_TIME && !chargeIcon.gameObject.activeSelf)
            {
                chargeIcon.gameObject.SetActive(true);
                chargeParticle.GetComponent<ParticleSystem>().Play();
                battleMain.PlaySound("se_guard01");
            }

            if (chargeEffectUpdateTime >= MAX_TERRAIN_EFFECT_TIME)
            {
                chargeEffectUpdateTime = MAX_TERRAIN_EFFECT_TIME;
                chargeEffect.gameObject.SetActive(false);
            }

            chargeEffect.gameObject.transform.localPosition += new Vector3(0f, Time.deltaTime * 40f, 0f);
            chargeEffect.color = new Color(1f, 1f, 1f, Mathf.Sin(chargeEffectUpdateTime * 3.14159274f / MAX_TERRAIN_EFFECT_TIME));
        }

        // The full-SP flash applies only to characters that have a skill with an SP cost. Its
        // alpha is the battle main's pulse times 0.7, held at 0 while the button is disabled.
        if (battleChar.charDefine.skill != 0 && battleChar.charDefine.SP > 0 && showSPFull)
        {
            float colorCurve = battleMain.GetSPColorFactor();
            if (!actionEnabled)
            {
                colorCurve = 0f;
            }

            flashEffect.color = new Color(1f, 1f, 1f, colorCurve * 0.7f);
            if (frameTopWhite.activeSelf)
            {
                spTopColorTime += Time.deltaTime;
                if (spTopColorTime > TOP_WHITE_TIME)
                {
                    spTopColorTime = TOP_WHITE_TIME;
                    frameTopWhite.SetActive(false);
                }

                // The white frame fades linearly. Example: at 0.65s of 1.3s its alpha is 0.5.
                float alphaFactor = 1f - spTopColorTime / TOP_WHITE_TIME;
                frameTopWhite.GetComponent<tk2dBaseSprite>().color = new Color(1f, 1f, 1f, alphaFactor);
            }
        }

        if (itemArrow.gameObject.activeSelf)
        {
            float curX = itemArrow.gameObject.transform.localPosition.x;
            float curZ = itemArrow.gameObject.transform.localPosition.z;
            // The item arrow bobs between y = 77 and 77 + 15 × the pulse factor.
            float curY = 77f + battleMain.GetDyingColorFactor() * 15f;
            itemArrow.gameObject.transform.localPosition = new Vector3(curX, curY, curZ);
        }

        if (chargeIcon.gameObject.activeSelf)
        {
            // The charge icon's alpha is 0.5 plus half the SP pulse factor, so the icon never
            // fades below half visible at factor 0.
            chargeIcon.GetComponent<tk2dBaseSprite>().color = new Color(1f, 1f, 1f, battleMain.GetSPColorFactor() * 0.5f + 0.5f);
        }

        if (showSPAddEffect)
        {
            curSPAddEffectTime += Time.deltaTime;
            if (curSPAddEffectTime >= SHOW_SP_ADD_EFFECT_TIME)
            {
                curSPAddEffectTime = SHOW_SP_ADD_EFFECT_TIME;
                showSPAddEffect = false;
            }

            // The pulse follows sin(π t / 0.2) and peaks at 0.1s. There the icon reaches 2× its
            // size and the SP text 1.5× its height, and both return to base at 0.2s.
            float scaleFactor = Mathf.Sin(3.14159274f * curSPAddEffectTime / SHOW_SP_ADD_EFFECT_TIME);
            iconSP.transform.localScale = originalIconSPScale * (1f + SP_ICON_ADD_EFFECT_SCALE_ADD * scaleFactor);
            textSP.scale = new Vector3(originalTextSPScale.x, originalTextSPScale.y * (1f + SP_ADD_EFFECT_SCALE_ADD *
            scaleFactor), originalTextSPScale.z);
        }

        // This runs after the pulse, so while pressure is on it overrides the pulse's text height
        // with 1 + 0.5 × 0.4 = 1.2.
        if(pressureState)
        {
            float scaleFactor = 0.4f;
            textSP.scale = new Vector3(originalTextSPScale.x, originalTextSPScale.y * (1f + SP_ADD_EFFECT_SCALE_ADD * scaleFactor), originalTextSPScale.z);
        }
    }

    /// <summary>
    /// Starts a gesture: it records the touch point, the button position and the real time, and
    /// arms the one-time hold check. It is ignored while the button is disabled.
    /// </summary>
    public void TouchDown(Vector3 touchPos)
    {
        if (!actionEnabled)
        {
            return;
        }

        isSelected = true;
        isMoving = false;
        lastPos = touchPos;
        buttonLastPos = base.transform.position;
        touchDownInterval = Time.realtimeSinceStartup;
        base.transform.localScale = new Vector3(1f, 1f, 1f);
        checkMoving = true;
    }

    public void TouchMove(Vector3 touchPos)
    {
        if (!actionEnabled)
        {
            return;
        }

        if (!isSelected)
        {
            return;
        }

        if (battleMain.isCutIn)
        {
            return;
        }

        // While dragging, the button follows the finger's offset from the touch-down point, with
        // its z 100 lower than at the start so it stays in front of the other buttons.
        if (isMoving)
        {
            delta = touchPos - lastPos;
            base.transform.position = new Vector3(buttonLastPos.x + delta.x, buttonLastPos.y + delta.y, buttonLastPos.z -
            100f);
            return;
        }
        // The hold decision is made on the first TouchMove after CharMoveSlotTime has passed. If
        // moving is disabled, a system message is shown and the selection is dropped. If the
        // finger has drifted more than 200 units, the selection is also dropped. Otherwise the
        // drag starts.
        if (checkMoving)
        {
            float formerTouchIntervar = Time.realtimeSinceStartup - touchDownInterval;
            if (formerTouchIntervar > AS_GlobalData.Instance.CharMoveSlotTime)
            {
                if (!moveEnabled)
                {
                    AS_MessageClass.ShowSys(1300);
                }
                if (moveEnabled && (touchPos - lastPos).sqrMagnitude < CHECK_MOVE_RANGE)
                {
                    battleMain.PlaySound("se_pickup");
                    isMoving = true;
                    base.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
                    base.transform.position += new Vector3(0f, 0f, -100f);
                    battleMain.HideActionHint();
                }
                else
                {
                    isSelected = false;
                    base.transform.localScale = new Vector3(1f, 1f, 1f);
                    battleMain.ClearSelectedButton();
                }
                checkMoving = false;
            }
            else if (formerTouchIntervar > SHOW_LOADING_WAIT_TIME)
            {
                // Fills the gauge between the loading delay and the hold time. Example: with
                // CharMoveSlotTime at 1.0, a hold of 0.65s gives (0.65 - 0.3) / 0.7 = 0.5.
                float t = AS_GlobalData.Instance.CharMoveSlotTime - SHOW_LOADING_WAIT_TIME;
                battleMain.actionHint.GetComponent<AS_ActionHint>().SetLoading((formerTouchIntervar - SHOW_LOADING_WAIT_TIME)
                / t);
            }
        }
    }

    public void TouchUp(Vector3 touchPos)
    {
        if (!actionEnabled)
        {
            return;
        }

        if (!isSelected)
        {
            return;
        }

        isSelected = false;
        base.transform.localScale = new Vector3(1f, 1f, 1f);
        // A drop goes to the nearest slot, but a drop above local y 150 counts as no move. If the
        // slot is the same one, or the battle main refuses the swap, the button tweens back to its
        // rest position over 0.2s. After a successful swap the button is not moved back here.
        if (isMoving)
        {
            battleMain.PlaySound("se_dropdown");
            isMoving = false;
            int closestSlot = battleMain.FindCloestButtonSlot(gameObject.transform.localPosition);
            if (gameObject.transform.localPosition.y > 150f)
            {
                closestSlot = slotID;
            }

            if (slotID == closestSlot)
            {
                gameObject.transform.DOMove(originalPos, 0.2f);
                return;
            }

            if (!battleMain.ChangeCharPos(slotID, closestSlot))
            {
                gameObject.transform.DOMove(originalPos, 0.2f);
                return;
            }
        }
        else
        {
            if (battleMain != null && battleMain.battleState == AS_BattleState.BATTLE_FIGHTING)
            {
                // Compares the release ray's world y with the y recorded at touch-down, so
                // touchPos must be given in the same world space as tk2dCamera.
                Ray ray = tk2dCamera.ScreenPointToRay(Input.mousePosition);
                // A swipe up of more than 160 units uses the skill only if CanUseSkill allows it.
                // This path neither checks for a cut-in nor disables the button.
                if (ray.origin.y - lastPos.y > SKILL_INPUT_Y)
                {
                    if (CanUseSkill())
                    {
                        SuperAttack();
                    }
                }
                else
                {
                    if (battleMain.isCutIn)
                    {
                        return;
                    }

                    chargeIcon.gameObject.SetActive(false);
                    // A swipe down of more than 160 units charges. Anything shorter is a tap,
                    // which is a normal attack on the battle main's current target and is skipped
                    // if there is no target. Either way the button is then disabled, unless the
                    // debug skill flag is set.
                    if (lastPos.y - ray.origin.y > SKILL_INPUT_Y)
                    {
                        battleChar.Charge();
                        ShowChargeEffect();
                    }
                    else
                    {
                        int targetButton = 1;
                        GameObject targetObj = battleMain.GetValidEnemyObject();
                        if (targetObj != null)
                        {
                            battleMain.CharAttack(slotID, targetButton, targetObj);
                        }
                    }

                    if (!AS_GlobalData.Instance.isDebugSkill)
                    {
                        Enable(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs the tap attack without any touch or state checks, for callers outside the gesture flow.
    /// </summary>
    public void NormalActtack()
    {
        chargeIcon.gameObject.SetActive(false);
        int targetButton = 1;
        GameObject targetObj = battleMain.GetValidEnemyObject();
        if (targetObj != null)
        {
            battleMain.CharAttack(slotID, targetButton, targetObj);
        }

        if (!AS_GlobalData.Instance.isDebugSkill)
        {
            Enable(false);
        }
    }

    /// <summary>
    /// The checks run in order: skill disabled, then the NO_SKILL state, then the debug flag, which
    /// bypasses only the SP requirement and not the two earlier checks.
    /// </summary>
    public bool CanUseSkill()
    {
        if (!skillEnabled)
        {
            return false;
        }
        if (battleChar.HaveAbnormalState(AS_Modifier.NO_SKILL))
        {
            return false;
        }
        if (AS_GlobalData.Instance.isDebugSkill || (battleChar.charDefine.skill != 0 && battleChar.charDefine.SP > 0 &&
        IsSPFull()))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// SP is cleared before the target check, so the SP is used up even when no valid enemy exists.
    /// Button 2 is used when the action table has an entry for the character's resolved action with
    /// variant 2, otherwise button 1.
    /// </summary>
    public void SuperAttack()
    {
        GameObject targetObj = battleMain.GetValidEnemyObject();
        chargeIcon.gameObject.SetActive(false);
        battleChar.ClearSP();
        int targetButton = 1;
        AS_ActionDefine overDrive = null;
        int actionID = AS_CharacterTable.Instance.ResolveActionAlias(battleChar.charDefine);
        int key = AS_ActionTable.Instance.GetKey(actionID, 2);
        if (AS_ActionTable.Instance.actionMap.TryGetValue(key, out overDrive))
        {
            targetButton = 2;
        }

        if (targetObj != null)
        {
            battleMain.CharCutInAttack(cutInObject, charID, element1, slotID, targetButton, targetObj);
        }

        if (!AS_GlobalData.Instance.isDebugSkill)
        {
            Enable(false);
        }
    }

    /// <summary>
    /// Must be called before the button is usable, because Update and every touch path depend on
    /// battleChar and battleMain. The face and skill-name renderers stay hidden until their
    /// textures load.
    /// </summary>
    public void Init(AS_BattleMainClass _battleMain, GameObject charObject, int _slot, int _charID, AS_Element _element1)
    {
        battleMain = _battleMain;
        battleChar = charObject.GetComponent<AS_BattleCharacterClass>();
        slotID = _slot;
        charID = _charID;
        element1 = _element1;
        charFaceSprite = charFace.GetComponent<tk2dClippedSprite>();
        charFace.GetComponent<Renderer>().enabled = false;
        skillName.GetComponent<Renderer>().enabled = false;
        float hpBarScale = 0f;
        if (battleChar.MaxHP > 0)
        {
            hpBarScale = (float) battleChar.HP / (float) battleChar.MaxHP;
        }

        hpBarColor.transform.localScale = new Vector3(hpBarScale, 1f, 1f);
        SetHPBarColor(hpBarScale);
        // The timer is set to the end so Update's interpolation stays idle. Both ratios then end
        // at 0, so the first SetHP call animates the bar up from empty.
        targetHPUpdateTime = 0.5f;
        targetHPLastRatio = hpBarScale;
        targetHPNextRatio = hpBarScale;
        targetHPLastRatio = 0f;
        targetHPNextRatio = 0f;
        // Narrows the HP text to 85% width for five-digit maximums such as "10000/10000".
        if (battleChar.MaxHP >= 10000)
        {
            textHP.scale = new Vector3(0.85f, 1f, 1f);
        }
        else
        {
            textHP.scale = new Vector3(1f, 1f, 1f);
        }

        float barrierScale = 0f;
        hpBarColorBarrier.transform.localScale = new Vector3(barrierScale, 1f, 1f);
    }

    /// <summary>
    /// Clears both flags, then runs the two loads at the same time. IsLoaded becomes true only
    /// after both coroutines finish.
    /// </summary>
    public void StartLoadFace(int charID)
    {
        faceLoaded = false;
        skillNameLoaded = false;
        StartCoroutine(LoadCharCutInFace(charID));
        StartCoroutine(LoadCharCutInSkillName(charID));
    }

    public bool IsLoaded()
    {
        return faceLoaded && skillNameLoaded;
    }

    private IEnumerator LoadCharCutInFace(int charID)
    {
        // Unassigns the old texture and calls Resources.UnloadUnusedAssets so the previous face
        // texture can be freed before the new one loads.
        charFaceSpriteFromTexture = charFace.GetComponent<tk2dSpriteFromTextureTest>();
        if (charFaceSpriteFromTexture != null)
        {
            charFaceSpriteFromTexture.texture = null;
            Resources.UnloadUnusedAssets();
        }

        AS_AssetsBundleLoaderClass tlc = charFace.GetComponent<AS_AssetsBundleLoaderClass>();
        if (tlc == null)
        {
            charFace.AddComponent<AS_AssetsBundleLoaderClass>();
            tlc = charFace.GetComponent<AS_AssetsBundleLoaderClass>();
        }

        tlc.Reset();
        tlc.CharCutInFace(charID, false);
        // Polls once per frame until the loader reports Loaded.
        while (!tlc.Loaded)
        {
            yield return null;
        }

        // The face renderer is turned on and the flag is set even if no texture was produced.
        charFace.GetComponent<Renderer>().enabled = true;
        if (tlc.texture != null)
        {
            charFaceSpriteFromTexture.texture = tlc.texture;
            charFaceSpriteFromTexture.ForceBuild();
        }

        tlc.Reset();
        faceLoaded = true;
    }

    private IEnumerator LoadCharCutInSkillName(int charID)
    {
        // Follows the same steps as the face load, but leaves the skill-name renderer hidden.
        charSkillSpriteFromTexture = skillName.GetComponent<tk2dSpriteFromTextureTest>();
        if (charSkillSpriteFromTexture != null)
        {
            charSkillSpriteFromTexture.texture = null;
            Resources.UnloadUnusedAssets();
        }

        AS_AssetsBundleLoaderClass tlc = skillName.GetComponent<AS_AssetsBundleLoaderClass>();
        if (tlc == null)
        {
            skillName.AddComponent<AS_AssetsBundleLoaderClass>();
            tlc = skillName.GetComponent<AS_AssetsBundleLoaderClass>();
        }

        tlc.Reset();
        tlc.CharCutInSkillName(charID, false);
        while (!tlc.Loaded)
        {
            yield return null;
        }

        if (tlc.texture != null)
        {
            charSkillSpriteFromTexture.texture = tlc.texture;
            charSkillSpriteFromTexture.ForceBuild();
        }

        tlc.Reset();
        skillNameLoaded = true;
    }

    /// <summary>
    /// Toggles only the face renderer, not the skill name.
    /// </summary>
    public void Show(bool isShow)
    {
        if (charFace)
        {
            charFace.GetComponent<Renderer>().enabled = isShow;
        }
    }

    /// <summary>
    /// Records the rest positions used by Shake and by drop-back. UpdateOriginalPos does the same
    /// after any other repositioning, so that neither returns the button to a stale place.
    /// </summary>
    public void SetLocalPos(Vector3 pos)
    {
        base.transform.localPosition = pos;
        originalLocalPos = base.transform.localPosition;
        originalPos = base.transform.position;
    }

    public void UpdateOriginalPos()
    {
        originalLocalPos = base.transform.localPosition;
        originalPos = base.transform.position;
    }

    /// <summary>
    /// The face is recolored only when the state changes, but the item arrow is hidden on every
    /// call.
    /// </summary>
    public void Enable(bool val)
    {
        if (actionEnabled != val)
        {
            if (val)
            {
                charFaceSprite.color = enableColor;
            }
            else
            {
                charFaceSprite.color = disableColor;
            }
        }

        actionEnabled = val;
        SetItemArrow(false);
    }

    public void EnableSkill(bool val)
    {
        skillEnabled = val;
        noSkillIcon.SetActive(!skillEnabled);
    }

    public void EnableMove(bool val)
    {
        moveEnabled = val;
    }

    /// <summary>
    /// Color priority is cyan when SP is full, orange under pressure, and white otherwise. The text
    /// height is set to 1.2× under pressure and to 1× when pressure is off.
    /// </summary>
    public void EnablePressureState(bool val)
    {
        pressureState = val;
        if (IsSPFull())
        {
            textSP.color = new Color(0f, 1f, 1f);
        }
        else if (pressureState)
        {
            textSP.color = new Color(1f, 0.75f, 0.5f);
        }
        else
        {
            textSP.color = new Color(1f, 1f, 1f);
        }

        textSP.Commit();
        float colorCurve = 0f;
        if (pressureState)
        {
            colorCurve = 0.4f;
        }

        textSP.scale = new Vector3(originalTextSPScale.x, originalTextSPScale.y * (1f + SP_ADD_EFFECT_SCALE_ADD * colorCurve), originalTextSPScale.z);
    }

    public bool CanAction()
    {
        return actionEnabled && battleChar.CanInputAction();
    }

    public bool IsMoveEnabled()
    {
        return moveEnabled;
    }

    /// <summary>
    /// A character with HP at or below 0 is always a valid swap target, even when its button is
    /// disabled.
    /// </summary>
    public bool CanBeMoveTarget()
    {
        return (moveEnabled && actionEnabled) || battleChar.HP <= 0;
    }

    public void UpdateHPSP()
    {
        SetHP(battleChar.HP, battleChar.MaxHP, battleChar.barrier);
        SetSP(battleChar.SP, battleChar.MaxSP);
    }

    /// <summary>
    /// A new animation starts from the previous target and not from the ratio currently shown, so a
    /// call in the middle of an animation makes the bar jump to the old target first.
    /// </summary>
    public void SetHP(int HP, int MaxHP, int barrier)
    {
        targetHPUpdateTime = 0f;
        targetHPLastRatio = targetHPNextRatio;
        if (MaxHP > 0)
        {
            targetHPNextRatio = (float)HP / (float)MaxHP;
        }
        else
        {
            targetHPNextRatio = 0f;
        }

        textHP.text = string.Empty + HP + "/" + MaxHP;
        // The dying check uses HP/MaxHP before any barrier adjustment. Example: HP 300 and MaxHP
        // 1000 give 0.3, which counts as dying.
        if (targetHPNextRatio > DYING_HP)
        {
            textHP.color = new Color(1f, 1f, 1f);
            dyingEffect.gameObject.SetActive(false);
        }
        else
        {
            textHP.color = new Color(1f, 0f, 0f);
            dyingEffect.gameObject.SetActive(true);
        }

        targetBarrierRatio = 0f;
        if (barrier > 0)
        {
            // With a barrier, the stored ratios become shares of max(HP + barrier, MaxHP).
            // Example: HP 300, barrier 200 and MaxHP 1000 give a total of 1000, an HP share of 0.3
            // and a barrier share of 0.2.
            int totalHP = HP + barrier;
            if (totalHP < MaxHP)
            {
                totalHP = MaxHP;
            }

            if (totalHP > 0)
            {
                targetHPNextRatio = (float) HP / (float) totalHP;
                targetBarrierRatio = (float) barrier / (float) totalHP;
            }
        }

        // At zero HP, the dead icon is shown: downType 0 selects "icon_Dead" and any other value
        // "icon_Down". The dying, flash, charge and element overlays are hidden.
        if (targetHPNextRatio <= 0f)
        {
            deadIcon.gameObject.SetActive(true);
            if (battleChar.charDefine.downType == 0)
            {
                deadIcon.SetSprite(battleMainUISpriteCollection, "icon_Dead");
            }
            else
            {
                deadIcon.SetSprite(battleMainUISpriteCollection, "icon_Down");
            }

            dyingEffect.gameObject.SetActive(false);
            flashEffect.gameObject.SetActive(false);
            chargeIcon.gameObject.SetActive(false);
            elementArrow.SetActive(false);
        }
        else
        {
            deadIcon.gameObject.SetActive(false);
        }

        textHP.Commit();
    }

    public void SetSP(int _SP, int _MaxSP)
    {
        // On the first call both cached values are 0, so wasFull is true and a character that
        // starts full gets no white-frame flash.
        bool wasFull = sp >= maxSP;
        bool needFlashEffect = _SP > sp;
        sp = _SP;
        maxSP = _MaxSP;
        textSP.text = string.Empty + sp + "/" + maxSP;
        // While SP is full, the flash sprite is enabled at alpha 0 and Update drives its pulse.
        // The white frame starts only on a change from not full to full.
        if (IsSPFull())
        {
            textSP.color = new Color(0f, 1f, 1f);
            textSP.Commit();
            flashEffect.color = new Color(1f, 1f, 1f, 0f);
            flashEffect.gameObject.SetActive(true);
            if (!wasFull)
            {
                spTopColorTime = 0f;
                frameTopWhite.SetActive(true);
            }
        }
        else
        {
            if (pressureState)
            {
                textSP.color = new Color(1f, 0.75f, 0.5f);
            }
            else
            {
                textSP.color = new Color(1f, 1f, 1f);
            }

            textSP.Commit();
            flashEffect.gameObject.SetActive(false);
            frameTopWhite.SetActive(false);
            showSPFull = false;
        }

        // Any increase in SP, full or not, starts the 0.2s scale pulse.
        if (needFlashEffect)
        {
            showSPAddEffect = true;
            curSPAddEffectTime = 0f;
        }
    }

    /// <summary>
    /// Forces full brightness even on a disabled button. Update restores the proper tint when the
    /// 0.3s shake ends.
    /// </summary>
    public void Shake()
    {
        isShaking = true;
        shakeTime = 0f;
        charFaceSprite.color = enableColor;
    }

    public void ShowTerrainEffect(AS_Modifier modifier)
    {
        if (terrainEffect == null)
        {
            return;
        }

        if (modifier == null)
        {
            string text = "ERROR: ShowTerrainEffect:  terrain modifier is null";
            AS_Log.Error(text);
            return;
        }

        // Types are matched exactly, so subclasses are not matched. Any other modifier type keeps
        // the previous sprite but still plays the effect.
        if (modifier.GetType() == typeof(AS_AttackUpModifier))
        {
            terrainEffect.SetSprite("ATKup");
        }
        else if (modifier.GetType() == typeof(AS_DefenceUpModifier))
        {
            terrainEffect.SetSprite("DEFup");
        }
        else if (modifier.GetType() == typeof(AS_HealUpModifier))
        {
            terrainEffect.SetSprite("HEAup");
        }

        terrainEffect.gameObject.SetActive(true);
        terrainEffect.gameObject.transform.localPosition = new Vector3(-80f, -40f, OVER_EFFECT_Z);
        // Resetting the timer to 0 starts the rise-and-fade in Update.
        terrainEffectUpdateTime = 0f;
    }

    public void ShowChargeEffect()
    {
        if (chargeEffect == null)
        {
            return;
        }

        // The charge icon itself appears later, 0.5s into this effect, inside Update.
        chargeEffect.gameObject.SetActive(true);
        chargeEffect.gameObject.transform.localPosition = new Vector3(0f, -40f, OVER_EFFECT_Z);
        chargeEffectUpdateTime = 0f;
    }

    public void ShowChargeIcon()
    {
        chargeIcon.gameObject.SetActive(true);
    }

    public bool IsSPFull()
    {
        // A maximum of 0 never counts as full, so characters with no SP never qualify.
        return sp >= maxSP && maxSP != 0;
    }

    /// <summary>
    /// Cancels a selection from outside the gesture flow. A drag in progress tweens back to its
    /// rest position over 0.2s.
    /// </summary>
    public void ClearSelected()
    {
        isSelected = false;
        base.transform.localScale = new Vector3(1f, 1f, 1f);
        if (isMoving)
        {
            isMoving = false;
            gameObject.transform.DOMove(originalPos, 0.2f);
        }
    }

    private void SetHPBarColor(float hpBarScale)
    {
        tk2dBaseSprite hpbarSprite = hpBarColor.GetComponent<tk2dBaseSprite>();
        // Exactly 1 is green, above 0.6 yellow, above 0.3 orange, otherwise red. Example: 0.6
        // itself is orange.
        if (hpBarScale == 1f)
        {
            hpbarSprite.color = green;
        }
        else if (hpBarScale > 0.6f)
        {
            hpbarSprite.color = yellow;
        }
        else if (hpBarScale > DYING_HP)
        {
            hpbarSprite.color = orange;
        }
        else
        {
            hpbarSprite.color = red;
        }
    }

    public void SetLeaderIcon(bool isLeader)
    {
        leaderIcon.gameObject.SetActive(isLeader);
    }

    public void SetItemArrow(bool val)
    {
        itemArrow.gameObject.SetActive(val);
    }

    /// <summary>
    /// A power above 1 shows the up arrow, below 1 the down arrow, and exactly 1 hides it. Each
    /// call restarts the sprite animation from its first frame, and the Animator trigger fires only
    /// if an Animator was found in Awake.
    /// </summary>
    public void SetElementArrow(float power)
    {
        if (power > 1f)
        {
            elementArrow.SetActive(true);
            elementArrow.GetComponent<tk2dSpriteAnimator>().StopAndResetFrame();
            elementArrow.GetComponent<tk2dSpriteAnimator>().Play("ArrowUp");
            if (elementArrowAnimator)
            {
                elementArrowAnimator.SetTrigger("Restart");
            }
        }
        else if (power < 1f)
        {
            elementArrow.SetActive(true);
            elementArrow.GetComponent<tk2dSpriteAnimator>().StopAndResetFrame();
            elementArrow.GetComponent<tk2dSpriteAnimator>().Play("ArrowDown");
            if (elementArrowAnimator)
            {
                elementArrowAnimator.SetTrigger("Restart");
            }
        }
        else
        {
            elementArrow.SetActive(false);
        }
    }
}
