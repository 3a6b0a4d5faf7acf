/*
 * Defines serializable records for another player. AS_FriendData holds profile values and a leader
 * character record. AS_AssistData wraps one of these with a friend flag, a point value and a
 * second character record. Each constructor allocates its nested records, so Reset can clear them
 * in place through their own Reset methods.
 */
using UnityEngine;

#region FriendData
[System.Serializable]
public class AS_FriendData
{
    public int UID;
    public string playerName;
    public int playerRank;
    public int favor;
    public bool isFavourite;
    public int onlineTimeDiff;

    public int playerTitle;
    public AS_CharData leaderChar;

    public AS_FriendData()
    {
        // Allocating this here lets Reset call leaderChar.Reset without a null check. If this
        // public field is later set to null, Reset throws.
        leaderChar = new AS_CharData();
        isFavourite = false;
    }

    public void Reset()
    {
        UID = 0;
        playerName = "";
        playerRank = 0;
        favor = 0;
        onlineTimeDiff = 0;
        playerTitle = 0;
        leaderChar.Reset();
    }
}
#endregion

#region AssistData
[System.Serializable]
public class AS_AssistData
{
    public bool friend;
    public AS_FriendData data;
    public int pointAdd;
    public AS_CharData leaderChar2;

    public AS_AssistData()
    {
        data = new AS_FriendData();
        leaderChar2 = new AS_CharData();
    }

    public void Reset()
    {
        friend = false;
        data.Reset();
        pointAdd = 0;
        leaderChar2.Reset();
    }
}
#endregion
