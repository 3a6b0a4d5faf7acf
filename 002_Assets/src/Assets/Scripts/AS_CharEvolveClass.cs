/*
 * Evolves a character in several steps. The shared list screen (AS_CharacterListEvolveClass) picks
 * the base character and then each material, and this layer shows the chosen path, the cost and
 * the material slots between picks. The picks live in AS_GlobalData (CharUIDSelect for the base,
 * CharUIDsSelect per slot), so they survive switching between the list and this layer, while path
 * and target are local. Show puts the list in base mode with UIDSelectCallBack, and SlotButton
 * switches it to material mode with StuffUIDSelectCallBack. ExecuteCharEvolve checks the slots and
 * the money before SendClientCharEvolve sends the request, plays the effect and returns to base
 * selection through EffectCallBack.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// The evolve screen (CharEvolveLayer): pick a character that can evolve, pick an evolve path (AS_EvolveTable),
// fill each material slot with a character of the ID the path asks, pay and evolve (as_char_evo).
public class AS_CharEvolveClass : MonoBehaviour
{
	public GameObject CharEvolveLayer;
	public static AS_CharEvolveClass Instance;

	private AS_CharacterListEvolveClass CharListMain;
	private GameObject TitleLayer;
	private UIFadeInOut InfoFadeInOut;
	private UIFadeInOut StuffFadeInOut;
	private tk2dTextMesh TextMeshName;
	private tk2dTextMesh TextMeshLevel;
	private tk2dTextMesh TextMeshNewName;
	private tk2dTextMesh TextMeshPath;
	private tk2dTextMesh TextMeshExpense;
	private tk2dTextMesh[] TextMeshStuffName = new tk2dTextMesh[AS_Define.MAX_SELECT];
	private tk2dTextMesh[] TextMeshStuffLevel = new tk2dTextMesh[AS_Define.MAX_SELECT];
	private GameObject[] Slot = new GameObject[AS_Define.MAX_SELECT];
	/// <summary>
	/// Starts at 1, resets to 1 for each new base, and is cycled by PathButtonClick.
	/// </summary>
	private int path = 1;
	/// <summary>
	/// The slot index that the next material pick fills.
	/// </summary>
	private int target = 0;
	private int TotalExpense = 0;
	/// <summary>
	/// Blocks a second Hide while the slide-out coroutine is still running.
	/// </summary>
	private bool WaitFadeOut = false;

	private void Awake()
	{
		Instance = this;
		CharListMain = AS_CharacterListEvolveClass.instance;
		// The title is shared with the list; Hide and HideEffect parent it back under
		// CharEvolveLayer when leaving.
		CharListMain.TitleLayer = TitleLayer = CharEvolveLayer.transform.Find("Title").gameObject;

		Transform tf = CharEvolveLayer.transform.Find("Info");
		InfoFadeInOut = tf.GetComponent<UIFadeInOut>();
		TextMeshName = tf.Find("Name").GetComponent<tk2dTextMesh>();
		TextMeshLevel = tf.Find("Level").GetComponent<tk2dTextMesh>();
		TextMeshNewName = tf.Find("NewName").GetComponent<tk2dTextMesh>();
		TextMeshPath = tf.Find("Path").GetComponent<tk2dTextMesh>();
		TextMeshExpense = tf.Find("Expense").GetComponent<tk2dTextMesh>();

		Transform tf2 = CharEvolveLayer.transform.Find("Slot");
		StuffFadeInOut = tf2.GetComponent<UIFadeInOut>();
		for (int i = 0; i < AS_Define.MAX_SELECT; i++)
		{
			Slot[i] = tf2.Find("Slot" + i).gameObject;
			TextMeshStuffName[i] = tf2.Find("Slot" + i + "/Name").GetComponent<tk2dTextMesh>();
			TextMeshStuffLevel[i] = tf2.Find("Slot" + i + "/Level").GetComponent<tk2dTextMesh>();
		}

		// The slot array is allocated here, and ClearSelect and the callbacks write into it, so
		// Awake must run before Show.
		AS_GlobalData.Instance.CharUIDsSelect = new int[AS_Define.MAX_SELECT];
	}

	void OnDestroy()
	{
		Instance = null;
	}

	public static void CreateUI()
	{
		// The list's CreateUI is called on every call, before the guard for this layer.
		AS_CharacterListEvolveClass.CreateUI();
		if (Instance == null)
		{
			GameObject Prefab = Resources.Load("UIPrefabs/CharEvolveLayer", typeof(GameObject)) as GameObject;
			GameObject cls = (GameObject)GameObject.Instantiate(Prefab);
			cls.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			cls.transform.localPosition = Prefab.transform.localPosition;
			cls.SetActive(false);
		}
	}

	public static void DestroyUI()
	{
		if (Instance != null)
		{
			GameObject.Destroy(Instance.CharEvolveLayer);
			Instance = null;
		}
		AS_CharacterListEvolveClass.DestroyUI();
	}

	public void Show()
	{
		WaitFadeOut = false;
		ClearSelect();
		AS_BackBarClass.Show(TitleLayer);
		CharListMain.Mode(false, path, 0, UIDSelectCallBack);
		CharEvolveLayer.SetActive(false);
	}

	public void Hide()
	{
		// While this layer is visible it slides out first; otherwise the list is what shows, and
		// it is hidden directly.
		if (CharEvolveLayer.activeSelf)
		{
			if (WaitFadeOut)
				return;

			WaitFadeOut = true;
			StartCoroutine(HideEffect());
		}
		else
		{
			TitleLayer.transform.parent = CharEvolveLayer.transform;
			CharListMain.Hide();
		}
	}

	IEnumerator HideEffect()
	{
		AS_BackBarClass.Hide();
		InfoFadeInOut.MoveEffect(0, -1100, UIFadeInOut.DefSpeed, false);
		StuffFadeInOut.MoveEffect(0, 1100, UIFadeInOut.DefSpeed, false);

		// This waits on the info panel's move only.
		while (!InfoFadeInOut.IsMoveEnd())
			yield return null;

		TitleLayer.transform.parent = CharEvolveLayer.transform;
		CharEvolveLayer.SetActive(false);
		WaitFadeOut = false;

		AS_MainButtonBarClass.instance.HideComplete();
	}

	private void ClearSelect()
	{
		AS_GlobalData.Instance.CharUIDSelect = 0;
		for (int i = 0; i < AS_Define.MAX_SELECT; i++)
			AS_GlobalData.Instance.CharUIDsSelect[i] = 0;
	}

	// the base character was picked from the list of characters that can evolve
	public void UIDSelectCallBack()
	{
		AS_GlobalData.Instance.CharUIDSelect = CharListMain.charUIDSelected;
		if (CharListMain.CancelSelect)
		{
			AS_MainButtonBarClass.instance.ToHome();
			return;
		}

		AS_TutorialClass.Evolve(1);
		path = 1;
		for (int i = 0; i < AS_Define.MAX_SELECT; i++)
			AS_GlobalData.Instance.CharUIDsSelect[i] = 0;

		CharEvolveLayer.SetActive(true);
		AS_BackBarClass.Show(BackButton, TitleLayer);
		LoadInfo();
		InfoFadeInOut.MoveEffect(-1100, 0, UIFadeInOut.DefSpeed, true);
		StuffFadeInOut.MoveEffect(1100, 0, UIFadeInOut.DefSpeed, true);
	}

	// a material was picked for the slot "target"
	public void StuffUIDSelectCallBack()
	{
		int UID = CharListMain.charUIDSelected;
		// A cancel, the base itself or a locked character leaves the slot unchanged, but the layer
		// is still shown again.
		if (!CharListMain.CancelSelect && UID != AS_GlobalData.Instance.CharUIDSelect && !AS_GlobalData.Instance.GetLockChar(UID))
			AS_GlobalData.Instance.CharUIDsSelect[target] = UID;

		CharEvolveLayer.SetActive(true);
		AS_BackBarClass.Show(BackButton, TitleLayer);
		LoadInfo();
	}

	private AS_EvolveDefine CurEvolve()
	{
		AS_CharData CharData = AS_GlobalData.Instance.FindCharByUID(AS_GlobalData.Instance.CharUIDSelect);
		if (CharData == null)
			return null;
		// Returns null when there is no base or when the base has no such path.
		return AS_EvolveTable.instance.Find(CharData.ID, path);
	}

	private void LoadInfo()
	{
		AS_CharData CharData = AS_GlobalData.Instance.FindCharByUID(AS_GlobalData.Instance.CharUIDSelect);
		if (CharData == null)
		{
			AS_Log.Log("no find Char UID" + AS_GlobalData.Instance.CharUIDSelect);
			return;
		}
		AS_CharacterDefine CharDefine = AS_CharacterTable.Instance.GetCharDefine(CharData.ID);
		AS_EvolveDefine evo = CurEvolve();

		TextMeshName.text = ST.s(600000 + CharData.ID);
		// For example, level 30 of 50 shows "30/50"; at the maximum it shows "MAX".
		TextMeshLevel.text = (CharData.level < CharDefine.maxLevel) ? CharData.level + "/" + CharDefine.maxLevel : "MAX";
		TextMeshPath.text = path.ToString();
		TextMeshNewName.text = (evo != null) ? ST.s(600000 + evo.id) : string.Empty;

		// The cost is d1 * rare + d2 * level, truncated; with d1 = 1000, d2 = 50, rare 3 and level
		// 20 it is 3000 + 1000 = 4000.
		TotalExpense = (int)(AS_FormulaPara.instance.d1 * CharDefine.rare + AS_FormulaPara.instance.d2 * CharData.level);
		TextMeshExpense.text = TotalExpense.ToString();

		for (int i = 0; i < AS_Define.MAX_SELECT; i++)
		{
			// A slot shows only where the path asks for a material ID above 0; with no path, all
			// slots hide.
			bool need = evo != null && evo.stuff[i] > 0;
			Slot[i].SetActive(need);
			if (!need)
				continue;

			AS_CharData stuff = AS_GlobalData.Instance.FindCharByUID(AS_GlobalData.Instance.CharUIDsSelect[i]);
			TextMeshStuffName[i].text = ST.s(600000 + evo.stuff[i]);
			TextMeshStuffLevel[i].text = (stuff != null) ? stuff.level.ToString() : "-";
		}
	}

	// the next evolve path of the base character, if it has more than one
	public void PathButtonClick()
	{
		AS_CharData CharData = AS_GlobalData.Instance.FindCharByUID(AS_GlobalData.Instance.CharUIDSelect);
		if (CharData == null)
			return;

		// With paths 1 and 2, the path goes 1 → 2, then Find(3) is null so it goes back to 1; the
		// materials are cleared because each path asks its own.
		path = (AS_EvolveTable.instance.Find(CharData.ID, path + 1) != null) ? path + 1 : 1;
		for (int i = 0; i < AS_Define.MAX_SELECT; i++)
			AS_GlobalData.Instance.CharUIDsSelect[i] = 0;
		LoadInfo();
	}

	public void SlotButton(int index)
	{
		target = index;
		AS_BackBarClass.Show(CharListMain.ButtonBack, TitleLayer);
		CharListMain.Mode(true, path, target, StuffUIDSelectCallBack);
		CharEvolveLayer.SetActive(false);
	}

	public void BackButton()
	{
		ClearSelect();
		AS_BackBarClass.Show(TitleLayer);
		CharListMain.Mode(false, path, 0, UIDSelectCallBack);
		CharEvolveLayer.SetActive(false);
		AS_TutorialClass.Evolve(0);
	}

	public void ExecuteCharEvolve()
	{
		// During the tutorial, the tutorial gets this method as its callback, and the checks run
		// when it calls back.
		if (AS_TutorialClass.Evolve())
		{
			AS_TutorialClass.instance.EvolveEnd(ExecuteCharEvolve);
			return;
		}

		AS_EvolveDefine evo = CurEvolve();
		if (evo == null)
			return;

		for (int i = 0; i < AS_Define.MAX_SELECT; i++)
		{
			if (evo.stuff[i] <= 0)
				continue;
			AS_CharData stuff = AS_GlobalData.Instance.FindCharByUID(AS_GlobalData.Instance.CharUIDsSelect[i]);
			// Every slot the path needs must hold a character whose ID equals the asked ID;
			// otherwise system message 401 shows and nothing is sent.
			if (stuff == null || stuff.ID != evo.stuff[i])
			{
				AS_MessageClass.ShowSys(401);
				return;
			}
		}

		// Money is checked only after all the materials pass.
		if (TotalExpense > AS_GlobalData.Instance.playerData.playerMoney)
		{
			AS_MessageClass.ShowSys(301);
			return;
		}

		AS_ConnectingMsgClass.Show();
		AS_Client.NewSeqNo();
		ClientCharEvolve();
	}

	public void ClientCharEvolve()
	{
		StartCoroutine(SendClientCharEvolve());
	}

	IEnumerator SendClientCharEvolve()
	{
		// The base ID and the path are read before the request, because a reply can replace
		// CharUIDSelect below, after which CurEvolve would look up the new character.
		AS_CharData CharData = AS_GlobalData.Instance.FindCharByUID(AS_GlobalData.Instance.CharUIDSelect);
		int charID = CharData.ID;
		AS_EvolveDefine evo = CurEvolve();

		AS_ClientCharEvo command = new AS_ClientCharEvo();
		command.Execute(AS_GlobalData.Instance.CharUIDSelect, path, AS_GlobalData.Instance.CharUIDsSelect);

		while (true)
		{
			yield return null;
			if (command.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(ClientCharEvolve, null);
				yield break;
			}
			if (command.CheckReply()) break;
		}

		AS_ConnectingMsgClass.hide();

		if (command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientCharEvolve, null);
			yield break;
		}

		if (command.result)
		{
			// The characters the server deleted lose their buttons in the list.
			for (int i = 0; i < command.deletedCharUID.Count; i++)
				CharListMain.RemoveButton(command.deletedCharUID[i]);

			if (command.UID != 0)
				AS_GlobalData.Instance.CharUIDSelect = command.UID;

			int[] stuffID = new int[AS_Define.MAX_SELECT];
			System.Array.Copy(evo.stuff, stuffID, AS_Define.MAX_SELECT);

			AS_BackBarClass.HideImmid();
			CharEvolveLayer.SetActive(false);
			// Once the effect ends, EffectCallBack returns to base selection through BackButton.
			AS_CharEffectEvolveClass.ShowEvolveEff(charID, stuffID, evo.id, EffectCallBack);
		}
		else
		{
			AS_MessageClass.Show(command.promptMsg);
			AS_Log.Error("Fail");
		}
	}

	public void EffectCallBack()
	{
		// BackButton clears all picks and reopens the list in base mode, so the evolved character
		// has to be picked again.
		BackButton();
		CharListMain.SetEvolveAchievement();
	}
}
