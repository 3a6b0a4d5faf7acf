/*
 * Holds one purchase record in public serializable fields.
 */
using UnityEngine;

[System.Serializable]
public class AS_PurchaseLog
{
    public string id = "";
    public int timstamp = 0;
    public string receipt = "";
    public int received = 0;
    public int error = 0;
    public AS_PurchaseLog ()
    {
    }

    /// <summary>
    /// Sets every field back to the value its initializer gives, so a reset object matches a newly
    /// constructed one.
    /// </summary>
    public void Reset ()
    {
        id = "";
        timstamp = 0;
        receipt = "";
        received = 0;
        error = 0;
    }
}
