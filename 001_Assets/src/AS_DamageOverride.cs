/*
 * Carries the damage settings of one attack, with their defaults, and fills them from a JSON
 * object. ParseDamageOverrideJSONObject walks every key of the object, matches it
 * case-insensitively against a fixed set of names and writes the matching field. Unknown keys are
 * ignored, and absent keys leave the field at its current value. Scalar keys overwrite, the four
 * chain skill lists are appended to, and three keys hold nested objects whose own keys are read in
 * turn.
 */
using UnityEngine;
using Boomlagoon.JSON;
using System.Collections.Generic;
using System;

/*
 * AS_DamageOverride 
 */
[System.Serializable]
public class AS_DamageOverride
{
    public AS_DamageOverride()
    {
    }

    /// <summary>
    /// One shared instance holding every field default. Because this is a class, any change made
    /// through defaultValue is seen by every other user of it.
    /// </summary>
    static public AS_DamageOverride defaultValue = new AS_DamageOverride();
    
    public float actionPower                            = 100f;

    public int fixedDamage                              = 0;
    public float hpPercentageDamage                     = 0f;
    public int hpPercentageDamageLimit                  = 0;
    
    public int additionFixedDamage                     = 0;
    public float additionHPPercentageDamage          = 0f;
    public int additionHPPercentageDamageLimit       = 0;
    /// <summary>
    /// Filled from the JSON key AdditionDamageByMoney, which has no Rate suffix.
    /// </summary>
    public int additionDamageByMoneyRate             = 0;
    public int additionBaseAtkDamagePower            = 0;
    public int additionBaseHelDamagePower            = 0;
    public int additionBaseDefDamagePower            = 0;
 
    /// <summary>
    /// Filled from the JSON key AttackDestroyBarrier rather than a key of the same name.
    /// </summary>
    public bool DestroyBarrier                          = false;
    /// <summary>
    /// Starts at 1, so an override without OverkillDamageFactor keeps a factor of 1 rather than 0.
    /// </summary>
    public float overkillDamageFactor                   = 1f;

    public int chainSkillTable                          = 0;
    /// <summary>
    /// These lists start empty and parsing only adds to them, so parsing into the same object twice
    /// keeps the ids from both passes.
    /// </summary>
    public List<int> chainSkillCharTypeList             = new List<int>();
    public List<int> chainSkillRaceList                 = new List<int>();    
    public List<int> chainSkillCharIDList               = new List<int>();    
    public List<int> chainSkillNotCharIDList            = new List<int>();    

    /// <summary>
    /// Both values are set together from the Percent and Rate keys of the nested HPExchangeDamage
    /// object.
    /// </summary>
    public int HPExchangeDamagePercent                  = 0; 
    public int HPExchangeDamageRate                     = 0; 
    /// <summary>
    /// HPLossDamageRate and barrierDamageRate come from the Rate key of the nested HPLossDamage and
    /// BarrierDamage objects.
    /// </summary>
    public int HPLossDamageRate                         = 0; 
    public int barrierDamageRate                        = 0; 

    public float criticalUp                             = 0f; 

    static public void ParseDamageOverrideJSONObject(AS_DamageOverride damageOverride, JSONObject jsonObject)
    {
        foreach (KeyValuePair<string, JSONValue> dataPair in jsonObject)
        {
            // Matching ignores case, so "actionpower" also selects this branch. JSON values are
            // doubles: int fields truncate toward zero (12.7 becomes 12, -1.5 becomes -1), and
            // float fields lose precision.
            if(string.Compare(dataPair.Key,"ActionPower",true) == 0)
            {
                damageOverride.actionPower = (float)dataPair.Value.Number;
            }
            else
            if(string.Compare(dataPair.Key,"FixedDamage",true) == 0)
            {
                damageOverride.fixedDamage = (int)dataPair.Value.Number;
            }
            else
            if(string.Compare(dataPair.Key,"HPPercentageDamage",true) == 0)
            {
                damageOverride.hpPercentageDamage = (float)dataPair.Value.Number;
            }
            else
            if(string.Compare(dataPair.Key,"HPPercentageDamageLimit",true) == 0)
            {
                damageOverride.hpPercentageDamageLimit = (int)dataPair.Value.Number;
            }
            else
            if(string.Compare(dataPair.Key,"AdditionFixedDamage",true) == 0)
            {
                damageOverride.additionFixedDamage = (int)dataPair.Value.Number;
            }
            else
            if(string.Compare(dataPair.Key,"AdditionHPPercentageDamage",true) == 0)
            {
                damageOverride.additionHPPercentageDamage = (float)dataPair.Value.Number;
            }
            else
            if(string.Compare(dataPair.Key,"AdditionHPPercentageDamageLimit",true) == 0)
            {
                damageOverride.additionHPPercentageDamageLimit = (int)dataPair.Value.Number;
            }
            else           
            if(string.Compare(dataPair.Key,"AdditionDamageByMoney",true) == 0)
            {
                damageOverride.additionDamageByMoneyRate = (int)dataPair.Value.Number;
            }
            else
            if(string.Compare(dataPair.Key,"AdditionBaseAtkDamagePower",true) == 0)
            {
                damageOverride.additionBaseAtkDamagePower = (int)dataPair.Value.Number;
            }
            else
            if(string.Compare(dataPair.Key,"AdditionBaseHelDamagePower",true) == 0)
            {
                damageOverride.additionBaseHelDamagePower = (int)dataPair.Value.Number;
            }
            else            
            if(string.Compare(dataPair.Key,"AdditionBaseDefDamagePower",true) == 0)
            {
                damageOverride.additionBaseDefDamagePower = (int)dataPair.Value.Number;
            }
            else

            if(string.Compare(dataPair.Key,"AttackDestroyBarrier",true) == 0)
            {
                // Truncation comes before the test, so 0.5 gives false while 1 or -2 gives true.
                damageOverride.DestroyBarrier = ((int)dataPair.Value.Number) == 0 ? false : true;
            }
            else
            if(string.Compare(dataPair.Key,"OverkillDamageFactor",true) == 0)
            {
                damageOverride.overkillDamageFactor = (float)dataPair.Value.Number;
            }
            else
            if(string.Compare(dataPair.Key,"chainSkillTable",true) == 0)
            {
                damageOverride.chainSkillTable = (int)dataPair.Value.Number;
            }
            else
            if(string.Compare(dataPair.Key,"chainSkillCharType",true) == 0)
            {
                // CharType and Race accept either an array of ids or a single number, which is
                // added as one entry.
                if(dataPair.Value.Type == JSONValueType.Array)
                {
                    foreach(JSONValue dataItem in dataPair.Value.Array)
                    {
                        damageOverride.chainSkillCharTypeList.Add((int)dataItem.Number);
                    }
                }
                else
                {
                    damageOverride.chainSkillCharTypeList.Add((int)dataPair.Value.Number);
                }
                
            }
            else            
            if(string.Compare(dataPair.Key,"chainSkillRace",true) == 0)
            {
                if(dataPair.Value.Type == JSONValueType.Array)
                {
                    foreach(JSONValue dataItem in dataPair.Value.Array)
                    {
                        damageOverride.chainSkillRaceList.Add((int)dataItem.Number);
                    }
                }
                else
                {
                    damageOverride.chainSkillRaceList.Add((int)dataPair.Value.Number);
                }
                

            }
            else
            if(string.Compare(dataPair.Key,"chainSkillCharID",true) == 0)
            {                
                // CharID and NotCharID are read only when the value is an array; any other type
                // adds nothing.
                if(dataPair.Value.Type == JSONValueType.Array)
                {
                    foreach(JSONValue dataItem in dataPair.Value.Array)
                    {
                        damageOverride.chainSkillCharIDList.Add((int)dataItem.Number);
                    }
                }
            }
            else
            if(string.Compare(dataPair.Key,"chainSkillNotCharID",true) == 0)
            {                
                if(dataPair.Value.Type == JSONValueType.Array)
                {
                    foreach(JSONValue dataItem in dataPair.Value.Array)
                    {
                        damageOverride.chainSkillNotCharIDList.Add((int)dataItem.Number);
                    }
                }
            }
            else
            if(string.Compare(dataPair.Key,"HPExchangeDamage",true) == 0)
            {
                // The locals start at 0 and both fields are overwritten. An object holding only
                // Percent 30 therefore sets the percent to 30 and the rate to 0, replacing any
                // earlier rate.
                int percent = 0;
                int rate = 0;
                foreach (KeyValuePair<string, JSONValue> data2Pair in dataPair.Value.Obj)
                {
                    if(string.Compare(data2Pair.Key,"Percent",true) == 0)
                        percent = (int)data2Pair.Value.Number;
                    if(string.Compare(data2Pair.Key,"Rate",true) == 0)
                        rate = (int)data2Pair.Value.Number;
                }      
                damageOverride.HPExchangeDamagePercent = percent;
                damageOverride.HPExchangeDamageRate = rate;
                
            }
            else
            if(string.Compare(dataPair.Key,"HPLossDamage",true) == 0)
            {
                // Unlike HPExchangeDamage, a missing Rate here leaves HPLossDamageRate at its
                // previous value.
                foreach (KeyValuePair<string, JSONValue> data2Pair in dataPair.Value.Obj)
                {
                    if(string.Compare(data2Pair.Key,"Rate",true) == 0)
                        damageOverride.HPLossDamageRate = (int)data2Pair.Value.Number;
                }      
                
            }
            else
            if(string.Compare(dataPair.Key,"BarrierDamage",true) == 0)
            {
                foreach (KeyValuePair<string, JSONValue> data2Pair in dataPair.Value.Obj)
                {
                    if(string.Compare(data2Pair.Key,"Rate",true) == 0)
                        damageOverride.barrierDamageRate = (int)data2Pair.Value.Number;
                }      
                
            }else
            if(string.Compare(dataPair.Key,"CriticalUp",true) == 0)
            {
                damageOverride.criticalUp = (float)dataPair.Value.Number;
            } 


        }
    }
}
