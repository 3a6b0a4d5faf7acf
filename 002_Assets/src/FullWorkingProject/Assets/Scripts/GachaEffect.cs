using UnityEngine;

// A gacha effect's slot: the effect prefab that the gacha screen puts in it.
public class GachaEffect : MonoBehaviour
{
	public GameObject EffectPrefab;
}
