/*
 * Loads character art and other images as asset bundles from the persistent data folder, and falls
 * back to the Resources folder when a bundle yields nothing. Each public loader clears Loaded,
 * resolves its id, builds a file URL and starts a WWW request. A coroutine waits for that request
 * and hands it to the matching Vali method, which takes the bundle's main asset, unloads the
 * bundle, disposes the request and sets Loaded. Callers poll Loaded, then read texture or
 * Collection. All loaders share one component's texture, Collection, www and Loaded fields, and
 * CharBox requests are throttled through the static Count.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class AS_AssetsBundleLoaderClass : MonoBehaviour
{
	/// <summary>
	/// Set false at the start of every loader and true once its result, possibly null, is in place,
	/// so it marks completion rather than success.
	/// </summary>
	public bool Loaded = false;
    public Texture texture;
    /// <summary>
    /// Filled only by CharCutin; the texture loaders leave it untouched.
    /// </summary>
    public tk2dSpriteCollectionData Collection;
    public AssetBundleCreateRequest assetBundleLoaded;
	/// <summary>
	/// The request in flight; the Vali methods dispose it and set the field back to null once the
	/// result is taken.
	/// </summary>
	public WWW www;
	public int CharID;
	/// <summary>
	/// Upper bound on concurrent CharBox requests, shared by every instance because it and Count
	/// are static.
	/// </summary>
	public static int LOADING_COUNT = 10;
	/// <summary>
	/// Number of CharBox requests started and not yet finished, across all instances; it is raised
	/// before a request starts and lowered after ValiCharBox or in Reset.
	/// </summary>
	public static int Count;
    /// <summary>
    /// Returns the component to its unloaded state; unloading with false releases the bundle while
    /// keeping objects already loaded from it in memory.
    /// </summary>
    public void Reset()
    {
        Loaded = false;
        texture = null;
        Collection = null;
        if (www != null)
        {
            // Lowers the shared counter for a request dropped here, the same step WaitCharBox and
            // LoadCharBox take when a request finishes.
            Count--;
            www.Dispose();
            www = null;
        }

        if (assetBundleLoaded != null && assetBundleLoaded.assetBundle != null)
        {
            assetBundleLoaded.assetBundle.Unload(false);
            assetBundleLoaded = null;
        }
    }
	
	/// <summary>
	/// Runs Reset when the component is destroyed, so a pending request and any held bundle are
	/// released.
	/// </summary>
	void OnDestroy ()
	{
		Reset();
	}
    /// <summary>
    /// Loads the full character picture. With force true the request starts at once even while
    /// Caching.ready is false; otherwise it is deferred to LoadCharFull until the cache is ready.
    /// </summary>
    public void CharFull(int charId, bool force = false)
    {
        Loaded = false;
        texture = null;
        int fullPicId = AS_CharacterTable.Instance.ResolveCharFullPicAlias(charId);

        // The id is zero-padded to four digits: a resolved id of 12 gives
        // .../CharFull/Mon_0012_n.unity3d.
        string url = "file://" + Application.persistentDataPath + string.Format("/CharFull/Mon_{0:D4}_n.unity3d", fullPicId);
        // When the file checker accepts the bundle path, the bundle is not read; the texture comes
        // from Resources under the same relative name without extension, and Loaded is set even if
        // nothing is found.
        if (AS_Unity4FileCheckerClass.CheckFile(Application.persistentDataPath + string.Format("/CharFull/Mon_{0:D4}_n.unity3d", fullPicId)))
        {
            try
            {
                Object temp = Resources.Load(string.Format("CharFull/Mon_{0:D4}_n", fullPicId));
                if (temp != null)
                {
                    texture = temp as Texture;
                }
            }
            catch (System.Exception)
            {
                AS_Log.Error("error LoadCharFull " + fullPicId);
            }
            Loaded = true;
            return;
        }
        if (Caching.ready || force)
        {
            // LoadFromCache selects Unity's cache with a fixed version of 1 over a plain request,
            // so a cached copy is reused instead of being read again.
            www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url, 1) : new WWW(url);
            StartCoroutine(WaitCharFull(www, fullPicId));
        }
        else
        {
            StartCoroutine(LoadCharFull(url, fullPicId));
        }
    }

    /// <summary>
    /// Resumes when the request finishes, whether it succeeded or failed, then lets ValiCharFull
    /// publish the result.
    /// </summary>
    IEnumerator WaitCharFull(WWW www, int fullPicId)
    {
        yield return www;
		ValiCharFull(www, fullPicId);
    }

    /// <summary>
    /// Polls once per frame until the cache is ready and only then creates and stores the request,
    /// so www stays null while it waits.
    /// </summary>
    IEnumerator LoadCharFull(string url, int fullPicId)
    {
        while (!Caching.ready)
            yield return null;
		www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url, 1) : new WWW(url);
        yield return www;
		ValiCharFull(www, fullPicId);
    }

    /// <summary>
    /// Turns a finished request into texture. A main asset that is not a Texture leaves texture
    /// null, which triggers the Resources fallback below.
    /// </summary>
    void ValiCharFull(WWW www, int fullPicId)
    {
        if (!string.IsNullOrEmpty(www.error))
        {
            AS_Log.Log("Error or time out : " + www.error);
            texture = null;
        }
        else
        {
            if (www.assetBundle != null)
            {
                if (www.assetBundle.mainAsset != null)
                {
                    texture = www.assetBundle.mainAsset as Texture;
                }
                // Unloading with false frees the bundle but keeps the texture already taken from
                // it usable.
                www.assetBundle.Unload(false);
            }
        }
        www.Dispose();
        this.www = null;
        // Covers an error, a missing bundle or a missing main asset; Resources.Load returns null
        // when nothing exists at the path, so texture can still be null when Loaded turns true.
        if (texture == null)
        {
            try
            {
                Object temp = Resources.Load("CharFull/Mon_" + string.Format("{0:D4}", fullPicId) + "_n");
                if (temp != null)
                {
                    texture = temp as Texture;
                }
            }
            catch (System.Exception)
            {
                AS_Log.Error("error LoadCharFull " + fullPicId);
            }
        }
        Loaded = true;
    }

    /// <summary>
    /// Same flow as CharFull for the cut-in face, using the cut-in alias and the CutInNew folder;
    /// id 7 gives Cut-in_Monster0007.unity3d.
    /// </summary>
    public void CharCutInFace(int charId, bool force = false)
    {
        Loaded = false;
        texture = null;
        int cutInID = AS_CharacterTable.Instance.ResolveCutInAlias(charId);

        string url = "file://" + Application.persistentDataPath + string.Format("/CutInNew/Cut-in_Monster{0:D4}.unity3d", cutInID);
        if (AS_Unity4FileCheckerClass.CheckFile(Application.persistentDataPath + string.Format("/CutInNew/Cut-in_Monster{0:D4}.unity3d", cutInID)))
        {
            try
            {
                Object temp = Resources.Load(string.Format("CutInNew/Cut-in_Monster{0:D4}", cutInID));
                if (temp != null)
                {
                    texture = temp as Texture;
                }
            }
            catch (System.Exception)
            {
                AS_Log.Error("error LoadCharFull " + cutInID);
            }
            Loaded = true;
            return;
        }

        if (Caching.ready || force)
        {
            www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url, 1) : new WWW(url);
            StartCoroutine(WaitCharCutInFace(www, cutInID));
        }
        else
        {
            StartCoroutine(LoadCharCutInFace(url, cutInID));
        }
    }
    IEnumerator WaitCharCutInFace(WWW www, int cutInID)
    {
        yield return www;
		ValiCharCutInFace (www, cutInID);
    }

    IEnumerator LoadCharCutInFace(string url, int cutInID)
    {
        while (!Caching.ready)
            yield return null;
		www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url, 1) : new WWW(url);
        yield return www;
		ValiCharCutInFace (www, cutInID);
    }

    void ValiCharCutInFace(WWW www, int cutInID)
    {
        if (!string.IsNullOrEmpty(www.error))
        {
            AS_Log.Log("Error or time out : " + www.error);
            texture = null;
        }
        else
        {
            if (www.assetBundle != null)
            {
                if (www.assetBundle.mainAsset != null)
                {
                    texture = www.assetBundle.mainAsset as Texture;
                }
                www.assetBundle.Unload(false);
            }
        }
        www.Dispose();
        this.www = null;
        if (texture == null)
        {
            try
            {
                Object temp = Resources.Load("CutInNew/Cut-in_Monster" + string.Format("{0:D4}", cutInID));
                if (temp != null)
                {
                    texture = temp as Texture;
                }
            }
            catch (System.Exception)
            {
                AS_Log.Error("error LoadCharCutInFace " + cutInID);
            }
        }
        Loaded = true;
    }


    /// <summary>
    /// Skill-name cut-in; the folder is CutIn followed by the localization path, so each language
    /// reads its own bundle.
    /// </summary>
    public void CharCutInSkillName(int charId, bool force = false)
    {
        Loaded = false;
        texture = null;
        int cutInID = AS_CharacterTable.Instance.ResolveCutInAlias(charId);
        string localizationStr = AS_Define.GetLocalizationPath();

        string url = "file://" + Application.persistentDataPath + string.Format("/CutIn" + localizationStr + "/Cut-in_Monster{0:D4}-skill.unity3d", cutInID);
        // Unlike the other loaders, an accepted file makes no Resources attempt here: Loaded
        // becomes true with texture still null.
        if (AS_Unity4FileCheckerClass.CheckFile(Application.persistentDataPath + string.Format("/CutIn" + localizationStr + "/Cut-in_Monster{0:D4}-skill.unity3d", cutInID)))
        {
            Loaded = true;
            return;
        }
        if (Caching.ready || force)
        {
            www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url, 1) : new WWW(url);
            StartCoroutine(WaitCharCutInSkillName(www, cutInID));
        }
        else
        {
            StartCoroutine(LoadCharCutInSkillName(url, cutInID));
        }
    }
    IEnumerator WaitCharCutInSkillName(WWW www, int cutInID)
    {
        yield return www;
		ValiCharCutInSkillName (www, cutInID);
    }

    IEnumerator LoadCharCutInSkillName(string url, int cutInID)
    {
        while (!Caching.ready)
            yield return null;
		www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url, 1) : new WWW(url);
        yield return www;
		ValiCharCutInSkillName (www, cutInID);
    }

    void ValiCharCutInSkillName(WWW www, int cutInID)
    {
        if (!string.IsNullOrEmpty(www.error))
        {
            AS_Log.Log("Error or time out : " + www.error);
            texture = null;
        }
        else
        {
            if (www.assetBundle != null)
            {
                if (www.assetBundle.mainAsset != null)
                {
                    texture = www.assetBundle.mainAsset as Texture;
                }
                www.assetBundle.Unload(false);
            }
        }
        www.Dispose();
        this.www = null;
        if (texture == null)
        {
            try
            {
                // Fetched again so the Resources path uses the same localized folder as the URL.
                string localizationStr = AS_Define.GetLocalizationPath();
                Object temp = Resources.Load("CutIn" + localizationStr + "/Cut-in_Monster" + string.Format("{0:D4}-skill", cutInID));
                if (temp != null)
                {
                    texture = temp as Texture;
                }
            }
            catch (System.Exception)
            {
                AS_Log.Error("error LoadCharCutInSkillName " + cutInID);
            }
        }
        Loaded = true;
    }

    /// <summary>
    /// Loads a tk2d sprite collection rather than a texture, filling Collection; it has no force
    /// flag and no file check, so it always goes through a request.
    /// </summary>
    public void CharCutin(int charId)
    {
        Loaded = false;
        Collection = null;
        int cutInID = AS_CharacterTable.Instance.ResolveCutInAlias(charId);

        string url = "file://" + Application.persistentDataPath + string.Format("/CutIn/CutIn{0:D4}SpriteCollection.unity3d", cutInID);
        if (Caching.ready)
        {
            www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url, 1) : new WWW(url);
            StartCoroutine(WaitCharCutin(www, cutInID));
        }
        else
        {
            StartCoroutine(LoadCharCutin(url, cutInID));
        }
    }
    IEnumerator WaitCharCutin(WWW www, int cutInID)
    {
        yield return www;
		ValiCutin (www, cutInID);
    }

    IEnumerator LoadCharCutin(string url, int cutInID)
    {
        while (!Caching.ready)
            yield return null;
		www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url, 1) : new WWW(url);
        yield return www;
		ValiCutin (www, cutInID);
    }
	
	void ValiCutin(WWW www, int cutInID)
	{
        if (!string.IsNullOrEmpty(www.error))
        {
            AS_Log.Log("Error or time out : " + www.error);
            Collection = null;
        }
        else
        {
            if (www.assetBundle != null)
            {
                // The main asset is expected to be a GameObject carrying the
                // tk2dSpriteCollectionData component.
                Collection = (www.assetBundle.mainAsset as GameObject).GetComponent<tk2dSpriteCollectionData>();
                www.assetBundle.Unload(false);
            }
        }
        www.Dispose();
        this.www = null;
        if (Collection == null)
        {
            // Fallback under the CutIN Resources folder; id 3 gives
            // CutIN/CutIn0003SpriteCollection.
            string CollectionPath = "CutIN/CutIn" + string.Format("{0:D4}", cutInID) + "SpriteCollection";
            try
            {
                // The typed load returns only a tk2dSpriteCollectionData found at that path.
                Collection = (Resources.Load(CollectionPath, typeof(tk2dSpriteCollectionData))) as tk2dSpriteCollectionData;
            }
            catch (System.Exception)
            {
                AS_Log.Error("error LoadCharCutin Collection" + cutInID);
            }
        }
        Loaded = true;
	}

	/// <summary>
	/// Loads a character box icon. Across all instances at most LOADING_COUNT requests run at once;
	/// when the cache is not ready or the limit is reached, LoadCharBox waits for both conditions.
	/// </summary>
	public void CharBox(int charId)
    {
        Loaded = false;
        texture = null;
        int charIconId = AS_CharacterTable.Instance.ResolveCharIconAlias(charId);

        string url = "file://" + Application.persistentDataPath + string.Format("/CharBox/Box_Mon_{0:D4}.unity3d", charIconId);
        if (Caching.ready && Count < LOADING_COUNT)
        {
            Count++;
			www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url, 1) : new WWW(url);
            // WaitCharBox reads the www field rather than a parameter, so this depends on www not
            // being replaced before the request finishes.
            StartCoroutine(WaitCharBox(charIconId));
        }
        else
        {
            StartCoroutine(LoadCharBox(url, charIconId));
        }
    }
    IEnumerator WaitCharBox(int iconId)
    {
        yield return www;
		ValiCharBox (iconId);
        // Released only after ValiCharBox, so the slot stays held while the result is processed.
        Count--;
    }

    IEnumerator LoadCharBox(string url, int iconId)
    {
        // Waits for a free slot and claims it before waiting on the cache, so a queued request
        // occupies a slot while the cache is not ready.
        while (Count >= LOADING_COUNT)
            yield return null;
        Count++;
        while (!Caching.ready)
            yield return null;
		www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url, 1) : new WWW(url);
        yield return www;
        ValiCharBox(iconId);
        Count--;
    }

    /// <summary>
    /// Works on the www field instead of a parameter. The fallback tries the per-icon Resources
    /// asset, then the fixed CharBox/Box_0000 texture, so texture stays null only if both loads
    /// find nothing.
    /// </summary>
    void ValiCharBox(int iconId)
    {
        if (!string.IsNullOrEmpty(www.error))
        {
            AS_Log.Log("Error or time out : " + www.error);
            texture = null;
        }
        else
        {
            if (www.assetBundle != null)
            {
                if (www.assetBundle.mainAsset != null)
                {
                    texture = www.assetBundle.mainAsset as Texture;
                }
                www.assetBundle.Unload(false);
            }
        }
        www.Dispose();
        www = null;
        try
        {
            if (texture == null)
            {
                Object temp = Resources.Load("CharBox/Box_Mon_" + string.Format("{0:D4}", iconId));
                if (temp != null)
                {
                    texture = temp as Texture;
                }
            }
            if (texture == null)
            {
                Object temp = Resources.Load("CharBox/Box_0000", typeof(Texture));
                if (temp != null)
                {
                    texture = temp as Texture;
                }
            }
        }
        catch (System.Exception)
        {
            AS_Log.Error("error LoadCharBox" + iconId);
        }
        Loaded = true;
    }

    /// <summary>
    /// Loads an image by relative path. The directory and file name are rejoined without the
    /// extension, so a path ending in top.png yields an asset path ending in top, used both for the
    /// .unity3d bundle and for Resources.
    /// </summary>
    public void Image(string path, bool force = false)
    {
        Loaded = false;
        texture = null;
        string assetPath = Path.GetDirectoryName(path) + "/" + Path.GetFileNameWithoutExtension(path);
        string url = "file://" + Application.persistentDataPath + "/" + assetPath + ".unity3d";
        if (AS_Unity4FileCheckerClass.CheckFile(Application.persistentDataPath + "/" + assetPath + ".unity3d"))
        {
            try
            {
                Object temp = Resources.Load(assetPath);
                if (temp != null)
                {
                    texture = temp as Texture;
                }
            }
            catch (System.Exception)
            {
                AS_Log.Error("error  " + assetPath);
            }
            Loaded = true;
            return;
        }

        if (Caching.ready || force)
        {
            www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url, 1) : new WWW(url);
            StartCoroutine(WaitImage(www, assetPath));
        }
        else
        {
            StartCoroutine(LoadImage(url, assetPath));

        }
    }

    /// <summary>
    /// Resumes when the request finishes, then lets ValiImage publish the result.
    /// </summary>
    IEnumerator WaitImage(WWW www, string path)
    {
        yield return www;
		ValiImage (www, path);
    }

    IEnumerator LoadImage(string url, string path)
    {
        while (!Caching.ready)
            yield return null;
        www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url, 1) : new WWW(url);
        yield return www;
        ValiImage(www, path);
    }

    /// <summary>
    /// Same steps as ValiCharFull, with the fallback loading Resources at the extensionless asset
    /// path.
    /// </summary>
    void ValiImage(WWW www, string path)
    {
        if (!string.IsNullOrEmpty(www.error))
        {
            AS_Log.Log("Error or time out : " + www.error);
            texture = null;
        }
        else
        {
            if (www.assetBundle != null)
            {
                if (www.assetBundle.mainAsset != null)
                {
                    texture = www.assetBundle.mainAsset as Texture;
                }
                www.assetBundle.Unload(false);
            }
        }
        www.Dispose();
        this.www = null;
        if (texture == null)
        {
            try
            {
                Object temp = Resources.Load(path);
                if (temp != null)
                {
                    texture = temp as Texture;
                }
            }
            catch (System.Exception)
            {
                AS_Log.Error("error image " + path);
            }
        }
        Loaded = true;
    }
}

/// <summary>
/// Holds a Loaded flag, a WWW request and a Texture as plain public fields with no behaviour of its
/// own.
/// </summary>
public class AssetsBundleObj
{
    public bool Loaded = false;
    public WWW www;
    public Texture texture;
}
