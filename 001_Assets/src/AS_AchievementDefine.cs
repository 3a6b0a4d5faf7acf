/*
 * Plain data record for one achievement, holding its identity, category code, text, active time
 * window, progress counters, display flags and reward fields, with no behavior of its own.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AS_AchievementDefine {

    public int id;
    
    public int type;
    
    public int version;
    public string text;
    public string subject;
    public DateTime start;
    public DateTime end;
    
    public int depend = 0;			// 与えられるアイテム数 (実績解放後に１つ減る)
    public int curCount = 0;		// 現在の数
    public int cdCount;				// 開放条件数 
    /// <summary>
    /// Created empty with each instance, so it is not null unless reassigned.
    /// </summary>
    public List<int> cdID = new List<int>();		// 開放条件
    public int completedAt = 0;	// 0は未開放
    
    public bool gain = false;
    
    public int week = -1; 
    public bool random = false;
    public bool bingo = false;
    
    public bool debug = false;
    public bool alwayDisplay = false;
    public bool resetDisplay = false;
    public bool hide = false;
    public AS_LoginGiftInfo gift = new AS_LoginGiftInfo();
    public int stamina = 0;
    public int freeGacha = 0;
    public int playerTitle = 0;
}
