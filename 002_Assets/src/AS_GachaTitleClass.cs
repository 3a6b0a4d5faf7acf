/*
 * Builds and runs the gacha title carousel. BuildTitleIcon filters the global gacha list to the
 * entries open now, and LoadTitleButton places a touch button and an icon for each at 300-unit
 * steps. A tap or a drag release snaps TitleAnchor to index * -300. While a drag is held, Update
 * makes TitleAnchor follow the dragged button, and TitleDragScale enlarges and brightens the icons
 * nearest the centre. Changes of selection go to AS_GachaMainExClass and AS_GachaBannerClass on
 * the same GameObject, and waitTitleAnchor blocks UI input until the slide and the banner load
 * finish.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/**
 * ガチャメインUI.タイトルバー
 * 
 * */
public class AS_GachaTitleClass : MonoBehaviour
{
	public GameObject GachMainLayer;	///<ガチャメインのレイヤー
	private GameObject TitleBarLayer;	///<タイトル部
	private GameObject TitleAnchor;		///<タイトル部の移動アンカー
	private UIFadeInOut TitleAnchorFade;
	public float Step1BlackScreen = 0.5f;

	private GameObject ResourceDragButton;	///<ドラッグ選択用ボタン
	private GameObject ResourceGachaIcon;	///<ガチャアイコン

	private int TitleSelectIndex = 0;

	/// <summary>
	/// -1 means no drag is in progress; otherwise it is the index into both DragButtonList and
	/// TitleIconList.
	/// </summary>
	private int TitleDragIndex = -1;
	private List<GameObject> DragButtonList = new List<GameObject>();
	private List<GameObject> TitleIconList = new List<GameObject>();

	/// <summary>
	/// Holds the selected entry's type and starts at -1, so the first SelectGacha differs from it
	/// unless a type is -1.
	/// </summary>
	private int GachaID = -1;
	private int TitleLoadingCount = 0;
	private bool tutorial;

	private string DEFAULT_GACHA_RARE = "menu_bu_gacha1";
	private string DEFAULT_GACHA_FRIEND = "menu_bu_gacha2";

	void Awake()
	{
		TitleBarLayer = GachMainLayer.transform.Find("TitleBar").gameObject;
		TitleAnchor = TitleBarLayer.transform.Find("TitleAnchor").gameObject;
		TitleAnchorFade = TitleAnchor.GetComponent<UIFadeInOut>();
		ResourceDragButton = TitleBarLayer.transform.Find("DraggableButton").gameObject;
		ResourceGachaIcon = TitleBarLayer.transform.Find("GachaIcon").gameObject;

		// The localization suffix is appended once, and the results serve as Resources fallback
		// names in LoadTexture.
		DEFAULT_GACHA_RARE += AS_Define.GetLocalizationPath();
		DEFAULT_GACHA_FRIEND += AS_Define.GetLocalizationPath();
	}

	void Start() {
		tutorial = AS_TutorialClass.Gacha();
	}

	void Update() {
		if(TitleDragIndex > -1)
		{
			// Anchor x is set to button x minus icon x, so the dragged icon (anchor x + icon x)
			// stays under the finger.
			TitleAnchor.transform.localPosition = new Vector3(
				DragButtonList[TitleDragIndex].transform.localPosition.x - TitleIconList[TitleDragIndex].transform.localPosition.x,
				0f,0f);
		}

		TitleDragScale();
	}

	//ガチャビルボードのボタン生成
	public void BuildTitleIcon()
	{
		// Local time shifted by the server offset, so start and end times are compared on the
		// server's clock.
		DateTime Now = DateTime.Now - TimeSpan.FromSeconds(AS_GlobalData.Instance.serverTSOffset);
		DateTime StartTime;
		DateTime EndTime;

		// Drag buttons are destroyed, although LoadTitleButton still indexes into DragButtonList.
		// Icons are only hidden and are reused by index.
		for(int i=0; i<DragButtonList.Count; i++)
			Destroy(DragButtonList[i]);
		DragButtonList.Clear();

		for(int i=0; i<TitleIconList.Count; i++) {
			TitleIconList[i].SetActive(false);
		}

		int count = 0;
		for(int li=0; li < AS_GachaList.Instance.infoList.Count; li++)
		{
			AS_GachaInfo item = AS_GachaList.Instance.infoList[li];

			// During the gacha tutorial only entries of type 1 are listed.
			if (tutorial)
			{
				if (item.type != 1)
				{
					continue;
				}
			}

			if(!string.IsNullOrEmpty(item.startTime)) {
				// If the parse fails, StartTime is DateTime.MinValue and the entry is not skipped.
				DateTime.TryParseExact(item.startTime, 
				                       "d-M-yyyy H:m:s",
				                       null,
				                       System.Globalization.DateTimeStyles.None,
				                       out StartTime);

				if(Now < StartTime) continue;
			}

			if(!string.IsNullOrEmpty(item.endTime)) {
				// If the parse fails, EndTime is DateTime.MinValue, which is earlier than Now, so
				// the entry is skipped.
				DateTime.TryParseExact(item.endTime, 
				                       "d-M-yyyy H:m:s",
				                       null,
				                       System.Globalization.DateTimeStyles.None,
				                       out EndTime);

				if(EndTime < Now) continue;	//期限切れてたら次まわし
			}

			// A ticket gacha is hidden only when the player holds too few tickets and has no
			// selectable gift left to receive.
			if(item.exTicketCheck && item.exTicketID > 0) {
				if(AS_GlobalData.Instance.GetExGachaTicketData(item.exTicketID).count < item.exTicketCount
				//購入可能なものは出す
				&& item.selectableGiftGet - item.selectableGiftReceived <= 0){
					continue;
				}
			}
			
			// count, not li, is the index, so the shown entries sit in contiguous slots 0, 1, 2…
			LoadTitleButton(count, item);
			
			count ++;
		}

		TitleBarLayer.SetActive(true);

		for(int i=0; i<TitleIconList.Count; i++) {
			TitleIconList[i].GetComponent<AS_GachaTitleButton>().StartTime();
		}

		// The first listed entry is selected after each rebuild.
		if(DragButtonList.Count > 0)
			SelectGacha(0, DragButtonList[0].GetComponent<AS_GachaTitleButton>().GachaID);
	}

	private void LoadTitleButton(int index, AS_GachaInfo data)
	{
		GameObject bb;

		//タッチIF用ボタン
		if(index >= DragButtonList.Count) {
			bb = (GameObject)Instantiate(ResourceDragButton);
			DragButtonList.Add(bb);
		} else {
			bb = DragButtonList[index];
		}

		bb.transform.parent = ResourceDragButton.transform.parent;
		// Slot spacing is 300 units, so index 2 sits 600 to the right of the template. This
		// matches the -300 per index snap used for TitleAnchor.
		bb.transform.localPosition = ResourceDragButton.transform.localPosition
			+ new Vector3(300f * index, 0f,0f);
		bb.SetActive(true);

		AS_GachaTitleButton bc = bb.GetComponent<AS_GachaTitleButton>();
		bc.Index = index;
		// The button's GachaID is the entry's type, and this is the value passed on to the other
		// components.
		bc.GachaID = data.type;


		//ビルボードのアイコンボタン
		if(index >= TitleIconList.Count) {
			bb = (GameObject)Instantiate(ResourceGachaIcon);
			TitleIconList.Add(bb);
		} else {
			bb = TitleIconList[index];
		}
	
		bb.transform.parent = TitleAnchor.transform;
		bb.transform.localPosition = ResourceGachaIcon.transform.localPosition
			+ new Vector3(300f * index, 0f,0f);
		bb.SetActive(true);

		tk2dUITweenItem tweenitem = bb.GetComponent<tk2dUITweenItem>();
		// The icon's tween is driven by the separate touch button's tk2dUIItem, so pressing the
		// button animates the icon.
		tweenitem.uiItem = bc.GetComponent<tk2dUIItem>();

		MeshRenderer mesh;
		mesh = bb.transform.Find("Icon/Icon").GetComponent<MeshRenderer>();
		mesh.GetComponent<Renderer>().material.shader
			= Shader.Find("Unlit Texture Alpha Blended");
		// Entries using friend points fall back to DEFAULT_GACHA_RARE and the rest to
		// DEFAULT_GACHA_FRIEND. In the tutorial the latter pass an empty name, so only the
		// fallback loads.
		if(data.useFriendPoint)
			StartCoroutine(LoadTexture(data.buttonIcon, mesh, DEFAULT_GACHA_RARE));
		else
			StartCoroutine(LoadTexture((tutorial ? "" : data.buttonIcon), mesh, DEFAULT_GACHA_FRIEND));

		// Seconds is set on the icon's component, because StartTime runs the countdowns on
		// TitleIconList.
		bc = bb.GetComponent<AS_GachaTitleButton>();

		DateTime endTime;
		DateTime.TryParseExact(data.endTime, 
		                       "d-M-yyyy H:m:s",
		                       null,
		                       System.Globalization.DateTimeStyles.None,
		                       out endTime);
		  
		DateTime Now = DateTime.Now - TimeSpan.FromSeconds(AS_GlobalData.Instance.serverTSOffset);
		
		// An end time that is missing, unparsable or already past gives 0, and the countdown
		// object is then hidden.
		if(endTime > Now) {
			TimeSpan Delta = endTime - Now;
			bc.Seconds = (int)Delta.TotalSeconds;
		} else {
			bc.Seconds = 0;
		}
	}

	//カルーセルの裏面ディスク
	private void TitleDragScale()
	{
		for(int i=0; i<TitleIconList.Count; i++) {
			// Icon offset from the carousel centre. Example: dis 175 gives dete 0.5, scale 0.75,
			// Size 0.9125 and grey 0.875. At 350 or more the icon rests at 0.65 and 0.5.
			float dis = Mathf.Abs(TitleAnchor.transform.localPosition.x
			                      + TitleIconList[i].transform.localPosition.x);
			if(dis < 350f) {
				float dete = 1f - (dis / 350f);
				// Ease-out curve 2d - d², which is 0 at the edge and 1 at the centre.
				float scale = (-1f) * dete * dete + 2f * dete;
				float Size = 0.65f + (scale * 0.35f);
				TitleIconList[i].transform.Find("Icon").localScale = new Vector3(Size, Size, 1f);
                float v = 0.5f + (scale * 0.5f);
                TitleIconList[i].transform.Find("Icon/Icon").GetComponent<MeshRenderer>().GetComponent<Renderer>().material.color = new Color(v, v, v, 1f);
			}
			else {
				TitleIconList[i].transform.Find("Icon").localScale = new Vector3(0.65f, 0.65f, 1f);
                TitleIconList[i].transform.Find("Icon/Icon").GetComponent<MeshRenderer>().GetComponent<Renderer>().material.color = new Color(0.5f, 0.5f, 0.5f, 1f);
			}
		}
	}

	//ガチャ切り替え用タイトル部ボタンを押している
	public void TitleDragButtonDown(int index)
	{
		TitleDragIndex = index;
		for(int i=0; i<DragButtonList.Count; i++) {
			// Only the held button stays active while dragging.
			if(i != TitleDragIndex) {
				DragButtonList[i].SetActive(false);
			}
		}
	}
	
	//ガチャ切り替え用タイトル部ボタンを離した
	public void TitleDragButtonUp()
	{
		TitleDragIndex = -1;
		for(int i=0; i<DragButtonList.Count; i++) {
			DragButtonList[i].SetActive(false);
		}

		// Rounds to the nearest slot. For example anchor -440 gives -590/300, truncated to -1, so
		// index 1, while -460 gives index 2. The boundary falls at -450, and the result is clamped
		// to the valid range.
		int NextIndex = -(int)((TitleAnchor.transform.localPosition.x - 150f) / 300f);
		if(NextIndex < 0) NextIndex = 0;
		if(NextIndex >= DragButtonList.Count) NextIndex = DragButtonList.Count - 1;

		TitleSelectIndex = NextIndex;

		TitleAnchorFade.MoveEffect(TitleAnchor.transform.localPosition.x, NextIndex * (-300f), 3000f, false);
		
		StartCoroutine(waitTitleAnchor());

		// The other components are told only when the snapped slot holds a different gacha.
		if(GachaID != DragButtonList[NextIndex].GetComponent<AS_GachaTitleButton>().GachaID) {
			GachaID = DragButtonList[NextIndex].GetComponent<AS_GachaTitleButton>().GachaID;
			
			GetComponent<AS_GachaMainExClass>().SelectGacha(GachaID, true);
			GetComponent<AS_GachaBannerClass>().LoadGachaInfo(GachaID);
		}
	}

	private IEnumerator waitTitleAnchor()
	{
		// Input is locked only outside the tutorial, but it is re-enabled in every case.
		if(!AS_TutorialClass.Gacha() && tk2dUIManager.Instance != null) {
			tk2dUIManager.Instance.InputEnabled = false;
		}

		do {
			yield return null;
		} while(!TitleAnchorFade.IsMoveEnd());

		AS_GachaBannerClass gbc = GetComponent<AS_GachaBannerClass>();

		for(int i=0; i<DragButtonList.Count; i++) {
			DragButtonList[i].SetActive(true);
			// After the slide, every touch button is put back over its icon so that taps land on
			// the visible slot.
			DragButtonList[i].transform.localPosition
				= TitleAnchor.transform.localPosition + TitleIconList[i].transform.localPosition;
		}

		while(gbc.IsLoading) {
			yield return null;
		}

		// A short settle delay before input returns.
		yield return new WaitForSeconds(0.05f);

		if(tk2dUIManager.Instance != null) {
			tk2dUIManager.Instance.InputEnabled = true;
		}
	}

	public bool IsTitleBarReady()
	{
		return TitleAnchorFade.IsMoveEnd();
	}
	
	public void SelectGacha(int index, int gachaID)
	{
		TitleDragIndex = -1;
		for(int i=0; i<DragButtonList.Count; i++) {
			DragButtonList[i].SetActive(false);
		}

		// Started before the early return, so buttons are restored even when the same gacha is
		// tapped again.
		StartCoroutine(waitTitleAnchor());

		if(GachaID == gachaID) return;

		GachaID = gachaID;

		TitleSelectIndex = index;
		GetComponent<AS_GachaMainExClass>().SelectGacha(gachaID, true);
		
		TitleAnchorFade.MoveEffect(TitleAnchor.transform.localPosition.x, index * (-300f), 4000f, false);
				
		GetComponent<AS_GachaBannerClass>().LoadGachaInfo(GachaID);
	}

	IEnumerator LoadTexture(string filename, MeshRenderer mesh, string defaultName, bool native = false) {
		if(!string.IsNullOrEmpty(filename)) {

			string path = Application.persistentDataPath + "/Image/" + filename;
			string url = "file://" + path;

			WWW www = new WWW(url);

			yield return www;

			try {
				// Textures 32 pixels wide or narrower are ignored, which leaves the fallback to
				// apply.
				if(www.texture != null && www.texture.width > 32) {
					mesh.material.mainTexture = www.texture;
				}
			} catch(Exception e) {
				// If the texture cannot be read, the cached file is deleted.
				if(System.IO.File.Exists(path)) {
					System.IO.File.Delete(path);
				}
				AS_Log.Error("ERROR: Data parsing error. File deleted:" + path);
				AS_Log.Error("Exception:" + e);
			}

			www.Dispose(); www = null;
		} else {
			mesh.material.mainTexture = null;							
		}

		if(!string.IsNullOrEmpty(defaultName) && mesh.material.mainTexture == null) {
			mesh.material.mainTexture = (Texture2D)Resources.Load("Gacha/" + defaultName);
		}

		// The renderer is hidden when neither the file nor the fallback produced a texture.
		mesh.GetComponent<Renderer>().enabled = (mesh.material.mainTexture != null);
	
		if(mesh.material.mainTexture != null)
		{
			if(native) {
				// In native mode the quad is sized in texture pixels and moved so that its bottom
				// edge sits at y = -320.
				mesh.transform.localScale = new Vector3(mesh.material.mainTexture.width, mesh.material.mainTexture.height, 1);
				Vector3 p = mesh.transform.localPosition;
				p.y = -320 + mesh.material.mainTexture.height * 0.5f;
				mesh.transform.localPosition = p;
			}

			UIEffectColor fe = mesh.GetComponent<UIEffectColor>() as UIEffectColor;
			if(fe != null) {
				// Fades the icon in from alpha 0 to 1 over 0.3 seconds when a colour effect is
				// present.
				fe.ColorStart.a = 0f; fe.ColorEnd.a = 1f;
				fe.LifeTime = 0.3f;
				fe.ReStart();
			} else {
				mesh.GetComponent<Renderer>().material.color = new Color(1f,1f,1f,1f);
			} 
		}
	}
}
