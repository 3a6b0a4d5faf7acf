/*計算公式*/

//====================================================================
public class AS_CharacterUpgrade
{	
	/// <summary>
	/// Sums the experience that the material characters give the target. A material with a positive
	/// fixedExp gives fixedExp. Any other material gives rare * (c1 + (expTableID+1)*c2) * level *
	/// c3. Either amount is multiplied by (1 + c4) when its element1 matches the target's, and the
	/// total is truncated to int. For example, fixedExp 100 with c4 = 0.5 and a matching element
	/// gives 150. Slots of zero or less, unknown UIDs and characters with no definition add
	/// nothing.
	/// </summary>
	public static int Exp(int TargetUID, int[] stuffUID)
	{
		float c1 = AS_FormulaPara.instance.c1;
		float c2 = AS_FormulaPara.instance.c2;
		float c3 = AS_FormulaPara.instance.c3;
		float c4 = AS_FormulaPara.instance.c4;
		
		int exp = 0;
		
		AS_CharData target = AS_GlobalData.Instance.FindCharByUID(TargetUID);
		if (target == null)
			return 0;
		AS_CharacterDefine targetChar = AS_CharacterTable.Instance.GetCharDefine(target.ID);
		
		for (int i=0; i<stuffUID.Length; i++)
		{
			if(stuffUID[i]>0)
			{
				AS_CharData stuff = AS_GlobalData.Instance.FindCharByUID(stuffUID[i]);
				if (stuff != null)
				{
					AS_CharacterDefine stuffChar = AS_CharacterTable.Instance.GetCharDefine(stuff.ID);
					if (stuffChar != null)
					{
						if (stuffChar.fixedExp > 0)
							exp += (int)(stuffChar.fixedExp * (1 + (targetChar.element1 == stuffChar.element1 ? c4 : 0)));
						else
							exp += (int)(stuffChar.rare * (c1 + (float)(stuffChar.expTableID+1)*c2) * stuff.level * c3 * (1 + (targetChar.element1 == stuffChar.element1 ? c4 : 0)));
					}
				}
			}
		}
		
		return exp;
	}
	
	/// <summary>
	/// Computes the cost of an upgrade from the target's level, the number of material slots and
	/// the materials' summed levels.
	/// </summary>
	public static int Expense(int TargetUID, int[] stuffUID)
	{
		float b1 = AS_FormulaPara.instance.b1;
		float b2 = AS_FormulaPara.instance.b2;
		float b3 = AS_FormulaPara.instance.b3;
		float b4 = AS_FormulaPara.instance.b4;
		
		int stuff_num = 0;
		int total_level = 0;
		int total_state = 0;
		
		AS_CharData target = AS_GlobalData.Instance.FindCharByUID(TargetUID);
		if (target == null)
			return 0;
		AS_CharacterDefine targetChar = AS_CharacterTable.Instance.GetCharDefine(target.ID);
		
		for (int i=0; i<stuffUID.Length; i++)
		{
			if(stuffUID[i]>0)
			{
				// A slot counts toward stuff_num as soon as its UID is positive, even if no
				// character is found for it; only characters that are found add their level.
				stuff_num++;
				
				AS_CharData stuff = AS_GlobalData.Instance.FindCharByUID(stuffUID[i]);
				if (stuff != null)
				{
					total_level += stuff.level;
				}
			}
		}
		
		// total_state stays zero here, so the last term works out to -b3 * (1 + stuff_num) * b4.
		// For example, with 2 materials that last term is -3 * b3 * b4.
		return (int)((target.level * stuff_num * b1) + (total_level * b2) + (total_state - b3 * (1 + stuff_num)) * b4);
	}
}
