/*
 * Keeps a single copy of this object across scene loads. The first instance to wake persists and
 * becomes the static instance, and a later duplicate destroys its own GameObject.
 */
using UnityEngine;

//---------------------------------------------------AS_DataGroupPresistantClass---------------------------------------------------
public class AS_DataGroupPresistantClass : MonoBehaviour 
{
	//--------------------------------------------Attribute-------------------------------------------
	private static AS_DataGroupPresistantClass instance;

	//--------------------------------------------Constructor-------------------------------------------
	void Awake()
	{
		if (instance != null && instance != this)
		{
			Destroy(this.gameObject);
		}
		else
		{
			DontDestroyOnLoad(this.gameObject);
			instance = this;
		}
	}
}
