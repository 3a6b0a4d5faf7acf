/*
 * Builds one notice entry in a vertically stacked list. SetNotic fills in the title, time, banner
 * texture and summary lines, positions them top-down from the image height, and sizes the
 * background and BoxCollider to match. It then starts DelayText, which after 0.3 seconds shows the
 * title, shrinks it to fit, and reveals the time and summary clones. Awake must run before
 * SetNotic, because SetNotic uses the Button and Image children that Awake finds. GetHight and
 * NoticeButtonClick rely on the state SetNotic stores.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_NoticeButtonClass : MonoBehaviour {
	GameObject DetialButton = null;
	GameObject ImageObj = null;
	MeshRenderer MeshBanner = null;
	GameObject MainObject = null;
	/// <summary>
	/// Summary clones made by SetNotic; they stay hidden until DelayText activates them, and each
	/// SetNotic call appends more.
	/// </summary>
	List<GameObject> txtList = new List<GameObject>();
	/// <summary>
	/// Total entry height from the top of the entry down to just below the time text; set by
	/// SetNotic and returned by GetHight.
	/// </summary>
	float UIHight = 0;
	AS_Notice Notice=null;

	void Awake() {
		DetialButton = transform.Find("Button").gameObject;

		Transform t =  transform.Find("Image");
		if (t != null) {
			ImageObj = t.gameObject;
			MeshBanner = ImageObj.GetComponent<MeshRenderer>();
			MeshBanner.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
		}
		
	}

	public void SetNotic(AS_Notice notice, Texture texture, GameObject mainObject)
	{
       
		MainObject = mainObject;
       	Notice = notice;
		//--Title
		transform.Find("Title").GetComponent<TextMesh>().text = Notice.title;
		transform.Find("Title").gameObject.SetActive(false);



		//--Time
		System.DateTime dateTime;
		// If parsing fails, dateTime is left at DateTime.MinValue.
		System.DateTime.TryParseExact( notice.startTime, "d-M-yyyy H:m:s",
		                               null,
		                               System.Globalization.DateTimeStyles.None,
		                               out dateTime);
		TextMesh tmTime = transform.Find ("Time").GetComponent<TextMesh>();
		switch(AS_ProjectSetting.Instance.localization)
		{
		case  AS_Localization.EN:
		{
			tmTime.text = string.Format("{0: yyyy-MM-dd HH:mm}",dateTime);
			break;
		}
		default:
		{
			tmTime.text = string.Format("{0: HH:mm dd-MM-yyyy}",dateTime);
			break;
		}
		}
		
		tmTime.gameObject.SetActive( ((dateTime - System.DateTime.MinValue).TotalSeconds>0.0f));
		tmTime.gameObject.SetActive(false);
		

		//--Summary
		ImageObj.SetActive(texture != null);
		if (texture != null) {
			if(texture.width < 32)
			{
				ImageObj.SetActive(false);
			}
			//===Auto Size
			MeshBanner.GetComponent<Renderer>().material.mainTexture = texture;
			// The banner is scaled to a fixed width of 921.6 while keeping its aspect ratio: a
			// 1024x512 texture gives a height of 921.6*512/1024 = 460.8.
			float ImageHeight = 921.6f*MeshBanner.GetComponent<Renderer>().material.mainTexture.height/MeshBanner.GetComponent<Renderer>().material.mainTexture.width;
			ImageObj.transform.localScale = new Vector3(921.6f,ImageHeight,1);
			MeshBanner.GetComponent<Renderer>().enabled = true;
		}

		UIHight = 0.0f;
		float imgHight = 0.0f;

		if(ImageObj!=null&&MeshBanner.GetComponent<Renderer>().material.mainTexture!=null)
		{
			// This is the same height as ImageHeight above, and it stays 0 when there is no
			// texture, so the text moves up into the image's space.
			imgHight = 921.600f/MeshBanner.GetComponent<Renderer>().material.mainTexture.width*MeshBanner.GetComponent<Renderer>().material.mainTexture.height;
		}

		List<string> noticeLimitWordLength = StringCommand.LimitMultiLineArray(Notice.summary,18);
		TextMesh txtSummary = transform.Find("Summary").GetComponent<TextMesh>();

		txtSummary.gameObject.SetActive(false);
		Vector3 lc;
		for(int i=0; i<noticeLimitWordLength.Count;i++)
		{
			GameObject go = (GameObject)GameObject.Instantiate(txtSummary.gameObject);
			go.SetActive(true);
			go.GetComponent<TextMesh>().text = noticeLimitWordLength[i];
			go.transform.parent = txtSummary.transform.parent;
			
			lc = txtSummary.transform.localPosition;
			lc.y -= imgHight+ i * 48.0f;
			go.transform.localPosition = lc;
			go.transform.localScale = txtSummary.transform.localScale;
			go.SetActive(false);
			txtList.Add(go);
		}

		//--Time
		lc = tmTime.transform.localPosition;
		// With 3 summary lines and a 460.8 image, the time sits at the image y minus 460.8 + 4*48
		// + 160, which is 812.8 below it.
		lc.y = ImageObj.transform.localPosition.y - imgHight - (noticeLimitWordLength.Count+1) * 48.0f - 80.0f - 40.0f - 40.0f;
		tmTime.transform.localPosition = lc;


		//--Line
		GameObject lObj = transform.Find("Line").gameObject;
		lc = lObj.transform.localPosition;
		// The line and the button are placed relative to the time, so they follow it as the
		// summary grows.
		lc.y =  tmTime.transform.localPosition.y + 40.0f;
		lObj.transform.localPosition = lc;

		lc = DetialButton.transform.localPosition;
		lc.y = lObj.transform.localPosition.y + 50.0f;
		DetialButton.transform.localPosition = lc;


		tk2dSlicedSprite tpBG = transform.Find("BG").gameObject.GetComponent<tk2dSlicedSprite>();
		Vector3 tpWH = tpBG.dimensions;
		tpWH.y =   Mathf.Abs( tmTime.transform.localPosition.y - tpBG.transform.localPosition.y ) + 15.0f;
		tpBG.dimensions = tpWH;


		// Measured as a distance from the entry's origin, so the height matches the time's depth
		// below y = 0.
		UIHight =  Mathf.Abs( tmTime.transform.localPosition.y) + 15.0f ;
		BoxCollider box = gameObject.GetComponent<BoxCollider>();
		
		Vector3 boxSize = box.size;
		boxSize.y = UIHight;
		box.size = boxSize;
		
		Vector3 boxCenter = box.center;
		// A negative centre makes the collider extend downward from the origin by UIHight,
		// covering the laid-out content.
		boxCenter.y = -UIHight/2;
		box.center = boxCenter;

		

		
		//--caluation
		if (ImageObj != null && MeshBanner.GetComponent<Renderer>().material.mainTexture != null) {
			lc = ImageObj.transform.localPosition;
			// The image is shifted down by half its scaled height, so its centre sits half a
			// height below the anchor it started at.
			lc.y-=  ImageObj.transform.localScale.y*0.5f;		
			ImageObj.transform.localPosition = lc;
		}

       
		StartCoroutine(DelayText());
	}



	IEnumerator DelayText()
	{

		yield return new WaitForSeconds( 0.3f);

		transform.Find("Title").gameObject.SetActive(true);
		Bounds bound = transform.Find("Title").gameObject.GetComponent<MeshRenderer>().bounds;
		AS_Log.Log("Notice:[ "+Notice.title+" ] bound = "+bound.extents.x +", "+bound.extents.y+", "+ bound.extents.z);
		// The title shrinks by one characterSize per frame until its half-width is 450 or less,
		// which means a full width of at most 900.
		while( bound.extents.x > 450 )
		{
			transform.Find("Title").gameObject.GetComponent<TextMesh>().characterSize--;
			bound = transform.Find("Title").gameObject.GetComponent<MeshRenderer>().bounds;
			yield return null;
		}
		
		transform.Find("Time").gameObject.SetActive(true);

		for(int i=0; i<txtList.Count;i++)
		      txtList[i].SetActive(true);
	}


	void NoticeButtonClick()
	{
        // Passes this entry's notice and banner texture to the NoticeMainClass object under
        // MainObject, which was stored by SetNotic.
        MainObject.transform.Find("NoticeMainClass").GetComponent<AS_NoticeMainClass>().ShowNoticeDetail(Notice, MeshBanner.GetComponent<Renderer>().material.mainTexture);
	}

	public float GetHight()
	{
		return UIHight;
	}

}
