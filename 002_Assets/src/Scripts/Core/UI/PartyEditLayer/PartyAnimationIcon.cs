using UnityEngine;

// The holder of a party slot's animated character (AS_PartyEditClass puts the character object under it).
public class PartyAnimationIcon : MonoBehaviour
{
	public GameObject AniIcon;
}
