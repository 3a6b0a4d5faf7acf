/*
 * Each click alternates this object's own label between two texts and sends changeno to e; no
 * tracks which text is shown.
 */
using UnityEngine;

[RequireComponent (typeof(BoxCollider))]

public class mouseclick3banner : MonoBehaviour {

    public GameObject e;
    public TextMesh self;
    public bool no = true;

    void OnMouseDown () {
        if (no == true) {
            no = false;
            self.text = "遊珠";
            e.SendMessage ("changeno");
        } else {
            no = true;
            self.text = "一般";
            e.SendMessage ("changeno");
        }
    }

    // Update is called once per frame
    void Update () {
    }
}
