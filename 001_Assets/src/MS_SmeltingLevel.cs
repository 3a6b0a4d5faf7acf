/*
 * Holds one smelting level row and fills it from a JSON object, matching the exp, money, grade and
 * gradeOver keys regardless of case; other keys are ignored and missing ones stay 0.
 */
using UnityEngine;
using System;
using Boomlagoon.JSON;

public class MS_SmeltingLevelDefine
{
  public int exp = 0;
  public int money = 0;
  public int grade = 0;
  public int gradeOver = 0;

  public void ParseJSONObject(JSONObject jsonObject)
  {
    foreach (var pair in jsonObject)
    {
      if (String.Compare(pair.Key, "exp", true) == 0)
        exp = (int)pair.Value.Number;
      else if (String.Compare(pair.Key, "money", true) == 0)
        money = (int)pair.Value.Number;
      else if (String.Compare(pair.Key, "grade", true) == 0)
        grade = (int)pair.Value.Number;
      else if (String.Compare(pair.Key, "gradeOver", true) == 0)
        gradeOver = (int)pair.Value.Number;
    }
  }
}
