/*
 * Shows a regulation text panel built from a prefab. CreateUI instantiates the prefab under a tk2d
 * camera anchor and leaves it inactive, and Awake records the static instance that CreateUI and
 * DestroyUI check. Start loads a localized sprite collection and swaps title and button sprites.
 * Each Show method activates the layer at 0.2 scale and runs ShowEffect with an index. That index
 * picks both the BG/Title child and the AS_RegulationTable entry, which ShowEffect lays out as
 * cloned text rows in the scroll area.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_RegulationClass : MonoBehaviour
{
	public GameObject RegulationLayer;

	private tk2dSpriteCollectionData    CollectionData;

	/// <summary>
	/// Set in Awake and cleared in OnDestroy or DestroyUI; while it is non-null CreateUI does
	/// nothing, so only one panel is created.
	/// </summary>
	public static AS_RegulationClass instance;

	private void Awake()
	{
		instance = this;
	}

	private void Start()
	{
		StartCoroutine( LoadCollectionData() );
	}

	private IEnumerator LoadCollectionData()
	{
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load( RegulationLayer, AS_Define.GetLocalizationPath() + "/UI/RegulationTextSpriteCollection", false );
		// Polls once per frame until the bundle finishes; the data is taken before Reset is
		// called.
		while( loader.Loaded == false ){ yield return null; }
		CollectionData = loader.Data;	loader.Reset();

		// On a failed load the prefab's own sprites stay in place.
		if( CollectionData != null )
		{
			AS_EditorSetSprite.SetSprite( RegulationLayer, "BG/Title0", CollectionData, "Terms_of_use_title2" );
			AS_EditorSetSprite.SetSprite( RegulationLayer, "BG/Title1", CollectionData, "Copyright_title2" );
			AS_EditorSetSprite.SetSprite( RegulationLayer, "BG/Title5", CollectionData, "paymentpolicy_title2" );
			AS_EditorSetSprite.SetSprite( RegulationLayer, "BG/Title6", CollectionData, "paymentpolicy_title2" );
		    AS_EditorSetSprite.SetSprite( RegulationLayer, "CloseButton/ButtonGraphic/Text", CollectionData, "bu_back0" );
		}
	}

	private void OnDestroy()
	{
		instance = null;
	}

	public static void CreateUI()
	{
		if( instance == null )
		{
		    GameObject prefab = Resources.Load( "UIPrefabs/RegulationLayer", typeof(GameObject) ) as GameObject;
		    GameObject Regulation = GameObject.Instantiate( prefab ) as GameObject;
			// The MainUI anchor wins and keeps the prefab's position; otherwise the plain camera
			// anchor is used at z -300. If neither exists the panel stays at the scene root.
			if (GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)") != null){
			    Regulation.transform.parent = GameObject.Find( "tk2dCamera MainUI/Anchor (MiddleCenter)" ).transform;
			    Regulation.transform.localPosition = prefab.transform.localPosition;
			}else if(GameObject.Find("tk2dCamera/Anchor (MiddleCenter)") != null){
				Regulation.transform.parent = GameObject.Find( "tk2dCamera/Anchor (MiddleCenter)" ).transform;
				Regulation.transform.localPosition = new Vector3(0,0,-300.0f);
			}

		    Regulation.SetActive( false );
		}
	}

	public static void DestroyUI()
	{
		if( instance != null )
		{
			GameObject.Destroy( instance.RegulationLayer );
			instance = null;
		}
	}

    public void ShowRegulation()
    {
        RegulationLayer.SetActive( true );
        RegulationLayer.transform.localScale = new Vector3( 0.2f, 0.2f, 1f );
        StartCoroutine( ShowEffect( 0 ) );
    }

    public void ShowRegulationShopping()
    {
        RegulationLayer.SetActive( true );
        RegulationLayer.transform.localScale = new Vector3( 0.2f, 0.2f, 1f );
        // On iPhone index 6 is shown, elsewhere 5; both titles get the same payment-policy sprite
        // in LoadCollectionData. ShowCopyright makes this same choice.
        if( Application.platform == RuntimePlatform.IPhonePlayer )
        {
            StartCoroutine( ShowEffect( 6 ) );
        }
        else
        {
            StartCoroutine( ShowEffect( 5 ) );
        }
    }

    public void ShowRegulationUseMoney()
    {
        RegulationLayer.SetActive( true );
        RegulationLayer.transform.localScale = new Vector3( 0.2f, 0.2f, 1f );
        StartCoroutine( ShowEffect( 1 ) );
    }

    public void ShowCopyright()
    {
        RegulationLayer.SetActive( true );
        RegulationLayer.transform.localScale = new Vector3( 0.2f, 0.2f, 1f );
        if( Application.platform == RuntimePlatform.IPhonePlayer )
        {
            StartCoroutine( ShowEffect( 6 ) );
        }
        else
        {
            StartCoroutine( ShowEffect( 5 ) );
        }
    }

    IEnumerator ShowEffect( int index )
    {
        RegulationLayer.transform.Find( "BG/Title" + index ).gameObject.SetActive( true );

        UIFadeInOut FadeEffect = RegulationLayer.GetComponent<UIFadeInOut>();
        // Starts the grow effect from the 0.2 scale set by the caller and waits for it to report
        // done before any text is built.
        FadeEffect.ScaleEffect( 0.2f, true );
        while( !FadeEffect.IsScaleEnd() )
        {
            yield return null;
        }
        
        yield return null;
        
        // Breaks the table entry for this index into lines, passing 23 as the limit.
        List<string> buf = StringCommand.LimitMultiLineArray( AS_RegulationTable.Instance.Regulation[index], 23 );
        tk2dUIScrollableArea ScrollableArea = RegulationLayer.transform.Find( "ScrollableArea" ).GetComponent<tk2dUIScrollableArea>();
        GameObject dummy = ScrollableArea.contentContainer.transform.Find( "Dummy" ).gameObject;
        
        Vector3 _v = new Vector3();
		for( int i = 0; i < buf.Count; i++ )
		{
			// Skipped lines still advance i, so they leave a blank row: lines A, empty, B land at
			// -0.045 and -0.135 below Dummy.
			if( string.IsNullOrEmpty( buf[i] ) ){ continue; }
			
			GameObject go = (GameObject)GameObject.Instantiate( dummy );
			go.transform.parent = dummy.transform.parent;
			go.transform.localScale = dummy.transform.localScale;      
			go.SetActive( true );
            go.transform.Find( "Text" ).GetComponent<TextMesh>().text = buf[i];
            
            _v = dummy.transform.localPosition;
			_v.y -= 0.045f * (i+1);
			go.transform.localPosition = _v;
		}
		
		// The length counts every line, skipped ones too, at 0.045 each plus 0.03: 10 lines give
		// 0.48.
		ScrollableArea.ContentLength = Mathf.Abs( 0.045f * buf.Count ) + 0.03f;
	}
	
	public void CloseButton()
	{
	    RegulationLayer.SetActive( false );
		GameObject.Destroy( RegulationLayer );
	}
}
