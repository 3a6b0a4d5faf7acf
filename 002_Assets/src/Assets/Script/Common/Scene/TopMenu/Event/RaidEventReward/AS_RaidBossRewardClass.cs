/*
 * Shows a raid event's reward list as a popup scroll view with one row per gift, the player's raid
 * kill count, a stamp on each reward already reached, and a downloadable banner. CreateUI
 * instantiates the prefab hidden under the main UI anchor, and Awake registers the static instance
 * and caches the template objects. Show then runs a scale animation, builds the rows once it ends,
 * and loads the banner at the same time. Each row is a clone of the "Dummy" row with a cloned
 * reward body inside it. CloseButton hides the popup and calls back the caller.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class AS_RaidBossRewardClass : MonoBehaviour
{

	private tk2dUIScrollableArea ScrollableArea;
	/// <summary>
	/// One row per gift, in gift order. BuildRewardList reads RewardList[i] as the row for gift i,
	/// so every gift must add exactly one row.
	/// </summary>
	private List<GameObject> RewardList = new List<GameObject>();
	private GameObject DummyButton;
	/// <summary>
	/// Reward body templates; CreateButton clones one of these into each row.
	/// </summary>
	private GameObject DummyChar;
	private GameObject DummyItem;
	private GameObject DummyIcon;
	private GameObject DummyTicketEx;
	private GameObject DummyEnergy;
	private GameObject DummyQuest;
	/// <summary>
	/// Set by Show and called by CloseButton.
	/// </summary>
	private Action Callback;
	bool isLoadItem = true;

	/// <summary>
	/// Keeps ShowReward from running twice at once. OnDisable resets it because deactivating the
	/// object stops its coroutines, which would otherwise leave it stuck true.
	/// </summary>
	private bool WaitFade = false;
	/// <summary>
	/// Stays null until LoadCollectionData finishes.
	/// </summary>
	private tk2dSpriteCollectionData CollectionData = null;
	public static AS_RaidBossRewardClass instance = null;

	void Awake()
	{
		// When the prefab is active, Awake runs inside Instantiate, so instance is already set
		// before CreateUI deactivates the object.
		instance = this;

		ScrollableArea = transform.Find("ScrollableArea").GetComponent<tk2dUIScrollableArea>();
		DummyButton = ScrollableArea.contentContainer.transform.Find("Dummy").gameObject;

		GameObject dummyResource = ScrollableArea.contentContainer.transform.Find("DummyResource").gameObject;
		DummyChar = dummyResource.transform.Find("Char").gameObject;
		DummyItem = dummyResource.transform.Find("Item").gameObject;
		DummyIcon = dummyResource.transform.Find("Icon").gameObject;
		DummyTicketEx = dummyResource.transform.Find("TicketEx").gameObject;
		DummyEnergy = dummyResource.transform.Find("Energy").gameObject;
		DummyQuest = dummyResource.transform.Find("Quest").gameObject;

		TextMesh charText = DummyChar.transform.Find("Name").GetComponent<TextMesh>();
		// All body templates use 9 for French and 11 otherwise; clones inherit this size.
		float fontSize = AS_ProjectSetting.Instance.localization == AS_Localization.FRENCH ? 9.0f : 11.0f;
		DummyQuest.transform.Find("Name").GetComponent<TextMesh>().characterSize = fontSize;
		charText.characterSize = fontSize;
		DummyEnergy.transform.Find("Name").GetComponent<TextMesh>().characterSize = fontSize;
		charText.characterSize = fontSize;
		DummyTicketEx.transform.Find("Name").GetComponent<TextMesh>().characterSize = fontSize;
		charText.characterSize = fontSize;
		DummyIcon.transform.Find("Name").GetComponent<TextMesh>().characterSize = fontSize;
		charText.characterSize = fontSize;
		DummyItem.transform.Find("Name").GetComponent<TextMesh>().characterSize = fontSize;
		charText.characterSize = fontSize;
	}

	// Use this for initialization
	void Start()
	{
		StartCoroutine(LoadCollectionData());
	}

	IEnumerator LoadCollectionData()
	{
		string localizePath = AS_Define.GetLocalizationPath();
		// The loader is polled once per frame until it reports loaded.
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(gameObject, localizePath + "/UI/RaidBossRewardTextSpriteCollection", false);
		while(!loader.Loaded)
		{
			yield return null;
		}

		CollectionData = loader.Data;
		loader.Reset();

		// If nothing loaded, the title, text and stamp sprites keep their prefab defaults.
		if(CollectionData != null)
		{
			AS_EditorSetSprite.SetSprite(gameObject, "BG/Title", CollectionData, "eventrewards_title");
			AS_EditorSetSprite.SetSprite(gameObject, "BG/Text", CollectionData, "defeat_title2");
			AS_EditorSetSprite.SetSprite(gameObject, "ScrollableArea/Content/Dummy/StampBG", CollectionData, "Stamp_02");
			AS_EditorSetSprite.SetSprite(gameObject, "ScrollableArea/Content/Dummy/Stamp", CollectionData, "Stamp_01");
		}
	}

	/// <summary>
	/// Does nothing if an instance exists. Callers then use instance.Show to display it.
	/// </summary>
	public static void CreateUI()
	{
		if(instance == null)
		{
			GameObject prefab = Resources.Load("UIPrefabs/RaidBossRewardLayer", typeof(GameObject)) as GameObject;
			GameObject gameObject = UnityEngine.Object.Instantiate(prefab) as GameObject;
			gameObject.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			gameObject.transform.localPosition = prefab.transform.localPosition;
			gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// instance is cleared at once because Destroy only takes effect at the end of the frame.
	/// </summary>
	public static void DestroyUI()
	{
		if(instance != null)
		{
			UnityEngine.Object.Destroy(instance.gameObject);
			instance = null;
		}
	}

	void OnDisable()
	{
		WaitFade = false;
	}

	void OnDestroy()
	{
		instance = null;
	}


	/// <summary>
	/// Hides the scroll area and scrollbar until the animation ends, and shows raidKillCount as
	/// text.
	/// </summary>
	public void Show(Action callback)
	{
		Callback = callback;
		gameObject.SetActive(true);
		ScrollableArea.gameObject.SetActive(false);
		gameObject.transform.Find("Scrollbar").gameObject.SetActive(false);
		transform.Find("RaidPoint").GetComponent<tk2dTextMesh>().text = AS_GlobalData.Instance.raidKillCount.ToString();
		StartCoroutine(ShowReward());
		StartCoroutine(LoadBanner());
	}

	IEnumerator ShowReward()
	{
		// A show is already animating, so this call neither animates nor rebuilds.
		if(WaitFade)
		{
			yield break;
		}
		WaitFade = true;

		gameObject.SetActive(true);
		ScrollableArea.gameObject.SetActive(false);
		gameObject.transform.Find("Scrollbar").gameObject.SetActive(false);

		UIFadeInOut fade = gameObject.GetComponent<UIFadeInOut>();
		fade.ScaleEffect(0.2f);
		// do-while always waits at least one frame before checking IsScaleEnd.
		do
		{
			yield return null;
		}while(!fade.IsScaleEnd());

		WaitFade = false;
		BuildRewardList();
	}

	/// <summary>
	/// Deactivating stops any pending icon or banner coroutines and triggers OnDisable. A null
	/// callback is allowed.
	/// </summary>
	public void CloseButton()
	{
		gameObject.SetActive(false);
		if(Callback != null)
		{
			Callback();
		}
	}

	private void BuildRewardList()
	{
		ScrollableArea.gameObject.SetActive(true);

		// Rows from an earlier Show are removed, and Clear restarts indexing at 0 even though
		// Destroy is deferred.
		foreach(GameObject row in RewardList)
		{
			UnityEngine.Object.Destroy(row);
		}
		RewardList.Clear();

		for(int i = 0; i < AS_RaidEventTableClass.instance.GiftList.Count; ++i)
		{
			AS_LoginGiftInfo info = AS_RaidEventTableClass.instance.GiftList[i].Gift;

			//装備品
			if(i == 10)
			{
				info.type = AS_LoginGiftType.ITEM;
				info.number = info.count = 1;
			}
			// For COIN, TOKEN and the icon types, number is an amount. For CHAR, ITEM and
			// TICKET_EX it is an ID, and count is the amount.
			switch(info.type)
			{
				case AS_LoginGiftType.NONE:
				AS_Log.Error("error load event reward : " + i);
				CreateButton(DummyIcon);
				break;
				case AS_LoginGiftType.COIN:
				Point("Coin_big", info.number, " G");
				break;
				case AS_LoginGiftType.TOKEN:
				Point("friendpoint_big", info.number, " Pt");
				break;
				case AS_LoginGiftType.MAGICSTONE:
				Icon("magicstone_big", 1017, info.number);
				break;
				case AS_LoginGiftType.CHAR:
				Char(info.number, info.count);
				break;
				case AS_LoginGiftType.ITEM:
				Item(info.number, info.count);
				break;
				case AS_LoginGiftType.TICKET:
				Icon("ticket_big", 1020, info.number);
				break;
				case AS_LoginGiftType.STAMINA_FRUIT:
				Icon("staminafruit_big", 1018, info.number);
				break;
				case AS_LoginGiftType.CONTINUE:
				Icon("continueitem_big", 1019, info.number);
				break;
				case AS_LoginGiftType.TICKET_EX:
				Ticket(info.number, info.count);
				break;
				case AS_LoginGiftType.APEVENT_ITEM:
				Energy(1029, info.number);
				break;
				case AS_LoginGiftType.EXPEVENT_ITEM:
				Quest(1031, info.number);
				break;
			}
			// Uses this entry's ConditionString ID if it is positive, otherwise entry 0's. For
			// example, Condition 50 with the fallback format gives "Event 50 AP".
			string str = ST.s((AS_RaidEventTableClass.instance.GiftList[i].ConditionString > 0) ? AS_RaidEventTableClass.instance.GiftList[i].ConditionString : AS_RaidEventTableClass.instance.GiftList[0].ConditionString);
			if(str == null)
			{
				str = "Event {0} AP";
			}
			if(AS_ProjectSetting.Instance.localization == AS_Localization.FRENCH)
			{
				RewardList[i].transform.Find("Condition").GetComponent<TextMesh>().characterSize = 10;
			}
			RewardList[i].transform.Find("Condition").GetComponent<TextMesh>().text = string.Format(str, AS_RaidEventTableClass.instance.GiftList[i].Condition.ToString());
			// Exactly one of Stamp and StampBG is shown. With 30 kills and Condition 50, only
			// StampBG shows; with 50 kills, only Stamp.
			RewardList[i].transform.Find("Stamp").gameObject.SetActive(AS_GlobalData.Instance.raidKillCount >= AS_RaidEventTableClass.instance.GiftList[i].Condition);
			RewardList[i].transform.Find("StampBG").gameObject.SetActive(AS_GlobalData.Instance.raidKillCount < AS_RaidEventTableClass.instance.GiftList[i].Condition);
			// Odd rows get the alternate background to stripe the list.
			if(i % 2 != 0)
			{
				RewardList[i].transform.Find("BG").GetComponent<tk2dSlicedSprite>().SetSprite("common_f10_bg");
			}
		}

		Vector3 pos;
		for(int i = 0; i < RewardList.Count; ++i)
		{
			//位置調整
			RewardList[i].SetActive(true);
			pos = DummyButton.transform.localPosition;
			// Rows stack 0.17 apart downward, so row 3 sits at y = -0.51.
			pos.y = i * -0.17f;
			RewardList[i].transform.localPosition = pos;
		}
		// Content length is count × 0.17 plus 0.05 margin; 12 rows give 2.09.
		ScrollableArea.ContentLength = (Mathf.Abs(RewardList.Count * -0.17f) + 0.05f);
		pos = ScrollableArea.contentContainer.transform.localPosition;
		// Scrolls back to the top.
		pos.y = 0;
		ScrollableArea.contentContainer.transform.localPosition = pos;
	}

	/// <summary>
	/// Clones the row template under the same parent and nests a clone of gObject in it. The clone
	/// is renamed back to the template name, dropping "(Clone)". Only the row goes into RewardList;
	/// the body is returned for the caller to fill.
	/// </summary>
	private GameObject CreateButton(GameObject gObject)
	{
		GameObject wk = UnityEngine.Object.Instantiate(DummyButton) as GameObject;
		wk.transform.parent = DummyButton.transform.parent;
		wk.transform.localScale = DummyButton.transform.localScale;
		wk.SetActive(true);
		GameObject buttonObj = UnityEngine.Object.Instantiate(gObject) as GameObject;
		buttonObj.name = gObject.name;
		buttonObj.transform.parent = wk.transform;
		buttonObj.SetActive(true);
		RewardList.Add(wk);

		return buttonObj;
	}

	private void Icon(string iconName, int nameId, int count)
	{
		GameObject buttonIcon = CreateButton(DummyIcon);
		// The sprite is set on the body root; "Count" shows like " x5".
		buttonIcon.GetComponent<tk2dSprite>().SetSprite(iconName);
		buttonIcon.transform.Find("Name").GetComponent<TextMesh>().text = (nameId > 0) ? ST.sys(nameId) : string.Empty;
		buttonIcon.transform.Find("Count").GetComponent<tk2dTextMesh>().text = " x" + count;
	}

	/// <summary>
	/// Like Icon but with no name text; 500 with " G" shows "500 G".
	/// </summary>
	private void Point(string iconName, int count, string unit)
	{
		GameObject buttonIcon = CreateButton(DummyIcon);
		buttonIcon.GetComponent<tk2dSprite>().SetSprite(iconName);
		buttonIcon.transform.Find("Count").GetComponent<tk2dTextMesh>().text = count + unit;
	}
	
	/// <summary>
	/// The icon is set only if the item exists. The name comes from string ID 100000 plus the item
	/// ID, so ID 25 reads string 100025.
	/// </summary>
	private void Item(int itemID, int count)
	{
		GameObject buttonItem = CreateButton(DummyItem);
		AS_ItemDefine item = AS_ItemDataDefine.GetInstance().Find(itemID);
		if(item != null)
		{
			buttonItem.transform.Find("Icon/Icon").GetComponent<MS_SlotIconClass>().SetItemIcon(item.icon, 0);
		}
		buttonItem.transform.Find("Name").GetComponent<TextMesh>().text = (item == null) ? "item no exist" : ST.s(100000 + ((AS_SupportDefine)item).ID);
		buttonItem.transform.Find("Count").GetComponent<tk2dTextMesh>().text = " x" + count;
	}
	
	private void Char(int charID, int count)
	{
		GameObject buttonChar = CreateButton(DummyChar);
		AS_CharacterDefine cData = AS_CharacterTable.Instance.GetCharDefine(charID);
		// The name is string 600000 + charID, limited per line to 12 for French and 11 otherwise.
		buttonChar.transform.Find("Name").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.s(600000 + charID), (AS_ProjectSetting.Instance.localization == AS_Localization.FRENCH) ? 12 : 11);
		buttonChar.transform.Find("Count").GetComponent<tk2dTextMesh>().text = " x" + count;
		buttonChar.transform.Find("Element").GetComponent<tk2dSprite>().SetSprite(AS_Define.ParseElement(cData.element1, cData.spCard));
		// The character icon arrives later from an asset bundle.
		StartCoroutine(LoadIcon(buttonChar, charID));
	}
	
	private void Energy(int nameId, int count)
	{
		GameObject buttonEnergy = CreateButton(DummyEnergy);
		buttonEnergy.transform.Find("Name").GetComponent<TextMesh>().text = (nameId > 0) ? ST.sys(nameId) : string.Empty;
		buttonEnergy.transform.Find("Count").GetComponent<tk2dTextMesh>().text = " x" + count;
	}
	
	private void Quest(int nameId, int count)
	{
		GameObject buttonExp = CreateButton(DummyQuest);
		buttonExp.transform.Find("Name").GetComponent<TextMesh>().text = (nameId > 0) ? ST.sys(nameId) : string.Empty;
		buttonExp.transform.Find("Count").GetComponent<tk2dTextMesh>().text = " x" + count;
	}


	private IEnumerator LoadIcon(GameObject go, int charID)
	{
		// Polled once per frame until loaded.
		AssetsBundleObj assetsObj = AS_AssetsBundleManageClass.instance.LoadIconResolvingAlias(charID, false);
		while(!assetsObj.Loaded)
		{
			yield return null;
		}

		MeshRenderer MeshIcon = go.transform.Find("Icon").GetComponent<MeshRenderer>();
		MeshIcon.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
		MeshIcon.material.mainTexture = assetsObj.texture;
		// The renderer is shown only if a texture actually arrived.
		MeshIcon.GetComponent<Renderer>().enabled = (MeshIcon.material.mainTexture != null);
	}

	private void Ticket(int id, int count)
	{
		GameObject buttonTicket = CreateButton(DummyTicketEx);
		// The name is string 1900000 + id, so id 3 reads string 1900003.
		buttonTicket.transform.Find("Name").GetComponent<TextMesh>().text = ST.s(1900000 + id);
		buttonTicket.transform.Find("Count").GetComponent<tk2dTextMesh>().text = " x" + count;
		StartCoroutine(LoadTicket(buttonTicket.transform.Find("Icon").GetComponent<MeshRenderer>(), id));
	}

	private IEnumerator LoadTicket(MeshRenderer mesh, int id)
	{
		mesh.gameObject.SetActive(true);
		// Hidden until a texture is loaded.
		mesh.GetComponent<Renderer>().enabled = false;
		mesh.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
		// Reads a local bundle; id 3 gives "Ticket3.unity3d" under persistentDataPath/Other.
		string url = "file://" + Application.persistentDataPath + "/Other/Ticket" + id + ".unity3d";

		// WWW bundle loading waits until Unity's cache system is ready.
		while (!Caching.ready) {
			yield return null;
		}
		
		WWW wwwTicket = new WWW(url);
		yield return wwwTicket;
		
		if(!string.IsNullOrEmpty(wwwTicket.error))
		{
			AS_Log.Log("Error or time out : " + wwwTicket.error);
			mesh.material.mainTexture = null;
		}
		else if(wwwTicket.assetBundle != null)
		{
			if(wwwTicket.assetBundle.mainAsset != null)
			{
				mesh.material.mainTexture = (Texture)wwwTicket.assetBundle.mainAsset;
			}
			// Unload(false) frees the bundle but keeps the texture already assigned.
			wwwTicket.assetBundle.Unload(false);
		}
		wwwTicket.Dispose();
		wwwTicket = null;

		// If loading failed, the texture is null and the icon stays hidden.
		mesh.GetComponent<Renderer>().enabled = (mesh.material.mainTexture != null);
	}

	private IEnumerator LoadBanner()
	{
		WWW www = null;
		string fileName = AS_RaidEventTableClass.instance.EventBanner.name;
		string url = Application.persistentDataPath + "/Image/" + fileName;
		// A missing banner file is requested first, and completion is polled each frame. On
		// timeout the coroutine ends and BannerButton stays as it was.
		if(!System.IO.File.Exists(url))
		{
			//DL
			AS_ClientImageLoader command = new AS_ClientImageLoader();
			command.Execute(fileName);
			do
			{
				yield return null;
				if(command.IsTimeout())
				{
					yield break;
				}
			}while(!command.CheckReply());
		}
		url = "file://" + url;
		www = new WWW(url);
		yield return www;

		if(!string.IsNullOrEmpty(www.error))
		{
			AS_Log.Log("Error or time out : " + www.error);
		}
		else if(www.texture != null)
		{
			MeshRenderer mesh = transform.Find("Banner").GetComponent<MeshRenderer>();
			mesh.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
			mesh.material.mainTexture = www.texture;
			// Textures 32 pixels wide or narrower are left hidden.
			mesh.GetComponent<Renderer>().enabled = (www.texture != null) && (www.texture.width > 32);
		}
		www.Dispose();
		www = null;
		// Enabled even when the file failed to load, so the banner command stays reachable.
		transform.Find("BannerButton").gameObject.SetActive(true);
	}

	private void BannerButton()
	{
		// Runs the event banner's command with its Type, value and valueStr.
		AS_BannerCommandClass.Cmd(AS_RaidEventTableClass.instance.EventBanner.Type, AS_RaidEventTableClass.instance.EventBanner.value, AS_RaidEventTableClass.instance.EventBanner.valueStr);
	}
}
