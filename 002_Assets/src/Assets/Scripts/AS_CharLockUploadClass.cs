/*
 * Sends pending character lock and unlock changes to the server from a temporary GameObject.
 * UpdateLoad creates the object, Start sends the request, and the object destroys itself when it
 * finishes. A successful reply clears both dirty lists. Timeouts and parse errors retry until a
 * fourth failure, then give up and leave the lists as they are.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_CharLockUploadClass : MonoBehaviour {
	
	int retryCount = 0;
	// Use this for initialization
	void Start () {
		ClientUpdateLoad ();
	}
	
	static public void UpdateLoad()
	{
		GameObject go = new GameObject ();
		go.name = "CharLockUpload";
		go.AddComponent<AS_CharLockUploadClass> ();
	}
	
	void ClientUpdateLoad()
	{
		StartCoroutine (coClientUpdateLoad ());
	}
	
	IEnumerator coClientUpdateLoad()
	{
		AS_ClientUpdateCharLockList command = new AS_ClientUpdateCharLockList ();
		command.Execute ();
		
		do {
			yield return null;
			if (command.IsTimeout() == true) {
				retryCount ++;
				if (retryCount <= 3)
					ClientUpdateLoad();
				else
					Destroy(this.gameObject);
				yield break;
			}
		} while(command.CheckReply () == false);
		
		if (command.ParseError () == true) {
			AS_Log.Error ("Parse Reply Fail");
			retryCount ++;
			if (retryCount <= 3)
				ClientUpdateLoad();
			else
				Destroy(this.gameObject);
			yield break;
		}
		if (command.result) {
			AS_GlobalData.Instance.charLockDirty.Clear();
			AS_GlobalData.Instance.charUnlockDirty.Clear();
		}
		Destroy (this.gameObject);
	}
}
