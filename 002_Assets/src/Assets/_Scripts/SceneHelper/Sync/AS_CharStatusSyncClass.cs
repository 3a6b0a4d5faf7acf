/*
 * Sets up a sync-rate status panel on this GameObject: header labels, eight stat rows with value
 * and max text, colors and bar widths, optional skill text, and an icon tint. SetInfo reads
 * current values from CharData and caps from a sync-rate definition, and finds each child object
 * by name on every call. Rows 0–3 and rows 4–7 follow different display rules. Any second-set row
 * below its cap clears a shared flag, which grays the skill text and the icon.
 */
using UnityEngine;



public class AS_CharStatusSyncClass : MonoBehaviour {

    private GameObject DesSync;
    public void SetInfo(AS_CharData CharData, AS_CharacterDefine CharDef, AS_SyncRateDefine def)
    {

        DesSync = gameObject;


        DesSync.transform.Find("TextSync").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys(421),30);



        if( DesSync.transform.Find("TextSync2") != null ) {
            DesSync.transform.Find("TextSync2").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys(422),30);
        }


        Color color3 = new Color(0.989f, 0.848f, 0f, 1f);
        Color color4 = new Color(0.598f, 0.989f, 0.41f, 1f);
        Color color5 = new Color(0.848f, 0.543f, 1f, 1f);
        Color color6 = new Color(0.543f, 0.848f, 1f, 1f);
        Color color7 = new Color(1f, 1f, 1f, 1f);

        // The table lookup by character ID happens only when the caller passed no definition.
        if (def == null) {
            def = AS_SyncRateTable.instance.Find(CharData.ID);
        }

        // These five arrays are parallel: index i names the value text, max text and bar of one
        // stat, and takes its numbers from CharData and def at the same index. Entries 0–3 are the
        // first set and 4–7 are the "2" set.
        string[] valueNameList = {
            "TextHp",
            "TextAtk",
            "TextDef",
            "TextRej",
            "TextHp2",
            "TextAtk2",
            "TextDef2",
            "TextRej2"
        };
        string[] valueMaxNameList = {
            "TextHpMax",
            "TextAtkMax",
            "TextDefMax",
            "TextRejMax",
            "TextHpMax2",
            "TextAtkMax2",
            "TextDefMax2",
            "TextRejMax2"
        };
        string[] spriteNameList = {
            "ColorBarHp",
            "ColorBarAtk",
            "ColorBarDef",
            "ColorBarRej",
            "ColorBarHp2",
            "ColorBarAtk2",
            "ColorBarDef2",
            "ColorBarRej2"
        };
        int[] valueList = {
            CharData.addHp ,
            CharData.addAtk ,
            CharData.addDef,
            CharData.addHel,
            CharData.addHp2,
            CharData.addAtk2,
            CharData.addDef2,
            CharData.addHel2
        };
        int[] maxValueList = {
            def.maxAddHp,
            def.maxAddAtk,
            def.maxAddDef,
            def.maxAddHel,
            def.maxAddHp2,
            def.maxAddAtk2,
            def.maxAddDef2,
            def.maxAddHel2,

        };

        // This flag starts true and is cleared only by a second-set row whose max is positive and
        // whose value is below it.
        bool EnableStatus = true;
        for (int i = 0; i < valueNameList.Length; i++)
        {
            Transform childValue = DesSync.transform.Find(valueNameList[i]);
            // A row is skipped when its value text is missing, so panels with fewer rows work.
            // Once the value text exists, the max text and bar of that row are looked up without
            // checks.
            if (childValue == null)
            {
                continue;
            }

            int value = valueList[i];

            int maxValue = maxValueList[i];

            tk2dTextMesh valueMesh = DesSync.transform.Find(valueNameList[i]).GetComponent<tk2dTextMesh>();
            tk2dTextMesh maxValueMesh = DesSync.transform.Find(valueMaxNameList[i]).GetComponent<tk2dTextMesh>();

            valueMesh.text = value.ToString();
            maxValueMesh.text = maxValue.ToString();

            // First-set rows use yellow when full and green otherwise. Second-set rows use purple
            // when full and light blue otherwise.
            Color colorMax = (i < 4) ? color3 : color5 ;
            Color colorMe = (i < 4 )? color4 : color6;

            // A value of 0 or below is white in both sets. Example for row 0: value 30 of max 30
            // gives color3, 10 of 30 gives color4, and 0 gives color7.
            Color valueColor = value <= 0 ? color7 : value == maxValue ? colorMax : colorMe;
            valueMesh.color = valueColor;
            maxValueMesh.color = valueColor;

            tk2dSlicedSprite colorBarT = DesSync.transform.Find(spriteNameList[i]).GetComponent<tk2dSlicedSprite>();
            // First-set bars are hidden when the value is 0 or below, but second-set bars always
            // stay active.
            colorBarT.gameObject.SetActive(value > 0 || i > 3);
            if (i < 4)
            {
                colorBarT.SetSprite(value == maxValue ? "bar color" : "bar color2");
            }

            Vector2 dimension = colorBarT.dimensions;
            float nRate = 0f;
            // The rate is value/max clamped to 1. It stays 0 for non-positive values or a zero
            // max, which avoids dividing by zero.
            if (value > 0 && maxValue != 0)
            {
                nRate = (float)value / (float)maxValue;
                if (nRate > 1f) { nRate = 1f; }
            }
            
            // Second-set bars show the part still missing: 15 of 60 gives rate 0.25 and a width of
            // 0.75*460 = 345, and a full row gets width 0. First-set bars grow from a 7-unit
            // minimum instead, so 15 of 60 gives 7 + 115 = 122.
            if (i > 3)
            {
                nRate = 1 - nRate;
                dimension.x = nRate*460;
                if (maxValue > 0 && value < maxValue)
                {
                    EnableStatus = false;
                }
            }
            else 
            {
                dimension.x = 7f + nRate * 460;
            }
            colorBarT.dimensions = dimension;
        }



        // Skill text is filled only when this global flag is set, and CharDef is looked up by ID
        // only when none was passed.
        if (AS_GlobalData.Instance.syncRateUI2Enabled) { 

            if (CharDef == null) { 
                CharDef = AS_CharacterTable.Instance.GetCharDefine(CharData.ID);
            }

            if (CharDef != null ) { 

                Transform SA = DesSync.transform.Find("SkillName");
                if (SA != null)
                {
                    // The name and description are string IDs formed by adding different offsets
                    // to the first sync ability entry. An empty ability list clears both texts.
                    if (CharDef.syncAbilityList.Count > 0)
                         SA.gameObject.GetComponent<TextMesh>().text = ST.s(CharDef.syncAbilityList[0] + 1700000);
                    else
                         SA.gameObject.GetComponent<TextMesh>().text = string.Empty;
                    if (EnableStatus == false) { SA.gameObject.GetComponent<TextMesh>().color = Color.gray; }
                }

                SA = DesSync.transform.Find("SkillDes");
                if (SA != null)
                {
                    if (CharDef.syncAbilityList.Count > 0)
                        SA.gameObject.GetComponent<TextMesh>().text = StringCommand.LimitMultiLine( ST.s( CharDef.syncAbilityList[0] + 1800000 ), 25 );
                    else
                        SA.gameObject.GetComponent<TextMesh>().text = string.Empty;
                    if (EnableStatus == false) { SA.gameObject.GetComponent<TextMesh>().color = Color.gray; }
                }



            }

        }

        Transform tyahSpriteObj = DesSync.transform.Find("Icon");

        // The icon is tinted gray when any second-set row is below its cap; otherwise its color is
        // left unchanged here.
        if (EnableStatus == false) {
            tyahSpriteObj.gameObject.GetComponent<tk2dSprite>().color = Color.gray;
        }

    }
}
