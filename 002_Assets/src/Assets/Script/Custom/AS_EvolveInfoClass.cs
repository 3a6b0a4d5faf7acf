/*
 * A single popup shows a quest's entry conditions, its recommended characters, its drop characters
 * and the evolutions those drops are part of. Show creates the prefab through CreateUI when no
 * Instance exists, sets the layer's Z and calls SetInfo. SetInfo starts coSetInfo and LoadBanner
 * side by side. coSetInfo lays the sections out from top to bottom with a running float "top" that
 * each section lowers, and the final value sets the scroll length. Start separately loads
 * localized sprite collections to label titles and buttons. The back button or the close button
 * calls DestroyUI, which destroys InfoLayer and clears Instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Evolve info class.
/// </summary>
public class AS_EvolveInfoClass : MonoBehaviour {
	/* --------------------------------------------------------- */
	public GameObject 		InfoLayer;
	/// <summary>
	/// DummyCondition and DummyCondition4 are templates that get cloned for each text line and for
	/// each character list. DummyCondition2 and DummyCondition3 are moved and shown in place, and
	/// their Element/Type children are switched on.
	/// </summary>
	public GameObject		DummyCondition;
	public GameObject		DummyCondition2;
	public GameObject		DummyCondition3;
	public GameObject		DummyCondition4;
	public GameObject		RecommendLayer;
	public GameObject		DropLayer;
	public GameObject		EvolveLayer;

	/// <summary>
	/// These are fixed icon slots, filled from index 0 in the order of the valid ids and never
	/// cloned.
	/// </summary>
	public GameObject[] 	RecommendIcon = new GameObject[6];
	public GameObject[] 	DropIcon = new GameObject[5];
	public GameObject		EvolveIcon;

	/// <summary>
	/// Holds the EvolveInfoTextSpriteCollection once it has loaded, and stays null if the load gave
	/// no data.
	/// </summary>
	tk2dSpriteCollectionData	CollectionData;

	AS_BackButtonClass		BackButtonChecker;

	/* --------------------------------------------------------- */
	public static AS_EvolveInfoClass Instance; // single

	/* --------------------------------------------------------- */
	protected void Awake() {
		// Show depends on this assignment being made by the object that CreateUI instantiates.
		Instance = this;

		BackButtonChecker = gameObject.GetComponent<AS_BackButtonClass>();
	}

	/* --------------------------------------------------------- */
	protected void Start() {
		// Each collection loader is polled until Loaded, and Reset is called once its data has
		// been used.
		StartCoroutine(LoadCollectionData());
	}

	/* --------------------------------------------------------- */
	private IEnumerator LoadCollectionData() {
		/* UI/TypeTextSpriteCollection */
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(
			InfoLayer, AS_Define.GetLocalizationPath() + "/UI/TypeTextSpriteCollection", false);
		while (!loader.Loaded) yield return null;
		
		if (loader.Data != null) {
			// Gives the children Type1 to Type6 their Icon_Type sprites. These are the children
			// that the typeOnly section later finds by "Type" plus the id.
			for (int i = 1; i <= 6; i++)
				AS_EditorSetSprite.SetSprite(DummyCondition3, "Type"+i, loader.Data, "Icon_Type"+i+"s");
		}
		loader.Reset();

		/* UI/EvolveInfoTextSpriteCollection */
		loader = AS_AssetsBundleCollectionDataClass.Load(
			InfoLayer, AS_Define.GetLocalizationPath() + "/UI/EvolveInfoTextSpriteCollection", false);
		while (!loader.Loaded) yield return null;
		CollectionData = loader.Data;
		loader.Reset();

		if (CollectionData != null) {
			AS_EditorSetSprite.SetSprite(InfoLayer, "BG/Title", CollectionData, "questdetail_title2");
			AS_EditorSetSprite.SetSprite(DropLayer, "Title2", CollectionData, "text_questdetail1");
			AS_EditorSetSprite.SetSprite(EvolveLayer, "Title3", CollectionData, "text_questdetail2");
			AS_EditorSetSprite.SetSprite(RecommendLayer, "Title4", CollectionData, "text_questrecommend");
			
			AS_EditorSetSprite.SetSprite(InfoLayer, "GachaButton/ButtonGraphic/Text", CollectionData, "text_keepon");
		}

		// This load passes true where the two earlier loads pass false.
		loader = AS_AssetsBundleCollectionDataClass.Load(
			InfoLayer, AS_Define.GetLocalizationPath() + "/UI/CommonTextSpriteCollection", true);
		while (!loader.Loaded) yield return null;

		if (loader.Data != null) {
			AS_EditorSetSprite.SetSprite(InfoLayer, "CloseButton/ButtonGraphic/Text", loader.Data, "YES");
		}
		loader.Reset();

	}

	/* --------------------------------------------------------- */
	protected void Update() {
		// Checked every frame, and it closes the popup the same way the close button does.
		if (BackButtonChecker.IsBackButtonClick(true)) {
			CloseButton();
		}
	}

	/* --------------------------------------------------------- */
	public static void CreateUI()
	{
		// Only creates the popup when none exists, so later Show calls reuse the live Instance.
		if (Instance == null)
		{
			GameObject original = Resources.Load("UIPrefabs/EvolveInfoLayer", typeof(GameObject)) as GameObject;
			GameObject createdUI = Instantiate(original) as GameObject;
			// Setting the parent keeps the world position, so the next line restores the prefab's
			// own local position under the anchor.
			createdUI.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			createdUI.transform.localPosition = original.transform.localPosition;
			
			// Stays hidden until SetInfo activates InfoLayer.
			createdUI.SetActive(false);
		}
	}
	
	/* --------------------------------------------------------- */
	public static void DestroyUI()
	{
		if (Instance != null)
		{
			// OnDestroy clears Instance too, so either path leaves Show free to create a new
			// popup.
			Destroy(Instance.InfoLayer);
			
			Instance = null;
		}
	}

	/* --------------------------------------------------------- */
	protected void OnDestroy() {
		Instance = null;
	}
	
	/** ***
	 * Public method.
	 */
	public static void Show(AS_QuestCondition condition, List<int> dropChar, List<int> recommendChar, string banner, float LayerZ) {
		if (Instance == null) {
			CreateUI();
		}
	
		// Puts the layer at its parent's origin, at the depth the caller asks for.
		Instance.InfoLayer.transform.localPosition = new Vector3(0f, 0f, LayerZ);
		Instance.SetInfo(condition, dropChar, recommendChar, banner);
	}

	/* --------------------------------------------------------- */
	public void SetInfo(AS_QuestCondition condition, List<int> dropChar, List<int> recommendChar, string banner) {
		InfoLayer.SetActive(true);
		// coSetInfo waits for this scale effect to end before it builds any content.
		InfoLayer.GetComponent<UIFadeInOut>().ScaleEffect(0.2f, false);
		StartCoroutine(coSetInfo(condition, dropChar, recommendChar));
		StartCoroutine(LoadBanner(banner));
	}

	/* --------------------------------------------------------- */
	private IEnumerator coSetInfo(AS_QuestCondition condition, List<int> dropChar, List<int> recommendChar) {
		UIFadeInOut fade = InfoLayer.GetComponent<UIFadeInOut>();
		while (!fade.IsScaleEnd()) {
			yield return null;
		}

		// "top" is the running y in layout units, and every section moves it down. For example,
		// one condition line takes it from -0.06 to -0.06-0.05-0.025 = -0.135.
		int count = 0;
		float top = -0.06f;

		// condition
		if (condition != null) {
			// condDraw is true when any list-based condition exists. In that case the text block
			// is drawn even when it is a single line.
			bool condDraw = false;
			if (condition.elementOnly != null && condition.elementOnly.Count > 0 ||
			    condition.typeOnly != null && condition.typeOnly.Count > 0 ||
			    condition.charInList != null && condition.charInList.Count > 0 ||
			    condition.charNeed != null && condition.charNeed.Count > 0 ||
			    condition.charBan != null && condition.charBan.Count > 0) {
				condDraw = true;
			}

			// Japanese uses a character size of 10 and wraps at 24 instead of 20.
			if (AS_ProjectSetting.Instance.localization == AS_Localization.JPN) {
				DummyCondition.transform.Find("Text").GetComponent<TextMesh>().characterSize = 10;
			}
			// condStr always starts with the ST.sys(320) header, so it is never empty. Each active
			// limit adds one more line.
			string condStr = ST.sys(320);

			if (condition.totalCost > 0) {
				condStr += "\n" + string.Format(ST.sys(321), condition.totalCost);
			}
			if (condition.maxRare > 0) {
				condStr += "\n" + string.Format(ST.sys(322), condition.maxRare);
			}
			if (condition.noItem) {
				condStr += "\n" + ST.sys(323);
			}
			if (condition.noFrdSupport) {
				condStr += "\n" + ST.sys(331);
			}
			if (condition.raceOnly != null && condition.raceOnly.Count > 0) {
				condStr += "\n" + ST.sys(326) + "\n";
				for (int i = 0; i < condition.raceOnly.Count; ++i) {
					// Race names come from ST.s(1400000 + race id) and are joined with commas on a
					// new line.
					condStr += (i > 0 ? ", " : string.Empty) + ST.s(1400000 + condition.raceOnly[i]);
				}
			}

			if (!string.IsNullOrEmpty(condStr)) {
				List<string> lineArray = StringCommand.LimitMultiLineArray(condStr, AS_ProjectSetting.Instance.localization == AS_Localization.JPN ? 24 : 20);
				// A header line with nothing else is skipped. For example, totalCost > 0 gives two
				// lines and so is drawn.
				if (condDraw || (lineArray.Count > 1)) {
					for (int i = 0; i < lineArray.Count; ++i) {
						GameObject c = Instantiate(DummyCondition) as GameObject;
						c.SetActive(true);
						c.transform.parent = DummyCondition.transform.parent;
						c.transform.localScale = DummyCondition.transform.localScale;
						// Each clone sits 0.05 below the one before. With three lines, top goes
						// from -0.06 to -0.06-0.15-0.025 = -0.235.
						c.transform.localPosition = new Vector3(DummyCondition.transform.localPosition.x, top - 0.05f * i, DummyCondition.transform.localPosition.z);
						c.transform.Find("Text").GetComponent<TextMesh>().text = lineArray[i];
					}
					top -= 0.05f * lineArray.Count + 0.025f;
				}
			}

			// element
			if (condition.elementOnly != null && condition.elementOnly.Count > 0) {
				DummyCondition2.transform.localPosition = new Vector3(DummyCondition2.transform.localPosition.x, top, DummyCondition2.transform.localPosition.z);
				DummyCondition2.SetActive(true);
				DummyCondition2.transform.Find("Text").GetComponent<TextMesh>().text = ST.sys(325);
				
				count = 0;
				foreach (int tmp in condition.elementOnly) {
					Transform obj = DummyCondition2.transform.Find("Element" + tmp);
					obj.gameObject.SetActive(true);
					// Element icons are placed left to right in steps of 80, starting at x = -370.
					obj.localPosition = new Vector3(-370f + 80f * count, obj.localPosition.y, obj.localPosition.z);
					count ++;
				}
				top -= 0.15f;
				condDraw = condition.elementOnly.Count > 0;
			}
			
			// type
			if (condition.typeOnly != null && condition.typeOnly.Count > 0) {
				DummyCondition3.transform.localPosition = new Vector3(DummyCondition3.transform.localPosition.x, top, DummyCondition3.transform.localPosition.z);
				DummyCondition3.SetActive(true);
				DummyCondition3.transform.Find("Text").GetComponent<TextMesh>().text = ST.sys(327);

				count = 0;
				foreach (int tmp in condition.typeOnly) {
					Transform obj = DummyCondition3.transform.Find("Type"+tmp);
					obj.gameObject.SetActive(true);
					// Three type icons per row, at x -300, -35 and 230. The fourth icon (count 3)
					// goes back to x -300, 0.1 lower.
					obj.localPosition = new Vector3(-300f + 265f * (count % 3), obj.localPosition.y - 0.1f*(count / 3), obj.localPosition.z);
					count ++;
				}
				// One row of types uses 0.15 and two rows use 0.27.
				top -= (count > 3 ? 0.27f : 0.15f);
				condDraw = condition.typeOnly.Count > 0;
			}
			
			// char
			if (condition.charInList != null && condition.charInList.Count > 0) {
				List<int> charArray = new List<int>();
				// Only the first id of each inner list is shown. charInList wins over charNeed,
				// because charNeed is only used in the else branch.
				foreach (List<int> charList  in condition.charInList) {
					charArray.Add(charList[0]);
				}
				top = CreateConditionChar(328, charArray, top);
				condDraw = true;

			} else if (condition.charNeed != null && condition.charNeed.Count > 0) {
				top = CreateConditionChar(329, condition.charNeed, top);
				condDraw = true;
			}
			// exclude char
			if (condition.charBan != null && condition.charBan.Count > 0) {
				top = CreateConditionChar(330, condition.charBan, top);
				condDraw = true;
			}
			
			top -= 0.02f;
		}

		// recommend
		count = 0;
		if (recommendChar != null) {
			for (int i = 0; i < recommendChar.Count; ++i) {
				// Zero ids and ids with no definition are skipped, so count only counts the icons
				// actually placed.
				if (recommendChar[i] == 0) {
					continue;
				}
				AS_CharacterDefine charDef = AS_CharacterTable.Instance.GetCharDefine(recommendChar[i]);
				if (charDef == null) {
					continue;
				}

				GameObject icon = RecommendIcon[count];
				icon.SetActive(true);
				icon.GetComponent<AS_EvolveInfoButtonClass>().charID = recommendChar[i];
				Transform buttonGraphic = icon.transform.Find("ButtonGraphic");
				buttonGraphic.Find("Element").GetComponent<tk2dSprite>().SetSprite(AS_Define.ParseElement(charDef.element1, charDef.spCard));
				StartCoroutine(WaitLoadIcon(buttonGraphic.Find("Icon").GetComponent<MeshRenderer>(), recommendChar[i]));
				count ++;
			}

			for (int i = 0; i < count; ++i) {
				// Moves every placed icon left by 75 for each extra icon. With three icons, each
				// one moves -150.
				RecommendIcon[i].transform.localPosition += new Vector3((count-1) * -75f, 0f, 0f);
			}

			// The layer is moved to "top", and top is lowered by 0.23 even when no icon was
			// placed. Only visibility depends on count.
			Vector3 objPosition = RecommendLayer.transform.localPosition;
			objPosition.y = top;
			RecommendLayer.transform.localPosition = objPosition;

			top -= 0.23f;
		}
		RecommendLayer.SetActive(count > 0);


		// drop
		count = 0;
		if (dropChar != null) {
			for (int i = 0; i < dropChar.Count; ++i) {
				if (dropChar[i] == 0) {
					continue;
				}
				AS_CharacterDefine charDef = AS_CharacterTable.Instance.GetCharDefine(dropChar[i]);
				if (charDef == null) {
					continue;
				}
				
				GameObject icon = DropIcon[count];
				icon.SetActive(true);
				icon.GetComponent<AS_EvolveInfoButtonClass>().charID = dropChar[i];
				Transform buttonGraphic = icon.transform.Find("ButtonGraphic");
				buttonGraphic.Find("Element").GetComponent<tk2dSprite>().SetSprite(AS_Define.ParseElement(charDef.element1, charDef.spCard));
				StartCoroutine(WaitLoadIcon(buttonGraphic.Find("Icon").GetComponent<MeshRenderer>(), dropChar[i]));
				count ++;
			}
			
			for (int i = 0; i < count; ++i) {
				DropIcon[i].transform.localPosition += new Vector3((count-1) * -75f, 0f, 0f);
			}

			Vector3 objPosition = DropLayer.transform.localPosition;
			objPosition.y = top;
			DropLayer.transform.localPosition = objPosition;

			top -= 0.23f;
		}
		DropLayer.SetActive(count > 0);

		// evolve
		{
			Vector3 objPosition = EvolveLayer.transform.localPosition;
			objPosition.y = top;
			EvolveLayer.transform.localPosition = objPosition;
		}
		// Shown whenever dropChar has entries, even if no evolution turns up below.
		EvolveLayer.SetActive(dropChar != null && dropChar.Count > 0);

		GameObject dummyObj = EvolveIcon;
		count = 0;
		List<AS_EvolveDefine> evolve = new List<AS_EvolveDefine>();
		if (dropChar != null) {
			for (int i = 0; i < dropChar.Count; ++i) {
				// First collects evolutions that use any drop as a material, then appends
				// Find(drop, 1) results that have a nonzero id. Duplicates are kept.
				evolve.AddRange(AS_EvolveTable.instance.FindByStuff(dropChar[i]));
			}
			for (int i = 0; i < dropChar.Count; ++i) {
				AS_EvolveDefine eitem = AS_EvolveTable.instance.Find(dropChar[i], 1);
				if (eitem == null || eitem.id == 0) {
					continue;
				}
				evolve.Add(eitem);
			}
		}
		for (int i = 0; i < evolve.Count; ++i) {
			GameObject eobj = Instantiate(dummyObj) as GameObject;
			eobj.transform.parent = dummyObj.transform.parent;
			eobj.transform.localScale = dummyObj.transform.localScale;
			// Each evolution row is a clone placed 150 units below the previous one.
			eobj.transform.localPosition = dummyObj.transform.localPosition + new Vector3(0f, -150f * count, 0f);
			eobj.SetActive(true);
			eobj.transform.Find("Icon").GetComponent<AS_EvolveInfoButtonClass>().charID = evolve[i].id;
			count ++;
			
			AS_CharacterDefine charDef = AS_CharacterTable.Instance.GetCharDefine(evolve[i].id);
			eobj.transform.Find("Icon/ButtonGraphic/Element").GetComponent<tk2dSprite>().SetSprite(AS_Define.ParseElement(charDef.element1, charDef.spCard));
			StartCoroutine(WaitLoadIcon(eobj.transform.Find("Icon/ButtonGraphic/Icon").GetComponent<MeshRenderer>(), evolve[i].id));
			
			// Shows at most five materials, and stops at the first entry that is not positive.
			for (int j = 0; j < evolve[i].stuff.Length && j < 5; ++j) {
				if (evolve[i].stuff[j] > 0) {
					charDef = AS_CharacterTable.Instance.GetCharDefine(evolve[i].stuff[j]);
					eobj.transform.Find("StuffIcon" + j).gameObject.SetActive(true);
					eobj.transform.Find("StuffIcon" + j).GetComponent<AS_EvolveInfoButtonClass>().charID = evolve[i].stuff[j];
					eobj.transform.Find("StuffIcon" + j + "/ButtonGraphic/Element").GetComponent<tk2dSprite>().SetSprite(AS_Define.ParseElement(charDef.element1, charDef.spCard));
					StartCoroutine(WaitLoadIcon(eobj.transform.Find("StuffIcon" + j + "/ButtonGraphic/Icon").GetComponent<MeshRenderer>(), evolve[i].stuff[j]));
				} else {
					break;
				}
			}
		}

		tk2dUIScrollableArea ScrollableArea = InfoLayer.transform.Find("ScrollableArea").GetComponent<tk2dUIScrollableArea>();
		// Scroll length is |top| + 0.15 per evolution row + 0.15. For example, top -0.6 with two
		// rows gives 0.6+0.3+0.15 = 1.05.
		ScrollableArea.ContentLength = (Mathf.Abs(top) + Mathf.Abs(-0.15f * count) + 0.15f);
	}

	/// <summary>
	/// Clones the DummyCondition4 block at "top" with the label ST.sys(strID). It then clones its
	/// Icon child once for each defined id, in a grid 7 wide with steps of 100 across and 120 down,
	/// and returns the lowered top. Rows are (loadCount+6)/7, so eight ids give two rows and lower
	/// top by 0.07+0.24 = 0.31, while zero valid ids lower it by only 0.07.
	/// </summary>
	private float CreateConditionChar(int strID, List<int> charID, float top) {
		GameObject loadObj = Instantiate(DummyCondition4) as GameObject;
		loadObj.transform.parent = DummyCondition4.transform.parent;
		loadObj.transform.localScale = DummyCondition4.transform.localScale;
		loadObj.transform.localPosition = new Vector3(DummyCondition4.transform.localPosition.x, top, DummyCondition4.transform.localPosition.z);
		loadObj.SetActive(true);
		loadObj.transform.Find("Text").GetComponent<TextMesh>().text = ST.sys(strID);
		
		GameObject icon = loadObj.transform.Find("Icon").gameObject;
		int loadCount = 0;
		for (int i = 0; i < charID.Count; ++i) {
			AS_CharacterDefine charDef = AS_CharacterTable.Instance.GetCharDefine(charID[i]);
			if (charDef == null) {
				continue;
			}
			
			loadObj = Instantiate(icon) as GameObject;
			loadObj.SetActive (true);
			loadObj.transform.parent = icon.transform.parent;
			loadObj.transform.localScale = icon.transform.localScale;
			loadObj.transform.localPosition = icon.transform.localPosition + new Vector3(100f * (loadCount % 7), -120f * (loadCount / 7), 0f);
			
			loadObj.transform.Find("ButtonGraphic/Element").GetComponent<tk2dSprite>().SetSprite(AS_Define.ParseElement(charDef.element1, charDef.spCard));
			StartCoroutine(WaitLoadIcon(loadObj.transform.Find("ButtonGraphic/Icon").GetComponent<MeshRenderer>(), charID[i]));
			
			++loadCount;
		}
		top -= (0.07f + 0.12f * ((loadCount + 6) / 7));
		return top;
	}

	/* --------------------------------------------------------- */
	public void Hide() {
	}

	/** ***
	 * Private method.
	 */
	private void CloseButton() {
		DestroyUI();
	}

	/* --------------------------------------------------------- */
	private void GachaButton() {
		DestroyUI();

		// The popup is destroyed before moving on to the gacha screen.
		AS_MainButtonBarClass.instance.ToGacha();
	}

	/* --------------------------------------------------------- */
	private IEnumerator WaitLoadIcon(MeshRenderer mesh, int charID) {
		// The shader is set before the load. The renderer is then turned off if no texture
		// arrives.
		mesh.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
		AssetsBundleObj abObj;
		abObj = AS_AssetsBundleManageClass.instance.LoadIconResolvingAlias(charID, false);
		while (!abObj.Loaded) {
			yield return null;
		}
		mesh.material.mainTexture = abObj.texture;
		mesh.GetComponent<Renderer>().enabled = abObj.texture != null;
	}

	/* --------------------------------------------------------- */
	private IEnumerator LoadBanner(string banner) {
		// Without a banner name nothing loads, and the banner button stays inactive.
		if (string.IsNullOrEmpty(banner)) {
			yield break;
		}
		WWW www = null;
		string url = Application.persistentDataPath + "/Image/" + banner;
		// A banner that is not yet in persistentDataPath/Image is requested through
		// AS_ClientImageLoader and polled until it replies. A timeout ends the coroutine, so the
		// banner button is never shown.
		if (!System.IO.File.Exists(url)) {
			AS_ClientImageLoader command = new AS_ClientImageLoader();
			command.Execute(banner);
			do {
				yield return null;
				if (command.IsTimeout()) {
					yield break;
				}
			} while(!command.CheckReply());
		}
		url = "file://" + url;
		www = new WWW(url);

		yield return www;

		if (!string.IsNullOrEmpty(www.error)) {
			AS_Log.Log("Error or time out : " + www.error);
		} else if (www.texture != null) {
			MeshRenderer image = InfoLayer.transform.Find("Banner").GetComponent<MeshRenderer>();
			image.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
			image.material.mainTexture = www.texture;
			// Textures 32 pixels wide or narrower leave the banner hidden.
			image.enabled = www.texture != null && www.texture.width > 32;
		}
		www.Dispose();
		www = null;
		// Reached after any read, successful or not, so the button can appear while the banner
		// image stays hidden.
		InfoLayer.transform.Find("BannerButton").gameObject.SetActive(true);
	}

	private void BannerButton() {
		// Uses the raid event table's banner command, not the banner string that was passed to
		// Show.
		AS_BannerCommandClass.Cmd(AS_RaidEventTableClass.instance.EventBanner.Type, AS_RaidEventTableClass.instance.EventBanner.value, AS_RaidEventTableClass.instance.EventBanner.valueStr);
	}
}
