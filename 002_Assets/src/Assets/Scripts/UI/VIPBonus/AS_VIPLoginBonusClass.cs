/*
 * Lays out a grid of login-bonus day slots, one per day, each with an icon chosen by the gift's
 * type and a count label. CreateUI clones the prefab under the main UI anchor and leaves it
 * inactive, so Start, and with it BuildList, runs only once Show activates the object. Awake
 * registers the static instance and caches the hidden slot and icon templates that BuildList
 * copies. A character icon's bundle load is awaited inside the build loop, so later slots appear
 * only after it finishes, while ticket images load in their own coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_VIPLoginBonusClass : MonoBehaviour 
{
	public static AS_VIPLoginBonusClass instance;

	GameObject DummySlot;
	GameObject[] DummyResource;

	List<GameObject> StampList = new List<GameObject>();

	bool isLoadItem = true;
	
	void Awake()
	{
		instance = this;
		DummySlot = gameObject.transform.Find("BonusList/Dummy").gameObject;
		Transform ResourceLocation = gameObject.transform.Find("BonusList/DummyResource");
		// Position in this array must match the integer value of AS_LoginGiftType, because
		// BuildList indexes it with the cast type; a type whose value is 1 takes the "Money"
		// template.
		string[] Rec = {"Special","Money","FriendPoint","MagicStone","Char","Item","Ticket","Stamina","Continue","TicketEx","Special","Quest","Special"};
		
		DummyResource = new GameObject[Rec.Length];
		for(int i = 0 ; i < DummyResource.Length ; ++i)
		{
			// Every name needs a matching child under DummyResource, or this line throws.
			DummyResource[i] = ResourceLocation.transform.Find(Rec[i]).gameObject;
		}
	}
	
	void Start()
	{
		StartCoroutine(BuildList());
	}
	
	public static void CreateUI()
	{
		// Only one popup exists at a time; calling this while one is live does nothing.
		if(instance == null) {
			GameObject rec = Resources.Load("UIPrefabs/VIPBonusLayer", typeof(GameObject)) as GameObject;
			GameObject go = (GameObject)GameObject.Instantiate(rec);
			go.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			// Setting the parent keeps the world position, so the prefab's local position is
			// copied back afterwards.
			go.transform.localPosition = rec.transform.localPosition;
			go.SetActive(false);
		}
	}
	
	public static void DestroyUI()
	{
		if(instance != null) {
			GameObject.Destroy(instance.gameObject);
			instance = null;
		}
	}
	
	void OnDestroy()
	{
		// Clearing the reference here lets CreateUI build a new popup even when the object was
		// destroyed by something other than DestroyUI.
		instance = null;
	}
	
	public void Show()
	{
		gameObject.SetActive(true);
		this.GetComponent<UIFadeInOut>().ScaleEffect(0.2f,false);
	}

	public void BGButtonClick()
	{
		DestroyUI();
	}
	
	IEnumerator BuildList()
	{
		
		// Days run from 1 to totalDay inclusive and gift is indexed by the day number itself, so
		// gift needs an entry at every index up to totalDay.
		for(int i = 1 ; i <= AS_LoginGiftTable.Instance.loginGift.totalDay ; ++ i)
		{
			GameObject go = GameObject.Instantiate(DummySlot) as GameObject;
			go.transform.parent = DummySlot.transform.parent;
			go.transform.localScale = DummySlot.transform.localScale;
			// Six slots per row, 135 apart across and 125 apart down; day 8 gives (7%6, 7/6) = (1,
			// 1), so it sits one column right and one row below the template.
			go.transform.localPosition = DummySlot.transform.localPosition + new Vector3((i-1)%6*135,-125*((i-1)/6),DummySlot.transform.localPosition.z);
			go.SetActive(true);
			go.transform.Find("Number").GetComponent<tk2dTextMesh>().text = i.ToString();
			
			GameObject rec = DummyResource[(int)AS_LoginGiftTable.Instance.loginGift.gift[i].type];
			GameObject Icon = GameObject.Instantiate(rec) as GameObject;
			Icon.name = rec.name;
			Icon.SetActive(true);
			Icon.transform.parent = go.transform;
			Icon.transform.localScale = rec.transform.localScale;
			Icon.transform.localPosition = rec.transform.localPosition;
			
			if(AS_LoginGiftTable.Instance.loginGift.gift[i].type == AS_LoginGiftType.Char)
			{
				go.transform.Find("Count").GetComponent<tk2dTextMesh>().text = AS_LoginGiftTable.Instance.loginGift.gift[i].count.ToString();
				
				MeshRenderer MeshIcon = Icon.transform.Find("Icon").GetComponent<MeshRenderer>();
				MeshIcon.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
				int charID = AS_LoginGiftTable.Instance.loginGift.gift[i].number;
				AssetsBundleObj obj = AS_AssetsBundleManageClass.instance.LoadIconResolvingAlias(charID);
				// The wait sits inside the day loop, so no further slot is built until this
				// character's icon has finished loading.
				while(!obj.Loaded)
				{
					yield return null;
				}
				MeshIcon.material.mainTexture = obj.texture;
				
				// The icon stays hidden when the bundle gave no texture.
				MeshIcon.GetComponent<Renderer>().enabled = (obj.texture != null);
				
				AS_CharacterDefine def = AS_CharacterTable.Instance.GetCharDefine(charID);
				Icon.transform.Find("element").GetComponent<tk2dSprite>().SetSprite(AS_Define.ParseElement(def.element1,def.spCard));
			}
			else if(AS_LoginGiftTable.Instance.loginGift.gift[i].type == AS_LoginGiftType.Item)
			{
				go.transform.Find("Count").GetComponent<tk2dTextMesh>().text = AS_LoginGiftTable.Instance.loginGift.gift[i].count.ToString();
				
				Icon.transform.Find("Icon").gameObject.SetActive(true);
				AS_ItemDefine def = AS_ItemDataDefine.GetInstance().Find(AS_LoginGiftTable.Instance.loginGift.gift[i].number);
				
				// With no definition found, the icon keeps whatever the template shows.
				if(def != null)
				{
					Icon.transform.Find("Icon/Icon").GetComponent<MS_SlotIconClass>().SetItemIcon(def.icon, 0);
				}
			}
			else if(AS_LoginGiftTable.Instance.loginGift.gift[i].type == AS_LoginGiftType.TicketEx)
			{
				// Started as a separate coroutine, so loading the ticket image does not hold up
				// the remaining slots.
				StartCoroutine(LoadTicket(Icon.GetComponent<MeshRenderer>(), AS_LoginGiftTable.Instance.loginGift.gift[i].number));
			}
			
			// Char and Item set Count above; FriendPoint and Money keep the template's text; every
			// other type shows count for TicketEx and number otherwise.
			if(AS_LoginGiftTable.Instance.loginGift.gift[i].type != AS_LoginGiftType.FriendPoint && 
			   AS_LoginGiftTable.Instance.loginGift.gift[i].type != AS_LoginGiftType.Item      &&
			   AS_LoginGiftTable.Instance.loginGift.gift[i].type != AS_LoginGiftType.Money     &&
			   AS_LoginGiftTable.Instance.loginGift.gift[i].type != AS_LoginGiftType.Char      )
			{
				go.transform.Find("Count").GetComponent<tk2dTextMesh>().text = (AS_LoginGiftTable.Instance.loginGift.gift[i].type == AS_LoginGiftType.TicketEx ? AS_LoginGiftTable.Instance.loginGift.gift[i].count : AS_LoginGiftTable.Instance.loginGift.gift[i].number).ToString();
			}
			StampList.Add(go);
		}
	}
	
	IEnumerator LoadTicket(MeshRenderer mesh ,int id)
	{
		mesh.gameObject.SetActive(true);
		// The renderer stays hidden until the image is known, so the template texture is not shown
		// meanwhile.
		mesh.GetComponent<Renderer>().enabled = false;
		
		mesh.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
		
		string url = "file://" + Application.persistentDataPath + "/Other/Ticket"+id+".unity3d";
		while (!Caching.ready) {
			yield return null;
		}
		
		WWW wwwTicket = new WWW(url);
		yield return wwwTicket;
		
		// On a read error the texture is cleared, which keeps the renderer hidden at the end.
		if(!string.IsNullOrEmpty(wwwTicket.error)) {
			AS_Log.Log("Error or time out : "+wwwTicket.error);
			mesh.material.mainTexture = null;
		}
		else
		{
			if (wwwTicket.assetBundle != null)
			{
				if(wwwTicket.assetBundle.mainAsset != null)
				{
					mesh.material.mainTexture = (Texture)wwwTicket.assetBundle.mainAsset;
				}
				// Unload(false) frees the bundle but leaves the texture already assigned to the
				// material in use.
				wwwTicket.assetBundle.Unload(false);
			}
		}

		wwwTicket.Dispose();
		wwwTicket = null;
		
		mesh.GetComponent<Renderer>().enabled = (mesh.material.mainTexture != null);
		
	}
}
