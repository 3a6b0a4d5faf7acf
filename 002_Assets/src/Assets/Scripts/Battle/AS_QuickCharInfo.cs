using UnityEngine;

// The short info of the character whose button is being dragged in battle: name and skill.
public class AS_QuickCharInfo : MonoBehaviour
{
	public void LoadBattleMainTextSpriteCollection(tk2dSpriteCollectionData data)
	{
		AS_EditorSetSprite.SetSprite(transform, "SkillIcon", data);
	}

	public void Show(AS_BattleCharacterClass chara)
	{
		transform.Find("Name").GetComponent<TextMesh>().text = ST.s(600000 + chara.charID);
		transform.Find("SkillName").GetComponent<TextMesh>().text = ST.s(1000000 + chara.charDefine.skill);
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
