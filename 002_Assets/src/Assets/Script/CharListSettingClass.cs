using UnityEngine;

// Setting held by the character list prefab (CharListBaseLayer/CharListMain): the tile prefab of one character.
public class CharListSettingClass : MonoBehaviour
{
	public GameObject charIconPrefab;
}
