/*
 * Provides a scrolling rules dialog built from the ExploreRuleDialog prefab, created hidden as a
 * single instance. Show activates it with a scale effect and builds rows from a block of localized
 * strings; Hide destroys the whole object. Lines that contain a "{0}" marker get a row variant
 * showing the player's highest rank.
 */
using UnityEngine;

public class MS_PVPRuleDialogClass : MonoBehaviour
{
	public tk2dUIScrollableArea ScrollableArea;
	public GameObject DummyButton;
	public GameObject DummyButton2;

	public static MS_PVPRuleDialogClass instance;

	void Awake()
	{
		instance = this;
	}
	
	// Use this for initialization
	void Start()
	{
	}
	
	void OnDestroy()
	{
		instance = null;
	}
	
	void OnBackButtonClick()
	{
		Hide();
	}
	
	public static void CreateUIExplore()
	{
		if(instance == null)
		{
			GameObject objPrefab = Resources.Load("UIPrefabs/ExploreRuleDialog", typeof(GameObject)) as GameObject;
			GameObject obj = (GameObject)Object.Instantiate(objPrefab);
			obj.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			obj.transform.localPosition = objPrefab.transform.localPosition;
			
			obj.SetActive(false);
		}
	}
	
	public static void DestroyUI()
	{
		Destroy(instance.gameObject);
		instance = null;
	}
	
	public void Show(int rankHighest)
	{
		gameObject.SetActive(true);
		
		GetComponent<UIFadeInOut>().ScaleEffect(0.2f);
		
		BuildList(rankHighest);
	}
	
	public void Hide()
	{
		DestroyUI();
	}
	
	void BuildList(int rankHighest)
	{
		// Reads the strings at startid + 80 through startid + 99 and skips empty ones; each string
		// is wrapped at a limit of 17 and gets one row per line.
		int startid = GetComponent<UITextMeshClass>().GetStartID();
		
		float ad = 0f;
		int index = 0;
		for(int i=80; i<=99; i++)
		{
			string s = ST.s(startid + i);
			if(string.IsNullOrEmpty(s)) continue;
			
			var lines = StringCommand.LimitMultiLineArray(s, 17);
			for(int j=0; j<lines.Count; j++)
			{	
				// For marked lines, the marker is removed, the rank stays blank when it is 0, and
				// the rank is moved right by half the text's width: characterSize × fontSize ×
				// limit / 2 / 10.
				bool rank = (lines[j].IndexOf("{0}") != -1);
				GameObject obj = (GameObject)Object.Instantiate(rank ? DummyButton2 : DummyButton);
				obj.SetActive(true);
				obj.transform.parent = DummyButton.transform.parent;
				obj.transform.localScale = DummyButton.transform.localScale;

				if (rank == false)
				{
					obj.transform.Find("Text").GetComponent<TextMesh>().text = lines[j];
				}
				else
				{
					string text = lines[j].Replace("{0}", string.Empty);
					TextMesh tm = obj.transform.Find("Text").GetComponent<TextMesh>();
					tm.text = text;
					obj.transform.Find("Rank").GetComponent<tk2dTextMesh>().text = (rankHighest == 0) ? string.Empty : rankHighest.ToString();
					obj.transform.Find("Rank").localPosition += new Vector3(tm.characterSize * tm.fontSize * (StringCommand.GetLimit(text) / 2f) / 10f, 0f, 0f);
				}
			
				// Rows are 0.05 apart, with an extra 0.025 gap after each string. For strings of
				// two lines and one line, the rows sit at 0, -0.05 and -0.125, and ContentLength
				// is |-0.15 - 0.05| + 0.05 = 0.25.
				obj.transform.localPosition = DummyButton.transform.localPosition + new Vector3(0, (-0.05f*index) - ad, 0);
				index++;
			}
			ad += 0.025f;
		}
		
		ScrollableArea.ContentLength = Mathf.Abs((-0.05f*index) - ad) + 0.05f;
	}
}
