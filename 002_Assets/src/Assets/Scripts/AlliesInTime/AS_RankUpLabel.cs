/*
 * Floats a label upward and fades it in and out. Show resets it to local y 30 with transparent
 * child sprites. Update then moves it up 40 units per second for two seconds and finally
 * deactivates it.
 */
using UnityEngine;

public class AS_RankUpLabel : MonoBehaviour {
	#region SerializeField
	#endregion

	#region Field
	private const float MAX_TIME = 2.0f;
	private const float MOVE_DIST = 40f;
	private float curTime = 0.0f;
	#endregion 


	#region Drive
	// Use this for initialization
	void Start () {
	}
	// Update is called once per frame
	void Update () {
        if( curTime < MAX_TIME ){
            curTime += Time.deltaTime;
            
            gameObject.transform.localPosition += new Vector3( 0f, Time.deltaTime * MOVE_DIST, 0f );
            tk2dBaseSprite[] spList = gameObject.GetComponentsInChildren<tk2dBaseSprite>();
            foreach( tk2dBaseSprite sp in spList ){
                // Alpha follows sin(pi*t/2): 0 at t=0, a peak of 1 at t=1, and back to 0 at t=2.
                sp.color = new Color( 1f, 1f, 1f, Mathf.Sin( Mathf.PI * curTime / 2f ) );
            }
        }else{
            gameObject.SetActive( false );
        }
	}
	#endregion

	#region Function
    public void Show() {
        gameObject.transform.localPosition = new Vector3( 0f, 30f, 0f );
        tk2dBaseSprite[] spList = gameObject.GetComponentsInChildren<tk2dBaseSprite>();
        foreach( tk2dBaseSprite sp in spList ){
            sp.color = new Color( 1f, 1f, 1f, 0f );
        }
        curTime = 0f;
    }
	#endregion
}
