/*
 * Shows a battle effect by playing one of its animation clips, mirrored for the right side, then
 * hides it again. Awake records clip names by index and hides the object. StartEffect reactivates
 * it, resets the bones, plays the clip and, unless looping, starts a coroutine that hides it when
 * done. Stop hides it at once.
 */
using UnityEngine;
using System.Collections;

public class AS_BattleEffect : MonoBehaviour {
	public bool isActive = false;
	
	string[] aniName;

	void Awake()
	{
		// Names are stored in enumeration order, so an integer effect ID maps to that clip.
		aniName = new string[this.GetComponent<Animation>().GetClipCount()];
		
		int i = 0;
		foreach(AnimationState state in this.GetComponent<Animation>())
		{
			aniName[i] = state.name;
			++i;
		}
		this.gameObject.GetComponent<Animation>().playAutomatically = false;
		this.GetComponent<Renderer>().enabled = false;
		this.gameObject.SetActive(false);
	}

	// Use this for initialization
	void Start () {	
	}

	public void StartEffect(AS_Side side, int effectID, bool isLoop = false)
	{
		// Out-of-range IDs are ignored without playing anything.
		if (effectID >= 0 && effectID < GetComponent<Animation>().GetClipCount())
		{
			StartEffect(side, aniName[effectID], isLoop);
		}
	}

	public void StartEffect(AS_Side side, string effectName, bool isLoop = false)
	{
		this.gameObject.SetActive(true);
		isActive = true;
		this.GetComponent<Renderer>().enabled = true;
		
		// cannot play more than one shot animation instantly.
		// have to reset animation's bones
		SkinnedMeshRenderer smr = this.GetComponentInChildren<SkinnedMeshRenderer>();
		// Each bone returns to a fixed pose (origin, identity rotation; "Sprite" bones get scale
		// 0.05, 0.05, 1) so a new clip does not start from the previous clip's pose.
		foreach(Transform bone in smr.bones)
		{
			bone.localPosition = new Vector3(0, 0, 0);
			bone.localRotation = new Quaternion(0, 0, 0, 1);
			if (bone.name.Contains("Sprite")) {
				bone.localScale = new Vector3(0.05f, 0.05f, 1.0f);
			}
			else {
				bone.localScale = new Vector3(1, 1, 1);
			}
		}
		
		if(side == AS_Side.SIDE_LEFT)
		{
			this.transform.localScale = new Vector3(1, 1, 1);
		}
		else
		{
			// The right side mirrors the effect by negating the x scale.
			this.transform.localScale = new Vector3(-1, 1, 1);
		}
		
		this.gameObject.GetComponent<Animation>().Stop();
		this.gameObject.GetComponent<Animation>().Play(effectName);
		
		AnimationClip clip = this.gameObject.GetComponent<Animation>().GetClip(effectName);
		// Cancels any hide still pending from an earlier effect, so it cannot deactivate this one.
		StopAllCoroutines();
		if(!isLoop)
		{
			// A Loop clip never stops playing, so its duration is used instead; with isLoop true,
			// the effect stays visible until Stop.
			if(clip.wrapMode != WrapMode.Loop)
			{
				StartCoroutine(WaitPlaying());
			}
			else
			{
				StartCoroutine(WaitLength(clip.length));
			}
		}
	}
	
	IEnumerator WaitPlaying()
	{
		// The first check comes after one frame has passed.
		do{
			yield return null;
		}while(this.gameObject.GetComponent<Animation>().isPlaying);
		
		this.gameObject.GetComponent<Animation>().Stop();
		isActive = false;
		this.GetComponent<Renderer>().enabled = false;
		this.gameObject.SetActive(false);
	}
	
	IEnumerator WaitLength(float length)
	{
		yield return new WaitForSeconds(length);
		this.gameObject.GetComponent<Animation>().Stop();
		isActive = false;
		this.GetComponent<Renderer>().enabled = false;
		this.gameObject.SetActive(false);
	}

	public void Stop() 
	{
		this.gameObject.GetComponent<Animation>().Stop();
		isActive = false;
		this.GetComponent<Renderer>().enabled = false;
		this.gameObject.SetActive(false);
	}
}
