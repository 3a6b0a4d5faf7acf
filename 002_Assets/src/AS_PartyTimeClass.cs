/*
 * Counts down a party-edit time limit, shown as minutes and seconds. StartCountDown starts a
 * coroutine that sets IsStart after one second; until then Update only redraws the text. When time
 * runs out, Update fills the first party's empty non-friend slots with random characters not
 * already in it, makes sure the leader index points at a filled slot, hides the timer text, and
 * may show a timeout message and trigger the quest button.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// AS_PartyTime class.
/// Party edit countdown timer.
/// </summary>
public class AS_PartyTimeClass : MonoBehaviour
{
	public TextMesh txtTime ;
	public float TimeCount;
	bool IsStart=false;
	public static AS_PartyTimeClass instance;

	void Awake()
	{
		TimeCount=120.0f;
		instance=this;
		Destroy(this.gameObject);
	}
	// Use this for initialization
	void Start ()
	{

	}
	
	// Update is called once per frame
	void Update ()
	{
		// The integer casts truncate: 75.4 seconds shows as 01:15.
		txtTime.text=
			string.Format("剩餘時間：{0:D2}:{1:D2}",(int)(TimeCount/60.0f),(int)(TimeCount%60.0f));
		if(IsStart)
		{
			TimeCount-=UnityEngine.Time.deltaTime;
			if(TimeCount<0)
			{
				// Clearing IsStart here makes the auto-fill below run only once.
				TimeCount=0;
				IsStart=false;
				AS_PartyData PtyData=AS_GlobalData.Instance.partyData[0];
				int startIdx=AS_GlobalData.Instance.PartySize(0);
				
				// One pick per free member place: for example, MAX_PARTY_MEMBER 5 with 3 members
				// gives 2 picks.
				for(int i=0;i<AS_Define.MAX_PARTY_MEMBER-startIdx;i++)
				{
					// Without this check, the random retry loop below would never end once every
					// valid character is in the party.
					if(!HasCandidate(PtyData))break;
					bool IsFill=false;
					while(!IsFill)
					{
						//隨機
						int index=UnityEngine.Random.Range(0,AS_GlobalData.Instance.validCharList.Count);
						
						AS_CharData tmpChar=AS_GlobalData.Instance.FindCharByID(AS_GlobalData.Instance.validCharList[index]);
						if(tmpChar==null)continue;
						//檢查ID是否存在隊伍
						bool IsAlready=false;
						for(int j=0;j<AS_Define.MAX_PARTY_SLOT;j++)
						{
							if(PtyData.charUID[j]==0)continue;
							if(PtyData.charUID[j]==tmpChar.UID)IsAlready=true;
						}
						if(IsAlready==true)continue;
						//檢查哪個欄位是空的填上去(尋找輔助者)
						for(int j=0;j<AS_Define.MAX_PARTY_SLOT;j++)
						{
							// If no empty non-friend slot exists, nothing is placed, but IsFill
							// still ends the retry loop.
							if(PtyData.charUID[j]==0&&j!=PtyData.friendSlot)
							{
								PtyData.charUID[j]=tmpChar.UID;
								break;
							}
						}
						
						IsFill=true;//尋找完畢  跳出迴圈
					}
				}
				// An empty leader slot moves to the lowest-index filled slot, and stays unchanged
				// if every slot is empty.
				if(PtyData.charUID[PtyData.charLeader]==0)
				{
					for(int i=0;i<AS_Define.MAX_PARTY_SLOT;i++)
					{
						if(PtyData.charUID[i]!=0)
						{
							PtyData.charLeader=i;
							break;
						}
					}
				}
				txtTime.gameObject.SetActive(false);
				if(AS_MainInfoClass .instance!=null || AS_PartyEditClass.instance!=null)
				{
					AS_MessageClass.Show("Time Out!");
					AS_MainButtonBarClass.instance.QuestButtonClick();
				}
			}
		}
	}
	void OnDestroy()
	{
		instance=null;
	}
	/// <summary>
	/// A UID of zero marks an empty slot and never counts as a match.
	/// </summary>
	private bool HasCandidate(AS_PartyData PtyData)
	{
		for(int k=0;k<AS_GlobalData.Instance.validCharList.Count;k++)
		{
			AS_CharData c=AS_GlobalData.Instance.FindCharByID(AS_GlobalData.Instance.validCharList[k]);
			if(c==null)continue;
			bool IsAlready=false;
			for(int j=0;j<AS_Define.MAX_PARTY_SLOT;j++)
			{
				if(PtyData.charUID[j]==0)continue;
				if(PtyData.charUID[j]==c.UID)IsAlready=true;
			}
			if(!IsAlready)return true;
		}
		return false;
	}
	IEnumerator coStartCountDown()
	{
		yield return new WaitForSeconds(1.0f);
		IsStart=true;
	}
	public void StartCountDown()
	{
		StartCoroutine(coStartCountDown());
	}
}
