using UnityEngine;
using System;
using System.Collections;

// The story player of the "Story" layer (object "DramaMain"): plays the drama script AS_Drama<id> with the drama
// screen (MS_DramaClass) and calls back when it has played to the end (at once when there is no such drama).
// Quest dramas: opening questID + 100000, ending 2000000 + questID.
public class AS_Drama : MonoBehaviour
{
	private readonly string FILENAME = "AS_Drama";
	private readonly int END_DRAMA = 2000000;

	Action callback;

	public void StartDrama(int id)
	{
		StartDrama(id, null);
	}

	public void StartDrama(int baseID, int id, Action callback)
	{
		StartDrama(baseID + id, callback);
	}

	public void StartEndDrama(int id, Action callback)
	{
		StartDrama(END_DRAMA, id, callback);
	}

	public void StartDrama(int id, Action callback)
	{
		this.callback = callback;
		StopAllCoroutines();
		StartCoroutine(coStartDrama(id));
	}

	IEnumerator coStartDrama(int id)
	{
		MS_DramaLoaderClass loader = gameObject.GetComponent<MS_DramaLoaderClass>();
		if (loader == null)
			loader = gameObject.AddComponent<MS_DramaLoaderClass>();

		loader.LoadDrama(FILENAME + id, 0);
		while (!loader.Loaded)
			yield return null;

		if (MS_DramaTableClass.instance.notExist) {
			AS_Log.Error("# No drama : " + FILENAME + id);
			EndDrama();
			yield break;
		}

		MS_DramaClass.CreateUI();
		MS_DramaClass.instance.ShowDrama(EndDrama);
	}

	void EndDrama()
	{
		MS_DramaClass.DestroyUI();
		if (callback != null)
			callback();
	}
}
