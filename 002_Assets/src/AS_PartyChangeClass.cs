/*
 * Sends the party to the server by polling the command every frame. On a timeout or a parse
 * failure, it hands ClientSetParty to the reconnect flow and stops. On a parsed reply, it logs
 * success or shows the server message, then destroys its own GameObject.
 */
using UnityEngine;
using System.Collections;

//パーティー変更の表示を担っているスクリプト
//json通信が終わるまで通信し続ける

public class AS_PartyChangeClass : MonoBehaviour {

	private int					LeaderID;				//差し替え変更前のリーダー
	//----------------------public------------------
	//パーティーを送る
	public	void	SendSetParty(){
		this.gameObject.SetActive( true );
		ClientSetParty();
	}

	//パーティーの送信
	public	void	ClientSetParty(){
		StartCoroutine( SendClientSetParty() );
	}

	IEnumerator SendClientSetParty(){
		AS_ClientSetParty	command = new AS_ClientSetParty();
		command.Execute();
		do{
			yield return null;

			//通信が途切れた場合の再度通信を送る
			if( command.IsTimeout() ){
				AS_ConnectingMsgClass.ReConnecting( ClientSetParty, null );
				// Only this run ends; a retry through ClientSetParty starts a new command on the
				// same object.
				yield break;
			}
		}while( !command.CheckReply() );
		
		//Parse処理をしてからパースの成果を調べる
		if( command.ParseError() ){
			//失敗時の処理
			AS_Log.Error( "Parse Reply Fail" );
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting( ClientSetParty, null );
			yield break;
		}
		
		//成功したかどうか 　通常はサーバー側がエラーを出すような不正な通信はしないので、クリティカルなエラー
		if( command.result ){
			AS_Log.Log( "SendClientSetParty Success" );
		}else{
			AS_Log.Error( "SendClientSetParty Fail" );
			AS_MessageDialogClass.Show( command.promptMsg , null , null , true );
		}

		//終了処理
		Destroy(this.gameObject);
	}
}
