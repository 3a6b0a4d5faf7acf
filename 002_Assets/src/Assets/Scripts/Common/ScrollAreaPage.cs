/*
 * A paged horizontal carousel: pages handed to SetObject are parented under Content and laid out
 * Width apart, and the resting page is shown by placing Content at curPage * -Width. While the
 * drag handle is held, Update makes Content follow it and turns a pull past AutoRange into a call
 * to LastButton or NextButton. Otherwise Update waits for FadeInOut to finish any move, then eases
 * or snaps Content back onto the current page. NextButton and LastButton change curPage, refresh
 * the arrows and dots and fire ScrollCallBack. For LoopScroll, ValiLoop must run after every page
 * is added, so that wrap-around copies sit on both ends.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScrollAreaPage : MonoBehaviour
{
	public bool WithScale = false;
	public bool AutoScroll = false;
	public float ScaleLimit = 0f;
	public bool LoopScroll = false;
	public bool LockScroll = false;
	public float AutoTime = 5;
	public float Width = 540;
	public System.Action ButtonCallBack = null;
	public System.Action ScrollCallBack = null;
	public float Speed = 3000;
	public float AutoRange = 150;
	public float ClickRange = 12.5f;
	/// <summary>
	/// One indicator per page, in the same order as ButtonID; it is filled only while DotLayer is
	/// active.
	/// </summary>
	private List<DotClass> Dot = new List<DotClass>();
	/// <summary>
	/// Page ids in the order they were added; its Count is the page count used for every bound and
	/// wrap.
	/// </summary>
	private List<int> ButtonID = new List<int>();

	private GameObject DragButton = null;
	private GameObject Content = null;
	private UIFadeInOut FadeInOut = null;
	private GameObject ArrowL = null, ArrowR = null;
	private GameObject HeadLoopObject = null, EndLoopObject = null;
	private GameObject HeadObject = null, EndObject = null;
	private GameObject DotLayer = null, DotDummy = null;
	/// <summary>
	/// Index into ButtonID; at rest, Content's x equals curPage * -Width.
	/// </summary>
	private int curPage = 0;
	private bool DragDown = false;
	/// <summary>
	/// Captured in Awake; DragButtonRelease restores it, and Update measures pulls against it.
	/// </summary>
	private Vector3 DragOrgPos;
	private float AutoTimeCount = 0;

	void Awake()
	{
		DragButton = transform.Find("DraggableButton").gameObject;
		DragOrgPos = DragButton.transform.localPosition;
		Content = transform.Find("Content").gameObject;
		FadeInOut = Content.GetComponent<UIFadeInOut>();
		ArrowL = transform.Find("Button").transform.Find("LastButton").gameObject;
		ArrowR = transform.Find("Button").transform.Find("NextButton").gameObject;
		DotLayer = transform.Find("Dot").gameObject;
		DotDummy = DotLayer.transform.Find("Dummy").gameObject;
	}

	// Update is called once per frame
	void Update()
	{
		if (DragDown == true)
		{
			Vector3 temp = Content.transform.localPosition;
			// Content follows the handle's x, offset from the current page's slot: with Width 540,
			// page 1 and the handle at -40, Content sits at -580.
			temp.x = DragButton.transform.localPosition.x + curPage * -Width;
			Content.transform.localPosition = temp;

			// A pull to the right past AutoRange goes back a page, and a pull to the left goes
			// forward. DragDown is cleared first, so one pull changes only one page.
			if ((DragButton.transform.localPosition.x - DragOrgPos.x) > AutoRange)
			{
				DragDown = false;
				LastButton();
			}
			else if ((DragButton.transform.localPosition.x - DragOrgPos.x) < -AutoRange)
			{
				DragDown = false;
				NextButton();
			}
		}
		else
		{
			if (FadeInOut.IsMoveEnd() == true)
			{
				if (LoopScroll == true)
				{
					// After a wrap animation lands on a loop copy, this jumps Content to the real
					// page with no animation. For example, with 3 pages it jumps from -1620 to 0.
					if (Content.transform.localPosition.x != curPage * -Width)
					{
						Vector3 temp = Content.transform.localPosition;
						temp.x = curPage * -Width;
						Content.transform.localPosition = temp;
					}
				}
				else
				{
					// Without looping, a short drag that is let go is eased back to the page.
					if (Content.transform.localPosition.x != curPage * -Width)
					{
						FadeInOut.MoveEffect(Content.transform.localPosition.x, curPage * -Width, Speed);
					}
				}
			}
		}

		UpdateScale();


		if (AutoScroll == true)
		{
			// The timer only runs while idle with at least two pages, and it restarts after any
			// drag or move.
			if (DragDown == false && ButtonID.Count > 1 && FadeInOut.IsMoveEnd() == true)
			{
				AutoTimeCount += Time.deltaTime;
				if (AutoTimeCount > AutoTime)
				{
					AutoTimeCount = 0;
					NextButton();
				}
			}
			else
			{
				AutoTimeCount = 0;
			}

		}
	}

	/// <summary>
	/// Scale falls off linearly with a page's distance from the centre: with Width 540, a page 135
	/// away gets 1 - 135/540 = 0.75, raised to ScaleLimit if lower. Pages a full Width or more away
	/// get 0.
	/// </summary>
	void UpdateScale()
	{
		if (WithScale == false) return;
		Vector3 ScaleNew;
		float Value;
		float TotalDist = (Width);

		for (int i = 0; i < ButtonID.Count; i++)
		{
			GameObject target = Content.transform.GetChild(i).gameObject;
			Value = target.transform.localPosition.x + Content.transform.localPosition.x;

			if (System.Math.Abs(Value) <= Width)
			{
				Value = 1 - System.Math.Abs(Value) / TotalDist;
				if (Value < ScaleLimit) Value = ScaleLimit;
				ScaleNew.x = ScaleNew.y = Value;
			}
			else
			{
				ScaleNew.x = ScaleNew.y = 0;
			}

			ScaleNew.z = 1;
			target.transform.localScale = ScaleNew;
		}

		if (LoopScroll == true)
		{
			if (EndLoopObject != null)
			{
				Value = EndLoopObject.transform.localPosition.x + Content.transform.localPosition.x;

				if (System.Math.Abs(Value) <= Width)
				{
					Value = 1 - System.Math.Abs(Value) / TotalDist;
					if (Value < ScaleLimit) Value = ScaleLimit;
					ScaleNew.x = ScaleNew.y = Value;
				}
				else
				{
					ScaleNew.x = ScaleNew.y = 0;
				}
				ScaleNew.z = 1;
				EndLoopObject.transform.localScale = ScaleNew;
			}

			if (HeadLoopObject != null)
			{
				Value = HeadLoopObject.transform.localPosition.x + Content.transform.localPosition.x;

				if (System.Math.Abs(Value) <= Width)
				{
					Value = 1 - System.Math.Abs(Value) / TotalDist;
					if (Value < ScaleLimit) Value = ScaleLimit;
					ScaleNew.x = ScaleNew.y = Value;
				}
				else
				{
					ScaleNew.x = ScaleNew.y = 1;
				}

				ScaleNew.z = 1;
				HeadLoopObject.transform.localScale = ScaleNew;
			}
		}
	}

	public void SetObjectSize(int size)
	{

	}

	public int GetObjectSize()
	{
		return ButtonID.Count;
	}

	public void SetObject(int index, int pageID, GameObject go)
	{
		SetObject(pageID, go);
	}

	public void SetObject(int pageID, GameObject go)
	{
		ButtonID.Add(pageID);
		Vector3 temp = go.transform.localPosition;
		go.transform.parent = Content.transform;
		// The nth page added goes at (n-1) * Width, so page order is the order of the calls.
		temp.x = ((ButtonID.Count - 1) * Width);
		go.transform.localPosition = temp;

		ArrowR.SetActive(ButtonID.Count > 1);
		ArrowL.SetActive(false);

		if (ButtonID.Count == 1)
		{
			HeadObject = go;
			EndObject = go;
		}
		else
		{
			EndObject = go;
		}

		if (DotLayer.activeSelf)
		{
			temp = DotLayer.transform.localPosition;
			// Dots are 55 apart, and the layer is shifted left by half the row's length to keep it
			// centred: with 3 dots at 0, 55 and 110, the layer sits at -55.
			temp.x = ((ButtonID.Count - 1) * -(55f / 2));
			DotLayer.transform.localPosition = temp;

			GameObject rt = (GameObject)Instantiate(DotDummy);
			rt.SetActive(true);
			rt.transform.parent = DotLayer.transform;
			temp = DotDummy.transform.localPosition;
			temp.x = 55f * (ButtonID.Count - 1);
			rt.transform.localPosition = temp;
			Dot.Add(rt.GetComponent<DotClass>());
			Dot[Dot.Count - 1].SetState(false);
			// The new dot starts off, so the current page's dot is set again.
			Dot[curPage].SetState(true);
		}

		if (WithScale)
		{
			float Value = go.transform.localPosition.x + Content.transform.localPosition.x;
			Vector3 ScaleNew;
			float TotalDist = (Width);

			if (System.Math.Abs(Value) <= Width)
			{
				Value = 1 - System.Math.Abs(Value) / TotalDist;
				ScaleNew.x = ScaleNew.y = Value;
			}
			else
			{
				ScaleNew.x = ScaleNew.y = 0;
			}

			ScaleNew.z = 1;
			go.transform.localScale = ScaleNew;
		}
	}

	/// <summary>
	/// Copies the last page to x = -Width and the first page to x = Count * Width, so that a wrap
	/// animation has something to slide onto. It does nothing before the first page is added.
	/// </summary>
	public void ValiLoop()
	{
		if (HeadObject == null) return;
		if (EndObject == null) return;

		if (LoopScroll == true)
		{
			EndLoopObject = (GameObject)Instantiate(HeadObject);
			EndLoopObject.transform.parent = Content.transform;
			Vector3 temp = HeadObject.transform.localPosition;
			temp.x = ButtonID.Count * Width;
			EndLoopObject.transform.localPosition = temp;

			if (HeadLoopObject != null) Destroy(HeadLoopObject);
			HeadLoopObject = (GameObject)Instantiate(EndObject);
			HeadLoopObject.transform.parent = Content.transform;
			temp = HeadObject.transform.localPosition;
			temp.x = -Width;
			HeadLoopObject.transform.localPosition = temp;

			if (WithScale)
			{
				float Value = EndLoopObject.transform.localPosition.x + Content.transform.localPosition.x;
				Vector3 ScaleNew;
				float TotalDist = (Width);

				if (System.Math.Abs(Value) <= Width)
				{
					Value = 1 - System.Math.Abs(Value) / TotalDist;
					ScaleNew.x = ScaleNew.y = Value;
				}
				else
				{
					ScaleNew.x = ScaleNew.y = 0;
				}

				ScaleNew.z = 1;
				EndLoopObject.transform.localScale = ScaleNew;

				Value = HeadLoopObject.transform.localPosition.x + Content.transform.localPosition.x;

				if (System.Math.Abs(Value) <= Width)
				{
					Value = 1 - System.Math.Abs(Value) / TotalDist;
					ScaleNew.x = ScaleNew.y = Value;
				}
				else
				{
					ScaleNew.x = ScaleNew.y = 0;
				}

				ScaleNew.z = 1;
				HeadLoopObject.transform.localScale = ScaleNew;
			}
		}
	}

	public void ClearObject()
	{
		// Resets to an empty carousel; pages and dots are destroyed together by index.
		curPage = 0;
		if (HeadLoopObject != null) Destroy(HeadLoopObject);
		if (EndLoopObject != null) Destroy(EndLoopObject);
		HeadLoopObject = null;
		EndLoopObject = null;
		HeadObject = null;
		EndObject = null;

		for (int i = 0; i < Content.transform.childCount; i++)
		{
			Destroy(Content.transform.GetChild(i).gameObject);
			if (DotLayer.activeSelf && i < Dot.Count) Destroy(Dot[i].gameObject);
		}
		ButtonID.Clear();
		Dot.Clear();

		Vector3 temp = Content.transform.localPosition;
		temp.x = 0;
		Content.transform.localPosition = temp;
	}

	public int GetCurPageID()
	{
		// Throws if no pages have been added.
		return ButtonID[curPage];
	}

	public void DragButtonDown()
	{
		if (LockScroll == false && FadeInOut.IsMoveEnd() == true)
		{
			DragDown = true;
		}
	}

	public void DragButtonRelease()
	{
		// Snapping the handle back also makes ButtonClick's ClickRange test pass again.
		DragDown = false;

		DragButton.transform.localPosition = DragOrgPos;
	}

	public void NextButton()
	{
		if (LockScroll == true)
		{
			// With LockScroll set, a press counts only as a tap, so it is rejected once the handle
			// has moved more than ClickRange.
			if (System.Math.Abs(DragButton.transform.localPosition.x) > ClickRange) return;
		}
		if (FadeInOut.IsMoveEnd() == false) return;
		if (LoopScroll == false && curPage + 1 >= ButtonID.Count) return;
		else
		{
			curPage++;
			// With LoopScroll set, stepping past the last page wraps to 0.
			if (curPage == ButtonID.Count) curPage = 0;
		}

		ArrowL.SetActive(curPage > 0);
		ArrowR.SetActive(curPage + 1 < ButtonID.Count);

		if (LockScroll == false)
		{
			// When wrapping to page 0, the target is Count * -Width, the copy of the first page;
			// for example, -1620 for 3 pages of 540. Update then snaps Content to 0.
			FadeInOut.MoveEffect(Content.transform.localPosition.x, (curPage != 0 ? curPage : ButtonID.Count) * -Width, Speed);
		}
		else
		{
			Vector3 temp = Content.transform.localPosition;
			temp.x = curPage * -Width;
			Content.transform.localPosition = temp;
		}
		if (DotLayer.activeSelf)
		{
			for (int i = 0; i < Dot.Count; i++)
			{
				Dot[i].SetState(curPage == i);
			}
		}
		if (ScrollCallBack != null) ScrollCallBack();
	}

	public void LastButton()
	{
		if (FadeInOut.IsMoveEnd() == false) return;
		if (LoopScroll == false && LoopScroll == false && curPage <= 0) return;
		else
		{
			curPage--;
			if (curPage < 0) curPage = ButtonID.Count - 1;
		}

		ArrowL.SetActive(curPage > 0);
		ArrowR.SetActive(curPage + 1 < ButtonID.Count);

		if (LockScroll == false)
		{
			// When wrapping back from page 0, the target is +Width, where the copy of the last
			// page sits. Update then snaps Content to (Count-1) * -Width.
			FadeInOut.MoveEffect(Content.transform.localPosition.x, (curPage != ButtonID.Count - 1 ? curPage : -1) * -Width, Speed);
		}
		else
		{
			Vector3 temp = Content.transform.localPosition;
			temp.x = curPage * -Width;
			Content.transform.localPosition = temp;
		}
		if (DotLayer.activeSelf)
		{
			for (int i = 0; i < Dot.Count; i++)
			{
				Dot[i].SetState(curPage == i);
			}
		}
		if (ScrollCallBack != null) ScrollCallBack();
	}

	public void ButtonClick()
	{
		// Fires only when the handle is near its rest x, so a drag is not taken as a click.
		if (System.Math.Abs(DragButton.transform.localPosition.x) <= ClickRange)
		{
			if (ButtonCallBack != null) ButtonCallBack();
		}
	}

	/// <summary>
	/// Jumps to the page without animation and without firing ScrollCallBack; the dots are not
	/// refreshed.
	/// </summary>
	public void ForceSetTarget(int index, bool WithOutScale = false)
	{
		curPage = index;

		Vector3 temp = Content.transform.localPosition;
		temp.x = curPage * -Width;
		Content.transform.localPosition = temp;

		if (WithOutScale == false) UpdateScale();
		ArrowL.SetActive(curPage > 0);
		ArrowR.SetActive(curPage + 1 < ButtonID.Count);
	}

	public void ForceSetTargetByID(int id)
	{
		// If the id is not present, curPage stays as it was, but the scale and arrows are still
		// refreshed.
		for (int i = 0; i < ButtonID.Count; i++) if (ButtonID[i] == id)
			{
				ForceSetTarget(i, true); break;
			}
		UpdateScale();
		ArrowL.SetActive(curPage > 0);
		ArrowR.SetActive(curPage + 1 < ButtonID.Count);
	}

	public void EnableButton(bool state)
	{
		// Turning the colliders off stops taps and drags from reaching the handle and both arrows.
		transform.Find("DraggableButton").GetComponent<BoxCollider>().enabled = state;
		transform.Find("Button/LastButton").GetComponent<BoxCollider>().enabled = state;
		transform.Find("Button/NextButton").GetComponent<BoxCollider>().enabled = state;
	}
}
