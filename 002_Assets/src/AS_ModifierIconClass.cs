/*
 * Cycles a sprite icon through the states whose bits are set in a 64-bit mask, showing the sprite
 * that AS_Modifier.spriteName gives for the current state. SetState stores the mask and jumps to
 * the next set bit. Update does nothing while the mask is zero; otherwise, while the shared static
 * curTime is zero, it advances to the next set bit every frame.
 */
using UnityEngine;

public class AS_ModifierIconClass : MonoBehaviour {

    public static readonly float STATE_TIME = 1.8f;
    public static float curTime = 0;

    public ulong stateFlag = 0;
    public int curState = 0;

    public tk2dBaseSprite iconSprite;

    void Start ( ) {
        iconSprite = gameObject.GetComponent<tk2dBaseSprite> ( );
    }

    void Update ( ) {
        if ( stateFlag == 0 )
            return;

        if ( curTime == 0 )
            FindNextState ( );

        float transparence = 1;

        iconSprite.color = new Color ( 1, 1, 1, transparence );
    }

    public void Reset ( ) {
        stateFlag = 0;
        GetComponent<Renderer> ( ).enabled = false;
    }

    public void SetState ( ulong state ) {
        stateFlag = state;
        FindNextState ( );
    }

    void FindNextState ( ) {
        int iStart = curState;
        bool bStop = false;
        do {
            bStop = NextState ( );
        } while ( bStop == false && curState != iStart );
    }

    bool NextState ( ) {
        curState++;
        if ( curState >= AS_Modifier.MAX_STATE )
            curState = 0;

        // Bit n marks state n: with stateFlag 0b1010 and curState 1, the search skips state 2 and
        // stops at state 3.
        if ( ( ( 1UL << curState ) & stateFlag ) != 0 ) {
            iconSprite.SetSprite ( AS_Modifier.spriteName[curState] );
            GetComponent<Renderer> ( ).enabled = true;
            return true;
        } else {
            GetComponent<Renderer> ( ).enabled = false;
        }
        return false;
    }
}
