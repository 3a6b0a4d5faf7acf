/*
 * Drives one selectable slot in a battle item list. SetInfo fills in the count, name and icon,
 * while Select and Reset slide the slot between a raised height and a resting height and turn the
 * second base and the selection effect on or off. Both movement coroutines are started and stopped
 * by name, so each call cancels the opposite motion before starting its own. isSelected stops
 * repeated Select calls from restarting the rise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AS_BattleItemClass : MonoBehaviour
{
	/// <summary>
	/// This field is never assigned, so it keeps the default 0 and MoveDown settles the slot at
	/// local y 0.
	/// </summary>
	private readonly float DOWN_Y;
	private readonly float UP_Y = 12;
	
	/// <summary>
	/// The speed is in units per second, so at 60 frames per second each frame moves about 30/60 =
	/// 0.5 units.
	/// </summary>
	private readonly float MOVE_SPEED = 30;
	
	public int         itemID;
	public int         itemCount;
	public AS_ItemDefine itemDefine;
	
	public GameObject base0;
	public GameObject base1;
	public GameObject icon;
	public GameObject shadow;
	
	public TextMesh textName;	
	public tk2dTextMesh textCount;	
	
	public GameObject selectEffect;
	
	private bool isSelected;

	public tk2dSpriteCollectionData itemSpriteCollection;

	void Start()
	{
		base1.SetActive(false);
		selectEffect.SetActive(false);
	}


	void Update()
	{
	}


	public void Select()
	{
		if(!isSelected)
		{
			isSelected = true;
				
			base1.SetActive(true);
			selectEffect.SetActive(true);
			StopCoroutine("MoveDown");
			StartCoroutine("MoveUp");
		}
	}

	public void Reset()
	{
		isSelected = false;
		
		base1.SetActive(false);
		selectEffect.SetActive(false);
		StopCoroutine("MoveUp");
		StartCoroutine("MoveDown");
		
	}

	public void SetInfo(int _itemID, int _count, AS_ItemDefine _itemDefine)
	{
		this.itemID = _itemID;
	
		this.SetCount(_count);
		
		this.itemDefine = _itemDefine;
		
		// An item ID of 0 or a missing define marks an empty slot, so the count, name, icon and
		// shadow are all hidden.
		if(this.itemID == 0 || this.itemDefine == null)
		{
			textCount.gameObject.SetActive(false);
			
			SetName(string.Empty);
			
			icon.SetActive(false);
			shadow.SetActive(false);
		}
		else
		{
			AS_Localization localization = AS_ProjectSetting.Instance.localization;
			switch(localization)
			{
			case AS_Localization.UNITY_LOCAL:
				SetName(string.Empty);
				break;
			default:
				// The name comes from ST.s with 100000 added to the define's ID, so ID 25 gives
				// 100025; under UNITY_LOCAL the name is left blank instead.
				SetName(ST.s(100000 + this.itemDefine.ID));
				break;
			}
			
			SetIcon(this.itemDefine.icon);
		}
	}

	public void SetName(string name)
	{
		textName.text = name;
	}

	public void SetIcon(int iconID)
	{
		// Any exception, such as one from a missing Icon child, is logged here instead of reaching
		// SetInfo.
		try
		{
			icon.transform.Find("Icon").GetComponent<MS_SlotIconClass>().SetItemIcon(iconID, 0);
		}
		catch(Exception e)
		{
			AS_Log.Error("EXCEPTION: AS_BattleItemClass::SetIcon("+iconID+") : "+e.ToString());
		}
	}

	public void SetCount(int _count)
	{
		itemCount 		= _count;
		textCount.text = string.Empty+_count;
		textCount.Commit ();
	}
	
	private IEnumerator MoveUp()
	{
		while(true)
		{
			float moveDist = Time.deltaTime*MOVE_SPEED;
			
			// The slot moves in world space, but the check and the clamp use local y, so it stops
			// exactly at UP_Y once it reaches or passes that height.
			gameObject.transform.position = new Vector3(gameObject.transform.position.x, gameObject.transform.position.y+moveDist, gameObject.transform.position.z);
			
			if(gameObject.transform.localPosition.y >= UP_Y)
			{
				gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, UP_Y, gameObject.transform.localPosition.z);
				
				break;
			}
			yield return 0;
		}
	}
	
	private IEnumerator MoveDown()
	{
		while(true)
		{
			float moveDist = Time.deltaTime*MOVE_SPEED;
			
			gameObject.transform.position = new Vector3(gameObject.transform.position.x, gameObject.transform.position.y-moveDist, gameObject.transform.position.z);
			if(gameObject.transform.localPosition.y <= DOWN_Y)
			{
				gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, DOWN_Y, gameObject.transform.localPosition.z);
				
				break;
			}
			yield return 0;
		}
	}
}
