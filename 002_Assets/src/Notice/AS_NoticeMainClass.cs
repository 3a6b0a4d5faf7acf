/*
 * Runs a notice panel with two views: a scrolling list of notices and a detail view for one
 * notice. Show fades the panel in and refreshes the content timestamp. If the timestamp changed,
 * it fetches notices again, then downloads any missing banner images and builds the list for the
 * current group. Show(id) and ShowSystemNotice skip the list and go straight to the detail layout
 * in ShowNoticeDetail. Coroutines hand off through boolean flags (getNoticeSuccess,
 * IsBuildListSuccess, DonwloadImageSuccess, waitFadeIn) that one coroutine sets and another polls
 * each frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;

public class AS_NoticeMainClass : MonoBehaviour
{
	/// <summary>
	/// Vertical spacing of the detail view's text lines, in the detail container's local units; all
	/// detail offsets below are multiples of it plus the banner height.
	/// </summary>
	private float detailLineHeight = 60f;
	
	public GameObject NoticeLayer;
	public UIFadeInOut NoticeFadeInOut;
	
	private GameObject scrollAreaObject;
	private GameObject scrollAreaObjectDetail;
	
	private tk2dUIScrollableArea scrollAreaClass;
	private tk2dUIScrollableArea scrollAreaDetailClass;

	private GameObject ButtonObject;
	private GameObject BackButtonObject;
	private GameObject Dummy;

	private TextMesh TextMeshTitle;
	private GameObject ObjectContent;
	private TextMesh TextMeshTime;
	private GameObject LineObj;
	private tk2dSlicedSprite SlicedSpriteBG;
	private GameObject ImageObj;
	private MeshRenderer MeshBanner;
	private Vector3 ImageOrgPos;

	/// <summary>
	/// True only while ShowEffect is scaling the panel in; during that time both the back key in
	/// Update and CloseButton are ignored.
	/// </summary>
	private bool waitFadeIn = false;

	/// <summary>
	/// Set by ShowSystemNotice so that closing loads the title scene instead of just unloading
	/// assets.
	/// </summary>
	private bool ToTitle = false;

	/// <summary>
	/// Index of the group being listed; it is compared with each notice's group and with the button
	/// index 0..2 when highlighting the group buttons.
	/// </summary>
	private int Group = 0;

	/// <summary>
	/// List rows cloned by BuildList; each rebuild destroys them first.
	/// </summary>
	List<GameObject> NoticeList = new List<GameObject>();
	/// <summary>
	/// Text line clones made by ShowNoticeDetail; BackButtonClick destroys them.
	/// </summary>
	List<GameObject> ContentList = new List<GameObject>();
	
	AS_BackButtonClass BackButtonChecker;
	
	/// <summary>
	/// Banner action taken from the notice shown in detail; BannerButaton passes it on to
	/// AS_BannerCommandClass.Cmd.
	/// </summary>
	private int type;
	private int value;
	private string valueStr;
	
	public static AS_NoticeMainClass instance;
	public enum NoticeType { TYPE_INVITE }	// the notice (by ID) that tells of the invite code
	
	bool OldUIManageState;
	
	bool getContentUpdateNoSuccess = false;
	bool needUpdate = false;

	/// <summary>
	/// Set true by SendClientGetNotice on any reply, or by CancelButtonClick; ShowEffect polls it
	/// before loading images.
	/// </summary>
	bool getNoticeSuccess = false;
	
	/// <summary>
	/// False while BuildList runs; GroupButton checks it so that a second build can't start during
	/// the first.
	/// </summary>
	bool IsBuildListSuccess = false;
	
	/// <summary>
	/// Set by DownLoadSystemImage when it finishes or has nothing to fetch; ShowSystemNoticeDetail
	/// waits on it.
	/// </summary>
	bool DonwloadImageSuccess = false;
	
	/// <summary>
	/// Notice passed to ShowSystemNotice, read later by DownLoadSystemImage.
	/// </summary>
	AS_Notice SystemNotice;

	tk2dSpriteCollectionData CollectionData;
	
	/// <summary>
	/// Publishes the singleton and caches child objects by hierarchy path. The banner Image child
	/// is optional: when it is missing, ImageObj and MeshBanner stay null and ImageOrgPos stays
	/// zero.
	/// </summary>
	void Awake()
	{
		instance = this;
		NoticeFadeInOut = NoticeLayer.GetComponent<UIFadeInOut>();
		scrollAreaObject = NoticeLayer.transform.Find("ScrollableArea").gameObject;
		scrollAreaClass = scrollAreaObject.GetComponent<tk2dUIScrollableArea>();
		scrollAreaObjectDetail = NoticeLayer.transform.Find("ScrollableAreaDetail").gameObject;
		scrollAreaDetailClass = scrollAreaObjectDetail.GetComponent<tk2dUIScrollableArea>();

		BackButtonObject = scrollAreaObjectDetail.transform.Find("ButtonBack").gameObject;
		ButtonObject = NoticeLayer.transform.Find("Button").gameObject;
		Dummy = scrollAreaObject.transform.Find("Content/Dummy").gameObject;

		TextMeshTitle = scrollAreaDetailClass.contentContainer.transform.Find("Detial/Title").GetComponent<TextMesh>();
		ObjectContent = scrollAreaDetailClass.contentContainer.transform.Find("Detial/Content").gameObject;
		TextMeshTime = scrollAreaDetailClass.contentContainer.transform.Find("Detial/Time").GetComponent<TextMesh>();

		LineObj = scrollAreaDetailClass.contentContainer.transform.Find("Detial/Line").gameObject;

		SlicedSpriteBG = scrollAreaDetailClass.contentContainer.transform.Find("Detial/BG").GetComponent<tk2dSlicedSprite>();

		Transform imageTransform = scrollAreaDetailClass.contentContainer.transform.Find("Detial/Image");
		if (imageTransform != null)
		{
			ImageObj = imageTransform.gameObject;
			MeshBanner = ImageObj.GetComponent<MeshRenderer>();
			// Gives the banner an alpha-blended shader so images with transparency draw over the
			// background.
			MeshBanner.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
			ImageOrgPos = ImageObj.transform.localPosition;
		}

		BackButtonChecker = this.gameObject.GetComponent<AS_BackButtonClass>();
	}
	
	void Start()
	{
		StartCoroutine( LoadCollectionData() );
	}

	/// <summary>
	/// Polls the localized sprite collection loader once per frame until it reports Loaded, then
	/// resets the loader. If the data comes back null, the text sprites keep the prefab's own
	/// sprites.
	/// </summary>
	IEnumerator LoadCollectionData()
	{
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(NoticeLayer, AS_Define.GetLocalizationPath() + "/UI/NoticeTextSpriteCollection", false);
		while (!loader.Loaded)
		{
			yield return null;
		}
		CollectionData = loader.Data;
		loader.Reset();
		
		if(CollectionData != null)
		{
			AS_EditorSetSprite.SetSprite(NoticeLayer, "ScrollableArea/Content/Dummy/Button/More", CollectionData, "notice_more");
			AS_EditorSetSprite.SetSprite(NoticeLayer, "ScrollableAreaDetail/Title", CollectionData, "title_notice");
			
			AS_EditorSetSprite.SetSprite(ButtonObject, "GroupButton01/ButtonGraphic/Text", CollectionData, "uitext_notice_latest");
			AS_EditorSetSprite.SetSprite(ButtonObject, "GroupButton02/ButtonGraphic/Text", CollectionData, "uitext_notice_normal");
			AS_EditorSetSprite.SetSprite(ButtonObject, "GroupButton03/ButtonGraphic/Text", CollectionData, "uitext_notice_others");
			AS_EditorSetSprite.SetSprite(ButtonObject, "Title", CollectionData, "title_notice");
		}
	}
	
	void Update ()
	{
		// The back key is handled only when no fade-in is running. If the detail view is open with
		// its back button visible, the key returns to the list; in every other case it closes the
		// panel.
		if (!waitFadeIn && BackButtonChecker.IsBackButtonClick(true))
		{
			if(scrollAreaObjectDetail.activeSelf && BackButtonObject.activeSelf)
			{
				BackButtonClick();
			}
			else
			{
				CloseButton();
			}
		}
	}
	
	void OnDestroy()
	{
		instance = null;
	}
	
	/// <summary>
	/// Builds the panel from its prefab only when no instance exists yet. It parents the panel
	/// under the main UI anchor, or under the plain camera anchor when the main one is not found.
	/// It then restores the prefab's local position, because reparenting changes it, and leaves the
	/// panel inactive until Show is called.
	/// </summary>
	public static void CreateUI()
	{
		if (instance == null)
		{
			GameObject prefab = Resources.Load("UIPrefabs/NoticeLayer", typeof(GameObject)) as GameObject;
			GameObject ui = GameObject.Instantiate(prefab) as GameObject;
			
			GameObject parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)");
			if (parent == null)
			{
				parent = GameObject.Find("tk2dCamera/Anchor (MiddleCenter)");
			}
			ui.transform.parent = parent.transform;
			ui.transform.localPosition = prefab.transform.localPosition;
			ui.SetActive(false);
		}
	}
	
	/// <summary>
	/// Clears instance right away, so CreateUI can build a new panel even before OnDestroy runs on
	/// the old one.
	/// </summary>
	public static void DestroyUI()
	{
		if (instance != null)
		{
			GameObject.Destroy (instance.NoticeLayer);
			instance = null;
		}
	}
	
	/// <summary>
	/// Opens the list mode. Input stays disabled until ShowEffect finishes the scale effect. The
	/// waitFadeIn guard stops a second call during the fade from starting a second ShowEffect.
	/// </summary>
	public void Show()
	{
		tk2dUIManager.Instance.InputEnabled = false;
		NoticeLayer.SetActive(true);
		scrollAreaObject.SetActive(false);
		scrollAreaObjectDetail.SetActive(false);
		BackButtonObject.SetActive(true);
		ButtonObject.SetActive(false);
		
		if(!waitFadeIn)
		{
			waitFadeIn = true;
			StartCoroutine( ShowEffect() );
		}
	}
	
	/// <summary>
	/// Runs the list-mode steps in order: scale in, wait one more frame, enable input, request the
	/// content timestamp and wait for it. It then picks and highlights the default group, refetches
	/// notices only if the timestamp changed, and in both cases calls LoadImage, which finishes by
	/// calling BuildList.
	/// </summary>
	IEnumerator ShowEffect()
	{
		//fade in
		NoticeFadeInOut.ScaleEffect(0.4f, true);
		while( !NoticeFadeInOut.IsScaleEnd() )
		{
			yield return null;
		}
		
		yield return null;
		
		waitFadeIn = false;
		
		tk2dUIManager.Instance.InputEnabled = true;
		// The connecting message stays up through the timestamp request and image downloads; the
		// end of LoadImage hides it.
		AS_ConnectingMsgClass.Show();
		
		uint lastContentTS = AS_GlobalData.Instance.contentTS;
		AS_HomeMainClass.instance.ClientGetContentTimestamp();
		
		while (!AS_HomeMainClass.instance.IsContentTimestampSuccess())
		{
			yield return null;
		}
		
		// JP always starts on LATEST. Other localizations start on NORMAL for players of rank 30
		// or lower and on LATEST above that; for example, rank 30 gives NORMAL and rank 31 gives
		// LATEST.
		if(AS_ProjectSetting.Instance.localization == AS_Localization.JP)
		{
			Group = (int) AS_NoticeGrop.LATEST;
		}
		else
		{
			Group = (AS_GlobalData.Instance.playerData.playerRank <= 30) ? (int)AS_NoticeGrop.NORMAL :(int)AS_NoticeGrop.LATEST;
		}
		for(int g = 0; g < 3; g ++)
		{
			NoticeLayer.transform.Find("Button/GroupButton0" + (g+1) + "/ButtonGraphic").GetComponent<tk2dSlicedSprite>().SetSprite( (Group == g) ? "buttonE-bg_2" : "buttonE-bg_1" );
		}
		
		// Comparing the timestamp saved before the request with the new one decides whether the
		// notice table must be fetched again.
		if(lastContentTS != AS_GlobalData.Instance.contentTS)
		{
			getNoticeSuccess = false;
			ClientGetNotice();
			while (!getNoticeSuccess)
			{
				yield return null;
			}
			ClientLoadImage(false);
		} else {
			ClientLoadImage(false);
		}
	}
	
	public void Show(int id, Vector3 pos)
	{
		NoticeLayer.transform.localPosition = pos;
		Show(id);
	}
	
	/// <summary>
	/// Opens one notice by ID with no fade and input on at once. Hiding the detail back button
	/// means the back key in Update closes the panel instead of going back to a list.
	/// </summary>
	public void Show(int id)
	{
		tk2dUIManager.Instance.InputEnabled = true;
		NoticeLayer.SetActive(true);
		scrollAreaObject.SetActive(false);
		scrollAreaObjectDetail.SetActive(false);
		BackButtonObject.SetActive(false);
		ButtonObject.SetActive(false);
		
		waitFadeIn = false;
		
		StartCoroutine( ShowNoticeDetail(id) );
	}
	
	public void ShowSystemNotice(AS_Notice notice, Vector3 pos)
	{
		NoticeLayer.transform.localPosition = pos;
		ShowSystemNotice(notice);
	}
		
	/// <summary>
	/// Shows a notice object given by the caller in detail. Because of ToTitle, closing this panel
	/// goes back to the title scene. ShowSystemNoticeDetail waits for the scale effect started
	/// here.
	/// </summary>
	public void ShowSystemNotice(AS_Notice notice)
	{
		tk2dUIManager.Instance.InputEnabled = true;
		ToTitle = true;
		NoticeLayer.SetActive(true);
		scrollAreaObject.SetActive(false);
		scrollAreaObjectDetail.SetActive(false);
		BackButtonObject.SetActive(false);
		NoticeFadeInOut.ScaleEffect(0.2f, true);
		waitFadeIn = false;
		SystemNotice = notice;
		
		StartCoroutine( ShowSystemNoticeDetail(notice) );
	}
	
	/// <summary>
	/// Ignored during the fade-in. Otherwise it hides and destroys the panel, then either loads the
	/// title scene or unloads assets that are no longer referenced.
	/// </summary>
	void CloseButton()
	{
		if(waitFadeIn)
		{
			return;
		}
		
		NoticeLayer.SetActive(false);
		
		DestroyUI();
		
		if(ToTitle)
		{
			Application.LoadLevel("AS_TitleScene");
		}
		else
		{
			Resources.UnloadUnusedAssets();
		}
	}
	
	private void ClientLoadImage(bool reload)
	{
		StartCoroutine(LoadImage(reload));
	}
	
	/// <summary>
	/// Makes sure banner images for current notices are cached under persistentDataPath/Image,
	/// downloading them one at a time when reload is set or the file is missing. Its filters match
	/// BuildList's except that the start time is moved one hour earlier, so images are fetched up
	/// to an hour before their notice appears. When done it hides the connecting message and starts
	/// BuildList.
	/// </summary>
	private IEnumerator LoadImage(bool reload)
	{
		// The current time is shifted toward server time by subtracting serverTSOffset seconds.
		DateTime TimeNow = DateTime.Now - TimeSpan.FromSeconds(AS_GlobalData.Instance.serverTSOffset);
		for(int c = 0; c < AS_NoticeTable.Instance.noticeMap.Count; c++)
		{
			AS_Notice data = AS_NoticeTable.Instance.noticeMap[c];
			// Platform code 2 limits a notice to iPhone and 1 to Android; any other value matches
			// every platform.
			if((data.platform == 2 && Application.platform != RuntimePlatform.IPhonePlayer) ||
			   (data.platform == 1 && Application.platform != RuntimePlatform.Android))
			{
				continue;
			}
			
			if(data.endTime != null && data.endTime != string.Empty)
			{
				DateTime END_TIME;
				// Times use day-month-year with 24-hour time; single-digit fields are accepted.
				// When parsing fails, TryParseExact sets END_TIME to DateTime.MinValue, which is
				// earlier than now, so the notice is skipped.
				DateTime.TryParseExact(data.endTime, "d-M-yyyy H:m:s", null, System.Globalization.DateTimeStyles.None, out END_TIME);
				if(END_TIME < TimeNow)
				{
					continue;
				}
			}
			
			if(data.startTime != null && data.startTime != string.Empty)
			{
				DateTime START_TIME;
				DateTime.TryParseExact(data.startTime, "d-M-yyyy H:m:s", null, System.Globalization.DateTimeStyles.None, out START_TIME);
				START_TIME = START_TIME.AddSeconds(-3600);
				
				if(TimeNow < START_TIME)
				{
					continue;
				}
			}
			
			int weekday = AS_GlobalData.Instance.weekDay;
			int weeknum = AS_GlobalData.Instance.weekNumber;
			// A positive weekNumber selects the weeklyRepeat rule. Otherwise the legacy week field
			// is used, where a negative value means every day and 0..6 must equal DayOfWeek, with
			// Sunday as 0.
			if (weeknum > 0) 
			{
				if (!data.weeklyRepeat.IsTargetedWeekday(weeknum,weekday)) 
				{
					continue;
				}
			} else {
				Debug.LogError("AS_NoticeMainClass.LoadImage: using old [week] attribute!");
				if (data.week >= 0 && data.week != (int)TimeNow.DayOfWeek) 
				{
					continue;
				}
			}
			
			string url = Application.persistentDataPath + "/Image/" + AS_NoticeTable.Instance.noticeMap[c].image;
			if(AS_NoticeTable.Instance.noticeMap[c].image == string.Empty)
			{
				continue;
			}
			
			if(reload || !File.Exists(url))
			{
				AS_Log.Warning(">>download: " + url);
				
				AS_ConnectingMsgClass.Show();
				
				AS_ClientImageLoader imageLoader = new AS_ClientImageLoader();
				imageLoader.Execute( AS_NoticeTable.Instance.noticeMap[c].image );
				// A timeout stops waiting on this image, and the loop goes on to the next notice.
				do
				{
					yield return null;
					if (imageLoader.IsTimeout()) { AS_Log.Log("Time out, load : " + AS_NoticeTable.Instance.noticeMap[c].image); break; }
				}
				while (!imageLoader.CheckReply());
				
				if (imageLoader.ParseError())
				{
			 		AS_Log.Error("Parse Reply Fail");
					continue;
				}
			}
		}
		
		AS_ConnectingMsgClass.hide();
		StartCoroutine(BuildList());
	}
	
	/// <summary>
	/// Rebuilds the list for Group, stacking one row per notice that passes the text, platform,
	/// group, time window and weekday checks. Input is disabled while it runs. It ends by sizing
	/// the scroll area, re-enabling input and setting IsBuildListSuccess.
	/// </summary>
	IEnumerator BuildList()
	{
		IsBuildListSuccess = false;

		if (tk2dUIManager.Instance != null)
		{
			tk2dUIManager.Instance.InputEnabled = false;
		}
		
		for(int i = 0; i < NoticeList.Count; i++)
		{
			Destroy(NoticeList[i]);
		}
		NoticeList.Clear();

		scrollAreaObject.SetActive(true);
		ButtonObject.SetActive(true);
		
		//build
		DateTime TimeNow = DateTime.Now - TimeSpan.FromSeconds(AS_GlobalData.Instance.serverTSOffset);
		float posY = 0f;
		for(int i = 0; i < AS_NoticeTable.Instance.noticeMap.Count; i++)
		{
			AS_Notice data = AS_NoticeTable.Instance.noticeMap[i];

			if(!data.textValid)
			{
				continue;
			}

			if((data.platform == 2 && Application.platform != RuntimePlatform.IPhonePlayer) ||
			   (data.platform == 1 && Application.platform != RuntimePlatform.Android))
			{
				continue;
			}
			
			if(data.group != Group)
			{
				continue;
			}
			
			//time check
			DateTime START_TIME;
			// An empty or unparsable start time gives DateTime.MinValue, which never counts as in
			// the future, so the notice is not filtered out here.
			DateTime.TryParseExact(data.startTime, "d-M-yyyy H:m:s", null, System.Globalization.DateTimeStyles.None, out START_TIME);
			if (START_TIME > TimeNow)
			{
				continue;
			}

			// With no end time, MaxValue keeps the notice open forever.
			DateTime END_TIME = DateTime.MaxValue;
			if (!string.IsNullOrEmpty(data.endTime))
				DateTime.TryParseExact(data.endTime, "d-M-yyyy H:m:s", null, System.Globalization.DateTimeStyles.None, out END_TIME);
			if(TimeNow > END_TIME)
			{
				continue;
			}

			int weekday = AS_GlobalData.Instance.weekDay;
			int weeknum = AS_GlobalData.Instance.weekNumber;
			if (weeknum > 0) 
			{
				if (!data.weeklyRepeat.IsTargetedWeekday(weeknum,weekday)) 
				{
					continue;
				}
			} else {
				Debug.LogError("AS_NoticeMainClass.BuildList: using old [week] attribute!");
				if (data.week >= 0 && data.week != (int)TimeNow.DayOfWeek) 
				{
					continue;
				}
			}
			
			GameObject go = GameObject.Instantiate(Dummy) as GameObject;
			NoticeList.Add(go);
			go.transform.parent = scrollAreaClass.contentContainer.transform;
			go.transform.localScale = Dummy.transform.localScale;
			go.SetActive(true);
			
			// ================ INIT AS NOTICE EDITOR - BUTTON =================
			go.SetActive(false);			//<-- IMPORTANT!! do not remove this, because the FONT need the Awake() for initialize
			// =================================================================
			
			string path = Application.persistentDataPath + "/Image/" + data.image;
			// In the editor, unless the asset-bundle debug flag is set, the cached file is decoded
			// straight away. A file that fails to decode is deleted so a later LoadImage downloads
			// it again, and the row falls back to text only.
			if(data.imageValid && !string.IsNullOrEmpty(data.image))
			{
				if (!AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle)
				{
					if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
					{
						go.SetActive(true);
						
						try
						{
							if (File.Exists(path))
							{
								byte[] textureData = File.ReadAllBytes(path);
								Texture2D imageTexture = new Texture2D(1, 1, TextureFormat.RGB565, false, false);
								
								if (imageTexture.LoadImage(textureData))
								{
									go.GetComponent<AS_NoticeButtonClass>().SetNotic(data, imageTexture, NoticeLayer);
								}
								else
								{
									if (File.Exists(path)) File.Delete(path);
									AS_Log.Error("ERROR: Notice texture problem, deleting cache. File:" + path);
									go.GetComponent<AS_NoticeButtonClass>().SetNotic(data, null, NoticeLayer);
								}
							}
							else
							{
								go.GetComponent<AS_NoticeButtonClass>().SetNotic(data, null, NoticeLayer);
							}
						}
						catch (Exception e)
						{
							AS_Log.Error("ERROR: Data parsing error. File:" + path);
							AS_Log.Error("Exception:" + e);
							go.GetComponent<AS_NoticeButtonClass>().SetNotic(data, null, NoticeLayer);
						}
						continue;
					}
				}
				
				string url = string.Empty;
				
				// Device paths are absolute and already start with a slash, so two slashes there
				// produce the same three-slash file URL the editor branch builds.
				if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
				{
					url = "file:///" + path;
				}
				else
				{
					url = "file://" + path;
				}
				
				WWW www = new WWW(url);
				float elapsedTime = 0.0f;
				// Waits frame by frame, adding up deltaTime, until the read finishes or
				// DEFAULT_READ_TIMEOUT seconds have passed.
				while ( !www.isDone )
				{
					elapsedTime += Time.deltaTime;
					if ( elapsedTime > AS_Define.DEFAULT_READ_TIMEOUT )	break;
					yield return null;
				}
				
				go.SetActive(true);
				
				Texture tt = null;
				// A timeout, an error, or a result under 1024 bytes is treated as a bad cache file
				// and deleted. A texture is used only when it is larger than 32 pixels on both
				// sides; otherwise the row gets no image.
				if ( !www.isDone || !string.IsNullOrEmpty(www.error) || www.bytes.Length < 1024 )
				{
					if (File.Exists(path)) File.Delete(path);
					AS_Log.Log("Error deleting cache : [ " + www.error + " ] " + url);
				}
				else if (www.texture != null && www.texture.width > 32 && www.texture.height > 32)
				{
					try
					{
						tt = www.texture;
					}
					catch
					{
						AS_Log.Log("Error notice texture to texture2D : " + url);
						tt = null;
					}
				}
				
				go.GetComponent<AS_NoticeButtonClass>().SetNotic(data, tt, NoticeLayer);
			}
			else
			{
				go.SetActive(true);
				AS_Log.Error("Error loading "+data.image);
				go.GetComponent<AS_NoticeButtonClass>().SetNotic(data, null, NoticeLayer);
			}

			// Rows keep the template's x and z and stack down from y 0.
			go.transform.localPosition = new Vector3(Dummy.transform.localPosition.x, posY, Dummy.transform.localPosition.z);

			// Row height plus a 10-unit gap, scaled by 0.001 into scroll units; for example, a
			// 190-high row moves posY down by 0.2.
			posY -= (go.GetComponent<AS_NoticeButtonClass>().GetHight() + 10f) * 0.001f;
		}
		
		// Total list length plus a 0.05 margin. It is never shorter than the visible area plus
		// 0.05, even when there are few rows or none.
		scrollAreaClass.ContentLength = Mathf.Abs(posY) + 0.05f;
		if(scrollAreaClass.ContentLength < scrollAreaClass.VisibleAreaLength)
		{
			scrollAreaClass.ContentLength = scrollAreaClass.VisibleAreaLength + 0.05f;
		}

		if (tk2dUIManager.Instance != null)
		{
			tk2dUIManager.Instance.InputEnabled = true;
		}
		
		IsBuildListSuccess = true;
	}
	
	/// <summary>
	/// Finds the first notice whose ID matches and loads its cached banner: synchronously from the
	/// file in the editor, or through WWW with the read timeout on devices. If no usable texture
	/// comes back, it shows the text-only layout. If no ID matches, it falls back to the full list
	/// by calling Show().
	/// </summary>
	private IEnumerator ShowNoticeDetail(int id)
	{
		for(int i = 0; i < AS_NoticeTable.Instance.noticeMap.Count; i++)
		{
			if(id == AS_NoticeTable.Instance.noticeMap[i].ID)
			{
				GameObject go = GameObject.Instantiate(Dummy) as GameObject;
				go.transform.parent = scrollAreaClass.contentContainer.transform;
				go.transform.localScale = Dummy.transform.localScale;
				go.SetActive(true);
				
				// ================ INIT AS NOTICE EDITOR - BUTTON =================
				go.SetActive(false);			//<-- IMPORTANT!! do not remove this, because the FONT need the Awake() for initialize
				// =================================================================
				
				AS_Notice data = AS_NoticeTable.Instance.noticeMap[i];
				
				bool haveTexture = false;
				
				if( !string.IsNullOrEmpty(AS_NoticeTable.Instance.noticeMap[i].image) )
				{
					if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
					{
						string path = Application.persistentDataPath + "/Image/" + AS_NoticeTable.Instance.noticeMap[i].image;
						
						try
						{
							if (File.Exists(path))
							{
								byte[] textureData = File.ReadAllBytes(path);
								Texture2D imageTexture = new Texture2D(1, 1, TextureFormat.RGB565, false, false);
								imageTexture.LoadImage(textureData);
								haveTexture = true;
								ShowNoticeDetail(data, imageTexture);
							}
						}
						catch (Exception e)
						{
							AS_Log.Error("ERROR: Data parsing error. File:" + path);
							AS_Log.Error("Exception:" + e);
						}
					} else {
						
						string url = "file://" + Application.persistentDataPath + "/Image/" + AS_NoticeTable.Instance.noticeMap[i].image;
						
						WWW www = new WWW(url);
						
						float elapsedTime = 0.0f;
						while ( !www.isDone )
						{
							elapsedTime += Time.deltaTime;
							if ( elapsedTime > AS_Define.DEFAULT_READ_TIMEOUT )	break;
							yield return null;
						}
						
						if ( !www.isDone || !string.IsNullOrEmpty(www.error) )
						{
							AS_Log.Log("Error or time out : " + www.error);
						}
						else if (www.texture != null && www.texture.width > 32)
						{
							haveTexture = true;
		
							ShowNoticeDetail(data, www.texture);
						}
					}
				}

				if (!haveTexture)
				{
					ShowNoticeDetail(data);
				}
				yield break;
			}
		}
		
		//no data, back to list
		Show();
	}
	
	/// <summary>
	/// Waits first for the image download and then for the scale effect started in
	/// ShowSystemNotice. It then loads the cached image the same way as the ID-based detail and
	/// falls back to text only.
	/// </summary>
	private IEnumerator ShowSystemNoticeDetail(AS_Notice notice)
	{
		DonwloadImageSuccess = false;
		StartCoroutine(DownLoadSystemImage());
		while (!DonwloadImageSuccess)
		{
			yield return null;
		}
		
		while( !NoticeFadeInOut.IsScaleEnd() )
		{
			yield return null;
		}
		
		bool haveTexture = false;
		
		if (!string.IsNullOrEmpty(notice.image))
		{
			if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
			{
				string path = Application.persistentDataPath + "/Image/" + notice.image;
				
				try
				{
					if (File.Exists(path))
					{
						byte[] textureData = File.ReadAllBytes(path);
						Texture2D imageTexture = new Texture2D(1, 1, TextureFormat.RGB565, false, false);
						imageTexture.LoadImage(textureData);
						haveTexture = true;
						ShowNoticeDetail(notice, imageTexture);
					}
				}
				catch (Exception e)
				{
					AS_Log.Error("ERROR: Data parsing error. File:" + path);
					AS_Log.Error("Exception:" + e);
				}
			} else {
				
				string url = "file://" + Application.persistentDataPath + "/Image/" + notice.image;
				
				WWW www = new WWW(url);
				
				float elapsedTime = 0.0f;
				while ( !www.isDone )
				{
					elapsedTime += Time.deltaTime;
					if ( elapsedTime > AS_Define.DEFAULT_READ_TIMEOUT )	break;
					yield return null;
				}
				
				if ( !www.isDone || !string.IsNullOrEmpty(www.error) )
				{
					AS_Log.Log("Error or time out : " + www.error);
				}
				else if (www.texture != null && www.texture.width > 32)
				{
					haveTexture = true;

					ShowNoticeDetail(notice, www.texture);
				}
			}
		}
		
		if (!haveTexture)
		{
			ShowNoticeDetail(notice);
		}
	}
	
	/// <summary>
	/// Fills and lays out the detail view. The title and start time come first. The banner is
	/// scaled to a fixed width of 921.6, and the wrapped content lines are stacked below it. The
	/// time, separator line, background and scroll length are all placed from the banner height and
	/// the line count. Finally it switches from the list to the detail view.
	/// </summary>
	public void ShowNoticeDetail(AS_Notice notice, Texture texture = null)
	{
		TextMeshTitle.text = notice.title;
		
		DateTime START_TIME;
		DateTime.TryParseExact(notice.startTime, "d-M-yyyy H:m:s", null, System.Globalization.DateTimeStyles.None, out START_TIME);
		// JP and CHS show the year first; every other localization shows the time first.
		switch(AS_ProjectSetting.Instance.localization)
		{
		case AS_Localization.JP:
		case AS_Localization.CHS:
			TextMeshTime.text = string.Format("{0: yyyy-MM-dd HH:mm}",START_TIME);
			break;
		default:
			TextMeshTime.text = string.Format("{0: HH:mm dd-MM-yyyy}",START_TIME);
			break;
		}
		
		// A failed parse leaves START_TIME at the default DateTime, so the difference is 0 and the
		// time label is hidden.
		TextMeshTime.gameObject.SetActive((START_TIME - new DateTime()).TotalSeconds > 0);
		GameObject BannerButton = scrollAreaDetailClass.contentContainer.transform.Find("Detial/BannerButton").gameObject;
		
		if(texture != null)
		{
			if(texture.width < 32)
			{
				ImageObj.SetActive(false);
			}
			else
			{
				ImageObj.SetActive(true);
			}
			MeshBanner.material.mainTexture = texture;
			// Keeps the aspect ratio at a width of 921.6; a 1024x256 texture, for example, gets a
			// height of 230.4.
			float DetailTextureWidth = 921.6f * MeshBanner.material.mainTexture.height / MeshBanner.material.mainTexture.width;
			ImageObj.transform.localScale = new Vector3( 921.6f, DetailTextureWidth, 1f);
			MeshBanner.GetComponent<Renderer>().enabled = (true);
			
			// The banner action button appears only for notice types above 1. With no texture,
			// type is set to NONE.
			BannerButton.SetActive((notice.Type > 1));
			type = notice.Type;
			value = notice.value;
			valueStr = notice.valueStr;
		}
		else
		{
			ImageObj.SetActive(false);
			BannerButton.SetActive(false);
			type = (int)AS_BannerDefine.BANNER_TYPE.NONE;
		}
		
		float imageHeight = 0f;
		if (ImageObj != null && texture != null)
		{
			imageHeight = 921.6f / MeshBanner.material.mainTexture.width * MeshBanner.material.mainTexture.height;
		}
		
		//Content
		List<string> noticeContent = StringCommand.LimitMultiLineArray(notice.content, 19);
		for(int i = 0; i < noticeContent.Count; i++)
		{
			GameObject objectTemp = GameObject.Instantiate(ObjectContent) as GameObject;
			objectTemp.SetActive(true);
			
			objectTemp.GetComponent<TextMesh>().text = noticeContent[i];

			float objectWidth = objectTemp.GetComponent<MeshRenderer>().bounds.extents.x;

			objectTemp.transform.parent = ObjectContent.transform.parent;
			Vector3 objPos = ObjectContent.transform.localPosition;
			objPos.y -= imageHeight + i * detailLineHeight;
			objectTemp.transform.localPosition = objPos;
			objectTemp.transform.localScale = ObjectContent.transform.localScale;

			// bounds.extents.x is half the rendered width. Lines wider than 446 get an x scale of
			// 446/extent, which replaces the template's x scale; an extent of 500 gives 0.892.
			if(objectWidth > 446f)
			{
				objectTemp.transform.localScale = new Vector3(446f / objectWidth, ObjectContent.transform.localScale.y, ObjectContent.transform.localScale.z);
			}
			
			ContentList.Add(objectTemp);
		}
		
		//Time
		Vector3 pos = TextMeshTime.transform.localPosition;
		// The time goes one line below the last content line. For example, with a banner of 230.4
		// and 3 lines: -200 - 230.4 - 4*60 = -670.4, which gives a scroll length of 0.6704 + 0.05.
		pos.y = -200f - imageHeight - ((noticeContent.Count + 1) * detailLineHeight);
		TextMeshTime.transform.localPosition = pos;
		scrollAreaDetailClass.ContentLength = Mathf.Abs(pos.y / 1000f) + 0.05f;
		
		//Line
		pos = LineObj.transform.localPosition;
		pos.y = TextMeshTime.transform.localPosition.y + 40f;
		LineObj.transform.localPosition = pos;
		
		//Background
		Vector3 temp = (Vector3)SlicedSpriteBG.dimensions;
		// The background covers the banner plus one more line than the content, with 140 added, so
		// it grows with both.
		temp.y = 140f + imageHeight + ((noticeContent.Count + 1) * detailLineHeight);
		SlicedSpriteBG.dimensions = temp;
		
		//Image
		if(ImageObj != null && MeshBanner.material.mainTexture != null)
		{
			pos = ImageOrgPos;
			// The banner quad is centered on its position, so moving it down by half its height
			// keeps its top edge at the original position.
			pos.y -= ImageObj.transform.localScale.y * 0.5f;
			ImageObj.transform.localPosition = pos;
		}
		
		//ActionButton
		if(BannerButton.activeSelf && ImageObj.activeSelf)
		{
			BannerButton.transform.localPosition = ImageObj.transform.localPosition;
			BoxCollider actionButtonCollider = BannerButton.GetComponent<BoxCollider>();
			pos = actionButtonCollider.size;
			pos.y = texture.height * (921.6f / MeshBanner.material.mainTexture.width);
			actionButtonCollider.size = pos;
		}
		
		scrollAreaObject.SetActive(false);
		scrollAreaObjectDetail.SetActive(true);
		ButtonObject.SetActive(false);
		StartCoroutine(checkTitleLength(notice));
	}
	
	/// <summary>
	/// Lowers the title's characterSize by one each frame, re-reading its bounds each time, until
	/// the half-width is 446 or less.
	/// </summary>
	IEnumerator checkTitleLength(AS_Notice Notice)
	{
		Bounds titleBouns = scrollAreaDetailClass.contentContainer.transform.Find("Detial/Title").GetComponent<MeshRenderer>().bounds;
		while(titleBouns.extents.x > 446f)
		{
			scrollAreaDetailClass.contentContainer.transform.Find("Detial/Title").GetComponent<TextMesh>().characterSize --;
			titleBouns = scrollAreaDetailClass.contentContainer.transform.Find("Detial/Title").GetComponent<MeshRenderer>().bounds;
			yield return null;
		}
	}
	
	/// <summary>
	/// Returns from detail to the list and destroys the content line clones that ShowNoticeDetail
	/// created.
	/// </summary>
	public void BackButtonClick()
	{
		scrollAreaObject.SetActive(true);
		scrollAreaObjectDetail.SetActive(false);
		ButtonObject.SetActive(true);
		
		for(int i = 0; i < ContentList.Count; i++)
		{
			Destroy(ContentList[i]);
		}
	}
	
	public void BannerButaton() 
	{
		AS_BannerCommandClass.Cmd ((AS_BannerDefine.BANNER_TYPE)type, value, valueStr);
	}
	
	/// <summary>
	/// Does nothing while a build is running or when the group is already selected. Otherwise it
	/// updates the button highlights, starts a rebuild, and unloads assets left unused by the old
	/// rows.
	/// </summary>
	void GroupButton(int group)
	{
		if(!IsBuildListSuccess)
		{
			return;
		}
		
		if(Group == group)
		{
			return;
		}
		Group = group;
		for(int g = 0; g < 3; g ++)
		{
			NoticeLayer.transform.Find("Button/GroupButton0" + (g+1) + "/ButtonGraphic").GetComponent<tk2dSlicedSprite>().SetSprite( (Group == g) ? "buttonE-bg_2" : "buttonE-bg_1" );
		}
		StartCoroutine (BuildList());

		Resources.UnloadUnusedAssets();
	}
	
	/// <summary>
	/// The first button shows LATEST, the second NORMAL and the third NONE.
	/// </summary>
	public void GroupButton01Click()
	{
		GroupButton((int)AS_NoticeGrop.LATEST);
	}
	
	public void GroupButton02Click()
	{
		GroupButton((int)AS_NoticeGrop.NORMAL);
	}
	
	public void GroupButton03Click()
	{
		GroupButton((int)AS_NoticeGrop.NONE);
	}

	/// <summary>
	/// Also passed to ReConnecting as the retry callback.
	/// </summary>
	public void ClientGetNotice()
	{
		StartCoroutine (SendClientGetNotice ());
	}
	
	/// <summary>
	/// Passed as the cancel callback; it lets ShowEffect go on with the notice table it already
	/// has.
	/// </summary>
	public void CancelButtonClick()
	{
		getNoticeSuccess = true;
	}

	/// <summary>
	/// Requests the notice table. On a timeout or a parse error, it hands retry and cancel
	/// callbacks to ReConnecting and returns without setting getNoticeSuccess, so ShowEffect keeps
	/// waiting until one of them runs. Any reply that parses sets the flag, whether the result is
	/// true or false.
	/// </summary>
	IEnumerator SendClientGetNotice ()
	{
		AS_Tracer tracer = new AS_Tracer(">>>> SendClientGetNotice");
		AS_ClientGetNotice clientGetNotice = new AS_ClientGetNotice();
		clientGetNotice.Execute();
		
		do
		{
			yield return null;
			if (clientGetNotice.IsTimeout()) { AS_ConnectingMsgClass.ReConnecting(ClientGetNotice, CancelButtonClick); yield break; }
		}
		while (!clientGetNotice.CheckReply());
		
		if (clientGetNotice.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientGetNotice, CancelButtonClick);
			yield break;
		}
		
		if (clientGetNotice.result)
		{
			getNoticeSuccess = true;
			AS_Log.Log("AS_ClientGetNotice Success");
		}
		else
		{
			AS_Log.Error("AS_ClientGetNotice Fail");
			getNoticeSuccess = true;
		}
		tracer.Exit();
	}
	
	/// <summary>
	/// Downloads the system notice's banner only when it is not already cached. Timeouts and parse
	/// failures still end with DonwloadImageSuccess set, so ShowSystemNoticeDetail moves on and
	/// falls back to text if the file can't be read.
	/// </summary>
	IEnumerator DownLoadSystemImage()
	{
		if(string.IsNullOrEmpty(SystemNotice.image))
		{
			DonwloadImageSuccess = true;
			yield break;
		}
		
		string url = Application.persistentDataPath + "/Image/" + SystemNotice.image;
		
		if(!File.Exists(url))
		{
			AS_Log.Warning(">>download: " + url);
			
			AS_ConnectingMsgClass.Show();
			
			AS_ClientImageLoader imageLoader = new AS_ClientImageLoader();
			imageLoader.Execute( SystemNotice.image );
			do
			{
				yield return null;
				if (imageLoader.IsTimeout()) { AS_Log.Log("Time out, load : " + SystemNotice.image); break; }
			}
			while (!imageLoader.CheckReply());

			AS_ConnectingMsgClass.hide();
			
			if (imageLoader.ParseError())
			{
				AS_Log.Error("Parse Reply Fail");
			}
		}
		DonwloadImageSuccess = true;
	}
}
