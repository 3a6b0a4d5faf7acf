/*
 * Shows a monthly login-bonus calendar. CreateUI puts an inactive copy of the layer prefab under
 * the main UI anchor, and Awake registers the singleton and finds its child objects. Show moves
 * the layer 10000 units up and runs coShow, which builds one slot per day from the gift table and
 * stamps the days already logged. coShow then moves the layer back and starts StartEffect, which
 * blocks input during the scale-in, animates today's stamp through the shared CurStamp and
 * TodayStamp fields, and writes the NPC message. The OK button is enabled only at the end, so
 * OkButtonClick can hide and destroy the layer only after this sequence.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_LoginBonusClass : MonoBehaviour
{
	/// <summary>
	/// Root of the calendar UI. Every child lookup is a path under it, and DestroyUI destroys this
	/// object.
	/// </summary>
	public GameObject LoginBonusLayer;

	private UIFadeInOut LoginBonusFadeInOut;

	/// <summary>
	/// OK button. It stays inactive until StartEffect finishes, and OkButtonClick checks its active
	/// state.
	/// </summary>
	private GameObject Button;
	/// <summary>
	/// Inactive template slot that is cloned once per day of the month.
	/// </summary>
	private GameObject DummySlot;
	/// <summary>
	/// Icon templates indexed by the numeric gift type, so position i in the name table below picks
	/// the template for type value i.
	/// </summary>
	private GameObject[] DummyResource;
	/// <summary>
	/// Created day slots in order; day i sits at index i - 1.
	/// </summary>
	private List<GameObject> StampList = new List<GameObject>();

	/// <summary>
	/// Stamp object of today's slot, or null when there is nothing new to animate.
	/// </summary>
	private GameObject CurStamp = null;
	private bool TodayStamp = false;

	private bool isLoadItem = true;
	private tk2dSpriteCollectionData CollectionData;
	
	public static AS_LoginBonusClass instance;
	
	void Awake()
	{
		instance = this;
		LoginBonusFadeInOut = LoginBonusLayer.GetComponent<UIFadeInOut>();

		Button       = LoginBonusLayer.transform.Find("OKButton").gameObject;
		DummySlot    = LoginBonusLayer.transform.Find("Stamp/Dummy").gameObject;

		Transform DummyRoot = LoginBonusLayer.transform.Find("Stamp/DummyResource");

		// "Special" appears at three positions, so those three gift type values share one
		// template.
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
			"TicketEx",
			"Special",
			"Quest",
			"Special",
		};

		DummyResource = new GameObject[_names.Length];
		for (int i = 0; i < DummyResource.Length; i ++)
		{
			DummyResource[i] = DummyRoot.transform.Find(_names[i]).gameObject;
		}

		TextMesh tm = LoginBonusLayer.transform.Find("NPC/Text").GetComponent<TextMesh>();

		// Japanese text gets a smaller font and tighter spacing, and wraps at 12 instead of 11.
		if (AS_ProjectSetting.Instance.localization == AS_Localization.JP)
		{
			tm.characterSize = 10.0f;
			tm.lineSpacing = 0.9f;
			tm.text = StringCommand.LimitMultiLine( ST.sys(1208), 12 );
		}
		else
		{
			tm.text = StringCommand.LimitMultiLine( ST.sys(1208), 11 );
		}
	}

	void Start()
	{
		StartCoroutine(LoadCollectionData());
	}

	IEnumerator LoadCollectionData()
	{
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(LoginBonusLayer, AS_Define.GetLocalizationPath()+"/UI/LoginBonusTextSpriteCollection");
		// Polls the loader once per frame, then copies Data before Reset clears the loader.
		while (!loader.Loaded) { yield return null; }
		CollectionData = loader.Data;
		loader.Reset();

		// If the collection failed to load, the title and month sprites keep their prefab
		// appearance.
		if (CollectionData != null)
		{
			AS_EditorSetSprite.SetSprite( LoginBonusLayer, "BGFrame/Text", CollectionData, "title_dailybonus" );
			AS_EditorSetSprite.SetSprite( LoginBonusLayer, "MonText/Text", CollectionData, "text_month" );
		}
	}
	
	void OnDestroy()
	{
		instance = null;
	}
	
	/// <summary>
	/// Does nothing while an instance exists. Assigning parent keeps the world position, so the
	/// prefab's local position is reapplied afterwards.
	/// </summary>
	public static void CreateUI()
	{
		if (instance == null)
		{
			GameObject prefab = Resources.Load("UIPrefabs/LoginBonusLayer", typeof(GameObject)) as GameObject;
			GameObject go = Instantiate (prefab) as GameObject;
			go.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			go.transform.localPosition = prefab.transform.localPosition;
			go.SetActive(false);
		}
	}
	
	/// <summary>
	/// Clears instance here as well as in OnDestroy, so CreateUI can run again in the same frame.
	/// </summary>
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
		// Lifts the layer out of view while coShow builds slots. coShow subtracts the same offset,
		// so a layer at y = 0 goes to 10000 and comes back to 0.
		LoginBonusLayer.transform.localPosition += new Vector3(0.0f, 10000.0f, 0.0f);
		StartCoroutine(coShow());
	}
	
	IEnumerator coShow()
	{
		int StampCountLast = AS_GlobalData.Instance.monthLoginCount;
		int StampCount = AS_GlobalData.Instance.newMonthLoginCount;
		// Stores the new count before anything is built, so a later Show finds both counts equal
		// and plays no stamp animation.
		AS_GlobalData.Instance.monthLoginCount = AS_GlobalData.Instance.newMonthLoginCount;

		// 月
		if (AS_ProjectSetting.Instance.localization == AS_Localization.JP)
		{
			LoginBonusLayer.transform.Find ("MonText/Text").gameObject.SetActive (false);
			// Index 0 is empty, so month values 1 to 12 index their names directly.
			string[] monthstring = {
				"",
				"  January",
				"  February",
				"  March",
				"  April",
				"  May",
				"  June",
				"  July",
				"  August",
				"  September",
				"  October",
				"  November",
				"  December",
			};
			
			LoginBonusLayer.transform.Find ("MonText").GetComponent<tk2dTextMesh> ().text = monthstring [AS_LoginGiftTable.Instance.loginGift.month];
		}
		else
		{
			LoginBonusLayer.transform.Find ("MonText").GetComponent<tk2dTextMesh> ().text = AS_LoginGiftTable.Instance.loginGift.month.ToString();
		}

		// Gift entries are read at indices 1 to totalDay, so the gift array needs totalDay + 1
		// entries. Slots form a 7-column grid 140 units apart: day 9 gives column (8 % 7) = 1 at x
		// = 140 and row 8 / 7 = 1 at y = -140.
		for (int i = 1; i <= AS_LoginGiftTable.Instance.loginGift.totalDay; i ++)
		{
			GameObject go  = Instantiate(DummySlot) as GameObject;
			go.transform.parent = DummySlot.transform.parent;
			go.transform.localPosition = new Vector3(((i - 1) % 7) * 140.0f, -140.0f * ((i - 1) / 7), DummySlot.transform.localPosition.z);
			go.SetActive(true);

			go.transform.Find("Number").GetComponent<tk2dTextMesh> ().text = i.ToString() ;

			// リソース
			GameObject rec = DummyResource[(int)AS_LoginGiftTable.Instance.loginGift.gift[ i ].type];
			GameObject go2  = Instantiate(rec) as GameObject;
			go2.name = rec.name;
			go2.SetActive(true);
			go2.transform.parent = go.transform;
			go2.transform.localScale = rec.transform.localScale;
			go2.transform.localPosition = rec.transform.localPosition;
			if(AS_LoginGiftTable.Instance.loginGift.gift[ i ].type == AS_LoginGiftType.Character){
				go.transform.Find ("Count").GetComponent<tk2dTextMesh> ().text = AS_LoginGiftTable.Instance.loginGift.gift[ i ].count.ToString() ;
				
				MeshRenderer MeshIcon = go2.transform.Find("Icon").GetComponent<MeshRenderer>();

				// Sets the shader before the texture arrives, and the renderer stays as it is
				// until the load result is known.
				MeshIcon.GetComponent<Renderer>().material.shader = Shader.Find ("Mobile/Particles/Alpha Blended");

				int charID = AS_LoginGiftTable.Instance.loginGift.gift[ i ].number;
				AssetsBundleObj loader = AS_AssetsBundleManageClass.instance.LoadIconResolvingAlias(charID);
				
				// Waiting here stalls the whole coShow, so the layer stays lifted until every
				// character icon has loaded.
				while(!loader.Loaded) { yield return null; }
				MeshIcon.material.mainTexture = loader.texture;
				MeshIcon.GetComponent<Renderer>().enabled = (loader.texture != null);


				AS_CharacterDefine def = AS_CharacterTable.Instance.GetCharDefine( AS_LoginGiftTable.Instance.loginGift.gift[ i ].number );
				go2 .transform.Find("element").GetComponent<tk2dSprite>().SetSprite( AS_Define.ParseElement( def.element1, def.spCard ) );
			} else if(AS_LoginGiftTable.Instance.loginGift.gift[ i ].type == AS_LoginGiftType.Item){
				go.transform.Find ("Count").GetComponent<tk2dTextMesh> ().text = AS_LoginGiftTable.Instance.loginGift.gift[ i ].count.ToString() ;
				
				go2.transform.Find ("Icon/Icon").gameObject.SetActive(true);
				AS_ItemDefine itemDefine = AS_ItemDataDefine.GetInstance().Find( AS_LoginGiftTable.Instance.loginGift.gift[ i ].number );
				if (itemDefine != null)
				{
					go2.transform.Find("Icon/Icon").GetComponent<MS_SlotIconClass>().SetItemIcon(itemDefine .icon);
				}


			} else if(AS_LoginGiftTable.Instance.loginGift.gift[ i ].type == AS_LoginGiftType.TicketEx){
				// 回復チケット
				StartCoroutine(LoadTicket(go2.GetComponent<MeshRenderer>( ), AS_LoginGiftTable.Instance.loginGift.gift[ i ].number));

			}
			// Character and Item already set Count above, and Friend and BasilCoin show no count.
			// Every other type shows its number, except TicketEx, which shows its count.
			if( AS_LoginGiftTable.Instance.loginGift.gift[ i ].type != AS_LoginGiftType.Friend &&
			    AS_LoginGiftTable.Instance.loginGift.gift[ i ].type != AS_LoginGiftType.Item &&
			    AS_LoginGiftTable.Instance.loginGift.gift[ i ].type != AS_LoginGiftType.BasilCoin &&
			    AS_LoginGiftTable.Instance.loginGift.gift[ i ].type != AS_LoginGiftType.Character ) {
				go.transform.Find ("Count").GetComponent<tk2dTextMesh> ().text = ( AS_LoginGiftTable.Instance.loginGift.gift[ i ].type == AS_LoginGiftType.TicketEx ? AS_LoginGiftTable.Instance.loginGift.gift[ i ].count : AS_LoginGiftTable.Instance.loginGift.gift[ i ].number ).ToString() ;
			}
			GameObject Stamp = go.transform.Find("Stamp").gameObject;
			// Stamps every day up to and including the new login count.
			Stamp.SetActive(i <= StampCount);
			
			StampList.Add(go);
		}

		TodayStamp = (StampCount != StampCountLast);

		// StampCount must lie between 1 and the slot count. Today's stamp is hidden so StartEffect
		// can drop it in later.
		if (TodayStamp && StampCount - 1 >= 0 && StampCount <= StampList.Count)
		{
			CurStamp = StampList[StampCount - 1].transform.Find("Stamp").gameObject;
			CurStamp.SetActive(false);
		}
		else
		{
			CurStamp = null;
		}

		Button.SetActive(false);
		// Restores the position offset added in Show, now that all slots exist.
		LoginBonusLayer.transform.localPosition -= new Vector3(0.0f, 10000.0f, 0.0f);
		LoginBonusFadeInOut.ScaleEffect(0.3f, 1.1f, 4.0f, true);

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
		if (tk2dUIManager.Instance != null)
		{
			tk2dUIManager.Instance.InputEnabled = false;
		}

		// Keeps tk2d UI input off until the scale-in effect reports that it is finished.
		while (! LoginBonusFadeInOut.IsScaleEnd())
		{
			yield return null;
		}

		if (tk2dUIManager.Instance != null)
		{
			tk2dUIManager.Instance.InputEnabled = true;
		}

		if (CurStamp != null)
		{
			yield return new WaitForSeconds(1.0f);
			CurStamp.SetActive(true);
			// Starts today's stamp eight times its size in front of the slot, and the loop below
			// shrinks it back.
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
				// t = elapsed / 0.5 * pi/2, and Lerp clamps t at 1, so the scale reaches 1 after
				// about 0.318 s. For example, elapsed 0.1 gives t ≈ 0.314 and x ≈ 8 - 7 * 0.314 ≈
				// 5.8.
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

			// Snaps to the exact final scale, because the loop exits before it writes a value of
			// 1.
			CurStamp.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			CurStamp.transform.localPosition = new Vector3(0.0f, 0.0f, -4.0f);
			
			GameObject SE = LoginBonusLayer.transform.Find("StampEffect").gameObject;
			if(SE){
				// Moves the effect under today's slot so the particles play over the stamp.
				SE.transform.parent = CurStamp.transform.parent;
				SE.transform.localPosition = new Vector3(0.0f, 0.0f,-3.0f);
				SE.GetComponent<ParticleSystem>().Play();
				SE.GetComponent<AudioSource>().Play();
			}

			yield return new WaitForSeconds(0.75f);
		}

		TodayStamp = false;

		GameObject NPC = LoginBonusLayer.transform.Find("NPC/Text").gameObject;
		if(NPC){
			// monthLoginCount now holds the new count, and gift entries are indexed by day number,
			// so this selects today's gift.
			int ad = AS_GlobalData.Instance.monthLoginCount;
			if(ad < AS_LoginGiftTable.Instance.loginGift.gift.Length && AS_LoginGiftTable.Instance.loginGift.gift[ad] != null ){
				string txt = ST.sys (1201);
			    // Starts from the default message and replaces it with a type-specific line when
			    // the type is matched.
			    switch(AS_LoginGiftTable.Instance.loginGift.gift[ ad ].type){
				default:
					break;
	            case AS_LoginGiftType.Error:
					txt = ST.sys(1202);
                    AS_Log.Error("Invalid LoginGiftType encountered at " + ad);
                    break;
                case AS_LoginGiftType.BasilCoin:
					txt = ST.sys(1203) + "\n" + AS_LoginGiftTable.Instance.loginGift.gift[ ad ].number + "G！" ;
					break;
                case AS_LoginGiftType.Friend:
					txt = ST.sys(1203) + "\n" + string.Format(ST.sys(1204), AS_LoginGiftTable.Instance.loginGift.gift[ ad ].number) ;
					break;
                case AS_LoginGiftType.Glasstal:
					txt = ST.sys(1203) + "\n" + string.Format(ST.sys(1205), AS_LoginGiftTable.Instance.loginGift.gift[ ad ].number);
					break;
                case AS_LoginGiftType.Character:
					txt = ST.sys(1203) + "\n" + string.Format(ST.sys(1206), ST.s(AS_LoginGiftTable.Instance.loginGift.gift[ ad ].number + 600000));
					break;
                case AS_LoginGiftType.Item:
					txt = ST.sys(1203) + "\n" + string.Format(ST.sys(1207), ST.s(AS_LoginGiftTable.Instance.loginGift.gift[ ad ].number + 100000),AS_LoginGiftTable.Instance.loginGift.gift[ ad ].count) ;
					break;
                case AS_LoginGiftType.Ticket:
					txt = ST.sys(1203) + "\n" + string.Format(ST.sys(1014), AS_LoginGiftTable.Instance.loginGift.gift[ ad ].number);
					break;
                case AS_LoginGiftType.AddTime:
					txt = ST.sys(1203) + "\n" + string.Format(ST.sys(1012), AS_LoginGiftTable.Instance.loginGift.gift[ ad ].number);
					break;
                case AS_LoginGiftType.ContinueUse:
					txt = ST.sys(1203) + "\n" + string.Format(ST.sys(1013), AS_LoginGiftTable.Instance.loginGift.gift[ ad ].number);
					break;
                case AS_LoginGiftType.TicketEx:
					txt = ST.sys(1203) + "\n" + ST.s(1900000 + AS_LoginGiftTable.Instance.loginGift.gift[ ad ].number) +" x"+  AS_LoginGiftTable.Instance.loginGift.gift[ ad ].count;
					break;
                case AS_LoginGiftType.ServantCoin:
					txt = ST.sys(1203) + "\n" + string.Format(ST.sys(1030), AS_LoginGiftTable.Instance.loginGift.gift[ ad ].number);
					break;
				}
				// Wraps the final message at the same limit Awake uses for non-Japanese text.
				txt = StringCommand.LimitMultiLine( txt, 11 );
				NPC.GetComponent<TextMesh>().text = txt;
			}
		}

		// Enabling the button last lets OkButtonClick close the layer only after the whole
		// sequence.
		Button.SetActive(true);
	}

	/// <summary>
	/// Loads a ticket image from a bundle file in persistent data and applies it to the given mesh.
	/// The renderer is hidden during the load and is shown only if a texture was set.
	/// </summary>
	IEnumerator LoadTicket(MeshRenderer mesh,int id){
		mesh.gameObject.SetActive(true);
		mesh.GetComponent<Renderer>().enabled = false;
		mesh.GetComponent<Renderer>().material.shader = Shader.Find ("Mobile/Particles/Alpha Blended");
		
		string url = "file://" + Application.persistentDataPath + "/Other/Ticket"+id+".unity3d";
		// Waits until the cache system reports ready before it starts the request.
		while(!Caching.ready){ yield return null; }
		
		WWW wwwTicket = new WWW(url);
		yield return wwwTicket;
		
		if (!string.IsNullOrEmpty(wwwTicket.error))
		{
			AS_Log.Log("Error or time out : "+wwwTicket.error);
			mesh.material.mainTexture = null;
		}
		else
		{
			if (wwwTicket.assetBundle != null)
			{
				if (wwwTicket.assetBundle.mainAsset != null)
				{
					mesh.material.mainTexture = wwwTicket.assetBundle.mainAsset as Texture;
				}
				// Unloading with false frees the bundle but keeps the already-loaded texture in
				// use.
				wwwTicket.assetBundle.Unload(false);
			}
		}
		
		wwwTicket.Dispose();
		wwwTicket = null;
		mesh.GetComponent<Renderer>().enabled = (mesh.material.mainTexture != null);
	}

}
