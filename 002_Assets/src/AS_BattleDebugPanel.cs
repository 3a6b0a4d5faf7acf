/*
 * Draws an on-screen debug panel that lets a tester change game speed and push player and enemy
 * state into the battle controller. Start looks up that controller as a component on the object
 * named "Main Camera", and hides the panel unless the global flag for it is on. OnGUI runs on
 * every GUI event. It scales all controls from a 1080x1920 reference layout through GUI.matrix,
 * draws them, and then puts the previous matrix back.
 */
using UnityEngine;

public class AS_BattleDebugPanel : MonoBehaviour
{
	private GameObject			battleMainObject;
	private AS_BattleMainBaseClass battleMain;
	private Vector3				scale;
	
	public	GUISkin				skin;
	
	/// <summary>
	/// Reference resolution. OnGUI divides the real screen size by it, so each fixed 300x100
	/// control keeps its share of the screen. A 540x960 screen gives a scale of 0.5, so a button is
	/// drawn at 150x50 pixels.
	/// </summary>
	private	float				originalWidth	= 1080;
	private	float				originalHeight	= 1920;
	
	/// <summary>
	/// Kept between frames, so the slider remembers its position.
	/// </summary>
	private	float				enemyHpPercent	= 100.0f; 
	
	void Start()
	{
		battleMain	= null;
		
		battleMainObject	= GameObject.Find("Main Camera");
		if (battleMainObject != null )
		{
			battleMain		= battleMainObject.GetComponent<AS_BattleMainBaseClass>();
		}
		
		// Deactivating the object also stops its OnGUI calls.
		if (!AS_GlobalData.Instance.isShowBattleDebugPanel)
		{
			this.gameObject.SetActive(false);
		}
	}
	
	void OnGUI()
	{		
		GUI.skin = skin;
		
		scale.x         = Screen.width  / originalWidth;  // calculate hor scale
		scale.y         = Screen.height / originalHeight; // calculate vert scale
		scale.z         = 1;
		
		Matrix4x4 svMat = GUI.matrix; // save current matrix
		GUI.matrix      = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, scale);

		GUILayout.Label("Speed", GUILayout.Width(300), GUILayout.Height(100));
		// The slider range 1 to 10 means this panel can only speed the game up, never slow it
		// below normal.
		Time.timeScale = GUILayout.HorizontalSlider(Time.timeScale, 1, 10, GUILayout.Width(300), GUILayout.Height(100));
		
		if (GUILayout.Button("Player HP Full", GUILayout.Width(300), GUILayout.Height(100)))
		{		
			battleMain.DebugSetHPFull();	
		}
		
		if (GUILayout.Button("Player SP Full", GUILayout.Width(300), GUILayout.Height(100)))
		{		
			battleMain.DebugSetSPFull();	
		}
		
		if (GUILayout.Button("Player Charge", GUILayout.Width(300), GUILayout.Height(100)))
		{		
			battleMain.DebugSetPlayerCharge();
		}
		
		if (GUILayout.Button("Player Dying", GUILayout.Width(300), GUILayout.Height(100)))
		{		
			battleMain.DebugSetPlayerDying();	
		}
		
		if (GUILayout.Button("Enemy Dead", GUILayout.Width(300), GUILayout.Height(100)))
		{		
			battleMain.DebugSetEnemyDead();	
		}
		
		if (GUILayout.Button("Enemy HP Full", GUILayout.Width(300), GUILayout.Height(100)))
		{		
			battleMain.DebugSetEnemyHPPercentage(100);	
		}
		
		// debug enemy hp
		enemyHpPercent				= (int)GUILayout.HorizontalSlider(
														enemyHpPercent, 
														1.0f, 100.0f, 
														GUILayout.Width(300), 
														GUILayout.Height(100)
													);
		
		// The int cast in the assignment above keeps the value a whole number from 1 to 100, so
		// the label shows the same number that is sent.
		if (GUILayout.Button("HP %" + (int)enemyHpPercent, GUILayout.Width(300), GUILayout.Height(100)))
		{		
			battleMain.DebugSetEnemyHPPercentage(enemyHpPercent);	
		}
		
		// Puts the saved matrix back, so the scaling does not spill into GUI drawn after this
		// panel.
		GUI.matrix = svMat; // restore matrix
	}
}
