/*
 * Holds one character action as serializable data: animation, movement frames, power, type, area
 * and a list of timed hits. HitOrderComparer orders those hits by frame. Clone returns a copy that
 * does not share any hit object with the original.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class HitOrderComparer : IComparer<AS_HitDefine> {

    public int Compare(AS_HitDefine x, AS_HitDefine y)
    {
		// Sorts ascending by frame. Equal frames compare as 0, and List.Sort does not keep their
		// earlier order.
		return x.frame.CompareTo(y.frame);
    }
}

[System.Serializable()]
public class AS_ActionDefine 
{	
	public string name;
	
	public int charID;
	public int actionID;	//for action type
	public AS_ActionPos position;
	public string actionAniName;
	public int moveFrame;
	public float power;
	public AS_ActionType actionType;
	public AS_ActionArea actionArea;
	public bool dimBG;
	public float totalRatio = 1f;
	
	public List<AS_HitDefine> hit;
	
	public AS_ActionDefine(){
		position = AS_ActionPos.NORMAL_MOVE;
		moveFrame = 30;
		power = 100f;
		actionType = AS_ActionType.ATTACK;
		actionArea = AS_ActionArea.SINGLE;
		dimBG = false;
	}
	
    public AS_ActionDefine Clone() 
	{
		AS_ActionDefine copy = new AS_ActionDefine();
		copy.name = name;
		copy.charID = charID;
		copy.actionID = actionID;
		copy.position = position;
		copy.actionAniName = actionAniName;
		copy.moveFrame = moveFrame;
		copy.power = power;
		copy.actionType = actionType;
		copy.actionArea = actionArea;
		copy.dimBG = dimBG;
		copy.totalRatio = totalRatio;
		
		// A null hit list stays null in the copy rather than becoming empty. Null entries stay
		// null at the same index, so count and order match the source.
		if(hit != null){
			copy.hit = new List<AS_HitDefine>(hit.Count);
			foreach(AS_HitDefine hitDefine in hit){
				if(hitDefine == null){
					copy.hit.Add(null);
					continue;
				}
				AS_HitDefine hitCopy = new AS_HitDefine();
				hitCopy.Copy(hitDefine);
				copy.hit.Add(hitCopy);
			}
		}
		return copy;
    }
}
