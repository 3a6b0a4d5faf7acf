/*
 * Downloads one file over HTTP into the app's persistent data folder and reports completion
 * through polling. Execute builds the local path and the request URL, resets the status flags and
 * starts a UnityWebRequest; the caller then calls CheckReply once per frame until it returns true.
 * When the request finishes, DownloadDataCompletedCallback writes the bytes to disk, records any
 * failure in fileError and sets fileWrite, which lets the poll finish. After that, result is true
 * whether or not the download failed, so ParseWebClientError must be checked, and GetMd5 returns
 * the hash kept for paths containing "unity3d".
 */
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.IO;
using System.Security.Cryptography;

using Boomlagoon.JSON;

public class AS_ClientImageLoader : AS_Client
{
	/// <summary>
	/// Local destination set by Execute; CheckLocal and the write step both read it.
	/// </summary>
	private string filePath = string.Empty;
	/// <summary>
	/// Cached hash; GetMd5 returns it as soon as it is non-empty, so a value from an earlier
	/// download by the same instance is returned again.
	/// </summary>
	private string Md5 = string.Empty;
	/// <summary>
	/// Becomes true once the completion callback has run, whatever its outcome;
	/// InternalCheckWriteFile waits on it.
	/// </summary>
	private bool fileWrite = false;
	private bool fileError = false;
	private bool useWWW = false;
	private bool httpsSecurity = false;
	
	private UnityEngine.Networking.UnityWebRequest webRequest = null;

    public bool result = false;

	private void httpsSecurityFix()
	{
		if (httpsSecurity) return;

        httpsSecurity = true;
	}
	
	/// <summary>
	/// 確認檔案是否存在
	/// </summary>
	/// <returns>true代表檔案存在</returns>
	private bool CheckLocal(string fileName)
	{
		// Tests the path stored by the last Execute rather than one built from the argument, so
		// Execute must be called first.
		return File.Exists(this.filePath);
	}
	
	/// <summary>
	/// 執行流程
	/// </summary>
	public void Execute(string fileName)
	{
		this.filePath = Application.persistentDataPath + "/Image/" + fileName;
		// Spaces in the name are escaped below: "a b.png" becomes "a%20b.png" for US and "a+b.png"
		// otherwise.
		string sendUrl = AS_GlobalData.Instance.eventDataPath + "/Image/" + fileName;

		switch(AS_ProjectSetting.Instance.localization)
		{
		case AS_Localization.US:
			sendUrl = sendUrl.Replace(" ", "%20");
			break;
		case AS_Localization.Other:
		default:
			sendUrl = sendUrl.Replace(" ", "+");
			break;
		}
		
		// Clearing result and fileError here lets one instance report a fresh outcome for each
		// request.
		this.isWaiting = true;
		this.result = false;
		this.fileError = false;
		
		useWWW = false;
		if(useWWW){
			this.www = new WWW(sendUrl);
		}else{
			if(sendUrl.IndexOf("https") != -1) httpsSecurityFix();

			Uri sendUri = new Uri(sendUrl);
		
			webRequest = UnityWebRequest.Get(sendUrl);
			webRequest.timeout = 30;
			// Both headers ask caches not to serve a stored copy, so a changed file on the server
			// is fetched again.
			webRequest.SetRequestHeader("Cache-Control", "max-age=0, no-cache, no-store");
			webRequest.SetRequestHeader("Pragma", "no-cache");
			webRequest.Send();
		}
		// Restarts the elapsed-time count that InternalCheckWriteFile adds to on each poll.
		this.elapsedTime = 0.0f;
	}
	
	/// <summary>
	/// 執行流程
	/// </summary>
	public void Execute(string folder, string fileName)
	{
		this.filePath = Application.persistentDataPath + folder + fileName;
		// The random "?t=" query makes each URL different, for example ending in "?t=0.4213", so
		// no cached response matches it.
		string sendUrl = AS_GlobalData.Instance.patchPath + folder + fileName + "?t=" + UnityEngine.Random.value;

		switch(AS_ProjectSetting.Instance.localization)
		{
		case AS_Localization.US:
			sendUrl = sendUrl.Replace(" ", "%20");
			break;
		case AS_Localization.Other:
		default:
			sendUrl = sendUrl.Replace(" ", "+");
			break;
		}
		
		AS_Log.Log(sendUrl);
		
		this.isWaiting = true;
		this.result = false;
		this.fileError = false;
		
		useWWW = false;
		if(useWWW){
			this.www = new WWW(sendUrl);
		}else{
			
			if(sendUrl.IndexOf("https") != -1) httpsSecurityFix();

			webRequest = UnityWebRequest.Get(sendUrl);
			webRequest.timeout = 30;
			webRequest.SetRequestHeader("Cache-Control", "max-age=0, no-cache, no-store");
			webRequest.SetRequestHeader("Pragma", "no-cache");
			webRequest.Send();
		}
		this.elapsedTime = 0.0f;
	}
	
	/// <summary>
	/// 判斷接收狀態
	/// </summary>
	/// <returns>整個流程是否完成的布林值</returns>
	public bool CheckReply()
	{
		return this.InternalCheckWriteFile();
	}
	
	/// <summary>
	/// 檢查下載檔案接收
	/// </summary>
	/// <returns>接收到回應的值</returns>
	private bool InternalCheckWriteFile()
	{
		// Once a download has finished, later polls return true at once without touching the
		// disposed request.
		if(this.isWaiting == false) return true;
		
		this.elapsedTime += Time.deltaTime;
		
		if(useWWW){
			if(this.www.isDone == false) return false;
		}else{
			if(this.webRequest.isDone == true){
				// Runs the write step only on the first poll after the request is done.
				if(this.fileWrite == false) DownloadDataCompletedCallback();
			}else{
				return false;
			}
		}
		
		if(useWWW){
			if(this.www.bytes != null && this.www.bytes.Length > 0){
				File.WriteAllBytes(this.filePath, this.www.bytes);
			}
		}else{
			if(this.fileWrite == false) return false;
		
			// The request is released after its data has been written, so it must not be read
			// after this point.
			this.webRequest.Dispose();		
		}
	
		// result means the process finished, not that it succeeded; fileError carries the failure.
		this.result = true;
		this.isWaiting = false;

		return true;
	}

	protected override bool ParseReply(JSONObject jsonObject)
	{
		return true;
	}

	public string GetMd5()
	{
		if(string.IsNullOrEmpty(this.Md5) == false) return this.Md5;

		if((this.useWWW == true) && (this.www != null))
		{
			if(this.www.bytes != null && this.www.bytes.Length > 0) 
			{
				this.Md5 = AS_Define.CalculateMD5(this.www.bytes);
			}
			else
			{
				return string.Empty;
			}
		}

		return this.Md5;
	}

	private void DownloadDataCompletedCallback()
	{
        // Four failure paths set fileError: a network error, a status code of 400 or above, an
        // empty body, and an exception while writing.
        if (this.webRequest.isError == false) {
            if (this.webRequest.responseCode < 400) {
                try {
					if(this.webRequest.downloadHandler.data != null && this.webRequest.downloadHandler.data.Length > 0){
						
						Debug.Log("Downloaded data size: " + this.webRequest.downloadHandler.data.Length);
						File.WriteAllBytes(this.filePath, this.webRequest.downloadHandler.data);
						
						
						// Only downloads with "unity3d" in the path get a hash, computed from the
						// same bytes that were written.
						if(this.filePath.IndexOf("unity3d") != -1){ // 計算下載檔案mdk
							this.Md5 = AS_Define.CalculateMD5(this.webRequest.downloadHandler.data);
						}
					}else{
						this.fileError = true;
					}
				} catch(Exception ex) {
					this.fileError = true;
					AS_Log.Error("Error write file : " + ex);
				}
			} else {
				this.fileError = true;
                AS_Log.Error("Error code " + this.webRequest.responseCode);
                AS_Log.Error("Error path : " + this.filePath);
			}
		} else {
			this.fileError = true;
			if(string.IsNullOrEmpty(this.webRequest.error) == false) AS_Log.Error(this.webRequest.error.ToString());
            AS_Log.Error("Error path : " + this.filePath);
        }
		// Set on every branch so the poll stops waiting even after a failure.
		this.fileWrite = true;
	}
	
	public bool ParseWebClientError()
	{
		return this.fileError;
	}
}
