using UnityEngine;

public class AS_MailButtonClass : MonoBehaviour {
	
	// hold speed
	const float HoldTimeMAX = 0.5f;
	
	// attribute
	private tk2dSprite SpriteElement;
	private tk2dSprite SpriteIcon;
	private tk2dSpriteFromTexture SpriteTextureIcon;
	private tk2dTextMesh TextMeshLevel;
	private TextMesh TextMeshName;
	private TextMesh TextMeshSubject;
	private TextMesh TextMeshTime;
	
	// local status
	bool isHold;
	float HoldTime;
	public AS_Mail MailData;
	GameObject MainObject;
	
	
	// ---------- Global function ----------
	
	void Awake(){
		Transform trans = transform.Find("ButtonGraphic");
		
		SpriteElement = trans.Find("IconButton/ButtonGraphic/Element").GetComponent<tk2dSprite>();
		SpriteIcon    = trans.Find("IconButton/ButtonGraphic/Icon").GetComponent<tk2dSprite>();
		SpriteTextureIcon    = SpriteIcon.gameObject.GetComponent<tk2dSpriteFromTexture>();
		TextMeshLevel = trans.Find("Level").GetComponent<tk2dTextMesh>();
		TextMeshName  = trans.Find("Name").GetComponent<TextMesh>();
		TextMeshSubject  = trans.Find("Subject").GetComponent<TextMesh>();
		TextMeshTime  = trans.Find("Time").GetComponent<TextMesh>();
		
	}

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	public void SetInfo(AS_Mail Data,GameObject mainObject) {
		try{
			MailData=Data;
			MainObject=mainObject;
			// char
			SpriteTextureIcon.texture=(Texture)Resources.Load ("CharBox/Box_Mail", typeof(Texture));
			SpriteTextureIcon.anchor = tk2dBaseSprite.Anchor.MiddleCenter;
			SpriteTextureIcon.spriteCollectionSize.pixelsPerMeter=1;
			SpriteTextureIcon.ForceBuild();
			
			Vector3 scale=SpriteIcon.scale;
			scale.x=192/(float)SpriteTextureIcon.texture.width;
			scale.y=192/(float)SpriteTextureIcon.texture.height;
			SpriteIcon.scale = scale;
			
			// element
			SpriteElement.gameObject.SetActive(false);

			// level
			TextMeshLevel.gameObject.SetActive(false);
			
			// sender name
			TextMeshName.text = Data.fromPlayerName;
			TextMeshSubject.text = Data.subject;
			// use local timezone
			System.DateTime GameEpoch = new System.DateTime(1970,1,1,00,00,00);
			TextMeshTime.text = GameEpoch.AddSeconds(Data.time).ToLocalTime().ToString();
			
		}catch(System.Exception err){
			AS_Log.Error("SetInfo: "+err.ToString());
		}
	}

	/// <summary>
	/// Present the Icon Button is down.
	/// </summary>
	public void IconButtonDown() {
	}

	/// <summary>
	/// Present the Icon Button is up.
	/// </summary>
	public void IconButtonUp() {
	}
	
	/// <summary>
	/// Present the Icon Button is click.
	/// </summary>
	public void IconButtonClick() {
	}

	/// <summary>
	/// Present the Whole Button is click.
	/// </summary>
	public void OpenButtonClick() {
		AS_MailDialogClass.Show(MailData,
			MainObject.GetComponent<AS_MailClass>().BuildList
			);
	}

}
