/*
 * Drives the alchemy menu screen: Awake caches child objects and, when gift exchange is enabled,
 * picks the one banner whose time window contains the current server-adjusted time, and Start
 * loads a localized sprite collection for the title and button captions. Show turns the layer on
 * and runs three coroutines side by side: the background texture load, a staged slide-in of the
 * NPC and buttons, and the banner load. The slide-in ends by starting an endless loop of random
 * NPC speech bubbles, which an NPC click restarts. Hide runs the reverse slides, then turns the
 * layer off and tells the main button bar it has finished.
 */
using UnityEngine;
using System;
using System.Globalization;
using System.Collections;

public class AS_AlchemyClass : MonoBehaviour 
{
	public GameObject AlchemyLayer;
	
	// instance
	public static AS_AlchemyClass instance = null;
	
	// Parts
	private GameObject TitleLayer;
	private UIFadeInOut AlchemyFadeInOut;
	
	private MeshRenderer MeshBG;
	
	/// <summary>
	/// Index into the gift exchange banner list, or -1 when no banner is current; LoadBanner and
	/// BannerButton read it.
	/// </summary>
	private int curBanner = -1;
	
	private bool NpcClick = false;
	private int StringID = 0;
	
	/// <summary>
	/// Vertical offset that lines the banner up with the bottom of the UI area; it stays 0 unless
	/// Awake finds at least one banner.
	/// </summary>
	private float Height = 0;
	
	private bool WaitFade;
	
	private void Awake()
	{
		instance = this;
		TitleLayer = AlchemyLayer.transform.Find("Title").gameObject;
		AlchemyFadeInOut = AlchemyLayer.transform.Find("NPC").GetComponent<UIFadeInOut>();
		MeshBG = AlchemyLayer.transform.Find("AlchemyBG").GetComponent<MeshRenderer>();
		MeshBG.GetComponent<Renderer>().material.shader = Shader.Find("Unlit Texture Alpha Blended");
		
		if (AS_GlobalData.Instance.giftExchangeEnabled==true) {
			// Server time is local time minus the stored offset, so an offset of 3600 puts it one
			// hour earlier.
			var _nowTI = DateTime.Now-TimeSpan.FromSeconds(AS_GlobalData.Instance.serverTSOffset);
			for (int i=0;i<AS_GiftExchangeTable.instance.BannerList.Count;i++) {
				// The same value on every pass. For example, a UI height of 1420 gives
				// (1620-1420)*0.5 = 100.
				Height = (1620-ScreenCmd.HightUI())*0.5f;
				var _set = AS_GiftExchangeTable.instance.BannerList[i];
				var _holsT = TimeDefine.Empty;
				// If parsing fails, TryParseExact leaves DateTime.MinValue, so the start check
				// passes. The end check below then rejects the banner, because MinValue is earlier
				// than now.
				DateTime.TryParseExact(_set.startTime,"d-M-yyyy H:m:s",null,DateTimeStyles.None,out _holsT);
				if (_nowTI<_holsT)
					continue;
				var _hoeTime = TimeDefine.Empty;
				DateTime.TryParseExact(_set.endTime,"d-M-yyyy H:m:s",null,DateTimeStyles.None,out _hoeTime);
				if (_hoeTime<_nowTI)
					continue;
				// The first banner in list order that is inside its window wins.
				curBanner = i;
				break;
			}
		}
	}
	
	private void Start () 
	{
		// load collection data
		StartCoroutine(LoadCollectionData());
	}
	
	private tk2dSpriteCollectionData CollectionData;
	
	private IEnumerator LoadCollectionData()
	{
		// The loader is polled once per frame until it reports Loaded; Reset is called once its
		// Data has been taken.
		var cdl = AS_AssetsBundleCollectionDataClass.Load(AlchemyLayer,AS_Define.GetLocalizationPath()+"/UI/AlchemyTextSpriteCollection");
		while(!cdl.Loaded)
		{
			yield return null;
		}
		CollectionData = cdl.Data;
		cdl.Reset();
		
		// If the collection did not load, the title and button captions keep whatever sprites the
		// prefab has.
		if(CollectionData)
		{
			// TitleLayer
			TitleLayer.GetComponent<tk2dSprite>().SetSprite(CollectionData,"itemshop_title");
			
			// button
			Transform t = AlchemyLayer.transform.Find("Menu");
			
			AS_EditorSetSprite.SetSprite( t.gameObject, "AlchemyButton01/ButtonGraphic/Text", CollectionData, "workshop-itemarrange" );
			AS_EditorSetSprite.SetSprite( t.gameObject, "AlchemyButton02/ButtonGraphic/Text", CollectionData, "workshop-sold" );
			AS_EditorSetSprite.SetSprite( t.gameObject, "AlchemyButton03/ButtonGraphic/Text", CollectionData, "workshop-item" );
			AS_EditorSetSprite.SetSprite( t.gameObject, "AlchemyButton04/ButtonGraphic/Text", CollectionData, "workshop-exchange" );
			
		}
	}
	
	void OnDestroy()
	{
		instance = null;
	}
	
	/// <summary>
	/// Creates the screen inactive under the middle-center anchor, keeping the prefab's local
	/// position; Show makes it visible.
	/// </summary>
	public static void CreateUI()
	{
		if (instance==null) {
			GameObject go = Resources.Load("UIPrefabs/AlchemyLayer",typeof(GameObject)) as GameObject;
			GameObject newPage = (GameObject) Instantiate(go);
			newPage.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			newPage.transform.localPosition = go.transform.localPosition;
			newPage.SetActive(false);
		}
	}
	
	public static void DestroyUI()
	{
		// Destroys the layer object and clears instance straight away, so CreateUI can build a new
		// screen before OnDestroy runs.
		if (instance)
		{
			Destroy(instance.AlchemyLayer);
			instance = null;
		}
	}
	
	public void Show()
	{
		AlchemyLayer.transform.Find("AlchemyBG").gameObject.SetActive(true);
		AlchemyLayer.SetActive(true);
		
		AS_BackBarClass.Show(TitleLayer);				
		
		StartCoroutine(LoadBG());
		
		StartCoroutine(FadeInEffect());
		if (AS_GlobalData.Instance.giftExchangeEnabled==true) {
			StartCoroutine(LoadBanner());
		}
	}
	
	/// <summary>
	/// Hides every button and NPC part, waits one frame, then slides the NPC in from -750 to 0. The
	/// buttons slide from 800 to 260, staggered by 0.15 s. Buttons 03 and 04 appear only when gift
	/// exchange is enabled.
	/// </summary>
	private IEnumerator FadeInEffect()
	{
		Transform tf = AlchemyLayer.transform.Find("Menu");
		for(int i=1;i<=4;i++)
		{
			tf.Find("AlchemyButton0"+i).gameObject.SetActive(false);
		}
		
		tf = AlchemyLayer.transform.Find("NPC");
		GameObject Arrow = tf.Find("Arrow").gameObject;
		GameObject BG = tf.Find("BG").gameObject;
		GameObject Text = tf.Find("Text").gameObject;
		GameObject NPC = tf.Find("NPC").gameObject;
		
		tf.gameObject.SetActive(true);
		
		Arrow.SetActive(false);
		BG.SetActive(false);
		Text.SetActive(false);
		NPC.SetActive(false);
		
		yield return null;
		
		NPC.SetActive(true);
		
		tf.GetComponent<UIFadeInOut>().MoveEffect(-750,0,UIFadeInOut.DefSpeed,false);

		tf = AlchemyLayer.transform.Find("Menu");
		tf.Find("AlchemyButton01").gameObject.SetActive(true);
		tf.Find("AlchemyButton01").GetComponent<UIFadeInOut>().MoveEffect(800,260,UIFadeInOut.DefSpeed,false);
		
		yield return new WaitForSeconds(0.15f);
		
		tf.Find("AlchemyButton02").gameObject.SetActive(true);
		tf.Find("AlchemyButton02").GetComponent<UIFadeInOut>().MoveEffect(800,260,UIFadeInOut.DefSpeed,false);
		
		yield return new WaitForSeconds(0.15f);
		if (AS_GlobalData.Instance.giftExchangeEnabled==true) {
			tf.Find("AlchemyButton03").gameObject.SetActive(true);
			tf.Find("AlchemyButton03").GetComponent<UIFadeInOut>().MoveEffect(800,260,UIFadeInOut.DefSpeed,false);
			
			yield return new WaitForSeconds(0.15f);
			
			tf.Find("AlchemyButton04").gameObject.SetActive(true);
			tf.Find("AlchemyButton04").GetComponent<UIFadeInOut>().MoveEffect(800,260,UIFadeInOut.DefSpeed,false);
		}
		yield return new WaitForSeconds(0.5f);
		
		// Started by name because NPCButtonClick stops it with StopCoroutine(string), which only
		// stops coroutines started through the string overload.
		StartCoroutine("DramaText");
	}
	
	private IEnumerator DramaText()
	{
		GameObject Text = AlchemyLayer.transform.Find("NPC/Text").gameObject;
		TextMesh _tm = Text.GetComponent<TextMesh>();
		GameObject Arrow = AlchemyLayer.transform.Find("NPC/Arrow").gameObject;
		GameObject BG = AlchemyLayer.transform.Find("NPC/BG").gameObject;
		UIFadeInOut _bgfd = BG.GetComponent<UIFadeInOut>();
		// Each cycle hides the bubble and picks a string ID. It scales the bubble from 0.1 to 1.1,
		// waits for the scale to end, then shows the arrow and, 0.1 s later, the text. It holds
		// for 10 s and repeats forever.
		do{
			BG.SetActive(false);
			Arrow.SetActive(false);
			Text.SetActive(false);
			
			if(!NpcClick)
			{
				int textID;
				do{
					// Random.Range on ints excludes its maximum, so this picks 1101 to 1108,
					// redrawn until it differs from the last line. The first pass accepts any of
					// them because StringID starts at 0.
					textID = UnityEngine.Random.Range(1101,1109);
				}while(StringID == textID);
				StringID = textID;
			}
			else
			{
				// A click picks from 1121 to 1130 with no repeat check and clears the flag so the
				// next cycle is random again.
				StringID = UnityEngine.Random.Range(1121,1131);
				NpcClick = false;
			}
		
			_tm.text =StringCommand.LimitMultiLine( ST.sys(StringID),16);
			
			BG.SetActive(true);
			_bgfd.ScaleEffect(0.1f,1.1f,5);
			do{
				yield return null;
			}while(!_bgfd.IsScaleEnd());
			Arrow.SetActive(true);
			yield return new WaitForSeconds(0.10f);
			Text.SetActive(true);
			
			yield return new WaitForSeconds(10);
		}while(true);
	}
	
	private void NPCButtonClick()
	{
		// Restarting the coroutine shows the click line at once instead of after the current 10 s
		// hold.
		NpcClick = true;
		StopCoroutine("DramaText");
		StartCoroutine("DramaText");
	}
	
	public void Hide()
	{
		// Puts the title back under the alchemy layer before hiding it.
		TitleLayer.transform.parent = AlchemyLayer.transform;
		TitleLayer.SetActive(false);
				
		AS_BackBarClass.Hide();
		
		// WaitFade keeps a second Hide from starting another exit while one is running; HideEffect
		// clears it at the end.
		if(!WaitFade){
			WaitFade = true;
			StartCoroutine(HideEffect());
		}
	}
	
	/// <summary>
	/// Slides the buttons back out from 260 to 800, the NPC from 0 to -750, and the banner down if
	/// it is showing. It then waits only for the NPC slide to end before deactivating the layer and
	/// calling HideComplete.
	/// </summary>
	private IEnumerator HideEffect() 
	{
		AlchemyLayer.transform.Find("Menu/AlchemyButton01").GetComponent<UIFadeInOut>().MoveEffect(260,800,UIFadeInOut.DefSpeed,false);
		AlchemyLayer.transform.Find("Menu/AlchemyButton02").GetComponent<UIFadeInOut>().MoveEffect(260,800,UIFadeInOut.DefSpeed,false);
		
		if (AS_GlobalData.Instance.giftExchangeEnabled==true) {
			AlchemyLayer.transform.Find("Menu/AlchemyButton03").GetComponent<UIFadeInOut>().MoveEffect(260,800,UIFadeInOut.DefSpeed,false);
			AlchemyLayer.transform.Find("Menu/AlchemyButton04").GetComponent<UIFadeInOut>().MoveEffect(260,800,UIFadeInOut.DefSpeed,false);
		}
		
		AlchemyFadeInOut.MoveEffect(0,-750,UIFadeInOut.DefSpeed,false);
		
		if(AlchemyLayer.transform.Find("Banner").gameObject.activeSelf)
		{
			AlchemyLayer.transform.Find("Banner").GetComponent<UIFadeInOut>().MoveEffectV(-525+Height,-750+Height,2000,false);
		}
		
		AS_BackBarClass.Hide();
		
		do{
			yield return null;
		}while(!AlchemyFadeInOut.IsMoveEnd());

		WaitFade = false;
		AlchemyLayer.SetActive(false);
		
		AS_MainButtonBarClass.instance.HideComplete();
	}
	
	/// <summary>
	/// Button handlers: 01 goes to item edit, 02 to the item list, 03 to the item shop and 04 to
	/// gift exchange.
	/// </summary>
	public void AlchemyButton02()
	{
		AS_MainButtonBarClass.instance.ToItemList();
	}
	public void AlchemyButton01()
	{
		AS_MainButtonBarClass.instance.ToItemEdit();
	}
	public void AlchemyButton03()
	{
		AS_MainButtonBarClass.instance.ToItemShop();
	}
	public void AlchemyButton04()
	{
		AS_MainButtonBarClass.instance.ToGiftExchange();
	}
	
    private IEnumerator LoadBG()
	{
		// The renderer stays off unless a texture is loaded, and is then faded in.
		MeshBG.GetComponent<Renderer>().enabled = false;
		
		string url = "file://"+Application.persistentDataPath+"/Other/npcbg1.unity3d";
		while(!Caching.ready)
		{
			yield return null;
		}
		
		// Either goes through the version-1 cache entry or reads the bundle file directly,
		// depending on the global setting.
		WWW www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url,1) : new WWW(url);
		yield return www;
		 
		if(!string.IsNullOrEmpty(www.error))
		{
		    MeshBG.material.mainTexture = null;
		}
		else
		{
			 if(www.assetBundle != null)
			 {
				if(www.assetBundle.mainAsset != null)
				{
					MeshBG.material.mainTexture = www.assetBundle.mainAsset as Texture;
				}
				// Unload(false) frees the bundle but keeps the texture already assigned to the
				// material.
				www.assetBundle.Unload(false);
			 }
		}
		
		if(MeshBG.material.mainTexture != null)
		{
			MeshBG.GetComponent<Renderer>().enabled = true;
			
			// When present, the color effect fades alpha from 0 to 1 over 0.3 s.
			UIEffectColor _uxc = MeshBG.GetComponent<UIEffectColor>() as UIEffectColor;
			if (_uxc!=null) {
				_uxc.ColorStart.a=0;
				_uxc.ColorEnd.a=1;
				_uxc.LifeTime=0.3f;
				_uxc.ReStart();
			}
		}
	}
	
	void ClientLoadImage()
	{
		StartCoroutine(LoadBanner());
	}
	
	IEnumerator LoadBanner()
	{
		// Exits when Awake found no current banner or the banner has no image name, leaving the
		// banner hidden.
		if (curBanner<0) { yield break; }
		AS_BannerDefine _set = AS_GiftExchangeTable.instance.BannerList[curBanner];
		if ( string.IsNullOrEmpty(_set.name) )
			yield break;
		
		WWW www = null;
		
		string filename = Application.persistentDataPath+"/Image/"+_set.name;
		// Downloads the image only if it is not yet in persistentDataPath/Image. It polls the
		// loader each frame until a reply arrives. On timeout it hands ClientLoadImage to the
		// reconnect prompt as the retry, which restarts this coroutine from the top.
		if ((System.IO.File.Exists(filename)==false))
		{
			AS_ClientImageLoader getImgCmd = new AS_ClientImageLoader();
			getImgCmd.Execute(_set.name);
			do
			{
				yield return null;
				if (getImgCmd.IsTimeout())
				{
					// 網路不穩 再重新下載一次
					AS_ConnectingMsgClass.ReConnecting(new System.Action(ClientLoadImage),null);
					yield break;
				}
			}
			while (getImgCmd.CheckReply()==false);
		}

		filename = "file://"+filename;
		www = new WWW(filename);
		yield return www;

		// On a read error the banner, its button and the NPC bubble positions are left untouched.
		if(!string.IsNullOrEmpty(www.error))
		{
			AS_Log.Log("Error or time out : "+www.error);
			www.Dispose();
			www=null;
			yield break;
		}
		
		if ( www.texture != null )
		{
			MeshRenderer mr = AlchemyLayer.transform.Find("Banner").GetComponent<MeshRenderer>();
			mr.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
			mr.material.mainTexture = www.texture;
			// Images 32 pixels wide or narrower leave the renderer off, though the banner object
			// is still activated below.
			mr.enabled = (www.texture != null && www.texture.width>32);
		}
		
		www.Dispose();
		www=null;
		
		AlchemyLayer.transform.Find("Banner").gameObject.SetActive(true);
		// Slides the banner up from -750+Height to -525+Height; HideEffect runs the same move in
		// reverse.
		AlchemyLayer.transform.Find("Banner").GetComponent<UIFadeInOut>().MoveEffectV(-750+Height,-525+Height,2000,false);

		Transform tf = AlchemyLayer.transform.Find("BannerButton");
		
		Vector3 v = tf.localPosition;
		v.y = -525+Height;
		tf.localPosition = v;
		
		tf.gameObject.SetActive(true);
		
		tf = AlchemyLayer.transform.Find("NPC");
		
		// Moves the NPC bubble parts up to clear the banner; with Height 100 they rise by 260.
		tf.Find("Arrow").transform.localPosition += new Vector3(0,160+Height,0);
		tf.Find("BG").transform.localPosition += new Vector3(0,160+Height,0);
		tf.Find("Text").transform.localPosition += new Vector3(0,160+Height,0);
	}
	
	/// <summary>
	/// Only reachable once LoadBanner has shown the button, which needs curBanner to be 0 or more.
	/// Passes that banner's type and values to the banner command.
	/// </summary>
	private void BannerButton()
	{
		AS_BannerCommandClass.Cmd(AS_GiftExchangeTable.instance.BannerList[curBanner].Type,AS_GiftExchangeTable.instance.BannerList[curBanner].value,AS_GiftExchangeTable.instance.BannerList[curBanner].valueStr);
	}
}
