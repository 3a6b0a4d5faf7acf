/*
 * Shows one achievement cell of the stamp grid. SetInfo looks up the id first in the event
 * achievement table and then in the normal one, and prints the current and required counts. Once
 * an achievement is complete and its id is already in the clear list, it hides the cell's
 * ButtonGraphic. Pressing and releasing the cell show and hide the description through the
 * AS_TicTacToaClass on MainObj.
 */
using UnityEngine;

public class AS_TicTacToaButtonClass : MonoBehaviour
{
	public tk2dSlicedSprite BG;
	public tk2dTextMesh Index;
	public tk2dTextMesh Count;

	public GameObject MainObj;

	AS_AchievementDefine achievementData;

	tk2dSpriteCollectionData CollectionData;

	public void SetInfo(int index, int id, GameObject mainObj)
	{
		MainObj = mainObj;

		Index.text = "" + index;
		
		achievementData = 
			AS_AchievementsTable.instance.achEvent.table.Find(x => x.id == id);

		if(achievementData == null)
			achievementData = 
				AS_AchievementsTable.instance.normal.table.Find(x => x.id == id);

		// An id found in neither table shows "-/-" and leaves achievementData null, so ButtonClick
		// does nothing.
		if(achievementData == null)
		{
			Count.text = "-/-";
			Count.color = new Color(255f, 236f / 256f, 212f / 256f, 1f);
		}
		else
		{
			Count.text = ""+achievementData.curCount+"/"+achievementData.cdCount;
			Count.color = (achievementData.curCount < achievementData.cdCount) ? new Color(255f, 236f / 256f, 212f / 256f, 1f) : new Color(193f / 256f, 128f / 256f, 38f / 256f, 1f);

			if(achievementData.curCount >= achievementData.cdCount && AS_TicTacToeTable.Instance.AchievementClearList.Exists(x => x == id))
			{
				transform.Find("ButtonGraphic").gameObject.SetActive(false);
			}
		}
	}

	void ButtonClick()
	{
		if(achievementData == null)
			return;

		if(MainObj != null)
		{
			MainObj.GetComponent<AS_TicTacToaClass>().SetDec(achievementData.text);
		}
	}

	void ButtonUpClick()
	{
		if(MainObj != null)
		{
			MainObj.GetComponent<AS_TicTacToaClass>().DisableDec();
		}
	}
}
