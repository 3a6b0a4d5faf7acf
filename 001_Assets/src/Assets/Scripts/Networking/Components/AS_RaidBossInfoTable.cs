/*
 * Holds the raid boss list as a singleton that persists across scene loads, and turns reply JSON
 * into AS_RaidBossInfo objects. Instance finds the component or creates it. Awake keeps the first
 * copy alive across scene loads and destroys any later ones. Callers clear the table with Reset
 * and then pass a reply to ParseList, which builds one info object per list entry through the
 * static ParseRaidBossInfoJSONObject. The debug methods run the list request as a coroutine that
 * polls it frame by frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_RaidBossInfoTable : MonoBehaviour 
{
	private	static				AS_RaidBossInfoTable	instance;


	/// <summary>
	/// Created by Init during Awake, so it is null until Awake has run; Reset and ParseList both
	/// depend on it.
	/// </summary>
	public List<AS_RaidBossInfo> bossList;

	
	public static AS_RaidBossInfoTable Instance
	{
		get {
			// When no copy exists in the scene, a new GameObject is created. AddComponent runs
			// Awake on it, which assigns instance and creates bossList before the getter returns.
			if(instance == null)
			{
				instance = (AS_RaidBossInfoTable)FindObjectOfType(typeof(AS_RaidBossInfoTable));
				if(instance == null)
				{
					GameObject go = new GameObject();
					go.name = "RaidBossTable";
					instance = (AS_RaidBossInfoTable)go.AddComponent(typeof(AS_RaidBossInfoTable));
				}
				
			}
			return instance;
		}
	}
	
	
	void Awake()
	{
		// A second copy, such as one placed in a newly loaded scene, destroys its whole GameObject
		// so that only the first table survives.
		if(instance != null && instance != this) 
		{
            Destroy(this.gameObject);
		} else {
			DontDestroyOnLoad(this.gameObject);
			instance = this;
			Init();
		}
	}
	
	void Start () 
	{
	}

		
	private void Init()
	{
		bossList = new List<AS_RaidBossInfo>();
	}


	public void Reset()
	{
		jsonObject = null;
		bossList.Clear();
		loaded = false;
	}
	
		
	//--------------------------------------------------
	//	JSON parse
	//--------------------------------------------------
	public JSONObject	jsonObject = null;
	public bool 		loaded = false;


	//--------------------------------------------------
	//	parse bossList
	//--------------------------------------------------
	public void ParseList(JSONObject jsonObject)
	{
		// ParseList appends rather than replaces, so callers call Reset first. A reply without a
		// list array leaves bossList unchanged, and array entries that are not objects are
		// skipped.
		foreach(KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			if(string.Compare(pair.Key, "list", true) == 0)
			{
				if(pair.Value.Type == JSONValueType.Array)
				{
					foreach(JSONValue value in pair.Value.Array)
					{
						if(value.Type == JSONValueType.Object)
						{
							AS_RaidBossInfo info = new AS_RaidBossInfo();
							ParseRaidBossInfoJSONObject(value.Obj, info);
							bossList.Add(info);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Fills raidInfo field by field, matching keys without regard to case. Unknown keys are
	/// ignored, and absent keys leave a field as it was. shared becomes true for any nonzero
	/// number.
	/// </summary>
	public static void	ParseRaidBossInfoJSONObject(JSONObject jsonObject, AS_RaidBossInfo raidInfo)
	{
		foreach(KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			if(string.Compare(pair.Key, "ownerUID", true) == 0)
			{
				raidInfo.ownerUID = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "raidUID", true) == 0)
			{
				raidInfo.raidUID = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "timestamp", true) == 0)
			{
				raidInfo.timestamp = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "level", true) == 0)
			{
				raidInfo.level = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "questID", true) == 0)
			{
				raidInfo.questID = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "state", true) == 0)
			{
				raidInfo.state = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "bossHP", true) == 0)
			{
				raidInfo.bossHP = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "bossMaxHP", true) == 0)
			{
				raidInfo.bossMaxHP = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "shared", true) == 0)
			{
				raidInfo.shared = (pair.Value.Number == 0 ? false : true);
			}
			else if(string.Compare(pair.Key, "battleCount", true) == 0)
			{
				raidInfo.battleCount = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "ownerName", true) == 0)
			{
				raidInfo.ownerName = pair.Value.Str;
			}
			else if(string.Compare(pair.Key, "ownerCharID", true) == 0)
			{
				raidInfo.ownerCharID = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "damageList", true) == 0)
			{
				if(pair.Value.Type == JSONValueType.Object)
				{
					// Each damageList entry adds one AS_RaidContribution in reply order, and the
					// entry's own key is not used. An entry that is not an object still adds a
					// contribution with an empty name and zero damage and battle count.
					// raidInfo.damageList must be non-null.
					foreach(KeyValuePair<string, JSONValue> damagePair in pair.Value.Obj)
					{
						string name = "";
						int damage = 0;
						int battleCount = 0;
						
						if(damagePair.Value.Type == JSONValueType.Object)
						{
							foreach(KeyValuePair<string, JSONValue> pair2 in damagePair.Value.Obj)
							{
								if(string.Compare(pair2.Key, "name", true) == 0)
								{
									name = pair2.Value.Str;
								}
								else if(string.Compare(pair2.Key, "damage", true) == 0)
								{
									damage = (int)pair2.Value.Number;
								}
								else if(string.Compare(pair2.Key, "battleCount", true) == 0)
								{
									battleCount = (int)pair2.Value.Number;
								}
							}
						}
						
						raidInfo.damageList.Add(new AS_RaidContribution(name, damage, battleCount));
					}
				}
			}
			else if(string.Compare(pair.Key, "timeLeft", true) == 0)
			{
				raidInfo.timeLeft = (int)pair.Value.Number;
			}
		}
	}
	
	
	//--------------------------------------------------
	//	Debug
	//--------------------------------------------------
	public void DebugGetRaidBossList()
	{
		AS_Client.NewSeqNo();
		StartCoroutine(SendGetRaidBossList());
	}
	
	IEnumerator SendGetRaidBossList()
	{
		AS_ClientGetRaidBossList m = new AS_ClientGetRaidBossList();
		m.Execute();
		
		// Checks once per frame in this order: timeout, then whether a reply has arrived, then
		// parse errors, then the result flag. Each failure logs an error and ends the loop, and a
		// successful reply ends it without logging.
		while(true)
		{
			yield return null;
			
			if(m.IsTimeout())
			{
				AS_Log.Error("Timeout");
				break;
			}
			
			if(m.CheckReply() == false)
				continue;
			
			if(m.ParseError())
			{
				AS_Log.Error("Parse Reply Fail");
				break;
			}
			
			if(m.result == false)
			{
				AS_Log.Error("Fail");
				break;
			}
			
			break;
		}
	}
	
	
	public void DebugEnterRaidBossByIndex(int index)
	{
		AS_Client.NewSeqNo();
		StartCoroutine(SendEnterRaidBossByIndex(index));
	}
	
	IEnumerator SendEnterRaidBossByIndex(int index)
	{
		yield return null;
	}
}
