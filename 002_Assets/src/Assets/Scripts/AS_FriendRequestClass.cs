/*
 * Drives a friend-request list panel. CreateUI instantiates a prefab and sizes the scroll area to
 * the screen height. Show slides the panel off to x = 1100 and starts a server fetch of all
 * requests. The fetch fills pooled row objects cloned from a template row, then slides the panel
 * in. Hide slides it out, and Update deactivates the panel once that move ends. The FdButtonClass
 * list is the shared record of rows on screen; DeleteObj and the reject-all coroutine shrink it
 * and keep the count label and the global request counter in step with it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_FriendRequestClass : MonoBehaviour
{
    /// <summary>
    /// Root of the panel. Every child lookup in Awake is a path under this object, so the prefab
    /// must keep those child names.
    /// </summary>
    public GameObject FriendRequestLayer;
    private UIFadeInOut FriendRequestFadeInOut;
    private GameObject TitleLayer;
    private GameObject CountBox;
    private tk2dTextMesh TextMeshCount;
    private GameObject EmptyMsg;
    private TextMesh TextMeshEmptyMsg;
    private GameObject RequestListLayer;
    private tk2dUIScrollableArea ScrollAreaClass;
    private GameObject DummyFriend;
    /// <summary>
    /// Row pool, with one entry per cloned DummyFriend. After a fetch, entries past the current
    /// request count are kept but deactivated, so later fetches reuse them.
    /// </summary>
    private List<AS_FriendConfirmButtonClass> FdButtonClass = new List<AS_FriendConfirmButtonClass>();
    private AS_FriendData SelectData;
    /// <summary>
    /// Set by Hide and cleared by Show. Update polls it to learn that it must finish hiding once
    /// the slide-out animation ends.
    /// </summary>
    private bool WaitFadeOut = false;
    /// <summary>
    /// Stays null until LoadCollectionData completes. SendGetAllFriendRequest waits on it before
    /// building rows.
    /// </summary>
    private tk2dSpriteCollectionData CollectionData;
    /// <summary>
    /// Single live panel, set in Awake and cleared in OnDestroy and DestroyUI. The static CreateUI
    /// and DestroyUI use it to decide whether a panel exists.
    /// </summary>
    public static AS_FriendRequestClass Instance = null;

    void Awake()
    {
        Instance = this;

        TitleLayer = FriendRequestLayer.transform.Find("Title").gameObject;

        FriendRequestFadeInOut = FriendRequestLayer.GetComponent<UIFadeInOut>();

        CountBox = FriendRequestLayer.transform.Find("CountBox").gameObject;
        TextMeshCount = CountBox.transform.Find("TextCount").GetComponent<tk2dTextMesh>();

        EmptyMsg = FriendRequestLayer.transform.Find("EmptyMsg").gameObject;
        TextMeshEmptyMsg = EmptyMsg.GetComponent<TextMesh>();

        RequestListLayer = FriendRequestLayer.transform.Find("ScrollableArea").gameObject;
        ScrollAreaClass = RequestListLayer.GetComponent<tk2dUIScrollableArea>();

        DummyFriend = ScrollAreaClass.contentContainer.transform.Find("DummyFriend").gameObject;

        TextMesh RejectAllButton = FriendRequestLayer.transform.Find("ScrollableArea/RejectAllButton/ButtonGraphic/Text").GetComponent<TextMesh>();

        // Both the shadow text and the main text of the reject-all button get the same localized
        // string, so they stay aligned.
        string text = ST.sys(599);
        FriendRequestLayer.transform.Find("ScrollableArea/RejectAllButton/ButtonGraphic/TextShd").GetComponent<TextMesh>().text = text;
        RejectAllButton.text = text;


    }

    void Start()
    {
        StartCoroutine(LoadCollectionData());
    }

	/// <summary>
	/// Loads the localized sprite collection for this panel and polls each frame until it is ready.
	/// It then reads Data before calling Reset and applies the sprites to the title, count box and
	/// template row buttons. Rows cloned later inherit these sprites from the template.
	/// </summary>
	IEnumerator LoadCollectionData()
	{
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(FriendRequestLayer, AS_Define.GetLocalizationPath()+"/UI/FriendInviteTextSpriteCollection", false);
		while(!loader.Loaded)
			yield return null;

		CollectionData = loader.Data;
		loader.Reset();

   		// A failed load leaves CollectionData null. The sprites are then skipped, and any pending
   		// fetch keeps waiting on it.
   		if (CollectionData) {
   			TitleLayer.GetComponent<tk2dSprite>().SetSprite(CollectionData, "fdrequest_title");
   			AS_EditorSetSprite.SetSprite(CountBox, "Text", CollectionData, "Box_Space2");
   			AS_EditorSetSprite.SetSprite(RequestListLayer, "Content/DummyFriend/OKButton/ButtonGraphic/Text", CollectionData, "Accept");
   			AS_EditorSetSprite.SetSprite(RequestListLayer, "Content/DummyFriend/CancelButton/ButtonGraphic/Text", CollectionData, "Decline");
   		}
	}

    void OnDestroy()
    {
        Instance = null;
    }

    void Update()
    {
        // Finishes a Hide only after the fade-out move reports its end. The panel is then
        // deactivated and the main button bar is told that hiding is complete.
        if (WaitFadeOut)
        {
            if (FriendRequestFadeInOut.IsMoveEnd())
            {
                WaitFadeOut = false;
                TitleLayer.transform.parent = FriendRequestLayer.transform;

                FriendRequestLayer.SetActive(false);

                AS_MainButtonBarClass.instance.HideComplete();
            }
        }
    }

    /// <summary>
    /// Builds the panel only when none exists. The instance's calcListLayerSize runs before the
    /// object is deactivated, so the layout is sized once per creation.
    /// </summary>
    static public void CreateUI()
    {
        if (Instance == null)
        {
            GameObject Resource = Resources.Load("UIPrefabs/FriendsInviteLayer",typeof(GameObject)) as GameObject;
            GameObject obj = Instantiate(Resource) as GameObject;
            obj.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (UpperCenter)").transform;
            obj.transform.localPosition = Resource.transform.localPosition;
            Instance.calcListLayerSize();
            obj.SetActive(false);
        }
    }

    static public void DestroyUI()
    {
        if (Instance != null)
        {
            GameObject.Destroy(Instance.FriendRequestLayer);
            Instance = null;
        }
    }

    /// <summary>
    /// Resets the selection and any pending hide, then parks the panel at x = 1100. The slide in to
    /// x = 0 happens only at the end of SendGetAllFriendRequest, so the panel appears after the
    /// server replies. A fresh sequence number is taken before the request is sent.
    /// </summary>
    public void Show()
    {
        SelectData = null;

        WaitFadeOut = false;

        FriendRequestLayer.SetActive(true);

        Vector3 pos = FriendRequestLayer.transform.localPosition;
        pos.x = 1100;
        FriendRequestLayer.transform.localPosition = pos;

        EmptyMsg.SetActive(false);

        AS_BackBarClass.Show(TitleLayer);

        AS_ConnectingMsgClass.Show();

        AS_Client.NewSeqNo();
        ClientGetAllFriendRequest();
    }

    public void Hide()
    {
        WaitFadeOut = true;

        AS_BackBarClass.Hide();

        // Slides from x = 0 to -1100. Update picks up the end of this move through WaitFadeOut.
        FriendRequestFadeInOut.MoveEffect(0, -1100, UIFadeInOut.DefSpeed, false);
    }

    public void BackButton()
    {
        AS_MainButtonBarClass.instance.ToHome();
    }

    /// <summary>
    /// Fits the list to the UI height. Example: height 1620 gives pos.y = -1.25 - (300 * -0.3 /
    /// 300) = -0.95, so the visible length is 0.95, the collider is 0.95 tall with its center at
    /// -0.475, and the count box sits 950 units below the list.
    /// </summary>
    void calcListLayerSize()
    {
        int height = ScreenCmd.HightUI();



        Transform botMask = FriendRequestLayer.transform.Find("ScrollableArea/Masks/BottomMask");
        Vector3 pos = botMask.localPosition;
        // At height 1920 this gives exactly -1.25. Each 300 units of lost height raises the bottom
        // mask by 0.3.
        pos.y = -1.25f - (1920 - height) * -0.3f / 300f;
        botMask.localPosition = pos;

        ScrollAreaClass.VisibleAreaLength = System.Math.Abs(pos.y);

        BoxCollider BackOverBox = ScrollAreaClass.GetComponent<BoxCollider>();
        pos = BackOverBox.size;
        pos.y = ScrollAreaClass.VisibleAreaLength;
        BackOverBox.size = pos;

        pos = BackOverBox.center;
        // Shifting the center down by half the size anchors the collider's top edge at the list's
        // origin, so it grows downward only.
        pos.y = BackOverBox.size.y * -0.5f;
        BackOverBox.center = pos;

        pos = CountBox.transform.localPosition;
        // The factor of 1000 converts the collider's world-scale length into the units used by
        // this local position.
        pos.y = RequestListLayer.transform.localPosition.y - BackOverBox.size.y * 1000f;
        CountBox.transform.localPosition = pos;
        
        pos = EmptyMsg.transform.localPosition;
        pos.y = RequestListLayer.transform.localPosition.y + BackOverBox.center.y * 1000f + 50;
        EmptyMsg.transform.localPosition = pos;


        if (ScrollAreaClass.scrollBar != null)
        {

            // The scrollbar is 0.05 shorter than the visible area. With a visible length of 0.95,
            // that gives a bar of 0.9 and a background 900 units tall.
            ScrollAreaClass.scrollBar.scrollBarLength = ScrollAreaClass.VisibleAreaLength-0.05f;

            tk2dSlicedSprite BarBGSS = ScrollAreaClass.scrollBar.transform.Find("Background").GetComponent<tk2dSlicedSprite>();
            Vector2 size = BarBGSS.dimensions;
            size.y = ScrollAreaClass.scrollBar.scrollBarLength * 1000f;
            BarBGSS.dimensions = size;

            BoxCollider BarCollider = ScrollAreaClass.scrollBar.gameObject.GetComponent<BoxCollider>();
            pos = BarCollider.size;
            pos.y = ScrollAreaClass.scrollBar.scrollBarLength;
            BarCollider.size = pos;

            pos = BarCollider.center;
            pos.y = BarCollider.size.y * -0.5f;
            BarCollider.center = pos;

            

        }

    }

    /// <summary>
    /// Removes the first row whose UID matches, then repacks the remaining rows. Rows are stacked
    /// upward from the template position, so the last row sits at the template and row i sits
    /// (Count - i - 1) steps below it. The count label and the global counter then take the new
    /// count.
    /// </summary>
    public void DeleteObj(int FrinedID)
    {
        for (int i = 0; i < FdButtonClass.Count; i++)
        {
            if (FdButtonClass[i].UID == FrinedID)
            {
                Destroy(FdButtonClass[i].gameObject);
                FdButtonClass.Remove(FdButtonClass[i]);
                break;
            }
        }

        for (int i = 0; i < FdButtonClass.Count; i++)
        {
            Vector3 newPos = DummyFriend.transform.localPosition;
			if (AS_GlobalData.Instance.PlayerTitleEnabled) {
				newPos.y -= (0.305f * (FdButtonClass.Count - i - 1));
			} else {
				newPos.y -= (0.22f * (FdButtonClass.Count - i - 1));
			}
			FdButtonClass[i].transform.localPosition = newPos;
        }

        TextMeshCount.text = FdButtonClass.Count.ToString();

        AS_GlobalData.Instance.friendRequest = FdButtonClass.Count;
    }

    void ClientGetAllFriendRequest()
    {
        StartCoroutine(SendGetAllFriendRequest());
    }

    /// <summary>
    /// Polls the reply each frame. A timeout hands ClientGetAllFriendRequest to ReConnecting as the
    /// retry action, and a parse error does the same after logging. Rows are built only after
    /// CollectionData is loaded, because they are clones of the sprite-dressed template.
    /// </summary>
    IEnumerator SendGetAllFriendRequest()
    {
        AS_ClientGetAllFriendRequest command = new AS_ClientGetAllFriendRequest();
        command.Execute();

        do
        {
            yield return null;
            if (command.IsTimeout())
            {
                AS_ConnectingMsgClass.ReConnecting(ClientGetAllFriendRequest, null);
                yield break;
            }
        } while (!command.CheckReply());

        AS_ConnectingMsgClass.hide();

        if (command.ParseError())
        {
            AS_Log.Error("Parse Reply Fail");
            AS_ConnectingMsgClass.Show();
            AS_ConnectingMsgClass.ReConnecting(ClientGetAllFriendRequest, null);
            yield break;
        }

        if (command.result)
        {
            while (!CollectionData) yield return null;

            if (command.requestList.Count > 0)
            {
                EmptyMsg.SetActive(false);

                TextMeshCount.text = command.requestList.Count.ToString();

                GameObject Obj;
                Vector3 newPos;
                // Hides every pooled row first, so rows from an earlier fetch do not linger. The
                // loop then reactivates only the rows it needs.
                for (int i = 0; i < FdButtonClass.Count; i++)
                {
                    FdButtonClass[i].gameObject.SetActive(false);
                }

                for (int i = 0; i < command.requestList.Count; i++)
                {
                    if (i >= FdButtonClass.Count)
                    {
                        Obj = Instantiate(DummyFriend) as GameObject;
                        FdButtonClass.Add(Obj.GetComponent<AS_FriendConfirmButtonClass>());
                    }
                    FdButtonClass[i].gameObject.SetActive(true);
                    FdButtonClass[i].name = "Confirm_" + i;
                    FdButtonClass[i].transform.parent = DummyFriend.transform.parent;
                    FdButtonClass[i].SetInfo(command.requestList[i], gameObject);

                    FdButtonClass[i].transform.localScale = DummyFriend.transform.localScale;
                    // With 3 requests and a step of 0.22, row 0 sits 0.44 below the template, row
                    // 1 sits 0.22 below, and row 2 sits on it. The step is 0.305 when player
                    // titles are enabled.
                    newPos = DummyFriend.transform.localPosition;
					if (AS_GlobalData.Instance.PlayerTitleEnabled) {
						newPos.y = DummyFriend.transform.localPosition.y - (0.305f * (command.requestList.Count - i - 1));
					} else {
						newPos.y = DummyFriend.transform.localPosition.y - (0.22f * (command.requestList.Count - i - 1));
					}
                    FdButtonClass[i].transform.localPosition = newPos;
                }

                for (int i = command.requestList.Count; i < FdButtonClass.Count; i++)
                    if (FdButtonClass[i] != null)
                        FdButtonClass[i].gameObject.SetActive(false);

                if (AS_GlobalData.Instance.PlayerTitleEnabled) {
					// The content length is the row step times the count, plus a 0.2 margin. For
					// example, 3 rows at 0.22 give 0.86.
					ScrollAreaClass.ContentLength = Mathf.Abs(-0.305f * command.requestList.Count) + 0.2f;
				} else {
					ScrollAreaClass.ContentLength = Mathf.Abs(-0.22f * command.requestList.Count) + 0.2f;
				}

                // This stores the pool size, not the request count, so any pooled rows beyond this
                // fetch are counted as well.
                AS_GlobalData.Instance.friendRequest = FdButtonClass.Count;

                FriendRequestLayer.transform.Find("ScrollableArea/RejectAllButton").gameObject.SetActive(true);

            }
            else
            {

                ScrollAreaClass.scrollBar.gameObject.SetActive(false);

                TextMeshCount.text = "0";

                EmptyMsg.SetActive(true);
                TextMeshEmptyMsg.text = command.promptMsg;
            }
        }
        else
        {
            AS_MessageClass.Show(command.promptMsg);
        }   
        // Runs on every path that reaches the end: rows filled, empty list, or a server refusal
        // shown as a message. The panel therefore always slides in after a reply.
        FriendRequestFadeInOut.MoveEffect(1100, 0, UIFadeInOut.DefSpeed, true);
    }

    public void Select(AS_FriendData data)
    {
        SelectData = data;
    }

    public void MailButtonClick()
    {

    }

    public void DeleteButtonClick()
    {
        
    }

    /// <summary>
    /// Does nothing when no rows exist. Otherwise it shows the connecting message and takes a new
    /// sequence number before the sequential rejects.
    /// </summary>
    public void RejectAllButtonClick()
    {
        if (FdButtonClass.Count == 0)
        {
            return;
        }

        AS_ConnectingMsgClass.Show();

        AS_Client.NewSeqNo();
        SendRejectAll();
    }

    public void SendRejectAll()
    {
        StartCoroutine(coSendRejectAll());
    }

    /// <summary>
    /// Rejects requests one at a time, always sending the UID of the first row with 0 as the second
    /// argument. Each success removes that row, so the next pass targets the next request. After a
    /// timeout or parse error, SendRejectAll restarts the loop and carries on with whatever rows
    /// remain. A refusal stops the loop and shows the server message.
    /// </summary>
    IEnumerator coSendRejectAll()
    {
        AS_ClientConfirmFriend command = new AS_ClientConfirmFriend();

        AS_ConnectingMsgClass.Show();

        while (FdButtonClass.Count > 0)
        {
            command.Execute(FdButtonClass[0].FriendData.UID, 0);
            do
            {
                yield return null;
                if (command.IsTimeout())
                {
                    AS_ConnectingMsgClass.ReConnecting(SendRejectAll, null);
                    yield break;
                }
            } while (!command.CheckReply());

            if (command.ParseError())
            {
                AS_Log.Error("Parse Reply Fail");
                AS_ConnectingMsgClass.Show();
                AS_ConnectingMsgClass.ReConnecting(SendRejectAll, null);
                yield break;
            }

            if (command.result)
            {
                Destroy(FdButtonClass[0].gameObject);
                FdButtonClass.Remove(FdButtonClass[0]);
                TextMeshCount.text = FdButtonClass.Count.ToString();
                AS_GlobalData.Instance.friendRequest = FdButtonClass.Count;
            }
            else
            {
                AS_ConnectingMsgClass.hide();
                AS_MessageClass.Show(command.promptMsg);
                yield break;
            }
        }
        AS_ConnectingMsgClass.hide();

        // Runs only after every row has been removed, so the scroll content is emptied.
        ScrollAreaClass.ContentLength = 0;
        FriendRequestLayer.transform.Find("ScrollableArea/RejectAllButton").gameObject.SetActive(true);

    }
}
