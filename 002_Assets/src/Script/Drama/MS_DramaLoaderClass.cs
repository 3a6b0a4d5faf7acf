using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

// Gets a drama ready to play: downloads its script (/Drama/<name>.unity3d) and then the art, sounds and voices it
// names (MS_DramaTableClass.GetPatchList) when the patch list has a newer copy than the device, and loads the script
// into MS_DramaTableClass. Loaded is set when all is done (MS_DramaTableClass.instance.notExist: no such drama).
public class MS_DramaLoaderClass : MonoBehaviour
{
	public bool Loaded = false;

	public void LoadDrama(string drama, int skinID)
	{
		Loaded = false;
		StopAllCoroutines();
		StartCoroutine(coLoadDrama(drama, skinID));
	}

	IEnumerator coLoadDrama(string drama, int skinID)
	{
		yield return StartCoroutine(DownLoad("Drama", drama));

		MS_DramaTableClass.Instance.LoadDrama(drama);
		while (!MS_DramaTableClass.Instance.loaded)
			yield return null;

		if (!MS_DramaTableClass.Instance.notExist)
		{
			List<string> patchList = MS_DramaTableClass.Instance.GetPatchList(skinID);
			for (int i = 0; i < patchList.Count; i++)
			{
				string folder = Path.GetDirectoryName(patchList[i]).Replace('\\', '/');
				yield return StartCoroutine(DownLoad(folder, Path.GetFileNameWithoutExtension(patchList[i])));
			}
		}

		Loaded = true;
	}

	IEnumerator DownLoad(string folder, string fileName)
	{
		// up to date, or not in the patch list
		if (AS_PatchListClass.Instance.Compare(folder, fileName))
			yield break;

		Directory.CreateDirectory(Application.persistentDataPath + "/" + folder);
		AS_ClientImageLoader command = new AS_ClientImageLoader();
		command.Execute("/" + folder + "/", fileName + ".unity3d");

		do {
			yield return null;
			if (command.IsTimeout()) {
				AS_Log.Error("# Download file timeout : " + folder + "/" + fileName);
				yield break;
			}
		} while (!command.CheckReply());

		if (command.ParseWebClientError()) {
			AS_Log.Error("# Download file : " + folder + "/" + fileName);
			yield break;
		}

		AS_PatchListClass.Instance.SetMd5(folder, fileName, command.GetMd5());
		AS_PatchListClass.Instance.Save();
	}
}
