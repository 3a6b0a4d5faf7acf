/*
 * Drives one tile of the gacha title carousel. On press and release it reports to its
 * AS_GachaTitleClass owner, which treats a release within 20 units of the press point as a tap
 * that selects the gacha and any larger movement as the end of a drag. On icon objects the same
 * component runs a once-a-second countdown of Seconds, showing only its largest whole unit.
 */
using UnityEngine;
using System.Collections;

/**
 * ガチャメインUI.タイトルのボタン
 * 
 * */
public class AS_GachaTitleButton : MonoBehaviour
{
	public AS_GachaTitleClass GachaTitle;

	public GameObject TimeObject;

	public Vector3 orgPos;

	public int Index;
	public int GachaID;
	public int Seconds;

	void DraggableButtonDown() {
		if(GachaTitle) {
			GachaTitle.TitleDragButtonDown(Index);
		}
		orgPos = transform.localPosition;
	}
	
	void DraggableButtonRelease() {
		// Squared distances are compared, so the threshold is 20 local units and no square root is
		// needed.
		if((transform.localPosition - orgPos).sqrMagnitude < (20f * 20f)) {
			if(GachaTitle) {
				GachaTitle.SelectGacha(Index, GachaID);
			}
		} else {
			if(GachaTitle) {
				GachaTitle.TitleDragButtonUp();
			}
		}
	}

	public void StartTime() {
		StartCoroutine(valiTime());
	}

	/// <summary>
	/// Once started it loops for the object's lifetime and never ends on its own, so each StartTime
	/// call adds another loop that also decrements Seconds.
	/// </summary>
	IEnumerator valiTime () {
		GameObject goD = TimeObject.transform.Find("TimeD").gameObject;
		GameObject goH = TimeObject.transform.Find("TimeH").gameObject;
		GameObject goM = TimeObject.transform.Find("TimeM").gameObject;

		var tm = TimeObject.GetComponent<tk2dTextMesh>();

		while(true) {
			// Seconds drops before the first display, so the first value shown is one second less
			// than the value that was set.
			Seconds --;
			if(Seconds < 0) Seconds = 0;

			// Example: Seconds 90061 gives Min 1501, Hour 25, Day 1, so "1" is shown with the
			// TimeD marker.
			int Min = Seconds / (60);
			int Hour = Min / (60);
			int Day = Hour / (24);

			if(TimeObject != null) {
				TimeObject.SetActive(true);
				goD.SetActive(false);
				goH.SetActive(false);
				goM.SetActive(false);

				if(Day > 0) {
					tm.text = Day.ToString();
					goD.SetActive(true);
				}
				else if(Hour > 0) {
					tm.text = Hour.ToString();
					goH.SetActive(true);
				}
				else if(Min > 0) {	//1分以下は1分扱い
					tm.text = Min.ToString();
					goM.SetActive(true);
				}
				else if(Seconds > 0) {
					tm.text = "1";
					goM.SetActive(true);
				} else {
					TimeObject.SetActive(false);
				}

			}

			yield return new WaitForSeconds(1);
		}
	}
}
