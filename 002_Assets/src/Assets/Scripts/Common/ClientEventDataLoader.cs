/*
 * Downloads one file from the event data server and saves it under the app's persistent data
 * folder, checked once per frame by the caller. Execute sets the paths and starts the request;
 * CheckReply is then polled until it returns true, after which result tells whether the bytes were
 * written to disk.
 */
using System.IO;
using UnityEngine;
using Boomlagoon.JSON;

//---------------------------------------------------AS_ClientEventDataLoader---------------------------------------------------
public class AS_ClientEventDataLoader : AS_Client
{
	public bool result;
	
	private string filePath = string.Empty;
	
	//----------------------------------------------Execute-------------------------------------------
	public void Execute(string fileName)
	{
		filePath = Application.persistentDataPath + "/Data/" + fileName;
		// A random value is added as a query string so that each request URL is different.
		string url = AS_GlobalData.Instance.eventDataPath + "/Data/" + fileName + "?t=" + Random.value;
		isWaiting = true;
		result = false;
		www = new WWW(url);
		elapsedTime = 0f;
	}
	
	//----------------------------------------------CheckReply-------------------------------------------
	public bool CheckReply()
	{
		return InternalCheckWriteFile();
	}
	
	bool InternalCheckWriteFile()
	{
		if(!isWaiting)
		{
			return true;
		}
		
		elapsedTime += Time.deltaTime;
		if(!www.isDone)
		{
			return false;
		}
		
		// Returning true on an error ends the caller's polling, and result stays false.
		if(!string.IsNullOrEmpty(www.error))
		{
			isError = true;
			AS_Log.Error(www.error);
			return true;
		}
		
		File.WriteAllBytes(filePath, www.bytes);
		result = true;
		isWaiting = false;
		return true;
	}
	
	protected override bool ParseReply(JSONObject jsonObject)
	{
		return true;
	}
}
