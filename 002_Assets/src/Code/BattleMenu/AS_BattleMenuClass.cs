using UnityEngine;
using System.Collections;

// The in-battle pause menu (prefab BattleMenuLayer): quest name, stage, clay dolls and items got so far; back to the game or home
public class AS_BattleMenuClass : MonoBehaviour
{
	public static AS_BattleMenuClass instance;

	[System.NonSerialized] public AS_BattleMainClass BattleMain;	// the battle that opened it (MenuButton)

	public tk2dTextMesh NameText;
	public tk2dTextMesh StageText;
	public GameObject BarLayer;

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
		if (instance != null)
			return;

		GameObject Prefab = Resources.Load("UIPrefabs/BattleMenuLayer", typeof(GameObject)) as GameObject;
		GameObject newUI = (GameObject)Instantiate(Prefab);

		GameObject obj = null;
		if ((obj = GameObject.Find("tk2dCamera/Anchor (MiddleCenter)")) != null)
			newUI.transform.parent = obj.transform;
		newUI.transform.localPosition = Prefab.transform.localPosition;

		newUI.SetActive(false);
	}

	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void SetName(int questID)
	{
		NameText.text = ST.s(500000 + questID);	// as the stage list and the result name it (an event quest too)
	}

	public void SetStage(int stage, int maxStage)
	{
		StageText.text = stage + "/" + maxStage;
	}

	// count of the clay dolls of one colour (0: hidden)
	public void SetClayDoll(int index, int count)
	{
		Transform doll = transform.Find("ClayDoll" + index);
		doll.gameObject.SetActive(count > 0);
		doll.GetComponent<tk2dTextMesh>().text = "x" + count;
	}

	// an item got in this quest (itemID 0: an empty slot)
	public void SetItem(int index, int itemID, int count)
	{
		Transform slot = transform.Find("Item" + index);
		slot.gameObject.SetActive(itemID != 0);
		if (itemID == 0)
			return;
		AS_ItemDefine item = AS_ItemDataDefine.GetInstance().Find(itemID);
		slot.GetComponent<tk2dTextMesh>().text = (item != null ? item.name : string.Empty) + " x" + count;
	}

	// a sub-layer (audio option) puts its title on the menu's bar
	public void BackBar(GameObject titleLayer)
	{
		titleLayer.transform.parent = BarLayer.transform;
		titleLayer.SetActive(true);
	}

	// back to the battle (also the OK of the help opened from it, MenuCloseHelp): the help closes, the battle takes touches again
	public void BackButton()
	{
		BattleMain.BackToGame();
		BattleMain.HideHelp();
		Destroy(gameObject);
	}

	// leave the quest (the battle asks to confirm)
	public void BackHomeButton()
	{
		BattleMain.BackHome();
	}
}
