using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_ReportDialogClass : MonoBehaviour
{
    public GameObject ReportLayer;
    private tk2dSpriteCollectionData CollectionData;
    public static AS_ReportDialogClass instance;

    void Awake()
    {
        instance = this;
    }
	void Start ()
    {
        StartCoroutine(LoadCollectionData());
    }

    private IEnumerator LoadCollectionData()
    {
        AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(ReportLayer, AS_Define.GetLocalizationPath() + "/UI/ReportTextSpriteCollection", false);
        while (!loader.Loaded)
        {
            yield return null;
        }
        this.CollectionData = loader.Data;
        loader.Reset();
        if (this.CollectionData != null)
        {
            AS_EditorSetSprite.SetSprite(ReportLayer, "BG/Title", this.CollectionData, "Contact_us_title2");
            AS_EditorSetSprite.SetSprite(ReportLayer, "ButtonTc/ReportButton/ButtonGraphic/Text", this.CollectionData, "bu_contactus2"); 
            AS_EditorSetSprite.SetSprite(ReportLayer, "ButtonTc/ReportButton2/ButtonGraphic/Text", this.CollectionData, "bu_aboutacount");
            AS_EditorSetSprite.SetSprite(ReportLayer, "ButtonTc/CopyButton/ButtonGraphic/Text", this.CollectionData, "bu_copyid");
        }
        loader = AS_AssetsBundleCollectionDataClass.Load(ReportLayer, AS_Define.GetLocalizationPath() + "/UI/CommonTextSpriteCollection", true);
        while (!loader.Loaded)
        {
            yield return null;
        }
        if (loader.Data != null)
        {
            AS_EditorSetSprite.SetSprite(ReportLayer, "ButtonTc/CancelButton/ButtonGraphic/Text", loader.Data, "NO");
        }
        loader.Reset();
    }

    void OnDestroy()
    {
        instance = null;
    }

    public static void CreateUI()
    {
        if (instance == null)
        {
            GameObject prefab = Resources.Load("UIPrefabs/ReportDialogLayer", typeof(GameObject)) as GameObject;
            GameObject newGameObject = GameObject.Instantiate(prefab) as GameObject;
            newGameObject.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
            newGameObject.transform.localPosition = prefab.transform.localPosition;
            newGameObject.SetActive(false);
        }
    }

    public static void DestroyUI()
    {
        if (instance != null)
        {
            Destroy(instance.ReportLayer);
            instance = null;
        }
    }

	public void Show ()
    {
        this.ReportLayer.SetActive(true);
        string changeLineMag = StringCommand.LimitMultiLine(AS_RegulationTable.Instance.Regulation[4], 22);
        this.ReportLayer.transform.Find("Text").GetComponent<TextMesh>().text = changeLineMag;
        List<string> strsInfo = StringCommand.LimitMultiLineArray(AS_RegulationTable.Instance.Regulation[3], 23);
        tk2dUIScrollableArea scrollArea = this.ReportLayer.transform.Find("ScrollableArea").GetComponent<tk2dUIScrollableArea>();
        GameObject prefab = scrollArea.contentContainer.transform.Find("Dummy").gameObject;
        GameObject obj;
        Vector3 v3;
        v3 = new Vector3();
        for (int i = 0; i < strsInfo.Count; i++)
        {
            if (string.IsNullOrEmpty(strsInfo[i]))
                continue;
            obj = Instantiate(prefab) as GameObject;
            obj.transform.parent = prefab.transform.parent;
            obj.transform.localScale = prefab.transform.localScale;
            obj.SetActive(true);
            obj.transform.Find("Text").GetComponent<TextMesh>().text = strsInfo[i];
            v3 = prefab.transform.localPosition;
            v3.y -= 0.045f*(i+1);
            obj.transform.localPosition = v3;
        }
        scrollArea.ContentLength = Mathf.Abs(0.045f * (float)strsInfo.Count)+0.03f;
        this.ReportLayer.transform.localScale = new Vector3(0.2f, 0.2f, 1);
        AS_Localization localization = AS_ProjectSetting.Instance.localization;
        switch (localization)
        {
            case AS_Localization.Japanese:
                this.ReportLayer.transform.Find("ButtonJp").gameObject.SetActive(true);
                break;
            default:
                this.ReportLayer.transform.Find("ButtonTc").gameObject.SetActive(true);
                break;
        }

        StartCoroutine(ShowEffect());
    }

    private IEnumerator ShowEffect()
    {
        UIFadeInOut fade = this.ReportLayer.GetComponent<UIFadeInOut>();
        fade.ScaleEffect(0.2f, true);
        while (!fade.IsScaleEnd())
            yield return null;
    }

    private void ReportButton()
    {
        Application.OpenURL(ST.sys(547) + "?id=" + AS_GlobalData.Instance.playerData.UID);
    }

    private void ReportButton2()
    {
        Application.OpenURL(ST.sys(546) + "?id=" + AS_GlobalData.Instance.playerData.UID);
    }

    private void CopyButton()
    {
#if UNITY_EDITOR || !UNITY_ANDROID
#else
        // 取得unity提供的基本UI類別
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");

        // 取得 unity 執行的 Activity
        AndroidJavaObject activity = jc.GetStatic<AndroidJavaObject>("currentActivity");

        // 設定執行緒
        activity.Call("runOnUiThread", new AndroidJavaRunnable(() => {
            AndroidJavaObject cmb = activity.Call<AndroidJavaObject>("getSystemService", new object[] { "clipboard" });
            AndroidJavaClass clipDataClass = new AndroidJavaClass("android.content.ClipData");

            AndroidJavaObject clipData = clipDataClass.CallStatic<AndroidJavaObject>("newPlainText", "simple text", AS_GlobalData.Instance.playerData.UID.ToString());
            cmb.Call("setPrimaryClip", clipData);
        }));
#endif
        AS_MessageClass.ShowSys(713);
    }

    public void CloseButton()
    {
        this.ReportLayer.SetActive(false);
        DestroyUI();
    }
}
