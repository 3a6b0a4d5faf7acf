/*
 * Popup that lists characters with a bonus percentage in a scrollable five-column grid. Show
 * stores the close callback, plays a scale-in effect, and on its first call only sets the title
 * texts and starts coShow. coShow waits for the scale effect, clones a template row for each entry
 * and sizes the scroll area. Each icon loads on its own through WaitLoadIcon. CloseButton runs the
 * callback and hides the popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AS_PointEventCharClass : MonoBehaviour
{
    #region 方法
    Action Callback;
    bool loaded = false;
    bool isPointEvent = false;
    public void Show(Dictionary<int, float> data, bool pointEvent, Action callback)
    {
        Callback = callback;
        gameObject.SetActive(true);
        gameObject.GetComponent<UIFadeInOut>().ScaleEffect(0.2f);
        isPointEvent = pointEvent;
        // Rows are built only on the first call, so later calls keep the grid from the first
        // call's data.
        if (loaded)
            return;
        loaded = true;

        TextMesh text = transform.Find("BG/Text").GetComponent<TextMesh>();
        string msg = ST.sys(1034);

        // The same message goes into four shadow copies and the main text.
        transform.Find("BG/TextShd4").GetComponent<TextMesh>().text = msg;
        transform.Find("BG/TextShd3").GetComponent<TextMesh>().text = msg;
        transform.Find("BG/TextShd2").GetComponent<TextMesh>().text = msg;
        transform.Find("BG/TextShd1").GetComponent<TextMesh>().text = msg;
        text.text = msg;

        StartCoroutine(coShow(data));
    }

    IEnumerator coShow(Dictionary<int, float> data)
    {
        UIFadeInOut fade = gameObject.GetComponent<UIFadeInOut>();
        // Grid building waits until the opening scale effect has finished.
        while (!fade.IsScaleEnd())
            yield return null;

        GameObject dummyObj = gameObject.transform.Find("ScrollableArea/Content/Dummy").gameObject;
        int count = 0;
        foreach (KeyValuePair<int, float> pair in data)
        {
            GameObject dummy = Instantiate(dummyObj) as GameObject;
            dummy.transform.parent = dummyObj.transform.parent;
            dummy.transform.localScale = dummyObj.transform.localScale;
            // Cells are 0.17 units apart, with count % 5 as the column and count / 5 as the row.
            // Entry 7 lands in column 2, row 1, at offset (0.34, -0.17).
            dummy.transform.localPosition = dummyObj.transform.localPosition + new Vector3(0.17f * (count % 5), -0.17f * (count / 5), 0.0f);
            dummy.SetActive(true);
            dummy.transform.Find("Icon").GetComponent<AS_EvolveInfoButtonClass>().charID = pair.Key;

            // Point-event values are fractions shown with up to one decimal, so 0.125 gives
            // "+12.5%". Other values are already percentages and are truncated, so 12.9 gives
            // "+12%".
            if (isPointEvent)
                dummy.transform.Find("Icon/ButtonGraphic/Buf").GetComponent<tk2dTextMesh>().text = string.Format("+{0:0.#}%", pair.Value * 100);
            else
                dummy.transform.Find("Icon/ButtonGraphic/Buf").GetComponent<tk2dTextMesh>().text = string.Format("+{0}%", (int)pair.Value);

            AS_CharacterDefine def = AS_CharacterTable.Instance.GetCharDefine(pair.Key);
            dummy.transform.Find("Icon/ButtonGraphic/Element").GetComponent<tk2dSprite>().SetSprite(AS_Define.ParseElement(def.element1, def.spCard));
            StartCoroutine(WaitLoadIcon(dummy.transform.Find("Icon/ButtonGraphic/Icon").GetComponent<MeshRenderer>(), pair.Key));
            count++;
        }

        tk2dUIScrollableArea ScrollableArea = gameObject.transform.Find("ScrollableArea").GetComponent<tk2dUIScrollableArea>();
        // The length is 0.17 for each row started plus 0.05 padding. 7 entries give 0.17 * 2 +
        // 0.05 = 0.39, and no entries give 0.1.
        ScrollableArea.ContentLength = ((count > 0) ? Mathf.Abs(-0.17f * (count / 5 + 1)) : 0.05f) + ( 0.05f);
    }

    IEnumerator WaitLoadIcon(MeshRenderer mesh, int charID)
    {
        mesh.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
        AssetsBundleObj abObj = AS_AssetsBundleManageClass.instance.LoadIconResolvingAlias(charID, false);
        while (!abObj.Loaded)
            yield return null;

        mesh.material.mainTexture = abObj.texture;
        // The renderer stays hidden if the bundle finished loading without a texture.
        mesh.GetComponent<Renderer>().enabled = abObj.texture != null;
    }

    public void CloseButton()
    {
        // The callback may be null, and it runs before the popup is deactivated.
        if (Callback != null)
            Callback();
        gameObject.SetActive(false);
    }
    #endregion
}
