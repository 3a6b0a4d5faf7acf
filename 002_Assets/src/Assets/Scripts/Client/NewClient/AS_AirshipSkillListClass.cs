/*
 * Lists airship skills as pooled buttons under two sets of tabs. The two top tabs
 * (ElementButtonList2) split the skills by whether their character list is empty, through
 * BuildList2. Show picks the second of these tabs. The six element tabs instead filter by the
 * skill's element value, through BuildList. Choosing a tab in one row hides the buttons of the
 * other row. Both builders share ButtonList: they reuse earlier clones of DummyButton, clone more
 * only when needed and hide any surplus, so the pool only grows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AS_AirshipSkillListClass : MonoBehaviour
{
	public GameObject[] ElementButtonList = new GameObject[6];

	public GameObject[] ElementButtonList2 = new GameObject[2];

	public tk2dUIScrollableArea ScrollAreaClass;

	public GameObject DummyButton;

	public GameObject EmptyText;

	/// <summary>
	/// True when the second top tab is chosen, and BuildList2 then keeps the skills whose charList
	/// is empty.
	/// </summary>
	private bool isElement;

	/// <summary>
	/// Element filter for BuildList; it starts at -1, so the first click on any element tab passes
	/// the early return.
	/// </summary>
	private int Element = -1;

	public static AS_AirshipSkillListClass instance;

	/// <summary>
	/// Pooled list buttons, shared by BuildList and BuildList2 and indexed by row position.
	/// </summary>
	private List<GameObject> ButtonList = new List<GameObject>();

	private void Awake()
	{
		AS_AirshipSkillListClass.instance = this;
	}

	private void Start()
	{
	}

	private void OnDestroy()
	{
		AS_AirshipSkillListClass.instance = null;
	}

	public static void CreateUI()
	{
		if (AS_AirshipSkillListClass.instance == null)
		{
			GameObject gameObject = Resources.Load("UIPrefabs/AirshipSkillLayer", typeof(GameObject)) as GameObject;
			GameObject gameObject2 = UnityEngine.Object.Instantiate(gameObject) as GameObject;
			gameObject2.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			gameObject2.transform.localPosition = gameObject.transform.localPosition;
			gameObject2.SetActive(false);
		}
	}

	public static void DestroyUI()
	{
		if (AS_AirshipSkillListClass.instance != null)
		{
			UnityEngine.Object.Destroy(AS_AirshipSkillListClass.instance.gameObject);
			AS_AirshipSkillListClass.instance = null;
		}
	}

	public void OnBackButtonClick()
	{
		AS_AirshipSkillListClass.DestroyUI();
	}

	public void Show()
	{
		base.gameObject.SetActive(true);
		// If isElement is already true, as on a second Show, AllButtonClick returns without
		// rebuilding the list.
		this.ElementAllButtonClick();
	}

	private void BuildList()
	{
		int count = 0;
		// Row order follows the enumeration order of dataMap.
		foreach (KeyValuePair<int, AS_AirShipSkillDefine> pair in AS_AirShipSkillTable.Instance().dataMap)
		{
			if (pair.Value.element == this.Element)
			{
				GameObject newButton = null;
				// When the index is past the end of the pool, a new button is cloned; otherwise
				// the button already at this position is reused.
				if (count >= this.ButtonList.Count)
				{
					newButton = (UnityEngine.Object.Instantiate(this.DummyButton) as GameObject);
					this.ButtonList.Add(newButton);
					newButton.transform.parent = this.DummyButton.transform.parent;
					newButton.transform.localScale = this.DummyButton.transform.localScale;
				}
				else
				{
					newButton = this.ButtonList[count];
				}
				// Rows run downward 0.22 apart, so the third match (count 2) sits 0.44 below the
				// template.
				newButton.transform.localPosition = this.DummyButton.transform.localPosition + new Vector3(0f, -0.22f * (float)count + 0f, 0f);
				newButton.SetActive(true);
				newButton.GetComponent<AS_AirshipSkillButtonClass>().SetInfo(pair.Value, true, base.gameObject);
				count++;
			}
		}
		// Content length is 0.27 per row plus 0.1, so 3 matches give 0.91.
		this.ScrollAreaClass.ContentLength = Mathf.Abs(-0.27f) * (float)count + 0.1f;
		// Buttons left over from a longer earlier list are hidden, not destroyed.
		for (int i = count; i < this.ButtonList.Count; i++)
		{
			this.ButtonList[i].SetActive(false);
		}
		this.EmptyText.SetActive(count == 0);
	}

	private void ElementButtonClick(int element)
	{
		// Clicking the element that is already chosen does nothing.
		if (this.Element == element)
		{
			return;
		}
		for (int i = 0; i < this.ElementButtonList2.Length; i++)
		{
			this.ElementButtonList2[i].SetActive(false);
		}
		this.Element = element;
		for (int j = 0; j < this.ElementButtonList.Length; j++)
		{
			// The chosen tab is white, shows its Select marker and has its collider turned off so
			// it can't be clicked again; the other tabs are gray and clickable.
			this.ElementButtonList[j].transform.Find("ButtonGraphic").GetComponent<tk2dSlicedSprite>().color = ((element != j) ? Color.gray : Color.white);
			this.ElementButtonList[j].transform.Find("ButtonGraphic/Select").gameObject.SetActive(element == j);
			this.ElementButtonList[j].GetComponent<BoxCollider>().enabled = (element != j);
		}
		// The list is rebuilt only after the tab highlights are updated.
		this.BuildList();
	}

	private void Element0ButtonClick()
	{
		this.ElementButtonClick(0);
	}

	private void Element1ButtonClick()
	{
		this.ElementButtonClick(1);
	}

	private void Element2ButtonClick()
	{
		this.ElementButtonClick(2);
	}

	private void Element3ButtonClick()
	{
		this.ElementButtonClick(3);
	}

	private void Element4ButtonClick()
	{
		this.ElementButtonClick(4);
	}

	private void Element5ButtonClick()
	{
		this.ElementButtonClick(5);
	}

	private void BuildList2()
	{
		int count = 0;
		foreach (KeyValuePair<int, AS_AirShipSkillDefine> pair in AS_AirShipSkillTable.Instance().dataMap)
		{
			// When isElement is true, only skills with an empty charList are kept; when it is
			// false, only skills with at least one character are kept.
			if ((this.isElement && pair.Value.charList.Count <= 0) || (!this.isElement && pair.Value.charList.Count != 0))
			{
				GameObject newButton = null;
				if (count >= this.ButtonList.Count)
				{
					newButton = (UnityEngine.Object.Instantiate(this.DummyButton) as GameObject);
					this.ButtonList.Add(newButton);
					newButton.transform.parent = this.DummyButton.transform.parent;
					newButton.transform.localScale = this.DummyButton.transform.localScale;
				}
				else
				{
					newButton = this.ButtonList[count];
				}
				newButton.transform.localPosition = this.DummyButton.transform.localPosition + new Vector3(0f, -0.22f * (float)count + 0f, 0f);
				newButton.SetActive(true);
				newButton.GetComponent<AS_AirshipSkillButtonClass>().SetInfo(pair.Value, true, base.gameObject);
				count++;
			}
		}
		this.ScrollAreaClass.ContentLength = Mathf.Abs(-0.27f) * (float)count + 0.1f;
		for (int i = count; i < this.ButtonList.Count; i++)
		{
			this.ButtonList[i].SetActive(false);
		}
		this.EmptyText.SetActive(count == 0);
	}

	private void AllButtonClick(int element)
	{
		// Returns when the mode already matches; any element above 0 counts as the second top tab.
		if (this.isElement == (element > 0))
		{
			return;
		}
		for (int i = 0; i < this.ElementButtonList.Length; i++)
		{
			this.ElementButtonList[i].SetActive(false);
		}
		this.isElement = (element > 0);
		for (int j = 0; j < this.ElementButtonList2.Length; j++)
		{
			// Uses the same highlight scheme as the element tabs, with each index 0 or 1 compared
			// against element.
			this.ElementButtonList2[j].transform.Find("ButtonGraphic").GetComponent<tk2dSlicedSprite>().color = ((element != j) ? Color.gray : Color.white);
			this.ElementButtonList2[j].transform.Find("ButtonGraphic/Select").gameObject.SetActive(element == j);
			this.ElementButtonList2[j].GetComponent<BoxCollider>().enabled = (element != j);
		}
		this.BuildList2();
	}

	private void ElementAllButtonClick()
	{
		// Index 1 selects the second top tab, so BuildList2 lists the skills without characters.
		this.AllButtonClick(1);
	}

	private void ElementCaptainButtonClick()
	{
		// Index 0 selects the first top tab, so BuildList2 lists the skills that have characters.
		this.AllButtonClick(0);
	}
}
