/*
 * Plays named sound effects and voice clips through this object's AudioSource, caching each clip
 * by name in audioClipMap. A name seen for the first time gets an empty entry and a coLoad
 * coroutine. That coroutine waits for any other load on the shared loader, plays the clip and
 * stores it, or marks the entry failed. Later calls play the cached clip, or wait in coWaitPlay
 * while the entry is still empty.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_SoundPlayer : MonoBehaviour {

	AS_AssetsBundleSoundClass abv;
	bool Loading;

	Dictionary<string, AS_AudioClipObject> audioClipMap = new Dictionary<string, AS_AudioClipObject>();

	void Awake()
	{
		// Reuse a loader already on this object, or add one, so coLoad always has a loader to
		// call.
		abv = gameObject.GetComponent<AS_AssetsBundleSoundClass>();
		
		if(abv == null)
		{
			abv = gameObject.AddComponent<AS_AssetsBundleSoundClass>();
		}
	}

	void Start () {
		GetComponent<AudioSource>().volume = AS_GlobalData.Instance.sfxVolume;
		GetComponent<AudioSource>().loop = false;
	}

	public void AddPreLoadAudioClip(string name, AudioClip audioRes)
	{
		if (string.IsNullOrEmpty(name))
			return;

		// The first clip registered under a name wins; later ones are ignored.
		if (audioClipMap.ContainsKey(name))
			return;

		var audioClipObject = new AS_AudioClipObject ();
		audioClipObject.audioClip = audioRes;
		audioClipMap.Add (name, audioClipObject);
	}

	public void ClearAudioClip()
	{
		foreach(var s in audioClipMap)
		{
			if (s.Value.audioClip != null)
			{
				s.Value.audioClip = null;
			}
		}
		audioClipMap.Clear();
	}
	
	public void PlayWithPath(string name)
	{		
		if (string.IsNullOrEmpty(name))
						return;
		// Voice volume applies here and sfx volume in Play; the shared AudioSource volume is set
		// on every call.
		GetComponent<AudioSource>().volume = AS_GlobalData.Instance.voiceVolume;

		AS_AudioClipObject audioClipObject = null;
		if (audioClipMap.TryGetValue(name, out audioClipObject))
		{
			if (audioClipObject.audioClip == null || audioClipObject.audioClip.loadState == AudioDataLoadState.Unloaded)
			{
				StartCoroutine(coWaitPlay(audioClipObject));
			}
			else
			{
				if (audioClipObject.isFail)
				{
					return;
				}
				gameObject.GetComponent<AudioSource>().PlayOneShot(audioClipObject.audioClip);
			}
		}
		else
		{
			// 리소스가 없으면 불러옴
			audioClipObject = new AS_AudioClipObject();
			// The entry is registered before loading, so repeat calls during the load wait instead
			// of starting a second load.
			audioClipMap.Add(name, audioClipObject);
			StartCoroutine(coLoad(name, true, audioClipObject));
		}
	}

	public void Play(string name)
	{		
		if (string.IsNullOrEmpty(name))
			return;
		GetComponent<AudioSource>().volume = AS_GlobalData.Instance.sfxVolume;

		AS_AudioClipObject audioClipObject = null;
		if (audioClipMap.TryGetValue(name, out audioClipObject))
		{
			if (audioClipObject.audioClip == null || audioClipObject.audioClip.loadState == AudioDataLoadState.Unloaded)
			{
				StartCoroutine(coWaitPlay(audioClipObject));
			}
			else
			{
				if (audioClipObject.isFail)
				{
					return;
				}
				gameObject.GetComponent<AudioSource>().PlayOneShot(audioClipObject.audioClip);
			}
		}
		else
		{
			// 리소스가 없으면 불러옴
			audioClipObject = new AS_AudioClipObject();
			audioClipMap.Add(name, audioClipObject);
			StartCoroutine(coLoad(name, false, audioClipObject));
		}
	}

	IEnumerator coWaitPlay(AS_AudioClipObject AudioClipObject)
	{
		if (AudioClipObject.isFail)
		{
			yield break;
		}

		while (AudioClipObject.audioClip == null)
			yield return null;

		while (AudioClipObject.audioClip.loadState == AudioDataLoadState.Unloaded)
			yield return null;

		gameObject.GetComponent<AudioSource>().PlayOneShot(AudioClipObject.audioClip);
	}

	IEnumerator coLoad(string name, bool isPath, AS_AudioClipObject AudioClipObject)
	{
		// All loads go through the single shared loader, so they run one at a time; Reset before
		// and after clears its previous clip.
		while(Loading)
			yield return null;
			
		Loading = true;
		
		abv.Reset();
		if(isPath)
			abv.LoadWithPath(name); //연출시 voice를 찾아서 리턴한다.
		else
			abv.Load(name); //연출시 voice를 찾아서 리턴한다.
		
		// The loader's result is read right after Load returns, with no frame in between.
		if(abv.voiceClip != null)
		{
			gameObject.GetComponent<AudioSource>().PlayOneShot(abv.voiceClip);
			AudioClipObject.audioClip = abv.voiceClip;
		}
		else
		{
			// Failed entries stay in the map, so later requests for this name play nothing.
			AudioClipObject.isFail = true;
		}
		
		abv.Reset();
		
		Loading = false;
	}
}

public class AS_AudioClipObject {
    public bool isFail;
    public AudioClip audioClip;
}
