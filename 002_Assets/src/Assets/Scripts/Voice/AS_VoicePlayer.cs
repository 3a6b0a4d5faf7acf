/*
 * Plays voice clips by name, loading each through an AS_AssetsBundleVoiceClass component on the
 * same object and caching the result per name in audioClipMap. The first request for a name stores
 * an empty entry and starts coLoad, which plays the clip as soon as it arrives; later requests
 * either wait on that entry or play right away. The Loading flag lets only one coLoad use the
 * shared loader at a time. voiceLength counts down each frame, so requests that are not alway are
 * dropped while an earlier clip is still playing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_VoicePlayer : MonoBehaviour {
	private AS_AssetsBundleVoiceClass abv;
	
	public bool Loaded = false;
	
	public float voiceLength = 0;
	
	private Dictionary<string, AS_AudioClipObject> audioClipMap = new Dictionary<string, AS_AudioClipObject>();
	
	void Awake () {
		abv = gameObject.GetComponent<AS_AssetsBundleVoiceClass>();
		
		if(abv == null) {
			abv = gameObject.AddComponent<AS_AssetsBundleVoiceClass>();
		}
	}
	
	// Use this for initialization
	void Start () {
		GetComponent<AudioSource>().volume = AS_GlobalData.Instance.voiceVolume;
		GetComponent<AudioSource>().loop = false;
	}
	
	// Update is called once per frame
	void Update () {
	
		// Keeps falling below zero; callers only test for <= 0.
		voiceLength -= Time.deltaTime;
		
	}
	
	public void ClearAudioClip()
	{
		foreach( KeyValuePair<string, AS_AudioClipObject> item in this.audioClipMap ) 
		{
			if( item.Value.audioClip != null )
			{
				item.Value.audioClip = null;
			}
		}
		
		// With the entries gone, the next request for any name loads it again.
		this.audioClipMap.Clear();
	}
	
	public void Stop()
	{
		// Resetting the countdown lets the next non-alway request play at once.
		voiceLength = 0;
		GetComponent<AudioSource>().Stop();
	}
	
	public void PlayWithPath(string name, bool alway, bool stop)
	{
		LoadNPlay(name, alway, stop, true);
	}
	
	public void Play(string name, bool alway = true, bool stop = false)
	{
		LoadNPlay(name, alway, stop);
	}
	
	void LoadNPlay(string name, bool alway = true, bool stop = false, bool path = false)
	{
		if(string.IsNullOrEmpty(name)) {
			return;
		}
		
		GetComponent<AudioSource>().volume = AS_GlobalData.Instance.voiceVolume;
		
		if( stop )
		{
			GetComponent<AudioSource>().Stop();
		}
		
		AS_AudioClipObject AudioClipObject = null;
		if( audioClipMap.TryGetValue(name, out AudioClipObject) ) 
		{
			Loaded = true;
			
			// A clip that is still loading, or a name whose load failed, has a null clip and lands
			// here; coWaitPlay returns at once for a failure.
			if( AudioClipObject.audioClip == null || AudioClipObject.audioClip.loadState == AudioDataLoadState.Unloaded ) 
			{
				
				StartCoroutine(coWaitPlay(AudioClipObject));
				
			} else {
				
				if(AudioClipObject.isFail)
				{
					return;
				}
				
				// alway plays on top of anything; otherwise a 3-second clip started 1 second ago
				// leaves voiceLength at 2, so the request is dropped.
				if( alway ) {
					gameObject.GetComponent<AudioSource>().PlayOneShot(AudioClipObject.audioClip);
				} else {
					if( voiceLength <= 0 )
					{
						gameObject.GetComponent<AudioSource>().PlayOneShot(AudioClipObject.audioClip);
						voiceLength = AudioClipObject.audioClip.length;
					}
				}
			}
		}
		else
		{
			Loaded = false;
			
			AudioClipObject = new AS_AudioClipObject();
			// The entry is added before loading starts, so repeat requests wait on it instead of
			// starting a second load.
			audioClipMap.Add(name, AudioClipObject);
			
			StartCoroutine(coLoad(name, path, AudioClipObject));
		}
	}
	
		
	IEnumerator coWaitPlay(AS_AudioClipObject AudioClipObject)
	{
		if(AudioClipObject.isFail)
		{
			yield break;
		}
		
		while(AudioClipObject.audioClip == null ) 
		{
			yield return null;	
		}
		
		while( AudioClipObject.audioClip.loadState == AudioDataLoadState.Unloaded ) 
		{
			yield return null;	
		}
		
		gameObject.GetComponent<AudioSource>().PlayOneShot(AudioClipObject.audioClip);
	}
	
	IEnumerator coLoad(string name, bool isPath, AS_AudioClipObject AudioClipObject)
	{
		// The loader is shared, so each load waits for the one before it to finish.
		while(Loading)
		{
			yield return null;
		}
		
		Loading = true;
		
		abv.Reset();
		
		if(isPath)
		{
			abv.LoadWithPath(name);
		}
		else
		{
			abv.Load(name);
		}
		while(!abv.Loaded )
		{
			yield return null;	
		}
			
		// The first load plays its clip whatever alway says; a failed load is marked so later
		// requests for that name return without loading again.
		if( abv.voiceClip != null ) {
			voiceLength = abv.voiceClip.length;
			gameObject.GetComponent<AudioSource>().PlayOneShot(abv.voiceClip);
			
			AudioClipObject.audioClip = abv.voiceClip;
		} else {
			voiceLength = 0;
			AudioClipObject.isFail = true;
		}
		
		abv.Reset();
		Loaded = true;
		Loading = false;
	}
	
	void OnDisable()
	{
		// A coLoad cut short by deactivation never clears the flag itself, which would leave every
		// later load waiting.
		Loading = false;
		// the voices whose load this cut off are loaded again when next asked
		List<string> cut = new List<string>();
		foreach( KeyValuePair<string, AS_AudioClipObject> item in this.audioClipMap ) if( item.Value.audioClip == null && !item.Value.isFail ) cut.Add(item.Key);
		foreach( string name in cut ) audioClipMap.Remove(name);
	}
	
	bool Loading = false;
}
