/*
 * Pages through a list of help images shown on one panel. Show stores the image names and a close
 * callback, activates the panel and starts ShowHelp, which loads the first image. While the drag
 * button is held, Update turns a page once the button moves more than 125 units from its rest
 * position. LoadHelp slides the image off screen, updates the "n / total" counter, slides it back
 * in from the other side and loads the new texture through LoadTexture. WaitFade blocks further
 * page turns until the slide finishes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_PointEventHelpClass : MonoBehaviour {

	MeshRenderer MeshHelp = null;
	tk2dTextMesh tk2dTextMeshCount = null;
	
	Transform DragButton = null;
	/// <summary>
	/// Set by DragButtonDown and cleared on release or when a page turn fires, so one press turns
	/// at most one page.
	/// </summary>
	bool DragDown = false;
	Vector3 DragOrgPos = Vector3.zero;
	
	int CurrHelp = 0;
	List<string> HelpList = null;
	
	
	System.Action Callback = null;
	
	bool WaitFade = false;
	
	void Awake(){
		DragButton = gameObject.transform.Find("DraggableButton");
		DragOrgPos = DragButton.localPosition;
		MeshHelp = gameObject.transform.Find("Help").GetComponent<MeshRenderer>();
		MeshHelp.GetComponent<Renderer>().material.shader = Shader.Find("Unlit Texture Alpha Blended");
		tk2dTextMeshCount = gameObject.transform.Find("Count").GetComponent<tk2dTextMesh>();
	}
	
	void Update(){
		if(WaitFade == false && DragDown){
			// Dragging right goes back a page and dragging left goes forward; an offset of -130
			// calls ButtonNext.
			if(DragButton.transform.localPosition.x - DragOrgPos.x > 125f){
				DragDown = false;
				ButtonLast();
			}
			else if(DragButton.transform.localPosition.x - DragOrgPos.x < -125f){
				DragDown = false;
				ButtonNext();
			}
		}
	}
	
	public void Show(List<string> helplist, System.Action callback){
		CurrHelp = 0;
		HelpList = helplist;
		Callback = callback;
		gameObject.SetActive(true);
		tk2dTextMeshCount.text = (CurrHelp+1) + " / " + helplist.Count;
		StartCoroutine(ShowHelp());
	}
	
	IEnumerator ShowHelp(){
		gameObject.SetActive(true);
		MeshHelp.GetComponent<Renderer>().enabled = false;
		StartCoroutine(LoadTexture(HelpList[0]));
		CurrHelp = 0;
		tk2dTextMeshCount.text = (CurrHelp+1) + " / " + HelpList.Count;
		yield return new WaitForSeconds(0.3f);
		Resources.UnloadUnusedAssets();
		WaitFade = false;
	}
	
	public void CloseButton(){
		if(Callback != null){
			Callback();
		}
		gameObject.SetActive(false);
	}
	
	public void DragButtonDown(){
		DragDown = true;
	}
	
	public void DragButtonRelease(){
		DragDown = false;
		DragButton.transform.localPosition = DragOrgPos;
	}
	
	void ButtonNext(){
		if(WaitFade) return;
		
		CurrHelp++;
		
		// Wraps around: with 3 images, index 2 becomes 3 and resets to 0.
		if(CurrHelp >= HelpList.Count)
			CurrHelp = 0;
		
		StartCoroutine(LoadHelp(true));
	}
	
	void ButtonLast(){
		if(WaitFade) return;
		
		CurrHelp--;
		
		// With 3 images, going back from 0 gives -1, which becomes 2.
		if(CurrHelp < 0)
			CurrHelp = HelpList.Count-1;
		
		
		StartCoroutine(LoadHelp(false));
	}
	
	
	IEnumerator LoadHelp(bool next){
		WaitFade = true;
		
		UIEffectColor eff = MeshHelp.GetComponent<UIEffectColor>();
		if(eff != null){
			eff.ColorStart.a = 1f;
			eff.ColorEnd.a = 0f;
			eff.LifeTime = 0.4f;
			eff.ReStart();
		}
		UIFadeInOut fadeout = MeshHelp.GetComponent<UIFadeInOut>();
		Vector3 curr_pos = MeshHelp.transform.localPosition;
		// Going forward slides out to -1100 and back in from 1100; going back mirrors this.
		fadeout.MoveEffect(curr_pos.x, next ? -1100f : 1100f, UIFadeInOut.DefSpeed, false);
		
		while(fadeout.IsMoveEnd() == false)
			yield return null;
		
		tk2dTextMeshCount.text = (CurrHelp+1) + " / " + HelpList.Count;
		fadeout.MoveEffect(next ? 1100f : -1100f, 0f, UIFadeInOut.DefSpeed, false);
		// The texture load starts while the slide-in runs, so the image may arrive after the
		// movement ends.
		StartCoroutine(LoadTexture(HelpList[CurrHelp]));
		
		while(fadeout.IsMoveEnd() == false)
			yield return null;
		
		// Page turns are allowed again once the movement ends, even if the texture is still
		// loading.
		WaitFade = false;
		
		
		while(MeshHelp.material.mainTexture == null)
			yield return null;
		
		Resources.UnloadUnusedAssets();
	}
	
	IEnumerator LoadTexture(string filename){
    	string url = "file://"+Application.persistentDataPath+"/"+AS_Define.GetLocalizationPath()+"/UI/" +filename+".unity3d";
		
        while (!Caching.ready)
            yield return null;
		
        // Uses cache version 1 when the global flag asks for caching; otherwise reads the bundle
        // straight from the file URL.
        WWW www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url, 1) : new WWW(url);
        yield return www;
		
        // On error the texture is cleared, so the fade-in below is skipped.
        if (!string.IsNullOrEmpty(www.error)){
            MeshHelp.material.mainTexture = null;
        }
        else {
            if(www.assetBundle != null){
                if(www.assetBundle.mainAsset != null){
                    MeshHelp.material.mainTexture = (Texture)www.assetBundle.mainAsset;
                }
                // Unload(false) releases the bundle but keeps the texture already assigned to the
                // material.
                www.assetBundle.Unload(false);
            }
        }
		
        www.Dispose();
		
		if(MeshHelp.material.mainTexture != null){
			MeshHelp.GetComponent<Renderer>().enabled = true;
			UIEffectColor eff = MeshHelp.GetComponent<UIEffectColor>();
			if(eff != null){
				eff.ColorStart.a = 0f;
				eff.ColorEnd.a = 1f;
				eff.LifeTime = 0.3f;
				eff.ReStart();
			}
		}
    }
	
}
