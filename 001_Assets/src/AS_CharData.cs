/*
 * Holds one character's numbers as a serializable record: IDs, level, experience, skill values,
 * stat bonuses, a terrain skill pair and an array of weapon slot values. Reset zeroes every int
 * field, and Assign copies another record into this one, giving this record its own copy of the
 * weapon slot array.
 */
using UnityEngine;

#region CharData
[System.Serializable]
public class AS_CharData  
{
    public int UID;
    public int ID;
    public int level;
    public int exp;
    public int skillLevel;
    public int breakMaxSync;
    public int addHp;
    public int addAtk;
    public int addDef;
    public int addHel;
    public int addHp2;
    public int addAtk2;
    public int addDef2;
    public int addHel2;
    public int terrainSkillID = 0;
    public int terrainSkillLevel = 0;

    /// <summary>
    /// The array starts at AS_Define.MAX_CHAR_WEAPON_SLOT elements, but Assign can give it the
    /// source's length instead, so readers should use weaponSlot.Length rather than the constant.
    /// </summary>
    public int[] weaponSlot = new int[AS_Define.MAX_CHAR_WEAPON_SLOT];

    public void Reset()
    {
        UID = 0;
        ID = 0;
        level = 0;
        exp = 0;
        skillLevel = 0;
        breakMaxSync = 0;
        addHp = 0;
        addAtk = 0;
        addDef = 0;
        addHel = 0;
        addHp2 = 0;
        addAtk2 = 0;
        addDef2 = 0;
        addHel2 = 0;

        terrainSkillID = 0;
        terrainSkillLevel = 0;
    }

    //由本体赋值
    public void Assign(AS_CharData rhs)
    {
        // rhs must not be null, or this first read throws. The scalar fields copy by value, so
        // later changes to rhs do not reach this record.
        UID = rhs.UID;
        ID = rhs.ID;
        level = rhs.level;
        exp = rhs.exp;
        skillLevel = rhs.skillLevel;
        breakMaxSync = rhs.breakMaxSync;
        addHp = rhs.addHp;
        addAtk = rhs.addAtk;
        addDef = rhs.addDef;
        addHel = rhs.addHel;
        addHp2 = rhs.addHp2;
        addAtk2 = rhs.addAtk2;
        addDef2 = rhs.addDef2;
        addHel2 = rhs.addHel2;
        terrainSkillID = rhs.terrainSkillID;
        terrainSkillLevel = rhs.terrainSkillLevel;
        //变长
        if (rhs.weaponSlot != null)
        {
            // A new array keeps the two records independent. A source with 3 slots gives this
            // record a fresh 3-element array, and editing either array afterwards leaves the other
            // untouched.
            weaponSlot = new int[rhs.weaponSlot.Length];
            rhs.weaponSlot.CopyTo(weaponSlot, 0);
        }
        else
            weaponSlot = new int[AS_Define.MAX_CHAR_WEAPON_SLOT];
    }



}
#endregion
