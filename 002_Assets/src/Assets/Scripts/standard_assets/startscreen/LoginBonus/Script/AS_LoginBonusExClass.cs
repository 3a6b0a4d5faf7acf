/*
 * Builds and animates a login-bonus calendar popup. CreateUI instantiates the prefab under the
 * main UI anchor, and Awake registers the static instance and caches the template slot and reward
 * objects. Show activates the layer far off-screen. coShow then loads a background texture bundle,
 * clones one slot per gift day with its reward icon, moves the layer back and starts StartEffect.
 * StartEffect drops today's stamp into place and finally enables the OK button, which hides and
 * destroys the layer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_LoginBonusExClass : MonoBehaviour
{
	public GameObject LoginBonusLayer;

	private UIFadeInOut LoginBonusFadeInOut;

	private GameObject Button;
	private GameObject DummySlot;
	private GameObject[] DummyResource;
	private List<GameObject> StampList = new List<GameObject>();

	/// <summary>
	/// CurStamp is the day stamp that StartEffect animates, or null when none is chosen; TodayStamp
	/// gates that animation loop.
	/// </summary>
	private GameObject CurStamp = null;
	private bool TodayStamp = false;

	public static AS_LoginBonusExClass instance;

	void Awake()
	{
		instance = this;
		LoginBonusFadeInOut = LoginBonusLayer.GetComponent<UIFadeInOut>();

		Button       = LoginBonusLayer.transform.Find("OKButton").gameObject;
		DummySlot    = LoginBonusLayer.transform.Find("Stamp/Dummy").gameObject;

		Transform DummyRoot = LoginBonusLayer.transform.Find("Stamp/DummyResource");

		// The order must match the numeric values of AS_LoginGiftType, because coShow indexes
		// DummyResource by the cast gift type. Index 0 and index 9 both find the same Special
		// child.
		string[] _names = {
			"Special",
			"Money",
			"FriendPoint",
			"MagicStone",
			"Char",
			"Item",
			"Ticket",
			"Stamina",
			"Continue",
			"Special",
		};

		DummyResource = new GameObject[_names.Length];
		for (int i = 0; i < DummyResource.Length; i ++)
		{
			DummyResource[i] = DummyRoot.transform.Find(_names[i]).gameObject;
		}
	}

	void OnDestroy()
	{
		instance = null;
	}
	
	public static void CreateUI()
	{
		if (instance == null)
		{
			GameObject prefab = Resources.Load("UIPrefabs/LoginBonusExLayer", typeof(GameObject)) as GameObject;
			GameObject go = Instantiate (prefab) as GameObject;
			go.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			// Setting transform.parent keeps the world position, so the prefab's local position is
			// copied back under the anchor.
			go.transform.localPosition = prefab.transform.localPosition;
			go.SetActive(false);
		}
	}
	
	public static void DestroyUI()
	{
		if (instance != null)
		{
			Destroy(instance.LoginBonusLayer);
			instance = null;
		}
	}
	
	public void Show()
	{
		instance.LoginBonusLayer.SetActive(true);
		// Raising the layer 10000 units keeps it out of view while coShow builds the slots; coShow
		// lowers it again before the scale effect.
		LoginBonusLayer.transform.localPosition += new Vector3(0.0f, 10000.0f, 0.0f);
		StartCoroutine(coShow());
	}
	
	IEnumerator coShow()
	{
		MeshRenderer MeshRd = LoginBonusLayer.transform.Find("BGFrame/EventBG").GetComponent<MeshRenderer>();
		MeshRd.GetComponent<Renderer>().material.shader = Shader.Find ("Unlit Texture Alpha Blended");
		MeshRd.GetComponent<Renderer>().enabled = false;
		
		string url = "file://" + Application.persistentDataPath + "/Other/LoginBonusEx.unity3d";
		// LoadFromCacheOrDownload needs the cache system to be ready, so this waits frame by
		// frame.
		while(!Caching.ready){ yield return null; }
		
		WWW www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url, 1) : new WWW(url);
		yield return www;
		
		// On error the texture is cleared, and the renderer below is enabled only if a texture was
		// actually assigned.
		if (!string.IsNullOrEmpty(www.error))
		{
			MeshRd.material.mainTexture = null;
		}
		else
		{
			if (www.assetBundle != null)
			{
				if (www.assetBundle.mainAsset != null)
				{
					MeshRd.material.mainTexture = www.assetBundle.mainAsset as Texture;
				}
				// Unload(false) frees the bundle but keeps the texture that was taken from it.
				www.assetBundle.Unload(false);
			}
		}
		MeshRd.GetComponent<Renderer>().enabled = (MeshRd.material.mainTexture != null);


		// With these fixed values, the check i < StampCount is false for every day, so all stamps
		// start hidden. TodayStamp then becomes true, and CurStamp is day 1's stamp whenever at
		// least two days exist.
		int StampCountLast = 0;
		int StampCount = 1 ;
		// Gifts are read at indexes 1 through totalDay, so the gift array is treated as 1-based.
		for (int i = 1; i <= AS_LoginGiftTable.Instance.loginGift.totalDay; i ++)
		{
			GameObject go  = Instantiate(DummySlot) as GameObject;
			go.transform.parent = DummySlot.transform.parent;
			// Slots form a 7-column grid spaced 140 units apart. For example, day 9 lands in
			// column 1 (x = 140) and row 1 (y = -140).
			go.transform.localPosition = new Vector3(((i - 1) % 7) * 140.0f, -140.0f * ((i - 1) / 7), DummySlot.transform.localPosition.z);
			go.SetActive(true);

			tk2dTextMesh Num = go.transform.Find("Number").GetComponent<tk2dTextMesh> ();
			Num.text = i.ToString ();

			// リソース
			GameObject rec = DummyResource[(int)AS_LoginGiftTable.Instance.loginGift.gift[ i ].type];
			GameObject go2  = Instantiate(rec) as GameObject;
			go2.name = rec.name;
			go2.SetActive(true);
			go2.transform.parent = go.transform;
			go2.transform.localPosition = rec.transform.localPosition;
			if(AS_LoginGiftTable.Instance.loginGift.gift[ i ].type == AS_LoginGiftType.Character){
				tk2dSpriteFromTexture sft = go2.transform.Find("Icon").GetComponent<tk2dSpriteFromTexture>();
				MeshRenderer MeshIcon = go2.transform.Find("Icon").GetComponent<MeshRenderer>();
				
				MeshIcon.GetComponent<Renderer>().material.shader = Shader.Find ("Mobile/Particles/Alpha Blended");
				
				int charID = AS_LoginGiftTable.Instance.loginGift.gift[ i ].number;
				AssetsBundleObj loader = AS_AssetsBundleManageClass.instance.LoadIconResolvingAlias(charID);
				// The build pauses here until each character icon has loaded, so many character
				// days delay the popup.
				while(!loader.Loaded) { yield return null; }
				MeshIcon.material.mainTexture = loader.texture;
				MeshIcon.GetComponent<Renderer>().enabled = (loader.texture != null);
				AS_CharacterDefine def = AS_CharacterTable.Instance.GetCharDefine( AS_LoginGiftTable.Instance.loginGift.gift[ i ].number );
				go2 .transform.Find("element").GetComponent<tk2dSprite>().SetSprite( AS_Define.ParseElement( def.element1, def.spCard ) );
				
			}
			if(AS_LoginGiftTable.Instance.loginGift.gift[ i ].type == AS_LoginGiftType.Item){
				AS_ItemDefine itemDefine = AS_ItemDataDefine.GetInstance().Find( AS_LoginGiftTable.Instance.loginGift.gift[ i ].number );
				// The icon object is shown even when the item definition is missing; only the
				// sprite assignment needs the definition.
				go2.transform.Find ("Icon/Icon").gameObject.SetActive(true);
				if (itemDefine != null)
				{
					go2.transform.Find("Icon/Icon").GetComponent<MS_SlotIconClass>().SetItemIcon(itemDefine .icon);
				}
				
			} 
			GameObject Stamp = go.transform.Find("Stamp").gameObject;
			Stamp.SetActive(i < StampCount);
			
			StampList.Add(go);
		}
		TodayStamp = (StampCount != StampCountLast);
		
		if (TodayStamp && StampCount - 1 >= 0 && StampCount < StampList.Count)
		{
			CurStamp = StampList[StampCount - 1].transform.Find("Stamp").gameObject;
			CurStamp.SetActive(false);
		}
		else
		{
			CurStamp = null;
		}

		Button.SetActive(false);
		LoginBonusLayer.transform.localPosition -= new Vector3(0.0f, 10000.0f, 0.0f);
		LoginBonusFadeInOut.ScaleEffect(0.2f, 1.1f, 2.0f, true);

		StartCoroutine(StartEffect());
	}
	
	public void Hide()
	{
		LoginBonusLayer.SetActive(false);
		DestroyUI();
	}
	
	public void OkButtonClick()
	{
		if (Button.activeSelf)
		{
			Hide();
		}
	}
	
	private IEnumerator StartEffect()
	{
		// Input stays disabled until the scale-in finishes, so the popup cannot be clicked
		// mid-animation.
		if (tk2dUIManager.Instance != null)
		{
			tk2dUIManager.Instance.InputEnabled = false;
		}
		
		while (! LoginBonusFadeInOut.IsScaleEnd())
		{
			yield return null;
		}
		
		if (tk2dUIManager.Instance != null)
		{
			tk2dUIManager.Instance.InputEnabled = true;
		}
		
		yield return new WaitForSeconds(1.0f);
		if (CurStamp != null)
		{
			CurStamp.SetActive(true);
			CurStamp.transform.localScale = new Vector3(8.0f, 8.0f, 1.0f);
            CurStamp.transform.localPosition = new Vector3(0.0f, 0.0f, -4.0f);
		}

		yield return null;
		
		float elapsedTime = 0.0f;
		if (CurStamp != null)
		{
			Vector3 _s = CurStamp.transform.localScale;
			while (TodayStamp)
			{
				// t equals elapsed/0.5 × π/2, which reaches 1 after about 0.318 s. For example, at
				// elapsed 0.159 t is 0.5 and the scale is 4.5. Lerp clamps t, so x reaches exactly
				// 1 and the loop breaks.
				_s.x = Mathf.Lerp( 8.0f, 1.0f, elapsedTime / 0.5f * (Mathf.PI / 2.0f) );
				if (_s.x <= 1.0f)
				{
					break;
				}
				_s.y = _s.x;
				CurStamp.transform.localScale = _s;
				elapsedTime += Time.deltaTime;
				yield return null;
			}
			
			TodayStamp = false;
			
			// After the loop the stamp is snapped to normal scale and pushed back to z -2, behind
			// the effect placed at -3.
			CurStamp.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            CurStamp.transform.localPosition = new Vector3(0.0f, 0.0f, -2.0f);
			
			// The shared StampEffect object is reparented onto the stamped slot so its particles
			// and sound play at that day.
			GameObject SE = LoginBonusLayer.transform.Find("StampEffect").gameObject;
			if(SE){
				SE.transform.parent = CurStamp.transform.parent;
				SE.transform.localPosition = new Vector3(0.0f, 0.0f,-3.0f);
				SE.GetComponent<ParticleSystem>().Play();
				SE.GetComponent<AudioSource>().Play();
			}
		}

		TodayStamp = false;
		yield return new WaitForSeconds(0.75f);
	
		// The button becomes active only at the end of the sequence, and OkButtonClick ignores
		// clicks until then.
		Button.SetActive(true);
	}
}
