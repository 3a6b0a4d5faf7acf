/*
 * Runs the popup shown when an airship device is upgraded. CreateUI instantiates the prefab under
 * the main UI anchor and leaves it inactive, and Awake stores the component in the static
 * instance. Show then activates the popup, sets the device icon and starts coEffect. coEffect
 * finds a party character, loads its battle model into CharAnchor, waits for the scale-in to end,
 * then reveals the effect layer, the rank-up label, the completion text and the close button in
 * timed steps. The close button calls DestroyUI, which destroys the popup and clears the instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_AirshipDeviceUpgradeEffectClass : MonoBehaviour
{
	public GameObject DeviceIcon;
	public GameObject EffectLayer;
	public GameObject CharAnchor;
	public GameObject UpEffect;
	public GameObject CompleteText;
	public GameObject CloseButton;

	//------------------------static member---------------------------
	public  static AS_AirshipDeviceUpgradeEffectClass instance;
	
	//------------------------unity event function---------------------------
	private void Awake()
	{
		// Registers this component as the popup that Show and DestroyUI reach through the static
		// field, and OnDestroy clears it again.
		instance = this;
	}

	// Use this for initialization
	private void  Start () {					
	    StartCoroutine(LoadCollectionData());
	}
	
	private IEnumerator LoadCollectionData()
	{
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(gameObject, AS_Define.GetLocalizationPath() + "/UI/CommonTextSpriteCollection", true);
		// The loader works asynchronously, so the coroutine polls its Loaded flag once per frame.
		while(!loader.Loaded)
			yield return null;
		
		tk2dSpriteCollectionData CollectionData = loader.Data;
		
		loader.Reset();
		
		if( CollectionData != null ) {
			// The close button's text sprite is set only when the localized collection loaded.
			AS_EditorSetSprite.SetSprite(gameObject, "CloseButton/ButtonGraphic/Text", CollectionData, "YES");
		}

	}
	
	void OnDestroy()
	{
		instance = null;
	}
	
	public  static void CreateUI()
	{
		GameObject prefab = Resources.Load("UIPrefabs/AirshipUpgradeEffectLayer" , typeof(GameObject))		as GameObject;
		GameObject temp   = (GameObject)Instantiate(prefab);
		
		temp.transform.parent    	   = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
		temp.transform.localPosition   = prefab.transform.localPosition;
		// The popup stays hidden until Show activates it, and Unity calls Start on that first
		// activation.
		temp.SetActive(false);
	}
	
	public  static void DestroyUI()
	{
		// Without a live popup this does nothing, so extra calls are harmless.
		if( instance!= null ) {
			Destroy(instance.gameObject);
			instance = null;
		}
	}
	
	//--------------------------------------------------------
	public void Show( int airshipDevice)
	{
		gameObject.SetActive(true);
		gameObject.GetComponent<UIFadeInOut>().ScaleEffect(0.2f , true);
		
		// The device number picks the material, so device 3 loads "Airship/airship_Device_3B".
		DeviceIcon.GetComponent<Renderer>().material = (Material)Resources.Load("Airship/airship_Device_" + airshipDevice + "B");
		
		// The text and close button stay hidden until coEffect ends, so the popup cannot be closed
		// mid-effect.
		CompleteText.SetActive(false);
		CloseButton.SetActive(false);
		
		StartCoroutine(coEffect());
	}
	
	private void CloseButtonClick()
	{
		DestroyUI();
	}

	//----------
	private IEnumerator coEffect()
	{
		AS_CharData data = null;
		
		Dictionary<int, List<int>> party = AS_GlobalData.Instance.airshipData.party;
		// Takes the first slot of each airship party entry and stops at the first nonzero UID that
		// resolves to a character.
		foreach(KeyValuePair<int, List<int>> pair in party) {
			if( pair.Value.Count > 0 && pair.Value[0] != 0 ) {
				data = AS_GlobalData.Instance.FindCharByUID( pair.Value[0] );
				if( data != null )
					break;
			}
		}
		
		// When no airship party member resolves, the slots of the first regular party are searched
		// for a UID above zero.
		if( data == null ) {
			AS_PartyData partyData = AS_GlobalData.Instance.partyData[0];
			for(int i=0;i<AS_Define.MAX_PARTY_SLOT;i++) {
				if( partyData.charUID[i] > 0 ) {
					data = AS_GlobalData.Instance.FindCharByUID( partyData.charUID[i] );
					if( data != null )
						break;
				}
			}
		}

		// If no character is found, no model is shown, but the timed effect still plays.
		if( data != null ) {
            int charId              = AS_CharacterTable.Instance.ResolveBattleCharAlias( data.ID );
			AS_AssetsBundleBattleCharLoaderClass bundleLoader = gameObject.GetComponent<AS_AssetsBundleBattleCharLoaderClass>();
			if(bundleLoader == null) {
				bundleLoader = gameObject.AddComponent<AS_AssetsBundleBattleCharLoaderClass>();
			}
			bundleLoader.Reset();
			bundleLoader.LoadAndResolvingAlias(data.ID);
			do {
				yield return null;
			} while (!bundleLoader.Loaded);
			
			GameObject go = bundleLoader.newChar;
			
			go.name = charId.ToString();
			go.SetActive(true);
			
			go.transform.parent                   = CharAnchor.transform;
			go.transform.localRotation            = new Quaternion(0,0,0,0);
			go.transform.localPosition            = new Vector3(0,0,0);
			go.transform.localScale               = new Vector3(30,30,0);
			go.GetComponent<SphereCollider>().enabled = false;
			go.GetComponent<CharacterBillboard>().Enable(false);
			
			bundleLoader.Reset();
		}
		
		
		// After the scale-in ends the timing is fixed: the effect layer appears 0.3 s later, and
		// the label, text and button appear 1.5 s after that.
		while(!gameObject.GetComponent<UIFadeInOut>().IsScaleEnd()) 
			yield return null;
		
		yield return new WaitForSeconds(0.3f);
		
		EffectLayer.SetActive(true);
		yield return new  WaitForSeconds(1.5f);
		
		UpEffect.SetActive(true);
		UpEffect.GetComponent<AS_RankUpLabel>().Show();
		
		CompleteText.SetActive(true);
		CloseButton.SetActive(true);

	}
	
	
}
