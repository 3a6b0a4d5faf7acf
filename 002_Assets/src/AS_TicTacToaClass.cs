/*
 * Runs the achievement stamp board. CreateUI builds the prefab hidden, and Show activates it and
 * starts CheckAchievement. CheckAchievement pushes pending achievement updates, then collects into
 * PageMapList the tables that are active now and whose prerequisite is met. BuildStamp lays out a
 * line×line grid for curPage, binding each cell to one achievement id. StampHideEfffect animates
 * cells newly completed since they were last recorded in the shared AchievementClearList. While
 * Effect is true, page buttons and the back key are ignored. Each page also loads a title sprite
 * and a banner background, downloading the banner first when it is not stored locally.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;

public class AS_TicTacToaClass : MonoBehaviour
{
	public bool isDebug = false;

	public GameObject TicTacToaLayer;
	private UIFadeInOut FadeInOut;
	public MeshRenderer MeshBG;
	public tk2dSprite Title;
	public GameObject Info;
	public TextMesh Dec;
	public TextMesh endTime;
	public TextMesh endTimeShd;
	public GameObject Stamp;
	public GameObject Dummy3x3, Dummy4x4, Dummy5x5;
	public GameObject BackButton;
	public GameObject NextButton;

	/// <summary>
	/// Cell objects of the current page in row-major order; cell i*line+j is bound to
	/// table.achievement[i*line+j].
	/// </summary>
	private List<GameObject> StampList = new List<GameObject>();

	private int curPage = 0;
	/// <summary>
	/// Indices into AS_TicTacToeTable.Instance.Table for the pages that can be shown; curPage
	/// indexes this list.
	/// </summary>
	private List<int> PageMapList = new List<int>();

	private bool haveBeginner = true;

	private string curBG;

	public static AS_TicTacToaClass instance = null;

	private tk2dSpriteCollectionData CollectionData;

	/// <summary>
	/// True while StampHideEfffect plays its stamp animation; it blocks page turns and the back
	/// key.
	/// </summary>
	private bool Effect = false;

	private AS_BackButtonClass BackButtonChecker;

	// Use this for initialization
	void Awake()
	{
		instance = this;

		BackButtonChecker = gameObject.GetComponent<AS_BackButtonClass>();

		MeshBG.GetComponent<Renderer>().material.shader = Shader.Find("Unlit Texture Alpha Blended");
		MeshBG.GetComponent<Renderer>().material.color = new Color(1, 1, 1, 1);

		// Walks the clear list from the end and drops every id whose achievement is missing or
		// below its required count, so only completed ids stay marked as already stamped.
		int i_end = AS_TicTacToeTable.Instance.AchievementClearList.Count - 1;
		for(int i=i_end; i >= 0; i--)
		{
			AS_AchievementDefine complete = AS_AchievementsCheck.GetComplete(AS_TicTacToeTable.Instance.AchievementClearList[i], 1);
			if(complete == null ||
				complete.curCount < complete.cdCount)
			{
				AS_TicTacToeTable.Instance.AchievementClearList.Remove(AS_TicTacToeTable.Instance.AchievementClearList[i]);
			}
		}
	}

	void Start()
	{
		StartCoroutine(LoadCollectionData());
	}

	private IEnumerator LoadCollectionData()
	{
		// CollectionData stays null until this finishes; coLoadTitle waits on it before setting
		// the title sprite.
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(TicTacToaLayer, AS_Define.GetLocalizationPath() + "/UI/TicTacToaTextSpriteCollection", false);

		while(!loader.Loaded)
			yield return null;

		CollectionData = loader.Data;
		loader.Reset();
	}
	// Update is called once per frame
	void Update()
	{
		if(Effect == false && BackButtonChecker.IsBackButtonClick(true))
		{
			CloseButton();
		}
	}

	void OnDestroy()
	{
		instance = null;
	}

	public static void CreateUI()
	{
		// Only one board exists at a time. The new copy is parented under the main UI camera
		// anchor, keeps the prefab's local position and stays inactive until Show.
		if(AS_TicTacToaClass.instance == null)
		{
			GameObject res = Resources.Load("UIPrefabs/TicTacToaLayer", typeof(GameObject)) as GameObject;
			GameObject go = GameObject.Instantiate(res) as GameObject;

			go.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			go.transform.localPosition = res.transform.localPosition;

			go.SetActive(false);
		}
	}

	public static void DestroyUI()
	{
		if(AS_TicTacToaClass.instance != null)
		{
			// Destroys the whole layer object and clears instance, so a later CreateUI builds a
			// new board.
			Destroy(AS_TicTacToaClass.instance.TicTacToaLayer);
			AS_TicTacToaClass.instance = null;
		}
	}

	void CloseButton()
	{
		DestroyUI();
	}

	public void Show()
	{
		TicTacToaLayer.SetActive(true);
		TicTacToaLayer.GetComponent<UIFadeInOut>().ScaleEffect(0.4f, false);

		curPage = 0;

		StartCoroutine(CheckAchievement());
	}

	IEnumerator CheckAchievement()
	{
		// When a daily reset is in progress, waits for it to finish and closes its UI before any
		// achievement counts are read.
		AS_AchievementDailyStateClass daily = AS_AchievementDailyStateClass.CheckNResetDaily();
		if(daily != null)
		{
			while(!daily.resetComplete)
				yield return null;

			AS_AchievementDailyStateClass.DestroyUI();
		}

		// Feeds the login count, rank, gained characters and friend count to the achievement
		// checker and applies the resulting batches in order; each SetAchievement waits until
		// AS_AchievementState reports loaded.
		List<AS_AchievementDefine> newAchievement = new List<AS_AchievementDefine>();

		newAchievement.AddRange(AS_AchievementsCheck.getUpdate(AS_AchievementType.GROUP_N, AS_AchievementType.LOGIN, 
			AS_GlobalData.Instance.playerData.achievementLoginCount));

		newAchievement.AddRange(AS_AchievementsCheck.getUpdate(AS_AchievementType.GROUP_N, AS_AchievementType.LEVEL, 
			AS_GlobalData.Instance.playerData.playerRank));

		newAchievement.AddRange(AS_AchievementsCheck.getUpdate(AS_AchievementType.GROUP_N, AS_AchievementType.CHAR, 
			AS_GlobalData.Instance.CharGainTotal()));

		newAchievement.AddRange(AS_AchievementsCheck.getUpdate(AS_AchievementType.GROUP_N, AS_AchievementType.FRIEND, 
			AS_GlobalData.Instance.friendData.Count));

		yield return StartCoroutine(SetAchievement(newAchievement));

		newAchievement.Clear();
		newAchievement.AddRange(AS_AchievementsCheck.getUpdateQuestComplete());
		newAchievement.AddRange(AS_AchievementsCheck.getUpdateAllCharLevel());

		if(newAchievement.Count > 0)
		{
			AS_Log.Log("### Char Level Max Achievement " + newAchievement.Count);
		}

		yield return StartCoroutine(SetAchievement(newAchievement));

		newAchievement.Clear();
		newAchievement.AddRange(AS_AchievementsCheck.getAllUpdateComplete());

		yield return StartCoroutine(SetAchievement(newAchievement));

		newAchievement.Clear();
		newAchievement.AddRange(AS_AchievementsCheck.getAllUpdateComplete());

		yield return StartCoroutine(SetAchievement(newAchievement));

		newAchievement.Clear();

		// A table whose start equals end has no time window and is always eligible; otherwise the
		// server-adjusted time must lie strictly between start and end. A depend of 0 means no
		// prerequisite, and any other value requires that achievement to be complete.
		for(int i=0;i<AS_TicTacToeTable.Instance.Table.Count;i++)
		{
			AS_TicTacToeDef table = AS_TicTacToeTable.Instance.Table[i];
			if(table.start == table.end)
			{
				if(table.depend == 0 || AS_AchievementsCheck.GetComplete(table.depend, 1) != null)
				{
					PageMapList.Add(i);
				}
			}
			else
			{
				// Shifts local time back by serverTSOffset seconds so the window is checked
				// against server time.
				DateTime now = DateTime.Now -  TimeSpan.FromSeconds(AS_GlobalData.Instance.serverTSOffset);
				if(table.start < now && now < table.end)
				{
					if(table.depend == 0 || AS_AchievementsCheck.GetComplete(table.depend, 1) != null)
					{
						PageMapList.Add(i);
					}
				}
			}
		}

		BuildStamp();
	}

	IEnumerator SetAchievement(List<AS_AchievementDefine> list)
	{
		// An empty batch returns at once without touching AS_AchievementState.
		if(list.Count <= 0)
			yield break;

		AS_AchievementState.SetAchievement(list, false);

		while(!AS_AchievementState.instance.loaded)
			yield return null;
	}

	public void SetDec(string str)
	{
		if(string.IsNullOrEmpty(str))
			return;

		Info.gameObject.SetActive(true);
		Dec.text = str.LimitMultiLine(18);

		Info.GetComponent<UIFadeInOut>().ScaleEffect(0.5f, 1.05f, 3.5f, false);
	}

	public void DisableDec()
	{
		Info.gameObject.SetActive(false);
	}

	IEnumerator LineEffect(int line)
	{
		yield return new WaitForSeconds(0.05f);

		AS_TicTacToeDef table = AS_TicTacToeTable.Instance.Table[PageMapList[curPage]];
		int lineMax = table.line;

		// Cell spacing is 240 for a 3×3 grid, 190 for 4×4 and 155 for 5×5. The line spans from the
		// first to the last cell centre, so a 3×3 grid gives (3-1)*240 = 480.
		float w = 240f;
		if(lineMax == 4)
			w = 190f;
		else if(lineMax == 5)
			w = 155f;
			
		w = (lineMax - 1) * w;

		for(int i=0;i<StampList.Count;i++)
		{
			StampList[i].transform.Find("ButtonGraphic/Effect").gameObject.SetActive(false);
		}

		Vector3 linePos;
		GameObject go;
		if(line < lineMax)
		{
			linePos = StampList[line * lineMax].transform.localPosition;
			go = Stamp.transform.Find("LineRow").gameObject;

			for(int i=0;i<lineMax;i++)
			{
				StampList[line * lineMax + i].transform.Find("ButtonGraphic/Effect").gameObject.SetActive(true);
			}
		}
		else if(line < lineMax * 2)
		{
			linePos = StampList[line - lineMax].transform.localPosition;
			go = Stamp.transform.Find("LineCol").gameObject;

			for(int i=0;i<lineMax;i++)
			{
				StampList[i * lineMax + (line - lineMax)].transform.Find("ButtonGraphic/Effect").gameObject.SetActive(true);
			}
		}
		else if(line == lineMax * 2)
		{
			// Diagonals are about √2 times longer: 480 * 1.414 ≈ 679 on a 3×3 grid.
			w *= 1.414f;
			linePos = StampList[0].transform.localPosition;
			go = Stamp.transform.Find("LineX1").gameObject;

			for(int i=0;i<lineMax;i++)
			{
				StampList[i * lineMax + i].transform.Find("ButtonGraphic/Effect").gameObject.SetActive(true);
			}
		}
		else
		{
			w *= 1.414f;
			// The anti-diagonal starts at the bottom-left cell; on a 3×3 grid the lit cells are
			// (2-i)*3+i = 6, 4, 2.
			linePos = StampList[(lineMax - 1) * lineMax].transform.localPosition;
			go = Stamp.transform.Find("LineX2").gameObject;

			for(int i=0;i<lineMax;i++)
			{
				StampList[(lineMax - i - 1) * lineMax + i].transform.Find("ButtonGraphic/Effect").gameObject.SetActive(true);
			}
		}

		// Places the line in front of the cells, which sit at z -1.
		linePos.z = -5f;

		tk2dSlicedSprite lineTss = go.GetComponent<tk2dSlicedSprite>();
		lineTss.dimensions = new Vector2(w, 15f);
		lineTss.gameObject.SetActive(true);
		lineTss.transform.localPosition = linePos;

		Color color = lineTss.color;
		color.a = 0f;

		Vector3 scale = lineTss.transform.localScale;
		scale.x = 0;

		// Alpha grows by 10 per second and x-scale by 5 per second, both clamped to 1. The line
		// fades in within about 0.1 s and finishes stretching in about 0.2 s, then stays 0.4 s
		// before hiding.
		do
		{
			color.a += Time.deltaTime * 10f;
			scale.x += Time.deltaTime * 5f;

			if(color.a > 1)
				color.a = 1;

			if(scale.x > 1)
				scale.x = 1;

			lineTss.color = color;
			lineTss.transform.localScale = scale;

			yield return null;
		} while(scale.x < 1);

		yield return new WaitForSeconds(0.4f);

		lineTss.gameObject.SetActive(false);
	}

	IEnumerator StampHideEfffect()
	{
		UIFadeInOut fade = TicTacToaLayer.GetComponent<UIFadeInOut>();
		// Waits for the layer's opening scale effect to end before judging new stamps.
		while(!fade.IsScaleHideEnd())
			yield return null;

		AS_TicTacToeDef table = AS_TicTacToeTable.Instance.Table[PageMapList[curPage]];
		List<int> buf = new List<int>();
		for(int i=0;i<table.achievement.Count;i++)
		{
			int id = table.achievement[i];
			AS_AchievementDefine complete = AS_AchievementsCheck.GetComplete(id, 1);
		
			// Collects the cell indices of achievements that are complete but not yet in the clear
			// list. Their ids are added at once, so the next build will not animate them again.
			if(complete != null &&
				complete.curCount >= complete.cdCount &&
				AS_TicTacToeTable.Instance.AchievementClearList.IndexOf(id) == -1)
			{
				buf.Add(i);
				AS_TicTacToeTable.Instance.AchievementClearList.Add(id);
			}
		}

		if(buf.Count > 0)
			Effect = true;

		// Lights each new cell's effect 0.1 s apart and waits 1.4 s. It then moves each cell to z
		// -2 and plays its hide effect, 0.3 s apart.
		for(int i=0;i<buf.Count;i++)
		{
			yield return new WaitForSeconds(0.1f);

			StampList[buf[i]].transform.Find("ButtonGraphic/Effect").gameObject.SetActive(true);
		}

		yield return new WaitForSeconds(1.4f);

		for(int i=0;i<buf.Count;i++)
		{
			Vector3 tempPos = StampList[buf[i]].transform.localPosition;
			tempPos.z = -2.0f;

			StampList[buf[i]].transform.localPosition = tempPos;

			
			StampList[buf[i]].transform.Find("ButtonGraphic").GetComponent<UIFadeInOut>().ScaleHideEffectEx(false);
		
			yield return new WaitForSeconds(0.3f);
		}

		Effect = false;
	}

	void BuildStamp()
	{
		// Debug mode forgets all recorded stamps, so every completed achievement animates again.
		if(isDebug)
			AS_TicTacToeTable.Instance.AchievementClearList.Clear();

		StartCoroutine(coLoadTitle());
		LoadBG();

		Dec.text = string.Empty;
		// With no eligible pages the grid is not built; coLoadTitle and LoadBG also return early
		// in this case.
		if(curPage >= PageMapList.Count)
			return;

		AS_TicTacToeDef table = AS_TicTacToeTable.Instance.Table[PageMapList[curPage]];
		// Only time-limited tables show an end time.
		endTimeShd.text = endTime.text = (table.start != table.end) ? table.end.ToString() : string.Empty;

		BackButton.SetActive(curPage > 0);

		bool next = true;

		NextButton.SetActive(next && curPage < PageMapList.Count - 1);

		int line = table.line;

		float w = 240f;
		if(line == 4)
			w = 190f;
		else if(line == 5)
			w = 155f;
			
		// Centres the grid on the parent. For 4×4 with spacing 190, the first cell sits at (-285,
		// 285) and cell i=1, j=2 at (95, 95).
		float w_start = (line - 1) * w * -0.5f;
		float h_start = (line - 1) * w * 0.5f;

		GameObject dummyStamp = Dummy3x3;
		if(line == 4) 
			dummyStamp = Dummy4x4;
		else if(line == 5) 
			dummyStamp = Dummy5x5;

		// Old cells are destroyed and the list cleared, so every cell of the page is a fresh clone
		// of the template for its size.
		for(int i=0;i<StampList.Count;i++)
			Destroy(StampList[i]);

		StampList.Clear();
		for(int i=0;i<line;i++)
		{
			for(int j=0;j<line;j++)
			{
				int index = i * line + j;
				GameObject t = null;

				if(index >= StampList.Count)
				{
					t = Instantiate(dummyStamp);
					StampList.Add(t);
				}
				else
					t = StampList[index];

				t.SetActive(true);

				// Clones are parented and scaled like the 3×3 template, whichever template was
				// cloned.
				t.transform.parent = Dummy3x3.transform.parent;
				t.transform.localScale = Dummy3x3.transform.localScale;
				
				t.transform.localPosition = new Vector3(w_start + j * w, h_start + i * -w, -1);

				// Cell labels are 1-based; table.achievement is read up to index line*line-1.
				t.GetComponent<AS_TicTacToaButtonClass>().SetInfo(index + 1, table.achievement[index], this.gameObject);
			}
		}

		StartCoroutine(StampHideEfffect());
	}

	void BackPageClick()
	{
		if(Effect == true)
			return;

		// BuildStamp shows BackButton only when curPage > 0.
		curPage--;
		BuildStamp();
	}

	void NextPageClick()
	{
		if(Effect == true)
			return;

		// BuildStamp shows NextButton only when a later page exists.
		curPage++;
		BuildStamp();
	}

	private IEnumerator coLoadTitle()
	{
		while(CollectionData == null)
			yield return null;

		if(curPage >= PageMapList.Count)
			yield break;

		AS_TicTacToeDef table = AS_TicTacToeTable.Instance.Table[PageMapList[curPage]];
		// Tables without a time window get the newbie title sprite, and time-limited ones get the
		// event title.
		Title.SetSprite(CollectionData, (table.start == table.end) ? "compassnewbie_title2" : "compassevent_title2");
	}

	private void LoadBG()
	{
		if(curPage >= PageMapList.Count)
			return;

		var table = AS_TicTacToeTable.Instance.Table[PageMapList[curPage]];
		// Skips reloading when the new page uses the banner already shown.
		if(curBG == table.Banner)
		{
			return;
		}

		curBG = table.Banner;

		// An empty banner name hides the background renderer.
		if(string.IsNullOrEmpty(table.Banner))
		{
			MeshBG.GetComponent<Renderer>().enabled = false;
			return;
		}

		// A banner missing from the local image folder is downloaded first, and the connecting
		// message is shown meanwhile.
		if(System.IO.File.Exists(Application.persistentDataPath + "/Image/" + table.Banner) == false)
		{
			AS_ConnectingMsgClass.Show();

			DownloadBG();
			return;
		}

		StartCoroutine(coLoadBG());
	}

	private IEnumerator coLoadBG()
	{
		var table = AS_TicTacToeTable.Instance.Table[PageMapList[curPage]];

		string url = "file://" + Application.persistentDataPath + "/Image/" + table.Banner;

		WWW www = new WWW(url);

		yield return www;

		try
		{
			// Only a texture wider than 32 pixels replaces the current one; otherwise the previous
			// texture stays, and the renderer is still enabled below.
			if ((www.texture != null) && (www.texture.width > 32))
			{
				MeshBG.material.mainTexture = www.texture;
			}
		}
		catch (Exception e)
		{
			AS_Log.Error("ERROR: Data parsing error. File:" + url);
			AS_Log.Error("Exception:" + e.ToString());
			MeshBG.material.mainTexture = null;
		}

		www.Dispose();
		www = null;

		MeshBG.GetComponent<Renderer>().enabled = true;
		Resources.UnloadUnusedAssets();
	}

	void DownloadBG()
	{
		StartCoroutine(coDownloadBG());
	}

	private IEnumerator coDownloadBG()
	{
		AS_ClientImageLoader command = new AS_ClientImageLoader();

		var table = AS_TicTacToeTable.Instance.Table[PageMapList[curPage]];
		command.Execute(table.Banner);

		do
		{
			yield return null;

			// On timeout, the connecting dialog gets DownloadBG as its retry callback and this
			// attempt ends.
			if(command.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(DownloadBG, null);
				yield break;
			}

		} while(!command.CheckReply());

		AS_ConnectingMsgClass.hide();

		// A parse error is logged and ends the attempt, leaving the background unchanged.
		if(command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail - AS_TicTacToaClass");
			yield break;
		}

		// After a successful reply, reads the banner from the local image folder through coLoadBG.
		StartCoroutine(coLoadBG());
	}
}
