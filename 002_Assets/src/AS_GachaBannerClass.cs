/*
 * Runs a carousel of banner images for one gacha entry, with one indicator dot per banner.
 * LoadGachaInfo finds the entry in AS_GachaList.Instance.infoList whose type matches, lays out the
 * dots and starts the LoadBanner coroutine. Dragging (checked in Update) or ButtonNext/ButtonLast
 * moves CurrInfo with wrap-around and restarts LoadBanner. LoadBanner slides the old image out,
 * loads the new texture through LoadTexture from the Image folder under persistentDataPath, with a
 * Resources fallback, and slides it in. IsLoading is set true before each coroutine starts and
 * cleared when it finishes.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class AS_GachaBannerClass : MonoBehaviour {
	public GameObject GachMainLayer;
	private GameObject DotObj;

	private GameObject InfoLayer;
	private MeshRenderer MeshInfo;
	private Transform InfoDragButton;
	private List<DotClass> DotList = new List<DotClass>();
	/// <summary>
	/// Index into the selected entry's bannerList of the banner being shown.
	/// </summary>
	private int CurrInfo = 0;
	private bool InfoDragDown = false;
	private Vector3 DragOrgPos;

	int GachaID = -1;
	/// <summary>
	/// Index into AS_GachaList.Instance.infoList of the entry whose type equals GachaID.
	/// </summary>
	int GachaSelectIndex = -1;
	public bool IsLoading = false;

	/// <summary>
	/// Kept as a field so OnDestroy can dispose a request that is still in flight.
	/// </summary>
	WWW wwwBanner;

	void Awake() {
		InfoLayer = GachMainLayer.transform.Find("InfoLayer").gameObject;
		InfoLayer.SetActive(false);

		InfoDragButton = InfoLayer.transform.Find("DraggableButton");
		// Start position of the drag button; drag distance is measured from it, and the button
		// snaps back to it on release.
		DragOrgPos = InfoDragButton.localPosition;

		MeshInfo = InfoLayer.transform.Find("Info").GetComponent<MeshRenderer>();
		MeshInfo.GetComponent<Renderer>().material.shader = Shader.Find("Unlit Texture Alpha Blended");

		// Template that is cloned for each indicator dot.
		DotObj = InfoLayer.transform.Find("Dot/Dummy").gameObject;
	}
	
	void Start() {
		MeshRenderer mesh = GachMainLayer.transform.Find("BG").GetComponent<MeshRenderer>();
		mesh.material.mainTexture = (Texture)Resources.Load("BattleUI/Quest_Bg1", typeof(Texture));
		mesh.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
	}

	void Update() {
		if (InfoDragDown) {
			if (AS_GachaList.Instance.infoList[GachaSelectIndex].bannerList.Count > 1) {
				// A drag more than 125 units to the right shows the previous banner, and one to
				// the left shows the next. Clearing InfoDragDown first allows only one step per
				// press. With a single banner the drag is just ended.
				if (InfoDragButton.transform.localPosition.x - DragOrgPos.x > 125.0f) {
					InfoDragDown = false;
					ButtonLast();
				} else if (InfoDragButton.transform.localPosition.x - DragOrgPos.x < -125.0f) {
					InfoDragDown = false;
					ButtonNext();
				}
			} else {
				InfoDragDown = false;
			}
		}
	}

	void OnDestroy() {
		if (wwwBanner != null) {
			wwwBanner.Dispose();
		}
		wwwBanner = null;
	}

	public void LoadGachaInfo(int gachaID) {
		CurrInfo = 0;
		GachaID = gachaID;
		for (int i = 0; i < AS_GachaList.Instance.infoList.Count; ++i) {
			if (GachaID == AS_GachaList.Instance.infoList[i].type) {
				GachaSelectIndex = i;
				break;
			}
		}

		int max = AS_GachaList.Instance.infoList[GachaSelectIndex].bannerList.Count;
		// Dots are only added, never destroyed; those beyond the current count are hidden below.
		while (max > DotList.Count) {
			GameObject dotObj = Instantiate(DotObj) as GameObject;
			dotObj.transform.parent = DotObj.transform.parent;
			dotObj.transform.localPosition = DotObj.transform.localPosition;
			DotList.Add(dotObj.GetComponent<DotClass>());
		}
		for (int i = 0; i < DotList.Count; ++i) {
			DotList[i].gameObject.SetActive((i < max));
			Vector3 pos = DotList[i].transform.localPosition;
			// Centers the dots 45 units apart. For max=3 they sit at -45, 0 and 45; for max=4 at
			// -67.5, -22.5, 22.5 and 67.5.
			pos.x = (float)(i - (max - 1) / 2.0f) * 45.0f;
			DotList[i].transform.localPosition = pos;
			DotList[i].SetState(false);
		}

		AS_GachaInfo gachInfo = AS_GachaList.Instance.infoList[GachaSelectIndex];
		InfoLayer.transform.Find("LastButton").gameObject.SetActive((gachInfo.bannerList.Count > 1));
		InfoLayer.transform.Find("NextButton").gameObject.SetActive((gachInfo.bannerList.Count > 1));

		IsLoading = true;
		StartCoroutine(LoadBanner(true));
	}

	void ValiDot() {
	}

	public void InfoDragButtonDown() {
		InfoDragDown = true;
	}

	public void InfoDragButtonRelease() {
		// A squared distance under 400 means the button moved less than 20 units, so this counts
		// as a tap. It runs the entry's bannerCommand, which belongs to the entry, not to the
		// shown banner.
		if ((InfoDragButton.localPosition - DragOrgPos).sqrMagnitude < 400.0f) {
			if (GachaSelectIndex < 0) {
				return;
			}
			if (GachaSelectIndex >= AS_GachaList.Instance.infoList.Count) {
				return;
			}
			AS_BannerCommandClass.Cmd(AS_GachaList.Instance.infoList[GachaSelectIndex].bannerCommand.Type,
			                          AS_GachaList.Instance.infoList[GachaSelectIndex].bannerCommand.value,
			                          AS_GachaList.Instance.infoList[GachaSelectIndex].bannerCommand.valueStr);
		}
		InfoDragDown = false;
		InfoDragButton.localPosition = DragOrgPos;
	}

	void ButtonNext() {
		if (GachaID > -1) {
			CurrInfo++;
			if (CurrInfo >= AS_GachaList.Instance.infoList[GachaSelectIndex].bannerList.Count) {
				CurrInfo = 0;
			}
			IsLoading = true;
			StartCoroutine(LoadBanner(true));
		}
	}

	void ButtonLast() {
		if (GachaID > -1) {
			CurrInfo--;;
			if (CurrInfo < 0) {
				CurrInfo = AS_GachaList.Instance.infoList[GachaSelectIndex].bannerList.Count - 1;
			}
			IsLoading = true;
			StartCoroutine(LoadBanner(false));
		}
	}

	/// <summary>
	/// When next is true, the old image leaves toward -1100 and the new one enters from +1100;
	/// otherwise the directions are mirrored.
	/// </summary>
	IEnumerator LoadBanner(bool next) {
		InfoDragButton.gameObject.SetActive(false);
		UIEffectColor eff = MeshInfo.GetComponent<UIEffectColor>();
		UIFadeInOut fade = MeshInfo.GetComponent<UIFadeInOut>();
		// On the first load there is no texture yet, so the slide-out and its wait are skipped.
		if (MeshInfo.material.mainTexture != null) {
			if (eff != null) {
				eff.ColorStart.a = 1.0f;
				eff.ColorEnd.a = 0.0f;
				eff.LifeTime = 0.3f;
				eff.ReStart();
			}
			Vector3 v = MeshInfo.transform.localPosition;
			fade.MoveEffect((float)v.x, (next) ? -1100.0f : 1100.0f, 3500.0f, false);
			while (!fade.IsMoveEnd()) {
				yield return null;
			}
		}

		AS_GachaMainExClass.instance.RefreshGachaExchange(CurrInfo);

		// The slide-in starts here and runs while LoadTexture is still loading.
		fade.MoveEffect((next) ? 1100.0f : -1100.0f, 0.0f, 3500.0f, false);
		for (int i = 0; i < DotList.Count; ++i) {
			DotList[i].SetState(false);
		}
		if (CurrInfo < AS_GachaList.Instance.infoList[GachaSelectIndex].bannerList.Count) {
			DotList[CurrInfo].SetState(true);
		}

		if (AS_GachaList.Instance.infoList[GachaSelectIndex].bannerList.Count > 0) {
			yield return StartCoroutine(LoadTexture(AS_GachaList.Instance.infoList[GachaSelectIndex].bannerList[CurrInfo], MeshInfo, "bannerC_01", true));
		}

		if (MeshInfo.material.mainTexture != null) {
			while (!fade.IsMoveEnd()) {
				yield return null;
			}
		}

		Resources.UnloadUnusedAssets();

		yield return new WaitForSeconds(0.05f);
		IsLoading = false;
		InfoDragButton.gameObject.SetActive(true);
	}

	IEnumerator LoadTexture(string filename, MeshRenderer mesh, string defaultName, bool native = false) {
		if (!String.IsNullOrEmpty(filename)) {
			string url = "file://" + Application.persistentDataPath + "/Image/" + filename;
			wwwBanner = new WWW(url);
			yield return wwwBanner;
			try {
				// Textures 32 pixels wide or narrower are ignored, so the previous banner's
				// texture stays on the material.
				if (wwwBanner.texture != null && wwwBanner.texture.width > 32) {
					mesh.material.mainTexture = wwwBanner.texture;
				}
			} catch (System.Exception e) {
				AS_Log.Error("ERROR: Data parsing error. File:" + url);
				AS_Log.Error("Exception:" + e.ToString());
			}
			wwwBanner.Dispose();
			wwwBanner = null;
		} else {
			// An empty filename clears the texture so the bundled default below is used.
			mesh.material.mainTexture = null;
		}

		if (!String.IsNullOrEmpty(defaultName) && mesh.material.mainTexture == null) {
			mesh.material.mainTexture = (Texture2D)Resources.Load("Gacha/" + defaultName);
		}

		mesh.GetComponent<Renderer>().enabled = (mesh.material.mainTexture != null);
		if (mesh.material.mainTexture != null) {
			if (native) {
				// Scales the quad to the texture's pixel size and puts its bottom edge at y=-320.
				// For example, a height of 200 gives y = -320 + 100 = -220.
				mesh.transform.localScale = new Vector3(mesh.material.mainTexture.width, mesh.material.mainTexture.height, 1.0f);
				Vector3 pos = mesh.transform.localPosition;
				pos.y = -320.0f + mesh.material.mainTexture.height * 0.5f;
				mesh.transform.localPosition = pos;
			}
			// Fades the new image in from alpha 0 to 1 over 0.3 seconds; without UIEffectColor it
			// is shown fully opaque.
			UIEffectColor color = mesh.GetComponent<UIEffectColor>();
			if (color != null) {
				color.ColorStart.a = 0.0f;
				color.ColorEnd.a = 1.0f;
				color.LifeTime = 0.3f;
				color.ReStart();
			} else {
				mesh.GetComponent<Renderer>().material.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
			}
		}
	}
}
