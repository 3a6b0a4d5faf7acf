/// <summary>
/// Fetches the world boss damage ranking for one event and stores it in the global boss list.
/// Execute records the event ID, sets the server URL, adds the event ID and a 1/0 friend flag, and
/// sends the request. CheckReply then polls for the reply, and ParseReply reads its keys.
/// ParseReply uses the stored EventID to find the boss entry to fill, so it must match the request
/// whose reply is being parsed.
/// </summary>
public class AS_ClientGetAirshipWorldBossLog : AS_Client 
{
	public bool			result				= false;	
	public string		promptMsg			= "";
	public string		errorMsg			= "";

	public int			UID					= 0;
	public int			EventID				= 0;

	public AS_ClientGetAirshipWorldBossLog() 
	{
	}

	public void Execute(int eventID, bool friend) 
	{
		url 				= AS_GlobalData.Instance.serverPath + "/as_get_airship_world_boss_log.php";
		isWaiting			= true;
		// result is reset here, so a reply without a nonzero "result" key reports failure.
		result				= false;

		EventID				= eventID;

		BuildData();
		AddField("eventID", eventID);
		AddField("friend", friend ? 1 : 0);
		SendRequest_2();
	}

	public bool CheckReply() 
	{
		return InternalCheckReply(true);
	}

	protected override bool ParseReply(Boomlagoon.JSON.JSONObject jsonObject)
	{
		// Keys match regardless of case, and unknown keys are skipped. Numbers are cut to int
		// before the zero test, so 2 gives true and 0.5 gives false.
		foreach(var item in jsonObject)
		{
			if(string.Compare(item.Key, "result", true) == 0)
			{
				result					= ((int)item.Value.Number == 0) ? false : true;
			}
			else
			{
				if(string.Compare(item.Key, "serverParseError", true) == 0)
				{
					serverParseError	= ((int)item.Value.Number == 0) ? false : true;
				}
				else
				{
					if(string.Compare(item.Key, "versionFail", true) == 0)
					{
						versionFail		= ((int)item.Value.Number == 0) ? false : true;
					}
					else
					{
						if(string.Compare(item.Key, "promptMsg", true) == 0)
						{
							promptMsg	= item.Value.Str;
						}
						else
						{
							if(string.Compare(item.Key, "UID", true) == 0)
							{
								UID			= (int)item.Value.Number;
							}
							else
							{
								if(string.Compare(item.Key, "damageRank", true) == 0)
								{
									if(item.Value.Type == Boomlagoon.JSON.JSONValueType.Array)
									{
										AS_AirShipWorldBossData eventData = AS_GlobalData.Instance.airShipBossList.Find(x => x.eventID == this.EventID);

										// The list is cleared before it is filled, so each reply
										// replaces the earlier ranking instead of adding to it. A
										// value that is not an array leaves the list as it was.
										eventData.damageList.Clear();

										foreach(var it in item.Value.Array)
										{	
											AS_AirShipWorldBossLogDefine bossData = new AS_AirShipWorldBossLogDefine();
											
											bossData.ParseJSONObject(it.Obj);
											eventData.damageList.Add(bossData);
										}
										
										// Sorts ascending by damage, so 300, 120, 500 become 120,
										// 300, 500. List.Sort is unstable, so entries with equal
										// damage may swap places.
										eventData.damageList.Sort((a, b) => {return a.damage.CompareTo(b.damage);} );
									}

								}
								else
								{
									if(string.Compare(item.Key, "friendDamageRank", true) == 0)
									{
										if(item.Value.Type == Boomlagoon.JSON.JSONValueType.Array)
										{
											AS_AirShipWorldBossData eventData = AS_GlobalData.Instance.airShipBossList.Find(x => x.eventID == this.EventID);

											eventData.friendDamageList.Clear();

											foreach(var it in item.Value.Array)
											{
												AS_AirShipWorldBossLogDefine bossData = new AS_AirShipWorldBossLogDefine();
												
												bossData.ParseJSONObject(it.Obj);
												eventData.friendDamageList.Add(bossData);
											}
											
											// Uses the same ascending order as the full ranking.
											eventData.friendDamageList.Sort((a, b) => {return a.damage.CompareTo(b.damage);} );
										}
									}
								}
							}
						}
					}
				}
			}			
		}
	
		// The damage lists are filled even when result is false.
		return result;
	}
}
