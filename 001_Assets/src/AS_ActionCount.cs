/// <summary>
/// Holds an action count with HP-range and rate trigger values; defaults are count one, HP 0 to
/// 100, rate zero.
/// </summary>
public class AS_ActionCount
{
    public static AS_ActionCount defaultCount = new AS_ActionCount();

    public int count;
    public float triggerHPAbove;
    public float triggerHPUnder;
    public float triggerRate;

    public AS_ActionCount()
    {
        count = 1;
        triggerHPAbove = 0.0f;
        triggerHPUnder = 100.0f;
        triggerRate = 0.0f;
    }
}
