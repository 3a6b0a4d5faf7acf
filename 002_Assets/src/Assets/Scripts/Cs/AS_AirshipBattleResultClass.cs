/*
 * Shows the airship battle result screen: quest name, counted-up money, experience and reward
 * tallies, an animated level bar, the lead character's victory or hit pose, and a grid of reward
 * icons. CreateUI builds the layer inactive; Show activates it, lays out hidden box or egg
 * placeholders per reward, and starts three coroutines. coEffectSchedule runs the timed sequence,
 * then swaps the placeholders in PresentList for real icons built by AddDeital and CreadResource,
 * and finally reveals the close button. Closing destroys the object, and OnDestroy re-sorts
 * characters if a character reward was shown.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_AirshipBattleResultClass : MonoBehaviour
{

    public TextMesh QuestName;
	public tk2dTextMesh RewardMoney;
	public tk2dTextMesh RewardExp;
	public MS_SlotIconClass RewardExpIcon;
	public tk2dTextMesh RewardChar;
	public tk2dTextMesh RewardItem;
	public tk2dTextMesh ExpText;
	public GameObject ExpCover;
	public GameObject UpEffect;
	public GameObject CharIcon;
	public GameObject CharIcon2;
	public tk2dUIScrollableArea ScrollAreaClass;
	public GameObject DummyFrame;
	public GameObject DummyBox;
	public GameObject DummyEgg;
	public GameObject ResourceMulti;
	public GameObject CloseButton;

	/// <summary>
	/// Set in Awake and cleared in OnDestroy or DestroyUI, so other code reaches the open screen
	/// through it and sees null once it is gone.
	/// </summary>
	static public AS_AirshipBattleResultClass instance = null;
	/// <summary>
	/// Becomes true only when AddDeital builds a character reward, so the character list is
	/// re-sorted on destroy only when a character was shown.
	/// </summary>
	bool isDirtyChar = false;
	private tk2dSpriteCollectionData CollectionData;

	/// <summary>
	/// Holds the placeholder icons from Show first, then the detail frames from AddDeital. Its
	/// Count also sets the grid slot of the next icon.
	/// </summary>
	private List<GameObject> PresentList = new List<GameObject>();

	void Awake ()
	{
		instance = this;
	}

	void Start ()
	{
		StartCoroutine (LoadCollectionData ());
	}

	/// <summary>
	/// Waits for the localized common text sprite collection, then sets the close button label from
	/// it. If the collection fails to load, the label keeps its prefab sprite.
	/// </summary>
	IEnumerator LoadCollectionData ()
	{
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load (gameObject, AS_Define.GetLocalizationPath () + "/UI/CommonTextSpriteCollection", true);
		while (!loader.Loaded) {
			yield return null;
		}
		CollectionData = loader.Data;
		loader.Reset ();

		if (CollectionData != null) {
			AS_EditorSetSprite.SetSprite (gameObject, "CloseButton/ButtonGraphic/Text", CollectionData, "YES");
		}
	}

	/// <summary>
	/// Re-sorts with the player's current sort type, so newly granted characters appear in order in
	/// other lists.
	/// </summary>
	void OnDestroy ()
	{
		if (isDirtyChar) {
			AS_GlobalData.Instance.CharSorting (AS_GlobalData.Instance.charSortType, true);
		}

		isDirtyChar = false;
		instance = null;
	}

	/// <summary>
	/// Parents the clone under the main UI camera's middle-center anchor, keeps the prefab's local
	/// position, and leaves it inactive until Show is called.
	/// </summary>
	public static void CreateUI ()
	{
		GameObject p = (GameObject)Resources.Load ("UIPrefabs/AirshipBattleResultLayer", typeof(GameObject));
		GameObject g = (GameObject)Instantiate (p);

		g.transform.parent = GameObject.Find ("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
		g.transform.localPosition = p.transform.localPosition;
		g.SetActive (false);
	}

	public static void DestroyUI ()
	{
		if (instance != null) {
			Destroy (instance.gameObject);
			instance = null;
		}
	}

	/// <summary>
	/// On a loss the reward list is ignored, so no placeholders are made and the tallies animate to
	/// zero. The quest name comes from a string table offset of the group name ID.
	/// </summary>
	public void Show (AS_AirShipQuestDefine def, bool win, int oldExp, int newExp, int money, int gainExp, List<AS_Gift> rewardList)
	{
		gameObject.SetActive (true);

		if (def != null) {
			QuestName.text = ST.s (def.groupNameID + 4200000);
		}
		RewardExpIcon.SetTicketIcon (AS_AirShipDefine.Instance ().expItemID);

		int charCount = 0;
		int itemCount = 0;
		// Each set field of a gift gets its own placeholder, so one gift can yield several icons.
		// Characters get an egg, and everything else gets a box.
		if (win && rewardList != null && rewardList.Count > 0) {
			for (int i = 0; i < rewardList.Count; i++) {
				AS_Gift data = rewardList [i];
				if (data.friendPoint > 0) {
					CreateHideIcon ();
					itemCount++;
				}
				if (data.magicStone > 0) {
					CreateHideIcon ();
					itemCount++;
				}
				if (data.charID > 0) {
					CreateHideIcon (false);
					charCount++;
				}
				if (data.itemID > 0) {
					CreateHideIcon ();
					itemCount++;
				}
				if (data.gachaTicket > 0) {
					CreateHideIcon ();
					itemCount++;
				}
				if (data.staminaTicket > 0) {
					CreateHideIcon ();
					itemCount++;
				}
				if (data.continueTicket > 0) {
					CreateHideIcon ();
					itemCount++;
				}
				if (data.energyTicket > 0) {
					CreateHideIcon ();
					itemCount++;
				}
				if (data.questTicket > 0) {
					CreateHideIcon ();
					itemCount++;
				}
				if (data.exTicketID > 0) {
					CreateHideIcon ();
					itemCount++;
				}
			}

			// Two icons fill each column, so the width grows 0.16 per column plus a margin. For
			// example, 5 icons give 0.16 × 5 / 2 + 0.05 = 0.45.
			ScrollAreaClass.ContentLength = (0.16f * PresentList.Count / 2) + 0.05f;
		}

		if (win) {
			StartCoroutine (coEffectSchedule (oldExp, newExp, money, gainExp, charCount, itemCount, rewardList));
		} else {
			StartCoroutine (coEffectSchedule (oldExp, newExp, 0, 0, 0, 0, new List<AS_Gift> ()));
		}

		StartCoroutine (LoadCharIcon (win));

	}

	/// <summary>
	/// Picks the first airship party whose leading slot holds a character that can be found.
	/// Failing that, it uses the first occupied, resolvable slot of party 0. If neither is found,
	/// no icon is shown.
	/// </summary>
	IEnumerator LoadCharIcon (bool win)
	{
		int charUID = 0;

		AS_CharData data = null;
		Dictionary<int, List<int>> party = AS_GlobalData.Instance.airshipData.party;
		foreach (KeyValuePair<int, List<int>> pair in party) {
			if (pair.Value.Count > 0 && pair.Value [0] != 0) {
				if (null != (data = AS_GlobalData.Instance.FindCharByUID (pair.Value [0]))) {
					break;
				}
			}
		}

		if (data == null) {
			AS_PartyData defaultParty = AS_GlobalData.Instance.partyData [0];
			for (int i = 0; i < AS_Define.MAX_PARTY_SLOT; i++) {
				if (defaultParty.charUID [i] > 0) {
					if (null != (data = AS_GlobalData.Instance.FindCharByUID (defaultParty.charUID [i]))) {
						break;
					}
				}
			}
		}

		if (data != null) {
			int charId = AS_CharacterTable.Instance.ResolveBattleCharAlias (data.ID);
			AS_AssetsBundleBattleCharLoaderClass bundleLoader = gameObject.GetComponent<AS_AssetsBundleBattleCharLoaderClass> ();
			if (bundleLoader == null) {
				bundleLoader = gameObject.AddComponent<AS_AssetsBundleBattleCharLoaderClass> ();
			}
			bundleLoader.Reset ();
			// Polls at least one frame, since Reset clears the loaded state, until the battle
			// character model is ready.
			bundleLoader.LoadAndResolvingAlias (data.ID);

			do {
				yield return null;
			} while(!bundleLoader.Loaded);
		
			GameObject go = bundleLoader.newChar;
			go.name = charId.ToString ();
			go.SetActive (true);

			go.transform.parent = this.CharIcon.transform;
			go.transform.localRotation = new Quaternion (0, 0, 0, 0);
			go.transform.localPosition = new Vector3 (0, 0, 0);
			// The model is enlarged to icon size, and its collider and billboarding are turned off
			// so it stays a static display.
			go.transform.localScale = new Vector3 (35, 35, 0);
			go.GetComponent<SphereCollider> ().enabled = false;
			go.GetComponent<CharacterBillboard> ().Enable (false);
		
			yield return null;
		
			var animation = go.GetComponent<Animation> ();

			animation.Play (win ? "Win" : "GetHit");

			// Runs only after the model has been taken and posed, so the loader can be reused.
			bundleLoader.Reset ();
		}
	}
	
	/// <summary>
	/// The bar is drawn by shrinking a cover over it. The cover's x-scale is 1 minus progress, so a
	/// full bar means scale 0.
	/// </summary>
	IEnumerator coEffectSchedule (int oldExp, int newExp, int money, int gainExp, int charCount, int itemCount, List<AS_Gift> rewardList)
	{
		int levelIndex = AS_AirShipDefine.Instance ().FindAirShipExpDefineIndexByExp (oldExp);
		int levelIndexTarget = AS_AirShipDefine.Instance ().FindAirShipExpDefineIndexByExp (newExp);

		AS_AirShipLevelDefine curlevel = AS_AirShipDefine.Instance ().FindAirShipExpDefine (levelIndex);
		AS_AirShipLevelDefine targetLevel = AS_AirShipDefine.Instance ().FindAirShipExpDefine (levelIndexTarget);

		ExpText.text = "LV " + (levelIndex + 1);
		float rate = 0;
		if (curlevel.expNext != 0) {
			// Progress within the current level. For example, 30 exp past the level start with
			// expDef 120 gives rate 0.25 and a cover scale of 0.75. At a level with no next step,
			// the bar shows full.
			rate = (float)(oldExp - curlevel.exp) / (float)curlevel.expDef;
			ExpCover.transform.localScale = new Vector3 (Mathf.Lerp (1, 0, rate), 1, 1);
		} else {
			ExpCover.transform.localScale = new Vector3 (0, 1, 1);
		}

		// Each tally starts 0.75 s after the previous one. The character and item tallies are
		// skipped, along with their pause, when the count is zero.
		yield return new WaitForSeconds (0.75f);
		StartCoroutine (NumEffect (RewardMoney, money));
		yield return new WaitForSeconds (0.75f);
		StartCoroutine (NumEffect (RewardExp, gainExp));
		yield return new WaitForSeconds (0.75f);
		if (charCount > 0) {
			StartCoroutine (NumEffect (RewardChar, charCount));
			yield return new WaitForSeconds (0.75f);
		}
		if (itemCount > 0) {
			StartCoroutine (NumEffect (RewardItem, itemCount));
			yield return new WaitForSeconds (0.75f);
		}

		float rateTarget = 1;
		if (targetLevel.expNext > 0 && levelIndexTarget >= levelIndex) {
		
			// Whole levels gained are added to the fraction in the target level. For example,
			// going from index 2 to 3 with 50 of 200 exp into level 3 gives 1.25. A target with no
			// next step leaves 1.
			rateTarget = ((float)newExp - (float)targetLevel.exp) / (float)targetLevel.expDef + System.Convert.ToSingle (levelIndexTarget - levelIndex);
		}

		float a = rate;
		// Progress climbs 2 per second, so each level takes about half a second. The fractional
		// part drives the cover, and the integer part drives the level label.
		while (a <= rateTarget) {
			float old = a;

			ExpText.text = "LV " + (levelIndex + 1 + (int)a);              
			ExpCover.transform.localScale = new Vector3 (Mathf.Lerp (1, 0, (a += Time.deltaTime * 2) % 1), 1, 1);

			int current = (int)a;
			// Fires the rank-up label each time progress crosses a whole number, once per level
			// gained.
			if (current > (int)old) {

				UpEffect.SetActive (true);
				UpEffect.GetComponent<AS_RankUpLabel> ().Show ();
			}

			yield return null;
		}

		yield return new WaitForSeconds (0.75f);


		// Placeholders are removed before the detail icons are added, so the details restart the
		// grid at slot 0 in the same positions.
		for (int i = 0; i < PresentList.Count; i++) {
			Destroy (PresentList [i]);
		}

		PresentList.Clear ();

		if (rewardList != null && rewardList.Count > 0) {
			for (int i = 0; i < rewardList.Count; i++) {
				AS_Gift data = rewardList [i];
				if (data.friendPoint > 0) {
					// The type codes match the switch in AddDeital. Amount rewards pass 0 as the
					// count, while character, item and ex ticket pass an ID plus a count.
					AddDeital (2, data.friendPoint, 0);
				}
				if (data.magicStone > 0) {
					AddDeital (3, data.magicStone, 0);
				}
				if (data.charID > 0) {
					AddDeital (4, data.charID, data.charCount); 
				}
				if (data.itemID > 0) {
					AddDeital (5, data.itemID, data.itemCount);
				}
				if (data.gachaTicket > 0) {
					AddDeital (6, data.gachaTicket, 0);
				}
				if (data.staminaTicket > 0) {
					AddDeital (7, data.staminaTicket, 0);
				}
				if (data.continueTicket > 0) {
					AddDeital (8, data.continueTicket, 0);
				}
				if (data.energyTicket > 0) {
					AddDeital (10, data.energyTicket, 0);
				}
				if (data.questTicket > 0) {
					AddDeital (11, data.questTicket, 0);
				}
				if (data.exTicketID > 0) {
					AddDeital (9, data.exTicketID, data.exTicketCount);
				}
			}
		}

		yield return new WaitForSeconds (0.75f);
		CloseButton.SetActive (true);
	}

	/// <summary>
	/// Counts the label up from 0 to num over about one second. Lerp clamps at 1, so the last frame
	/// shows num exactly. The format adds thousands separators, for example 1234 becomes 1,234.
	/// </summary>
	IEnumerator NumEffect (tk2dTextMesh tm, int num)
	{
		float a = 0;
		while (a <= 1) {
			tm.text = (num * Mathf.Lerp (0, 1, a += Time.deltaTime)).ToString ("#,#0");                
			yield return null;
		}       
	}

	/// <summary>
	/// Slots fill top then bottom, then move one column right. Slot index n is placed at x = 0.16 ×
	/// (n / 2) and y = −0.16 × (n % 2), so slot 3 sits at (0.16, −0.16).
	/// </summary>
	void CreateHideIcon (bool box = true)
	{
		GameObject p = (GameObject)Instantiate (box ? DummyBox : DummyEgg);

		p.transform.parent = DummyFrame.transform.parent;
		p.transform.localPosition = DummyFrame.transform.localPosition + new Vector3 (0.16f * (PresentList.Count / 2), -0.16f * (PresentList.Count % 2), 0);
		p.transform.localScale = DummyFrame.transform.localScale;

		p.SetActive (true);
		
		PresentList.Add (p);
	}

	/// <summary>
	/// Clones the frame at the next grid slot, then adds a resource graphic chosen by type. For
	/// amount types the label shows number. For character, item and ex ticket, number is an ID and
	/// the label shows count.
	/// </summary>
	void AddDeital (int type, int number, int count)
	{
		GameObject p = (GameObject)Instantiate (DummyFrame);
		
		p.transform.parent = DummyFrame.transform.parent;
		p.transform.localPosition = DummyFrame.transform.localPosition + new Vector3 (0.16f * (PresentList.Count / 2), -0.16f * (PresentList.Count % 2), 0);
		p.transform.localScale = DummyFrame.transform.localScale;
		
		p.SetActive (true);

		tk2dTextMesh CountLabel = p.transform.Find ("Count").GetComponent<tk2dTextMesh> ();

		PresentList.Add (p);


		switch (type) {
		case 1: //C
			GameObject CoinResourcePack1 = CreadResource (p.transform, "Point");
			CoinResourcePack1.GetComponent<tk2dSprite> ().SetSprite ("Coin_big");
			CountLabel.text = number.ToString ();
			break;
		case 2: //P
			GameObject PointResourcePack = CreadResource (p.transform, "Point");
			PointResourcePack.GetComponent<tk2dSprite> ().SetSprite ("friendpoint_big");
			CountLabel.text = number.ToString ();
			break;
		case 3: //M
			GameObject StoneResourcePack = CreadResource (p.transform, "MagicStone");
			CountLabel.text = number.ToString ();
			break;
		case 4: // Char
			isDirtyChar = true;
			GameObject CharResourcePack = CreadResource (p.transform, "Icon");
			AS_CharacterDefine charDef = AS_CharacterTable.Instance.GetCharDefine (number);
			if (charDef != null) {
				// The icon is set only when the ID has a character definition. The count label is
				// set either way.
				CharResourcePack.transform.Find ("Icon").GetComponent<MS_SlotIconClass> ().SetIcon (number);
			}
			CountLabel.text = count.ToString ();
			break;
		case 5: // Item
			GameObject ItemResourcePack = CreadResource (p.transform, "Item");
			AS_ItemDefine itemdef = AS_ItemDataDefine.GetInstance ().Find (number);
			ItemResourcePack.SetActive (true);
			if (itemdef != null) {
				ItemResourcePack.transform.Find ("Icon").GetComponent<MS_SlotIconClass> ().SetItemIcon (itemdef.icon);
			}
			CountLabel.text = count.ToString ();
			break;
		case 6: // gacha
			GameObject GachaResourcePack = CreadResource (p.transform, "Ticket");
			GachaResourcePack.GetComponent<tk2dSprite> ().SetSprite ("ticket");
			CountLabel.text = number.ToString ();
			break;
		case 7: // stamina
			GameObject StaminaResourcePack = CreadResource (p.transform, "Ticket");
			StaminaResourcePack.GetComponent<tk2dSprite> ().SetSprite ("staminafruit");
			CountLabel.text = number.ToString ();
			break;
		case 8: // continue
			GameObject ContinueResourcePack = CreadResource (p.transform, "Ticket");
			ContinueResourcePack.GetComponent<tk2dSprite> ().SetSprite ("continueitem");
			CountLabel.text = number.ToString ();
			break;
		case 9: // Ex
			GameObject ExTicketResourcePack = CreadResource (p.transform, "TicketEx");
			ExTicketResourcePack.transform.Find ("Icon").GetComponent<MS_SlotIconClass> ().SetTicketIcon (number);
			CountLabel.text = count.ToString ();
			break;
		case 10: // energy
			GameObject EnergyResourcePack = CreadResource (p.transform, "Energy");
			EnergyResourcePack.transform.Find ("Name").GetComponent<TextMesh> ().text = ST.sys (1029);
			CountLabel.text = number.ToString ();
			break;
		case 11: // quest
			GameObject QuestResourcePack = CreadResource (p.transform, "Quest");
			QuestResourcePack.transform.Find ("Name").GetComponent<TextMesh> ().text = ST.sys (1031);
			CountLabel.text = number.ToString ();
			break;
		}
	}

	/// <summary>
	/// Clones the named child of the ResourceMulti template, keeps that child's local offset and
	/// scale under the new parent, and starts its scale pop effect.
	/// </summary>
	GameObject CreadResource (Transform parent, string name)
	{
		GameObject p = ResourceMulti.transform.Find (name).gameObject;
		GameObject g = (GameObject)Instantiate (p);

		g.transform.parent = parent;
		g.transform.localPosition = p.transform.localPosition;
		g.transform.localScale = p.transform.localScale;
		g.SetActive (true);
		g.GetComponent<UIFadeInOut> ().ScaleEffect (0.8f, 1.3f, 5, false);

		return g;
	}

	/// <summary>
	/// Goes through DestroyUI so that instance is cleared along with the object.
	/// </summary>
	void CloseButtonClick ()
	{
		DestroyUI ();
	}
}
