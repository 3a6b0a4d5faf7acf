/*計算公式*/

// What a character sold brings: money (the "selling" parameters a1..a3, or the character's fixed price) and gift
// exchange points (one point a star above two stars).
public class AS_Calculations
{
	public static int CharToMoney(AS_CharData data)
	{
		AS_CharacterDefine def = AS_CharacterTable.Instance.GetCharDefine(data.ID);
		if (def == null)
			return 0;
		if (def.fixedPrice > 0)
			return def.fixedPrice;

		AS_FormulaPara para = AS_FormulaPara.instance;
		return (int)((def.rare * para.a1 + data.level * para.a2) * para.a3);
	}

	public static int CharToExchangePoint(AS_CharData data)
	{
		AS_CharacterDefine def = AS_CharacterTable.Instance.GetCharDefine(data.ID);
		if (def == null || def.rare < 3)
			return 0;
		return def.rare - 2;
	}
}
