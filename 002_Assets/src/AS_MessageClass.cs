/*
 * Shows a short toast message. The single instance hides itself in Awake; Show fills the text,
 * reactivates it and restarts the background fade; Update hides it again after 1.5 seconds. The
 * static Show overloads do nothing while no instance exists.
 */
using UnityEngine;
using System.Collections.Generic;

public class AS_MessageClass : MonoBehaviour {
	static AS_MessageClass instance;
	TextMesh TextMesshMsg;
	UIEffectColor colorEff;
	float WaitTime;

	void Awake()
	{
		instance = this;	
		TextMesshMsg=transform.Find("Text").GetComponent<TextMesh>();
		if(transform.Find("BG") != null)
			colorEff = transform.Find("BG").GetComponent<UIEffectColor>();
		// Starts hidden; instance is set first so the static Show calls can still reach it.
		gameObject.SetActive(false);
	}

	void OnDestroy()
	{
		instance = null;	
	}
	
	void Update()
	{
		WaitTime+= Time.deltaTime;
		if (WaitTime> 1.5f)
		{
			gameObject.SetActive(false);
		}
		// The text alpha follows the background fade each frame, so both fade together.
		if(colorEff != null)
		{
			Color col = TextMesshMsg.color;
			col.a = colorEff.GetColor().a;
			TextMesshMsg.color = col;
		}
	}
	
	
	
	public static void Show(string msg)
	{
		if( instance != null )
		{
			instance.SetMessage( msg );
			instance.Show();
		}
	}
	
	public static void Show(int msgID)
	{
		if( instance != null )
		{
			string msg;
			// A missing ID leaves msg null; the error is logged and the null is still passed on.
			AS_StringTable.Instance.stringMap.TryGetValue(msgID, out msg);
			if(msg == null) {
				AS_Log.Error("Error load string ID : " + msgID);
			}
			instance.SetMessage( msg );
			instance.Show();
		}
	}
		
	public static void Show(List<string> msg)
	{
		if( instance != null )
		{
			instance.SetMessage( msg );
			instance.Show();
		}
	}
	
	public static void ShowSys(int msgID)
	{
		// System messages are offset in the string table; e.g. ShowSys(6) looks up 1300006.
		Show( 1300000 + msgID );
	}
	
	public void SetMessage(string msg)
	{
		TextMesshMsg.text = StringCommand.LimitMultiLine(msg,17);
	}
	
	public void SetMessage(List<string> msg)
	{
		TextMesshMsg.text = string.Empty;
		for( int i=0 ; i<msg.Count ; i++ )
		{
			// Each entry gets a leading newline, so the block starts with a line break; each entry
			// is wrapped at 17 by LimitMultiLine.
			TextMesshMsg.text += "\n" + StringCommand.LimitMultiLine(msg[i],17) ;
		}
	}
	
	public void Show()
	{
		WaitTime=0;
		gameObject.SetActive(true);
		if(colorEff != null)
		{
			colorEff.ColorStart.a=0;
			colorEff.ColorEnd.a=1;
			colorEff.LifeTime=0.1f;
			colorEff.ReStart();
			
			Color col = TextMesshMsg.color;
			col.a = colorEff.GetColor().a;
			TextMesshMsg.color = col;
		}
	}
}
