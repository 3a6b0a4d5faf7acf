/*
 * Fills the party-edit card panel for one team slot: name, cost, level, stars, stats, sync-rate
 * bonuses, terrain skill, leader mark and icon. Awake caches every child widget once, so
 * LoadCardInfo can run each time the selected slot changes. A slot either shows a full card or is
 * reset to an empty or friend placeholder. LoadCardInfo starts two coroutines by name: LoadIcon
 * streams the character icon, and SyncRateEffect keeps fading between the base stats, the sync
 * bonuses and the break bonuses. Each is stopped before it is restarted, so only one of each runs
 * at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// AS Party edit info class.
/// </summary>
public class AS_PartyEditInfoClass : MonoBehaviour
{
	public GameObject PartyEditLayer=null;
	/// <summary>
	/// Set by LoadCardInfo just before LoadIcon starts, and read by LoadIcon; zero means there is
	/// no icon to load.
	/// </summary>
	int charID=0;

	GameObject CharChangeButton = null;
	GameObject LeaderChangeButton = null;
	tk2dTextMesh textCost = null;
	tk2dTextMesh textValue = null;
	/// <summary>
	/// The index order here is the same as the normal, potential and totalSync arrays in
	/// LoadCardInfo, so index i always refers to the same stat.
	/// </summary>
	tk2dTextMesh [] TextMeshSync = new tk2dTextMesh[4]; //HP,ATK,DEF,HEL
	tk2dTextMesh TextMeshBreak = null;
	tk2dTextMesh textLevel = null;
	GameObject IconFd;
	TextMesh textName;
	TextMesh textNameShd;
	/// <summary>
	/// Star_1 to Star_8 are stored at indices 0 to 7; a card with rarity r shows the first r of
	/// them.
	/// </summary>
	GameObject[] Star=new GameObject[8];
	GameObject LeaderMark = null;
	GameObject CharIconButton=null;
	tk2dSprite CharElementScript;
	MeshRenderer MeshIcon;

	GameObject SlotSkill=null;
	GameObject textSlotSkillIcon=null;
	TextMesh	textSlotSkillName;
	TextMesh    textSlotSkillDec;
    GameObject SkillActiveOn;
    GameObject SkillActiveOff;

	void Awake () 
	{
		// PartyEditLayer must be assigned before Awake runs, and every child path below must
		// exist, or the Find or GetComponent chain throws.
		Transform root = PartyEditLayer.transform.Find("PartyCardInfo").transform;
		textCost = root.Find ("TextCost").GetComponent<tk2dTextMesh> ();
		textValue = root.Find ("TextValue").GetComponent<tk2dTextMesh> ();
		TextMeshSync [0] = root.Find ("SyncRateHp").GetComponent<tk2dTextMesh> ();
		TextMeshSync [1] = root.Find ("SyncRateAtk").GetComponent<tk2dTextMesh> ();
		TextMeshSync [2] = root.Find ("SyncRateDef").GetComponent<tk2dTextMesh> ();
		TextMeshSync [3] = root.Find ("SyncRateHel").GetComponent<tk2dTextMesh> ();
		TextMeshBreak = root.Find ("SyncRateBreak").GetComponent<tk2dTextMesh> ();
		textLevel = root.Find ("TextLevel").GetComponent<tk2dTextMesh> ();

		textName = root.Find ("TextName").GetComponent<TextMesh> ();
		textNameShd = root.Find ("TextNameShd").GetComponent<TextMesh> ();
		IconFd = root.Find ("IconFriend").gameObject;

		Transform objStar=root.Find("Star").transform;
		for(int i=0;i<Star.Length;i++)
		{
			Star[i]=objStar.Find("Star_"+(i+1)).gameObject;
		}
		CharChangeButton=root.Find ("ButtonChange").gameObject;
		LeaderChangeButton=root.Find ("ButtonLeader").gameObject;
		LeaderMark=root.Find ("Leader").gameObject;
		CharIconButton=root.Find("CharIconButton").gameObject;
		CharElementScript=CharIconButton.transform.Find("ButtonGraphic/ElementCover").GetComponent<tk2dSprite>();
		MeshIcon=CharIconButton.transform.Find("ButtonGraphic/Icon").GetComponent<MeshRenderer>();
		// Replaces the shader on the icon's material so the texture that LoadIcon assigns later
		// draws alpha-blended.
		MeshIcon.GetComponent<Renderer>().material.shader=Shader.Find("Mobile/Particles/Alpha Blended");

		SlotSkill=root.Find("SlotSkill").gameObject;
		textSlotSkillIcon=SlotSkill.transform.Find("SkillIcon").gameObject;
		textSlotSkillName=SlotSkill.transform.Find("SkillName").GetComponent<TextMesh>();
		textSlotSkillDec=SlotSkill.transform.Find("SkillDes").GetComponent<TextMesh>();
        SkillActiveOn = SlotSkill.transform.Find("ActiveOn").gameObject;
        SkillActiveOff = SlotSkill.transform.Find("ActiveOff").gameObject;
    }

	/// <summary>
	/// Loads the card info.
	/// </summary>
	/// <param name="curTeam">Current team.</param>
	/// <param name="curSlot">Current slot.</param>
	public void  LoadCardInfo(int curTeam,int curSlot,int UID)
	{
		// Stops any earlier icon load that is still waiting, so a slower request cannot later
		// overwrite the texture of the card now shown.
		StopCoroutine ("LoadIcon");
		if (UID > 0)
		{
			AS_CharData Obj = AS_GlobalData.Instance.FindCharByUID (UID);
			if (Obj != null)
			{
				AS_CharacterDefine objChar = AS_CharacterTable.Instance.GetCharDefine (Obj.ID);
				
				textCost.text = objChar.cost+"";

 

				IconFd.SetActive(false);

				switch(AS_ProjectSetting.Instance.localization)
				{
				case AS_Localization.English:
				
						textName.lineSpacing=0.75f;
						textNameShd.lineSpacing=0.75f;
						textName.text=textNameShd.text=StringCommand.LimitMultiLine(ST .s( 600000 + Obj.ID),11);
				
					break;
				default:
					textNameShd.text=textName.text=ST.s( 600000 + Obj.ID);
					break;
				}
				// The level table is indexed directly by the character's level, so it needs an
				// entry at every level up to maxLevel.
				AS_LevelStat statLevel = AS_LevelTable.Instance.GetLevelTable (Obj.ID).stat[Obj.level];
				textValue.text = statLevel.HP+"\n"+statLevel.ATK+"\n"+statLevel.DEF+"\n"+statLevel.HEL;

				// Colour key for the sync texts: yellow or green when there is no potential bonus,
				// purple or cyan when there is one. The first colour of each pair means the stat
				// has reached its maximum.
				if(AS_GlobalData.Instance.syncRateUIEnabled) {
					Color yellowText = new Color(0.989f, 0.848f, 0.0f);
					Color greenText = new Color(0.598f, 0.989f, 0.41f);
					Color whiteText = new Color(1.0f, 1.0f, 1.0f);

					Color purpleText = new Color(0.848f, 0.543f, 1.0f, 1.0f);
					Color cyanText = new Color(0.543f, 0.848f, 1.0f, 1.0f);

					int[] normal = { 
						Obj.addHp,
						Obj.addAtk,
						Obj.addDef,
						Obj.addHel
					};
					int[] potential = { 
						Obj.addHp2,
						Obj.addAtk2,
						Obj.addDef2,
						Obj.addHel2
					};
					//yellow,lightgreen,white
					AS_SyncRateDefine hSync = AS_SyncRateTable.instance.Find(Obj.ID) as AS_SyncRateDefine;
					// The per-stat maximum is the sum of both max values. A stat's colour switches
					// to the "maxed" colour only when normal plus potential equals this exactly.
					int[] totalSync = {
						(int)hSync.maxAddHp+(int)hSync.maxAddHp2,
						(int)hSync.maxAddAtk+(int)hSync.maxAddAtk2,
						(int)hSync.maxAddDef+(int)hSync.maxAddDef2,
						(int)hSync.maxAddHel+(int)hSync.maxAddHel2
					};
					
					// Example: normal 3, potential 0, max 5 gives "+3" in green; normal 3,
					// potential 2, max 5 gives "+5" in purple. A sum of 0 or less gives empty text
					// in white.
					for(int i=0;i<TextMeshSync.Length;i++) {
						TextMeshSync[i].text = (
						                        (normal[i]+potential[i])>0?
						                        ("+"+(normal[i]+potential[i])):
						                        (string.Empty)
						                        );

						if(potential[i] > 0) {
							TextMeshSync[i].color = (normal[i] + potential[i] > 0) ?
								((normal[i] + potential[i] == totalSync[i]) ? purpleText : cyanText) : Color.white;
						} else {
							TextMeshSync[i].color = (normal[i] + potential[i] > 0) ?
								((normal[i] + potential[i] == totalSync[i]) ? yellowText : greenText) : Color.white;
						}

					}

					// Each of the four lines is breakMaxSync times that stat's break factor; for
					// example, 2 × 10 shows "+20". The "\n" separators are always appended, so the
					// four rows stay aligned with the stat rows.
					TextMeshBreak.text = ((Obj.breakMaxSync>0)? //hp
					                      ("+"+((float)Obj.breakMaxSync*hSync.breakHp)):(string.Empty));
					TextMeshBreak.text+= "\n"+ ((Obj.breakMaxSync>0)? //atk
					                            ("+"+((float)Obj.breakMaxSync*hSync.breakAtk)):(string.Empty));
					TextMeshBreak.text+= "\n"+ ((Obj.breakMaxSync>0)? //def
					                            ("+"+((float)Obj.breakMaxSync*hSync.breakDef)):(string.Empty));
					TextMeshBreak.text+= "\n"+ ((Obj.breakMaxSync>0)? //hel
					                            ("+"+((float)Obj.breakMaxSync*hSync.breakHel)):(string.Empty));


					// Only the normal bonuses decide whether the sync texts are shown; potential
					// bonuses are not counted here.
					int normal_total = Obj.addHp + Obj.addAtk + Obj.addDef + Obj.addHel;

					for(int i=0;i<4;i++) 
						TextMeshSync[i].gameObject.SetActive(normal_total>0);

					TextMeshBreak.gameObject.SetActive(Obj.breakMaxSync>0);
					// ClearSyncRateEffect sets the base value text to alpha 0, so either the fade
					// coroutine or the else branch below must make it visible again.
					ClearSyncRateEffect();

					StopCoroutine("SyncRateEffect");
					if( (Obj.breakMaxSync>0) || (normal_total>0) ){
						StartCoroutine("SyncRateEffect"); 
					}else{
						Color tmpC=textValue.color;
						tmpC.a=1.0f;
						textValue.color=tmpC;
					}
				} else {
					for(int i=0;i<4;i++) TextMeshSync[i].gameObject.SetActive(false);
					TextMeshBreak.gameObject.SetActive(false);
					StopCoroutine("SyncRateEffect");
					Color tmpC=textValue.color;
					tmpC.a=1.0f;
					textValue.color=tmpC;
				}

				textLevel.gameObject.SetActive(true);
				//LV MAX
				if(Obj.level==objChar.maxLevel)
				{
					textLevel.text="MAX";
					textLevel.color=new Color(1.0f,0.25f,0.25f,1.0f);
				}
				else
				{
					textLevel.text= Obj.level.ToString();
					textLevel.color=new Color(1.0f,1.0f,1.0f,1.0f);
				}



				//RARE
				for(int i=0;i<Star.Length;i++)
				{
					// Shows the first `rare` stars; a value above 8 shows all eight.
					Star[i].SetActive(i<objChar.rare);
				}
				SlotSkill.SetActive(true);
				textSlotSkillIcon.SetActive(true);
				string strLevel = string.Empty;
				// Skill level 5 is labelled " Lv.Max", levels 1 to 4 get " Lv.N", and level 0 adds
				// no suffix.
				if (Obj.terrainSkillLevel == 5) strLevel = " Lv.Max";
				else if (Obj.terrainSkillLevel > 0) strLevel = " Lv." + Obj.terrainSkillLevel;
				textSlotSkillName.text = ST.s(800000 + Obj.terrainSkillID) + strLevel;
				// The displayed number is the skill's base display value plus its level, cast to
				// AS_SupportDefine. For example, base 10 at level 2 shows 12, tinted green because
				// the level is above zero.
				float num = ((AS_SupportDefine)AS_SkillTable.Instance.GetSkillDefine (Obj.terrainSkillID)).displayValue + Obj.terrainSkillLevel;
				string str = num.ToString ();
				if (Obj.terrainSkillLevel > 0) str = "<color=#00F000FF>" + str + "</color>";
				// The text found for skill ID + 900000 is used as a format string, with the number
				// as {0}.
				str = System.String.Format (ST.s (Obj.terrainSkillID + 900000), str);
				switch (AS_ProjectSetting.Instance.localization) {
				case AS_Localization.English:
					textSlotSkillDec.characterSize = 9.0f;
					textSlotSkillDec.text = StringCommand.LimitMultiLine (str, 12, 2);
					break;
				default:
					textSlotSkillDec.text = StringCommand.LimitMultiLine (str, 11, 2);
					break;
				}

				ValiTerrainSkill (curSlot, Obj.terrainSkillID);

				CharChangeButton.SetActive(true);
				LeaderChangeButton.SetActive(true);

				AS_PartyData partyData = AS_GlobalData.Instance.partyData [curTeam];
				// The leader mark shows only if this slot is the team's leader index and that
				// index holds a character UID above zero.
				LeaderMark.SetActive(partyData. charUID[partyData.charLeader]>0 && partyData.charLeader == curSlot);
				CharIconButton.SetActive(true);
				CharElementScript.SetSprite(AS_Define.ParseElement(objChar.element1,objChar.spCard));

				// charID must be set before LoadIcon starts, because the coroutine reads it on its
				// first step.
				charID=Obj.ID;
				
				StartCoroutine ("LoadIcon");
			}//not define
			else
			{
				// The UID was positive but no character data was found, so the slot is cleared the
				// same way as an empty slot.
				ClearSyncRateEffect();
				StopCoroutine("SyncRateEffect");
				
				// The friend slot shows the friend icon and hides the change button; any other
				// empty slot keeps the change button so a character can be placed there.
				if (curSlot == AS_GlobalData.Instance.partyData[curTeam].friendSlot)
				{
					textName.text=textNameShd.text=string.Empty;
					IconFd.SetActive(true);
					CharChangeButton.SetActive(false);
					textValue.text = TextMeshBreak.text = TextMeshSync[0].text = TextMeshSync[3].text = TextMeshSync[2].text = TextMeshSync[1].text = string.Empty;
				}
				else
				{
					textName.text=textNameShd.text=string.Empty;
					IconFd.SetActive(false);
					CharChangeButton.SetActive(true);
				}
				charID=0;
				textCost.text=string.Empty;
				textValue.text=string.Empty;
				textLevel.text=string.Empty;
				textLevel.gameObject.SetActive(false);
				for(int i=0;i<Star.Length;i++)
				{
					Star[i].SetActive(false);
				}
				SlotSkill.SetActive(false);
				LeaderChangeButton.SetActive(false);
				LeaderMark.SetActive(false);
				CharIconButton.SetActive(false);

				// Hides the stat texts by setting their alpha to zero while keeping their RGB.
				Color tmpC=TextMeshBreak.color;
				tmpC.a=0.0f;
				TextMeshBreak.color=tmpC;
				tmpC.a=0.0f;
				textValue.color=tmpC;
				for(int i=0;i<4;i++) {
					tmpC=TextMeshSync[i].color;
					tmpC.a=0.0f;
					TextMeshSync[i].color=tmpC;
				}
			}
		}	
		else
		{
			// A UID of zero or less means the slot is empty; the same reset as the missing-data
			// case follows.
			ClearSyncRateEffect();
			StopCoroutine("SyncRateEffect");

			if (curSlot == AS_GlobalData.Instance.partyData[curTeam].friendSlot)
			{
				textName.text=textNameShd.text=string.Empty;
				IconFd.SetActive(true);
				CharChangeButton.SetActive(false);
				textValue.text = TextMeshBreak.text = TextMeshSync[0].text = TextMeshSync[3].text = TextMeshSync[2].text = TextMeshSync[1].text = string.Empty;
			}
			else
			{
				textName.text=textNameShd.text=string.Empty;
				IconFd.SetActive(false);
				CharChangeButton.SetActive(true);
			}
			charID=0;
			textCost.text=string.Empty;
			textValue.text=string.Empty;
			textLevel.text=string.Empty;
			textLevel.gameObject.SetActive(false);
			for(int i=0;i<Star.Length;i++)
			{
				Star[i].SetActive(false);
			}
			SlotSkill.SetActive(false);
			LeaderChangeButton.SetActive(false);
			LeaderMark.SetActive(false);
			CharIconButton.SetActive(false);

			Color tmpC=TextMeshBreak.color;
			tmpC.a=0.0f;
			TextMeshBreak.color=tmpC;
			tmpC.a=0.0f;
			textValue.color=tmpC;
			for(int i=0;i<4;i++) {
				tmpC=TextMeshSync[i].color;
				tmpC.a=0.0f;
				TextMeshSync[i].color=tmpC;
			}
		}
	}

	//LOAD TEXTURE
	IEnumerator LoadIcon()
	{
		// Icons are requested by character ID; the loader object is polled once per frame until
		// Loaded is true.
		if (charID != 0)
		{
			AssetsBundleObj objIcon =  AS_AssetsBundleManageClass.instance.LoadIconResolvingAlias(charID,true);
			while (!objIcon.Loaded)
			{
				yield return null;
			}
			MeshIcon.material.mainTexture=objIcon.texture;
			MeshIcon.GetComponent<Renderer>().enabled=true;
		}
	}
	/// <summary>
	/// Empties only the stat, sync and break texts; their colours and the running effect are left
	/// as they are.
	/// </summary>
	public void CleanSyncRate() {
		TextMeshBreak.text
		=TextMeshSync[0].text
			=TextMeshSync[3].text
			=TextMeshSync[2].text
			=TextMeshSync[1].text
			=textValue.text
				=(string.Empty);
	}

	/// <summary>
	/// Resets the alphas and restarts the fade from its first phase, even if the coroutine was
	/// already running.
	/// </summary>
	public void StartSyncRateEffect() {
		ClearSyncRateEffect();
		StopCoroutine("SyncRateEffect");
		StartCoroutine("SyncRateEffect");
	}

	//sync rate effect
	IEnumerator SyncRateEffect() {
		// time runs from 0 to 2 inside each phase; swh selects the group being faded: 0 for base
		// values, 1 for sync texts, 2 for break texts.
		float time = 0.0f;
		int swh = 0;
		tk2dTextMesh[] Break = { TextMeshBreak };
		tk2dTextMesh[] def = { textValue };

		//clean
		for(int i=0;i<4;i++) {
			Color tmpC=TextMeshSync[i].color;
			tmpC.a=0.0f;
			TextMeshSync[i].color=tmpC;
		}
		Color tmpC2=TextMeshBreak.color;
		tmpC2.a=0.0f;
		TextMeshBreak.color=tmpC2;
		tmpC2=textValue.color;
		tmpC2.a=0.0f;
		textValue.color=tmpC2;

		tk2dTextMesh[] tm = def;
		
		while(true) {
			// Time advances at 1.25 times real time, so each 2-unit phase lasts 1.6 seconds.
			time += Time.deltaTime * 1.25f;
			
			if( time > 2.0f ){
				 
				time -= 2.0f;

				// At the end of a phase, the group that was just shown is made invisible before
				// the next one is chosen.
				if(tm!= null)
					for (int i = 0; i < tm.Length; i++) {
						Color tmpC=tm[i].color;
						tmpC.a=0.0f;
						tm[i].color=tmpC;
					}
				
				swh ++;

				// Groups whose widgets are inactive are skipped. For example, with sync texts
				// hidden and break shown, the order is 0, 2, 0. With both hidden, it stays on 0.
				if(swh == 1 && !TextMeshSync[0].gameObject.activeSelf) swh++;
				if(swh == 2 && !TextMeshBreak.gameObject.activeSelf) swh++;

				if(swh > 2) swh = 0;
			
			}

			float alpha;
	   		// The curve is 2(2t − t²): 0 at t=0, clamped to 1 from about t=0.29 to t=1.71, then
	   		// back to 0 at t=2. This gives roughly 0.23 s fades around a held middle.
	   		alpha = ((-1.0f * time)*time + 2.0f*time)*2.0f;
			if(alpha > 1.0f) alpha = 1.0f;

			if(swh == 0) tm = def;
			else if ( swh == 1 ) tm = TextMeshSync;
			else tm = Break;

			for (int i = 0; i < tm.Length; i++) {
				Color tmpC=tm[i].color;
				tmpC.a = alpha;
				tm[i].color=tmpC;
			}

			yield return null;
		}
	}

	/// <summary>
	/// Hides the base value and break texts but makes the sync texts fully opaque; SyncRateEffect
	/// sets the sync texts back to 0 when it starts.
	/// </summary>
	void ClearSyncRateEffect() {
		Color tmpC=TextMeshBreak.color;
		tmpC.a=0.0f;
		TextMeshBreak.color=tmpC;
		tmpC=textValue.color;
		tmpC.a=0.0f;
		textValue.color=tmpC;
		for(int i=0;i<TextMeshSync.Length;i++) {
			tmpC=TextMeshSync[i].color;
			tmpC.a=1.0f;
			TextMeshSync[i].color=tmpC;
		}
	}

    /// <summary>
    /// Treats the nine slots as a 3×3 grid with 0-based indices. Rows are 1 to 3, columns 1 to 3
    /// and positions 1 to 9; values outside these ranges throw.
    /// </summary>
    public void ValiTerrainSkill(int curSlot, int skill)
    {
        // valid collects slots named by source conditions and invalid collects slots named by
        // target conditions; both start all false.
        bool[] valid = new bool[9];
        bool[] invalid = new bool[9];

        AS_SkillDefine skillDef = AS_SkillTable.Instance.GetSkillDefine(skill);
        foreach (AS_SkillCondition condition in skillDef.sourceCondition)
        {
            if (condition.GetType() == typeof(AS_RowCondition))
            {
                AS_RowCondition rowCondition = (AS_RowCondition)condition;
                // Row r marks indices r−1, r+2 and r+5; for example, row 2 marks 1, 4 and 7.
                int startPos = rowCondition.row - 1;
                valid[startPos] = valid[startPos + 3] = valid[startPos + 6] = true;
            }
            else if (condition.GetType() == typeof(AS_ColCondition))
            {
                AS_ColCondition colCondition = (AS_ColCondition)condition;
                // Column c marks three consecutive indices starting at (c−1)×3; for example,
                // column 2 marks 3, 4 and 5.
                int startPos = (colCondition.col - 1) * 3;
                valid[startPos] = valid[startPos + 1] = valid[startPos + 2] = true;
            }
            else if (condition.GetType() == typeof(AS_PosCondition))
            {
                AS_PosCondition posCondition = (AS_PosCondition)condition;
                // The types are matched exactly with GetType, so subclasses of these condition
                // types are not recognised.
                valid[posCondition.pos - 1] = true;
            }
        }

        foreach (AS_SkillCondition condition in skillDef.targetCondition)
        {
            if (condition.GetType() == typeof(AS_RowCondition))
            {
                AS_RowCondition rowCondition = (AS_RowCondition)condition;
                int startPos = rowCondition.row - 1;
                invalid[startPos] = invalid[startPos + 3] = invalid[startPos + 6] = true;
            }
            if (condition.GetType() == typeof(AS_ColCondition))
            {
                AS_ColCondition colCondition = (AS_ColCondition)condition;
                int startPos = (colCondition.col - 1) * 3;
                invalid[startPos] = invalid[startPos + 1] = invalid[startPos + 2] = true;
            }
            if (condition.GetType() == typeof(AS_PosCondition))
            {
                AS_PosCondition posCondition = (AS_PosCondition)condition;
                invalid[posCondition.pos - 1] = true;
            }
			// An HP or unit-type target condition marks all nine slots.
			if (condition.GetType() == typeof(AS_HPUnderCondition)
				|| condition.GetType() == typeof(AS_HPOverCondition)
				|| condition.GetType() == typeof(AS_UnitTypeCondition))
			{
				for (int j = 0; j < invalid.Length; j++)
				{
					invalid[j] = true;
				}
			}
        }

		// A skill with no source conditions is judged by the target array; otherwise it is judged
		// by the source array. curSlot is used as the 0-based grid index.
		SkillActiveOn.SetActive((skillDef.sourceCondition.Count == 0) ? invalid[curSlot] : valid[curSlot]);
		SkillActiveOff.SetActive(!((skillDef.sourceCondition.Count == 0) ? invalid[curSlot] : valid[curSlot]));

    }
}
