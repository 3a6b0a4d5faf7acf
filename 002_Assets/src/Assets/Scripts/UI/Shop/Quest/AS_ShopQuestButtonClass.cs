/*
 * Drives one quest entry in the shop. As a list row it shows a single quest or a quest group and
 * forwards clicks to AS_ShopQuestListClass; as the root of the group popup it lays out up to three
 * quest slots. SetInfo fills a single-quest row, SetInfo2 fills a group header row, and both start
 * LoadQuestIcon. Button2Click builds the group popup from the list singleton's QuestInfoList and
 * fills each slot through SetInfo. The click handlers read MainObject and ShopQuestInfo, which
 * only SetInfo or SetInfo2 assign, so one of those must run first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_ShopQuestButtonClass : MonoBehaviour
{
	/// <summary>
	/// Entry shown by this button; its ID is sent on purchase and its group selects the popup's
	/// members.
	/// </summary>
	public AS_ShopQuestInfo ShopQuestInfo;
	/// <summary>
	/// Object holding the AS_ShopQuestListClass that receives purchase clicks.
	/// </summary>
	GameObject MainObject;
	public tk2dSpriteCollectionData CollectionData;
	
	void Start()
	{
		StartCoroutine(LoadCollectionData());
	}
	
	/// <summary>
	/// Runs only on an object with a "Quest1" child, which is the group popup root; plain rows skip
	/// all of it.
	/// </summary>
	private IEnumerator LoadCollectionData()
	{
		if(transform.Find("Quest1")!=null)	// 任務網頁
		{
			AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(this.gameObject, AS_Define.GetLocalizationPath() + "/UI/CommonTextSpriteCollection", true);	// 單字圖
			while(!loader.Loaded) yield return null;
			if(loader.Data!=null)
			{
				AS_EditorSetSprite.SetSprite(this.gameObject, "CloseButton/ButtonGraphic/Text", loader.Data, "NO");
			}
			// The loader is reset once its sprite is applied. The coroutine then waits every frame
			// until the public CollectionData field is non-null, and sets no unit sprites before
			// that.
			loader.Reset();

			while(CollectionData == null)	yield return null;

			// The same three unit labels are set for each of the three slots, Quest1 to Quest3.
			AS_EditorSetSprite.SetSprite(this.gameObject, "Quest1/ButtonGraphic/TimeUnit", CollectionData, "text_hours");
			AS_EditorSetSprite.SetSprite(this.gameObject, "Quest1/ButtonGraphic/TurnUnit", CollectionData, "text_time");
			AS_EditorSetSprite.SetSprite(this.gameObject, "Quest1/ButtonGraphic/CountText" , CollectionData, "text_timeleft");
			
			AS_EditorSetSprite.SetSprite(this.gameObject, "Quest2/ButtonGraphic/TimeUnit", CollectionData, "text_hours");
			AS_EditorSetSprite.SetSprite(this.gameObject, "Quest2/ButtonGraphic/TurnUnit", CollectionData, "text_time");
			AS_EditorSetSprite.SetSprite(this.gameObject, "Quest2/ButtonGraphic/CountText" , CollectionData, "text_timeleft");
			
			AS_EditorSetSprite.SetSprite(this.gameObject, "Quest3/ButtonGraphic/TimeUnit", CollectionData, "text_hours");
			AS_EditorSetSprite.SetSprite(this.gameObject, "Quest3/ButtonGraphic/TurnUnit", CollectionData, "text_time");
			AS_EditorSetSprite.SetSprite(this.gameObject, "Quest3/ButtonGraphic/CountText" , CollectionData, "text_timeleft");
		}
	}

	public void SetInfo(AS_ShopQuestInfo data, GameObject mainObject)
	{
		ShopQuestInfo = data;
		MainObject = mainObject;
		
		Transform ButtonTransform = this.transform.Find("ButtonGraphic");
		
		// Name and its shadow NameShd get the same text; the string id is data.name offset by
		// 500000.
		TextMesh TextName = ButtonTransform.Find("Name").GetComponent<TextMesh>();
		string Name = ST.s(500000 + data.name);
		ButtonTransform.Find("NameShd").GetComponent<TextMesh>().text = Name;
		TextName.text = Name;

		// Font size per language; other localizations keep the prefab's size.
		switch(AS_ProjectSetting.Instance.localization){
		case AS_Localization.English:
			ButtonTransform.Find("Name").GetComponent<TextMesh>().characterSize = 12;
			ButtonTransform.Find("NameShd").GetComponent<TextMesh>().characterSize = 12;
			break;
		case AS_Localization.France:
			ButtonTransform.Find("Name").GetComponent<TextMesh>().characterSize = 10;
			ButtonTransform.Find("NameShd").GetComponent<TextMesh>().characterSize = 10;
			break;
		case AS_Localization.Taiwan:
			ButtonTransform.Find("Name").GetComponent<TextMesh>().characterSize = 12;
			ButtonTransform.Find("NameShd").GetComponent<TextMesh>().characterSize = 12;
			break;
		}

		// Exactly one unit label shows: TurnUnit for single-entry quests, TimeUnit otherwise.
		ButtonTransform.Find("TurnUnit").gameObject.SetActive(data.singleEnter);
		ButtonTransform.Find("TimeUnit").gameObject.SetActive(!data.singleEnter);
		// A price shows "-" when that currency cannot be used for this quest.
		ButtonTransform.Find("TextPrice").GetComponent<tk2dTextMesh>().text = (data.useStone)? (data.stonePrice).ToString() : "-";
		ButtonTransform.Find("IconTicket").gameObject.SetActive(data.useTicket);
		ButtonTransform.Find("TextTicket").gameObject.SetActive(data.useTicket);
		ButtonTransform.Find("TextTicket").GetComponent<tk2dTextMesh>().text = (data.useTicket)? (data.ticketPrice).ToString() : "-";
		ButtonTransform.Find("Des").GetComponent<TextMesh>().text = data.des;
		// Clicks are accepted only while purchases remain. Once count reaches countMax, the row is
		// also darkened to half brightness and its counter is turned red.
		this.GetComponent<BoxCollider>().enabled = (data.count < data.countMax);

		if(data.count >= data.countMax){
			ButtonTransform.GetComponent<tk2dSlicedSprite>().color *= new Color(0.5f,0.5f,0.5f,1);
			ButtonTransform.Find("TextCount").GetComponent<tk2dTextMesh>().color = new Color(1f,0.3f,0.3f,1);
		}

		// Shows remaining over maximum; for example, count 1 with countMax 3 gives "2 / 3".
		ButtonTransform.Find("TextCount").GetComponent<tk2dTextMesh>().text = (data.countMax - data.count) + " / " + data.countMax;
		
		StartCoroutine(LoadQuestIcon(data.icon));
	}
	
	/// <summary>
	/// Group header variant: only name, description and icon are filled, and the group name is used
	/// directly rather than as a string id.
	/// </summary>
	public void SetInfo2(AS_ShopQuestInfo data, GameObject mainObject)
	{
		ShopQuestInfo = data;
		MainObject = mainObject;
		
		Transform ButtonTransform = this.transform.Find("ButtonGraphic");
		
		TextMesh TextName = ButtonTransform.Find("Name").GetComponent<TextMesh>();
		string Name = data.groupName;
		ButtonTransform.Find("NameShd").GetComponent<TextMesh>().text = Name;
		TextName.text = Name;
		ButtonTransform.Find("Des").GetComponent<TextMesh>().text = data.des;
		
		StartCoroutine(LoadQuestIcon(data.icon));
	}	
	
	/// <summary>
	/// Hides the icon while loading and tries the asset bundle first, falling back to Resources
	/// "QuestIcon/QuestIcon_" plus the icon number. If neither source yields a texture, the icon
	/// stays hidden.
	/// </summary>
	private IEnumerator LoadQuestIcon(int icon)
	{
		Transform IconQuest = this.transform.Find("ButtonGraphic/Icon");
		MeshRenderer MeshIcon = IconQuest.GetComponent<MeshRenderer>();
		MeshIcon.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
		MeshIcon.GetComponent<Renderer>().enabled = false;
		AssetsBundleObj obj = AS_AssetsBundleManageClass.instance.LoadQuestIcon(icon, false);
		while (!obj.Loaded) { yield return null; }
		MeshIcon.material.mainTexture = obj.texture;
		
		if (MeshIcon.material.mainTexture == null)
		{
			MeshIcon.material.mainTexture = Resources.Load("QuestIcon/QuestIcon_" + icon, typeof(Texture)) as Texture;
		}
		if (MeshIcon.material.mainTexture != null)
		{
			MeshIcon.GetComponent<Renderer>().enabled = true;
			// The icon is scaled to its texture size times 1.7; for example, a 64x64 texture gives
			// a scale of 108.8 x 108.8.
			float ResX = MeshIcon.material.mainTexture.width * 1.7f;
			float ResY = MeshIcon.material.mainTexture.height * 1.7f;
			IconQuest.transform.localScale = new Vector3(ResX, ResY, 1);
		}
		
	}
	
	public void ButtonClick()
	{
		// Opens the list's confirm dialog for this entry's ID.
		MainObject.GetComponent<AS_ShopQuestListClass>().BuyQuestConfirm(ShopQuestInfo.ID);
	}

	/// <summary>
	/// Builds the group popup under the middle-center UI anchor and fills its slots with quests
	/// that share this entry's group.
	/// </summary>
	public void Button2Click()
	{
		GameObject QuestSeriesPrefab = Resources.Load("UIPrefabs/ShopQuestSeriesLayer", typeof(GameObject)) as GameObject;
		GameObject QuestSeriesObject = (GameObject)Instantiate(QuestSeriesPrefab);
		QuestSeriesObject.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
		QuestSeriesObject.transform.localPosition = QuestSeriesPrefab.transform.localPosition;
		QuestSeriesObject.name = "ShopQuestSeriesLayer";
		QuestSeriesObject.SetActive(true);
		QuestSeriesObject.GetComponent<UIFadeInOut>().ScaleEffect(0.2f, false);

		// The first pass counts the group's members to pick the background: BG for more than two,
		// BG2 for two or fewer.
		int i = 0;
		foreach(AS_ShopQuestInfo data in AS_ShopQuestListClass.instance.QuestInfoList)
		{
			if(data.group != ShopQuestInfo.group){
				continue;
			}
			i++;
		}
		QuestSeriesObject.transform.Find("BG").gameObject.SetActive(i>2);
		QuestSeriesObject.transform.Find("BG2").gameObject.SetActive(i<=2);
		QuestSeriesObject.transform.Find("BG/Text").GetComponent<TextMesh>().text = 
			QuestSeriesObject.transform.Find("BG2/Text").GetComponent<TextMesh>().text = ST.sys(1032);

		// Slots start at Quest2 for up to two members and at Quest1 otherwise. One member uses
		// Quest2, two use Quest2 and Quest3, and five fill Quest1 to Quest3, with the rest dropped
		// by the i>3 break.
		i = (i<=2)? 2 : 1;
		foreach(AS_ShopQuestInfo data in AS_ShopQuestListClass.instance.QuestInfoList)
		{
			if(data.group != ShopQuestInfo.group){
				continue;
			}
			if(i>3){
				break;
			}
			AS_ShopQuestButtonClass AppButton = QuestSeriesObject.transform.Find("Quest"+i).GetComponent<AS_ShopQuestButtonClass>();
			AppButton.gameObject.SetActive(true);
			// The list singleton becomes MainObject, so a slot's ButtonClick or Button3Click
			// reaches BuyQuestConfirm on the shop list.
			AppButton.SetInfo(data, AS_ShopQuestListClass.instance.gameObject);
			
			i++;
		}
	}
	
	/// <summary>
	/// Same as ButtonClick, then destroys the parent; for a slot found directly under the popup,
	/// that parent is the popup itself.
	/// </summary>
	public void Button3Click()
	{
		MainObject.GetComponent<AS_ShopQuestListClass>().BuyQuestConfirm(ShopQuestInfo.ID);
		Destroy(this.transform.parent.gameObject);
	}

	/// <summary>
	/// Destroys the object carrying this component; on the popup root, that closes the whole popup.
	/// </summary>
	public void CloseClick()
	{
		Destroy(this.gameObject);
	}

}
