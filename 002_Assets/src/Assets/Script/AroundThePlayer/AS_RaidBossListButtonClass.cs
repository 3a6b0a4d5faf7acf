/*
 * Displays one raid boss entry in a list and opens its detail view on click. SetInfo reads the
 * boss at a given index from the shared AS_RaidBossInfoTable list and fills in name, HP, level,
 * element and icon. It then starts a coroutine that counts the remaining time down once per
 * second. Awake must run first, because SetInfo and the countdown write through the cached time
 * text meshes. The countdown stops once time or HP reaches zero and then switches on the matching
 * overlays.
 */
using UnityEngine;
using System.Collections;

public class AS_RaidBossListButtonClass : MonoBehaviour
{
	//  The main object for raid boss list
	GameObject MainObject;

	//  Raid boss time 
	tk2dTextMesh tmTime;

	//  Shadow of raid boss time
	tk2dTextMesh tmTimeShd;

	//  Current raid boss index of AS_RaidBossInfoTable.Instance.bossList
	int RaidBossIndex;

	//  Remaining time of this raid boss for display
	int timeCount;

	//  Information of this raid boss
	AS_RaidBossInfo info;

	void Awake ()
	{
		// Caches both time labels once; SetInfo and TimeUpdate both write the same string to the
		// label and to its shadow.
		tmTime = transform.Find ("Time").GetComponent<tk2dTextMesh> ();
		tmTimeShd = transform.Find ("TimeShd").GetComponent<tk2dTextMesh> ();
	}

	public void SetInfo (int index, GameObject mainObject)
	{
		//  Check if index is valid or not
		if (index >= AS_RaidBossInfoTable.Instance.bossList.Count) {
			AS_Log.Error ("ERROR: AS_RaidBossListButtonClass index error: index: " + index + 
				", max: " + AS_RaidBossInfoTable.Instance.bossList.Count);
			// On an index past the list end, nothing is displayed and no coroutine starts.
			return;
		}

		//  Store information of this raid boss and set the data field for display of GUI
		info = AS_RaidBossInfoTable.Instance.bossList [index];
		RaidBossIndex = index;
		MainObject = mainObject;

		transform.Find ("Name").GetComponent<TextMesh> ().text = info.ownerName;

		// Negative HP is clamped so the text and bar never go below empty; for example, bossHP -50
		// with max 1000 shows "0/1000".
		int hp = info.bossHP >= 0 ? info.bossHP : 0;
		
		tk2dTextMesh hpTextMesh = transform.Find ("Hp").GetComponent<tk2dTextMesh> ();
		string showText = hp.ToString () + "/" + info.bossMaxHP.ToString ();
		transform.Find ("HpShd").GetComponent<tk2dTextMesh> ().text = showText;
		hpTextMesh.text = showText;
		// The bar is scaled along x by the HP fraction; with hp 250 and max 1000 the x scale is
		// 0.25.
		transform.Find ("HpBar").localScale = new Vector3 ((float)hp / (float)info.bossMaxHP, 1, 1);

		tk2dTextMesh lvTextMesh = transform.Find ("Lv").GetComponent<tk2dTextMesh> ();
		showText = "Lv. " + info.level.ToString ();
		transform.Find ("LvShd").GetComponent<tk2dTextMesh> ().text = showText;
		lvTextMesh.text = showText;

		// time count
		timeCount = info.timeLeft;
		tk2dTextMesh timeTextMesh = tmTime;
		// Placeholder text; TimeUpdate overwrites it on its first pass, which runs right away.
		showText = "--:--:--";
		tmTimeShd.text = showText;
		timeTextMesh.text = showText;

		AS_CharacterDefine define = AS_CharacterTable.Instance.GetCharDefine (AS_RaidEventTableClass.instance.EventCutInID);
		// The element and icon come from the event's cut-in character, not from this boss's own
		// info.
		transform.Find ("Element").GetComponent<tk2dSprite> ().SetSprite (AS_Define.ParseElement ((define.element1),define.spCard));
					
		StartCoroutine (LoadIcon (AS_RaidEventTableClass.instance.EventCutInID));

                // State appears when hp is 0, State1 when HP remains but time is up, and
                // BlackCover in either case.
                transform.Find("State").gameObject.SetActive(hp == 0);
        transform.Find("State1").gameObject.SetActive(hp > 0 && timeCount <= 0);
        transform.Find("BlackCover").gameObject.SetActive(hp <= 0 || timeCount <= 0);

        transform.Find("Combo").gameObject.SetActive(info.battleCount > 1);
        transform.Find("Combo").GetComponent<tk2dTextMesh>().text = info.battleCount.ToString();
                // The bonus is 10% per battle, so a count of 3 shows "+30%"; Combo stays hidden
                // for counts of 1 or less.
                transform.Find("Combo/Rate").GetComponent<tk2dTextMesh>().text = "+" + (info.battleCount * 10) + "%";

        StartCoroutine (TimeUpdate ());
	}       
	
	IEnumerator LoadIcon(int ID)
	{	             	
		MeshRenderer mr = transform.Find("Icon").GetComponent<MeshRenderer>();	
		mr.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");	
		
		AssetsBundleObj obj = AS_AssetsBundleManageClass.instance.LoadIconResolvingAlias(ID);
		// Polls once per frame until the bundle reports it has loaded.
		while (!obj.Loaded)
		{
			yield return null;
		}		
		
		mr.material.mainTexture = obj.texture;
		mr.transform.localScale = new Vector3(192f, 192f, 1f);
		// Hides the icon if loading produced no texture.
		mr.GetComponent<Renderer>().enabled = (obj.texture != null);
	}	

	//  Update time count of this raid boss every second
	IEnumerator TimeUpdate ()
	{
		while (true) {
			if (timeCount > 0 && info.bossHP > 0) {
				tk2dTextMesh timeTextMesh = tmTime;
				// Splits seconds into hours, minutes and seconds; 3725 shows "01:02:05".
				string showText = string.Format ("{0:D2}:{1:D2}:{2:D2}", (timeCount / 3600), ((timeCount % 3600) / 60), (timeCount % 60));
				tmTimeShd.text = showText;
				timeTextMesh.text = showText;
			} else {
				tk2dTextMesh timeTextMesh = tmTime;
				string showText = "--:--:--";
				tmTimeShd.text = showText;
				timeTextMesh.text = showText;

                                // Repeats the overlay logic from SetInfo because HP or time may
                                // have changed since then.
                                int hp = info.bossHP >= 0 ? info.bossHP : 0;
                                transform.Find("State").gameObject.SetActive(hp == 0);
                transform.Find("State1").gameObject.SetActive(hp > 0 && timeCount <= 0);
                transform.Find("BlackCover").gameObject.SetActive(hp <= 0 || timeCount <= 0);

				// Ends the coroutine, so the label stays at "--:--:--".
				break;
			}

			yield return new WaitForSeconds (1f);

			timeCount--;

			if (timeCount < 0) {
				timeCount = 0;
			}

			// Keeps info.timeLeft in step with the displayed countdown.
			info.timeLeft = timeCount;
		}
	}

	//  When click event is triggered
	void ButtonClick ()
	{
		//  Check if this is valid raid boss or not
		if (RaidBossIndex >= AS_RaidBossInfoTable.Instance.bossList.Count) {
			// Re-checks the index because the list may have shrunk since SetInfo ran.
			AS_Log.Error ("ERROR: AS_RaidBossListButtonClass ButtonClick error: index: " + RaidBossIndex + 
				", max: " + AS_RaidBossInfoTable.Instance.bossList.Count);
			return;
		}
		
		// CreateUI runs before the instance is used.
		AS_RaidBossUIInfoClass.CreateUI ();

                AS_RaidBossUIInfoClass.instance.Show(RaidBossIndex);
	}
}
