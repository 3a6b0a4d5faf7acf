using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Net.NetworkInformation;
using CodeStage.AntiCheat.ObscuredTypes;

#if SMART_APP
public class AS_ShopGoodsButtonClass : MonoBehaviour {
    public string GoodsID;
    public GameObject MainObject;
    public float AdditionalSize;
    public int maxBuy = 0;
    public int buyCount = 0;
    public string priceString = string.Empty;

    List<GameObject> DesList = new List<GameObject>();

    private void ButtonClick()
    {
        //if none or not buyout
        if (maxBuy == 0 || buyCount < maxBuy)
            MainObject.GetComponent<AS_ShopGoogleClass>().BuyButton(GoodsID, priceString);
    }

    public void SetInfo(AS_GoodsDefine data, bool inBonusTime, GameObject mainObject)
    {
        MainObject = mainObject;
        GoodsID = data.id;
        
        if (!string.IsNullOrEmpty(data.banner.name))
        {
            if (data.banner.endTime != data.banner.startTime)
            {
                DateTime Now = DateTime.Now - TimeSpan.FromSeconds((double)(AS_GlobalData.Instance.serverTSOffset));
                DateTime endTime;
                DateTime.TryParseExact(data.banner.endTime, "d-M-yyyy H:m:s", null, System.Globalization.DateTimeStyles.None, out endTime);
                if (endTime < Now)
                {
                    SetInfo(data, inBonusTime);
                    return;
                }

                DateTime startTime;
                DateTime.TryParseExact(data.banner.startTime, "d-M-yyyy H:m:s", null, System.Globalization.DateTimeStyles.None, out startTime);
                if (Now < startTime)
                {
                    SetInfo(data, inBonusTime);
                    return;
                }
            }
            SetInfo(data);
            return;
        }

        SetInfo(data, inBonusTime);
    }

    private void SetInfo(AS_GoodsDefine data, bool inBonusTime)
    {
        Transform tf = gameObject.transform.Find("ButtonGraphic");

        for (int i = 0; i < tf.childCount; ++i)
            tf.GetChild(i).gameObject.SetActive(true);

        tf.Find("Banner").gameObject.SetActive(false);
        tf.Find("Time").gameObject.SetActive(false);
        tf.Find("Count").gameObject.SetActive(false);
        tf.Find("Price2").gameObject.SetActive(false);

        if (string.IsNullOrEmpty(data.Name))
        {
            tf.Find("GoodsName").GetComponent<TextMesh>().text = string.Format(ST.sys(1011), data.count);
        }
        else
        {
            tf.Find("GoodsName").GetComponent<TextMesh>().text = data.Name;
        }

        bool ifUnibillAvailabel = false;
        priceString = string.Empty;
        PurchasableItem[] allItems = Unibiller.AllPurchasableItems;
        for (int i = 0; i < allItems.Length; i++)
        {
            if (data.id == allItems[i].Id)
            {
                priceString = allItems[i].localizedPriceString;
                ifUnibillAvailabel = true;
                break;
            }
        }

        if (ifUnibillAvailabel && priceString != string.Empty)
        {
            tf.Find("Price").GetComponent<TextMesh>().text = priceString;
        }
        else
        {
            switch (AS_ProjectSetting.Instance.localization)
            {
                case AS_Localization.HK:
                    priceString = "HKD$ " + data.price.ToString();
                    tf.Find("Price").GetComponent<TextMesh>().text = priceString;
                    break;
                case AS_Localization.JP:
                    priceString = "￥ " + data.price.ToString();
                    tf.Find("Price").GetComponent<TextMesh>().text = priceString;
                    break;
                case AS_Localization.TW:
                    priceString = "HKD$ " + data.price.ToString();
                    tf.Find("Price").GetComponent<TextMesh>().text = priceString;
                    break;
            }
        }


        maxBuy = data.maxBuy;
        buyCount = 0;

        if (maxBuy != 0)
        {
            string GoodsID = data.id;
            GoodsID = GoodsID.Split('.')[GoodsID.Split('.').Length - 1];
            AS_GlobalData.Instance.shopBuyCount.TryGetValue(GoodsID, out buyCount);

            data.BonusDes = ST.sys(1035) + " " + (maxBuy - buyCount).ToString() + "/" + maxBuy.ToString();

            if (data.resetCounterWeekly || data.resetCounterDoubleWeekly)
            {
                int tmpTime = 0;
                AS_GlobalData.Instance.shopBuyResetTime.TryGetValue(GoodsID, out tmpTime);

                if (tmpTime != 0)
                {
                    DateTime zeroDateTime = new DateTime(1970, 1, 1, 0, 0, 0);
                    DateTime finalD = zeroDateTime.AddSeconds(tmpTime);
                    data.BonusDes = data.BonusDes + "\n" + ST.sys(1036) + " " + string.Format("{0:yyyy-MM-dd}", finalD);
                }
            }
            inBonusTime = true;
        }

        AdditionalSize = 0;

        if (inBonusTime && !string.IsNullOrEmpty(data.BonusDes))
        {
            tf.Find("BounsIcon").gameObject.SetActive(false);

            List<string> stringArray = StringCommand.LimitMultiLineArray(data.BonusDes, 18);
            GameObject DesObj = tf.Find("BounsDes").gameObject;
            DesObj.SetActive(false);

            for (int i = 0; i < stringArray.Count; ++i)
            {
                GameObject tmp;
                if (i < DesList.Count)
                {
                    tmp = DesList[i];
                }
                else
                {
                    tmp = Instantiate(DesObj);
                    DesList.Add(tmp);
                }

                tmp.SetActive(true);
                tmp.GetComponent<TextMesh>().text = stringArray[i];
                tmp.transform.parent = DesObj.transform.parent;
                tmp.transform.localScale = DesObj.transform.localScale;

                Vector3 vec3 = DesObj.transform.localPosition;
                vec3.y -= (i * 50f);
                tmp.transform.localPosition = vec3;
            }

            AdditionalSize = (stringArray.Count - 1) * 50f;

            tk2dSlicedSprite slpt = tf.Find("BounsBG").GetComponent<tk2dSlicedSprite>();
            Vector2 _v = slpt.dimensions;
            _v.y = 70f + AdditionalSize;
            slpt.dimensions = _v;
            if (stringArray.Count > 1)
                slpt.borderTop = slpt.borderBottom = slpt.borderLeft;

            slpt = tf.Find("BG").GetComponent<tk2dSlicedSprite>();
            _v = slpt.dimensions;
            _v.y = 175f + AdditionalSize;
            slpt.dimensions = _v;
            if (stringArray.Count > 1)
                slpt.borderTop = slpt.borderBottom = slpt.borderLeft;
            
            slpt = tf.Find("BG2").GetComponent<tk2dSlicedSprite>();
            slpt.dimensions = _v;
            if (stringArray.Count > 1)
                slpt.borderTop = slpt.borderBottom = slpt.borderLeft;

            BoxCollider boxCollider = gameObject.GetComponent<BoxCollider>();
            Vector3 vv3 = boxCollider.size;
            vv3.y = _v.y;
            boxCollider.size = vv3;

            vv3 = boxCollider.center;
            vv3.y = _v.y * -0.5f;
            boxCollider.center = vv3;
            
        }
        else
        {
            tf.Find("BounsIcon").gameObject.SetActive(false);
            tf.Find("BounsBG").gameObject.SetActive(false);
        }

        switch (data.type)
        {
            case 1:
                tf.Find("GoodsIcon").GetComponent<tk2dSprite>().SetSprite("magicstone");
                break;
            case 2:
                tf.Find("GoodsIcon").GetComponent<tk2dSprite>().SetSprite("Present");
                break;
            default:
                tf.Find("GoodsIcon").GetComponent<tk2dSprite>().SetSprite("magicstone");
                break;
        }

        tf.Find("BG").gameObject.SetActive(!data.special);
        tf.Find("BG2").gameObject.SetActive(data.special);
    }

    private void SetInfo(AS_GoodsDefine data)
    {
        Transform tf = gameObject.transform.Find("ButtonGraphic");

        for (int i = 0; i < tf.childCount; ++i)
            tf.GetChild(i).gameObject.SetActive(false);
        
        tf.Find("Banner").gameObject.SetActive(true);
        tf.Find("Price").gameObject.SetActive(false);
        tf.Find("Price2").gameObject.SetActive(true);

        bool ifUnibillAvailabel = false;
        priceString = string.Empty;
        PurchasableItem[] allItems = Unibiller.AllPurchasableItems;
        for (int i = 0; i < allItems.Length; i++)
        {
            if (data.id == allItems[i].Id)
            {
                priceString = allItems[i].localizedPriceString;
                ifUnibillAvailabel = true;
                break;
            }
        }
        
        if (ifUnibillAvailabel && priceString != string.Empty)
        {
            tf.Find("Price2").GetComponent<TextMesh>().text = priceString;
        }
        else
        {
            switch (AS_ProjectSetting.Instance.localization)
            {
                case AS_Localization.HK:
                    priceString = "HKD$ " + data.price.ToString();
                    tf.Find("Price2").GetComponent<TextMesh>().text = priceString;
                    break;
                case AS_Localization.JP:
                    priceString = "￥ " + data.price.ToString();
                    tf.Find("Price2").GetComponent<TextMesh>().text = priceString;
                    break;
                default:
                    priceString = "HKD$ " + data.price.ToString();
                    tf.Find("Price2").GetComponent<TextMesh>().text = priceString;
                    break;
            }
        }


        maxBuy = data.maxBuy;
        buyCount = 0;

        if (maxBuy != 0)
        {
            string GoodsID = data.id;
            GoodsID = GoodsID.Split('.')[GoodsID.Split('.').Length - 1];
            AS_GlobalData.Instance.shopBuyCount.TryGetValue(GoodsID, out buyCount);
            tf.Find("Count").GetComponent<tk2dTextMesh>().text = (maxBuy - buyCount).ToString();

            tf.Find("Count").gameObject.SetActive(true);

            if (data.resetCounterWeekly || data.resetCounterDoubleWeekly)
            {
                int tmpTime = 0;
                AS_GlobalData.Instance.shopBuyResetTime.TryGetValue(GoodsID, out tmpTime);

                if (tmpTime != 0)
                {
                    tf.Find("Time").gameObject.SetActive(true);

                    StartCoroutine(valiTime(tmpTime));
                }
            }
        }

        StartCoroutine(LoadBanner(data));

        AdditionalSize = 100f;
    }

    IEnumerator LoadBanner (AS_GoodsDefine data)
    {
        if (MainObject != null)
        {
            Transform tf = gameObject.transform.Find("ButtonGraphic");
            MeshRenderer MeshBanner = tf.Find("Banner").GetComponent<MeshRenderer>();

            MeshBanner.GetComponent<Renderer>().enabled = false;

            AS_ShopGoogleClass cl = MainObject.GetComponent<AS_ShopGoogleClass>();

            while (!cl.Loaded)
            {
                yield return null;
            }
            
            string url = Application.persistentDataPath + "/Image/";

            if (Application.platform == RuntimePlatform.OSXEditor ||
                Application.platform == RuntimePlatform.WindowsEditor)
                url = "file:///" + url + data.banner.name;
            else
                url = "file://" + url + data.banner.name;

            WWW www = new WWW(url);

            float elapsedTime = 0.0f;

            while (!www.isDone)
            {
                elapsedTime += Time.deltaTime;
                
                if (elapsedTime > AS_Define.DEFAULT_READ_TIMEOUT)
                    break;
                
                yield return null;
            }
            
            if (www.isDone == false || !string.IsNullOrEmpty(www.error))
            {
                AS_Log.Log("Error or time out : " + www.error);
                yield break;
            }

            if (www.texture == null)
                yield break;

            MeshBanner.material.mainTexture = www.texture;

            if (MeshBanner.material.mainTexture.width < 32)
            {
                MeshBanner.gameObject.SetActive(false);
                yield break;
            }

            MeshBanner.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");

            float yScale = 950f * MeshBanner.material.mainTexture.height / MeshBanner.material.mainTexture.width;

            MeshBanner.transform.localScale = new Vector3(950f, yScale, 1.0f);

            MeshBanner.GetComponent<Renderer>().enabled = true;

            Vector3 _v = MeshBanner.transform.localPosition;
            _v.y = yScale * -0.5f - 12f;
            MeshBanner.transform.localPosition = _v;

            yScale += 50f;

            BoxCollider boxCollider = gameObject.GetComponent<BoxCollider>();
            _v = boxCollider.size;
            _v.y = yScale;
            boxCollider.size = _v;

            _v = boxCollider.center;
            _v.y = yScale * -0.5f - 12f;
            boxCollider.center = _v;

            tk2dSlicedSprite slpt = tf.Find("BG").GetComponent<tk2dSlicedSprite>();
            _v = slpt.dimensions;
            _v.y = 24f + yScale;
            slpt.dimensions = _v;
            slpt.gameObject.SetActive(true);
        }
    }

    public Texture GetBanner ()
    {
        return transform.Find("ButtonGraphic/Banner").GetComponent<MeshRenderer>().material.mainTexture;
    }

    IEnumerator valiTime (int count)
    {
        DateTime zeroDateTime = new DateTime(1970, 1, 1, 0, 0, 0);
        DateTime finalD = zeroDateTime.AddSeconds(count);
        Transform tf = transform.Find("ButtonGraphic/Time");
        tk2dTextMesh fTexture = tf.GetComponent<tk2dTextMesh>();

        GameObject goD = tf.Find("TimeD").gameObject;
        GameObject goH = tf.Find("TimeH").gameObject;
        GameObject goM = tf.Find("TimeM").gameObject;

        while (true)
        {
            DateTime Now = DateTime.Now - TimeSpan.FromSeconds((double)(AS_GlobalData.Instance.serverTSOffset));

            if (finalD > Now)
            {
                TimeSpan tp = finalD - Now;
                goD.SetActive(false);
                goH.SetActive(false);
                goM.SetActive(false);

                if ((int)tp.TotalDays > 0)
                {
                    fTexture.text = ((int)tp.TotalDays).ToString();
                    goD.SetActive(true);
                }
                else if ((int)tp.TotalHours > 0)
                {
                    fTexture.text = ((int)tp.TotalHours).ToString();
                    goH.SetActive(true);
                }
                else if ((int)tp.TotalMinutes > 0)
                {
                    fTexture.text = ((int)tp.TotalMinutes).ToString();
                    goM.SetActive(true);
                }
                else if ((int)tp.TotalSeconds > 0)
                {
                    fTexture.text = "0";
                    goM.SetActive(true);
                }
            }

            yield return new WaitForSeconds(1);
        }
    }
}
#endif
