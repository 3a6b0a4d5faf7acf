/*
 * Runs a contact-report dialog as a chain of layers. CreateUI instantiates the prefab under the
 * MainUI anchor, inactive. Show opens the edit layer and fills the confirm layer with rows from
 * regulation entry 3. Picking a category from the drop-down stores its text and shows OKButton,
 * and EditOkButton switches to the confirm layer. RegulationButton sends the report by opening a
 * URL with an escaped subject and body, then destroys the dialog, while Hide steps back one layer
 * at a time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_ReportDialog2Class : MonoBehaviour
{
	public GameObject ReportLayer;
    public GameObject EditLayer;
    public GameObject CompleteLayer;
    public GameObject ConfirmLayer;
    public GameObject DropDownLayer;

    public bool isDebug;

    /// <summary>
    /// Category label found in Awake at Edit04/Text; TypeSelect writes it and SendReport copies it
    /// into the body.
    /// </summary>
    private TextMesh ContentType;
    private List<GameObject> PreViewList = new List<GameObject>();
	private string ContentBuf;
    private TextMesh Content;
    private TouchScreenKeyboard keyboard;
	private tk2dSpriteCollectionData    CollectionData;

	/// <summary>
	/// Set in Awake and cleared in OnDestroy and DestroyUI; CreateUI builds a new dialog only while
	/// it is null.
	/// </summary>
	public static AS_ReportDialog2Class instance;
	
	private void Awake()
	{
		instance = this;
		ContentType = EditLayer.transform.Find( "Edit04/Text" ).GetComponent<TextMesh>();
	}

	private void Start()
	{
		StartCoroutine( LoadCollectionData() );
	}

	private IEnumerator LoadCollectionData()
	{
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load( ReportLayer, AS_Define.GetLocalizationPath() + "/UI/Report2TextSpriteCollection", false );
		while( loader.Loaded == false ){ yield return null; }
		// The first collection is read and released at once; the second, below, is read before its
		// Reset at the end.
		CollectionData = loader.Data;	loader.Reset();

		if( CollectionData != null )
		{
			AS_EditorSetSprite.SetSprite( EditLayer, "Title", CollectionData, "Contact_us_title2" );
			AS_EditorSetSprite.SetSprite( EditLayer, "OKButton/ButtonGraphic/Text", CollectionData, "bu_next" );
			AS_EditorSetSprite.SetSprite( EditLayer, "OK2Button/ButtonGraphic/Text", CollectionData, "bu_next" );
			AS_EditorSetSprite.SetSprite( ConfirmLayer, "Title", CollectionData, "CS_title2_02" );
			AS_EditorSetSprite.SetSprite( ConfirmLayer, "OKButton/ButtonGraphic/Text", CollectionData, "bu_start2" );
		}

		loader = AS_AssetsBundleCollectionDataClass.Load( ReportLayer, AS_Define.GetLocalizationPath() + "/UI/CommonTextSpriteCollection", true );
		while( loader.Loaded == false ){ yield return null; }

		if( loader.Data != null)
		{
			AS_EditorSetSprite.SetSprite( CompleteLayer, "OKButton/ButtonGraphic/Sprite0", loader.Data, "YES" );
			AS_EditorSetSprite.SetSprite( ConfirmLayer, "CancelButton/ButtonGraphic/Text", loader.Data, "NO" );
		}

		loader.Reset();
	}

	private void OnDestroy()
	{
		instance = null;
	}

	public static void CreateUI()
	{
		if( instance == null )
		{
		    GameObject prefab = Resources.Load( "UIPrefabs/ReportDialog2Layer", typeof(GameObject) ) as GameObject;
		    GameObject Layer = GameObject.Instantiate( prefab ) as GameObject;
		    // Only the MainUI anchor is tried; if it is missing, Find returns null and this line
		    // throws.
		    Layer.transform.parent = GameObject.Find( "tk2dCamera MainUI/Anchor (MiddleCenter)" ).transform;
		    Layer.transform.localPosition = prefab.transform.localPosition;
		    Layer.SetActive( false );
		}
	}

	public static void DestroyUI()
	{
		if( instance != null )
		{
			GameObject.Destroy( instance.ReportLayer );
			instance = null;
		}
	}

    public void Show()
    {
        ReportLayer.SetActive( true );
        EditLayer.SetActive( true );
        
        LoadConfirmText();
    }
    
    public void Hide()
    {
        // Back-out order: an open drop-down closes alone, and an open confirm layer returns to the
        // edit layer. Only otherwise is the whole dialog closed and destroyed.
        if( DropDownLayer.activeSelf )
        {
            DropDownLayer.SetActive( false );
            return;
        }
        if( ConfirmLayer.activeSelf )
        {
            ConfirmLayer.SetActive( false );
            EditLayer.SetActive( true );
            return;
        }
        CloseButton();
    }

    public void CloseButton()
    {
	    ReportLayer.SetActive( false );
		// DestroyUI destroys ReportLayer and clears instance, so a later CreateUI builds a fresh
		// dialog.
		DestroyUI();
	}
	
	public void CancelButton()
	{
		Hide();
	}
	
    public void EditOkButton()
    {
        EditLayer.SetActive( false );
        ConfirmLayer.SetActive( true );
        
		tk2dUIScrollableArea ScrollableArea = ConfirmLayer.transform.Find( "ScrollableArea" ).GetComponent<tk2dUIScrollableArea>();
    	// The scroll length is measured from the rows LoadConfirmText added, plus a 0.025 margin,
    	// each time the confirm layer opens.
    	ScrollableArea.ContentLength = ScrollableArea.MeasureContentLength() + 0.025f;
    }
    
    public void RegulationButton()
    {
        ConfirmLayer.SetActive( false );
        SendReport();
    }

    public void DropDownButton()
    {
        DropDownLayer.SetActive( true );
    }
    
    public void DropDownCloseButton()
    {
        DropDownLayer.SetActive( false );
    }
    
    private void TypeSelect( int i )
    {
        // Any category choice shows OKButton in place of OK2Button; both get the same bu_next
        // sprite.
        EditLayer.transform.Find( "OKButton" ).gameObject.SetActive( true );
        EditLayer.transform.Find( "OK2Button" ).gameObject.SetActive( false );
        // Copies the text of drop-down child Type<i>, so Type3Button takes Type3's label.
        ContentType.text = DropDownLayer.transform.Find( "Type" + i ).GetComponent<TextMesh>().text;
        DropDownLayer.SetActive( false );
    }

    public void Type1Button()
    {
        TypeSelect( 1 );
    }

    public void Type2Button()
    {
        TypeSelect( 2 );
    }

    public void Type3Button()
    {
        TypeSelect( 3 );
    }

    public void Type4Button()
    {
        TypeSelect( 4 );
    }

    public void Type5Button()
    {
        TypeSelect( 5 );
    }

    public void Type6Button()
    {
        TypeSelect( 6 );
    }

    public void Type7Button()
    {
        TypeSelect( 7 );
    }

    public void SendReport()
    {
        // Each ST.sys text is a label followed by its value and a newline; the 9024 line has no
        // value after it.
        string subject = ST.sys(9021);
        string body = ST.sys(9023) + AS_GlobalData.Instance.playerData.playerName + "\n" +
		              ST.sys(9025) + AS_GlobalData.Instance.playerData.UID + "\n" +
		              "--------------------\n" +
		              ST.sys(9022) + SystemInfo.operatingSystem + "\n" +
		              ST.sys(9024) + "\n" +
		              ST.sys(9027) + SystemInfo.deviceModel + "\n" +
		              ST.sys(9028) + ContentType.text + "\n" +
		              "--------------------\n" +
		              ST.sys(9029);
        Application.OpenURL( ST.sys(549) + "?subject=" + WWW.EscapeURL(subject) + "&body=" + WWW.EscapeURL(body) );
        CloseButton();
    }
    
    private void LoadConfirmText()
    {
        // Splits entry 3 into lines with a limit of 24, then splits the result on newlines.
        string[] CancelText = StringCommand.LimitMultiLine( AS_RegulationTable.Instance.Regulation[3], 24 ).Split('\n');
        
        tk2dUIScrollableArea ScrollableArea = ConfirmLayer.transform.Find( "ScrollableArea" ).GetComponent<tk2dUIScrollableArea>();
        GameObject dummy = ScrollableArea.contentContainer.transform.Find( "Dummy" ).gameObject;
        
        GameObject go;
        Vector3 _v = new Vector3();
		for( int i = 0; i < CancelText.Length; i++ )
		{
			// Empty lines are skipped but still advance i, leaving a gap of 0.045 per skipped
			// line.
			if( string.IsNullOrEmpty( CancelText[i] ) ){ continue; }
			
			go = (GameObject)GameObject.Instantiate( dummy );
			go.transform.parent = dummy.transform.parent;
			go.transform.localScale = dummy.transform.localScale;      
			go.SetActive( true );
            go.transform.Find( "Text" ).GetComponent<TextMesh>().text = CancelText[i];
            
            _v = dummy.transform.localPosition;
			// Row i sits 0.045*(i+1) below Dummy, so the third line lands at -0.135.
			_v.y -= 0.045f * (i+1);
			go.transform.localPosition = _v;
		}
    }
}
