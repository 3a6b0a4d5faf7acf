/*
 * Holds the monthly login gift table in a single persistent Unity object and stores it as JSON
 * under the persistent data path. On Start, LoadData clears the runtime flags and starts a
 * coroutine that reads the file. The coroutine parses it through ParseLoginGiftTable,
 * ParseLoginGiftJSONObject and ParseInfoJSONObject into loginGift, then sets loaded, or sets
 * notExist when the file cannot be read or parsed. SaveData writes the same structure back so the
 * parsers can read it again. Other classes reach the table through Instance and use the same
 * parsers on server replies.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_LoginGiftTable : MonoBehaviour
{
	/// <summary>
	/// The path is appended to Application.persistentDataPath, so the Data folder must exist there
	/// before SaveData writes.
	/// </summary>
	private readonly string FILENAME = "/Data/AS_LoginGiftTable.json";
	public AS_LoginGift loginGift = null;
	private static AS_LoginGiftTable instance;

	public string md5 = "";
	// runtime
	public bool loaded = false;
	public bool notExist = false;

	public static AS_LoginGiftTable Instance
	{
		get
		{
			if (instance == null)
			{
				instance = (AS_LoginGiftTable)FindObjectOfType(typeof(AS_LoginGiftTable));
				if (instance == null)
				{
					GameObject go = new GameObject();
					go.name = "LoginGiftTable";
					// AddComponent runs Awake at once, while instance is still null, so Awake
					// takes the new object as the instance and calls Init before this assignment
					// repeats it.
					instance = (AS_LoginGiftTable)go.AddComponent(typeof(AS_LoginGiftTable));
				}
			}
			return instance;
		}
	}

	void Awake()
	{
		// Any later copy destroys its own GameObject, so one table stays alive across scene loads.
		if (instance != null && instance != this)
		{
			Destroy(this.gameObject);
		}
		else
		{
			DontDestroyOnLoad(this.gameObject);
			instance = this;
			Init();
		}
	}

	void Start()
	{
		LoadData();	
	}

	// initialize
	void Init()
	{
		// This is the only place loginGift is created; Reset clears its fields but never replaces
		// it.
		loginGift = new AS_LoginGift();
	}
	
	IEnumerator GetJSONUpdate() {
		string filePath = Application.persistentDataPath + FILENAME;
		string fileContents = "";;

		if (Application.platform == RuntimePlatform.WindowsEditor)
		{
			// The editor path waits one frame and then reads the file synchronously.
			yield return null;
			StreamReader txtStreamReader = null;
			try 
			{
				txtStreamReader = System.IO.File.OpenText (filePath); 
			}
			catch (Exception e)
			{
				AS_Log.Error("ERROR: Data parsing error. File:" + filePath);
				AS_Log.Error("Exception:" + e.ToString());
				// An open failure ends the coroutine without setting loaded, so loaded stays false
				// and notExist becomes true.
				notExist = true;
				yield break;
			}
			fileContents = txtStreamReader.ReadToEnd();
			txtStreamReader.Close();
			txtStreamReader.Dispose();
		}
		else
		{
			filePath = "file://" + filePath;

			WWW www = new WWW(filePath);
			
			// Elapsed time is summed from Time.deltaTime each frame, so the timeout is measured in
			// scaled game time.
			float elapsedTime = 0.0f;
			while(!www.isDone)
			{
				elapsedTime += Time.deltaTime;
				if(elapsedTime >= AS_Define.DEFAULT_READ_TIMEOUT) break;
				yield return null;
			}
			
			// A timeout and a load error are both reported as a missing file.
			if (www.isDone == false || string.IsNullOrEmpty (www.error) == false)
			{
				AS_Log.Error(string.Format("www fail!\n{0}", www.error));
				AS_Log.Error("ERROR: File not exist:" + filePath);
				notExist = true;
				yield break;
			}
			fileContents = www.text;

			// log elapsed time
			if (AS_GlobalData.Instance.isDebugShowLoadFileLog)
			{
				AS_Log.Log ("Elapased Time: " + elapsedTime + " to load: " + FILENAME);
			}
		}

		try
		{
			JSONObject jsonObject = JSONObject.Parse (fileContents);
			
			if (jsonObject != null)
			{
				ParseLoginGiftTable (jsonObject);
			}
			else
			{
				notExist = true;
				AS_Log.Error("ERROR: Fail to parse JSON file:" + filePath);
			}
			jsonObject = null;
		}
		catch (Exception e)
		{
			// A parse exception is only logged; notExist stays false and loaded is still set
			// below.
			AS_Log.Error("ERROR: Data parsing error. File:" + FILENAME);
			AS_Log.Error("Exception:" + e.ToString());
		}
		
		// loaded is set on every path that reaches this point, including a null parse result or a
		// caught exception.
		loaded = true;
		AS_Log.Log(">>> login gift load, A size: " + loginGift.totalDay);
	}
	
	public void ParseLoginGiftTable(JSONObject jsonObject)
	{
		foreach (KeyValuePair<string, JSONValue> keyValue in jsonObject)
		{
			if (String.Compare (keyValue.Key, "md5", true) == 0)
			{
				md5 = keyValue.Value.Str;
			}
			else if (String.Compare (keyValue.Key, "loginGift", true) == 0)
			{
				if (keyValue.Value.Type == JSONValueType.Array)
				{
					foreach (JSONValue jsonValue in keyValue.Value.Array)
					{
						if (jsonValue.Type == JSONValueType.Object)
						{
							ParseLoginGiftJSONObject(jsonValue.Obj, loginGift);
							// Only the first object in the array is read from the file, while the
							// server reply handler parses all of them.
							break; //only parse the first one
						}
					}
				}
			}
		}
	}

	public void ParseLoginGiftJSONObject(JSONObject jsonObject, AS_LoginGift data)
	{
		// totalDay counts accepted day keys rather than holding the highest day: keys 1, 2 and 3
		// give 3, and keys 1, 2 and 5 also give 3.
		data.totalDay = 0;
		foreach (KeyValuePair<string, JSONValue> keyValue in jsonObject)
		{
			if (String.Compare (keyValue.Key, "month", true) == 0)
			{
				data.month = (int)keyValue.Value.Number;
			}
			else
			{
				int day = 0;
				if (Int32.TryParse (keyValue.Key, out day))
				{
					// Numeric keys outside 1 to 31, such as 0 or 32, are dropped without a
					// warning; only non-numeric keys other than month are logged.
					if (day >= 1 && day <= 31)
					{
						// The gift array is indexed by day number, so slot 0 is never filled here.
						data.gift[day] = ParseInfoJSONObject (keyValue.Value.Obj);
						data.totalDay++;
					}
				}
				else
				{
					AS_Log.Warning("ERROR: ParseLoginGiftJSONObject day is not valid:" + keyValue.Key);
				}
			}
		}
	}

	public AS_LoginGiftInfo ParseInfoJSONObject(JSONObject jsonObject)
	{
		// A new info starts with the default type and count. Each type key sets both type and
		// number, so when several appear the last one read wins.
		AS_LoginGiftInfo gift = new AS_LoginGiftInfo();
		foreach (KeyValuePair<string, JSONValue> keyValue in jsonObject)
		{
			if (String.Compare (keyValue.Key, "m", true) == 0 || String.Compare (keyValue.Key, "money", true) == 0)
			{
				gift.type = AS_LoginGiftType.MONEY;
				gift.number = (int)keyValue.Value.Number;
			}
			else if (String.Compare (keyValue.Key, "f", true) == 0 || String.Compare (keyValue.Key, "friendPoint", true) == 0)
			{
				gift.type = AS_LoginGiftType.FRIEND_POINT;
				gift.number = (int)keyValue.Value.Number;
			}
			else if (String.Compare (keyValue.Key, "s", true) == 0 || String.Compare (keyValue.Key, "magicStone", true) == 0)
			{
				gift.type = AS_LoginGiftType.MAGIC_STONE;
				gift.number = (int)keyValue.Value.Number;
			}
			else if (String.Compare (keyValue.Key, "c", true) == 0 || String.Compare (keyValue.Key, "char", true) == 0)
			{
				gift.type = AS_LoginGiftType.CHARACTER;
				gift.number = (int)keyValue.Value.Number;
			}
			else if (String.Compare (keyValue.Key, "i", true) == 0 || String.Compare (keyValue.Key, "item", true) == 0)
			{
				gift.type = AS_LoginGiftType.ITEM;
				gift.number = (int)keyValue.Value.Number;
			}
			else if (String.Compare (keyValue.Key, "gacha", true) == 0)
			{
				gift.type = AS_LoginGiftType.GACHA_TICKET;
				gift.number = (int)keyValue.Value.Number;
			}
            else if (String.Compare(keyValue.Key, "stamina", true) == 0)
			{
				gift.type = AS_LoginGiftType.STAMINA_TICKET;
				gift.number = (int)keyValue.Value.Number;
			}
			else if (String.Compare (keyValue.Key, "continue", true) == 0)
			{
				gift.type = AS_LoginGiftType.CONTINUE_TICKET;
				gift.number = (int)keyValue.Value.Number;
			}
            else if (String.Compare(keyValue.Key, "energy", true) == 0 || String.Compare(keyValue.Key, "energyTicket", true) == 0)
            {
                gift.type = AS_LoginGiftType.ENERGY_TICKET;
                gift.number = (int)keyValue.Value.Number;
            }
            else if (String.Compare(keyValue.Key, "quest", true) == 0 || String.Compare(keyValue.Key, "questTicket", true) == 0)
            {
                gift.type = AS_LoginGiftType.QUEST_TICKET;
                gift.number = (int)keyValue.Value.Number;
            }
            else if (String.Compare(keyValue.Key, "count", true) == 0)
            {
                // count is kept apart from type and number and is read whatever type is set.
                gift.count = (int)keyValue.Value.Number;
            }
            else if (String.Compare(keyValue.Key, "gachaEx", true) == 0 || String.Compare(keyValue.Key, "exGacha", true) == 0)
            {
                gift.type = AS_LoginGiftType.GACHA_TICKET_EX;
                gift.number = (int)keyValue.Value.Number;
            }
		}
		return gift;
	}

	public void LoadData()
	{
		// Reset runs first so loaded stays false until the coroutine finishes.
		Reset ();
		StartCoroutine(GetJSONUpdate());
	}

	public void Reset()
	{
		// Reset leaves md5 and the existing gift entries in place.
		loginGift.month = 0;
		loginGift.totalDay = 0;
		loaded = false;
		notExist = false;
	}

	// Save to file
	public void SaveData()
	{
		string filePath = Application.persistentDataPath + FILENAME;
		JSONObject jsonObject = new JSONObject ();
		JSONArray array = new JSONArray ();
			JSONObject monthly = new JSONObject();
			monthly.Add ("month", (double)loginGift.month);
			// Days are written from 1 up to totalDay, so the file matches memory only when the
			// days run contiguously from 1.
			for (int d =1; d <= loginGift.totalDay; d++)
			{
				JSONObject dayInfo = new JSONObject();
				// Short keys are written for money, friend points, magic stones, characters and
				// items, and long keys for the rest; ParseInfoJSONObject accepts both forms.
				switch (loginGift.gift[d].type)
				{
				case AS_LoginGiftType.MONEY:
					dayInfo.Add ("m", (double)loginGift.gift[d].number);
					break;
				case AS_LoginGiftType.FRIEND_POINT:
					dayInfo.Add ("f", (double)loginGift.gift[d].number);
					break;
				case AS_LoginGiftType.MAGIC_STONE:
					dayInfo.Add ("s", (double)loginGift.gift[d].number);
					break;
				case AS_LoginGiftType.CHARACTER:
					dayInfo.Add ("c", (double)loginGift.gift[d].number);
					// count is saved only for characters and items.
					dayInfo.Add ("count", (double)loginGift.gift[d].count);
					break;
				case AS_LoginGiftType.ITEM:
					dayInfo.Add ("i", (double)loginGift.gift[d].number);
					dayInfo.Add ("count", (double)loginGift.gift[d].count);
					break;
				case AS_LoginGiftType.GACHA_TICKET:
					dayInfo.Add ("gacha", (double)loginGift.gift[d].number);
					break;
                case AS_LoginGiftType.STAMINA_TICKET:
                    dayInfo.Add("stamina", (double)loginGift.gift[d].number);
                    break;
				case AS_LoginGiftType.CONTINUE_TICKET:
					dayInfo.Add ("continue", (double)loginGift.gift[d].number);
					break;
                case AS_LoginGiftType.GACHA_TICKET_EX:
                    dayInfo.Add("gachaEx", (double)loginGift.gift[d].number);
                    break;
                case AS_LoginGiftType.ENERGY_TICKET:
                    dayInfo.Add("energy", (double)loginGift.gift[d].number);
                    break;
                case AS_LoginGiftType.QUEST_TICKET:
                    dayInfo.Add("quest", (double)loginGift.gift[d].number);
                    break;
				}
				monthly.Add (d.ToString (), dayInfo);
			}
			// The array always holds one month object, which is the form ParseLoginGiftTable reads
			// back.
			array.Add (monthly);
		jsonObject ["md5"] = md5;
		jsonObject ["loginGift"] = array;
		// WriteAllText replaces any existing file.
		System.IO.File.WriteAllText (filePath, jsonObject.ToTabString());
	}
}
