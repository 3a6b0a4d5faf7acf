/*
 * Lists the explore maps and lets the player open one, see its zones with the character set in
 * each, and collect from or close it, all through server requests. Show resets the view and
 * fetches the list. Each request runs as a coroutine that polls its command every frame, retries
 * through the reconnect message on a timeout or a parse error, and rebuilds the rows with
 * BuildList on success. CurMap is the map whose zones are shown and survives rebuilds; ActionMap
 * is the map a dialog or request acts on and is set before the request starts. Zone taps open
 * MS_Explore2DetailClass, which DestroyUI tears down together with the character list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// Explore (home menu): the maps of MS_Explore2Table, open one, its zones and their characters (MS_Explore2DetailClass),
// collect what the zones gathered, close a map.
public class MS_Explore2Class : MonoBehaviour
{
	public GameObject TitleLayer;
	public tk2dUIScrollableArea ScrollableArea;
	public GameObject DummyMap;			// a map row: "Name", "State" texts
	public GameObject ZoneLayer;		// the zones of the chosen map
	public GameObject DummyZone;		// a zone row: "Name" text, "SlotButton" (AS_CharacterBoxButtonClass)
	public tk2dTextMesh TextCount;		// open maps / limit

	private List<GameObject> rowList = new List<GameObject>();
	private List<GameObject> zoneRowList = new List<GameObject>();
	/// <summary>
	/// 0 means no map's zones are shown; BackButton and BuildList reset it together with hiding
	/// ZoneLayer.
	/// </summary>
	private int CurMap = 0;
	/// <summary>
	/// The confirm callbacks take no arguments, so the clicked map is kept here until the request's
	/// Execute reads it.
	/// </summary>
	private int ActionMap = 0;

	public static MS_Explore2Class instance;

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		instance = null;
	}

	public static void CreateUI()
	{
		if (instance == null)
		{
			GameObject prefabObject = (GameObject)Resources.Load("UIPrefabs/Explore2Layer", typeof(GameObject));
			GameObject UIInstance = (GameObject)GameObject.Instantiate(prefabObject);
			UIInstance.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			UIInstance.transform.localPosition = prefabObject.transform.localPosition;
			UIInstance.SetActive(false);
		}
	}

	public static void DestroyUI()
	{
		MS_Explore2CharListClass.DestroyUI();
		MS_Explore2DetailClass.DestroyUI();
		if (instance != null)
		{
			GameObject.Destroy(instance.gameObject);
			instance = null;
		}
	}

	public void Show()
	{
		gameObject.SetActive(true);
		AS_BackBarClass.Show(BackButton, TitleLayer);
		DummyMap.SetActive(false);
		DummyZone.SetActive(false);
		ZoneLayer.SetActive(false);
		CurMap = 0;

		// Each request here starts with a new sequence number and the connecting message, which
		// the coroutine hides once a reply arrives.
		AS_Client.NewSeqNo();
		AS_ConnectingMsgClass.Show();
		ClientExplore2ListGet();
	}

	public void Hide()
	{
		AS_BackBarClass.Hide();
		TitleLayer.transform.parent = transform;
		gameObject.SetActive(false);
		AS_MainButtonBarClass.instance.HideComplete();
	}

	public void BackButton()
	{
		if (MS_Explore2DetailClass.instance != null || ZoneLayer.activeSelf)
			AS_BackBarClass.Show(BackButton, TitleLayer);	// the bar hid itself on the tap: it stays for the map list
		if (MS_Explore2DetailClass.instance != null)
		{
			MS_Explore2CharListClass.DestroyUI();	// with the character list the detail opened
			MS_Explore2DetailClass.DestroyUI();
			return;
		}
		if (ZoneLayer.activeSelf)
		{
			CurMap = 0;
			ZoneLayer.SetActive(false);
			return;
		}
		AS_MainButtonBarClass.instance.ToHome();
	}

	// the screen's texts: its block of the string table (as MS_Explore2DetailClass's), after the detail's
	// 1 open, 2 not open, 3 open this map?, 4 leader zone, 5 zone, 6 set the leader first, 7 close this map?, 8 collected {0} G, 9 map
	string Text(int n)
	{
		// The text number is offset by 100 past the start ID, so Text(9) reads string start + 109.
		return ST.s(GetComponent<UITextMeshClass>().GetStartID() + 100 + n);
	}

	// ---- the map list ----
	void BuildList()
	{
		for (int i = 0; i < rowList.Count; i++)
			Destroy(rowList[i]);
		rowList.Clear();

		// The keys are sorted so that rows appear in ascending map number whatever the dictionary
		// order.
		List<int> maps = new List<int>(MS_Explore2Table.Instance().dataMap.Keys);
		maps.Sort();
		for (int i = 0; i < maps.Count; i++)
		{
			GameObject obj = (GameObject)Instantiate(DummyMap);
			obj.name = maps[i].ToString();
			obj.transform.parent = DummyMap.transform.parent;
			obj.transform.localScale = DummyMap.transform.localScale;
			obj.transform.localPosition = DummyMap.transform.localPosition + new Vector3(0f, -0.22f * i, 0f);
			obj.SetActive(true);
			obj.transform.Find("Name").GetComponent<TextMesh>().text = Text(9) + " " + maps[i];
			obj.transform.Find("State").GetComponent<TextMesh>().text = AS_GlobalData.Instance.exploreMap.ContainsKey(maps[i]) ? Text(1) : Text(2);
			rowList.Add(obj);
		}
		ScrollableArea.ContentLength = 0.22f * maps.Count + 0.05f;
		TextCount.text = AS_GlobalData.Instance.playerData.exploreCount + " / " + AS_GlobalData.Instance.playerData.exploreLimit;

		// After a rebuild, the open zone view is redrawn only if the refreshed exploreMap still
		// holds CurMap; otherwise the zone layer hides.
		if (CurMap > 0)
		{
			if (AS_GlobalData.Instance.exploreMap.ContainsKey(CurMap))
				ShowZone(CurMap);
			else
			{
				CurMap = 0;
				ZoneLayer.SetActive(false);
			}
		}
	}

	// a map row: an open map shows its zones, a closed one asks to open it
	public void MapButtonClick(int map)
	{
		if (AS_GlobalData.Instance.exploreMap.ContainsKey(map))
		{
			ShowZone(map);
			return;
		}
		ActionMap = map;
		AS_MessageDialogClass.Show(Text(3), OpenConfirm, null);
	}

	void OpenConfirm()
	{
		AS_Client.NewSeqNo();
		AS_ConnectingMsgClass.Show();
		ClientExplore2Open();
	}

	// ---- the zones of an open map ----
	void ShowZone(int map)
	{
		// CurMap is set first because RefreshExploreChar, called below for each row, reads it.
		CurMap = map;
		ZoneLayer.SetActive(true);
		for (int i = 0; i < zoneRowList.Count; i++)
			Destroy(zoneRowList[i]);
		zoneRowList.Clear();

		MS_Explore2Define define = MS_Explore2Table.Instance().Find(map);
		for (int i = 0; i < define.zoneList.Count; i++)
		{
			int zone = define.zoneList[i];
			GameObject obj = (GameObject)Instantiate(DummyZone);
			obj.name = zone.ToString();
			obj.transform.parent = DummyZone.transform.parent;
			obj.transform.localScale = DummyZone.transform.localScale;
			obj.transform.localPosition = DummyZone.transform.localPosition + new Vector3(0f, -0.22f * i, 0f);
			obj.SetActive(true);
			zoneRowList.Add(obj);
			// Runs after the row is named and added, since RefreshExploreChar finds the row by
			// that name in zoneRowList.
			RefreshExploreChar(zone);
		}
	}

	// the character shown on a zone row (the leader's on the leader zone)
	public void RefreshExploreChar(int questID)
	{
		GameObject row = zoneRowList.Find(x => x.name == questID.ToString());
		MS_ExploreData data = null;
		// An unknown zone, or a map that is not open, leaves the row untouched.
		if (row == null || !AS_GlobalData.Instance.exploreMap.TryGetValue(CurMap, out data))
			return;

		MS_Explore2Define define = MS_Explore2Table.Instance().Find(CurMap);
		MS_ExploreChar c = null;
		if (define.leaderZone == questID)
			c = data.leaderChar;
		else
			data.memberCharList.TryGetValue(questID, out c);

		// With no character set, uid and id are 0: the slot is empty and the name gets no
		// character suffix.
		int uid = (c != null) ? c.UID : 0;
		int id = (c != null) ? c.ID : 0;
		row.transform.Find("SlotButton").GetComponent<AS_CharacterBoxButtonClass>().SetInfo(uid, id, gameObject);
		// For example, member zone 3 holding character ID 12 reads Text(5) + " 3 " + ST.s(600012).
		row.transform.Find("Name").GetComponent<TextMesh>().text = (define.leaderZone == questID ? Text(4) : Text(5)) + " " + questID + ((uid > 0) ? " " + ST.s(600000 + id) : "");
	}

	// a zone: its characters and rewards; the member zones take characters once the leader is set
	public void ZoneButtonClick(int zone)
	{
		MS_ExploreData data = null;
		AS_GlobalData.Instance.exploreMap.TryGetValue(CurMap, out data);
		MS_Explore2Define define = MS_Explore2Table.Instance().Find(CurMap);
		// This ignores taps when the map is not open or when the zone is not in the current map's
		// list.
		if (data == null || define == null || define.zoneList.IndexOf(zone) < 0)
			return;

		// The leader zone is always allowed; member zones need a leader with a UID above 0.
		if (zone != define.leaderZone && (data.leaderChar == null || data.leaderChar.UID <= 0))
		{
			AS_MessageClass.Show(Text(6));
			return;
		}

		MS_Explore2DetailClass.CreateUI();
		MS_Explore2DetailClass.instance.ShowDetail(CurMap, zone);
	}

	public void RewardButtonClick()
	{
		if (CurMap <= 0)
			return;
		MS_Explore2DetailClass.CreateUI();
		// Unlike ZoneButtonClick, this needs no leader and passes 0 as the zone.
		MS_Explore2DetailClass.instance.ShowDetail(CurMap, 0);
	}

	public void CollectButtonClick()
	{
		if (CurMap <= 0)
			return;
		ActionMap = CurMap;
		AS_Client.NewSeqNo();
		AS_ConnectingMsgClass.Show();
		ClientExplore2Collect();
	}

	public void CloseMapButtonClick()
	{
		if (CurMap <= 0)
			return;
		ActionMap = CurMap;
		AS_MessageDialogClass.Show(Text(7), CloseConfirm, null);
	}

	void CloseConfirm()
	{
		AS_Client.NewSeqNo();
		AS_ConnectingMsgClass.Show();
		ClientExplore2Close();
	}

	// ---- requests ----
	void ClientExplore2ListGet()
	{
		StartCoroutine(SendClientExplore2ListGet());
	}

	/// <summary>
	/// This coroutine yields a frame before each reply check. On a timeout it hands
	/// ClientExplore2ListGet to ReConnecting as the retry and ends; the other three requests follow
	/// the same pattern.
	/// </summary>
	IEnumerator SendClientExplore2ListGet()
	{
		MS_ClientExplore2ListGet command = new MS_ClientExplore2ListGet();
		command.Execute();
		do {
			yield return null;
			if (command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(ClientExplore2ListGet);
				yield break;
			}
		} while (!command.CheckReply());
		AS_ConnectingMsgClass.hide();

		// The connecting message was hidden just above, so it is shown again before the retry.
		if (command.ParseError()) {
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientExplore2ListGet);
			yield break;
		}

		if (command.result)
			BuildList();
		else
			AS_MessageClass.Show(command.promptMsg);
	}

	void ClientExplore2Open()
	{
		StartCoroutine(SendClientExplore2Open());
	}

	IEnumerator SendClientExplore2Open()
	{
		MS_ClientExplore2Open command = new MS_ClientExplore2Open();
		command.Execute(ActionMap);
		do {
			yield return null;
			if (command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(ClientExplore2Open);
				yield break;
			}
		} while (!command.CheckReply());
		AS_ConnectingMsgClass.hide();

		if (command.ParseError()) {
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientExplore2Open);
			yield break;
		}

		if (command.result) {
			BuildList();
			// After opening a map, the view jumps straight to that map's zones.
			ShowZone(ActionMap);
		} else {
			AS_MessageClass.Show(command.promptMsg);
		}
	}

	void ClientExplore2Collect()
	{
		StartCoroutine(SendClientExplore2Collect());
	}

	IEnumerator SendClientExplore2Collect()
	{
		MS_ClientExplore2Collect command = new MS_ClientExplore2Collect();
		command.Execute(ActionMap);
		do {
			yield return null;
			if (command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(ClientExplore2Collect);
				yield break;
			}
		} while (!command.CheckReply());
		AS_ConnectingMsgClass.hide();

		if (command.ParseError()) {
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientExplore2Collect);
			yield break;
		}

		if (command.result) {
			// The message is the formatted money line, then one line per item (name 100000 +
			// itemID, then " xcount") and per character (name 600000 + ID).
			string msg = string.Format(Text(8), command.moneyAdded);
			for (int i = 0; i < command.itemList.Count; i++)
				msg += "\n" + ST.s(100000 + command.itemList[i].itemID) + " x" + command.itemList[i].count;
			for (int i = 0; i < command.charList.Count; i++)
				msg += "\n" + ST.s(600000 + command.charList[i].ID);
			AS_MessageDialogClass.Show(msg, null, null, true);
			// The rebuild refreshes the map states and the count, and keeps the current zone view
			// if the map is still open.
			BuildList();
		} else {
			AS_MessageClass.Show(command.promptMsg);
		}
	}

	void ClientExplore2Close()
	{
		StartCoroutine(SendClientExplore2Close());
	}

	IEnumerator SendClientExplore2Close()
	{
		MS_ClientExplore2Close command = new MS_ClientExplore2Close();
		command.Execute(ActionMap);
		do {
			yield return null;
			if (command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(ClientExplore2Close);
				yield break;
			}
		} while (!command.CheckReply());
		AS_ConnectingMsgClass.hide();

		if (command.ParseError()) {
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientExplore2Close);
			yield break;
		}

		// After closing a map, BuildList hides its zones once the map is gone from exploreMap.
		if (command.result)
			BuildList();
		else
			AS_MessageClass.Show(command.promptMsg);
	}
}
