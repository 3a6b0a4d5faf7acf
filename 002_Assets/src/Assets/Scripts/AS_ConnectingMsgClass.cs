/*
 * Shows a connection overlay that blocks input, along with its retry prompts. Show activates the
 * connecting layer and turns off tk2d UI input. The two ReConnecting overloads switch to one of
 * two fail layers (one with a cancel callback, one retry-only), turn input back on and write the
 * message. TryAgainButtonClick returns to the connecting layer, blocks input again and calls the
 * retry callback, while CancelButtonClick closes the overlay. Text passed to SetMessage is held in
 * code, shown under the standard line the next time a fail layer opens, and then cleared.
 */
using System.Collections;
using UnityEngine;
using System;

public class AS_ConnectingMsgClass : MonoBehaviour
{
    GameObject FailLayer;
    GameObject FailLayer2;
    UIFadeInOut FailUIFadeInOut;
    UIFadeInOut FailUIFadeInOut2;
    GameObject Connecting;

    bool HideState = false;
    float HideTime = 0.2f;

    System.Action retryCallback = null;
    System.Action cancelCallback = null;
    string code = string.Empty;     // for error code OR  message text

    tk2dSpriteCollectionData CollectionData = null;

    public static AS_ConnectingMsgClass instance = null;

	// Use this for initialization
	void Awake () {
        instance = this;

        Connecting = transform.Find("MainLayer").gameObject;
        FailLayer = transform.Find("FailLayer").gameObject;
        FailLayer2 = transform.Find("FailLayer2").gameObject;
        FailUIFadeInOut = FailLayer.GetComponent<UIFadeInOut>();
        FailUIFadeInOut2 = FailLayer2.GetComponent<UIFadeInOut>();

        // The overlay starts hidden; Show or ReConnecting activates it.
        gameObject.SetActive(false);

        // The default text is wrapped with LimitMultiLine at 16 and written to both fail layers,
        // so they have text before any failure.
        string msg = StringCommand.LimitMultiLine(ST.sys(10), 16);
        FailLayer.transform.Find("Text").GetComponent<TextMesh>().text = msg;
        FailLayer2.transform.Find("Text").GetComponent<TextMesh>().text = msg;
    }
    void Start()
    {
        StartCoroutine(LoadCollectionData());
    }

    private IEnumerator LoadCollectionData()
    {
        AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(this.gameObject, AS_Define.GetLocalizationPath() + "/UI/ConnectingTextSpriteCollection");
        while (!loader.Loaded)
            yield return null;
        CollectionData = loader.Data;
        loader.Reset();

        if (CollectionData != null)
        {
            AS_EditorSetSprite.SetSprite(FailLayer, "TryAgainButton/ButtonGraphic/Text", CollectionData, "bu_retry");
            AS_EditorSetSprite.SetSprite(FailLayer2, "TryAgainButton/ButtonGraphic/Text", CollectionData, "bu_retry");
        }

        // A second bundle is loaded into the same variable after the first has been Reset; only
        // FailLayer has the cancel button this one labels.
        loader = AS_AssetsBundleCollectionDataClass.Load(this.gameObject, AS_Define.GetLocalizationPath() + "/UI/CommonTextSpriteCollection", true);

        while (!loader.Loaded)
            yield return null;

        if (loader.Data != null)
        {
            AS_EditorSetSprite.SetSprite(this.gameObject, "FailLayer/CancelButton/ButtonGraphic/Text", loader.Data, "NO");
        }
        loader.Reset();
    }

    void OnDestroy()
    {
        instance = null;
        
        // Input is turned back on so the UI is not left blocked if the overlay is destroyed while
        // showing.
        if (tk2dUIManager.Instance != null)
        {
            tk2dUIManager.Instance.InputEnabled = true;
        }
    }
    	
    public static void CreateUI()
    {
        if (instance == null)
        {
            var itemUI = Resources.Load("UIPrefabs/MessageConnect", typeof(GameObject)) as GameObject;
            var itemObj = (GameObject)Instantiate(itemUI);

            itemObj.transform.parent = GameObject.Find("Anchor (MiddleCenter)").transform;
            itemObj.transform.localPosition = itemUI.transform.localPosition;

            itemObj.SetActive(false);
        }
    }

    public static void Show()
    {
        if (instance == null)
        {
            // instance is used straight after CreateUI, so this relies on the new object's Awake
            // having run during Instantiate.
            CreateUI();
        }

        instance.HideState = false;
        instance.HideTime = 0.25f;
        instance.gameObject.SetActive(true);
        instance.Connecting.SetActive(true);
        instance.FailLayer.SetActive(false);
        instance.FailLayer2.SetActive(false);

        // Input stays off until a hide, ReConnecting or cancel turns it back on.
        if (tk2dUIManager.Instance != null)
        {
            tk2dUIManager.Instance.InputEnabled = false;
        }
    }

    public static void Show(Vector3 pos)
    {
        Show();
        instance.transform.localPosition = pos;
    }

    /// <summary>
    /// Places the connecting layer 250 units below the top edge, using the visible height in camera
    /// units.
    /// </summary>
    public static void AnchorTop()
    {
        int height = 0;

		// Falls back to the main UI camera when no plain tk2dCamera exists.
		var cameraObj = GameObject.Find("tk2dCamera");
		if (cameraObj == null)
			cameraObj = GameObject.Find("tk2dCamera MainUI");
        tk2dCameraResolutionOverride.AutoScaleMode mode = cameraObj.GetComponent<tk2dCamera>().CurrentResolutionOverride.autoScaleMode;
        // FitHeight gives a height of 1920 and y = 710. With no auto scale and scale 2, the height
        // is 2048 / 2 = 1024 and y = 262.
        if (mode == tk2dCameraResolutionOverride.AutoScaleMode.FitHeight)
        {
            height = 1920;
        }
        else if (mode == tk2dCameraResolutionOverride.AutoScaleMode.None)
        {
            float Scale = cameraObj.GetComponent<tk2dCamera>().CurrentResolutionOverride.scale;
            if (Scale > 1f)
            {
                height = (int)(2048 / Scale);
            }
            else
            {
                height = (int)(1024 / Scale);
            }
        }
        else
        {
            // Height is derived at 1080 units wide: a 1536x2048 screen gives 1440 and y = 470,
            // while taller ratios are clamped to 1920.
            height = Screen.height * 1080 / Screen.width;

            if (height > 1920)
            {
                height = 1920;
            }
        }

        instance.Connecting.transform.localPosition = new Vector3(0f, (height * 0.5f) - 250f, 0f);
    }

    public static void hide()
    {
        if (instance != null)
        {
            HideImmediately();
        }
    }
    /// <summary>
    /// Clears the hide flag, deactivates the whole overlay and turns input back on.
    /// </summary>
    public static void HideImmediately()
    {
        if (instance != null)
        {
            instance.HideState = false;
            instance.gameObject.SetActive(false);

            if (tk2dUIManager.Instance != null)
            {
                tk2dUIManager.Instance.InputEnabled = true;
            }
        }
    }

    public static void ReConnecting(System.Action _retryCallback, System.Action _cancelCallback)
    {
        if (instance == null)
        {
            CreateUI();
        }

        if (instance != null)
        {
            instance.retryCallback = _retryCallback;
            instance.cancelCallback = _cancelCallback;

            // The cancel-capable layer is used when a cancel callback is supplied.
            instance.FailLayer.SetActive(true);
            instance.Connecting.SetActive(false);

            instance.FailUIFadeInOut.ScaleEffect(0.1f, false);

            instance.SetMsg();
        }

        // Input is turned back on so the retry and cancel buttons can be clicked.
        if (tk2dUIManager.Instance != null)
        {
            tk2dUIManager.Instance.InputEnabled = true;
        }
    }

    public static void ReConnecting(System.Action _retryCallback)
    {
        if (instance == null)
        {
            CreateUI();
        }

        if (instance != null)
        {
            instance.retryCallback = _retryCallback;
            instance.cancelCallback = null;

            // The retry-only layer is used, and any earlier cancel callback is dropped.
            instance.FailLayer2.SetActive(true);
            instance.Connecting.SetActive(false);

            instance.FailUIFadeInOut2.ScaleEffect(0.1f, false);

            instance.SetMsg();
        }

        if (tk2dUIManager.Instance != null)
        {
            tk2dUIManager.Instance.InputEnabled = true;
        }
    }

    public void TryAgainButtonClick()
    {
        FailLayer.SetActive(false);
        FailLayer2.SetActive(false);
        // The connecting layer comes back and input is blocked before the retry runs, so the
        // callback starts with the overlay already waiting.
        Connecting.SetActive(true);

        if (tk2dUIManager.Instance != null)
        {
            tk2dUIManager.Instance.InputEnabled = false;
        }

        if (retryCallback != null)
        {
            retryCallback();
        }
    }

    public void CancelButtonClick()
    {
        // Connecting is set active again so the next Show starts from a clean state, and the
        // cancel callback runs after input is restored.
        gameObject.SetActive(false);
        FailLayer.SetActive(false);
        FailLayer2.SetActive(false);
        Connecting.SetActive(true);

        if (tk2dUIManager.Instance != null)
        {
            tk2dUIManager.Instance.InputEnabled = true;
        }

        if (cancelCallback != null)
        {
            cancelCallback();
        }
    }

    public bool IsConnection()
    {
        return gameObject.activeSelf;
    }

    #region For MSG
    /// <summary>
    /// Ignored when no overlay exists, so the text is lost rather than queued.
    /// </summary>
    public static void SetMessage(String msg)
    {
        if (instance != null)
            instance.SetMsg(msg);
    }
    private void SetMsg(String msg)
    {
        code = msg;
    }
    private void SetMsg()
    {
        // Empty stored text shows only the standard line; otherwise the stored text goes on a new
        // line beneath it, and the result is wrapped at 16.
        string str = code;
        
        if (string.IsNullOrEmpty(str))
        {
            str = ST.sys(10);
        }
        else
        {
            str = ST.sys(10) + "\n" + str;
        }

        str = StringCommand.LimitMultiLine(str, 16);

        FailLayer.transform.Find("Text").GetComponent<TextMesh>().text = str;
        FailLayer2.transform.Find("Text").GetComponent<TextMesh>().text = str;


        // Clearing the stored text means a message shows only once.
        code = string.Empty;
    }
    #endregion
}
