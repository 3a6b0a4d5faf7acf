/*
 * Pops up a "current/max" section label. ShowSection writes the text, resets the timer and starts
 * at zero scale. Update then grows the panel, shrinks it and finally deactivates it.
 */
using UnityEngine;

public class AS_SectionPanel : MonoBehaviour {
    private const float APPEAR_TIME = 0.2f;
    private const float MAX_TIME = 1.2f;
    private const float MAX_SCALE = 1.2f;

    private float DISAPPEAR_START_TIME;

    public tk2dTextMesh sectionText;
    public tk2dTextMesh sectionTextShadow;

    private float curTime;
    private float scaleY;
    
    void Awake()
    {
        this.DISAPPEAR_START_TIME = 1.0f;
    }

	// Use this for initialization
	void Start () {
	    
	}

    void Update()
    {
        curTime += Time.deltaTime;

        if (curTime < this.DISAPPEAR_START_TIME)
        {
            // The scale grows over APPEAR_TIME: 0.5 at 0.1 s and 1.0 at 0.2 s. It is capped at 1.2
            // from 0.24 s until 1.0 s.
            scaleY = curTime / APPEAR_TIME;
            if (scaleY > MAX_SCALE)
            {
                scaleY = MAX_SCALE;
            }
            gameObject.transform.localScale = new Vector3(scaleY, scaleY, 1.0f);
        }
        else if (curTime < MAX_TIME)
        {
            // At 1.0 s this gives (1.2 - 1.0) / 0.2 = 1.0, so the scale steps down from 1.2. It
            // reaches 0.5 at 1.1 s and 0 at 1.2 s, and the clamp stops it going negative.
            scaleY = (MAX_SCALE - curTime) / APPEAR_TIME;
            if (scaleY < 0)
            {
                scaleY = 0.0f;
            }
            gameObject.transform.localScale = new Vector3(scaleY, scaleY, 1.0f);
        }
        else
        {
            // Once inactive, Update stops running until ShowSection activates the panel again.
            gameObject.SetActive(false);
        }
    }

    public void ShowSection(int curSection, int maxSection)
    {
        // Resetting the timer lets a repeated call restart the animation.
        curTime = 0;

        string mag = string.Empty + curSection + "/" + maxSection;
        sectionText.text = mag;
        sectionText.Commit();
        sectionTextShadow.text = mag;
        sectionTextShadow.Commit();
        gameObject.transform.localScale = new Vector3(0.0f,0.0f,1.0f);
        gameObject.SetActive(true);
    }
}
