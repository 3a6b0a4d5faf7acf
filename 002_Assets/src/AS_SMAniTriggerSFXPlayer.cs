/*
 * Plays sound effects from user triggers fired by the SmoothMoves BoneAnimation on this object,
 * treating each trigger's tag as the sound to load. On first use, a clip is loaded through an
 * AS_AssetsBundleSoundClass component, which is added if missing, and then cached by tag.
 * OnDestroy unloads every cached clip.
 */
using UnityEngine;
using System.Collections.Generic;
using SmoothMoves;

[RequireComponent(typeof(BoneAnimation))]
public class AS_SMAniTriggerSFXPlayer : MonoBehaviour
{
    private BoneAnimation aniobj;
    private Dictionary<string, AudioClip> audioClips = new Dictionary<string, AudioClip>();

	// Use this for initialization
	void Start ()
    {
        aniobj = gameObject.GetComponent<BoneAnimation>();
        aniobj.RegisterUserTriggerDelegate(PlaySound);
	}

    void PlaySound(UserTriggerEvent tgevent)
    {
        AudioClip audio = null;
        // A cache miss starts a load. A null clip is never cached, so a failed tag is loaded again
        // on its next trigger.
        if (!audioClips.ContainsKey(tgevent.tag))
        {
            if (tgevent.tag == string.Empty)
                return;
            AS_Log.Log("Try to load...: "+tgevent.tag);
            AS_AssetsBundleSoundClass soundCollection = gameObject.GetComponent<AS_AssetsBundleSoundClass>();
            if (soundCollection == null)
            {
                soundCollection = gameObject.AddComponent<AS_AssetsBundleSoundClass>();
            }
            // The shared loader is reset before each load, and voiceClip is read right after Load
            // returns.
            soundCollection.Reset();
            soundCollection.Load(tgevent.tag);
            audio = soundCollection.voiceClip;
            if (audio != null)
            {
                audioClips.Add(tgevent.tag, soundCollection.voiceClip);
            }
        }
        else
        {
            audio = audioClips[tgevent.tag];
        }

        if (audio != null)
        {
            // An AudioSource on this object is preferred. Without one, PlayClipAtPoint plays the
            // clip at the trigger's sprite position.
            if (gameObject.GetComponent<AudioSource>() != null)
            {
                gameObject.GetComponent<AudioSource>().PlayOneShot(audio);
            }
            else
            {
                AudioSource.PlayClipAtPoint(audio, tgevent.spriteTransform.position);
            }
        }
    }

    void OnDestroy()
    {
        AS_Log.Log("Kill it all~ ");
        foreach (AudioClip clip in audioClips.Values)
        {
            Resources.UnloadAsset(clip);
        }
        // The cache is dropped after the clips are unloaded.
        audioClips = null;
        Resources.UnloadUnusedAssets();
    }
}
