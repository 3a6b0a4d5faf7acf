/*
 * Holds the staff table as raw text in Stuff, with CRLF line breaks turned into LF. Instance
 * returns the existing component, or creates a "StaffTable" object if none exists. Awake keeps the
 * first instance across scene loads and destroys any duplicate. Start calls LoadData, which clears
 * loaded and runs WaitDataAndStart. That coroutine starts GetJSONUpdate and polls until loaded is
 * set. Loading prefers a text asset in Resources and falls back to a data file in streaming
 * assets, read directly in the editors and through WWW on devices.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.JSON;

public class AS_StaffTable : MonoBehaviour {

    private readonly string NAME = "AS_StaffDefine.dat";        // データベース名
    private readonly string NAME2 = "AS_StaffDefine";        // データベース名

    public bool loaded = false;         // ロード完了

    public string Stuff;	// スタッフテーブル

    private static AS_StaffTable instance;
    public static AS_StaffTable Instance {
        get {
            if(instance == null) {
                // A component already in the scene is reused before a new object is created.
                instance = (AS_StaffTable)FindObjectOfType(typeof(AS_StaffTable));
                if(instance == null) {
                    GameObject obj = new GameObject();
                    obj.name = "StaffTable";
                    instance = (AS_StaffTable)obj.AddComponent(typeof(AS_StaffTable));
                }
            }
            return instance;
        }
    }

    /// <summary>
    /// Awake this instance.
    /// </summary>
    void Awake() {
        // A second instance, whether created by Instance or placed in a scene, removes its own
        // GameObject.
        if(instance != null && instance != this) {
            Destroy(gameObject);
            return;
        } else {
            DontDestroyOnLoad(gameObject);
            instance = this;
            Init();
        }
    }

    void Start() {
        LoadData();
    }

    public void Reset() {
        loaded = false;
    }

    public void Reload() {
        Reset();
        System.GC.Collect();
        LoadData();
    }

    /// <summary>
    /// 初期化.
    /// </summary>
    public void Init() {
    }

    /// <summary>
    /// スタッフデータをロードします。ロードが完了したら、Stuffに格納されます.
    /// </summary>
    private IEnumerator GetJSONUpdate() {
        // エディタ用
        float time = 0;
        // If the Resources asset exists, it is used and loaded is set at once, without waiting a
        // frame.
        TextAsset txt_res = (TextAsset)Resources.Load("GameData/"+NAME2);
        if (txt_res != null) {
            // Line breaks are normalized, so Stuff uses "\n" whether the source was saved with
            // Windows or Unix endings.
            Stuff = txt_res.text.Replace("\r\n", "\n");
            loaded = true;
        }
        // 実機用
        else {
            string url = Application.streamingAssetsPath + "/Data/" + NAME;
            // Both editors read the streaming assets file directly, one frame after the coroutine
            // starts.
            if(Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor) {
                yield return 1;
                System.IO.StreamReader file = null;
                try {
                    file = System.IO.File.OpenText (url);
                } catch(Exception e) {
                    AS_Log.Error("ERROR: Data parsing error. File:" + NAME);
                    AS_Log.Error("Exception:" + e.ToString());
                    yield break;
                }
                Stuff = file.ReadToEnd().Replace("\r\n", "\n");
                file.Close();
                file.Dispose();
            } else {
                if(Application.platform != RuntimePlatform.Android) {
                    url = "file://" + url;
                }
                WWW www = new WWW(url);
                while (!www.isDone) {
                    time += Time.deltaTime;
                    // Time accumulates per frame, and the wait stops once it exceeds
                    // DEFAULT_READ_TIMEOUT seconds.
                    if(time > AS_Define.DEFAULT_READ_TIMEOUT) break;
                    yield return null;
                }
                if(!www.isDone || !string.IsNullOrEmpty(www.error)) {
                    AS_Log.Log("Error or time out : " + www.error);
                    yield break;
                }
                // Empty text keeps the previous Stuff, but loaded is still set below.
                if(!string.IsNullOrEmpty(www.text)) Stuff = www.text.Replace("\r\n", "\n");
            }
            loaded = true;
        }
    }

    /// <summary>
    /// データのダウンロードが完了するまで待ってその後処理を進める.
    /// </summary>
    IEnumerator WaitDataAndStart() {
        // データ読み込み待ち
        StartCoroutine("GetJSONUpdate");
        // Polls the singleton's flag once per frame; this is the same object whenever this
        // component is the instance.
        while(!AS_StaffTable.Instance.loaded) {
            yield return null;
        }
    }

    public void LoadData() {
        loaded = false;
        StartCoroutine("WaitDataAndStart");
    }

}
