/*
 * Shows an album of every character flagged for it in the character table, not only owned ones,
 * optionally limited to characters with drama entries. Show resets the list, builds buttons,
 * slides the list in and wires the drama button, whose clicks toggle the mode and rebuild.
 * ScrollCheckForOmake keeps running while the component lives. It loads icons for rows near the
 * visible area and frees those far from it, so only nearby rows hold images.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_CharacterListOmakeClass : AS_CharacterListBaseClass {
	
	public static AS_CharacterListOmakeClass instance;
	
	void Start () 
	{
		StartCoroutine( LoadCollectionData());
	}
	
	IEnumerator LoadCollectionData()
	{
		AS_AssetsBundleCollectionDataClass loader;
		loader = AS_AssetsBundleCollectionDataClass.Load( this.gameObject, AS_Define.GetLocalizationPath() + "/UI/CharOmakeTextSpriteCollection", false);

		while( loader.Loaded == false)
			yield return null;

		this.CollectionData = loader.Data;
		
		loader.Reset();
		
		if( CollectionData != null)
		{
			TitleLayer.GetComponent<tk2dSprite>().SetSprite( CollectionData, "illustrations_title");
		}
	}
	
	//=====================================================
	public static void CreateUI()
	{
		if( instance == null)
		{
			GameObject baseobj = CreateUIBase();
			instance = baseobj.AddComponent<AS_CharacterListOmakeClass>();
			
			instance.CharacterListLayer = baseobj.transform.parent.gameObject;
			instance.TitleLayer = GameObject.Instantiate(Resources.Load( "UIPrefabs/TitleDummy", typeof( GameObject))) as GameObject;
			
			instance.InitAwake();
		}
	}
	
	//===============================================================================
	public static void DestroyUI()
	{
		if( instance != null)
			instance.DestroyUIBase();
		
		instance = null;
	}
	
	/// <summary>
	/// Unlike the other list classes, this only clears the static reference.
	/// </summary>
	void OnDestroy () 
	{
		instance = null;
	}
	
	//=====================================================
	private bool isDrama;
	/// <summary>
	/// story starts the list in drama mode. Existing buttons are hidden and their IDs zeroed before
	/// the rebuild, so reused buttons carry nothing over from the last view.
	/// </summary>
	public void Show( bool story = false)
	{
		WaitFade = false;

		isDrama = story;
		CancelSelect = false;
		charUIDSelected = 0;   
		SelectCallBack = null;
		
		CharacterListLayer.SetActive( true);
		CharListBottomBar.SetActive( false);
		TitleLayer.SetActive( true);
		AS_BackBarClass.Show(TitleLayer);
				
		for( int i = 0; i < charButtonList.Count; i++)
		{
			if( charButtonList[i] != null)
			{
				charButtonList[i].gameObject.SetActive( false);
				charButtonList[i].charID = charButtonList[i].charUID = 0;
			}
		}
		
		BuildCharList();

		// The fade container is pushed 1100 units right, then ShowEffect moves it back by the same
		// amount after half a second, which gives the slide-in.
		CharListFadeInOut.transform.localPosition += new Vector3( 1100, 0, 0);
        StartCoroutine(ShowEffect());

		GameObject dramaButton = CharacterListLayer.transform.Find("DramaButton").gameObject;
		dramaButton.SetActive( AS_GlobalData.Instance.charDramaEnabled  );
		// Clicks reach DramaButton on this object through tk2dUIItem's SendMessage target and
		// method name.
		dramaButton.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
		dramaButton.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "DramaButton";

		dramaButton.transform.Find("ButtonGraphic/TextA").gameObject.SetActive(!isDrama);
		dramaButton.transform.Find("ButtonGraphic/TextB").gameObject.SetActive( isDrama);
	}

    IEnumerator ShowEffect()
    {
        yield return new WaitForSeconds(0.5f);
        CharListFadeInOut.MoveEffect(1100, 0f, UIFadeInOut.DefSpeed, true);
    }

    /// <summary>
    /// The value received is used as a character ID for a fresh record at level 1 and skill level
    /// 1, since the album holds no owned data; zero is ignored.
    /// </summary>
    public override void Selected( int UID)
	{
		if( UID != 0)
			AS_CharStatusClass.Show( new AS_CharData(){ ID = UID, level = 1, skillLevel = 1});
	}
	
	protected override void BuildCharList()
	{

		tk2dUIScrollableArea scroll_area = scrollAreaObject.GetComponent<tk2dUIScrollableArea>();

		int buttonIndex = 0;
		float xmax = 0;
		GameObject buttonObj;
		List<int> uids = new List<int>();
		AS_CharacterDefine dd = null;

		// Entries with ID 0 or no album flag are skipped. In drama mode a character also needs a
		// definition and at least one drama entry.
		foreach( KeyValuePair<int, AS_CharacterDefine> c in AS_CharacterTable.Instance.GetCharacterTable())
		{
			int cid = c.Key;	// Character ID

			if( c.Value.ID != 0 && c.Value.AlbumFlag == true)
			{
				if( isDrama)
                {
					dd = AS_CharacterTable.Instance.GetCharDefine( cid);
					if( dd == null)continue;
					MS_CharDramaDefine md = MS_CharDramaTable.Instance.Find( cid);
					if( md == null || md.drama.Count == 0)continue;
				}

				// Buttons are pooled: existing ones are reused by index, and new ones are
				// instantiated only when the list runs short.
				if( buttonIndex >= charButtonList.Count)
				{
 					buttonObj = GameObject.Instantiate( charIconPrefab) as GameObject;
					charButtonList.Add( buttonObj.GetComponent<AS_CharacterBoxButtonClass>());
                }
                else
					buttonObj = charButtonList[buttonIndex].gameObject;

				buttonObj.SetActive( true);
				buttonObj.transform.parent = scroll_area.contentContainer.transform;

				// Five buttons per row. Example: index 7 gives column 2 and row 1, so x = 0.0732 +
				// 0.2016*2 = 0.4764 and y = -0.23 - 0.2069 = -0.4369.
				int column = buttonIndex % 5;
				int lowIndex = buttonIndex /5;
				buttonObj.transform.localPosition = new Vector3( 0.0732f + 0.2016f*column, -0.23f - 0.2069f * lowIndex, -10);
				buttonObj.transform.localScale = new Vector3( 0.001f,0.001f, 1);

				buttonObj.name = "CharButton_" + cid;

				if( isDrama)
					charButtonList[buttonIndex].SetInfoWithDrama( dd, this.gameObject);
				else
					charButtonList[buttonIndex].SetInfo( cid, this.gameObject);

				buttonIndex++;
			}
		}

		
		// Buttons past the last used index are destroyed from the end, then removed from the list,
		// so its count equals the shown entries.
		for( int i = charButtonList.Count - 1; i >= buttonIndex; i--)
		{
			if( charButtonList[i])
				Object.Destroy( charButtonList[i].gameObject);
		}

		if( charButtonList.Count > buttonIndex)
			charButtonList.RemoveRange( buttonIndex, (charButtonList.Count - buttonIndex));

		scroll_area.ContentLength = Mathf.Abs( -0.23f - 0.2069f * (buttonIndex-1) / 5) + 0.25f;
		// Started by name so that StopCoroutine by name can end the previous watcher; Unity stops
		// only string-started coroutines this way. This keeps one watcher per rebuild.
		StopCoroutine( "ScrollCheckForOmake");
		StartCoroutine( "ScrollCheckForOmake");
	}

	IEnumerator ScrollCheckForOmake()
	{
		// Scroll Area Object
		tk2dUIScrollableArea scrollArea = scrollAreaObject.GetComponent<tk2dUIScrollableArea>();
		
		// Reference Point Transform
		Transform HiddenAnchor = scrollArea.contentContainer.transform;
		
		// With visible length L, a row loads while it lies between 0.675L above the top and 0.675L
		// below the bottom. It is freed only past 0.725L. E.g. L = 1 loads between 0.675 and
		// -1.675 and frees above 0.725 or below -1.725. The 0.05L gap stops rows at the edge from
		// flipping on every check.
		float HiddenTop = 0;
		float HiddenBottom = -System.Math.Abs( scrollArea.VisibleAreaLength);
		float range = HiddenBottom - HiddenTop;
		float rangeShow = Mathf.Abs( range * 0.675f);
		float rangeHide = Mathf.Abs( range * 0.725f);
		float Top2 = HiddenTop + rangeHide;
		float Top =  HiddenTop + rangeShow; 		// Show
		float Bottom = HiddenBottom - rangeShow;		// Show
		float Bottom2 = HiddenBottom - rangeHide;			// Hide
		
		tk2dUIItem tk2duit = this.gameObject.GetComponent<tk2dUIItem>();
		tk2dUISoundItem tk2dsit = gameObject.GetComponent<tk2dUISoundItem>();
		
		BoxCollider bc = this.gameObject.GetComponent<BoxCollider>();
		
		float buttonpos = 0;
		
		// 10000 never equals a real position, so the first pass always runs.
		float prevpos = 10000;
		// All buttons start inactive, so every row is first treated as unloaded.
		for( int i = 0; i < charButtonList.Count; i++)
		{
			charButtonList[i].gameObject.SetActive(false);
		}
		
		while( true)
		{
			// Nothing is rechecked until the content container has moved.
			if( prevpos == HiddenAnchor.localPosition.y)
			{
				yield return null;
				continue;
			}
			
			prevpos = HiddenAnchor.localPosition.y;
			
			// Only each row's first button is measured, and its active state stands for the row.
			// The whole row of up to five is loaded or freed, with j+p bounded by the list count
			// for a last partial row.
			for( int j = 0; j < charButtonList.Count; j+=5)
			{
				{
					buttonpos = HiddenAnchor.localPosition.y + charButtonList[j].transform.localPosition.y;
					
					if( charButtonList[j].gameObject.activeSelf)
					{
						if( buttonpos > Top2 || buttonpos < Bottom2)
						{
							for(int p = 0; p < 5; p++ )
							{
								if( j+p < charButtonList.Count)
								charButtonList[j+p].FreeOmakeIcon();
							}
							continue;
						}
					}
					else
					{
						if( buttonpos < Top && buttonpos > Bottom)
						{
							for(int p = 0; p < 5; p++ )
							{
								if( j+p < charButtonList.Count)
								charButtonList[j+p].StartLoadOmakeIcon();
							}
						}
					}
				}
			}
			// Two yields space the checks at least two frames apart.
			yield return null;
			yield return null;
		}
	}

	/// <summary>
	/// Toggles the mode, swaps the button label and rebuilds, which also restarts the scroll
	/// watcher.
	/// </summary>
	void DramaButton()
	{
		isDrama = !isDrama;

		Transform dramaButton = CharacterListLayer.transform.Find("DramaButton");
		dramaButton.Find("ButtonGraphic/TextA").gameObject.SetActive(!isDrama);
		dramaButton.Find("ButtonGraphic/TextB").gameObject.SetActive( isDrama);

        BuildCharList ();
	}

	/// <summary>
	/// Redraws the heart on every button whose character is in the unlocked syncGroup.
	/// </summary>
	public void Refresh( int syncGroup) // When Unlock Heart
	{
		for( int i = 0; i < charButtonList.Count; i++)
		{
			if( charButtonList[i].CharDataDefine.syncGroup == syncGroup)
			{
				charButtonList[i].ValiHeart( syncGroup);
				charButtonList[i].ShowHeartIcon();
			}
		}
	}
}
