/*
 * Opens the status view for charID as a level 1, skill level 1 character, but only when no status
 * view is open.
 */
using UnityEngine;

public class AS_EvolveInfoButtonClass : MonoBehaviour
{
	public int charID = 0;
	
	private void buttonClick()
	{
		if(charID > 0 && AS_CharStatusClass.instance == null)
		{
			AS_CharData charData = new AS_CharData();
			charData.ID	= charID;
			charData.level	= 1;
			charData.skillLevel	= 1;
			
			AS_CharStatusClass.Show(charData);
		}
	}
}
