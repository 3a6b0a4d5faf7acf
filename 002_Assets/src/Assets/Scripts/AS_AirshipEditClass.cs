/*
 * Holds the references and settings for an airship battle edit scene. These are the battle and map
 * layers, two battle AI objects, a quest ID, enemy settings, one editable skill definition and
 * eight private team lists. The button handler methods take no arguments.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Adds no members to the base skill definition, and Serializable lets Unity serialize it through
/// the public skillDef field.
/// </summary>
[Serializable]
public class EditAirshipEditClass : AS_AirShipSkillDefine
{
}

public class AS_AirshipEditClass : MonoBehaviour
{
	//---------
	public GameObject BattleLayer;
	public GameObject MapLayer;
		
	//----------
	public AS_AirshipBattleAIClass Airship;
	public AS_AirshipBattleAIClass Enemy;
	public int                     questID;
	
	public bool isDebugSkill;
	public int skillID;
	public int enemyID = 1;
	/// <summary>
	/// Four enemy multipliers, each starting at 1.0.
	/// </summary>
	public float[] enemyRate = new float[]{1.0f,1.0f,1.0f,1.0f};
	
	public EditAirshipEditClass skillDef = new EditAirshipEditClass();
	
	/// <summary>
	/// Eight separate team lists, each starting empty.
	/// </summary>
	private List<int>              team1  = new List<int>();
	private List<int>              team2  = new List<int>();
	private List<int>              team3  = new List<int>();
	private List<int>              team4  = new List<int>();
	private List<int>              team5  = new List<int>();
	private List<int>              team6  = new List<int>();
	private List<int>              team7  = new List<int>();
	private List<int>              team8  = new List<int>();
	
	private void StartButton()
	{
	}
	
	private void StartMapButton()
	{
	}
	
	private void SkillButton()
	{
	}
	
	private void EnemySkillButton()
	{
	}
	
	private void LoadPrefabeButton()
	{
	}
	
	private void LoadSkillButton()
	{
	}
	
	private void CopySkillDef( AS_AirShipSkillDefine from , AS_AirShipSkillDefine to)
	{
	}
	
	private void CopyButton()
	{
	}

}
