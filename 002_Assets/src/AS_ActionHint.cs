/*
 * Pops up a hint at a given position and animates it in and out. Show sets the centre picture's
 * scale to zero and sets isShow. Update then grows the scale until it reaches 1 and reveals the
 * charge picture, plus the skill picture if flagged. Hide clears isShow, so Update shrinks the
 * scale and deactivates the whole object once it drops below zero. SetLoading shows a bar whose
 * width follows the given ratio.
 */
using UnityEngine;

// --- Class AS_ActionHint ------------------------------------------------------------------
public class AS_ActionHint : MonoBehaviour {
	public GameObject CenterPic;
	public GameObject SkillPic;
	public GameObject ChargePic;
	public GameObject Loading;
	public GameObject LoadingCover;
	
	float centerScale;
	bool isShow ;
	bool haveSkill;
	
	void Start () {
		CenterPic.SetActive(true);
		CenterPic.transform.localScale = new Vector3(0,0,1);
		SkillPic.SetActive (false);
		ChargePic.SetActive (false);
	}
	
	// Update is called once per frame
	void Update () {
		if (isShow){
			// At 10 per second the scale goes from 0 to 1 in about 0.1 s. Shrinking at 5 per
			// second takes about 0.2 s.
			centerScale += Time.deltaTime*10;
			if (centerScale >= 1){
				centerScale = 1;
				if (haveSkill){
					SkillPic.SetActive (true);
				}
				
				ChargePic.SetActive (true);
			}
		}
		else{
			centerScale -= Time.deltaTime*5;
			if (centerScale < 0){
				centerScale = 0;
				
				// Deactivating the object stops Update, so it stays hidden until Show reactivates
				// it.
				this.gameObject.SetActive(false);
			}
		}
		CenterPic.transform.localScale = new Vector3(centerScale,centerScale,1);
	}
	/// <summary>
	/// Show this instance.
	/// </summary>
	/// <param name="pos">Position.</param>
	/// <param name="_haveSkill">If set to <c>true</c> have skill.</param>
	public void Show (Vector3 pos, bool _haveSkill){
		centerScale = 0;
		CenterPic.transform.localScale = new Vector3(centerScale,centerScale,1);
		gameObject.SetActive (true);
		// Only x and y are taken from pos, so the hint keeps its own depth.
		this.gameObject.transform.position = new Vector3(pos.x, pos.y, this.gameObject.transform.position.z);

		isShow = true;
		haveSkill = _haveSkill;
		
		Loading.SetActive (false);
		LoadingCover.SetActive (false);
		LoadingCover.transform.localScale = new Vector3(1, 1, 1);
	}
	/// <summary>
	/// Hide this instance.
	/// </summary>
	public void Hide(){
		isShow = false;
		SkillPic.SetActive (false);
		ChargePic.SetActive (false);
		Loading.SetActive (false);
		LoadingCover.SetActive (false);
	}
	public void SetLoading (float ratio){
		Loading.SetActive (true);
		LoadingCover.SetActive (true);
		// Ratio becomes the cover's x scale, so 0.5 makes the cover half its full width.
		LoadingCover.transform.localScale = new Vector3(ratio, 1, 1);
	}
}
