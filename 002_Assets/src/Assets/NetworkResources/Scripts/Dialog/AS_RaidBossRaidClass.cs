/*
 * Shows the raid-boss discovery popup. CreateUI instantiates the RaidBossRaid prefab under the
 * middle-center tk2d camera anchor and leaves it inactive, and Start swaps in localized text
 * sprites. Show fills in the level, HP and event name from the global data, then starts three
 * coroutines. They load the boss banner sprites from a local asset bundle, load the character
 * cut-in and slide it in, and reveal the OK and Close buttons after half a second. The in-flight
 * bundle request is kept in a field so DestroyUI or OnDestroy can dispose it.
 */
using UnityEngine;
using System.Collections;

public class AS_RaidBossRaidClass : MonoBehaviour
{
	public GameObject RaidLayer;

	/// <summary>
	/// The single live popup, set in Awake and cleared by DestroyUI and OnDestroy. CreateUI builds
	/// a new prefab only while this is null.
	/// </summary>
	static	public AS_RaidBossRaidClass	instance;

	/// <summary>
	/// Bundle request started by LoadCollection. It is held here so DestroyUI and OnDestroy can
	/// dispose it if the popup closes before the download ends.
	/// </summary>
	WWW	www	= null;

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
		// The loader is polled once per frame and reset after its Data has been read. If nothing
		// loaded, the prefab's own sprites stay in place.
		AS_AssetsBundleCollectionDataClass	Loader = AS_AssetsBundleCollectionDataClass.Load(RaidLayer, AS_Define.GetLocalizationPath() + "/UI/RaidBossRaidTextSpriteCollection", false);
		while (!Loader.Loaded) yield return null;
		CollectionData = Loader.Data;
		Loader.Reset();
		if (CollectionData != null) {
			AS_EditorSetSprite.SetSprite(RaidLayer, "Boss/Sprite1",		 CollectionData, "text_timeleft1a");
			AS_EditorSetSprite.SetSprite(RaidLayer, "OKButton/ButtonGraphic/Text",	   CollectionData, "text_challenge");
			AS_EditorSetSprite.SetSprite(RaidLayer, "CloseButton/ButtonGraphic/Text",  CollectionData, "text_saverecord");
			AS_EditorSetSprite.SetSprite(RaidLayer, "Boss/TitleBG/Text", CollectionData, "text_discover");
		}
	}

	public	static	void	CreateUI()
	{
		if (instance == null)
		{
			GameObject	clone	= Resources.Load("UIPrefabs/RaidBossRaid", typeof(GameObject)) as GameObject;
			GameObject	go		= GameObject.Instantiate(clone) as GameObject;	
			// Needs a scene object at this exact path. The parent is set before localPosition is
			// copied, so the prefab's offset ends up relative to the anchor.
			go.transform.parent	= GameObject.Find("tk2dCamera/Anchor (MiddleCenter)").transform;				
			go.transform.localPosition	= clone.transform.localPosition;
			// Left hidden until Show activates RaidLayer.
			go.SetActive(false);
		}
	}
	
	public	static	void	DestroyUI()
	{
		if (instance != null)
		{
			if (instance.www != null)
			{
				instance.www.Dispose();
				instance.www = null;
			}
			// Only RaidLayer is destroyed. Clearing instance lets the next CreateUI build a fresh
			// popup.
			Destroy(instance.RaidLayer);
			instance = null;
		}
	}

	void	OnDestroy()
	{
		if (www != null) www.Dispose();
		instance = null;
	}

	public	void	Show()
	{
		RaidLayer.SetActive(true);

		Transform	TFLayer	=	RaidLayer.transform.Find("Boss");
		tk2dTextMesh	textMesh	=	TFLayer.Find("Lv").GetComponent<tk2dTextMesh>();
		string	str	=	"Lv. " + AS_GlobalData.Instance.newRaidLevel;
		TFLayer.Find("LvShd").GetComponent<tk2dTextMesh>().text	=	str;
		textMesh.text	=	str;

		tk2dTextMesh	LifeText	=	TFLayer.Find("Hp").GetComponent<tk2dTextMesh>();
		str	=	AS_GlobalData.Instance.newRaidBossHP.ToString() + "/" + AS_GlobalData.Instance.newRaidBossMaxHP.ToString();
		TFLayer.Find("HpShd").GetComponent<tk2dTextMesh>().text	=	str;
		LifeText.text	=	str;
		// Bar width is the remaining HP fraction. For example, 300 of 1200 HP gives an x scale of
		// 0.25.
		float	val	=	(float)AS_GlobalData.Instance.newRaidBossHP / (float)AS_GlobalData.Instance.newRaidBossMaxHP;
		TFLayer.Find("HpBar").localScale	=	new Vector3(val, 1, 1);

		TFLayer.Find("Name").GetComponent<TextMesh>().text	=	AS_RaidEventTableClass.instance.EventName;

		StartCoroutine(LoadCollection());
		StartCoroutine(LoadCuteIn(AS_RaidEventTableClass.instance.EventCutInID));

		StartCoroutine(WaitToClose());
	}

	/// <summary>
	/// Loads the face texture for the given cut-in id through the loader attached to this object.
	/// The loader is reset before the load and again afterwards, so a later load starts clean.
	/// </summary>
	IEnumerator	LoadCuteIn(int id)
	{
		AS_AssetsBundleLoaderClass	Loader	=	GetComponent<AS_AssetsBundleLoaderClass>();

		Loader.Reset();
		Transform	TFCutIn	=	RaidLayer.transform.Find("Boss/CutIn");
		Loader.CharCutInFace(id, false);
		while (!Loader.Loaded)
		{
			yield return	null;
		}

		TFCutIn.gameObject.SetActive(true);
		MeshRenderer	CharCutin	=	TFCutIn.GetComponent<MeshRenderer>();
		CharCutin.enabled		=	true;
		CharCutin.material.color	=	new Color(1, 1, 1);
		// The material is set up only after the load finishes: white tint and an alpha-blended
		// unlit shader, so the texture's transparency shows.
		CharCutin.material.shader	=	Shader.Find("Unlit Texture Alpha Blended");
		CharCutin.material.mainTexture	=	Loader.texture;
		if (CharCutin.material.mainTexture != null)
		{
			// Width is fixed at 1280 units and height keeps the texture's aspect. For example, a
			// 512x1024 texture gives 1280 x 2560.
			float	val		=	1280f * CharCutin.material.mainTexture.height / CharCutin.material.mainTexture.width;
			CharCutin.transform.localScale	=	new Vector3(1280, val, 1);
		}

		TFCutIn.GetComponent<UIFadeInOut>().MoveEffect(1100, 0, 2000, false);

		Loader.Reset();
	}

	/// <summary>
	/// Loads the event sprite bundle from persistentDataPath. With LoadFromCache set it goes
	/// through the Unity cache at version 1 after Caching.ready; otherwise it makes a plain file
	/// request.
	/// </summary>
	IEnumerator		LoadCollection()
	{
		tk2dSpriteCollectionData	itemSpriteCollection	=	null;

		string	url = "file://" + Application.persistentDataPath + "/Event/RaidBoss1SpriteCollection.unity3d";
		if (AS_GlobalData.Instance.LoadFromCache)
		{
			while (!Caching.ready) yield return null;
		}
		www	= AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url, 1) : new WWW(url);
		yield return www;
		// Rechecked because DestroyUI can dispose and clear the field while the request is
		// pending.
		if (www != null)
		{
			if (!string.IsNullOrEmpty(www.error))
			{
				AS_Log.Log("Error or time out : " + www.error);
			}
			else
			{
				if (www.assetBundle != null)
				{
					itemSpriteCollection	=	((GameObject)Instantiate(www.assetBundle.mainAsset)).GetComponent<tk2dSpriteCollectionData>();
					// Unload(false) frees the bundle but keeps the instantiated collection, which
					// the sprites below still use.
					www.assetBundle.Unload(false);
				}
			}
			www.Dispose();
			www = null;
		}

		if (itemSpriteCollection != null)
		{
			Transform	tf	=	RaidLayer.transform.Find("Boss/BossBar");
			tf.gameObject.SetActive(true);
			tf.Find("Boss").GetComponent<tk2dSprite>().SetSprite(itemSpriteCollection, "text_alert");
			tf.Find("bar/bar0").GetComponent<tk2dSprite>().SetSprite(itemSpriteCollection, "event_discoverbg");
			tf.Find("bar/bar1").GetComponent<tk2dSprite>().SetSprite(itemSpriteCollection, "event_discoverbg");
			tf.Find("bar/bar2").GetComponent<tk2dSprite>().SetSprite(itemSpriteCollection, "event_discoverbg");
			tf.Find("bar/bar3").GetComponent<tk2dSprite>().SetSprite(itemSpriteCollection, "event_discoverbg");

			tf	=	RaidLayer.transform.Find("Boss/TitleBG");
			tf.gameObject.SetActive(true);
			tf.GetComponent<tk2dSprite>().SetSprite(itemSpriteCollection, "event_bu-discover");
			// Moved 1100 units left before the MoveEffect call below, which starts from that
			// offset.
			tf.localPosition	+=	new Vector3(-1100f, 0, 0);
			tf.GetComponent<UIFadeInOut>().MoveEffect(-1100f, -165f, UIFadeInOut.DefSpeed, false);
		}
	}

	/// <summary>
	/// Shows the OK and Close buttons only if the cut-in is active and has finished moving and the
	/// raid icon is visible. In any other state the click does nothing.
	/// </summary>
	void BGButtonClick()
	{
		if (RaidLayer.transform.Find("Boss/CutIn").gameObject.activeSelf == false)
		{
			return;
		}

		if (RaidLayer.transform.Find("Boss/CutIn").GetComponent<UIFadeInOut>().IsMoveEnd() == false)
		{
			return;
		}

		if (RaidLayer.transform.Find("Boss/RaidIcon").gameObject.activeSelf == false)
		{
			return;
		}

		RaidLayer.transform.Find("OKButton").gameObject.SetActive(true);
		RaidLayer.transform.Find("CloseButton").gameObject.SetActive(true);
	}

	/// <summary>
	/// Reveals the buttons after half a second, whatever state the cut-in is in.
	/// </summary>
	IEnumerator	WaitToClose()
	{
		yield return	new WaitForSeconds(0.5f);
		RaidLayer.transform.Find("OKButton").gameObject.SetActive(true);
		RaidLayer.transform.Find("CloseButton").gameObject.SetActive(true);
	}

	void CloseButtonClick()
	{
		DestroyUI();
	}

	void ToEventUIButtonClick()
	{
		// Records Event as the next scene, then closes the popup the same way the Close button
		// does.
		AS_GlobalData.Instance.nextScene	=	AS_NextScene.Event;
		DestroyUI();
	}
}
