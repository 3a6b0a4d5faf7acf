/*
 * Holds the player's profile, currencies, limits and regenerating resources. Money, both stone
 * counts, friend points and the checksum are kept XORed with a mask and are read and written
 * through properties that apply the same XOR. Stamina and energy store a base value and the time
 * it was set, and their getters add regeneration for the elapsed time, capped at the maximum.
 */
using UnityEngine;

#region PlayerData

[System.Serializable]
public class AS_PlayerData
{
    public int UID;
    public uint creationTime;
    uint _checksum;
    /// <summary>
    /// XOR is its own inverse, so get returns what set received. A new object's backing field is 0,
    /// though, so get returns 0 only after a set, such as the one in Reset.
    /// </summary>
    public uint checksum
    {
        get
        {
            return _checksum ^ AS_Define.U_MASK_2;
        }
        set
        {
            _checksum = value ^ AS_Define.U_MASK_2;
        }
    }
    public string playerName;
    public int playerRank;
    public int playerExp;
    int _playerMoney;
    /// <summary>
    /// The same AS_GlobalData.Instance.m1 is used in both directions, so it must not change between
    /// a set and a later get, or get returns a different number.
    /// </summary>
    public int playerMoney
    {
        get
        {
            return _playerMoney ^ AS_GlobalData.Instance.m1;
        }
        set
        {
            _playerMoney = value ^ AS_GlobalData.Instance.m1;
        }
    }
    public int soul;
    int _magicStone;
    public int magicStone
    {
        get
        {
            return _magicStone ^ AS_GlobalData.Instance.m2;
        }
        set
        {
            _magicStone = value ^ AS_GlobalData.Instance.m2;
        }
    }
    int _freeMagicStone;
    public int freeMagicStone
    {
        get
        {
            return _freeMagicStone ^ AS_GlobalData.Instance.m2;
        }
        set
        {
            _freeMagicStone = value ^ AS_GlobalData.Instance.m2;
        }
    }

    /// <summary>
    /// This sum is read-only. To change it, set magicStone or freeMagicStone, which share the m2
    /// mask but have separate backing fields.
    /// </summary>
    public int totalMagicStone
    {
        get
        {
            return magicStone + freeMagicStone;
        }
    }

    int _friendPoint;
    public int friendPoint
    {
        get
        {
            return _friendPoint ^ AS_GlobalData.Instance.m3;
        }
        set
        {
            _friendPoint = value ^ AS_GlobalData.Instance.m3;
        }
    }

    public int maxStamina;
    float _stamina;
    public float stamina
    {
        get
        {
            // A stored value at or above maxStamina is returned as is, with no regeneration and no
            // cap.
            if (_stamina >= maxStamina)
            {
                return _stamina;
            }
            else
            {
                // One point regenerates per staminaRecoverTime seconds of local clock time.
                // Example: with _stamina 10, maxStamina 22 and a recover time of 300, after 900
                // seconds this gives 10 + 3 = 13; after 4000 seconds it exceeds 22, so 22 is
                // returned.
                float x = _stamina + (float)(System.DateTime.Now - _staminaUpdateTime).TotalSeconds / AS_GlobalData.Instance.staminaRecoverTime;
                if (x > maxStamina) return (float)maxStamina;
                return x;
            }
        }
        set
        {
            // Restarting the clock here means that writing back the current getter value folds the
            // regenerated amount into _stamina.
            _stamina = value;
            _staminaUpdateTime = System.DateTime.Now;
        }
    }
    System.DateTime _staminaUpdateTime;
    public int maxEnergy;
    float _energy;
    public float energy
    {
        get
        {
            if (_energy >= maxEnergy)
            {
                return _energy;
            }
            else
            {
                float x = _energy + (float)(System.DateTime.Now - _energyUpdateTime).TotalSeconds / AS_GlobalData.Instance.energyRecoverTime;
                if (x > maxEnergy) return (float)maxEnergy;
                return x;
            }
        }
        set
        {
            _energy = value;
            _energyUpdateTime = System.DateTime.Now;
        }
    }
    System.DateTime _energyUpdateTime;
    public int maxCost;
    public int characterListLimit;
    public int itemListLimit;
    public int friendListLimit;
    public int shopFriendLimit;
    public int pvpCount;
    public int achievementLoginCount = 0;
    public int playerTitle;
    /// <summary>
    /// These initializers match the values Reset assigns, so a new object and a reset one agree on
    /// these limits.
    /// </summary>
    public int partyTeamLimit = AS_Define.MAX_PARTY_DEFAULT;
    public int exploreCount = 0;
    public int exploreLimit = 0;
    public int smeltingLevel = 0;
    public int smeltingExp = 0;
    public int weaponLimit = 10;
    public int weaponLimitBase = 10;
    public int weaponLimitAdd = 0;
    public int weaponLimitMax = 4;
    public void Reset()
    {
        UID = 0;
        creationTime = 0;
        checksum = 0;
        playerName = "";
        playerRank = 1;
        playerExp = 0;
        playerMoney = 0;
        soul = 0;
        magicStone = 0;
        freeMagicStone = 0;
        friendPoint = 0;
        _stamina = 22;
        _staminaUpdateTime = System.DateTime.Now;
        maxStamina = 22;
        maxCost = 10;
        characterListLimit = 30;
        itemListLimit = 10;
        friendListLimit = 20;
        shopFriendLimit = 0;
        pvpCount = 0;
        achievementLoginCount = 0;
        playerTitle = 0;
        partyTeamLimit = AS_Define.MAX_PARTY_DEFAULT;
        exploreCount = 0;
        exploreLimit = 0;
        smeltingLevel = 0;
        smeltingExp = 0;
        weaponLimit = 10;
        weaponLimitBase = 10;
        weaponLimitAdd = 0;
        weaponLimitMax = 4;
    }
}
#endregion
