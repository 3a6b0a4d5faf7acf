/*
 * Drives the friend-code screen: the player types a numeric code on the on-screen number pad, and
 * the OK button sends it to the server as an invite code and shows the server's answer. On start
 * it also picks a banner image, downloads it into the persistent Image folder if it is not cached,
 * and shows it on the Banner mesh. Each server call follows one pattern: execute, poll every frame
 * until a reply or a timeout, and on a timeout or parse error pass the same entry method to
 * AS_ConnectingMsgClass.ReConnecting as the retry.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;
using System.Collections.Generic;
using System.Security.Cryptography;


public class AS_EntertainFriendClass : MonoBehaviour 
{
	/// <summary>
	/// Root of the screen; Awake finds the fade component and the InputCode text under it, so this
	/// must be assigned before Awake runs.
	/// </summary>
	public GameObject EntertainLayer;
	private UIFadeInOut EntertainFadeInOut;
	
	private GameObject BannerLayer;
	
	private bool WaitFadeOut=false;
	private tk2dTextMesh InputCode;
	
	/// <summary>
	/// Opened by CodeKeyboardClick and polled by KeyboardLoop; it stays null until the first click.
	/// </summary>
	private TouchScreenKeyboard keyboard;

	void Awake() 
	{
		EntertainFadeInOut = EntertainLayer.GetComponent<UIFadeInOut>();
		InputCode = EntertainLayer.transform.Find("InputCode").GetComponent<tk2dTextMesh>();
	}
	
	// Use this for initialization
	void Start () 
	{
		EntertainLayer.transform.Find("Des").GetComponent<TextMesh>().text=StringCommand.LimitMultiLine( ST.sys(523), 20);
		EntertainLayer.transform.Find("Des2").GetComponent<TextMesh>().text=ST.sys(524);
		
		// The screen starts with an empty code, which OKButtonClick rejects.
		InputCode.text = string.Empty;
		
		ClientLoadBanner();
	}
	
	public static void CreateUI()
	{
	}
	public static void DestroyUI()
	{
	}
	public void BannerClick()
	{
		AS_NoticeMainClass.CreateUI();
		AS_NoticeMainClass.instance.Show(
			(int)AS_NoticeMainClass.NoticeType.TYPE_INVITE
		);
	}
	public void CodeKeyboardClick()
	{
		keyboard = TouchScreenKeyboard.Open(InputCode.text, TouchScreenKeyboardType.NumberPad, false, false, false, false );
		// KeyboardLoop copies the keyboard text into InputCode for as long as the keyboard stays
		// open.
		StartCoroutine("KeyboardLoop");
	}
	
	private IEnumerator KeyboardLoop()
	{
		// Polls every 0.1 seconds while the keyboard is open, copying changed text into InputCode
		// and trimming it through ValiCode.
		while( keyboard != null && !keyboard.done && keyboard.active )
		{
			if( InputCode.text.CompareTo( keyboard.text ) != 0 )
			{
				InputCode.text = keyboard.text;
				ValiCode();
			}
			yield return new WaitForSeconds(0.1f);
		}
		
		// Once the keyboard closes, the final text is copied one last time.
		if( keyboard != null )
		{
			InputCode.text = keyboard.text;
			
			ValiCode();
		}
	}
	
	private void ValiCode()
	{
		// Caps the code at 30 characters; for example, a 35-character entry keeps only its first
		// 30.
		if (InputCode.text.Length > 30) {
			InputCode.text = InputCode.text.Substring(0,30);
		}

	}
	//ConfirmationClicked
	public void OKButtonClick()
	{
		// An empty code shows system message 701 and nothing is sent.
		if( InputCode.text.Length == 0 )
		{
			AS_MessageClass.ShowSys( 701 );
			return;
		}
		AS_ConnectingMsgClass.Show();
		// A new sequence number is taken only here, not on retries that re-enter through
		// ClientEntertain.
		AS_Client.NewSeqNo();
		ClientEntertain();
	}
	private void ClientEntertain()
	{
		// This is also the retry callback given to ReConnecting, so a retry restarts the whole
		// send coroutine.
		StartCoroutine( SendClientEntertain() );
	}
	private IEnumerator SendClientEntertain()
	{
		// Waits one frame before sending.
		yield return null;
		
		AS_ClientUseInviteCode instance = new AS_ClientUseInviteCode();
		
		int freindId=0;
		// A code that does not parse as an int leaves freindId at 0, and 0 is still sent.
		int.TryParse(InputCode.text,out freindId);
		instance.Execute(freindId);
		
		// Polls once per frame until CheckReply reports a reply; on a timeout, ReConnecting takes
		// over and this run ends.
		do
		{
			yield return null;
			if( instance.IsTimeout() )
			{
				AS_ConnectingMsgClass.ReConnecting( ClientEntertain );
				yield break;
			}
		}while( !instance.CheckReply() );
		AS_ConnectingMsgClass.hide();
		
		// A reply that fails to parse reopens the connecting message and offers the same retry.
		if( instance.ParseError() )
		{
			AS_Log.Error( "Parse Reply Fail" );
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting( ClientEntertain );
			yield break;
		}
		
		// On success it shows system message 525; on failure it shows the server's promptMsg.
		if(instance.result)
		{
			AS_MessageClass.ShowSys(525);
		}
		else
		{
			AS_MessageClass.Show(instance.promptMsg);
			AS_Log.Error( "Fail" );
		}
	}
	private void ClientLoadBanner()
	{
		StartCoroutine( LoadBanner() );
	}
	private IEnumerator LoadBanner()
	{
		string filename;
		// Picks the default banner by localization; it is used when no table entry is still
		// running.
		if( AS_ProjectSetting.Instance.localization == AS_Localization.en ) {
				filename = "banner-o_friendscode.png";
		} else {
				filename = "banner-o_friendscode-2.png";
		}

		// Converts local time to server time by subtracting serverTSOffset seconds; for example,
		// an offset of 3600 turns a local 12:00:00 into 11:00:00.
		DateTime TimeUS=DateTime.Now;
		
		TimeSpan serverTimeOffset = TimeSpan.FromSeconds(AS_GlobalData.Instance.serverTSOffset);
		DateTime serverTimeUS = TimeUS - serverTimeOffset;
		DateTime TimeNow=serverTimeUS;
		// Takes the first banner, in table order, whose endTime has not yet passed; an endTime
		// that fails to parse stays DateTime.MinValue and is skipped.
		for(int a=0;a<AS_EntertainBannerTable.instance.BannerList.Count;a++)
		{
			DateTime ed;
			
			DateTime.TryParseExact(AS_EntertainBannerTable.instance.BannerList[a].endTime, "d-M-yyyy H:m:s", null, System.Globalization.DateTimeStyles.None, out ed);
			
			if(ed<TimeNow)
				continue;
			
			filename=AS_EntertainBannerTable.instance.BannerList[a].name;
			break;
			
			
		}
		
		MeshRenderer MeshBanner = EntertainLayer.transform.Find("Banner").GetComponent<MeshRenderer>();
		
		MeshBanner.GetComponent<Renderer>().material.shader = Shader.Find( "Mobile/Particles/Alpha Blended" );
		
		// The banner stays hidden until a texture has loaded.
		MeshBanner.gameObject.SetActive(false);
		
		
		string url = Application.persistentDataPath + "/Image/"+filename;
		// Banners are cached under persistentDataPath/Image; a missing file is first fetched
		// through AS_ClientImageLoader.
		if( File.Exists( url )==false )
		{
			AS_ConnectingMsgClass.Show();
			
			AS_ClientImageLoader command = new AS_ClientImageLoader();
			command.Execute( filename );
				
			
			do
			{
				yield return null;
				if( command.IsTimeout() )
				{
					AS_ConnectingMsgClass.ReConnecting( ClientLoadBanner );
					yield break;
				}
			}while( !command.CheckReply() );
			
			AS_ConnectingMsgClass.hide();
			
			if( command.ParseError() )
			{
				AS_Log.Error( "Parse Reply Fail" );
				AS_ConnectingMsgClass.Show();
				AS_ConnectingMsgClass.ReConnecting( ClientLoadBanner );
				yield break;
			}
			
			// After a successful download, ClientLoadBanner starts a new LoadBanner run, which
			// then finds the file in the cache.
			if(command.result)
			{
				ClientLoadBanner();
			}
		}
		
		if( Application.platform == RuntimePlatform.OSXEditor ||
			Application.platform == RuntimePlatform.WindowsEditor )
		{
			try
			{
				FileStream fs		= new FileStream(url, FileMode.Open);
				BinaryReader br		= new BinaryReader(fs);
				// The 1x1 size is only a starting point; LoadImage resizes the texture to the
				// decoded image.
				Texture2D tex		= new Texture2D(1,1);
				tex.LoadImage(br.ReadBytes((int)fs.Length));

				MeshBanner.material.mainTexture = tex;
				MeshBanner.GetComponent<Renderer>().enabled = true;
				
				fs.Close();
				fs.Dispose();
				
				MeshBanner.gameObject.SetActive(true);
			}
			catch(System.Exception e)
			{
				// Any read or decode failure is logged, and the coroutine ends without showing the
				// banner.
				AS_Log.Error("ERROR: Data parsing error. File:" + url);
				AS_Log.Error("Exception:"+e.ToString()); 
				yield break;
			}
		}
		else
		{
			url = "file://" + url;
			WWW www	= new WWW(url);
			
			// Frame time adds up here; once it passes AS_Define.DEFAULT_READ_TIMEOUT the wait
			// stops and the load counts as failed.
			float elapsedTime = 0f;	// for time out
			while(!www.isDone) 
			{
				elapsedTime += Time.deltaTime;
				if( elapsedTime > AS_Define.DEFAULT_READ_TIMEOUT )
				{		
					break;
				}
				yield return null;
			}
			
			if(!www.isDone || !string.IsNullOrEmpty(www.error))
			{
				AS_Log.Log("Error or time out : " + www.error);
				
				MeshBanner.gameObject.SetActive(false);
				yield break;
			}

			MeshBanner.gameObject.SetActive(true);
			
			MeshBanner.material.mainTexture = www.texture;
			MeshBanner.GetComponent<Renderer>().enabled = true;
		}
		
		// The banner shows only if a texture ended up on its material, and is hidden again if that
		// texture is narrower than 32 pixels.
		MeshBanner.gameObject.SetActive( MeshBanner.material.mainTexture != null );
		
		if(MeshBanner.material.mainTexture != null && MeshBanner.material.mainTexture.width<32)
			MeshBanner.gameObject.SetActive( false );
	}
}
