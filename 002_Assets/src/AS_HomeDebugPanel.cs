/*
 * Draws a debug speed slider with OnGUI, hidden at Start unless the battle debug flag is set. It
 * is drawn through a matrix that scales a 1080×1920 layout to the screen.
 */
using UnityEngine;

public class AS_HomeDebugPanel : MonoBehaviour
{
	Vector3 scale;
	public GUISkin skin;
	float originalWidth = 1080.0f;
	float originalHeight = 1920.0f;

	void Start()
	{
		if (AS_GlobalData.Instance.isShowBattleDebugPanel == false) {
			gameObject.SetActive(false);
		}
	}
	
	void OnGUI ()
	{
		GUI.skin = skin;
		
		this.scale.x = (float)Screen.width / originalWidth;
		this.scale.y = (float)Screen.height / originalHeight;
		this.scale.z = 1f;
		
		Matrix4x4 savedMatrix = GUI.matrix;
		GUI.matrix = Matrix4x4.TRS (Vector3.zero, Quaternion.identity, this.scale); 
		
		// Fast play
		GUILayout.Label("Speed", GUILayout.Width(300), GUILayout.Height(100));
		// Sets the global Time.timeScale anywhere from 1 to 10, which speeds up everything driven
		// by Time.deltaTime.
		Time.timeScale = GUILayout.HorizontalSlider(Time.timeScale, 1.0f, 10.0f, GUILayout.Width(300), GUILayout.Height(100));		

		GUI.matrix = savedMatrix;
	}
}
