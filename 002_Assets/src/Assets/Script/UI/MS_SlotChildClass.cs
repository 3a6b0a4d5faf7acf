/*
 * Extends the slot icon with a stored main object that subclasses can use.
 */
using UnityEngine;

public class MS_SlotChildClass : MS_SlotIconClass
{
	protected GameObject MainObject;

	public void SetMainObject(GameObject mainObject)
	{
		MainObject = mainObject;
	}
}
