/*
 * Loads gift-exchange shop definitions from a fixed list of data files and sends exchange requests
 * whose server replies update the player's global state. MS_GiftExchangeTable is a persistent
 * singleton whose Start calls LoadData, and LoadData fetches each named file in turn. Each file's
 * "giftExchange" object becomes an MS_GiftExchangeDefine, and that object's giftList entries
 * become MS_GiftExchangeGoodsDefine records. The loaded flag turns true only after every file has
 * been tried, so ShopList is complete only once it is set. MS_ClientExchangeGift posts shop, gift
 * and shard IDs, and ParseReply writes currencies, items, characters, tickets and per-gift
 * exchange counts into AS_GlobalData.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using Boomlagoon.JSON;

//公會商店定義檔
public class MS_GiftExchangeGoodsDefine{
	public int		id;
	public string	name;
	public int		money			= 0;
	public int		magicStone		= 0;
	public int		friendPoint		= 0;
	public int		exchangePoint	= 0;
	public int		exTicketID		= 0;
	public int		exTicketCount	= 0;
	public int		discount		= 0;
	public int		maxCount		= 0;
	public bool 	random			= false;
	public string 	startTime;
	public string 	endTime;
	public AS_Gift 	gift;
	
	/// <summary>
	/// Keys match case-insensitively and unknown keys are ignored, so absent fields keep their
	/// defaults. The plain and localized name keys both assign name, so whichever comes later in
	/// the object wins.
	/// </summary>
	public void ParseJson(JSONObject JObj){
		var localPath = AS_Define.GetLocalizationPath();
		foreach(KeyValuePair<string, JSONValue> child in JObj){
			if(string.Compare(child.Key,"id",true)==0){
				// The cast truncates toward zero, so 12.9 becomes 12; every numeric field below is
				// read the same way.
				id = (int)child.Value.Number;
			}
			else if(string.Compare(child.Key,"name",true)==0){
				name = child.Value.Str;
			}
			else if(string.Compare(child.Key,"name"+localPath,true)==0){
				name = child.Value.Str;
			}
			else if(string.Compare(child.Key,"money",true)==0
				|| string.Compare(child.Key,"m",true)==0
			){
				money = (int)child.Value.Number;
			}
			else if(string.Compare(child.Key,"magicStone",true)==0
				|| string.Compare(child.Key,"s",true)==0
			){
				magicStone = (int)child.Value.Number;
			}
			else if(string.Compare(child.Key,"friendPoint",true)==0){
				friendPoint = (int)child.Value.Number;
			}
			else if(string.Compare(child.Key,"exchangePoint",true)==0){
				exchangePoint = (int)child.Value.Number;
			}
			else if(string.Compare(child.Key,"exTicketID",true)==0 
				|| string.Compare(child.Key,"exGacha",true)==0
				|| string.Compare(child.Key,"exGachaTicketID",true)==0
			){
				exTicketID = (int)child.Value.Number;
			}
			else if(string.Compare(child.Key,"exTicketCount",true)==0 
				|| string.Compare(child.Key,"exGachaCount",true)==0
				|| string.Compare(child.Key,"exGachaTicketCount",true)==0
			){
				exTicketCount = (int)child.Value.Number;
			}
			else if(string.Compare(child.Key,"discount",true)==0){
				discount = (int)child.Value.Number;
			}
			else if(string.Compare(child.Key,"maxCount",true)==0){
				maxCount = (int)child.Value.Number;
			}
			else if(string.Compare(child.Key,"random",true)==0){
				// Any nonzero number, negative included, counts as true.
				random = (child.Value.Number!=0);
			}else if(string.Compare(child.Key,"startTime",true)==0){
				startTime = child.Value.Str;
			}
			else if(string.Compare(child.Key,"endTime",true)==0){
				endTime = child.Value.Str;
			}
			else if(string.Compare(child.Key,"gift",true)==0){
				// A fresh AS_Gift is built for each "gift" key, so a later key replaces an earlier
				// one.
				gift = new AS_Gift();
				AS_GlobalData.Instance.ParseGiftJSONObject(child.Value.Obj,gift);
			}
		}				
	}	
}

//公會商店定義檔
public class MS_GiftExchangeDefine{
	public int id			= 0;
	public int icon			= 0;
	public string name;
	public string startTime;
	public string endTime;
	public bool onlyOne		= false;
	/// <summary>
	/// Unlike the goods prices, these currency fields are flags. ParseJson sets them true only for
	/// a positive number, so 0 or -1 leaves them false.
	/// </summary>
	public bool money		= false;
	public bool magicStone	= false;
	public bool friendPoint	= false;
	public bool exchangePoint	= false;
	public int exTicketID	= 0;
	public int resetTime	= 0;
	/// <summary>
	/// Filled by appending, so parsing twice into the same object repeats the prices.
	/// </summary>
	public List<int> resetPrice = new List<int>();
	public int random		= 0;
	public bool canReset	= false;
	public List<MS_GiftExchangeGoodsDefine> goodsList = new List<MS_GiftExchangeGoodsDefine>();

	public void ParseJson(JSONObject JObj){
		var localPath = AS_Define.GetLocalizationPath();
		foreach(KeyValuePair<string,JSONValue> child in JObj){
			if(string.Compare(child.Key,"id",true)==0){
				id = (int)child.Value.Number;
			}else if(string.Compare(child.Key,"icon",true)==0){
				icon = (int)child.Value.Number;
			}
			else if(string.Compare(child.Key,"name",true)==0){
				name = child.Value.Str;
			}
			else if(string.Compare(child.Key,"name"+localPath,true)==0){
				name = child.Value.Str;
			}
			else if(string.Compare(child.Key,"onlyOne",true)==0){
				onlyOne = (child.Value.Number!=0);
			}
			else if(string.Compare(child.Key,"startTime",true)==0){
				startTime = child.Value.Str;
			}
			else if(string.Compare(child.Key,"endTime",true)==0){
				endTime = child.Value.Str;
			}
			else if(string.Compare(child.Key,"money",true)==0
				|| string.Compare(child.Key,"m",true)==0
			){
				money = child.Value.Number>0;
			}
			else if(string.Compare(child.Key,"magicStone",true)==0
				|| string.Compare(child.Key,"stone",true)==0
				|| string.Compare(child.Key,"s",true)==0
			){
				magicStone = child.Value.Number>0;
			}
			else if(string.Compare(child.Key,"friendPoint",true)==0){
				friendPoint = child.Value.Number>0;
			}
			else if(string.Compare(child.Key,"exchangePoint",true)==0){
				exchangePoint = child.Value.Number>0;
			}
			else if(string.Compare(child.Key,"exTicketID",true)==0
				|| string.Compare(child.Key,"exGacha",true)==0
				|| string.Compare(child.Key,"exGachaTicketID",true)==0
			){
				exTicketID = (int)child.Value.Number;
			}
			else if(string.Compare(child.Key,"resetTime",true)==0){
				resetTime = (int)child.Value.Number;
			}
			else if(string.Compare(child.Key,"resetPrice",true)==0){
				// Values that are not arrays are ignored, which leaves the list unchanged.
				if(child.Value.Type == JSONValueType.Array){
					foreach(var v in child.Value.Array)
						resetPrice.Add((int)v.Number);
				}
			}
			else if(string.Compare(child.Key,"random",true)==0){
				random = (int)child.Value.Number;
			}
			else if(string.Compare(child.Key,"canReset",true)==0){
				canReset = (child.Value.Number!=0);
			}
			else if(string.Compare(child.Key,"giftList",true)==0){
				// giftList must be a JSON object: its keys are ignored, and each value is parsed
				// as one goods entry in iteration order.
				if(child.Value.Type == JSONValueType.Object){
					foreach(var v in child.Value.Obj){
						MS_GiftExchangeGoodsDefine giftDef = new MS_GiftExchangeGoodsDefine();
						giftDef.ParseJson(v.Value.Obj);
						goodsList.Add(giftDef);
						
					}
				}
			}
		}
	}	
}

//兌換數據
public class MS_GiftExchangeData {
	public string id						= "";
	public double NextResetTime				= 0;
	public int ResetCount 					= 0;
	public List<int> giftList 	= new List<int>();

	public void ParseJson(JSONObject JObj){
		Debug.Log("MS_GiftExchangeData.ParseJson \n" + JObj.ToString());
		
		foreach (KeyValuePair<string,JSONValue> child in JObj){
			if(string.Compare(child.Key,"nextResetTime",true)==0){
				// Kept as a double without truncation, unlike ResetCount.
				NextResetTime = child.Value.Number;
			}
			else if(string.Compare(child.Key,"resetCount",true)==0){
				ResetCount = (int)child.Value.Number;
			}
			else if(string.Compare(child.Key,"gift",true)==0){
				AS_Log.Log(">>> GiftExchange ID : "+child.Key);
				// The list is cleared only when "gift" is an array, and non-number elements are
				// skipped: [3,"x",5] yields [3,5].
				if(child.Value!=null && child.Value.Type == JSONValueType.Array){
					giftList.Clear();
					foreach(var v in child.Value.Array){
						if(v.Type == JSONValueType.Number){
							AS_Log.Log(">>> gift ID : "+v.Number);
							giftList.Add((int)v.Number);
						}
					}
				}
			}
		}
	}
}

public class MS_GiftExchangeTable : MonoBehaviour {
	/// <summary>
	/// Files load in this order, and ShopList follows it. ParseJsonID picks out IDs by searching
	/// these names for substrings.
	/// </summary>
	readonly string[] NAME_LIST = new string[]{
		"AS_GiftExchangeNormal",
		"AS_GiftExchangeTime",
		"AS_GiftExchangeVIP",
		"AS_GiftExchangePVP",
		"AS_GiftExchangeMaze",
		"AS_GiftExchangeGuild",
		"AS_GiftExchangeOther",
		"AS_GiftExchangeEvent1",
		"AS_GiftExchangeEvent2",
		"AS_GiftExchangeEvent3",
		"AS_GiftExchangeEvent4",
		"AS_GiftExchangeEvent5"
	};
	//================================================================================
	public bool loaded 									= false;
	/// <summary>
	/// Set when any file yields no text. LoadData and Reset never clear it, so it stays true after
	/// a later successful reload.
	/// </summary>
	public bool notExist								= false;
	/// <summary>
	/// Filled by ParseJsonID from the "id" of the matching file, and 0 when that file is missing or
	/// has no id.
	/// </summary>
	public int VIPID = 0;
	public int GuildID = 0;
	public int PVPID = 0;
	public int TimeID = 0;
	//================================================================================
	public static MS_GiftExchangeTable instance		= null;
	
	/// <summary>
	/// Returns the cached instance, or else one found in the scene, or else a new GameObject with
	/// the component added. Adding the component runs Awake at once, which registers it and keeps
	/// it across scene loads.
	/// </summary>
	public static MS_GiftExchangeTable Instance{
		get{
			if(instance == null){
				instance = (MS_GiftExchangeTable)GameObject.FindObjectOfType(typeof(MS_GiftExchangeTable)); 
				if(instance == null){
					GameObject go = new GameObject();
					go.name = "GiftExchangeTable";
					instance = go.AddComponent(typeof(MS_GiftExchangeTable)) as MS_GiftExchangeTable;
				}
			}
			return instance;
		}		
	}

	private void Awake (){
		// The first instance is kept. Any later one destroys its whole GameObject, so only one
		// table holds data.
		if (instance == null) {
			instance = this;
			DontDestroyOnLoad(gameObject);				
		} else {
			Destroy (gameObject);
		}		
		
	}

	private void Start () {
		LoadData();
	}
	
	//=============================================
	// Data accessing
	//=============================================
	public List<MS_GiftExchangeDefine> ShopList;
	
	public void LoadData(){
		loaded = false;
		// A new list is assigned rather than the old one cleared, so references taken earlier keep
		// the old contents.
		ShopList = new List<MS_GiftExchangeDefine>();
		StartCoroutine(GetJSONUpdate());
	}
	
	IEnumerator GetJSONUpdate(){	
		// Each file coroutine is awaited before the next starts, so entries are appended in
		// NAME_LIST order.
		for(int i=0; i<NAME_LIST.Length; i++){
			yield return StartCoroutine(GetFileJSONUpdate(NAME_LIST[i]));
		}
		// Still reached when files are missing or fail to parse, because those cases only log or
		// break out of the inner coroutine.
		loaded = true;
	}

	IEnumerator GetFileJSONUpdate(string filename){
		string path  = "";
		string json = "";

		// The debug flag selects the bundle under persistentDataPath even in the editor. In the
		// editor without the flag, path stays empty and loading goes straight to Resources.
		if(AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle){
			path = "file:///" + Application.persistentDataPath + "/GameData/" + filename + ".unity3d";
		}else if(Application.platform != RuntimePlatform.WindowsEditor && Application.platform != RuntimePlatform.OSXEditor){
			path = "file://" + Application.persistentDataPath + "/GameData/" + filename + ".unity3d";
		}

		if(!string.IsNullOrEmpty(path)){
			var www = new WWW(path);
			yield return www;
			if(!string.IsNullOrEmpty(www.error)){
				AS_Log.Error(string.Format ("www fail!\n{0}", www.error));
				AS_Log.Error("ERROR: File not exist:" + path);
			}else{
				AS_Log.Log("www load file complete : " + path);
				// The bundle's main asset is turned into text with ToString. Unload(false) frees
				// the bundle but leaves loaded objects alive.
				if(www.assetBundle!=null){
					if(www.assetBundle.mainAsset!=null)
						json = www.assetBundle.mainAsset.ToString();
					www.assetBundle.Unload(false);
				}
			}
			www.Dispose();
		}

		// Fallback when the bundle is absent, failed or empty: the TextAsset "GameData/<filename>"
		// from Resources, loaded without an extension.
		if(string.IsNullOrEmpty(json)){
			TextAsset txt = (TextAsset)Resources.Load("GameData/" + filename);
			if(txt!=null) json = txt.text;
		}

		// With no text from either source, this file adds nothing to ShopList.
		if(string.IsNullOrEmpty(json)){ 
			notExist = true;
			yield break;
		}

		// Parsing runs on the following frame.
		yield return null;

		// Parse exceptions are logged and swallowed, so the remaining files still load.
		try{
			JSONObject JObj = JSONObject.Parse(json);
			if(JObj != null){
				// Both calls read the same "giftExchange" object: the ID is recorded first, then
				// the definition is appended.
				ParseJsonID(JObj, filename);
				ParseJson(JObj);
			}else{
				AS_Log.Error("ERROR: Fail to parse JSON file:" + filename);
			}
		}catch (System.Exception e){
			AS_Log.Error("ERROR: Data parsing error. File:" + filename);
			AS_Log.Error("Exception:" + e);
		}
	}

	//解析數據
	public void ParseJson(JSONObject JObj){
		// Only the top-level "giftExchange" key is used, and a file without it adds nothing.
		var giftExchangeValue = JObj.GetValue("giftExchange");
		if(giftExchangeValue != null) {
			MS_GiftExchangeDefine tmpDef = new MS_GiftExchangeDefine();
			tmpDef.ParseJson(giftExchangeValue.Obj);
			ShopList.Add(tmpDef);
		}
	}


	public void ParseJsonID(JSONObject JObj,string fileName)
	{
		var giftExchangeValue = JObj.GetValue("giftExchange");
		if(giftExchangeValue != null) {
			foreach(var child in giftExchangeValue.Obj) {
				if(string.Compare(child.Key,"id",true)==0){
					// The first matching substring wins, in the order Guild, PVP, VIP, Time.
					// "AS_GiftExchangePVP" fails the Guild test and sets PVPID. Files matching
					// none of them set no ID.
					if(fileName.IndexOf("Guild") != -1)
						GuildID = (int)child.Value.Number;
					else if(fileName.IndexOf("PVP") != -1)
						PVPID = (int)child.Value.Number;
					else if(fileName.IndexOf("VIP") != -1)
						VIPID = (int)child.Value.Number;
					else if(fileName.IndexOf("Time") != -1)
						TimeID = (int)child.Value.Number;
				}
			}
		}
	}

	
	/// <summary>
	/// Clears only the list and the flag; the shop IDs and notExist keep their values.
	/// </summary>
	public void Reset(){		
		ShopList.Clear();
		loaded = false;
	}
	
	public void Reload(){
		Reset();
		// Runs a full collection between dropping the old list and starting the new load.
		System.GC.Collect();
		LoadData();
	}
}


public class MS_ClientExchangeGift : AS_Client {
	//=======================================================================
	public bool result				= false;
	public string promptMsg			= "";
	public string errorMsg			= "";
	
	public int UID					= 0;
	
	//=======================================================================
	int ID = 0;
	AS_Gift gift = null;
	
	/// <summary>
	/// Resets result and UID before the request, and stores giftID in ID so that ParseReply can
	/// file the returned "newCount" under it. The fields are added after BuildData.
	/// </summary>
	public void Execute(int shopID, int giftID, int shardID){
		url = AS_GlobalData.Instance.serverPath + "/as_exchange_gift_2.php";
		
		isWaiting = true;
		result			= false;
		UID				= 0;
		ID = giftID;
		
		BuildData();
		AddField("shopID", shopID);
		AddField("giftID", giftID);
		AddField("shardID", shardID);
		SendRequest_2();
	}
	
	public bool CheckReply(){
		return InternalCheckReply(false);
	}
	
	/// <summary>
	/// Reads every reply key, writing most values straight into AS_GlobalData. Item and
	/// extra-ticket pairs are collected first and applied after the loop, so their keys may arrive
	/// in any order: {"item":7,"itemCount":3} leads to one UpdateItemCount(7,3).
	/// </summary>
	protected override bool ParseReply(JSONObject jsonObject){
		int gotItem		= 0;
		int gotItemCount= 0;
		
		int exGachaTicketID			= 0;
		int exGachaTicketCount		= 0;
		
		foreach(var child in jsonObject){
			if(string.Compare(child.Key,"result",true)==0){
				// This value is also the method's return value.
				result = (int)child.Value.Number!=0;
			}
			else if(string.Compare(child.Key,"serverParseError",true)==0){
				serverParseError = (int)child.Value.Number!=0;
			}
			else if(string.Compare(child.Key,"versionFail",true)==0){
				versionFail = (int)child.Value.Number!=0;
			}
			else if(string.Compare(child.Key,"promptMsg",true)==0){
				promptMsg = child.Value.Str;
			}
			else if(string.Compare(child.Key,"UID",true)==0){
				UID = (int)child.Value.Number;
			}
			//sytem new
			else if(string.Compare(child.Key,"newMoney",true)==0){
				// Money and both magic-stone fields set isDirty; friend points and tickets below
				// do not.
				AS_GlobalData.Instance.isDirty = true;
				AS_GlobalData.Instance.playerData.playerMoney = (int)child.Value.Number;
			}
			else if(string.Compare(child.Key,"newMagicStone",true)==0
				|| string.Compare(child.Key,"magicStone",true)==0
			){
				AS_GlobalData.Instance.isDirty = true;
				AS_GlobalData.Instance.playerData.magicStone = (int)child.Value.Number;
				
			}
			else if(string.Compare(child.Key,"freeMagicStone",true)==0
				|| string.Compare(child.Key,"newFreeMagicStone",true)==0
			){
				AS_GlobalData.Instance.isDirty = true;
				AS_GlobalData.Instance.playerData.freeMagicStone = (int)child.Value.Number;
				
			}
			else if(string.Compare(child.Key,"newFriendPoint",true)==0){
				AS_GlobalData.Instance.playerData.friendPoint = (int)child.Value.Number;
			}
				
			else if(string.Compare(child.Key,"item",true)==0){
				gotItem = (int)child.Value.Number;
			}
			else if(string.Compare(child.Key,"itemCount",true)==0 
				|| string.Compare(child.Key,"newItemCount",true)==0
			){
				gotItemCount = (int)child.Value.Number;
			}
			else if(string.Compare(child.Key,"newCharacter",true)==0){
				if(child.Value.Type == JSONValueType.Array){
					foreach(var charValue in child.Value.Array){
						if(charValue.Type == JSONValueType.Object){
							AS_CharData charData = new AS_CharData();
							AS_GlobalData.Instance.ParseCharDataJSONObject(charValue.Obj, charData);
							AS_GlobalData.Instance.StoreNewCharacter(charData);
						}
					}
				}
			}
			else if(string.Compare(child.Key,"charDataTS",true)==0){
				AS_GlobalData.Instance.charDataTS = (int)child.Value.Number;
			}
			else if(string.Compare(child.Key,"newGacha",true)==0){
				AS_GlobalData.Instance.systemItem.gachaTicket = (int)child.Value.Number;
			}
			else if(string.Compare(child.Key,"newStamina",true)==0){
				AS_GlobalData.Instance.systemItem.staminaTicket = (int)child.Value.Number;
			}
			else if(string.Compare(child.Key,"newContinue",true)==0){
				AS_GlobalData.Instance.systemItem.continueTicket = (int)child.Value.Number;
			}
			else if(string.Compare(child.Key,"newEnergy",true)==0){
				AS_GlobalData.Instance.systemItem.energyTicket = (int)child.Value.Number;
			}
			else if(string.Compare(child.Key,"newQuest",true)==0){
				AS_GlobalData.Instance.systemItem.questTicket = (int)child.Value.Number;
			}
			else if(string.Compare(child.Key,"newExchangePoint",true)==0){
				AS_GlobalData.Instance.systemItem.exchangePoint = (int)child.Value.Number;
			}

			else if(string.Compare(child.Key,"gift",true)==0){
				gift = new AS_Gift();
				AS_GlobalData.Instance.ParseGiftJSONObject(child.Value.Obj,gift);
			}
			else if(string.Compare(child.Key,"newCount",true)==0){
				// Stored under the gift ID from Execute, with the key added the first time. For ID
				// 12 and newCount 3, the entry for 12 becomes 3.
				int useCount = (int)child.Value.Number;
				AS_Log.Log("Exchange gift count : "+useCount);
				if(AS_GlobalData.Instance.giftExchangeCountList.ContainsKey(ID)){
					AS_GlobalData.Instance.giftExchangeCountList[ID] = useCount;
				}else{
					AS_GlobalData.Instance.giftExchangeCountList.Add(ID,useCount);
				}
			}
			else if(string.Compare(child.Key,"exGachaTicketID",true)==0){
				exGachaTicketID = (int)child.Value.Number;
			}
			else if(string.Compare(child.Key,"newExGachaTicketCount",true)==0){
				exGachaTicketCount = (int)child.Value.Number;
			}
			else if(string.Compare(child.Key,"updatedTicketArray",true)==0){
				// Two shapes are accepted: an object keyed by ticket ID strings such as {"5":2},
				// or an array of {"id":5,"count":2}. Keys that fail int.TryParse become 0, and ID
				// 0 is skipped in both shapes.
				if(child.Value.Type == JSONValueType.Object){
					foreach(var v in child.Value.Obj){
						int _id = 0;
						int.TryParse(v.Key, out _id);
						if(_id != 0)
							AS_GlobalData.Instance.UpdateExGachaTicketCount(_id, (int)v.Value.Number);
					}
				}
				else if(child.Value.Type == JSONValueType.Array){
					foreach(var va in child.Value.Array){
						int _id = 0;
						int _count = 0;
						foreach(var v in va.Obj){
							if(string.Compare(v.Key,"id",true)==0)
								_id = (int)v.Value.Number;
							else if(string.Compare(v.Key,"count",true)==0)
								_count = (int)v.Value.Number;
						}
						if(_id !=0)
							AS_GlobalData.Instance.UpdateExGachaTicketCount(_id, _count);
					}
				}
			}
			
		}
		
		// Only a positive item ID is applied; a reply with "itemCount" but no "item" changes
		// nothing.
		if(gotItem>0){
			AS_GlobalData.Instance.UpdateItemCount(gotItem, gotItemCount);
		}
		// Applied after the loop, so for the same ticket this pair overrides any count from
		// updatedTicketArray.
		if(exGachaTicketID>0){
			AS_GlobalData.Instance.UpdateExGachaTicketCount(exGachaTicketID, exGachaTicketCount);
		}
		

		return result;
	}
}
