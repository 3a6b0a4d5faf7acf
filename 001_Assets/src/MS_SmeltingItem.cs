/*
 * Defines the smelting item categories, a plain record for one item-table entry, and helpers that
 * turn a grade given as a number or a letter code into an int.
 */
using UnityEngine;
using System;
using Boomlagoon.JSON;

public enum MS_SmeltingItemType
{
  NONE = 0,
  SYSTEM = 100,
  POWERUP = 101,
  SHARD = 102,
  BATTLE = 103,
  SKIN = 104,
  SKIN_SHARD = 105,
  EQUIP = 201,
}

public class MS_SmeltingItemDefine
{
  public int ID;
  public string name;
  public int icon;
  public string des;
  public int maxOwn = 0;
  public int sellPrice = 0;
  public int sellItemID = 0;
  public int sellItemCount = 0;
  public int smeltGrade = 0;
  public MS_SmeltingItemType type = MS_SmeltingItemType.NONE;
  public int grade = 0;

  public void SetMaxTurn(int _maxTurn)
  {
   
  }

  private static MS_SmeltingItemDefine dummy = new MS_SmeltingItemDefine();
  static public MS_SmeltingItemDefine GetDummy() { return dummy; }

  /// <summary>
  /// A numeric grade is truncated to int, a string grade goes through ParseGradeString, and any
  /// other JSON type gives 0.
  /// </summary>
  static public int ParseGradeJSONObject(JSONValue jValue)
  {
    if (jValue.Type == JSONValueType.Number)
      return (int)jValue.Number;
    else if (jValue.Type == JSONValueType.String)
    {
      return ParseGradeString(jValue.Str);
    }
    return 0;
  }

  static public int ParseGradeString(string gradeStr)
  {
    // The match ignores case, so "r" gives 1 and "ssr" gives 3; any other text gives 0.
    if (String.Compare(gradeStr, "R", true) == 0) return 1;
    else if (String.Compare(gradeStr, "SR", true) == 0) return 2;
    else if (String.Compare(gradeStr, "SSR", true) == 0) return 3;
    return 0;
  }
}
