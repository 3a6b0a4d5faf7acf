/*
 * Builds and drives a menu screen of information buttons. Awake picks which of seven buttons
 * appear for the current localization and stacks them. Start loads the localized text sprites
 * without blocking. Show and Hide slide the visible buttons in and out one after another. The
 * static instance lets CreateUI build the prefab only once and lets other code reach the live
 * screen. Hide first closes any open sub-screen, and only when none is open does it start the
 * slide-out, which also locks every button handler through WaitHide.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

//各種情報
//年齢確認
//通報窓口
//著作権
public class AS_OtherInfoClas : MonoBehaviour {

	public	GameObject	OtherInfoLayer;									//other情報レイヤー
	private GameObject TitleLayer;										//タイトルレイヤー

	/// <summary>
	/// Set true when the slide-out starts and never cleared in this class, so every ButtonN handler
	/// ignores clicks from then on and Hide cannot start a second ShowHide.
	/// </summary>
	private bool WaitHide;
	private tk2dSpriteCollectionData	CollectionData;					//スプライトコレクション
	/// <summary>
	/// Holds only the buttons enabled in Awake, in top-to-bottom order; ShowHide waits on its last
	/// entry.
	/// </summary>
	private List<UIFadeInOut> CommFadeInOut = new List<UIFadeInOut>();	//画像方向のフェードインスクリプト一覧


	public	static	AS_OtherInfoClas		instance;			//実体

	void Awake(){
		//インスタンスをセット
		instance = this;

		//コンポーネントを取得
		TitleLayer = OtherInfoLayer.transform.Find("Title").gameObject;

		//使用のボタンを取得
		bool[] useButton = new bool[7]{false,false,false,false,true,false,true};
		if (AS_ProjectSetting.Instance.localization == AS_Localization.chn)
		{
			useButton[0] = useButton[1] = useButton[2] = useButton[3] = true;
		}
		else if (AS_ProjectSetting.Instance.localization == AS_Localization.jpn)
		{
			useButton[5] = true;
		}

		//コメント文をセット
		Vector3 vec = new Vector3(1100.0f,-550.0f,0.0f);
		for( int i = 0; i < useButton.Length; i ++){
			//ボタンの取得
			UIFadeInOut	commButton = OtherInfoLayer.transform.Find("Button" + (i+1)).GetComponent<UIFadeInOut>();
			commButton.gameObject.SetActive(useButton[i]);


			//ボタンの設定
			if(useButton[i]){
				CommFadeInOut.Add(commButton);
				commButton.transform.localPosition = vec;

				//次のボタンの位置
				vec.y -= 140.0f;
			}
		}
	}

	void Start(){
		StartCoroutine(LoadCollectionData());
	}

	IEnumerator LoadCollectionData(){
		//コレクションデータの文字画像をロードしてセット
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(OtherInfoLayer, AS_Define.GetLocalizationPath() + "/UI/OtherInfoTextSpriteCollection", false );
		while(!loader.Loaded){
			yield return null;
		}
		// Data is read before loader.Reset(); if it is null, the title and button texts keep
		// whatever sprites they already had.
		CollectionData = loader.Data;
		loader.Reset();

		if(CollectionData != null){
			TitleLayer.GetComponent<tk2dSprite>().SetSprite(CollectionData, "others_title");
			AS_EditorSetSprite.SetSprite(OtherInfoLayer,"Button5/ButtonGraphic/Text", CollectionData, "bu_CSemail");		//問い合わせ
			AS_EditorSetSprite.SetSprite(OtherInfoLayer,"Button1/ButtonGraphic/Text", CollectionData, "bu_termsofuse");		//利用規約
			AS_EditorSetSprite.SetSprite(OtherInfoLayer,"Button2/ButtonGraphic/Text", CollectionData, "bu_paymentpolicy");	//課金に関して
			AS_EditorSetSprite.SetSprite(OtherInfoLayer,"Button3/ButtonGraphic/Text", CollectionData, "bu_copyright");		//著作権
			AS_EditorSetSprite.SetSprite(OtherInfoLayer,"Button4/ButtonGraphic/Text", CollectionData, "bu_age");			//年齢確認
			// Button6 gets no text sprite here.
			AS_EditorSetSprite.SetSprite(OtherInfoLayer,"Button7/ButtonGraphic/Text", CollectionData, "bu_downloaddata");	//ダウンロード画面
		}

	}

	//破棄
	void OnDestroy(){
		instance = null;
	}

	//生成
	public	static	void CreateUI(){
		//存在しない時のみに改め配置を行う
		if( instance == null ){
			//プレハブのロード
			GameObject	oldObj = Resources.Load( "UIPrefabs/OtherInfoLayer" , typeof( GameObject ) ) as GameObject;

			GameObject	newObj = (GameObject)MonoBehaviour.Instantiate( oldObj );			//複製する
			newObj.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (UpperCenter)").transform;			//親の位置を上からに変更
			// Assigning transform.parent keeps the world position and so alters localPosition;
			// copying the prefab's local position restores the intended offset from the anchor.
			newObj.transform.localPosition = oldObj.transform.localPosition;	//親とくっつけた時に変更した為同じ位置に座標をセットしなおす
			newObj.SetActive( false );
		}
	}

	//破壊
	public	static	void DestroyUI(){
		if( instance != null ){
			// instance is cleared at once, because Destroy only removes the object at the end of
			// the frame, so a CreateUI in the same frame builds a new copy.
			Destroy( instance.OtherInfoLayer );
			instance = null;
		}
	}

	//表示
	public	void	Show(){
		//背景、タイトルの表示
		AS_BackBarClass.Show( TitleLayer );
		OtherInfoLayer.SetActive( true );

		StartCoroutine (ShowEffect ());
	}

	//エフェクトだけ後半を分離
	IEnumerator ShowEffect(){
		//アクティブなコメントを表示する
		for (int i = 0; i < CommFadeInOut.Count; i++) {
			//ボタンの表示
			if( !CommFadeInOut[ i ].gameObject.activeSelf ){
				continue;
			}
			CommFadeInOut[i].MoveEffect(1100.0f, 0.0f, UIFadeInOut.DefSpeed, true);
			// The 0.1 s pause between buttons makes them enter staggered rather than together.
			yield return new WaitForSeconds(0.1f);
		}
	}

	//非表示を通知
	public	void	Hide(){
		//遷移先があるので戻るを押された場合はそれを閉じる処理を入れる
		if( AS_RegulationClass.instance != null ){
			// Back while a sub-screen is open closes only that screen; the checks run in this
			// order, so one call closes at most one of them.
			AS_RegulationClass.instance.CloseButton();
			return;
		}
		if( AS_ReportDialog2Class.instance != null ){
			AS_ReportDialog2Class.instance.Hide();
			return;
		}
		if( AS_ReportDialogClass.instance != null ){
			AS_ReportDialogClass.instance.CloseButton();
			return;
		}	
		if( AS_StaffClass.instance != null ){
			AS_StaffClass.instance.ExitButton();
			return;
		}	
		if( AS_AgeConfirmClass.instance != null ){	
			AS_AgeConfirmClass.instance.Hide();
			return;
		}

		//背景、タイトルの除去
		AS_BackBarClass.Hide();

		// Repeated Back presses during the slide-out must not start ShowHide twice.
		if( !WaitHide ){
			WaitHide = true;
			StartCoroutine(ShowHide());
		}
	}

	IEnumerator ShowHide(){
		//アクティブなコメントを非表示にする
		for (int i = 0; i < CommFadeInOut.Count; i++) {
			//ボタンの非表示
			if( !CommFadeInOut[ i ].gameObject.activeSelf ){
				continue;
			}
			CommFadeInOut[i].MoveEffect(0.0f, -1100.0f, UIFadeInOut.DefSpeed, false);
			yield return new WaitForSeconds(0.1f);
		}
		
		//最後のエフェクト終了まで待つ
		do{
			// The list is never empty, since Button5 and Button7 are enabled under every
			// localization; the last button starts last, so waiting on it covers the staggered
			// ones before it.
			yield return null;
		}while(!CommFadeInOut[ CommFadeInOut.Count - 1 ].IsMoveEnd());

		//使われていない背景は閉じる
		TitleLayer.transform.parent = OtherInfoLayer.transform;
		TitleLayer.SetActive(false);
		OtherInfoLayer.SetActive( false );

		//戻ってきたのでメニューを表示に戻す
		AS_MainButtonBarClass.instance.HideComplete();
	}

	//一つ目のボタン
	public void Button1(){
		if( WaitHide ){
			return;
		}

		//利用規約
		AS_RegulationClass.CreateUI();
		AS_RegulationClass.instance.ShowRegulation();
	}

	//二つ目のボタン
	public void Button2(){
		if( WaitHide ){
			return;
		}
		
		//課金に関して
		AS_RegulationClass.CreateUI();
		AS_RegulationClass.instance.ShowRegulationShopping();
	}

	//三つ目のボタン
	public void Button3(){
		if( WaitHide ){
			return;
		}
		
		//著作権
		AS_RegulationClass.CreateUI();
		// Under chn this button opens the money-use regulation, though its text sprite is still
		// bu_copyright.
		switch( AS_ProjectSetting.Instance.localization )
		{
		case AS_Localization.chn:
			AS_RegulationClass.instance.ShowRegulationUseMoney();	//支付规定
			break;
		default:
			AS_RegulationClass.instance.ShowCopyright();
			break;
		}
	}

	//四番目のボタン
	public	void	Button4()
	{
		if( WaitHide )
		{
			return;
		}
		
		AS_AgeConfirmClass.CreateUI();			//年齢確認作成
		AS_AgeConfirmClass.instance.ShowChooseAge();
	}

	//五番目のボタン
	public	void	Button5()
	{
		if( WaitHide )
		{
			return;
		}
		
		//問い合わせ
		switch( AS_ProjectSetting.Instance.localization )
		{
		// chn uses the second report dialog; Hide checks both classes, so Back closes whichever
		// one is open.
		case AS_Localization.chn:
			AS_ReportDialog2Class.CreateUI();
			AS_ReportDialog2Class.instance.Show();
			break;
		default:
			AS_ReportDialogClass.CreateUI();
			AS_ReportDialogClass.instance.Show();
			break;
		}

	}

	//六番目のボタン
	public	void	Button6()
	{
		if( WaitHide )
		{
			return;
		}
		
		//スタッフ画面を表示
		AS_StaffClass.CreateUI();
		AS_StaffClass.instance.Show();
	}

	//七番目のボタン
	public	void	Button7()
	{
		if( WaitHide )
		{
			return;
		}

		// LoadPatchScene is passed to the dialog as its callback rather than called here.
		AS_MessageDialogClass.Show(ST.sys(19), LoadPatchScene, null, false);
	}

	//ダウンロード画面へ遷移
	public void LoadPatchScene(){
		// The flag is set before the scene load, so it is already in place when the download scene
		// starts.
		AS_DownLoadPatchClass.downLoadAll = true;		//全ダウンロード状態

		Application.LoadLevel( "AS_DownPatchScene" );
	}
}
