/*
 * Runs one file download as a coroutine. Load starts an AS_ClientEventDataLoader request, polls
 * CheckReply once per frame, stops early on a timeout, and calls the callback with the file name
 * and result only when the result is true.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.JSON;

//---------------------------------------------------AS_DataFileLoader---------------------------------------------------
public class AS_DataFileLoader
{	
	private EventDataLoaderCallback Callback;
	
	//--------------------------------------------Constructor-------------------------------------------
	public AS_DataFileLoader()
	{

	}
		
	//----------------------------------------------Load-------------------------------------------
	public IEnumerator Load(string fileName, EventDataLoaderCallback _callback)
	{		
		Callback = _callback;
		command.Execute(fileName);
		do{
			yield return null;
			// A timeout only leaves the loop. The result check below then sees false, logs the
			// failure and ends without calling the callback.
			if( command.IsTimeout() ) {
				AS_Log.Error("AS_DataFileLoader Timeout: file: " + fileName);
				break;
			}
		}while(!command.CheckReply());
		
		if( command.ParseError() )
		{
			AS_Log.Error("Parse Reply Fail");
			yield break;
		}

		if( command.result == true )
		{
			AS_Log.Log("AS_EventDataLoader Success");
		}
		else
		{
			AS_Log.Error ("AS_EventDataLoader Fail");
			yield break;
		}

		AS_Log.Log("### AS_DataFileLoader:  elapsedTime:" + command.GetElapsedTime());

		// This is reached only when result is true, so the callback never receives a failure.
		if( Callback != null )
		{
			Callback(fileName, command.result);
		}
	}

	/// <summary>
	/// One command object is made for each loader, and every Load call on the same loader reuses
	/// it.
	/// </summary>
	private AS_ClientEventDataLoader command =  new AS_ClientEventDataLoader();
}
