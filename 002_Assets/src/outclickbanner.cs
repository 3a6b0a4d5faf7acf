/*
 * On click, copies the RenderTexture rt into a Texture2D and writes it as a PNG under the
 * project's postermaker/Output folder, named by id.isen.
 */
using UnityEngine;
using System.IO;

[RequireComponent (typeof(BoxCollider))]
public class outclickbanner : MonoBehaviour {

    public RenderTexture rt;
    public mouseclick2banner id;

    void OnMouseDown () {

        // ReadPixels reads from RenderTexture.active, so rt is made active for the copy and the
        // previous target is restored afterwards.
        RenderTexture currentActiveRT = RenderTexture.active;
        Texture2D tex = new Texture2D (rt.width, rt.height);
        RenderTexture.active = rt;
        tex.ReadPixels (new Rect (0, 0, rt.width, rt.height), 0, 0);
        tex.Apply ();
        if (!id.isen) {
            System.IO.File.WriteAllBytes (Application.dataPath + "/postermaker/Output/banner.png", tex.EncodeToPNG ());
        }
        if (id.isen) {
            System.IO.File.WriteAllBytes (Application.dataPath + "/postermaker/Output/banner_en.png", tex.EncodeToPNG ());
        }
        RenderTexture.active = currentActiveRT;
    }

    // Update is called once per frame
    void Update () {
    }
}
