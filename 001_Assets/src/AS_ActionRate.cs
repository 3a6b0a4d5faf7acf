/// <summary>
/// Describes one enemy action entry: action and skill IDs, an HP window and rate used as trigger
/// values, cooldown, turn and flow fields, optional speech before and after, and an optional enemy
/// spawn. The constructor sets action ID 1 and the HP window 0 to 100; all other fields start at
/// zero or null, and defaultAction is one static instance.
/// </summary>
public class AS_ActionRate
{
    public static AS_ActionRate defaultAction = new AS_ActionRate();

    public int actionID;
    public float triggerHPAbove;
    public float triggerHPUnder;
    public float triggerRate;

    public int skillID;
    public int charge;
    public int terrainStateID;
    public int uid;
    public int cooldownActionCount;
    public int cooldownTurnCount;
    public int sectionMax;
    public int move;
    public int next;
    public int label;

    public int startTurn = 0;
    public int startAliveTurn = 0;

    public AS_BattleSpeech speechBefore = null;
    public AS_BattleSpeech speechAfter = null;
    public AS_EnemySpawn spawn = null;

    public AS_ActionRate()
    {
        actionID = 1;
        triggerHPAbove = 0.0f;
        triggerHPUnder = 100.0f;
        triggerRate = 0.0f;

        skillID = 0;

        charge = 0;
        terrainStateID = 0;

        uid = 0;

        cooldownActionCount = 0;

        sectionMax = 0;

        move = 0;
        next = 0;
        label = 0;

        speechBefore = null;
        speechAfter = null;
        spawn = null;
    }
}
