/*
 * Shows one gift in a present list and lets the player claim it. SetInfo, which needs the text
 * meshes that Awake finds, copies the gift and starts a coroutine that fills in the subject, the
 * expiry text and a reward preview cloned from templates under ResourceMulti. ReceiveButtonClick
 * sends a claim request and polls it every frame until it gets a reply or times out. On success it
 * removes the gift from the global list and hands this object to the parent's AS_PresentClass; on
 * failure it shows the server message and asks the parent to reload every gift.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class AS_PresentButtonClass : MonoBehaviour
{
  /// <summary>
  /// Awake finds these three by child name, so the prefab must have children "Subject", "Time" and
  /// "TextInfo" before SetInfo runs.
  /// </summary>
  TextMesh TextMeshSubject;
  TextMesh TextMeshTime;
  TextMesh TextMeshInfo;
  /// <summary>
  /// CreadResource looks up template children of this object by name and clones them.
  /// </summary>
  public GameObject ResourceMulti;
  /// <summary>
  /// coSetInfo replaces this with a new object copied field by field, so the button handlers read
  /// that copy and not the caller's instance.
  /// </summary>
  public AS_Gift GiftData;

  /// <summary>
  /// Object carrying AS_PresentClass; it is told the outcome after a claim attempt.
  /// </summary>
  private GameObject MainObject;

  void Awake()
  {
    TextMeshSubject    = transform.Find("Subject").GetComponent<TextMesh>();
    TextMeshTime       = transform.Find("Time").GetComponent<TextMesh>();
    TextMeshInfo       = transform.Find("TextInfo").GetComponent<TextMesh>();
  }

  void OnDestroy(){
  }
  /// <summary>
  /// The setup runs as a coroutine because the character branch waits for an icon to load.
  /// </summary>
  public void SetInfo( AS_Gift Data, tk2dSpriteCollectionData collectionData , GameObject mainObject){
    MainObject = mainObject;
    StartCoroutine(coSetInfo( Data , collectionData));
  }
  IEnumerator coSetInfo( AS_Gift Data , tk2dSpriteCollectionData collectionData){
    GiftData = new AS_Gift();
    GiftData.giftUID = Data.giftUID;
    GiftData.subject = Data.subject;
    GiftData.time    = Data.time;
    GiftData.endTime = Data.endTime;
    GiftData.content = Data.content;
    GiftData.charCount     = Data.charCount;
    GiftData.charID        = Data.charID;
    GiftData.itemCount     = Data.itemCount;
    GiftData.itemID        = Data.itemID;
    GiftData.magicStone    = Data.magicStone;
    GiftData.money         = Data.money;
    GiftData.friendPoint   = Data.friendPoint;
    GiftData.continueTicket= Data.continueTicket;
    GiftData.staminaTicket = Data.staminaTicket;
    GiftData.gachaTicket   = Data.gachaTicket;
    GiftData.energyTicket  = Data.energyTicket;
    GiftData.questTicket   = Data.questTicket;
    GiftData.exTicketID    = Data.exTicketID;
    GiftData.exTicketCount = Data.exTicketCount;
    GiftData.questTicket   = Data.questTicket;
    TextMeshSubject.text   = Data.subject;
    // 期限
    if ( GiftData.endTime > 0 ) {
      // 有期限
      DateTime start = new DateTime(1970,1,1,0,0,0);
      // endTime is taken as seconds since 1970 and added to that epoch.
      start = start.AddSeconds(GiftData.endTime);
      // The current time is shifted by the server offset so both sides of the subtraction use the
      // same clock.
      DateTime now = DateTime.Now - TimeSpan.FromSeconds(AS_GlobalData.Instance.serverTSOffset);
      TimeSpan span = start - now;
      // The largest unit that is at least 1 is used. For example, 25 hours left gives TotalDays
      // 1.04 and the format with id 31. An expired gift has a negative span and falls through to
      // the seconds format.
      if (span.TotalDays >= 1d) {
        TextMeshTime.text = string.Format(ST.sys(31),start,span.TotalDays);
      }else if (span.TotalHours >= 1d) {
        TextMeshTime.text = string.Format(ST.sys(32),start,span.TotalHours); 
      }else if (span.TotalMinutes >= 1d) {
        TextMeshTime.text = string.Format(ST.sys(33),start,span.TotalMinutes);
      }else {
        TextMeshTime.text = string.Format(ST.sys(34),start,span.TotalSeconds);
      }
    }
    else {
      TextMeshTime.text = string.Empty;
    }

    // Counts how many reward kinds are present. Only IDs and amounts are checked, not charCount,
    // itemCount or exTicketCount. Two or more kinds show a generic box.
    int count = 0;
    count = GiftData.money            > 0 ? count + 1: count;
    count = GiftData.friendPoint      > 0 ? count + 1: count;
    count = GiftData.magicStone       > 0 ? count + 1: count;
    count = GiftData.charID           > 0 ? count + 1: count;
    count = GiftData.itemID           > 0 ? count + 1: count;
    count = GiftData.continueTicket   > 0 ? count + 1: count;
    count = GiftData.gachaTicket      > 0 ? count + 1: count;
    count = GiftData.staminaTicket    > 0 ? count + 1: count;
    count = GiftData.energyTicket     > 0 ? count + 1: count;
    count = GiftData.questTicket      > 0 ? count + 1: count;
    count = GiftData.exTicketID       > 0 ? count + 1: count; 

    GameObject go;
    if (count > 1) {
      go = CreadResource("Box");
      // The info line appears only when the gift has body text.
      TextMeshInfo.text = (!string.IsNullOrEmpty(Data.content))?ST.sys(901):string.Empty;
    }
    else {
      // Even a single reward shows as a box when the gift has body text, because the body then
      // takes priority.
      if (!string.IsNullOrEmpty(Data.content)) {
        go = CreadResource("Box");  
        TextMeshInfo.text = ST.sys(901);
      }
      else {
        // When count is 1, exactly one of these branches matches. When count is 0, the last else
        // shows an empty box.
        if (GiftData.money > 0) {
          go = CreadResource("Point");
          go.GetComponent<tk2dSprite>().SetSprite("Coin_big");
          TextMeshInfo.text = GiftData.money + " G";
        }
        else if (GiftData.friendPoint > 0) {
          go = CreadResource("Point");
          go.GetComponent<tk2dSprite>().SetSprite("friendpoint_big");
          TextMeshInfo.text = GiftData.friendPoint + " PT";
        }
        else if (GiftData.charID > 0 ) {
          go = CreadResource("Icon");
          // Only this branch yields, so the info text and its activation wait until the character
          // icon has loaded.
          yield return StartCoroutine(LoadIcon(go,GiftData.charID));
          TextMeshInfo.text = ST.s(600000+GiftData.charID) + " x " + GiftData.charCount;
        }
        else if (GiftData.magicStone > 0) {
          go = CreadResource("MagicStone");
          TextMeshInfo.text = string.Format(ST.sys(1011),GiftData.magicStone);
        }
        else if (GiftData.itemID > 0) {
          go = CreadResource("Item");
          go.transform.Find("Icon").gameObject.SetActive(true);
          // If the item is not defined, the icon is left unset and a placeholder text is shown.
          AS_ItemDefine item = AS_ItemDataDefine.GetInstance().Find(GiftData.itemID);
          if (item != null) {
            go.transform.Find("Icon/Icon").GetComponent<MS_SlotIconClass>().SetItemIcon(item.icon, 0);
          }
          TextMeshInfo.text = (item == null)? "item no exist" : ST.s(100000+item.ID) + " x " + GiftData.itemCount;
        }
        else if (GiftData.continueTicket > 0 ) {
          go = CreadResource("Ticket");
          go.GetComponent<tk2dSprite>().SetSprite("continueitem_big");
          TextMeshInfo.text = string.Format(ST.sys(1013),GiftData.continueTicket);
        }  
        else if (GiftData.gachaTicket > 0 ){
          go = CreadResource("Ticket");
          go.GetComponent<tk2dSprite>().SetSprite("ticket_big");
          TextMeshInfo.text = string.Format(ST.sys(1014),GiftData.gachaTicket);
        }
        else if (GiftData.staminaTicket > 0) {
          go = CreadResource("Ticket");
          go.GetComponent<tk2dSprite>().SetSprite("staminafruit_big");
          TextMeshInfo.text = string.Format(ST.sys(1012),GiftData.staminaTicket);
        }
        else if (GiftData.exTicketID > 0) {
          go = CreadResource("TicketEx");
          // The ticket image loads in the background; the text below is set without waiting for
          // it.
          StartCoroutine(LoadTicket(go.transform.Find("Icon").GetComponent<MeshRenderer>(),GiftData.exTicketID));
          TextMeshInfo.text = ST.s(1900000+GiftData.exTicketID) +" x"+GiftData.exTicketCount;
        }
        else if (GiftData.energyTicket > 0) {
          go = CreadResource("Energy");
          TextMeshInfo.text = string.Format(ST.sys(1033),GiftData.energyTicket);
        }
        else if (GiftData.questTicket > 0) {
          go = CreadResource("Quest");
          TextMeshInfo.text = string.Format(ST.sys(1030),GiftData.questTicket);
        }
        else {
          go = CreadResource("Box");
          TextMeshInfo.text = string.Empty;
        }
      }
    }
	
    // Runs after every branch, so the info text appears at the same moment as the preview.
    TextMeshInfo.gameObject.SetActive(true);
  }
  /// <summary>
  /// The clone is made without a parent and then reparented, so its local position and scale are
  /// reset from the template.
  /// </summary>
  GameObject CreadResource(string name){
    GameObject srcgo = ResourceMulti.transform.Find(name).gameObject;
    GameObject go = (GameObject)Instantiate(srcgo);
    go.transform.parent = transform;
    go.transform.localPosition = srcgo.transform.localPosition;
    go.transform.localScale = srcgo.transform.localScale;
    go.SetActive(true);
    return go;
  }
  /// <summary>
  /// Only gifts with body text open a mail dialog; it is built with uid 0 and no sender name.
  /// </summary>
  public void DetailButtonClick(){
        
    if (!string.IsNullOrEmpty(GiftData.content)) {
      AS_MailDialogClass.Show(new AS_Mail()
      {
        mailUID = 0,
        fromPlayerName = string.Empty,
        subject = GiftData.subject,
        content = GiftData.content
      }, null);
    }
  }
  public void ReceiveButtonClick(){
    // The check is strictly greater than the limit. With a limit of 100, a roster of 100 may still
    // claim a character, but a roster of 101 is blocked.
    if (GiftData.charID > 0 && AS_GlobalData.Instance.charData.Count > AS_GlobalData.Instance.playerData.characterListLimit)
    {
      AS_MessageDialog2Class.CreateUI();
      AS_MessageDialog2Class.instance.Show();
      return;
    }

    AS_ConnectingMsgClass.Show();

    // A new sequence number is taken only here, so retries through RedoReceivePresent keep the
    // current one.
    AS_Client.NewSeqNo();
    StartCoroutine(SendReceivePresent());
  }
  /// <summary>
  /// Passed as the retry callback to the reconnect dialog.
  /// </summary>
  public void RedoReceivePresent(){
    StartCoroutine(SendReceivePresent());
  }
  IEnumerator SendReceivePresent(){
    AS_ClientReceiveGift command = new AS_ClientReceiveGift();
    int uid = GiftData.giftUID;
    command.Execute(uid);
    // Timeout is checked before the reply each frame. A timeout hands control to the reconnect
    // dialog and leaves the connecting message up.
    while(true)
    {
      yield return null;
      if(command.IsTimeout())
      {
        AS_ConnectingMsgClass.ReConnecting(RedoReceivePresent,null);
        yield break;
      }

      if(command.CheckReply())
      {
        break;
      }

    }

    // Hidden before the parse check, then shown again if a retry is offered.
    AS_ConnectingMsgClass.hide();

    // parse error
    if (command.ParseError())
    {
      AS_Log.Error("Parse Reply Fail");
      AS_ConnectingMsgClass.Show();
      AS_ConnectingMsgClass.ReConnecting(RedoReceivePresent,null);
      yield break;
    }

    // uid was captured before the request, so the removal below matches the gift that was sent.
    if (command.result)
    {
      if( GiftData.charID > 0){
        AS_GlobalData.Instance.AddCharGain(GiftData.charID);
      }
      if (GiftData.charID > 0)
      {
        AS_GlobalData.Instance.AddHimts(AS_Define.UI_HIMTS_CHAR);
      }

      AS_PresentDialogClass.Show(GiftData);
     // update new present UI
      AS_GlobalData.Instance.isDirty = true;
      // not on show
      gameObject.SetActive(false);
      AS_GlobalData.Instance.giftList.RemoveAll(delegate(AS_Gift data){
        return data.giftUID == uid;
      });

      MainObject.GetComponent<AS_PresentClass>().ReceivePresent(gameObject);

    }
    else
    {
      // The parent reloads the whole gift list so the list matches the server after a refused
      // claim.
      AS_MessageClass.Show (command.promptMsg);
      MainObject.GetComponent<AS_PresentClass>().ReGetAllPresent();
    }


  }

  /// <summary>
  /// The element sprite is set only when a definition exists. The coroutine then waits each frame
  /// until the icon asset reports Loaded, and the renderer stays on only if a texture arrived.
  /// </summary>
  IEnumerator LoadIcon(GameObject go,int charID){
    AS_CharacterDefine def = 
      AS_CharacterTable.Instance.GetCharDefine(charID);
    if(def!=null)
      go.transform.Find("Element").GetComponent<tk2dSprite>().
SetSprite(AS_Define.ParseElement(def.element1,def.spCard));
    MeshRenderer MeshIcon = go.transform.Find("Icon").GetComponent<MeshRenderer>();
    MeshIcon.GetComponent<Renderer>().material.shader = Shader.Find ("Mobile/Particles/Alpha Blended");

    AssetsBundleObj obj = AS_AssetsBundleManageClass.instance.LoadIconResolvingAlias(charID,false);
    while(!obj.Loaded)
      yield return null;

    MeshIcon.material.mainTexture = obj.texture;
    MeshIcon.GetComponent<Renderer>().enabled = (MeshIcon.material.mainTexture != null);
  }
  /// <summary>
  /// The renderer stays hidden until a texture is present. A load error clears the texture, so the
  /// icon stays invisible.
  /// </summary>
  IEnumerator LoadTicket(MeshRenderer mesh,int id){
    mesh.gameObject.SetActive(true);
    mesh.GetComponent<Renderer>().enabled = false;
    mesh.GetComponent<Renderer>().material.shader = Shader.Find ("Mobile/Particles/Alpha Blended");

    string url =  "file://" + Application.persistentDataPath +
      "/Other/Ticket"+id+".unity3d";
    while (!Caching.ready)
      yield return null;
    WWW wwwTicket = new WWW (url);
    yield return wwwTicket;
    if(!string.IsNullOrEmpty(wwwTicket.error)){
      AS_Log.Log ("Error or time out : " + wwwTicket.error);
      mesh.material.mainTexture = null;
    }
    else if(wwwTicket.assetBundle != null){
      if(wwwTicket.assetBundle.mainAsset != null){
        mesh.material.mainTexture = wwwTicket.assetBundle.mainAsset as Texture;
      }
      // Unloading with false frees the bundle but keeps the texture already assigned to the
      // material.
      wwwTicket.assetBundle.Unload (false);
    }
    wwwTicket.Dispose ();
    wwwTicket = null;

    mesh.GetComponent<Renderer>().enabled = (mesh.material.mainTexture != null);
  }

}
