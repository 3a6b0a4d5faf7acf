using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]
public class AS_QuestCondition
{
	public List<int> elementOnly = null; // 屬性集合
	public List<int> raceOnly = null; // 種族集合
	public List<int> typeOnly = null; // 主角分類集合
	public int maxRare = 0; // 星限
	public List<int> charNeed = null; // 一定要的人
	public List<int> charBan = null; // 禁止的人
	public List<List<int>> charInList = null; // 指定每個位置的人
	public int totalCost = 0; // 消費住力
	public bool noItem = false; // 不能使用道具
	public bool noFrdSupport = false; // 不能使用朋友的支援人
}

[System.Serializable]
public class AS_QuestInfo
{
	public int ID;
	public int chapter;
	public int zone;
	public int stage;
	public string name;
	public int stamina; // 消費住力
	public int depend; // 前置關卡
	public int maxSection; // 限定section數
	public int groupName;
	public int groupIcon;
	public int icon;
	public AS_QuestReward reward; // 獎勵
	public AS_QuestReward firstReward; // 初回獎勵
	
	public DateTime upStartTime; //開始時報
	public DateTime upEndTime;   //結束時報
	
	// runtime only
	public int timeLeft = -1;
	public int staminaHalf = 0; // 消費住力減半 0:close 1:限定30分鐘開啟 2: 永久開啟
	public int moneyUp = 0; // 金額獲得UP(%)
	public int dropUp = 0;// 掉落率UP(%)
	public int rexpUp = 0;// 隊長獲得EXPUP(%)
	
	public bool Once = false; // 只能挑戰1次
	public bool Group = true; // 可以資訊列合併顯示
	public int buyQuestID = 0; // 購買解放任務的ID
	public bool singleEnter = false; // 進入段關的方式為故事段關
	public int Type = 0; // 類別
	public AS_QuestCondition condition = null; // 任務條件
	
	public bool noCont = false; // 任務不能續關
	
	public List<int> dropChar = null;
	public List<int> recommendChar = null;

	// New Quest message string
	// Hint flags
	public string Hints;
	public bool ShowIcon;
	public string banner;
	
	public bool IsFriendSupportAllowed()
	{
		return !(condition != null && condition.noFrdSupport);
	}
}
