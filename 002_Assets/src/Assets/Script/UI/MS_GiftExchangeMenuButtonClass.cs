/*
 * Represents one shop in the gift exchange list, showing its icon, name and a once-per-second
 * countdown to its end time; a click passes TableID to the owning main screen's ShowTable.
 */
using UnityEngine;
using System.Collections;

public class MS_GiftExchangeMenuButtonClass : MonoBehaviour
{
	public int TableID;
	public MS_SlotIconClass IconType;
	public TextMesh ShopName;
	public TextMesh EndTime;

	GameObject MainObject;

	public void SetInfo(MS_GiftExchangeDefine data, GameObject mainObject)
	{
		MainObject = mainObject;

		TableID = data.id;

		IconType.SetItemIcon(data.icon);

		ShopName.text = data.name;

		System.DateTime sd;
		// Both times are parsed as "d-M-yyyy H:m:s", and a failed parse leaves DateTime.MinValue.
		// The countdown shows only when the start and end strings differ and span under 360 days,
		// so a 30-day shop shows it and a 400-day shop hides it.
		System.DateTime.TryParseExact(data.startTime, "d-M-yyyy H:m:s", null, System.Globalization.DateTimeStyles.None, out sd);
		System.DateTime ed;
		System.DateTime.TryParseExact(data.endTime, "d-M-yyyy H:m:s", null, System.Globalization.DateTimeStyles.None, out ed);
		EndTime.gameObject.SetActive(data.startTime != data.endTime && ((ed-sd).TotalDays < 360));
		if(EndTime.gameObject.activeSelf == true)
			StartCoroutine(UpdateTime(ed));
	}

	void ButtonClick()
	{
		if(MainObject != null)
		{
			MainObject.GetComponent<MS_GiftExchangeMainClass>().ShowTable(TableID);
		}
	}

	IEnumerator UpdateTime(System.DateTime ed)
	{
		bool loop = true;
		do
		{
			// Local time is shifted back by the server offset in seconds, so the countdown follows
			// server time.
			System.DateTime TimeNow = System.DateTime.Now.AddSeconds(-1 * AS_GlobalData.Instance.serverTSOffset);

			if(TimeNow < ed)
			{
				System.TimeSpan diff = ed - TimeNow;
				// The largest whole unit is used, truncated by the int cast: 1 day 3 hours shows 1
				// with the day text, and 50 minutes 10 seconds shows 50 with the minute text.
				if((int)diff.TotalDays > 0)
				{
					EndTime.text = string.Format(ST.sys(31), ed, (int)diff.TotalDays);
				}
				else if((int)diff.TotalHours > 0)
				{
					EndTime.text = string.Format(ST.sys(32), ed, (int)diff.TotalHours);
				}
				else if((int)diff.TotalMinutes > 0)
				{
					EndTime.text = string.Format(ST.sys(33), ed, (int)diff.TotalMinutes);
				}
				else
				{
					EndTime.text = string.Format(ST.sys(34), ed, (int)diff.TotalSeconds);
				}
			}
			else
			{
				// After the end time the expiry text is shown and the loop stops; otherwise the
				// text refreshes every second.
				EndTime.text = string.Format(ST.sys(9065), ed);
				break;
				// タイムアップ。毎回処理発生するのでここに書かないで送信タイミングで更新する
			}

			yield return new WaitForSeconds(1f);
		}
		while(loop == true);
	}
}
