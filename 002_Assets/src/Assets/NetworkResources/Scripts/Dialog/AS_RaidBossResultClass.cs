/*
 * Shows the raid-boss result popup. CreateUI instantiates the RaidBossResult prefab inactive under
 * the middle-center tk2d camera anchor, and Start localizes its text sprites. Show reads the raid
 * quest info from global data, fills in level, battle points, owner name and HP, and starts a
 * scale-in. It then starts two coroutines: waitFade waits for the scale-in to end, builds the
 * per-player damage list and animates the HP bar from full down to the remaining HP.
 * LoadNPCCollection loads an NPC sprite from a local asset bundle and fades it in. Pending
 * requests are disposed through freeWWW on close or destroy.
 */
using UnityEngine;
using System.Collections;

public class AS_RaidBossResultClass : MonoBehaviour
{
	public GameObject ResultLayer;

	/// <summary>
	/// The single live popup, set in Awake and cleared by DestroyUI and OnDestroy. CreateUI builds
	/// a new prefab only while this is null.
	/// </summary>
	static	public AS_RaidBossResultClass		instance;

	WWW	wwwNPC	= null;
	WWW	wwwUI	= null;

	/// <summary>
	/// Raid snapshot copied in Show. waitFade and BuildHistory read it, so Show must run before
	/// them.
	/// </summary>
	AS_RaidBossInfo	info;

	tk2dSpriteCollectionData	CollectionData = null;

	void Awake()
	{
		instance = this;
	}

	void Start()
	{
		StartCoroutine(LoadCollectionData());
	}

	IEnumerator	LoadCollectionData()
	{
		// Two loads run in sequence: first the result text sprites onto ResultLayer, then the
		// common text collection for the Close button label. Each loader is reset once its Data
		// has been used, and a null Data leaves the prefab's sprites unchanged.
		AS_AssetsBundleCollectionDataClass	Loader	=	AS_AssetsBundleCollectionDataClass.Load(ResultLayer, AS_Define.GetLocalizationPath() + "/UI/RaidBossInfoTextSpriteCollection", false);
		while (!Loader.Loaded) yield return null;
		CollectionData = Loader.Data;
		Loader.Reset();
		if (CollectionData != null) {
			AS_EditorSetSprite.SetSprite(ResultLayer, "Info/Stamp",		CollectionData, "event_icon-defeat");
			Transform	imsiTF	=	ResultLayer.transform.Find("BGFrame");
			AS_EditorSetSprite.SetSprite(imsiTF, "Text1",	CollectionData, "text_finder");
			AS_EditorSetSprite.SetSprite(imsiTF, "Text2",	CollectionData, "text_defeat");
			AS_EditorSetSprite.SetSprite(imsiTF, "Text3",	CollectionData, "text_participate");
			AS_EditorSetSprite.SetSprite(imsiTF, "Text4",	CollectionData, "text_rewards");
			AS_EditorSetSprite.SetSprite(imsiTF, "Text5",	CollectionData, "text_rewards");
			AS_EditorSetSprite.SetSprite(imsiTF, "Title1",	CollectionData, "text_damage");
			AS_EditorSetSprite.SetSprite(imsiTF, "Title2",	CollectionData, "text_battle");
			AS_EditorSetSprite.SetSprite(imsiTF, "Title3",	CollectionData, "text_name");
		}

		// This second load is attached to this component's own object rather than ResultLayer,
		// with the flag set to true.
		Loader	=	AS_AssetsBundleCollectionDataClass.Load(gameObject, AS_Define.GetLocalizationPath() + "/UI/CommonTextSpriteCollection", true);
		while (!Loader.Loaded) yield return null;
		if (Loader.Data != null) {
			AS_EditorSetSprite.SetSprite(ResultLayer, "CloseButton/ButtonGraphic/Text",		Loader.Data, "YES");
		}
		Loader.Reset();
	}

	static	public	void	CreateUI()
	{
		if (instance == null)
		{
			GameObject	clone	= Resources.Load("UIPrefabs/RaidBossResult", typeof(GameObject)) as GameObject;
			GameObject	go		= GameObject.Instantiate(clone) as GameObject;	
			go.transform.parent	= GameObject.Find("tk2dCamera/Anchor (MiddleCenter)").transform;				
			go.transform.localPosition	= clone.transform.localPosition;
			go.SetActive(false);
		}
	}
	
	static	public	void	DestroyUI()
	{
		if (instance != null)
		{
			// Disposes any pending requests before the layer is destroyed.
			instance.freeWWW();

			Destroy(instance.ResultLayer);
			instance	=	null;
		}
	}

	void	OnDestroy()
	{
		freeWWW();
		instance = null;
	}

	/// <summary>
	/// Disposes and nulls each request field that is set. A second call does nothing, because the
	/// fields are already null.
	/// </summary>
	void	freeWWW()
	{
		if (wwwNPC != null)
		{
			wwwNPC.Dispose();
			wwwNPC = null;
		}
		if (wwwUI != null)
		{
			wwwUI.Dispose();
			wwwUI = null;
		}
	}

	public	void	Show()
	{
		ResultLayer.SetActive(true);
		ResultLayer.GetComponent<UIFadeInOut>().ScaleEffect(0.2f, false);

		info	=	AS_GlobalData.Instance.raidQuestInfo;

		Transform	TFLayer	=	ResultLayer.transform.Find("Info");
		tk2dTextMesh	textMesh	=	TFLayer.Find("Lv").GetComponent<tk2dTextMesh>();
		string	str	=	"Lv. " + info.level;
		TFLayer.Find("LvShd").GetComponent<tk2dTextMesh>().text	=	str;
		textMesh.text	=	str;
		TFLayer.Find("Point1").GetComponent<tk2dTextMesh>().text	=	AS_GlobalData.Instance.raidJoinBP.ToString();
		TFLayer.Find("Point2").GetComponent<tk2dTextMesh>().text	=	AS_GlobalData.Instance.raidOwnerBP.ToString();
		TFLayer.Find("Name").GetComponent<TextMesh>().text	=	info.ownerName;

		tk2dTextMesh	LifeText	=	TFLayer.Find("Hp").GetComponent<tk2dTextMesh>();
		str	=	info.bossHP.ToString() + "/" + info.bossMaxHP.ToString();
		TFLayer.Find("HpShd").GetComponent<tk2dTextMesh>().text	=	str;
		LifeText.text	=	str;
		// The bar starts empty and the stamp hidden; waitFade animates both once the scale-in
		// ends.
		TFLayer.Find("HpBar").localScale	=	new Vector3(0, 1, 1);
		TFLayer.Find("Stamp").gameObject.SetActive(false);

		StartCoroutine(waitFade());
		StartCoroutine(LoadNPCCollection());
	}

	/// <summary>
	/// After the scale-in it builds the damage list and shows 0/max for a quarter second. It then
	/// counts HP down from max to the current value over about a third of a second, since timeCount
	/// grows by three times the frame time until it clamps at 1.
	/// </summary>
	IEnumerator	waitFade()
	{
		AS_Log.Warning("waitFade");
		UIFadeInOut	fade	=	ResultLayer.GetComponent<UIFadeInOut>();
		while(fade.IsScaleEnd() == false)
		{
			yield return	null;
		}
		BuildHistory();

		tk2dTextMesh	LifeText	=	ResultLayer.transform.Find("Info/Hp").GetComponent<tk2dTextMesh>();
		tk2dTextMesh	LifeTextS	=	ResultLayer.transform.Find("Info/HpShd").GetComponent<tk2dTextMesh>();
		Transform	TFLife	=	ResultLayer.transform.Find("Info/HpBar");
		float	timeCount		=	0;
		Vector3	vScale	=	TFLife.localScale;

		string	str;
		str	=	"0" + "/" + info.bossMaxHP;
		LifeTextS.text	=	str;
		LifeText.text	=	str;
		yield return	new WaitForSeconds(0.25f);
		while(timeCount < 1f)
		{
			timeCount += Time.deltaTime * 3;
			if (timeCount >= 1f)
			{
				timeCount	=	1f;
			}

			// Example: with max 1000 and HP 400, a timeCount of 0.5 gives 700, shown as 700/1000
			// with an x scale of 0.7.
			float	value	=	Mathf.Lerp(info.bossMaxHP, info.bossHP, timeCount);
			str	=	((int)value).ToString() + "/" + info.bossMaxHP;
			LifeTextS.text	=	str;
			LifeText.text	=	str;

			// When max HP is zero it divides by 100 instead, so the division never uses zero.
			vScale.x	=	value / (info.bossMaxHP == 0 ? 100 : info.bossMaxHP);
			TFLife.localScale	=	vScale;
			yield return null;
		}
		// The final text shows the exact HP instead of the truncated lerp value.
		str	=	info.bossHP.ToString() + "/" + info.bossMaxHP;
		LifeTextS.text	=	str;
		LifeText.text	=	str;

		// The defeat stamp appears only when the boss has no HP left.
		ResultLayer.transform.Find("Info/Stamp").gameObject.SetActive(info.bossHP == 0);

		AS_Log.Warning("waitFade END");
	}

	/// <summary>
	/// Clones the hidden Dummy row once per damage entry into the same scroll container, stacking
	/// rows 0.07 units apart going down. Every row whose battle count equals the highest is
	/// coloured green, so tied rows all get the colour. An empty list adds no rows.
	/// </summary>
	void		BuildHistory()
	{
		tk2dUIScrollableArea	scrollArea	=	ResultLayer.transform.Find("ScrollableArea").GetComponent<tk2dUIScrollableArea>();
		GameObject	itemGO	=	scrollArea.contentContainer.transform.Find("Dummy").gameObject;

		// Starts at 0, so if every count is zero, every row matches and turns green.
		int	maxCount	=	0;
		for (int i = 0; i < info.damageList.Count; i++)
		{
			if (maxCount < info.damageList[i].battleCount)
			{
				maxCount	=	info.damageList[i].battleCount;
			}
		}

		int	index	=	0;
		foreach (var item in info.damageList)
		{
			GameObject	itemObj	=	(GameObject)Instantiate(itemGO);
			itemObj.SetActive(true);
			itemObj.transform.parent	=	itemGO.transform.parent;
			itemObj.transform.localScale	=	itemGO.transform.localScale;
			itemObj.transform.Find("Name").GetComponent<TextMesh>().text	=	item.playerName;
			itemObj.transform.Find("Count").GetComponent<tk2dTextMesh>().text	=	item.battleCount.ToString();
			itemObj.transform.Find("Dmg").GetComponent<tk2dTextMesh>().text	=	item.damage.ToString();

			itemObj.transform.localPosition	=	itemGO.transform.localPosition + new Vector3(0, -0.07f * index, 0);

			if (item.battleCount == maxCount)
			{
				itemObj.transform.Find("Count").GetComponent<tk2dTextMesh>().color	=	new Color(0.4f, 0.93f, 0.4f);
			}

			++index;
		}
		// One row of length per entry plus one extra row. For example, 5 entries give 0.35 + 0.07
		// = 0.42, and an empty list gives 0.07.
		scrollArea.ContentLength	=	Mathf.Abs(-0.07f * info.damageList.Count) + 0.07f;
	}

	public	void	CloseButton()
	{
		DestroyUI();
	}

	/// <summary>
	/// Loads the NPC sprite bundle from persistentDataPath, through the Unity cache when
	/// LoadFromCache is set. On an error, or when no bundle comes back, the NPC stays hidden.
	/// </summary>
	IEnumerator		LoadNPCCollection()
	{
		tk2dSpriteCollectionData	NPCSpriteCollection	=	null;
		string	url;

		if (AS_GlobalData.Instance.LoadFromCache)
		{
			while (!Caching.ready) yield return null;
		}

		url = "file://" + Application.persistentDataPath + "/Event/RaidBossNPCSpriteCollection.unity3d";
		wwwNPC	= AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url, 1) : new WWW(url);
		yield return wwwNPC;
		if (wwwNPC != null)
		{
			if (!string.IsNullOrEmpty(wwwNPC.error))
			{
				AS_Log.Log("Error or time out : " + wwwNPC.error);
			}
			else
			{
				if (wwwNPC.assetBundle != null)
				{
					NPCSpriteCollection	=	((GameObject)Instantiate(wwwNPC.assetBundle.mainAsset)).GetComponent<tk2dSpriteCollectionData>();
					wwwNPC.assetBundle.Unload(false);
				}
			}
			wwwNPC.Dispose();
			wwwNPC = null;
		}

		if (NPCSpriteCollection != null)
		{
			Transform	npc	=	ResultLayer.transform.Find("NPC");
			npc.gameObject.SetActive(true);
			npc.GetComponent<tk2dSprite>().SetSprite(NPCSpriteCollection, "npc3");

			// If the colour effect is present, its alpha runs from 0 to 1 with a lifetime of 0.3,
			// so the newly shown NPC fades in.
			UIEffectColor	effect	=	npc.GetComponent<UIEffectColor>();
			if (effect != null)
			{
				effect.ColorStart.a	=	0;
				effect.ColorEnd.a	=	1;
				effect.LifeTime		=	0.3f;
				effect.ReStart();
			}
		}
	}
}
