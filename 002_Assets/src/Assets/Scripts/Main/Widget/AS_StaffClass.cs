/*
 * Shows a staff credits layer that scrolls a column of generated text upward and closes itself
 * once the text has passed. CreateUI instantiates the layer prefab under the main UI anchor. Awake
 * stores the single instance and the title and name templates. Show builds the text lines and sets
 * the end position, and Update moves the list each frame until ExitButton destroys the layer.
 */
using UnityEngine;
using System;

public class AS_StaffClass : MonoBehaviour {

	public static AS_StaffClass instance;

	public GameObject	StaffLayer;

	Transform TextList;

	GameObject DummyTitle;
	GameObject DummyName;

	float Speed = 100.0f;
	float PosEnd;

	void Awake () 
	{
		instance = this;

		TextList = StaffLayer.transform.Find("TextList").transform;
		DummyTitle = TextList.Find("TextT").gameObject;
		DummyName = TextList.Find("Text").gameObject;
	}

	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Speed is in local units per second: holding the skip button raises it to 500 and
		// releasing it sets 150.
		TextList.localPosition += new Vector3(0.0f, Speed*Time.deltaTime, 0.0f);

		if(TextList.localPosition.y > PosEnd)
			ExitButton();
	}

	void OnDestroy()
	{
		instance = null;
	}

	public static void CreateUI()
	{
		if (instance == null) {			
			GameObject prefab = Resources.Load ("UIPrefabs/StaffLayer", typeof(GameObject)) as GameObject;
			
			GameObject cloneObject = (GameObject)Instantiate (prefab);
			cloneObject.transform.parent = GameObject.Find ("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			cloneObject.transform.localPosition = prefab.transform.localPosition;
			
			cloneObject.SetActive(false);
		}
	}

	public static void DestroyUI()
	{
		if (instance != null) {
						Destroy (instance.StaffLayer);
						instance = null;
				}
	}
	
	public void Show()
	{
		StaffLayer.SetActive(true);

		string[] StuffArr = AS_StaffTable.Instance.Stuff.Split('\n');

		GameObject clone;
		Vector3 DummyPos = new Vector3(0, 0, 0.0f);

		for(int i=0 ; i < StuffArr.Length ; i++)
		{
			// A blank line leaves a 60-unit gap; lines starting with @ become titles with 65 units
			// below, and other lines become names with 45 below.
			if(string.IsNullOrEmpty(StuffArr[i]))
			{
				DummyPos.y -= 60;
				continue;
			}
			else if(StuffArr[i].ToCharArray()[0] == '@')
			{
				clone = Instantiate(DummyTitle) as GameObject;
				clone.SetActive(true);
				clone.transform.parent = DummyTitle.transform.parent;
				clone.transform.localPosition = DummyPos;
				clone.GetComponent<TextMesh>().text = StuffArr[i].Replace("@", string.Empty);
				DummyPos.y -= 65;
			}
			else
			{
				clone = Instantiate(DummyName) as GameObject;
				clone.SetActive(true);
				clone.transform.parent = DummyName.transform.parent;
				clone.transform.localPosition = DummyPos;
				clone.GetComponent<TextMesh>().text = StuffArr[i].Replace("@", string.Empty);
				DummyPos.y -= 45;
			}
		}

		int highUIHeight = ScreenCmd.HightUI();
		// The list starts half a screen height below the centre.
		TextList.localPosition = new Vector3 (0, highUIHeight* (-0.5f), 0);
		
		// Scrolling ends once the list has moved its full height plus a screen height and 50
		// units. Example: a screen of 800 and text 1000 tall give a start of -400 and a PosEnd of
		// 1450.
		PosEnd = TextList.localPosition.y + Mathf.Abs(DummyPos.y) + highUIHeight + 50;
		StaffLayer.transform.Find("SkipButton").localPosition = new Vector3 ( - 480,(highUIHeight*0.5f) - 100, -1);
	}

	private void SkipButtonDown()
	{
		Speed = 500.0f;
	}
	
	private void SkipButtonUp()
	{
		Speed = 150.0f;
	}

	public void ExitButton()
	{
		StaffLayer.SetActive(false);
		DestroyUI ();
	}
}
