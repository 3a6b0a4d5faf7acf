using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Boomlagoon.JSON;

// AS_GlobalData: the parsers of the server's replies. The replies name the fields of the data classes
// (AS_CharData, AS_FriendData, AS_Gift...) as their keys, in any case, as the save file does.
public partial class AS_GlobalData
{
	/// <summary>A character: UID, ID, level, exp, skillLevel, breakMaxSync, addHp..addHel2, terrainSkillID/Level, weaponSlot.</summary>
	public void ParseCharDataJSONObject(JSONObject jsonObject, AS_CharData data)
	{
		ParseFields(jsonObject, data);
	}

	/// <summary>A player as a friend: UID, playerName, playerRank, favor, isFavourite, onlineTimeDiff, playerTitle, leaderChar (a character).</summary>
	public void ParseFriendDataJSONObject(JSONObject jsonObject, AS_FriendData data)
	{
		ParseFields(jsonObject, data);
	}

	/// <summary>A gift: giftUID, time, endTime, subject, content and what it holds (magicStone, money, charID, itemID, exTicketID...).</summary>
	public void ParseGiftJSONObject(JSONObject jsonObject, AS_Gift gift)
	{
		ParseFields(jsonObject, gift);
	}

	/// <summary>A mail: mailUID, fromPlayerUID, fromPlayerName, time, subject, content.</summary>
	public void ParseMailJSONObject(JSONObject jsonObject, AS_Mail mail)
	{
		ParseFields(jsonObject, mail);
	}

	/// <summary>A party: charLeader, friendSlot, charUID (the slots' character UIDs).</summary>
	public void ParsePartyJSONObject(JSONObject jsonObject, AS_PartyData party)
	{
		ParseFields(jsonObject, party);
	}

	/// <summary>The player: playerName, playerRank, playerExp, playerMoney, magicStone, freeMagicStone, friendPoint, stamina, limits...</summary>
	public void ParsePlayerJSONObject(JSONObject jsonObject)
	{
		ParseFields(jsonObject, playerData);
	}

	/// <summary>The tickets: gachaTicket, staminaTicket, continueTicket, energyTicket, questTicket, exchangePoint.</summary>
	public void ParseSystemItem(JSONObject jsonObject)
	{
		ParseFields(jsonObject, systemItem);
	}

	/// <summary>The items: item ID -> count.</summary>
	public void ParseItemList(JSONObject jsonObject)
	{
		ParseCountList(jsonObject, itemData);
	}

	/// <summary>The gacha tickets and other counted goods: ticket ID -> count.</summary>
	public void ParseExGachaTicketList(JSONObject jsonObject)
	{
		ParseCountList(jsonObject, exGachaTicket);
	}

	/// <summary>
	/// Entries are appended, never merged with ones the list already holds.
	/// </summary>
	static void ParseCountList(JSONObject jsonObject, List<AS_ItemData> list)
	{
		foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			int id;
			// Keys that are not integers are skipped. The count is cut toward zero, so 2.9 gives
			// 2.
			if (int.TryParse(pair.Key, out id))
				list.Add(new AS_ItemData(id, (int)pair.Value.Number));
		}
	}

	/// <summary>The date of the server: year, month.</summary>
	public void ParseTimelyInfo(JSONObject jsonObject)
	{
		foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			// Matches the key in any case, so "Year" sets curYear. Other keys are ignored.
			if (string.Compare(pair.Key, "year", true) == 0) curYear = (int)pair.Value.Number;
			else if (string.Compare(pair.Key, "month", true) == 0) curMonth = (int)pair.Value.Number;
		}
	}

	/// <summary>The upgrade rate-up event: element 0 for every element, else that element.</summary>
	public void ParseCharUpgradeRateUpInfo(JSONObject jsonObject)
	{
		JSONValue element = jsonObject.GetValue("element");
		// Without an element key, the bonus state and the element are left as they were.
		if (element == null) return;
		rateUpElement = (int)element.Number;
		// Element 3 gives SingleElement with rateUpElement 3, and element 0 gives AllElement.
		charUpgradeBonus = rateUpElement == 0 ? CharUpgradeBonusState.AllElement : CharUpgradeBonusState.SingleElement;
	}

	// the keys of the enter-game reply that switch features and set the system's values
	private static readonly string[] SYSTEM_FLAGS = {
		"achievementEnabled", "dailyAchievementEnabled", "giftExchangeEnabled", "giftExchangeEnabled2", "TicTacToeEnabled",
		"newExploreEnabled", "charHeartEnabled", "charDramaEnabled", "charWeaponEnabled", "smeltingEnabled", "airshipEnabled",
		"PlayerTitleEnabled", "VIPEnabled", "CharVoiceEnabled", "GachaProbabilityUp", "abilityEnabled", "battleSnapshotEnabled",
		"buyQuestEnabled", "exchangeTerrainSkillUIEnabled", "inviteCodeEnabled", "keepLeaderSkillEnabled", "newGachaEnabled",
		"newQuestListEnabled", "partyTeamLimitEnabled", "shopPartyTeamLimitEnabled", "sectionKeepSkillEnabled",
		"syncRateUIEnabled", "syncRateUI2Enabled", "haveMiniGameReward",
		"openMainChapter", "expenseWarning1", "expenseWarning2", "expenseWarning3", "maxRaidBossShare", "marqueeTexts",
	};

	/// <summary>The feature switches (number != 0) and system values of a reply: the keys of SYSTEM_FLAGS.</summary>
	public void ParseSystemEnabledFlag(JSONObject jsonObject)
	{
		JSONObject flags = new JSONObject();
		// Only the listed keys pass, so no other key of the reply can set a field of this class by
		// name. The match ignores case, as ParseFields does.
		foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
			if (Array.Exists(SYSTEM_FLAGS, name => string.Compare(name, pair.Key, true) == 0))
				flags.Add(pair.Key, pair.Value);
		ParseFields(flags, this);
	}

	/// <summary>The account a used inheritance (or rescue) code hands over: inheritanceUID, checksum. The base data is saved.</summary>
	public static void ParseInheritanceObject(JSONObject jsonObject)
	{
		JSONValue uid = jsonObject.GetValue("inheritanceUID");
		// A missing UID or a UID of 0 hands over no account: nothing changes and nothing is saved.
		if (uid == null || (int)uid.Number == 0) return;
		Instance.playerData.UID = (int)uid.Number;
		JSONValue checksum = jsonObject.GetValue("checksum");
		if (checksum != null) Instance.playerData.checksum = (uint)checksum.Number;
		// The new UID is written to the base data file at once, before baseLoaded is set.
		Instance.SaveBaseData(Instance.GetBaseDataPath());
		Instance.baseLoaded = true;
	}

	#region the fields of an object and JSON
	/// <summary>
	/// IgnoreCase lets a key match a member in any case, so "uid" sets UID.
	/// </summary>
	const BindingFlags MEMBERS = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;

	// Sets the public fields (and settable properties) of target that the keys name.
	static void ParseFields(JSONObject jsonObject, object target)
	{
		Type type = target.GetType();
		foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			FieldInfo f = type.GetField(pair.Key, MEMBERS);
			// A field wins over a property of the same name. Keys naming no member are ignored.
			PropertyInfo p = f == null ? type.GetProperty(pair.Key, MEMBERS) : null;
			// Readonly fields are skipped. The current value is passed on so that arrays and
			// objects are filled in place.
			if (f != null && !f.IsInitOnly)
				f.SetValue(target, FromJSON(pair.Value, f.FieldType, f.GetValue(target)));
			else if (p != null && p.CanWrite)
				p.SetValue(target, FromJSON(pair.Value, p.PropertyType, p.GetValue(target, null)), null);
		}
	}

	// A value of the type from JSON. Arrays keep their length if the JSON is shorter; objects are parsed into the current one.
	static object FromJSON(JSONValue value, Type type, object current)
	{
		if (type == typeof(string)) return value.Str;
		// Accepts true and false, or a number where 0 is false and anything else is true.
		if (type == typeof(bool)) return value.Type == JSONValueType.Boolean ? value.Boolean : value.Number != 0;
		if (type.IsEnum) return Enum.ToObject(type, (int)value.Number);
		// Convert.ChangeType rounds to the nearest even number, unlike the int casts elsewhere:
		// 2.5 gives 2 and 3.5 gives 4. A number outside the type's range throws OverflowException.
		if (type.IsPrimitive) return Convert.ChangeType(value.Number, type);
		if (type.IsArray)
		{
			Array old = (Array)current;
			// A current length of 5 with 3 JSON items gives 5 elements, the first 3 replaced and
			// the last 2 kept. 7 JSON items give 7 elements.
			int length = Math.Max(old == null ? 0 : old.Length, value.Array.Length);
			Array array = Array.CreateInstance(type.GetElementType(), length);
			if (old != null) Array.Copy(old, array, old.Length);
			for (int i = 0; i < value.Array.Length; i++)
				array.SetValue(FromJSON(value.Array[i], type.GetElementType(), array.GetValue(i)), i);
			return array;
		}
		// A list is built anew from the JSON, not merged. Its type needs a parameterless
		// constructor and one generic argument.
		if (typeof(IList).IsAssignableFrom(type))
		{
			IList list = (IList)Activator.CreateInstance(type);
			foreach (JSONValue v in value.Array)
				list.Add(FromJSON(v, type.GetGenericArguments()[0], null));
			return list;
		}
		// A nested object is filled in place, so its members absent from the JSON keep their
		// values. A null one is created first.
		object target = current ?? Activator.CreateInstance(type);
		ParseFields(value.Obj, target);
		return target;
	}

	// The JSON of a value: numbers, strings, bools, arrays and lists, objects by their public fields and properties.
	static JSONValue ToJSON(object value)
	{
		if (value is string) return (string)value;
		if (value is bool) return (bool)value;
		// This must follow the string and bool tests, as both are IConvertible. An enum is written
		// as its number, which FromJSON reads back.
		if (value is IConvertible) return Convert.ToDouble(value);
		// This must come after the string test, as a string is IEnumerable too.
		if (value is IEnumerable)
		{
			JSONArray array = new JSONArray();
			foreach (object o in (IEnumerable)value) array.Add(ToJSON(o));
			return array;
		}
		JSONObject json = new JSONObject();
		foreach (FieldInfo f in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			if (f.GetValue(value) != null) json.Add(f.Name, ToJSON(f.GetValue(value)));
		foreach (PropertyInfo p in value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			if (p.CanRead && p.CanWrite && p.GetValue(value, null) != null) json.Add(p.Name, ToJSON(p.GetValue(value, null)));
		return json;
	}
	#endregion
}
