/*
 * Drives the raid boss info popup: a static instance is created from a prefab by CreateUI, filled
 * from one boss table entry by Show, and torn down by DestroyUI or OnDestroy. Start loads
 * localized text sprites into the layer, while Show starts coroutines for the countdown, the event
 * icon and the contribution list. The energy buttons share displayHP and timeCount with the
 * countdown, so they stop working once either reaches zero. OkButton writes the chosen quest,
 * owner and raid ids into AS_GlobalData and then polls a quest-assist request before switching to
 * the assist screen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_RaidBossUIInfoClass : MonoBehaviour
{
	public GameObject InfoLayer;
    private int     RaidBossIndex = -1;
    private int     timeCount;
    private int     displayHP;
    private AS_RaidBossInfo             info;
	private tk2dSpriteCollectionData    CollectionData;

	/// <summary>
	/// Single live popup; Awake sets it, and DestroyUI and OnDestroy clear it, so CreateUI only
	/// builds a new layer when none exists.
	/// </summary>
	public static AS_RaidBossUIInfoClass instance;
	
	private void Awake()
	{
		instance = this;
	}

	private void Start()
	{
		StartCoroutine( LoadCollectionData() );
	}

	private IEnumerator LoadCollectionData()
	{
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load( InfoLayer, AS_Define.GetLocalizationPath() + "/UI/RaidBossInfoTextSpriteCollection", false );
		while( loader.Loaded == false ){ yield return null; }
		// The first loader is reset right after its data is taken, before the sprites are applied,
		// and the second is reset only after its data has been used.
		CollectionData = loader.Data;	loader.Reset();

		if( CollectionData != null )
		{
            Transform BGFrame = InfoLayer.transform.Find( "BGFrame" );
            AS_EditorSetSprite.SetSprite( BGFrame, "Text1", CollectionData, "text_timeleft1" );
            AS_EditorSetSprite.SetSprite( BGFrame, "Text2", CollectionData, "text_finder" );
            AS_EditorSetSprite.SetSprite( BGFrame, "Title1", CollectionData, "text_name" );
            AS_EditorSetSprite.SetSprite( BGFrame, "Title2", CollectionData, "text_battle" );
            AS_EditorSetSprite.SetSprite( BGFrame, "Title3", CollectionData, "text_damage" );
            AS_EditorSetSprite.SetSprite( InfoLayer, "Info/Combo/Sprite", CollectionData, "text_chain" );
            AS_EditorSetSprite.SetSprite( InfoLayer, "Info/State", CollectionData, "event_icon-defeat" );
            AS_EditorSetSprite.SetSprite( InfoLayer, "Info/State1", CollectionData, "event_icon-timeover" );
		}

		loader = AS_AssetsBundleCollectionDataClass.Load( InfoLayer, AS_Define.GetLocalizationPath() + "/UI/CommonTextSpriteCollection", true );
		while( loader.Loaded == false ){ yield return null; }

		if( loader.Data != null)
		{
			AS_EditorSetSprite.SetSprite( InfoLayer, "CancelButton/ButtonGraphic/Text", loader.Data, "NO" );
		}

		loader.Reset();
	}

	public static void CreateUI()
	{
		if( instance == null )
		{
		    GameObject prefab = Resources.Load( "UIPrefabs/RaidBossInfoLayer", typeof(GameObject) ) as GameObject;
		    GameObject ListInfo = GameObject.Instantiate( prefab ) as GameObject;
		    ListInfo.transform.parent = GameObject.Find( "tk2dCamera MainUI/Anchor (MiddleCenter)" ).transform;
		    ListInfo.transform.localPosition = prefab.transform.localPosition;
		    ListInfo.SetActive( false );
			// This call goes through the static field, so it depends on the new object's Awake
			// having already set instance during Instantiate.
			instance.calcListLayerSize();
		}
	}

	public static void DestroyUI()
	{
		if( instance != null )
		{
			GameObject.Destroy( instance.InfoLayer );
			instance = null;
		}
	}

	private void OnDestroy()
	{
		instance = null;
        info = null;
	}

    private void calcListLayerSize()
    {
        int height = ScreenCmd.HightUI();
        Vector3 ofs = InfoLayer.transform.localPosition;
        // Centres the layer vertically for the current UI height, e.g. a height of 1500 gives
        // (1620 - 1500) * 0.5 + 20 = 80.
        ofs.y = (1620 - height) * 0.5f + 20f;
        InfoLayer.transform.localPosition = ofs;
    }
    
    /// <summary>
    /// Takes its values from bossList at the time of the call; later table changes are not
    /// reflected until Show runs again, although OkButton reads the table afresh.
    /// </summary>
    public void Show( int index )
    {
        RaidBossIndex = index;
        info = AS_RaidBossInfoTable.Instance.bossList[ index ];
        
        timeCount = info.timeLeft;
        // Resets the energy choice to 30 each time the popup opens, so a value from an earlier
        // popup does not carry over.
        AS_GlobalData.Instance.energyUse = 30;
        InfoLayer.SetActive( true );
        InfoLayer.GetComponent<UIFadeInOut>().ScaleEffect( 0.2f, false );

        Transform tf = InfoLayer.transform.Find( "Info" );
        TextMesh tm = tf.Find( "Name" ).GetComponent<TextMesh>();
        tm.text = info.ownerName;
        
        // A negative boss HP is shown as 0 so the text, the bar scale and the defeated state all
        // agree.
        displayHP = info.bossHP < 0 ? 0 : info.bossHP;
        tk2dTextMesh tmHp = tf.Find( "Hp" ).GetComponent<tk2dTextMesh>();
        string str = displayHP + "/" + info.bossMaxHP;
        tf.Find( "HpShd" ).GetComponent<tk2dTextMesh>().text = str;
        tmHp.text = str;

        // The bar's x scale is the remaining HP fraction, e.g. 500 of 2000 gives 0.25.
        tf.Find("HpBar").localScale = new Vector3( (float)displayHP / (float)info.bossMaxHP, 1f, 1f );
        
        tk2dTextMesh tmLv = tf.Find( "Lv" ).GetComponent<tk2dTextMesh>();
        str = "Lv. " + info.level;
        tf.Find( "LvShd" ).GetComponent<tk2dTextMesh>().text = str;
        tmLv.text = str;

        tk2dTextMesh tmTime = tf.Find( "Time" ).GetComponent<tk2dTextMesh>();
        str = "--:--:--";
        tf.Find( "TimeShd" ).GetComponent<tk2dTextMesh>().text = str;
        tmTime.text = str;

		// The element sprite and the icon come from the raid event's cut-in character, not from
		// the boss entry itself.
		AS_CharacterDefine cd = AS_CharacterTable.Instance.GetCharDefine(AS_RaidEventTableClass.instance.EventCutInID);
        tk2dSprite tmElement = tf.Find( "Element" ).GetComponent<tk2dSprite>();
        tmElement.SetSprite( AS_Define.ParseElement(cd.element1, cd.spCard) );

        StartCoroutine( LoadIcon(AS_RaidEventTableClass.instance.EventCutInID) );
        tf.Find( "State" ).gameObject.SetActive( displayHP == 0 );
        tf.Find( "State1" ).gameObject.SetActive( displayHP > 0 && timeCount <= 0 );
        
        tf.Find( "Combo" ).gameObject.SetActive( info.battleCount > 1 );
        tf.Find( "Combo" ).GetComponent<tk2dTextMesh>().text = info.battleCount.ToString();
        // Each battle in the chain adds 10 percent, so a battleCount of 3 shows "+30%".
        tf.Find( "Combo/Rate" ).GetComponent<tk2dTextMesh>().text = "+" + info.battleCount * 10 + "%";

        // Owners see the full costs 30 and 90, while others see half, which matches the halving in
        // OkButton.
        InfoLayer.transform.Find( "Energy/Use30Button/ButtonGraphic/Text" ).GetComponent<tk2dTextMesh>().text = info.ownerUID == AS_GlobalData.Instance.playerData.UID ? "30" : "15";
        InfoLayer.transform.Find( "Energy/Use90Button/ButtonGraphic/Text" ).GetComponent<tk2dTextMesh>().text = info.ownerUID == AS_GlobalData.Instance.playerData.UID ? "90" : "45";
        // The countdown only starts while the boss is alive and time remains; otherwise the energy
        // buttons are hidden at once.
        if( displayHP <= 0 || timeCount <= 0 )
        {
            InfoLayer.transform.Find( "Energy" ).gameObject.SetActive( false );
        }
        else
        {
            StartCoroutine( TimeUpdate() );
        }

        StartCoroutine( LoadHistory() );
    }

    private void Use30Button()
    {
        // Duplicates the checks in OkButton so that a press after defeat or timeout leaves
        // energyUse unchanged and shows no message.
        if( displayHP <= 0 || timeCount <= 0 ){ return; }
        AS_GlobalData.Instance.energyUse = 30;
        OkButton();
    }

    private void Use90Button()
    {
        if( displayHP <= 0 || timeCount <= 0 ){ return; }
        AS_GlobalData.Instance.energyUse = 90;
        OkButton();
    }

    private void OkButton()
    {
        if( displayHP <= 0 )
        {
            AS_MessageClass.ShowSys( 828 );
            return;
        }

        if( timeCount <= 0 )
        {
            AS_MessageClass.ShowSys( 825 );
            return;
        }

        // Reads the entry again by index instead of using the cached info.
        AS_RaidBossInfo raid = AS_RaidBossInfoTable.Instance.bossList[ RaidBossIndex ];
		int useEnergy = AS_GlobalData.Instance.energyUse;
		// Non-owners pay half, e.g. a 90 selection costs 45, with integer division.
		if( raid.ownerUID != AS_GlobalData.Instance.playerData.UID )
		{
			useEnergy /= 2;
		}

        // If the player has too little energy, the item screen is opened and the popup is closed
        // instead of starting the quest.
        if( AS_GlobalData.Instance.playerData.energy < useEnergy )
        {
            AS_RaidBossMainClass.instance.ItemButtonClick();
            DestroyUI();
            return;
        }

        AS_GlobalData.Instance.SelectQuest = raid.questID;
		AS_GlobalData.Instance.buyQuestID = 0;
		AS_GlobalData.Instance.ownerUID = raid.ownerUID;
		AS_GlobalData.Instance.raidUID = raid.raidUID;

		AS_ConnectingMsgClass.Show();
		// A new sequence number is taken before each fresh request; ClientGetQuestAssist is also
		// the retry callback used on timeout.
		AS_Client.NewSeqNo();
		ClientGetQuestAssist();
	}

	private void CancelButton()
	{
	    DestroyUI();
	}
	
    /// <summary>
    /// Ticks once per second until the timer or HP reaches zero, then shows the placeholder text,
    /// switches the state icons, hides the energy buttons and ends.
    /// </summary>
    IEnumerator TimeUpdate()
    {
        Transform tf = InfoLayer.transform.Find( "Info" );
        tk2dTextMesh tmTime = tf.Find( "Time" ).GetComponent<tk2dTextMesh>();
        tk2dTextMesh tmTimeShd = tf.Find( "TimeShd" ).GetComponent<tk2dTextMesh>();

        while( true )
        {
            string str;
            if( timeCount <= 0 || displayHP <= 0 )
            {
                str = "--:--:--";
                tmTimeShd.text = str;
                tmTime.text = str;
                tf.Find( "State" ).gameObject.SetActive( displayHP == 0 );
                tf.Find( "State1" ).gameObject.SetActive( displayHP > 0 && timeCount <= 0 );
                InfoLayer.transform.Find( "Energy" ).gameObject.SetActive( false );
                yield break;
            }
            
            // Formats seconds as hours, minutes and seconds, e.g. 3725 becomes "01:02:05".
            str = string.Format( "{0:D2}:{1:D2}:{2:D2}", (timeCount / 3600), (timeCount % 3600 / 60), (timeCount % 60) );
			tmTimeShd.text = str;
			tmTime.text = str;

            yield return new WaitForSeconds(1f);
            timeCount--;
            // Keeps the counter from going below zero so the next pass takes the expiry branch.
            if( timeCount < 0 ){ timeCount = 0; }
        }
    }

    IEnumerator LoadIcon( int ID )
    {
        MeshRenderer Icon = InfoLayer.transform.Find( "Info/Icon" ).GetComponent<MeshRenderer>();
        // Sets the shader before the texture arrives; the renderer stays hidden if loading yields
        // no texture.
        Icon.GetComponent<Renderer>().material.shader = Shader.Find( "Mobile/Particles/Alpha Blended" );
		AssetsBundleObj obj = AS_AssetsBundleManageClass.instance.LoadIconResolvingAlias( ID, false );
		while( obj.Loaded == false ){ yield return null; }
		Icon.material.mainTexture = obj.texture;
		Icon.transform.localScale = new Vector3( 192f, 192f, 1f );
		Icon.GetComponent<Renderer>().enabled = obj.texture != null;
	}

    /// <summary>
    /// Waits for the opening scale effect to finish before building rows, then clones the hidden
    /// Dummy row once per contribution.
    /// </summary>
    IEnumerator LoadHistory()
    {
        UIFadeInOut FadeEffect = InfoLayer.GetComponent<UIFadeInOut>();
        while( !FadeEffect.IsScaleEnd() )
        {
            yield return null;
        }

		tk2dUIScrollableArea ScrollableArea = InfoLayer.transform.Find( "ScrollableArea" ).GetComponent<tk2dUIScrollableArea>();
		GameObject dummy = ScrollableArea.contentContainer.transform.Find("Dummy").gameObject;
        
        // Finds the highest battle count so that every player tied for it is tinted green below.
        int Count = 0;
        for( int i=0; i<info.damageList.Count; i++ )
        {
            if( Count < info.damageList[i].battleCount )
            {
                Count = info.damageList[i].battleCount;
            }
        }
        
        int index = 0;
        foreach( AS_RaidContribution con in info.damageList )
        {
			GameObject go = (GameObject)GameObject.Instantiate( dummy );
			go.SetActive( true );
			go.transform.parent = dummy.transform.parent;
			go.transform.localScale = dummy.transform.localScale;
            
            go.transform.Find( "Name" ).GetComponent<TextMesh>().text = con.playerName;
            go.transform.Find( "Count" ).GetComponent<tk2dTextMesh>().text = con.battleCount.ToString();
            go.transform.Find( "Dmg" ).GetComponent<tk2dTextMesh>().text = con.damage.ToString();
            
            if( con.battleCount == Count )
            {
                go.transform.Find( "Count" ).GetComponent<tk2dTextMesh>().color = new Color( 0.4f, 0.93f, 0.4f, 1f );
            }
            
			// Each row sits 0.07 below the previous one, starting at the Dummy row's position.
			go.transform.localPosition = dummy.transform.localPosition + new Vector3( 0f, -0.070f * index, 0f );
			
			index++;
		}
		
        if( info.damageList.Count > 0 )
        {
		    // The scroll length covers every row plus one extra row height, e.g. 5 rows give 0.35
		    // + 0.07 = 0.42.
		    ScrollableArea.ContentLength = Mathf.Abs( -0.070f * info.damageList.Count ) + 0.07f;
		}
	}

    public void ClientGetQuestAssist()
	{
		StartCoroutine( SendClientGetQuestAssist() );
	}

	/// <summary>
	/// Polls the reply once per frame; a timeout hands control to the reconnect dialog with a retry
	/// and ends this attempt.
	/// </summary>
	IEnumerator SendClientGetQuestAssist()
	{
		AS_ClientGetQuestAssist command = new AS_ClientGetQuestAssist();
		command.Execute();
		do
		{
			yield return null;
			if( command.IsTimeout() )
			{
				AS_ConnectingMsgClass.ReConnecting( ClientGetQuestAssist, null );
				yield break;
			}
		} while( command.CheckReply() == false );

		AS_ConnectingMsgClass.hide();

		// A reply that cannot be parsed reopens the connecting message and offers the same retry.
		if( command.ParseError() )
		{
			AS_Log.Error( "Parse Reply Fail" );
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting( ClientGetQuestAssist, null );
			yield break;
		}

		// A false result is only logged, and the code still goes on to open the assist screen.
		if( command.result == false )
		{
			AS_Log.Error( "AS_ClientGetQuestAssist Fail" );
		}

		AS_AssistsClass.FromParty = false;
		AS_MainButtonBarClass.instance.ToAssist();
	}

    public void ClientRaidBossHelper()
	{
		StartCoroutine( SendClientRaidBossHelper() );
	}

	IEnumerator SendClientRaidBossHelper()
	{
		yield break;
	}
}
