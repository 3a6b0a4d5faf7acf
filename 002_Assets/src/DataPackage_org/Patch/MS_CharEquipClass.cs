/*
 * Runs the character equip screen. The user picks a character from the shared character list, then
 * sees its stats, cut-in picture, heart progress and weapon slot buttons. A slot that holds a
 * weapon opens weapon info; an empty slot swaps to a weapon list. The static Instance, the
 * visibility of CharInfoLayer and the back bar callback together decide which state the screen is
 * in. Show, SelectCharCallback, BackCharListButtonClick and WeaponListCallback each rebind the
 * back bar so that Back returns to the previous state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TextureLoaderClass = AS_AssetsBundleLoaderClass;

/// <summary>
/// MS char equip class.
/// </summary>
public class MS_CharEquipClass : MS_CharStatusEquipClass {

	/// <summary>
	/// Hide and BackCharListButtonClick read whether this layer is active to tell if a character's
	/// details are on screen.
	/// </summary>
	public GameObject CharInfoLayer = null;

	public GameObject WeaponSlotLayer = null;

	public GameObject TitleLayer = null;

	public TextMesh TextMeshName = null;

	public TextMesh TextMeshNameShd = null;

	public MeshRenderer CharCutin = null;

	public tk2dSprite CharType = null;

	public tk2dSprite CharElement = null;

	public tk2dTextMesh TextMeshLevel = null;

	public tk2dTextMesh TextMeshHp = null;

	public tk2dTextMesh TextMeshAtk = null;

	public tk2dTextMesh TextMeshDef = null;

	public tk2dTextMesh TextMeshRej = null;

	public GameObject Star = null;

	public GameObject HeartHeartLayer = null;

	public GameObject HeartCover = null;
	
	public tk2dTextMesh TextMeshHeart = null;

	/// <summary>
	/// Read from the list's singleton in Awake; CreateUI creates the list UI before it instantiates
	/// this prefab.
	/// </summary>
	private AS_CharacterListWeaponClass CharListMain = null;
	
	/// <summary>
	/// Created on the first click of an empty slot and reused after that; OnDestroy destroys it
	/// explicitly.
	/// </summary>
	private GameObject WeaponMain = null;

	// singleton
	public static MS_CharEquipClass Instance = null;

	/// <summary>
	/// singleton
	/// </summary>
	private void Awake() {
		// Setting Instance here lets the null check in CreateUI skip a second instantiation.
		Instance = this;
		CharListMain = AS_CharacterListWeaponClass.instance;

		// heart
		SlotButton [1].SetActive (AS_GlobalData.Instance.charHeartEnabled);
	}	

	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start () {
		// Sprite collections arrive through loaders that are polled each frame, so the loading
		// runs as a coroutine.
		StartCoroutine(LoadCollectionData());
	}

	/// <summary>
	/// Loads the collection data.
	/// </summary>
	/// <returns>The collection data.</returns>
	private IEnumerator LoadCollectionData() {
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(gameObject, AS_Define.GetLocalizationPath() + "/UI/CharEvolveTextSpriteCollection", false);
		while (!loader.Loaded) {
			yield return 0;
		}
		
		// Data is read before Reset. If Data is null, the four stat label sprites keep their
		// prefab defaults.
		tk2dSpriteCollectionData CollectionData = loader.Data;
		loader.Reset();
		if (CollectionData != null) {
			AS_EditorSetSprite.SetSprite(gameObject, "CharInfo/TextType1", CollectionData, "text_hp");
			AS_EditorSetSprite.SetSprite(gameObject, "CharInfo/TextType2", CollectionData, "text_atk");
			AS_EditorSetSprite.SetSprite(gameObject, "CharInfo/TextType3", CollectionData, "text_def");
			AS_EditorSetSprite.SetSprite(gameObject, "CharInfo/TextType4", CollectionData, "text_hel");
		}		
		
		loader = AS_AssetsBundleCollectionDataClass.Load(gameObject, AS_Define.GetLocalizationPath() + "/UI/WeaponTextSpriteCollection", false);
		
		while (!loader.Loaded) {
			yield return 0;
		}
		
		CollectionData = loader.Data;
		loader.Reset();
		if (CollectionData != null) {			
			tk2dSprite spriteTitle = TitleLayer.GetComponent<tk2dSprite>();
			// The title sprite is replaced only when it already has a sprite set.
			if(spriteTitle.CurrentSprite != null) {
				spriteTitle.SetSprite(CollectionData, "text_equip");
			}
		}		
	}

	private void OnDestroy () {
		if (WeaponMain != null) {
			Destroy (WeaponMain);
		}
		Instance = null;
	}

	/// <summary>
	/// Creates the list UI on every call, but instantiates this prefab only while no Instance
	/// exists, and leaves it inactive until Show.
	/// </summary>
	public static void CreateUI() {

		AS_CharacterListWeaponClass.CreateUI ();

		if(Instance == null) {
			// create ui
			GameObject obj = Resources.Load("UIPrefabs/CharEquipLayer", typeof(GameObject)) as GameObject;
			GameObject resobj = GameObject.Instantiate(obj) as GameObject;
			resobj.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			// Assigning a parent keeps the world position, so the prefab's local position is
			// written back afterwards.
			resobj.transform.localPosition = obj.transform.localPosition;	
			resobj.SetActive(false);
		}
	}

	/// <summary>
	/// Destroies ui.
	/// </summary>
	public static void DestroyUI() {
		if (Instance != null) {
			Destroy(Instance.gameObject);
			Instance = null;
		}
		AS_CharacterListWeaponClass.DestroyUI ();
	}

	/// <summary>
	/// Show this instance.
	/// </summary>
	public void Show() {
		// Returns the screen to the character-list state. The back bar is hidden and then shown
		// again so Back leads to the weapon menu, and a list selection leads to
		// SelectCharCallback.
		gameObject.SetActive (true);
		CharInfoLayer.SetActive (false);
		WeaponSlotLayer.SetActive (false);
		AS_BackBarClass.Hide ();
		AS_BackBarClass.Show (BackWeaponMenuButtonClick, TitleLayer);
		CharListMain.Mode (SelectCharCallback);
	}
	
	/// <summary>
	/// Hide this instance.
	/// </summary>
	public void Hide() {
		// The title is moved back under this object first. The teardown then follows whichever
		// view is visible: character details, the character list, or the weapon list.
		TitleLayer.SetActive( false );
		TitleLayer.transform.parent = transform;
		if (CharInfoLayer.activeSelf) {
			StartCoroutine(HideEffect());
		} else if (CharListMain.CharacterListLayer.gameObject.activeSelf) {
			CharListMain.Hide();
		} else if(WeaponMain != null && WeaponMain.activeSelf) {
			AS_BackBarClass.Hide ();
			AS_MainButtonBarClass.instance.HideComplete();
		}
	}

	/// <summary>
	/// Hides the effect.
	/// </summary>
	/// <returns>The effect.</returns>
	private IEnumerator HideEffect() {
		AS_BackBarClass.Hide ();
		// One frame passes between hiding the back bar and reparenting the title and calling
		// HideComplete.
		yield return null;
		TitleLayer.transform.parent = transform;
		AS_MainButtonBarClass.instance.HideComplete ();
	}

	/// <summary>
	/// Shows the char eff.
	/// </summary>
	/// <returns>The char eff.</returns>
	private IEnumerator ShowCharEff() {
		CharInfoLayer.GetComponent<UIFadeInOut> ().MoveEffect(-900, 0);
		// Each slot button i moves with MoveEffect(900 + 90i, -150 + 90i), started 0.05 s after
		// the previous one. For example, i = 2 gives (1080, 30).
		for(int i = 0; i < SlotButton.Length; i++) {
			SlotButton[i].GetComponent<UIFadeInOut> ().MoveEffect(900 + (i * 90), -150 + (i * 90));
			yield return new WaitForSeconds(0.05f);
		}
	}

	/// <summary>
	/// Sets the info.
	/// </summary>
	/// <param name="UID">U.</param>
	public void SetInfo(int UID) {
		AS_CharData data = AS_GlobalData.Instance.FindCharByUID (UID);
		// An unknown UID leaves the displayed character unchanged.
		if (data == null)
			return;

		SetInfo (data);
	}

	/// <summary>
	/// Refreshs the weapon button.
	/// </summary>
	/// <param name="weaponUID">Weapon U.</param>
	public void RefreshWeaponButton(int weaponUID) {
		// Passed as the callback to the weapon info popup. Re-rendering from CharData updates the
		// slots, and the weapon list button is refreshed only if that list exists.
		SetInfo (CharData);

		// if open horizontal list
		if (WeaponMain != null) {
			WeaponMain.GetComponent<MS_WeaponListClass>().RefreshButton(weaponUID);
		}
	}

	/// <summary>
	/// Backs the char list button click.
	/// </summary>
	public void BackCharListButtonClick() {

		// Acts only while character details are visible. It restores the same state that Show sets
		// up.
		if (CharInfoLayer.activeSelf) {
			// hide char info slot
			CharInfoLayer.SetActive (false);
			WeaponSlotLayer.SetActive (false);					
			AS_BackBarClass.Hide ();
			AS_BackBarClass.Show (BackWeaponMenuButtonClick, TitleLayer);
			CharListMain.Mode(SelectCharCallback);	
		}
	}	

	/// <summary>
	/// Backs the weapon menu button click.
	/// </summary>
	public void BackWeaponMenuButtonClick() {
		AS_MainButtonBarClass.instance.ToWeaponMenu ();
	}

	/// <summary>
	/// Sets the info.
	/// </summary>
	/// <param name="data">Data.</param>
	public void SetInfo(AS_CharData data) {
		// SetChar stores CharData and redraws slots 0 and 1. It must come first, because the name
		// lookup below reads CharData.
		SetChar (data);
		TextMeshLevel.text = "Lv " + data.level;

		// load cutin
		StartCoroutine (LoadCuteIn (data.ID));
		
		// heart
		int HeartPoint = 0;
		AS_CharacterDefine defChar = AS_CharacterTable.Instance.GetCharDefine ((int)data.ID);
		if (defChar != null && defChar.syncGroup > 0) {
			// Only a syncGroup above 0 is looked up. A missing key leaves HeartPoint at 0, because
			// TryGetValue writes the default.
			AS_GlobalData.Instance.charHeartList.TryGetValue (defChar.syncGroup, out HeartPoint);
		}

		int heartNow = MS_CharHeartSettingTable.Instance.GetHeartLevel (HeartPoint);
		int heartBefore = MS_CharHeartSettingTable.Instance.GetExp (heartNow);
		int heartNext = MS_CharHeartSettingTable.Instance.GetExp (heartNow + 1);

		Vector3 v = HeartCover.transform.localPosition;
		// The cover's y holds the fraction of the way from the current heart level to the next.
		// For example, 150 points between 100 and 200 gives 0.5 and the text "50%". A next value
		// of 0 gives y = 1 and "MAX".
		v.y = (heartNext == 0) ? 1 : (float)(HeartPoint - heartBefore) / (heartNext - heartBefore);
		HeartCover.transform.localPosition = v;

		// Heart heart layer off
		if (HeartHeartLayer != null) {
			HeartHeartLayer.SetActive(AS_GlobalData.Instance.charHeartEnabled);
		}

		// text
		TextMeshHeart.text = (heartNext == 0) ? "MAX" : (int)(v.y*100) + "%";

		// A missing define still leaves level, cut-in and heart updated. Name, type, element,
		// stats and stars keep their previous values.
		if (defChar == null) {
			AS_Log.Log("no find Char Define " + data.ID);
			return;
		}
		
		// name
		TextMesh tmo = TextMeshNameShd;
		string str = StringCommand.LimitMultiLine( ST.s(600000 + CharData.ID), 17);
		TextMeshName.text = str;
		// The shadow mesh receives the same wrapped string as the name.
		tmo.text = str;
		
		// type
		CharType.SetSprite ("Icon_Type" + (int)defChar.type1);
		
		// ele
		string[] strElement = { "ele_light", "ele_fire", "ele_water", "ele_wood", "ele_light", "ele_dark" };
		// element1 must be 0 to 5; indices 0 and 4 both show the light sprite.
		CharElement.SetSprite (strElement [(int)defChar.element1]);	
		
		// status
		AS_LevelStat stat = AS_LevelTable.Instance.GetLevelTable (data.ID).stat [data.level];		
		TextMeshHp.text = stat.HP.ToString ();
		TextMeshAtk.text = stat.ATK.ToString ();
		TextMeshDef.text = stat.DEF.ToString ();
		TextMeshRej.text = stat.HEL.ToString ();
		
		// Star
		for (int i = 0; i < 8; i++) {
			// Eight children, Star_0 to Star_7, are expected. The first rare of them are shown,
			// with star04 at rarity 6 or above and star03 below that. For example, rare 5 shows
			// five star03 icons.
			Transform target = Star.transform.Find ("Star_" + i);
			target.gameObject.SetActive (i < defChar.rare);
			target.GetComponent<tk2dSprite> ().SetSprite ("Filter_icon_star0" + (defChar.rare >= 6 ? 4 : 3));
		}
	}

	/// <summary>
	/// Loads the cute in.
	/// </summary>
	/// <returns>The cute in.</returns>
	/// <param name="id">Identifier.</param>
	private IEnumerator LoadCuteIn(int id) {

		// get texture load
		TextureLoaderClass Loader = gameObject.GetComponent<TextureLoaderClass> ();
		if (Loader == null) {	
			// The loader component is added once and reused. It is reset both before and after
			// each load.
			Loader = gameObject.AddComponent<TextureLoaderClass> ();
		}
		Loader.Reset ();
		
		// load
		if (CharCutin != null) {

			Loader.CharCutInFace (id);
			do {
				yield return 0;
			} while (!Loader.Loaded);
			CharCutin.enabled = true;
			CharCutin.material.color = new Color(1,1,1,1);
			CharCutin.material.shader = Shader.Find("Unlit Texture Alpha Blended");
			CharCutin.material.mainTexture = Loader.texture;

			if (Loader.texture != null) {
				// Height is fixed at 200 and width keeps the aspect ratio, so a 512x256 texture
				// gives 400 wide. A null texture leaves the scale unchanged.
				float width = 200f * CharCutin.material.mainTexture.width / CharCutin.material.mainTexture.height;
				CharCutin.transform.localScale = new Vector3 (width, 200, 1);
			}
		}
		
		Loader.Reset ();
	}

	/// <summary>
	/// Slots the button click.
	/// </summary>
	/// <param name="index">Index.</param>
	public void SlotButtonClick(int index) {
		// A weapon ID above 0 opens the info popup. Otherwise the screen switches to the weapon
		// list, and Back returns through WeaponListCallback.
		if (CharData.weaponSlot [index] > 0) {
			// create
			if (MS_WeaponInfoClass.instance == null) {
				MS_WeaponInfoClass.CreateUI ();
			}
			MS_WeaponInfoClass.instance.Show(CharData.UID, index, CharData.weaponSlot [index], RefreshWeaponButton);
		} else {			
			// hide char info slot
			CharInfoLayer.SetActive (false);
			WeaponSlotLayer.SetActive (false);					
			AS_BackBarClass.Hide ();
			AS_BackBarClass.Show (WeaponListCallback, TitleLayer);
			if(WeaponMain == null) {
				WeaponMain = MS_WeaponListClass.CreateUI(gameObject);
			}
			WeaponMain.GetComponent<MS_WeaponListClass>().Show(CharData.UID, index, CharData.weaponSlot[index], gameObject);
		}
	}

	/// <summary>
	/// Slot1s the button click.
	/// </summary>
	private void Slot1ButtonClick() {		
		SlotButtonClick (0);
	}

	/// <summary>
	/// Slot2s the button click.
	/// </summary>
	private void Slot2ButtonClick() {
		// heart activate ?
		int HeartPoint = 0;
		AS_CharacterDefine defChar = AS_CharacterTable.Instance.GetCharDefine ((int)CharData.ID);
		if (defChar != null && defChar.syncGroup > 0) {
			AS_GlobalData.Instance.charHeartList.TryGetValue (defChar.syncGroup, out HeartPoint);
		}

		int heartNow = MS_CharHeartSettingTable.Instance.GetHeartLevel (HeartPoint);
		// Heart level 0 blocks the second slot and shows a message instead.
		if (heartNow == 0) {
			AS_MessageClass.Show("Active by Heart Max !");
			return;
		}

		SlotButtonClick (1);
	}

	/// <summary>
	/// Slot3s the button click.
	/// </summary>
	private void Slot3ButtonClick() {
	}

	/// <summary>
	/// Slot4s the button click.
	/// </summary>
	private void Slot4ButtonClick() {
	}

	/// <summary>
	/// Selects the char callback.
	/// </summary>
	public void SelectCharCallback() {	
		CharInfoLayer.SetActive (true);
		WeaponSlotLayer.SetActive (true);
		
		// position
		for(int i = 0; i < SlotButton.Length; i++) {
			// Each button is shifted 2000 units on x before ShowCharEff animates it.
			SlotButton[i].transform.localPosition += new Vector3(2000, 0, 0);
		}
		
		AS_GlobalData.Instance.CharUIDSelect = CharListMain.charUIDSelected;
		// Only a positive selected UID refreshes the details; otherwise the last shown character
		// remains.
		if (AS_GlobalData.Instance.CharUIDSelect > 0) {
			SetInfo (AS_GlobalData.Instance.CharUIDSelect);
		}
		
		AS_BackBarClass.Show (BackCharListButtonClick, TitleLayer);
		StartCoroutine(ShowCharEff());
	}

	/// <summary>
	/// Weapons the list callback.
	/// </summary>
	public void WeaponListCallback() {	
		CharInfoLayer.SetActive (true);
		WeaponSlotLayer.SetActive (true);
		
		// position
		for(int i = 0; i < SlotButton.Length; i++) {
			SlotButton[i].transform.localPosition += new Vector3(2000, 0, 0);
		}
		
		// The weapon list is hidden rather than destroyed, so the next empty-slot click reuses it.
		WeaponMain.SetActive(false);
		
		AS_BackBarClass.Show (BackCharListButtonClick, TitleLayer);
		StartCoroutine(ShowCharEff());

		// Re-rendering from CharData shows any equipment change made in the weapon list.
		SetInfo (CharData);
	}
}
