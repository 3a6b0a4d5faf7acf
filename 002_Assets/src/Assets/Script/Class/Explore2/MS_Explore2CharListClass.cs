/*
 * Lays out one tile per owned character, skipping those with cost 999, by cloning a hidden
 * template button. When a tile is tapped, it passes that character's UID to the detail screen that
 * opened the list, then destroys itself. CreateUI instantiates the prefab inactive under the main
 * UI anchor and returns the existing object while the static instance is set, so Show must follow
 * with the detail object as main.
 */
using UnityEngine;
using System.Collections.Generic;

// Chooses the character of an explore zone (member, leader or warehouse) for MS_Explore2DetailClass;
// characters exploring elsewhere cannot be chosen, the zone's own one is marked (choosing it again clears the zone).
public class MS_Explore2CharListClass : MonoBehaviour
{
	public tk2dUIScrollableArea ScrollAreaClass;
	public GameObject DummyButton;

	private List<AS_CharacterBoxButtonClass> charButtonList = new List<AS_CharacterBoxButtonClass>();
	private GameObject MainObject;

	/// <summary>
	/// Set in Awake and cleared by OnDestroy and DestroyUI; CreateUI reuses the object while this
	/// is non-null.
	/// </summary>
	public static MS_Explore2CharListClass instance = null;

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		instance = null;
	}

	public static GameObject CreateUI()
	{
		if (instance != null)
			return instance.gameObject;
		GameObject prefab = Resources.Load("UIPrefabs/Explore2CharListLayer", typeof(GameObject)) as GameObject;
		GameObject obj = Instantiate(prefab) as GameObject;
		obj.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
		obj.transform.localPosition = prefab.transform.localPosition;
		obj.SetActive(false);
		return obj;
	}

	public static void DestroyUI()
	{
		if (instance != null)
		{
			Destroy(instance.gameObject);
			instance = null;
		}
	}

	public void Show(int chapter, int questID, int type, int charUID, GameObject main)
	{
		MainObject = main;
		gameObject.SetActive(true);
		DummyButton.SetActive(false);

		int count = 0;
		for (int i = 0; i < AS_GlobalData.Instance.charData.Count; ++i)
		{
			AS_CharData data = AS_GlobalData.Instance.charData[i];
			AS_CharacterDefine cDefine = AS_CharacterTable.Instance.GetCharDefine(data.ID);
			// the heroes (cost 999) do not explore
			if (cDefine != null && cDefine.cost == 999)
				continue;

			GameObject obj = Instantiate(DummyButton) as GameObject;
			obj.transform.parent = DummyButton.transform.parent;
			obj.transform.localScale = DummyButton.transform.localScale;
			// Tiles fill rows of five, 0.19 apart: the eighth tile (count 7) lands in column 2,
			// row 1, at offset (0.38, -0.19).
			obj.transform.localPosition = DummyButton.transform.localPosition + new Vector3(0.19f * (count % 5), -0.19f * (count / 5), 0.0f);
			obj.name = data.UID.ToString();
			obj.SetActive(true);

			AS_CharacterBoxButtonClass box = obj.GetComponent<AS_CharacterBoxButtonClass>();
			box.SetInfo(data, gameObject, null);
			// A character whose UID is in exploreCharUID is greyed out, but the zone's current
			// character stays selectable.
			box.CanSelectEnable(data.UID == charUID || !AS_GlobalData.Instance.exploreCharUID.ContainsKey(data.UID));
			box.SelectMarkEnable(data.UID == charUID, 1);
			charButtonList.Add(box);
			++count;
		}
		// The row count is count / 5 + 1, so 10 tiles give 3 rows and a length of 0.67; a full
		// last row still adds one empty row.
		ScrollAreaClass.ContentLength = 0.19f * (count / 5 + 1) + 0.1f;
	}

	public void SelectChar(int uid, int id, int level)
	{
		// A uid of 0 passes nothing back; the list closes either way.
		if (uid != 0 && MainObject != null)
			MainObject.GetComponent<MS_Explore2DetailClass>().SelectChar(uid);
		DestroyUI();
	}

	public void BackButtonClick()
	{
		DestroyUI();
	}
}
