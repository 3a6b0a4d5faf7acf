/*
 * Stores the project-wide build language, the current language and the server choice on one
 * component that persists across scene loads. The static accessor finds or creates it on first
 * use, and Awake keeps the first instance while destroying any later duplicate.
 */
using UnityEngine;

public class AS_ProjectSetting : MonoBehaviour
{
    private static AS_ProjectSetting instance = null;
    public static AS_ProjectSetting Instance
    {
        get
        {
            if (instance == null)
            {
                // The scene is searched only while no instance is cached, so later reads return
                // the cached component directly.
                instance = GameObject.FindObjectOfType(typeof(AS_ProjectSetting)) as AS_ProjectSetting;
                // If it is still null, create a new instance
                if (instance == null)
                {
                    GameObject obj = new GameObject();
                    obj.name = "ProjectSetting";
                    instance = obj.AddComponent(typeof(AS_ProjectSetting)) as AS_ProjectSetting;
                    // A scene object named "Data" must exist at this point, because the new object
                    // is parented under it.
                    obj.transform.parent = GameObject.Find("Data").transform;
                }
            }
            return instance;
        }
    }

    void Awake()
    {
        // A second copy loaded with a new scene destroys its own object, leaving the first
        // instance in place.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);
        instance = this;
    }

    // 打包時選擇語言
    public AS_Localization buildLocalization = AS_Localization.TraditionalChinese;
    // 現在設定
    public AS_Localization localization = AS_Localization.TraditionalChinese;
    // 目前的伺服器設定
    public AS_ServerType server = AS_ServerType.TestServer;
}
