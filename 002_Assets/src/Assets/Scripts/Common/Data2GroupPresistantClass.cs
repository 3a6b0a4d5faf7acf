/*
 * Keeps one copy of this object across scene loads. The first instance to wake becomes the static
 * instance and is kept alive, and any later copy destroys its own GameObject.
 */
using UnityEngine;

//---------------------------------------------------AS_Data2GroupPresistantClass---------------------------------------------------
public class AS_Data2GroupPresistantClass : MonoBehaviour 
{
	//--------------------------------------------Attribute-------------------------------------------
	private static AS_Data2GroupPresistantClass instance;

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
