/*
 * Wraps one AS_ClientImageLoader request as a coroutine that the caller runs with StartCoroutine.
 * The callback receives the file name only after a successful reply.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_ImageLoader
{
	private AS_ImageLoaderCallback Callback;

	AS_ClientImageLoader command = new AS_ClientImageLoader();

	public IEnumerator Load(string fileName, AS_ImageLoaderCallback _callback)
	{
		Callback = _callback;

		command.Execute(fileName);

		while (true) {
			yield return null;

			if (command.IsTimeout()) {
				// Timeouts, parse errors and failed replies end quietly, without calling the
				// callback.
				yield break;
			}

			if (command.CheckReply()) {
				break;
			}
		}

		if (command.ParseError() || command.ParseWebClientError()) {
			AS_Log.Error("Parse Reply Fail");
			yield break;
		}
		
		if (command.result) {
			AS_Log.Log("SendClientLoadImageFromServer Success");			
		} else {
			AS_Log.Error("SendClientLoadImageFromServer Fail");
			yield break;
		}

		if (Callback != null) {
			Callback(fileName);
		}
	}
}
