/*
 * Keeps one copy of this object alive across scene loads. The first instance to wake marks its
 * GameObject to persist, and any later duplicate destroys its own GameObject.
 */
using UnityEngine;

//---------------------------------------------------AS_DataBattlePresistantClass---------------------------------------------------
public class AS_DataBattlePresistantClass : MonoBehaviour 
{
	//--------------------------------------------Attribute-------------------------------------------
	private static AS_DataBattlePresistantClass instance;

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
