/*
 * Unity component that drives one character tile in list and catalogue screens. The SetInfo
 * overloads and SetInfoWithDrama call ResetState, which hides every overlay, clears the portrait
 * and re-enables input. They then store the character IDs and fill the element sprite and the
 * cached stats, and may load the portrait at once or leave it to a later StartLoadIcon or
 * StartLoadOmakeIcon call. Overlays such as marks, status tags and the event buff are instantiated
 * from Resources prefabs on first use, kept in InfoLayer by INFO index, and reused by toggling
 * them active. Press handling is split: ButtonDown starts a hold timer that opens the status
 * screen after half a second, and ButtonClick passes a short click to whichever handler component
 * MainObject carries.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_CharacterBoxButtonClass : MonoBehaviour
{
	/// <summary>
	/// Listener type for SetOnClickCallBack; it gets both IDs so it can tell an owned instance
	/// (nonzero UID) from a catalogue entry (UID 0).
	/// </summary>
	public delegate void ButtonClickCallback(int charUID, int charID);

	/// <summary>
	/// Nonzero only on the owned-character paths; catalogue, drama and clay doll fills set it to 0,
	/// and ButtonHold and ButtonClick branch on it.
	/// </summary>
	public int				charUID;
	public int				charID;

	public AS_CharacterDefine CharDataDefine;
	
	public GameObject		MainObject;
	public GameObject		ButtonGraphic;
	
	/// <summary>
	/// Element sprite under ButtonGraphic; its color also serves as the dim state that is copied
	/// onto the icon material.
	/// </summary>
	private tk2dSprite		SpriteElement;
	
	private GameObject		IconObject;
	private MeshRenderer		IconMhRd;
	/// <summary>
	/// True while a portrait load is pending; it stops a second load from starting and keeps
	/// FreeOmakeIcon from deactivating the tile mid-load.
	/// </summary>
	private bool Loading;
	/// <summary>
	/// Tells StartLoadOmakeIcon to load the real portrait (true) or the placeholder texture
	/// (false).
	/// </summary>
	private bool ShowOmakeIcon;
	
	private ButtonClickCallback	onClickCallBack;

	private bool			isSelectMarked;
	private int				selectMarkCount;
		
	private GameObject		InfoBuffLayer;
		
	/// <summary>
	/// Order matters: HideAllStatus walks from NUMBER to the end, so SELECT through LOCK are marks
	/// that survive status switching, while the later entries are status tags that replace one
	/// another. MAX sizes InfoLayer.
	/// </summary>
	private enum INFO {
		SELECT = 0,
		PARTY,
		USE,
		NON,
		LOCK,
		NUMBER,
		LEVEL,
		COST,
		RARE,
		ATK,
		DEF,
		HP,
		HEL,
		TYPE,
		RACE,
		HEART,
		MAX
	}
	/// <summary>
	/// Each slot stays null until CreateInfo first fills it.
	/// </summary>
	private GameObject[] InfoLayer = new GameObject[(int)INFO.MAX];
	private Transform HiddenAnchor;
	private float HiddenTop;
	private float HiddenBottom;

	bool	ShowIcon;

	/// <summary>
	/// Filled only by SetInfo(AS_CharData, ...); the Show* tag methods read these, so other fill
	/// paths show whatever values were stored earlier.
	/// </summary>
	int	Level;
	int	LevelMax;
	int	Cost;
	int	Rare;
	AS_UnitType	Type;
	int	Race;
	int	Hp;
	int	Atk;
	int	Def;
	int	Hel;
	
	GameObject HeartIcon;
	/// <summary>
	/// HeartPresent is the percentage of progress inside the current heart level, or -1 when the
	/// next level's exp is 0, which is shown as MAX.
	/// </summary>
	int	HeartLevel;
	int	HeartPresent;
	int Heart;
	int HeartMAX;

	/// <summary>
	/// Added up in ButtonHold; once it passes HoldTimeMAX seconds the press counts as a long press.
	/// </summary>
	float HoldTime;
	float HoldTimeMAX = 0.5f;

	bool isHold;
	
	/// <summary>
	/// Both flags block ButtonClick, and ResetState sets both back to their defaults. CanSelect
	/// false also suppresses the long press, but only during the heart tutorial.
	/// </summary>
	public bool	CanSelect = true;
	public bool	LockChar = false;
	
	/// <summary>
	/// Drama entries never open the status screen and never pass charID to a list on click.
	/// </summary>
	private bool isDrama = false;
	private bool isHeartUIOpen = false;

	AS_LockCharCallback	MainLockCallBack;

	private static int	UnloadAssestCount = 0;
	
	/// <summary>
	/// Used for race tags when MainObject has no list component that supplies its own collection.
	/// </summary>
	public	tk2dSpriteCollectionData RaceSpriteCollection;

	//----------------------------------------------------------------------------
	// UnityEngine
	//----------------------------------------------------------------------------

	void Awake() {

		// The prefab needs a ButtonGraphic child with Element and Icon children; Awake fails if
		// any of them is missing.
		var t = transform.Find("ButtonGraphic");
		ButtonGraphic = t.gameObject;
		SpriteElement = t.Find("Element").GetComponent<tk2dSprite>();

		IconObject = t.Find("Icon").gameObject;
		IconMhRd = IconObject.GetComponent<MeshRenderer>();
		// Reading Renderer.material gives this renderer its own material instance, so the texture
		// and color changes made later affect only this tile.
		IconMhRd.GetComponent<Renderer>().material.shader = Shader.Find("Unlit Texture Alpha Blended");
		IconMhRd.GetComponent<Renderer>().enabled = false;
	}
	
	void OnDestroy() {
	}

	//----------------------------------------------------------------------------
	private void LoadIcon(int ID)
	{
		// If the bundle object already holds a texture it is shown at once; otherwise WaitLoadIcon
		// waits for it.
		var obj = AS_AssetsBundleManageClass.instance.LoadIconResolvingAlias(ID, false);
		if(obj.texture != null)
		{
			IconMhRd.material.mainTexture = obj.texture;
			IconMhRd.GetComponent<Renderer>().enabled = true;
			Loading = false;
		}
		else
		{
			Loading = true;
			StartCoroutine(WaitLoadIcon(obj));
		}
	}
	//----------------------------------------------------------------------------
	IEnumerator WaitLoadIcon(AssetsBundleObj obj) {

		// The renderer stays hidden while the coroutine checks obj.Loaded once per frame.
		IconMhRd.GetComponent<Renderer>().enabled = false;
		while(!obj.Loaded) yield return null;

		Loading = false;
		IconMhRd.material.mainTexture = obj.texture;
		IconMhRd.GetComponent<Renderer>().enabled = true;
	}

	// ボタンオブジェクトに情報を埋め込みます
	public void SetInfo(int UID, int ID, GameObject mainObj) {

		// Runs first so overlays, dimming and disabled input left over from the tile's previous
		// character are cleared.
		ResetState();
		
		this.charUID = UID;
		this.charID = ID;

		MainObject = mainObj;
		MainLockCallBack = null;

		// Only positive IDs get an element sprite; 0 or negative hides it.
		if(ID > 0) {
			AS_CharacterDefine data = AS_CharacterTable.Instance.GetCharDefine(ID);
			if(data != null) {
				CharDataDefine = data;
				SpriteElement.SetSprite(AS_Define.ParseElement(data.element1, data.spCard));
			}
			SpriteElement.gameObject.SetActive(true);
		} else {
			SpriteElement.gameObject.SetActive(false);
		}

		this.charID = ID;

		// ResetState has just set mainTexture to null, so this holds and the icon loads on every
		// call.
		if(IconMhRd.material.mainTexture == null) {
			LoadIcon(ID);
		}

		// EventBuf looks up charID, so it must run after the ID is stored.
		EventBuf();
	}

	/// <summary>
	/// Passing false for nowLoadIcon leaves the portrait unloaded until StartLoadIcon is called.
	/// </summary>
	public void SetInfo(AS_CharData data, GameObject mainObj, AS_LockCharCallback callback = null, bool nowLoadIcon = true) {

		ResetState();

		this.charUID = data.UID;
		MainObject = mainObj;
		MainLockCallBack = callback;

		// The lock mark is only set when a lock callback is supplied.
		if(callback != null) {
			LockIcon(AS_GlobalData.Instance.GetLockChar(data.UID));
		}

		// Accepts ID 0, unlike the other overloads, but the icon load below still needs an ID
		// above 0.
		if(data.ID >= 0) {
			AS_CharacterDefine def = AS_CharacterTable.Instance.GetCharDefine(data.ID);
			if(def != null) {
				CharDataDefine = def;
				SpriteElement.SetSprite(AS_Define.ParseElement(def.element1, def.spCard));
				SpriteElement.gameObject.SetActive(true);
				
				this.Level = data.level;
				this.LevelMax = def.maxLevel;
				this.Cost = def.cost;
				this.Rare = def.rare;
				this.Type = def.type1;
				this.Race = def.race;

				AS_LevelDefine levelDef = AS_LevelTable.Instance.GetLevelTable(data.ID);
				if(levelDef != null) {
					// The stat array is indexed directly by level, so data.level must be a valid
					// index into it.
					AS_LevelStat stat = levelDef.stat[data.level];
					this.Hp = stat.HP;
					this.Atk = stat.ATK;
					this.Def = stat.DEF;
					this.Hel = stat.HEL;
				}
				
				ValiHeart(def.syncGroup);
			}
			// charID still holds the previous character here, because it is only replaced after
			// this block.
			if(this.charID != data.ID) {
				IconMhRd.material.mainTexture = null;
				IconMhRd.GetComponent<Renderer>().enabled = false;
			} else {
				IconMhRd.GetComponent<Renderer>().enabled = true;
			}
		}
		
		this.charID = (int)data.ID;
		
		// Picks the status tag that matches the globally selected sort type.
		ShowStatus(AS_GlobalData.Instance.charSortType);
		
		if(nowLoadIcon && data.ID > 0 && IconMhRd.material.mainTexture == null) {
			LoadIcon(data.ID);
		}
		
		EventBuf();
	}
	
	/// <summary>
	/// Reactivates the tile and starts a load only when there is an ID, no texture yet and no load
	/// already running.
	/// </summary>
	public void StartLoadIcon() {
		gameObject.SetActive(true);
		if(charID > 0 && IconMhRd.material.mainTexture == null) {
			IconMhRd.GetComponent<Renderer>().enabled = false;
			if(!Loading) {
				Loading = true;
				LoadIcon(charID);
			}
		}
	}
	
	public bool IsLoadedIcon() {
		return IconMhRd.material.mainTexture != null;
	}
	
	public Texture GetTexture() {
		return IconMhRd.material.mainTexture;
	}
	
	//----------------------------------------------------------------------------
	// 各ゲームメニューに埋め込む用
	//----------------------------------------------------------------------------

	// ボタンオブジェクトに情報を埋め込みます
	public void SetInfo(int ID, GameObject mainObj) {

		// Catalogue fill: an entry the player has not collected gets the NON overlay, disabled
		// input and charID 0, so pressing it does nothing.
		charUID = 0;
		MainObject = mainObj;
		MainLockCallBack = null;
		isDrama = false;

		// Whether this ID has been collected drives every branch below.
		bool gained = AS_GlobalData.Instance.FindCharGain(ID);
		ResetState();
		
		if(ID >= 0) {

			AS_CharacterDefine charData = AS_CharacterTable.Instance.GetCharDefine(ID);
			if(charData != null) {
				CharDataDefine = charData;
			}
			
			if(charData != null && gained) {
				SpriteElement.SetSprite(AS_Define.ParseElement(charData.element1, charData.spCard));
			}
			
			// ResetState has just cleared the texture, so this branch always runs.
			if(charID != ID || IconMhRd.material.mainTexture == null) {
				ShowOmakeIcon = gained;
				if(!gained) {
					GameObject infoLayer = InfoLayer[(int)INFO.NON];
					if(infoLayer == null) {
						infoLayer = CreateInfo(INFO.NON, "CharBox/Info_Non");
					}
					infoLayer.SetActive(true);
				}
			}
		}
		
		// Disabling the UI item and the collider makes the tile ignore touches; the next
		// ResetState enables them again.
		if(!gained) {
			(
			 gameObject.GetComponent<tk2dUIItem>() as tk2dUIItem
			 ).enabled = false;
			(
			 gameObject.GetComponent<BoxCollider>() as BoxCollider
			 ).enabled = false;
		}
		
		// With charID 0, StartLoadOmakeIcon falls back to the placeholder texture, since
		// ShowOmakeIcon is false.
		charID = gained ? (int)ID : 0;
		
		SpriteElement.gameObject.SetActive(gained);
		
		if(gained) {
			ShowNumber();
		} else {
			HideAllStatus();
		}
	}

	// ボタンオブジェクトに情報を埋め込みます
	public void SetInfoWithDrama(AS_CharacterDefine def, GameObject mainObj) {

		// Drama fill: the heart math below matches ValiHeart, applied to the group's stored heart
		// value.
		charUID = 0;
		MainObject = mainObj;
		MainLockCallBack = null;
		isDrama = true;
		CharDataDefine = def;

		int heart = 0;
		AS_GlobalData.Instance.charHeartList.TryGetValue(def.syncGroup, out heart);
		
		HeartLevel = MS_CharHeartSettingTable.Instance.GetHeartLevel(heart);

		int ExpA = MS_CharHeartSettingTable.Instance.GetExp(HeartLevel);
		int ExpB = MS_CharHeartSettingTable.Instance.GetExp(HeartLevel + 1);
		
		// Example: heart 150, ExpA 100, ExpB 300 gives Heart 50, HeartMAX 200 and HeartPresent 25.
		Heart = heart - ExpA;
		HeartMAX = ExpB - ExpA;
		if(ExpB == 0) {
			HeartPresent = -1;
		} else {
			HeartPresent = (heart - ExpA) * 100 / (ExpB - ExpA);
		}
		// ResetState does not touch the heart fields, but it resets the icon color to white, so
		// the gray tint must be set after it.
		ResetState();

		List<AS_CharData> chardata = AS_GlobalData.Instance.FindCharAllBySynGroup(def.syncGroup);

		// Grays the portrait when the player owns no character in this sync group.
		IconMhRd.GetComponent<Renderer>().material.color = (chardata.Count > 0) ? Color.white : Color.gray;

		SpriteElement.SetSprite(AS_Define.ParseElement(def.element1, def.spCard));
		
		if(IconMhRd.material.mainTexture == null) {
			ShowOmakeIcon = true;
		}
		
		charID = def.ID;
		SpriteElement.gameObject.SetActive(true);

		// The heart tag appears only when the heart feature is enabled.
		if(AS_GlobalData.Instance.charHeartEnabled) {
			ShowHeart();
		}
	}

	/// <summary>
	/// Deactivating the object would stop a pending WaitLoadIcon coroutine and leave Loading stuck
	/// at true, so a loading tile stays active.
	/// </summary>
	public void FreeOmakeIcon() {
		if(!Loading)
			gameObject.SetActive(false);
	}

	public void StartLoadOmakeIcon() {
		gameObject.SetActive(true);
		if(IconMhRd.material.mainTexture == null) {
			if(ShowOmakeIcon) {
				IconMhRd.GetComponent<Renderer>().enabled = false;
				if(!Loading) {
					Loading = true;
					LoadIcon(charID);
				}
			} else {
				// Uncollected entries show a fixed placeholder texture instead of the portrait.
				IconMhRd.material.mainTexture = Resources.Load("CharBox/Box_0002", typeof(Texture)) as Texture;
				IconMhRd.GetComponent<Renderer>().enabled = true;
			}
		}
	}

	/// <summary>
	/// Shows a fixed texture picked by type with a two-digit suffix, e.g. type 3 loads
	/// CharBox/Box_ClayDoll03, and clears the UI item's target and message names so presses are
	/// sent nowhere.
	/// </summary>
	public void SetClayDoll(int type, GameObject mainObj) {
		charUID = 0;
		charID = 0;
		MainObject = mainObj;
		IconMhRd.material.mainTexture = Resources.Load(string.Format("CharBox/Box_ClayDoll{0:D2}", type), typeof(Texture)) as Texture;
		IconMhRd.GetComponent<Renderer>().enabled = true;
		SpriteElement.gameObject.SetActive(false);
		
		var item = gameObject.GetComponent<tk2dUIItem>();
		item.sendMessageTarget = null;
		item.SendMessageOnDownMethodName = string.Empty;
		item.SendMessageOnClickMethodName = string.Empty;
		item.SendMessageOnDownMethodName = string.Empty;
		item.SendMessageOnUpMethodName = string.Empty;
	}

	// UIイベント
	//----------------------------------------------------------------------------
	public void ButtonDown() {
		// Started by name so that ButtonUp can stop it by name; only coroutines started with a
		// string can be stopped that way.
		StartCoroutine("ButtonHold");
	}
	
	private IEnumerator ButtonHold() {

		// A hold already in progress is not restarted.
		if(isHold) yield break;
		
		if(!CanSelect) {
			if(AS_TutorialClass.IsHeart()) {
				yield break;
			}
		}
		
		isHold = true;
		HoldTime = 0.0f;

		do {
			// ButtonUp or ButtonClick clears isHold, which ends the wait at the next frame.
			if(!isHold) yield break;
			yield return null;
			// Capping each frame at 0.07 s means a frame hitch cannot fire the long press early:
			// seven capped frames reach 0.49, which does not pass 0.5, so at least eight frames
			// are needed.
			HoldTime += Time.deltaTime < 0.07f ? Time.deltaTime : 0.07f;
		}
		while(HoldTime <= HoldTimeMAX);

		HoldTime = 0.0f;
		isHold = false;

		// Owned characters open their real status with the lock callback; catalogue entries open a
		// temporary level 1 record; drama entries open nothing.
		if(charUID != 0) {
			AS_CharStatusClass.Show(charUID, MainLockCallBack);

			if(isHeartUIOpen) {
				AS_CharStatusClass.instance.ShowHeartUI();
			}
		} else if(charID != 0 && !isDrama) {
			AS_CharStatusClass.Show(new AS_CharData() { ID = charID, level = 1, skillLevel = 1 });
		}
	}

	public void ButtonUp() {
		isHold = false;
		HoldTime = 0.0f;
		StopCoroutine("ButtonHold");
	}

	public void SetOnClickCallBack(ButtonClickCallback callback) {
		onClickCallBack = callback;
	}

	public void ButtonClick() {

		// キャラステータス画面が表示されてたら無視
		if(AS_CharStatusClass.instance != null) {
			return;
		}

		if(HoldTime > HoldTimeMAX) {
			return;
		}

		if(!CanSelect) {
			return;
		}

		if(LockChar) {
			return;
		}

		// Clearing isHold makes any running ButtonHold exit, so a click does not turn into a long
		// press.
		isHold = false;
		HoldTime = 0.0f;

		// 遷移先がパーティの場合はクリックしたらUI遷移せずに変数にセットする
		AS_CharacterListMainClass main = MainObject.GetComponent<AS_CharacterListMainClass>();
		AS_CharacterListBaseClass list = MainObject.GetComponent<AS_CharacterListBaseClass>();

		if(main != null) {
			if(charUID != 0) {
				main.Selected(charUID);
			} else if(!isDrama) {
				main.Selected(charID);
			}
		} else if(list != null) {
			if(charUID != 0) {
				list.Selected(charUID);
			} else if(!isDrama) {
				list.Selected(charID);
			}
		} else if(onClickCallBack != null) {
			onClickCallBack(charUID, charID);
		} else if(MainObject.GetComponent<MS_Explore2DetailClass>() != null
		          || MainObject.GetComponent<MS_GiftExchangeButtonClass>() != null) {
			if(charID != 0) {
				AS_CharStatusClass.Show(new AS_CharData() { ID = charID, level = 1, skillLevel = 1 });
			}
		} else if(MainObject.GetComponent<MS_Explore2CharListClass>() != null) {

			// No character is found for UID 0, so level 1 is passed.
			AS_CharData data = AS_GlobalData.Instance.FindCharByUID(charUID);
			
			MainObject.GetComponent<MS_Explore2CharListClass>().SelectChar(charUID, charID, data != null ? data.level : 1);
			
		} else if(MainObject.GetComponent<AS_AirshipCharListClass>() != null) {
			MainObject.GetComponent<AS_AirshipCharListClass>().SelectChar(charUID);
		}
	}

	//----------------------------------------------------------------------------
	// 会話
	//----------------------------------------------------------------------------
	private void ShowDrama() {
		MS_CharDramaDefine def = MS_CharDramaTable.Instance.Find(charID);
		
		// 会話が存在しない場合
		if(def == null || def.drama.Count == 0) {
			return;
		}
		
		// Only the first drama entry is played.
		StartCoroutine(LoadDrama(def.drama[0].drama));
	}
	
	IEnumerator LoadDrama(string drama) {
		// Reuses a loader already on this object, or adds one.
		MS_DramaLoaderClass DramaLoader = this.gameObject.GetComponent<MS_DramaLoaderClass>();
		
		if(DramaLoader == null) {
			DramaLoader = this.gameObject.AddComponent<MS_DramaLoaderClass>();
		}
		
		DramaLoader.LoadDrama(drama, 0);
		
		while(DramaLoader.Loaded == false) {
			yield return null;
		}
		
		// The drama UI is created only when the loaded table reports that the script exists, and
		// it destroys itself when it finishes.
		if(MS_DramaTableClass.instance.notExist == false) {
			MS_DramaClass.CreateUI();
			MS_DramaClass.instance.ShowDrama(delegate() { MS_DramaClass.DestroyUI(); });
		}
	}
	
	//----------------------------------------------------------------------------
	// ヘルパー
	//----------------------------------------------------------------------------

	public void ResetState() {
		
		// Does not reset charID, charUID, stats or heart values; callers set those themselves.
		CanSelect = true;
		LockChar = false;
		Loading = false;
		isSelectMarked = false;
		selectMarkCount = 0;
		
		// Overlays are hidden, not destroyed, so CreateInfo does not run again for them.
		for(int i=0; i<InfoLayer.Length; i++) {
			GameObject go;
			if((go = InfoLayer[i]) != null) {
				go.SetActive(false);
			}
		}

		if(InfoBuffLayer != null) {
			InfoBuffLayer.SetActive(false);
		}

		var se = SpriteElement;
		// The chained assignment resets both the element sprite and the icon material to opaque
		// white.
		SpriteElement.color = IconMhRd.GetComponent<Renderer>().material.color = new Color(1, 1, 1, 1);
		IconMhRd.GetComponent<Renderer>().enabled = false;
		IconMhRd.material.mainTexture = null;
		(gameObject.GetComponent<tk2dUIItem>() as tk2dUIItem).enabled = true;
		(gameObject.GetComponent<BoxCollider>() as BoxCollider).enabled = true;
		
		// ButtonGraphic is switched back on in every reset.
		ButtonGraphic.SetActive(true);
	}

	public void PartyNSelMarkEnable(bool Enable) {
		bool unequip = false;
		// Passes false as Self, so the one-argument form shows only the party mark, never the use
		// mark.
		PartyNSelMarkEnable(Enable, unequip);
	}
	/// <summary>
	/// Self false shows the party mark. Self true shows the use mark instead, and Unequip picks
	/// between its remove and select text.
	/// </summary>
	public void PartyNSelMarkEnable(bool Enable, bool Self, bool Unequip = false) {
		if(Enable) {
			GameObject infoLayer = InfoLayer[(int)INFO.PARTY];
			if(infoLayer == null) {
				infoLayer = CreateInfo(INFO.PARTY, "CharBox/Info_PartyMark");
			}
			infoLayer.GetComponent<UIEffectA>().Reset();
			
			// MainObject must carry AS_CharacterListBaseClass here; its sprite collection supplies
			// the mark graphics.
			AS_CharacterListBaseClass charaListBaseClass = MainObject.GetComponent<AS_CharacterListBaseClass>();
			
			if(charaListBaseClass.BaseCollectionData != null) {
				infoLayer.GetComponent<tk2dSprite>().SetSprite(charaListBaseClass.BaseCollectionData, "Active");
			} else {
				// The collection may still be loading; the coroutine applies the sprite once it is
				// ready.
				StartCoroutine(LoadPartyMarkCollectionData(infoLayer));
			}
			
			infoLayer.SetActive(Enable && Self == false);
			
			infoLayer = InfoLayer[(int)INFO.USE];
			// The use mark is created only when it is going to be shown.
			if(infoLayer == null && Enable == true && Self) {
				infoLayer = CreateInfo(INFO.USE, "CharBox/Info_UseMark");
			}
			
			if(infoLayer != null) {
				infoLayer.SetActive(Enable && Self);
			}
			
			if(Enable && Self) {
				infoLayer.SetActive(Enable && Self);
				if(charaListBaseClass.BaseCollectionData != null) {
					AS_EditorSetSprite.SetSprite(infoLayer, "TextUnEq", charaListBaseClass.BaseCollectionData, "Box_SelectedIconB_Remove");
					AS_EditorSetSprite.SetSprite(infoLayer, "TextSel", charaListBaseClass.BaseCollectionData, "Box_SelectedIconB_Select");
				} else {
					StartCoroutine(LoadUseMarkCollectionData(infoLayer));
				}
			}
			
			// The text children are switched only on a visible use mark.
			if(infoLayer != null && infoLayer.activeSelf) {
				infoLayer.transform.Find("TextUnEq").gameObject.SetActive(Unequip);
				infoLayer.transform.Find("TextSel").gameObject.SetActive(!Unequip);
			}
		} else {
			if(InfoLayer[(int)INFO.PARTY] != null) {
				InfoLayer[(int)INFO.PARTY].SetActive(false);
			}
			if(InfoLayer[(int)INFO.USE] != null) {
				InfoLayer[(int)INFO.USE].SetActive(false);
			}
		}
	}
	
	// 変身用HeartUIオープンフラグ
	public void HeartUIDefault(bool Enable) {
		// Read by ButtonHold after a long press on an owned character to also open the heart UI.
		isHeartUIOpen = Enable;
	}
	
	IEnumerator LoadPartyMarkCollectionData(GameObject go) {
		AS_CharacterListBaseClass clbc = MainObject.GetComponent<AS_CharacterListBaseClass>();
		
		// Checks once per frame with no time limit until the collection is set.
		while(clbc.BaseCollectionData == null) {
			yield return null;
		}
		go.GetComponent<tk2dSprite>().SetSprite(clbc.BaseCollectionData, "Active");
	}
	
	IEnumerator LoadUseMarkCollectionData(GameObject go) {
		AS_CharacterListBaseClass clbc = MainObject.GetComponent<AS_CharacterListBaseClass>();
		
		while(clbc.BaseCollectionData == null) {
			yield return null;
		}
		AS_EditorSetSprite.SetSprite(go, "TextUnEq", clbc.BaseCollectionData, "Box_SelectedIconB_Remove");
		AS_EditorSetSprite.SetSprite(go, "TextSel", clbc.BaseCollectionData, "Box_SelectedIconB_Select");
	}

	//----------------------------------------------------------------------------
	// 選択状態
	//----------------------------------------------------------------------------
	public bool IsSelectMarked() {
		return isSelectMarked;
	}
	
	public int SelectMarkCount() {
		return selectMarkCount;
	}

	/// <summary>
	/// Count is written into the mark's Count text. Disabling the mark keeps the last count, and
	/// only ResetState zeroes it.
	/// </summary>
	public void SelectMarkEnable(bool Enable, int Count = 0) {

		if(Enable) {
			GameObject infoLayer = InfoLayer[(int)INFO.SELECT];
			if(infoLayer == null) {
				infoLayer = CreateInfo(INFO.SELECT, "CharBox/Info_Select");
			}
			
			infoLayer.SetActive(true);
			infoLayer.transform.Find("Count").GetComponent<tk2dTextMesh>().text = Count.ToString();
			
			isSelectMarked = true;
			selectMarkCount = Count;
		} else {
			
			if(InfoLayer[(int)INFO.SELECT] != null) {
				InfoLayer[(int)INFO.SELECT].SetActive(false);
			}
			
			isSelectMarked = false;
		}
	}

	/// <summary>
	/// Unselectable tiles are dimmed to 40% gray, and the same color is copied to the portrait.
	/// </summary>
	public void CanSelectEnable(bool Enable) {

		CanSelect = Enable;

		if(Enable) {
			SpriteElement.color = new Color(1, 1, 1, 1);
		} else {
			SpriteElement.color = new Color(0.4f, 0.4f, 0.4f, 1);
		}
		
		IconMhRd.GetComponent<Renderer>().material.color = SpriteElement.color;
	}

	public void LockIcon(bool Enable) {

		if(Enable) {
			GameObject infoLayer = InfoLayer[(int)INFO.LOCK];
			if(infoLayer == null) {
				infoLayer = CreateInfo(INFO.LOCK, "CharBox/Info_Lock");
			}
			
			infoLayer.SetActive(true);
		} else {

			if(InfoLayer[(int)INFO.LOCK] != null) {
				InfoLayer[(int)INFO.LOCK].SetActive(false);
			}
		}
	}
	
	public void EventBuf() {
		
		// The point event takes precedence: the raid lookup runs only when the point lookup
		// failed, so ef is not overwritten.
		float ef = 0;
		bool buf = false;
		
		if(AS_PointEventTableClass.instance.EventID > 0 && AS_GlobalData.Instance.pointEventID > 0) {
			if(AS_PointEventTableClass.instance.CharList.Count > 0 &&
			   AS_PointEventTableClass.instance.CharList.TryGetValue(charID, out ef) == true) {
				buf = true;
			}
		}
		
		bool buf2 = false;
		if(AS_RaidEventTableClass.instance.EventID > 0 && AS_GlobalData.Instance.raidEventID > 0) {
			if(!buf && AS_RaidEventTableClass.instance.CharList.Count > 0 &&
			   AS_RaidEventTableClass.instance.CharList.TryGetValue(charID, out ef) == true) {
				buf2 = true;
			}
		}
		
		// The badge is created once under ButtonGraphic and then only its text and visibility
		// change.
		if(buf || buf2) {
			if(InfoBuffLayer == null) {
				GameObject p = (Resources.Load("CharBox/Info_Buf") as GameObject);
				
				InfoBuffLayer = (GameObject)Instantiate(p);
				InfoBuffLayer.transform.parent = ButtonGraphic.transform;
				InfoBuffLayer.transform.localPosition = p.transform.localPosition;
				InfoBuffLayer.transform.localScale = p.transform.localScale;
			}
			if(buf) {
				// Point rates are fractions with at most one decimal place shown, e.g. 0.125 gives
				// +12.5%; raid rates are taken as whole percents and truncated, e.g. 20.7 gives
				// +20%.
				InfoBuffLayer.GetComponent<tk2dTextMesh>().text = string.Format("+{0:0.#}%", ef * 100);
			} else if(buf2) {
				InfoBuffLayer.GetComponent<tk2dTextMesh>().text = string.Format("+{0}%", (int)ef);
			}
			InfoBuffLayer.SetActive(true);
		} else if(InfoBuffLayer != null) {
			InfoBuffLayer.SetActive(false);
		}
	}
	
	public void Lock(bool LockClick) {
		LockChar = LockClick;

		// The tile is dimmed when it is either unselectable or locked.
		if(CanSelect && !LockChar) {
			SpriteElement.color = new Color(1, 1, 1);
		} else {
			SpriteElement.color = new Color(0.4f, 0.4f, 0.4f, 1);
		}

		IconMhRd.GetComponent<Renderer>().material.color = SpriteElement.color;
	}

	public bool GetLockIcon() {
		// A lock mark that was never created counts as off.
		if(InfoLayer[(int)INFO.LOCK] == null) {
			return false;
		}
		return InfoLayer[(int)INFO.LOCK].activeSelf;
	}

	//----------------------------------------------------------------------------
	// ステータスタグ
	//----------------------------------------------------------------------------
	public void HideAllStatus() {
		for(int i=(int)INFO.NUMBER; i<InfoLayer.Length; i++) {
			// The heart tag survives status switches; only ResetState hides it.
			if(i == (int)INFO.HEART) continue;
			
			GameObject go;
			if((go = InfoLayer[i]) != null) {
				go.SetActive(false);
			}
		}
	}

	public void ShowLevel() {
		HideAllStatus();

		GameObject infoLayer = InfoLayer[(int)INFO.LEVEL];
		if(infoLayer == null) {
			infoLayer = CreateInfo(INFO.LEVEL, "CharBox/Info_Level");
		}
		infoLayer.SetActive(true);
		tk2dTextMesh textMesh = infoLayer.GetComponent<tk2dTextMesh>();


		// A character at max level shows a red MAX instead of the number.
		if(this.Level == LevelMax) {
			textMesh.text = "MAX";
			textMesh.color = new Color(1, 0.25f, 0.25f, 1);
		} else {
			textMesh.text = this.Level.ToString();
			textMesh.color = new Color(1, 1, 1, 1);
		}
	}
	
	public void ShowHp() {
		HideAllStatus();
		
		GameObject infoLayer = InfoLayer[(int)INFO.HP];
		if(infoLayer == null) {
			infoLayer = CreateInfo(INFO.HP, "CharBox/Info_HP");
		}
		infoLayer.SetActive(true);
		tk2dTextMesh textMesh = infoLayer.GetComponent<tk2dTextMesh>();

		textMesh.text = this.Hp.ToString();
	}
	
	public void ShowAtk() {
		HideAllStatus();
		
		GameObject infoLayer = InfoLayer[(int)INFO.ATK];
		if(infoLayer == null) {
			infoLayer = CreateInfo(INFO.ATK, "CharBox/Info_Atk");
		}
		infoLayer.SetActive(true);
		tk2dTextMesh textMesh = infoLayer.GetComponent<tk2dTextMesh>();
		
		textMesh.text = this.Atk.ToString();
	}
	
	public void ShowDef() {
		HideAllStatus();
		
		GameObject infoLayer = InfoLayer[(int)INFO.DEF];
		if(infoLayer == null) {
			infoLayer = CreateInfo(INFO.DEF, "CharBox/Info_Def");
		}
		infoLayer.SetActive(true);
		tk2dTextMesh textMesh = infoLayer.GetComponent<tk2dTextMesh>();
		
		textMesh.text = this.Def.ToString();
	}
	
	public void ShowCost() {
		HideAllStatus();
		
		GameObject infoLayer = InfoLayer[(int)INFO.COST];
		if(infoLayer == null) {
			infoLayer = CreateInfo(INFO.COST, "CharBox/Info_Cost");
		}
		infoLayer.SetActive(true);
		tk2dTextMesh textMesh = infoLayer.GetComponent<tk2dTextMesh>();
		
		textMesh.text = this.Cost.ToString();
	}
	
	public void ShowHel() {
		HideAllStatus();
		
		GameObject infoLayer = InfoLayer[(int)INFO.HEL];
		if(infoLayer == null) {
			infoLayer = CreateInfo(INFO.HEL, "CharBox/Info_Hel");
		}
		infoLayer.SetActive(true);
		tk2dTextMesh textMesh = infoLayer.GetComponent<tk2dTextMesh>();
		
		textMesh.text = this.Hel.ToString();
	}
	
	public void ShowRare() {
		HideAllStatus();
		
		GameObject infoLayer = InfoLayer[(int)INFO.RARE];
		if(infoLayer == null) {
			infoLayer = CreateInfo(INFO.RARE, "CharBox/Info_Rare");
		}
		
		// Indexed by Rare, so rarity must be 0 to 7; e.g. rare 4 gives Filter_icon_star03.
		string[] tex = {
			"Filter_icon_star01",
			"Filter_icon_star01",
			"Filter_icon_star01",
			"Filter_icon_star02",
			"Filter_icon_star03",
			"Filter_icon_star04",
			"Filter_icon_star04",
			"Filter_icon_star04",
		};
		tk2dSprite cellSprite = infoLayer.transform.Find("Star").GetComponent<tk2dSprite>();
		cellSprite.SetSprite(tex[this.Rare]);
		
		infoLayer.SetActive(true);
		tk2dTextMesh textMesh = infoLayer.GetComponent<tk2dTextMesh>();
		
		textMesh.text = this.Rare.ToString();
	}
	
	public void ShowNumber() {
		HideAllStatus();
		
		GameObject infoLayer = InfoLayer[(int)INFO.NUMBER];
		if(infoLayer == null) {
			infoLayer = CreateInfo(INFO.NUMBER, "CharBox/Info_Number");
		}
			infoLayer.SetActive(true);
		tk2dTextMesh textMesh = infoLayer.GetComponent<tk2dTextMesh>();
		
		// Pads to three digits, e.g. 7 gives 007; longer IDs are left as they are.
		textMesh.text = this.charID.ToString().PadLeft(3, '0');
	}
	
	public void ShowType() {
		HideAllStatus();
		
		GameObject infoLayer = InfoLayer[(int)INFO.TYPE];
		if(infoLayer == null) {
			infoLayer = CreateInfo(INFO.TYPE, "CharBox/Info_TYPE");
		}
		infoLayer.SetActive(true);
		
		// NONE keeps the prefab's default sprite; other types use the enum's integer value in the
		// sprite name.
		if(this.Type != AS_UnitType.NONE) {
			tk2dSprite sprite = infoLayer.GetComponent<tk2dSprite>();
			sprite.SetSprite("Icon_Type" + (int)this.Type + "s");
		}
	}

	/// <summary>
	/// Sprite source order: the list's race collection, then this tile's own collection. On first
	/// creation with neither available, the tag stays hidden until LoadRace fills it. That
	/// coroutine is started only on an active object, because Unity cannot start one on an inactive
	/// object.
	/// </summary>
	public void ShowRace() {
		HideAllStatus();
		
		GameObject infoLayer = InfoLayer[(int)INFO.RACE];
		if(infoLayer == null) {
			infoLayer = CreateInfo(INFO.RACE, "CharBox/Info_Race");
			
			AS_CharacterListBaseClass charaListBaseClass = MainObject.GetComponent<AS_CharacterListBaseClass>();
			if(charaListBaseClass != null && charaListBaseClass.RaceSpriteCollection != null) {
				infoLayer.GetComponent<tk2dSprite>().SetSprite(charaListBaseClass.RaceSpriteCollection, string.Format("text_race{0:D3}", this.Race));
			} else if(RaceSpriteCollection != null) {
				infoLayer.GetComponent<tk2dSprite>().SetSprite(RaceSpriteCollection, string.Format("text_race{0:D3}", this.Race));
			} else if(gameObject.activeSelf) {
				infoLayer.SetActive(false);
				StartCoroutine(LoadRace(infoLayer));
			}
		} else {
			AS_CharacterListBaseClass charaListBaseClass = MainObject.GetComponent<AS_CharacterListBaseClass>();
			if(charaListBaseClass != null && charaListBaseClass.RaceSpriteCollection != null) {
				infoLayer.GetComponent<tk2dSprite>().SetSprite(charaListBaseClass.RaceSpriteCollection, string.Format("text_race{0:D3}", this.Race));
			} else if(RaceSpriteCollection != null) {
				infoLayer.GetComponent<tk2dSprite>().SetSprite(RaceSpriteCollection, string.Format("text_race{0:D3}", this.Race));
			} else {
				// With no collection, the name is looked up in the sprite's current collection.
				infoLayer.GetComponent<tk2dSprite>().SetSprite(string.Format("text_race{0:D3}", this.Race));
			}
			
			infoLayer.SetActive(true);
		}
	}
	
	public void ShowHeart() {
		HideAllStatus();
		
		GameObject infoLayer = InfoLayer[(int)INFO.HEART];
		if(infoLayer == null) {
			infoLayer = CreateInfo(INFO.HEART, "CharBox/Info_Heart");
		}

		infoLayer.SetActive(true);
		
		// -1 means the top heart level has been reached.
		infoLayer.GetComponent<tk2dTextMesh>().text = (HeartPresent == -1) ? "MAX" : HeartPresent.ToString() + "%";
		infoLayer.transform.Find("HeartPresent").GetComponent<tk2dTextMesh>().text = "";
	}

	/// <summary>
	/// Unlike ShowHeart it does not call HideAllStatus, so the heart shows next to the current
	/// status tag; the layer is cached in HeartIcon.
	/// </summary>
	public void ShowHeartIcon() {

		if(HeartIcon == null) {
			HeartIcon = InfoLayer[(int)INFO.HEART];
			if(HeartIcon == null) {
				HeartIcon = CreateInfo(INFO.HEART, "CharBox/Info_Heart");
			}
		}
		HeartIcon.SetActive(true);
		
		HeartIcon.GetComponent<tk2dTextMesh>().text = (HeartPresent == -1) ? "MAX" : HeartPresent.ToString() + "%";
		HeartIcon.transform.Find("HeartPresent").GetComponent<tk2dTextMesh>().text = "";
	}
	
	/// <summary>
	/// Waits each frame for the race collection, then sets the sprite, e.g. race 5 gives
	/// text_race005, and shows the tag.
	/// </summary>
	IEnumerator LoadRace(GameObject go) {
		
		AS_CharacterListBaseClass clbc = MainObject.GetComponent<AS_CharacterListBaseClass>();
		
		if(clbc != null) {
			while(clbc.RaceSpriteCollection == null) {
				yield return null;
			}
			go.GetComponent<tk2dSprite>().SetSprite(clbc.RaceSpriteCollection, string.Format("text_race{0:D3}", this.Race));
		} else {
			while(RaceSpriteCollection == null) {
				yield return null;
			}
			go.GetComponent<tk2dSprite>().SetSprite(RaceSpriteCollection, string.Format("text_race{0:D3}", this.Race));
		}

		go.SetActive(true);
	}
	
	/// <summary>
	/// Any sort type not listed falls back to the level tag.
	/// </summary>
	public void ShowStatus(int type) {
		if(type == AS_Define.SORT_HP) {
			ShowHp();
		} else if(type == AS_Define.SORT_ATK) {
			ShowAtk();
		} else if(type == AS_Define.SORT_DEF) {
			ShowDef();
		} else if(type == AS_Define.SORT_COST) {
			ShowCost();
		} else if(type == AS_Define.SORT_RARE) {
			ShowRare();
		} else if(type == AS_Define.SORT_HEL) {
			ShowHel();
		} else if(type == AS_Define.SORT_RACE) {
			ShowRace();
		} else {
			ShowLevel();
		}
	}

	//----------------------------------------------------------------------------
	// ステータスタグ作成
	//----------------------------------------------------------------------------
	private GameObject CreateInfo(INFO type, string prefab) {
		// Setting transform.parent keeps the world transform, so the prefab's local position and
		// scale are copied back afterwards. Any earlier object in the slot is replaced.
		GameObject p = (Resources.Load(prefab) as GameObject);
		GameObject t = (GameObject)Object.Instantiate(p);

		t.transform.parent = ButtonGraphic.transform;
		t.transform.localPosition = p.transform.localPosition;
		t.transform.localScale = p.transform.localScale;

		InfoLayer[(int)type] = t;

		return t;
	}

	/// <summary>
	/// Only SetInfo(AS_CharData, ...) sets Type, so other fill paths return the last value stored.
	/// </summary>
	public AS_UnitType GetCharType() {
		return Type;
	}

	public void ValiHeart(int syncGroup) {
		int heart = 0;
		// A sync group with no stored entry leaves heart at 0.
		AS_GlobalData.Instance.charHeartList.TryGetValue(syncGroup, out heart);

		HeartLevel = MS_CharHeartSettingTable.Instance.GetHeartLevel(heart);
		
		int ExpA = MS_CharHeartSettingTable.Instance.GetExp(HeartLevel);
		int ExpB = MS_CharHeartSettingTable.Instance.GetExp(HeartLevel + 1);
		
		Heart = heart - ExpA;
		HeartMAX = ExpB - ExpA;
		if(ExpB == 0) {
			HeartPresent = -1;
		} else {
			// Integer division truncates, e.g. Heart 1 with HeartMAX 3 gives 33.
			HeartPresent = Heart * 100 / HeartMAX;
		}
	}
}
