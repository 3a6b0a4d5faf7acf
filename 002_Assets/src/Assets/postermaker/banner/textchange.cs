using UnityEngine;

public class textchange : MonoBehaviour {

    public tk2dTextMesh t;
    public tk2dTextMesh self;
    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        self.text = t.text;
	}
}
