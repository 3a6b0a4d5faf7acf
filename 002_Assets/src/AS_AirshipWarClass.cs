/*
 * Plays a fixed, scripted airship battle whose hit percentages are all hard-coded. Show sets both
 * HP bars to 100% and starts Schedul. Schedul slides both ships in, shows the start panel and
 * plays alternating attack and hit effects with set HP steps. It then shows the clear panel and
 * destroys the layer about 13.5 seconds after Show. The skill, attack and barrier buttons only
 * show a message.
 */
using UnityEngine;
using System.Collections;

public class AS_AirshipWarClass : MonoBehaviour {
    public GameObject PanelStart;
    public GameObject PanelClear;
    public GameObject Airship;
    public GameObject AirshipAttack1;
    public GameObject AirshipAttack2;
    public GameObject AirshipAttack3;
    public GameObject AirshipHit;
    public GameObject AirshipDead;
    public GameObject AirshipHPCover;
    public tk2dTextMesh AirshipHP;
    public tk2dTextMesh AirshipHPAdd;

    public GameObject Enemy;
    public GameObject EnemyAttack1;
    public GameObject EnemyHit;
    public GameObject EnemyDead;
    public GameObject EnemyHPCover;
    public tk2dTextMesh EnemyHP;
    public tk2dTextMesh EnemyHPAdd;

    public static AS_AirshipWarClass instance;
    
    void Awake() {
        instance = this;
    }

    void OnDestroy() {
        instance = null;
    }

    /// <summary>
    /// Does nothing while an instance exists. The layer stays inactive until Show.
    /// </summary>
    static public void CreateUI() {
        if (instance == null) {
            GameObject prefab = Resources.Load("UIPrefabs/AirshipWarLayer", typeof(GameObject)) as GameObject;
            GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab);
            go.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
            go.transform.localPosition = prefab.transform.localPosition;

            go.SetActive(false);
        }
    }

    static public void DestroyUI() {
        if (instance != null) {
            Destroy(instance.gameObject);
            instance = null;
        }
    }

	/// <summary>
	/// Resets both bars to full before the scripted sequence starts.
	/// </summary>
	public void Show() {
		gameObject.SetActive (true);

        SetAirshipHp(100);
        SetEnemyHp(100);

        StartCoroutine(Schedul());
    }

    public void Hide() {
    }

    IEnumerator Schedul() {
        yield return new WaitForSeconds(0.5f);

        // Both ships move in mirrored paths from opposite sides.
        Airship.GetComponent<UIFadeInOut>().MoveEffect(-850, -550, 1000);
        Enemy.GetComponent<UIFadeInOut>().MoveEffect(850, 550, 1000);

        yield return new WaitForSeconds(0.5f);

        PanelStart.SetActive(true);

        yield return new WaitForSeconds(1.5f);
        // Each effect object is turned off and on again so that its enable logic runs again even
        // if it is still active from an earlier hit.
        SetEnemyHp(80); AddHp(EnemyHPAdd, -30);
        AirshipAttack2.SetActive(false); AirshipAttack2.SetActive(true);
        EnemyHit.SetActive(false); EnemyHit.SetActive(true);
        SetAirshipHp(90); AddHp(AirshipHPAdd, -10);
        EnemyAttack1.SetActive(false); EnemyAttack1.SetActive(true);
        AirshipHit.SetActive(false); AirshipHit.SetActive(true);

        yield return new WaitForSeconds(2.0f);
        SetEnemyHp(60); AddHp(EnemyHPAdd, -30);
        AirshipAttack2.SetActive(false); AirshipAttack2.SetActive(true);
        EnemyHit.SetActive(false); EnemyHit.SetActive(true);

        yield return new WaitForSeconds(1.0f);
        SetAirshipHp(80); AddHp(AirshipHPAdd, -10);
        EnemyAttack1.SetActive(false); EnemyAttack1.SetActive(true);
        AirshipHit.SetActive(false); AirshipHit.SetActive(true);

        yield return new WaitForSeconds(1.0f);
        SetEnemyHp(40); AddHp(EnemyHPAdd, -30);
        AirshipAttack2.SetActive(false); AirshipAttack2.SetActive(true);
        EnemyHit.SetActive(false); EnemyHit.SetActive(true);

        yield return new WaitForSeconds(2.0f);
        SetEnemyHp(20); AddHp(EnemyHPAdd, -30);
        AirshipAttack2.SetActive(false); AirshipAttack2.SetActive(true);
        EnemyHit.SetActive(false); EnemyHit.SetActive(true);
        SetAirshipHp(70); AddHp(AirshipHPAdd, -10);
        EnemyAttack1.SetActive(false); EnemyAttack1.SetActive(true);
        AirshipHit.SetActive(false); AirshipHit.SetActive(true);

        yield return new WaitForSeconds(2.0f);
        SetEnemyHp(0); AddHp(EnemyHPAdd, -30);
        AirshipAttack2.SetActive(false); AirshipAttack2.SetActive(true);
        EnemyHit.SetActive(false); EnemyHit.SetActive(true);

        // The enemy bar reaches 0% one second before the clear panel appears.
        yield return new WaitForSeconds(1.0f);

        PanelClear.SetActive(true);

        yield return new WaitForSeconds(2.0f);

        // Destroys the whole layer, which also clears instance through OnDestroy.
        DestroyUI();
    }

    /// <summary>
    /// Skill, UB attack and barrier buttons all show the same fixed message.
    /// </summary>
    void SkillButtonClick() {
        AS_MessageClass.Show("Not enough power ");
    }

    void UBAttackButtonClick() {
        AS_MessageClass.Show("Not enough power ");
    }

    void BarrierButtonClick() {
        AS_MessageClass.Show("Not enough power ");
    }

    /// <summary>
    /// The cover grows as HP falls: 80% gives an x scale of 0.2, and 100% gives 0.
    /// </summary>
    void SetAirshipHp(int hp) {
        AirshipHP.text = hp + "%";

        Vector3 scale = AirshipHPCover.transform.localScale;
        scale.x = 1 - (float)hp/100.0f;
        AirshipHPCover.transform.localScale = scale;
    }

    /// <summary>
    /// Colours the label by sign: green for a gain, red for a loss, magenta for zero. The label is
    /// then shown for 0.5 seconds through EffectAddHp.
    /// </summary>
    void AddHp(tk2dTextMesh tm, int hp) {
        if (hp > 0) {
            tm.color = new Color(0.25f, 1.0f, 0.25f, 1);
        } else if(hp < 0) {
            tm.color = new Color(1.0f, 0.25f, 0.25f, 1);
        } else {
            tm.color = new Color(1, 0, 1);
        }
        tm.text = hp + "%";

        tm.gameObject.SetActive(true);
        StartCoroutine(EffectAddHp(tm.gameObject));
    }

    IEnumerator EffectAddHp(GameObject go) {
        yield return new WaitForSeconds(0.5f);
        go.SetActive(false);
    }

    /// <summary>
    /// Same cover rule as the airship bar: 40% gives an x scale of 0.6.
    /// </summary>
    void SetEnemyHp(int hp) {
        EnemyHP.text = hp + "%";

        Vector3 scale = EnemyHPCover.transform.localScale;
        scale.x = 1 - (float)hp / 100.0f;
        EnemyHPCover.transform.localScale = scale;
    }
}
