/// <summary>
/// 自身每降低一定生命，攻击、防御和治疗能力提升
/// </summary>
public class AS_HPLossExchangeModifier : AS_Modifier
{
    private int hpLossRatio;
    private int attack;
    private int defence;
    private int heal;
    public AS_HPLossExchangeModifier(int _hpLossRatio, int _attack, int _defence,int _heal)
    {
        hpLossRatio = _hpLossRatio;
        attack = _attack;
        defence = _defence;
        heal = _heal;
        processOrder = AS_ModifierProcessOrder.POST_PROCESS;
    }

    public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
    {
        // hp is the health already lost; e.g. with a ratio of 100 and 300 lost, count is 3 and Atk
        // rises by three times attack.
        var hp = battleChar.MaxHP - battleChar.HP;
        // Less than one full step of lost health changes nothing.
        if (hp < hpLossRatio)
            return;
        var count = hp / hpLossRatio;
        battleChar.Atk += attack * count;
        battleChar.Def += defence * count;
        // Defence and healing scale by the same count as attack.
        battleChar.Hel += heal * count;
        
    }
}
