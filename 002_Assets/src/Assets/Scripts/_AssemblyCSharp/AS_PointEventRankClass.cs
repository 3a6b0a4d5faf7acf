/*
 * Show keeps the event id and callback, shows the page and fetches the ranking, and a successful
 * reply rebuilds the rows through BuildList and SetRow. A timeout or an unreadable reply hands
 * retry and close to the reconnect dialog. A refusal shows the server's message and closes.
 * CloseButton runs the callback before the page hides.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// The ranking page of the point event (RankLayer of PointEventMainLayer): the top players and the player's own rank.
public class AS_PointEventRankClass : MonoBehaviour {

	const int RANK_LENGTH = 100;

	int EventID = 0;
	System.Action Callback = null;
	List<GameObject> RankList = new List<GameObject>();

	public void Show(int eventID, System.Action callback)
	{
		EventID = eventID;
		Callback = callback;
		gameObject.SetActive(true);
		transform.Find("ScrollableArea/Content/Dummy").gameObject.SetActive(false);

		AS_Client.NewSeqNo();
		AS_ConnectingMsgClass.Show();
		ClientGetPointEventRank();
	}

	public void CloseButton()
	{
		if (Callback != null)
			Callback();
		gameObject.SetActive(false);
	}

	void ClientGetPointEventRank()
	{
		StartCoroutine(SendClientGetPointEventRank());
	}

	IEnumerator SendClientGetPointEventRank()
	{
		AS_ClientGetPointEventRank command = new AS_ClientGetPointEventRank();
		command.Execute(EventID, 1, RANK_LENGTH);
		// The yield comes before the checks, so the reply is read one frame after Execute at the
		// earliest.
		do {
			yield return null;
			if (command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(ClientGetPointEventRank, CloseButton);
				yield break;
			}
		} while (!command.CheckReply());
		AS_ConnectingMsgClass.hide();

		if (command.ParseError()) {
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientGetPointEventRank, CloseButton);
			yield break;
		}

		if (command.result) {
			// The player's own point and rank are kept in the global data before the rows are
			// drawn.
			AS_GlobalData.Instance.PointEventPoint = command.RankSelf.point;
			AS_GlobalData.Instance.PointEventRank = command.RankSelf.rank;
			BuildList(command.RankSelf, command.RankList);
		} else {
			AS_MessageClass.Show(command.promptMsg);
			CloseButton();
		}
	}

	void BuildList(AS_PointEventRank self, List<AS_PointEventRank> list)
	{
		// Rows from an earlier Show are destroyed first, so fetching again does not stack copies.
		for (int i = 0; i < RankList.Count; i++)
			Destroy(RankList[i]);
		RankList.Clear();

		SetRow(transform.Find("Self"), self);

		GameObject dummy = transform.Find("ScrollableArea/Content/Dummy").gameObject;
		for (int i = 0; i < list.Count; i++) {
			GameObject obj = (GameObject)Instantiate(dummy);
			obj.name = "Rank" + list[i].rank;
			obj.transform.parent = dummy.transform.parent;
			obj.transform.localScale = dummy.transform.localScale;
			// Each copy sits 0.2 below the one before it, so the third row (i = 2) is 0.4 below
			// the template.
			obj.transform.localPosition = dummy.transform.localPosition + new Vector3(0f, -0.2f * i, 0f);
			obj.SetActive(true);
			SetRow(obj.transform, list[i]);
			RankList.Add(obj);
		}
		// The content is 0.2 per row plus 0.05, so 100 rows give a length of 20.05.
		transform.Find("ScrollableArea").GetComponent<tk2dUIScrollableArea>().ContentLength = 0.2f * list.Count + 0.05f;
	}

	void SetRow(Transform row, AS_PointEventRank rank)
	{
		// A row counts as ranked only when both its rank and its point are positive; otherwise it
		// shows "-".
		bool ranked = rank.rank > 0 && rank.point > 0;
		row.Find("Rank").GetComponent<tk2dTextMesh>().text = ranked ? rank.rank.ToString() : "-";
		row.Find("Point").GetComponent<tk2dTextMesh>().text = rank.point.ToString();
		// With a null name, the row keeps its previous name text.
		if (rank.name != null)
			row.Find("Name").GetComponent<TextMesh>().text = rank.name;
		Transform crown = row.Find("TextRank1/Crown");
		crown.gameObject.SetActive(ranked && rank.rank <= 3);
		// Ranks 1 to 3 get their own crown sprite; rank 2, for example, takes "ranking_crown2".
		if (ranked && rank.rank <= 3)
			crown.GetComponent<tk2dSprite>().SetSprite("ranking_crown" + rank.rank);
	}
}
