/*
 * Builds and fills a chapter-selection layer with a character picture ("Kami") and a scrollable
 * row of chapter balls, each with a name label. LoadChapter moves the current Kami texture onto
 * "Kami2" so that it can fade out under the new one, then LoadChapterBar refills the
 * ScrollAreaPage with copies of the "Dummy" child. Each texture comes from an asset bundle under
 * persistentDataPath, with a Resources "BattleUI/" fallback. A shared pending counter and three
 * busy flags let Loaded() report when every started load has finished.
 */
using UnityEngine;
using System.Collections;

public class AS_BattleListChapterClass : MonoBehaviour {

	public GameObject BattleChapterLayer;
	private GameObject ChapterDummy;
	private ScrollAreaPage ChapterClass;
	private GameObject WorldLayer;
	/// <summary>
	/// Busy flags make each string-keyed loader wait for the previous load of its kind, so only one
	/// Kami, world-ball or label request is in flight at a time.
	/// </summary>
	private bool IsLoadingChapter = false;
	private bool IsLoadingKami = false;
	private bool IsLoadingBall = false;
	/// <summary>
	/// Raised before each load coroutine starts and lowered once its WWW finishes, so Loaded()
	/// stays false while a coroutine is still queued behind a busy flag.
	/// </summary>
	private int LoadiogCount = 0;
	private WWW wwwChp = null;
	private WWW wwwKami = null;
	private WWW wwwBall = null;
	/// <summary>
	/// Shared world-ball texture; LoadBall(GameObject) polls it, so it is reset to null before each
	/// new world's texture loads to keep new balls off the old texture.
	/// </summary>
	private Texture TextureBall = null;

	public static AS_BattleListChapterClass instance;

	void Awake() {
		instance = this;
		// The hidden "Dummy" template is cloned by CreateBall for each chapter entry.
		ChapterDummy = BattleChapterLayer.transform.Find ("Chapter/Dummy").gameObject;
		ChapterClass = BattleChapterLayer.transform.Find ("Chapter").GetComponent<ScrollAreaPage> ();
		// A press on the scroll page is forwarded to AS_BattleListClass with the current page ID.
		ChapterClass.ButtonCallBack = new System.Action(ChapterButtonClick);
		GameObject go;
		go = BattleChapterLayer.transform.Find ("Kami").gameObject;
		MeshRenderer mesh = go.GetComponent<MeshRenderer>();
		mesh.GetComponent<Renderer>().material.shader = Shader.Find("Unlit Texture Alpha Blended");
		go = BattleChapterLayer.transform.Find ("Kami2").gameObject;
		mesh = go.GetComponent<MeshRenderer> ();
		mesh.GetComponent<Renderer>().material.shader = Shader.Find("Unlit Texture Alpha Blended");
		// Kami2 starts fully opaque white so a texture moved onto it shows unchanged.
		mesh.GetComponent<Renderer>().material.color = new Color (1.0f, 1.0f, 1.0f);
	}
	
	void OnDestroy() {
		if (wwwChp != null) {
			wwwChp.Dispose ();
		}
		if (wwwKami != null) {
			wwwKami.Dispose ();
		}
		if (wwwBall != null) {
			wwwBall.Dispose ();
		}
		instance = null;
	}
	
	public static void	CreateUI() {
		if (instance == null) {
			GameObject uif = (UnityEngine.Resources.Load("UIPrefabs/BattleListChapter", typeof(GameObject))) as GameObject;
			GameObject ui = GameObject.Instantiate (uif) as GameObject;
			ui.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			// Reparenting keeps world position, so the prefab's local offset is copied back to
			// place the UI relative to the anchor.
			ui.transform.localPosition = uif.transform.localPosition;
			ui.SetActive (false);
		}
	}
	
	public static void	DestroyUI() {
		if (instance != null) {
			GameObject.Destroy (instance.BattleChapterLayer);
			instance = null;
		}
	}

	private void ClearScene() {
	}

	/// <summary>
	/// True only when no loader holds a busy flag and every counted request has finished.
	/// </summary>
	public bool	Loaded() {
		return !(IsLoadingChapter || IsLoadingKami || IsLoadingBall || LoadiogCount > 0);
	}

	public void	Show() {
		BattleChapterLayer.SetActive (true);
	}

	public void	Hide() {
		BattleChapterLayer.SetActive (false);
		// Unloads textures that no hidden object references any more, such as released bundle
		// assets.
		Resources.UnloadUnusedAssets ();
	}

	public void	LoadChapter(int world) {
		BattleChapterLayer.SetActive (true);
		GameObject go = BattleChapterLayer.transform.Find ("Kami").gameObject;
		GameObject go2 = BattleChapterLayer.transform.Find ("Kami2").gameObject;
		UIEffectColor eff = go2.GetComponent<UIEffectColor> ();
		if (eff != null) {
			eff.Stop ();
		}
		MeshRenderer mesh = go.GetComponent<MeshRenderer> ();
		MeshRenderer mesh2 = go2.GetComponent<MeshRenderer> ();
		// The outgoing picture moves to Kami2 and Kami is cleared, so LoadKami can fade the new
		// one in over the old one; on the first call Kami2 gets no texture and stays hidden.
		mesh2.material.mainTexture = mesh.material.mainTexture;
		mesh2.GetComponent<Renderer>().material.color = new Color (1, 1, 1, 1);
		mesh.material.mainTexture = null;
		go.SetActive (false);
		go2.SetActive (mesh2.material.mainTexture != null);
		// Counts the Kami load; LoadKami lowers it after its WWW completes.
		LoadiogCount++;
		// World 0 reuses the world 1 character picture, "QuestChar_01".
		if (world == 0) {
			StartCoroutine (LoadKami (string.Format ("QuestChar_{0:D2}", 1)));
		}
		else {
			StartCoroutine (LoadKami (string.Format ("QuestChar_{0:D2}", world)));
		}
		LoadChapterBar (world);
	}

	private void LoadChapterBar(int world) {
		int max = 0;
		int clear = 0;
		bool[] chapterList;
		int page = 0;
		ChapterClass.LoopScroll = false;
		// Old entries are cleared before the world switch below, so an unknown world leaves the
		// page empty.
		ChapterClass.ClearObject();
		Resources.UnloadUnusedAssets ();
		TextureBall = null;
		switch (world) {
		// Tutorial shows one ball in slot 0 but loads the world 1 ball texture.
		case 0:		// Tutorial
			max = 1;
			clear = 1;
			chapterList = new bool[1];
			chapterList[0] = true;
			page = 0;
			LoadiogCount++;
			TextureBall = null;
			StartCoroutine (LoadBall (string.Format ("World_01")));
			ChapterClass.SetObject(0, CreateBall (string.Format("World_00_001")));
			ChapterClass.ValiLoop ();
			break;
		case 1:
			page = 1;
			foreach (System.Collections.Generic.KeyValuePair<int,AS_QuestInfo> quest in AS_QuestInfoTable.Instance.questMap) {
				// max becomes the highest chapter in the quest table that is not above
				// openMainChapter, e.g. chapters 1..5 with openMainChapter 3 gives max 3.
				if (quest.Value.chapter > max && quest.Value.chapter <= AS_GlobalData.Instance.openMainChapter)
					max = quest.Value.chapter;
			}
			chapterList = new bool[max];
			// Chapters are 1-based, the flags 0-based: chapter i sets chapterList[i-1].
			for (int i=1; i<=max; i++) {
				if (AS_GlobalData.Instance.QuestChapterState (i)) {
					chapterList[i-1] = true;
					clear++;
				}
			}
			LoadiogCount++;
			TextureBall = null;
			StartCoroutine (LoadBall (string.Format ("World_{0:D2}", world==0 ? 1 : world)));
			int count = 0;
			for (int i=0; i<max; i++) {
				if (chapterList[i]) {
					// Slot equals chapter number: with max 3 and chapters 1 and 2 cleared, slot 1
					// gets "World_01_001" and slot 2 gets "World_01_002"; chapter 3 gets no entry.
					ChapterClass.SetObject(i+page, CreateBall (string.Format("World_{0:D2}", world) + string.Format("_{0:D3}", i+1)));
					count++;
				}
			}
			ChapterClass.ValiLoop ();
			break;
		case 2:
			// Slot 1 always holds chapter 1 in the event world, before any event chapters are
			// added.
			ChapterClass.SetObject(1, CreateBall (string.Format("World_{0:D2}", world) + string.Format("_{0:D3}", 1)));
			System.Collections.Generic.List<int> eventchapters = new System.Collections.Generic.List<int>();
			foreach (AS_QuestInfo item in AS_GlobalData.Instance.eventList) {
				// Without the new quest list only chapters 50 and up count; with it, grouped
				// quests are skipped; each chapter is added once.
				if(!AS_GlobalData.Instance.newQuestListEnabled && item.chapter < 50) continue;
				if(AS_GlobalData.Instance.newQuestListEnabled && item.Group) continue;
				bool finded = false;
				for(int i=0; i<eventchapters.Count; i++) {
					if(eventchapters[i] == item.chapter) {
						finded = true;
						break;
					}
				}
				if(!finded) eventchapters.Add(item.chapter);
			}
			LoadiogCount++;
			TextureBall = null;
			StartCoroutine (LoadBall (string.Format ("World_{0:D2}", world==0 ? 1 : world)));
			for(int i=0; i<eventchapters.Count; i++) {
				// Event chapters also sit in the slot of their own number, e.g. chapter 52 goes to
				// slot 52 as "World_02_052".
				ChapterClass.SetObject(eventchapters[i], CreateBall (string.Format("World_{0:D2}", world) + string.Format("_{0:D3}", eventchapters[i])));
			}
			ChapterClass.ValiLoop ();
			break;
		default:
			return;
		}

		if (world == 1) {
			// For the main world, the target is set to the slot index equal to the object count
			// minus one.
			ChapterClass.ForceSetTarget (ChapterClass.GetObjectSize () - 1, false );
		}
	}

	/// <summary>
	/// Both renderers start disabled; the ball appears when TextureBall is set and the label when
	/// its own load ends, and only the label load is counted.
	/// </summary>
	public GameObject CreateBall(string chapterName) {
		GameObject go = GameObject.Instantiate (ChapterDummy) as GameObject;
		go.SetActive (true);
		GameObject ball = go.transform.Find ("Ball").gameObject;
		ball.GetComponent<Renderer>().enabled = false;
		StartCoroutine (LoadBall (ball));
		GameObject name = go.transform.Find("Name").gameObject;
		name.GetComponent<Renderer>().enabled = false;
		LoadiogCount++;
		StartCoroutine (LoadChapter(name, chapterName));
		return go;
	}

	public void ChapterButtonClick() {
		// Because slots match chapter numbers in worlds 1 and 2, the page ID passed on is the
		// chapter number there.
		AS_BattleListClass.instance.ChapterButtonClick (ChapterClass.GetCurPageID ());
	}

	IEnumerator LoadKami(string Name) {
		// Waits for an earlier Kami load, including its fade steps, before reusing wwwKami.
		while (IsLoadingKami) {
			yield return null;
		}
		IsLoadingKami = true;
		string	url = Application.persistentDataPath + "/QuestLayer/" + Name + ".unity3d";
		url = "file://" + url;
		// bundle web cache initializing
		while (!Caching.ready) {
			yield return null;
		}
		// Cached loads use version 1; otherwise the file is read directly.
		wwwKami = (AS_GlobalData.Instance.LoadFromCache) ? WWW.LoadFromCacheOrDownload(url, 1) : new WWW(url);
		yield return wwwKami;
		LoadiogCount--;
		GameObject go = BattleChapterLayer.transform.Find ("Kami").gameObject;
		MeshRenderer mesh = go.GetComponent<MeshRenderer> ();
		if (string.IsNullOrEmpty(wwwKami.error) && wwwKami.assetBundle != null) {
			if(wwwKami.assetBundle.mainAsset != null) {
				mesh.material.mainTexture = wwwKami.assetBundle.mainAsset as Texture;
			}
			// Unload(false) frees the bundle but keeps the texture already taken from it.
			wwwKami.assetBundle.Unload(false);
		}
		wwwKami.Dispose ();
		wwwKami = null;
		// If the bundle gave no texture, a Resources texture with the same name is tried.
		if (mesh.material.mainTexture == null) {
			Object obj = (Resources.Load ("BattleUI/" + Name));
			if(obj != null) {
				mesh.material.mainTexture = obj as Texture;
			}
		}
		// If neither source gave a texture, Kami stays hidden and Kami2 keeps the old picture.
		if (mesh.material.mainTexture != null) {
			go.SetActive (true);
			go.GetComponent<Renderer>().enabled = true;
			GameObject go2 = BattleChapterLayer.transform.Find ("Kami2").gameObject;
			mesh = go2.GetComponent<MeshRenderer> ();
			if(mesh.material.mainTexture != null) {
				mesh.GetComponent<Renderer>().material.color = new Color (1, 1, 1);
			}
			UIEffectColor	eff = go.GetComponent<UIEffectColor>();
			if(eff != null) {
				// Fades the new picture from transparent to opaque over 0.4 seconds.
				eff.ColorStart.a = 0.0f;
				eff.ColorEnd.a = 1.0f;
				eff.LifeTime = 0.4f;
				eff.ReStart();
				yield return new WaitForSeconds(eff.LifeTime);
			}
			// The flag is released after the fade-in, so the next Kami load may start while Kami2
			// fades out.
			IsLoadingKami = false;
			if(mesh.material.mainTexture != null) {
				eff = go2.GetComponent<UIEffectColor>();
				if(eff != null) {
					eff.ColorStart.a = 1.0f;
					eff.ColorEnd.a = 0.0f;
					eff.LifeTime = 0.1f;
					eff.ReStart();
					yield return new WaitForSeconds(eff.LifeTime);
				}
			}
			// Here mesh refers to Kami2; its texture is dropped so the next LoadChapter moves only
			// the newest picture.
			go2.SetActive(false);
			mesh.material.mainTexture = null;
		}
		else {
			IsLoadingKami = false;
		}
	}

	IEnumerator LoadBall(string Name) {
		// Waits for an earlier world-ball load so wwwBall is not overwritten.
		while (IsLoadingBall) {
			yield return null;
		}
		IsLoadingBall = true;
		string	url = Application.persistentDataPath + "/QuestLayer/" + Name + ".unity3d";
		url = "file://" + url;
		// bundle web cache initializing
		while (!Caching.ready) {
			yield return null;
		}
		wwwBall = (AS_GlobalData.Instance.LoadFromCache) ? WWW.LoadFromCacheOrDownload(url, 1) : new WWW(url);
		yield return wwwBall;
		LoadiogCount--;
		// The flag is freed before TextureBall is set; ball entries wake up once it is non-null.
		IsLoadingBall = false;
		if (string.IsNullOrEmpty(wwwBall.error) && wwwBall.assetBundle != null) {
			if(wwwBall.assetBundle.mainAsset != null) {
				TextureBall = wwwBall.assetBundle.mainAsset as Texture;
			}
			wwwBall.assetBundle.Unload(false);
		}
		wwwBall.Dispose ();
		wwwBall = null;
		// If neither the bundle nor Resources gives a texture, TextureBall stays null and waiting
		// balls stay hidden.
		if (TextureBall == null) {
			Object obj = (Resources.Load ("BattleUI/" + Name));
			if(obj != null) {
				TextureBall = obj as Texture;
			}
		}
	}

	/// <summary>
	/// Polls each frame until LoadBall(string) sets the shared texture, then shows the ball and
	/// fades it in over 0.35 seconds.
	/// </summary>
	IEnumerator LoadBall(GameObject go) {
		while (TextureBall == null) {
			yield return null;
		}
		go.GetComponent<Renderer>().enabled = true;
		go.GetComponent<MeshRenderer>().material.mainTexture = TextureBall;
		go.GetComponent<MeshRenderer>().GetComponent<Renderer>().material.shader = Shader.Find("Unlit Texture Alpha Blended");
		go.SetActive (true);
		UIEffectColor eff = go.GetComponent<UIEffectColor>();
		if(eff != null) {
			eff.ColorStart.a = 0.0f;
			eff.ColorEnd.a = 1.0f;
			eff.LifeTime = 0.35f;
			eff.ReStart();
		}
	}

	/// <summary>
	/// Labels load one at a time through IsLoadingChapter; the local wwwChp hides the field of the
	/// same name.
	/// </summary>
	IEnumerator LoadChapter(GameObject go, string Name) {
		while (IsLoadingChapter) {
			yield return null;
		}
		IsLoadingChapter = true;
		// Unlike ball and Kami bundles, label bundles come from the localized folder.
		string	url = Application.persistentDataPath + "/" + AS_Define.GetLocalizationPath() + "/UI/" + Name + ".unity3d";
		url = "file://" + url;
		// bundle web cache initializing
		while (!Caching.ready) {
			yield return null;
		}
		WWW wwwChp = (AS_GlobalData.Instance.LoadFromCache) ? WWW.LoadFromCacheOrDownload(url, 1) : new WWW(url);
		yield return wwwChp;
		LoadiogCount--;
		IsLoadingChapter = false;
		Texture texture = null;
		if (string.IsNullOrEmpty(wwwChp.error) && wwwChp.assetBundle != null) {
			if(wwwChp.assetBundle.mainAsset != null) {
				texture = wwwChp.assetBundle.mainAsset as Texture;
			}
			wwwChp.assetBundle.Unload(false);
		}
		wwwChp.Dispose ();
		wwwChp = null;
		if (texture == null) {
			Object obj = (Resources.Load ("BattleUI/" + Name));
			if(obj != null) {
				texture = obj as Texture;
			}
		}
		if(texture != null) {
			go.GetComponent<Renderer>().enabled = true;
			go.GetComponent<MeshRenderer>().material.mainTexture = texture;
			go.GetComponent<MeshRenderer>().GetComponent<Renderer>().material.shader = Shader.Find("Unlit Texture Alpha Blended");
		}
		// The label object is activated even without a texture, but its renderer then stays
		// disabled from CreateBall.
		go.SetActive (true);

		UIEffectColor eff = go.GetComponent<UIEffectColor>();
		if(eff != null) {
			eff.ColorStart.a = 0.0f;
			eff.ColorEnd.a = 1.0f;
			eff.LifeTime = 0.25f;
			eff.ReStart();
		}
	}
}
