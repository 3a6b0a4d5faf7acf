/*
 * Plays the cutscene of the airship attacking a world boss and then hands control back to the main
 * button bar. Show hides the top and main bars and stores the boss id, the damage and the boss HP
 * before the attack (hp plus damage). LoadingSchedul looks up the boss, waits for any patch
 * download and starts loading the body. It then sets the HP bar and starts PlayScene. PlayScene
 * moves the airship in, fires the beams and lands the damage as sixteen growing hits. It then
 * shows the total and calls SkipButtonClick, the same exit the skip button uses.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_AirshipWorldBossAttackClass : MonoBehaviour {
    public TextMesh BossName;
    public GameObject LoadingLayer;
    public GameObject TopBarLayer;
    public GameObject BottomBarLayer;
    public GameObject Airship;
    public GameObject AirshipBeam;
    public GameObject AirshipBeam2;
    public GameObject FadeIOut;
    public GameObject Enemy;
    public MeshRenderer EnemyBody;
    public tk2dTextMesh EnemyHPText;
    public GameObject EnemyHPCover;
    public GameObject DummyDamage;
    public GameObject TotalDamageNumber;

    /// <summary>
    /// Hp is the displayed boss HP and starts at its value before this attack. skip makes the exit
    /// run only once.
    /// </summary>
    private int BossID;
    private int Damage;
    private int Hp;
    private int HpMax;
    private bool skip;
	
	public static AS_AirshipWorldBossAttackClass instance;
    private tk2dSpriteCollectionData CollectionData;
    
    void Awake() {
        instance = this;
    }

	void Update() {
	}

	void OnDestroy() {
		instance = null;
	}
	
	/// <summary>
	/// Does nothing while an instance exists; the layer stays inactive until Show.
	/// </summary>
	static public void CreateUI() {
		if (instance == null) {
			GameObject prefab = Resources.Load( "UIPrefabs/AirshipWorldBossAttackLayer", typeof(GameObject) ) as GameObject;
			GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab);
			go.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			go.transform.localPosition = prefab.transform.localPosition;
			
			go.SetActive (false);
		}
	}

	static public void DestroyUI() {
		if (instance != null) {
			Destroy(instance.gameObject);
			instance = null;
		}
	}
	
	public void OnBackButtonClick() {
		DestroyUI ();
	}

    /// <summary>
    /// Moves the bars by half the height beyond 1640 units. For example a height of 1840 puts the
    /// top bar at +100 and the bottom bar at -100.
    /// </summary>
    void CalculatePos() {
        if (TopBarLayer != null) {
            int height = ScreenCmd.HightUI();

            Vector3 pos = TopBarLayer.transform.localPosition;
            pos.y = ((float)height - 1640.0f) * 0.5f;
            TopBarLayer.transform.localPosition = pos;
        }
        if (BottomBarLayer != null) {
            int height = ScreenCmd.HightUI();

            Vector3 pos = BottomBarLayer.transform.localPosition;
            pos.y = ((float)height - 1640.0f) * -0.5f;
            BottomBarLayer.transform.localPosition = pos;
        }
    }

	/// <summary>
	/// Adding damage back to hp makes the bar start at the pre-attack value and end at hp after
	/// every hit has landed.
	/// </summary>
	public void Show(int bossID, int hp, int damage, bool win) {
		gameObject.SetActive (true);
		if( AS_TopBarClass.instance !=null )AS_TopBarClass.instance.gameObject.SetActive (false);
		if( AS_MainButtonBarClass.instance !=null )AS_MainButtonBarClass.instance.Hide();

        BossID = bossID;
        Hp = hp + damage;
        Damage = damage;

        LoadingLayer.SetActive(true);
        StartCoroutine(LoadingSchedul());
	}
	
	public void Hide() {
		if( AS_TopBarClass.instance !=null )AS_TopBarClass.instance.Show();
		if( AS_MainButtonBarClass.instance !=null )AS_MainButtonBarClass.instance.ShowfromHide();

        // Called after the guarded ShowfromHide, but this call itself has no null check on the
        // instance.
        AS_MainButtonBarClass.instance.HideComplete();
	}

    IEnumerator LoadingSchedul() {
        List<string> patchList = new List<string>();

        // With no boss definition the name and maximum HP stay unset, nothing is downloaded and no
        // body is loaded.
        AS_AirShipWorldBossDefine def = AS_AirShipWorldBossTable.Instance().Find(BossID);
        if (def != null) {
            BossName.text = def.name;
            HpMax = def.hp;

            if (!string.IsNullOrEmpty(def.bodyName))
                patchList.Add(def.bodyName);
        }

        // Waits first for the download list to be built, then for every file in it to finish.
        if (patchList.Count > 0) {
            MS_DownLoadPatchClass _c = gameObject.GetComponent<MS_DownLoadPatchClass>();
            if (_c == null)
                _c = gameObject.AddComponent<MS_DownLoadPatchClass>();

            _c.DownLoad(patchList);

            while (!_c.isBuildList)
                yield return null;

            while (_c.downLoadCount < _c.downLoadTotal)
                yield return null;
        }

        LoadingLayer.SetActive(false);

        // The body loads in its own coroutine, so the scene starts without waiting for it.
        if (def != null)
            StartCoroutine(coLoadBody(def.bodyName));

        // Clamps the start value, for example hp 900 plus damage 300 against a maximum of 1000
        // starts at 1000.
        if (Hp > HpMax)
            Hp = HpMax;

        EnemyHPText.text = Hp + "/" + HpMax;
        if (HpMax == 0)
            HpMax = Hp;

        EnemyHPCover.transform.localScale = new Vector3((float)Hp / (float)HpMax, 1, 1);

        // Started by name, so it can also be stopped by that name.
        StartCoroutine("PlayScene");
    }

    IEnumerator PlayScene() {
        var fade = Airship.GetComponent<UIFadeInOut>();
        var fade2 = FadeIOut.GetComponent<UIFadeInOut>();

        // Each move is awaited with IsMoveEnd before the next step begins.
        fade.MoveEffect(-1900, 0, 500);
        while (!fade.IsMoveEnd()) { yield return null; }
        yield return new WaitForSeconds(0.5f);

        fade.MoveEffect(0, -600, 1500);
        while (!fade.IsMoveEnd()) { yield return null; }

        AirshipBeam.SetActive(true);

        // The beam grows from 0.1 to 1 at two units per second, about 0.45 seconds. The curve 2v −
        // v² eases out, so 0.5 already gives 0.75.
        float value = 0.1f;
        while (value < 1.0f) {
            value += Time.deltaTime * 2.0f;
            if (value > 1.0f)
                value = 1.0f;

            float v = -1 * value * value + 2 * value;
            AirshipBeam.transform.localScale = new Vector3(1, v, 1);

            yield return null;
        }

        // The airship leaves while the fade object crosses the screen, and the loop below waits
        // for both moves to end.
        fade.MoveEffect(-600, -1900, 1500);

        yield return new WaitForSeconds(0.5f);

        FadeIOut.SetActive(true);
        fade2.MoveEffect(1600, 0, 1500);
        while (!fade2.IsMoveEnd()) { yield return null; }
        AirshipBeam.SetActive(false);
        fade2.MoveEffect(0, -1500, 1000);

        while (!fade.IsMoveEnd() || !fade2.IsMoveEnd()) { yield return null; }

        yield return new WaitForSeconds(0.5f);

        fade = Enemy.GetComponent<UIFadeInOut>();
        fade.MoveEffect(2000, 0, 1000);
        while (!fade.IsMoveEnd()) { yield return null; }

        AirshipBeam2.SetActive(true);

        value = 0.1f;
        while (value < 1.0f) {
            value += Time.deltaTime * 2.0f;
            if (value > 1.0f)
                value = 1.0f;

            float v = -1 * value * value + 2 * value;
            AirshipBeam2.transform.localScale = new Vector3(1, v, 1);

            yield return null;
        }

        // Splits Damage into 16 hits weighted 5 to 20, and the weights sum to c = 200. For example
        // Damage 1000 gives 25 up to 95, with the last hit taking the remainder of 100, so the
        // hits always add up to Damage. Damage*i is computed in int, so Damage*20 must fit in an
        // int.
        int startDamage = 5;
        int endDamage = 20;
        int c = (startDamage + endDamage) * (endDamage - (startDamage - 1)) / 2;
        int damageCt = 0;
        for (int i = startDamage; i <= endDamage; ++i) {
            int dmg = Damage * i / c;
            if (i == endDamage) {
                dmg = Damage - damageCt;
            } else {
                damageCt += dmg;
            }

            // The HP text and bar update on every hit and end Damage lower than they started.
            Hp -= dmg;
            EnemyHPText.text = Hp + "/" + HpMax;
            EnemyHPCover.transform.localScale = new Vector3((float)Hp / (float)HpMax, 1, 1);

            // Each hit clones the hidden template under the same parent, position and scale, then
            // shows its number with a curve effect.
            var damage = Object.Instantiate(DummyDamage) as GameObject;
            damage.SetActive(true);
            damage.transform.parent = DummyDamage.transform.parent;
            damage.transform.localPosition = DummyDamage.transform.localPosition;
            damage.transform.localScale = DummyDamage.transform.localScale;
            damage.GetComponent<NumberClass>().SetNumber(dmg);
            damage.GetComponent<NumberEffectClass>().CurveEffect(true);

            // With a 0.1 second gap the sixteen hits take about 1.6 seconds.
            yield return new WaitForSeconds(0.1f);
        }

        yield return new WaitForSeconds(0.75f);

        TotalDamageNumber.SetActive(true);
        TotalDamageNumber.GetComponent<NumberClass>().SetNumber(Damage);
        TotalDamageNumber.GetComponent<NumberEffectClass>().DigitScaleEffect();

        yield return new WaitForSeconds(0.5f);
        // The shrink runs from 1 to 0 at one unit per second on the same curve, so the beam stays
        // near full height and then collapses.
        value = 1.0f;
        while (value > 0.0f) {
            value -= Time.deltaTime;
            if (value < 0.0f)
                value = 0.0f;

            float v = -1 * value * value + 2 * value;
            AirshipBeam2.transform.localScale = new Vector3(1, v, 1);

            yield return null;
        }

        yield return new WaitForSeconds(1.0f);

        // Ends through the same guarded exit as the skip button; if the player already skipped,
        // this call does nothing.
        SkipButtonClick();
    }

    /// <summary>
    /// A name containing ".prefab" is loaded as a prefab from its directory plus its file name
    /// without the extension, joined with "/". A name containing ".png" is loaded as a texture. A
    /// name containing both runs both branches.
    /// </summary>
    IEnumerator coLoadBody(string bodyName) {
        if(!string.IsNullOrEmpty(bodyName)) {
            if (bodyName.IndexOf(".prefab") != -1) {
                string path = System.IO.Path.GetDirectoryName(bodyName) + "/" + System.IO.Path.GetFileNameWithoutExtension(bodyName);
                var loader = AS_AssetsBundlePrefabClass.Load(gameObject, path, false);
                while (!loader.Loaded)
                    yield return null;

                if (loader.Data != null) {
                    GameObject body = loader.Data;
                    // The prefab body takes EnemyBody's parent and local position, and EnemyBody's
                    // renderer is left as it is.
                    body.SetActive(true);
                    body.transform.parent = EnemyBody.transform.parent;
                    body.transform.localPosition = EnemyBody.transform.localPosition;
                }
                loader.Reset();
            }

            if (bodyName.IndexOf(".png") != -1) {
                AS_AssetsBundleLoaderClass tlc = GetComponent<AS_AssetsBundleLoaderClass>();
                if (tlc == null)
                    tlc = gameObject.AddComponent<AS_AssetsBundleLoaderClass>();
                tlc.Reset();
                tlc.Image(bodyName);
                while (!tlc.Loaded)
                    yield return null;

                // Turns on the placeholder renderer only once the texture has loaded, then assigns
                // the texture to it.
                EnemyBody.enabled = true;
                EnemyBody.material.mainTexture = tlc.texture;
                tlc.Reset();
            }
        }
    }

    /// <summary>
    /// Only the first call does anything, whether it comes from the button or from the end of
    /// PlayScene. It hands control to the main button bar's airship button handler.
    /// </summary>
    public void SkipButtonClick() {
        if (skip)
            return;
        skip = true;

        AS_MainButtonBarClass.instance.AirshipButtonClick();
    }
}
