using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.JSON;

public class AS_EntertainBannerTable : MonoBehaviour
{
    private const string FILENAME = "/Data/AS_EntertainBannerDefine.json";

    public bool loaded          = false;
    public bool notExist        = false;

    public static AS_EntertainBannerTable instance = null;

    //--------------------------------------------
    void Awake ()
    {
        if(instance == null) {
            instance = this;
            DontDestroyOnLoad(gameObject);
            LoadData();
        } else {
            Destroy(gameObject);
        }
    }


    public List<AS_BannerDefine> BannerList = new List<AS_BannerDefine>();
    //--------------------------------------------
    // データベースロード
    public void LoadData() {
        // Flags are cleared before the coroutine starts, so code polling loaded waits for this
        // load rather than seeing the previous result.
        loaded = false;
        notExist = false;
        StartCoroutine(GetJSONUpdate());
    }

    private IEnumerator GetJSONUpdate() {

        string url = Application.persistentDataPath + FILENAME;
        // Only the Windows editor takes the direct file path; the macOS editor and devices go
        // through WWW below.
        if(Application.platform == RuntimePlatform.WindowsEditor) {
            // Yields one frame, so the read happens after LoadData has returned.
            yield return 1;
            System.IO.StreamReader file = null;
            // A missing file sets both loaded and notExist, so waiters stop and can tell that
            // there is no data.
            if(!System.IO.File.Exists(url)) {
                loaded = true;
                notExist = true;
                yield break;
            }
            try {
                file = System.IO.File.OpenText (url);
            } catch(Exception e) {
                AS_Log.Error("ERROR: Data parsing error. File:" + url);
                AS_Log.Error("Exception:" + e.ToString());
                notExist = true;
                yield break;
            }
            string stuff = file.ReadToEnd();
            file.Close();
            file.Dispose();
            // If parsing throws, the error is only logged and notExist stays false, yet loaded is
            // still set at the end.
            try {
                JSONObject jData = JSONObject.Parse(stuff);
                if(jData != null) {
                    ParseBannerJSONObject(jData);
                } else {
                    notExist = true;
                    AS_Log.Error("ERROR: Fail to parse JSON file:" + url);
                }
            } catch(Exception e) {
                AS_Log.Error("ERROR: Data parsing error. File:" + FILENAME);
                AS_Log.Error("Exception:" + e.ToString());
            }
        } else {
            url = "file://" + url;
            WWW www = new WWW(url);
            float time = 0;
            // deltaTime is added once per frame while waiting, so the read gives up after about
            // DEFAULT_READ_TIMEOUT seconds of game time.
            while (!www.isDone) {
                time += Time.deltaTime;
                if(time > AS_Define.DEFAULT_READ_TIMEOUT) break;
                yield return null;
            }
            // A timed-out or failed request counts as no data: loaded and notExist are both set
            // true.
            if(!www.isDone || !string.IsNullOrEmpty(www.error)) {
                notExist = true;
                loaded = true;
                yield break;
            }
            string stuff = www.text;
            try {
                JSONObject jData = JSONObject.Parse(stuff);
                if(jData != null) {
                    ParseBannerJSONObject(jData);
                } else {
                    notExist = true;
                    AS_Log.Error("ERROR: Fail to parse JSON file:" + url);
                }
            } catch(Exception e) {
                AS_Log.Error("ERROR: Data parsing error. File:" + FILENAME);
                AS_Log.Error("Exception:" + e.ToString());
            }
        }
        loaded = true;
    }

    // バナー用
    public void ParseBannerJSONObject(JSONObject JObj) {

        // Only the "Banner" key of the root object is read.
        JSONValue banner = JObj.GetValue("Banner");

        // Cleared first, so a reload replaces the earlier entries instead of appending to them.
        BannerList.Clear();

        // If "Banner" is not an array, the list is left empty.
        if(banner.Type == JSONValueType.Array) {
            foreach (JSONValue val in banner.Array) {
                AS_BannerDefine elm = new AS_BannerDefine();
                // Keys are matched case-insensitively, and unrecognized keys are ignored.
                foreach (KeyValuePair<string, JSONValue> info in val.Obj) {
                    if(string.Compare(info.Key, "type", true) == 0) {
                        // The JSON number is truncated to int before the enum cast; for example,
                        // 2.7 becomes type 2.
                        elm.Type = (AS_BannerDefine.BANNER_TYPE)(int)info.Value.Number;
                    } else
                    if(string.Compare(info.Key, "title", true) == 0) {
                        elm.title = info.Value.Str;
                    } else
                    if(string.Compare(info.Key, "name", true) == 0) {
                        elm.name = info.Value.Str;
                    } else
                    if(string.Compare(info.Key, "nameEN", true) == 0) {
                        // The localized name overrides name only for the matching language, and
                        // whichever of these name keys is processed later wins.
                        if(AS_ProjectSetting.Instance.localization == AS_Localization.English) elm.name = info.Value.Str;
                    } else
                    if(string.Compare(info.Key, "nameJP", true) == 0) {
                        if(AS_ProjectSetting.Instance.localization == AS_Localization.Japanese) elm.name = info.Value.Str;
                    } else
                    if(string.Compare(info.Key, "value", true) == 0) {
                        // A numeric value gives value = n and valueStr = ""; a string gives value
                        // = 0 and valueStr = the text; any other type gives 0 and "".
                        elm.value = info.Value.Type == JSONValueType.Number ? (int)info.Value.Number : 0;
                        elm.valueStr = info.Value.Type == JSONValueType.String ? info.Value.Str : "";
                    } else
                    if(string.Compare(info.Key, "startTime", true) == 0) {
                        elm.startTime = info.Value.Str;
                    } else
                    if(string.Compare(info.Key, "endTime", true) == 0) {
                        elm.endTime = info.Value.Str;
                    }
                }
                // Every array element is added, even one with no recognized keys, which keeps its
                // default fields.
                BannerList.Add(elm);
            }
        }

    }
}
