/*
 * Logs timing checkpoints for a named section as warnings: construction logs ENTER, each TakeTime
 * logs the seconds since the previous checkpoint, and Exit logs the last interval plus the total
 * since construction.
 */
using UnityEngine;

public class AS_Tracer
{
    string text = "";
    float startTime = 0.0f;
    float takeTime = 0.0f;

    public AS_Tracer(string _text)
    {
        text = _text;
        startTime = Time.realtimeSinceStartup;
        takeTime = Time.realtimeSinceStartup;

        AS_Log.Warning("[TRACE] " + text + " - ENTER");
    }

    public void TakeTime(string notes)
    {
        float now = Time.realtimeSinceStartup;
        AS_Log.Warning("[TRACE] " + text + " - [" + notes + "] (" + (now - takeTime).ToString("0.000") + ")");
        takeTime = now;
    }

    public void Exit()
    {
        float now = Time.realtimeSinceStartup;
        // Exit does not move takeTime; e.g. created at 10.0 with TakeTime at 10.25 (0.250), Exit
        // at 11.0 logs 0.750 and Total 1.000.
        AS_Log.Warning("[TRACE] " + text + " - EXIT (" + (now - takeTime).ToString("0.000") + ") Total (" + (now - startTime).ToString("0.000") + ")");
    }
}
