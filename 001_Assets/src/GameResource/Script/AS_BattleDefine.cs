using UnityEngine;

// Battle constants.
public static class AS_BattleDefine
{
	// one battle slot for each party slot
	public static readonly int MAX_BATTLE_SLOT = AS_Define.MAX_PARTY_SLOT;

	// where a picked-up drop flies to on its character (as AS_BattleDrop's particle offset)
	public static readonly Vector3 CHAR_GET_DROP_OFFSET = new Vector3(0f, 2f, 1f);
}
