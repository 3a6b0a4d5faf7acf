/*
 * On each ReceivedMemoryWarning, appends a timestamped line to a log file in persistentDataPath.
 * It then asks a battle scene found on "Main Camera" to clear memory, unloads unused assets, and
 * runs garbage collection. Start must open the stream first.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

public class AS_MemoryManager : MonoBehaviour {
	private string filePath;
	private FileStream fs;
	
	void Start () {
		filePath = Application.persistentDataPath + "/AS_MemoryLog.log";
		fs = new FileStream(filePath, FileMode.Append, FileAccess.Write);
	}
	
	public void ReceivedMemoryWarning(string message) {
		AddText(fs, "Memory Manager RECEIVED LOW MEMORY WARNING! : " + DateTime.Now.ToString() + "\r\n");
		// Flushed right away so the line is written out before the cleanup work.
		fs.Flush();
		AS_BattleMainClass battleMain = null;
		
		GameObject mainCamera = GameObject.Find("Main Camera");
		if (mainCamera != null) {
			battleMain = mainCamera.GetComponent<AS_BattleMainClass>();
			if (battleMain != null) {
				battleMain.MemoryWarningClear();
			}
		}
		
		Resources.UnloadUnusedAssets();
        GC.Collect();
	}
	
	private static void AddText(FileStream fs, string value) {
		// GetBytes writes no byte order mark, whatever the constructor flag says.
		byte[] info = new UTF8Encoding(true).GetBytes(value);
		fs.Write (info, 0, info.Length);
	}

}
