/*
 * Audio options panel with four sliders for main, music, effects and voice volume. Awake copies
 * the stored volumes from AS_GlobalData.Instance onto the sliders and their percentage labels.
 * Each change handler writes the slider value back into global data and updates its label; every
 * one but voice also applies the value to audio at once. CreateUI instantiates the prefab inactive
 * under a UI anchor. Show slides it in and hands its titles to the back bars, and Hide slides it
 * out, takes the titles back and notifies the main button bar.
 */
using UnityEngine;
using System.Collections;

public class AS_AudioOptionLayer : MonoBehaviour
{
    public GameObject MainSlider;
    public GameObject BGMSlider;
    public GameObject SFXSlider;
    public GameObject VoiceSlider;
	
    private GameObject TitleLayer;
    private GameObject Title2Layer;
    private bool WaitFadeOut;

	private tk2dSpriteCollectionData	CollectionData;
    public static AS_AudioOptionLayer instance;
    void Awake()
    {
        instance = this;
        TitleLayer = this.transform.Find("Title").gameObject;
        Title2Layer = this.transform.Find("Title2").gameObject;

        // The public slider fields are replaced here by the children found by name, so any values
        // set on them beforehand are overwritten.
        MainSlider = this.transform.Find("MainVolumeScroll").gameObject;
        BGMSlider = this.transform.Find("BGMScroll").gameObject;
        SFXSlider = this.transform.Find("SFXScroll").gameObject;
        VoiceSlider = this.transform.Find("VoiceScroll").gameObject;

        MainSlider.GetComponent<tk2dUIScrollbar>().Value = AS_GlobalData.Instance.mainVolume;
        // Labels show the volume as a truncated whole percentage: 0.756 becomes "75".
        gameObject.transform.Find ("Main Text").GetComponent<tk2dTextMesh>().text = ((int)(AS_GlobalData.Instance.mainVolume * 100)).ToString ();

        BGMSlider.GetComponent<tk2dUIScrollbar>().Value = AS_GlobalData.Instance.bgmVolume;
        gameObject.transform.Find ("BGM Text").GetComponent<tk2dTextMesh>().text = ((int)(AS_GlobalData.Instance.bgmVolume * 100)).ToString ();

        SFXSlider.GetComponent<tk2dUIScrollbar>().Value = AS_GlobalData.Instance.sfxVolume;
        gameObject.transform.Find ("SFX Text").GetComponent<tk2dTextMesh>().text = ((int)(AS_GlobalData.Instance.sfxVolume * 100)).ToString ();

        VoiceSlider.GetComponent<tk2dUIScrollbar>().Value = AS_GlobalData.Instance.voiceVolume;
        gameObject.transform.Find ("Voice Text").GetComponent<tk2dTextMesh>().text = ((int)(AS_GlobalData.Instance.voiceVolume * 100)).ToString ();
    }

	void Start()
	{
		StartCoroutine( LoadCollectionData() );
	}
	
	private IEnumerator LoadCollectionData()
	{
		AS_AssetsBundleCollectionDataClass	loader;
		
		loader = AS_AssetsBundleCollectionDataClass.Load( gameObject, AS_Define.GetLocalizationPath() + "/UI/AudioOptionTextSpriteCollection", false );
		
		// The titles have no localized sprites until this loader reports Loaded.
		while( loader.Loaded == false )
			yield return null;
		
		this.CollectionData = loader.Data;
		loader.Reset();
		
		if( this.CollectionData != null )
		{			
			this.TitleLayer.GetComponent<tk2dSprite>().SetSprite( this.CollectionData , "audio_title" );			
			this.Title2Layer.GetComponent<tk2dClippedSprite>().SetSprite( this.CollectionData , "audio_title" );	
		}
	}

    public void changeBGMVolume()
    {
        AS_GlobalData.Instance.bgmVolume = BGMSlider.GetComponent<tk2dUIScrollbar>().Value;
        gameObject.transform.Find ("BGM Text").GetComponent<tk2dTextMesh>().text = ((int)(AS_GlobalData.Instance.bgmVolume * 100)).ToString ();
        // Music volume is applied to the AudioSource on the object named "Main Camera".
        GameObject.Find ("Main Camera").GetComponent<AudioSource>().volume = AS_GlobalData.Instance.bgmVolume;
    }
    
    public void changeMainVolume()
    {
    	AS_Log.Log( MainSlider.GetComponent<tk2dUIScrollbar>().Value.ToString() );
        AS_GlobalData.Instance.mainVolume = MainSlider.GetComponent<tk2dUIScrollbar>().Value;
        gameObject.transform.Find ("Main Text").GetComponent<tk2dTextMesh>().text = ((int)(AS_GlobalData.Instance.mainVolume * 100)).ToString ();

        // AudioListener.volume scales every sound in the scene, so the main slider scales whatever
        // the other settings produce.
        AudioListener.volume = AS_GlobalData.Instance.mainVolume;
    }
    
    public void changeSFXVolume()
    {
        AS_GlobalData.Instance.sfxVolume = SFXSlider.GetComponent<tk2dUIScrollbar>().Value;
        gameObject.transform.Find ("SFX Text").GetComponent<tk2dTextMesh>().text = ((int)(AS_GlobalData.Instance.sfxVolume * 100)).ToString ();

        tk2dUIAudioManager.Instance.Volume( AS_GlobalData.Instance.sfxVolume );
    }

    public void changeVoiceVolume()
    {
        AS_GlobalData.Instance.voiceVolume = VoiceSlider.GetComponent<tk2dUIScrollbar>().Value;
        // Voice volume is only stored; nothing that is playing changes here.
        gameObject.transform.Find ("Voice Text").GetComponent<tk2dTextMesh>().text = ((int)(AS_GlobalData.Instance.voiceVolume * 100)).ToString ();
    }

    void OnDestroy()
    {
        instance = null;
    }

    public static void CreateUI()
    {
        if (instance != null)
            return;

        GameObject Prefab = Resources.Load("UIPrefabs/AudioOptionLayer", typeof(GameObject)) as GameObject;
        GameObject newUI = (GameObject)Instantiate(Prefab);

        GameObject obj = null;
        // Prefers the main UI camera's anchor and falls back to the plain camera's anchor; if
        // neither exists, the panel stays at the scene root.
        if ((obj = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)")) != null)
            newUI.transform.parent = obj.transform;
        else if ((obj = GameObject.Find("tk2dCamera/Anchor (MiddleCenter)")) != null)
            newUI.transform.parent = obj.transform;
        newUI.transform.localPosition = Prefab.transform.localPosition;

        newUI.SetActive(false);
    }

    public static void DestroyUI()
    {
        if (instance != null)
        {
            Destroy(instance.gameObject);
            instance = null;
        }
    }

    public void Show(Vector3 pos)
    {
        transform.localPosition = pos;
        Show();
    }
    public void Show()
    {
		// Both titles go to the back bars; HideEffect later takes them back under this object.
		AS_BackBarClass.Show( TitleLayer );
				
		if( AS_BattleMenuClass.instance != null )
		{
			AS_BattleMenuClass.instance.BackBar( Title2Layer );
		}
		
        gameObject.SetActive(true);
		gameObject.GetComponent<UIFadeInOut>().MoveEffect( 1100.0f, 0.0f, UIFadeInOut.DefSpeed , true);
    }

    public void Hide()
    {
		// Ignores calls while a slide-out is still running.
		if( WaitFadeOut == true )
			return;
		
		WaitFadeOut = true;
        AS_BackBarClass.Hide();
		
        StartCoroutine( HideEffect() );
    }
    private IEnumerator HideEffect()
    {
        UIFadeInOut fadeinout = this.gameObject.GetComponent<UIFadeInOut>();
        fadeinout.MoveEffect(0, -1100, UIFadeInOut.DefSpeed , true );
		
		do {
			yield return null;
		}while( fadeinout.IsMoveEnd() == false );
		
		WaitFadeOut = false;
		this.gameObject.SetActive(false);
		
		// Reparenting the titles once the panel is hidden keeps them with it for the next Show.
		TitleLayer.transform.parent = this.transform;
		TitleLayer.gameObject.SetActive(false);
		
		Title2Layer.transform.parent = this.transform;
		Title2Layer.gameObject.SetActive(false);
		
		if( AS_MainButtonBarClass.instance != null )
		{
			AS_MainButtonBarClass.instance.HideComplete();
		}
    }

    public bool IsHide()
    {
        // True while the panel is inactive: from CreateUI until Show, and again once HideEffect
        // finishes.
        return gameObject.activeSelf == false;
    }
}
