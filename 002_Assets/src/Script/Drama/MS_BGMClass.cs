using UnityEngine;

// The background music player (on the camera, with its AudioSource): plays a clip from Resources, remembers the one
// to go back to after a story or a side screen.
public class MS_BGMClass : MonoBehaviour
{
	const string HomeBGM = "BGM/TitleAndMap";
	public static MS_BGMClass instance;
	AudioSource source;
	AudioClip defaultClip;
	AudioClip oldClip;

	void Awake()
	{
		instance = this;
		source = GetComponent<AudioSource>();
		defaultClip = source.clip;
	}

	void OnDestroy()
	{
		if (instance == this) instance = null;
	}

	/// <summary>The scene's own music.</summary>
	public void Play()
	{
		Play(defaultClip, true);
	}

	/// <summary>Plays on (true) or stops (false) the music.</summary>
	public void Play(bool play)
	{
		if (play) source.Play(); else source.Stop();
	}

	public void Play(string path, bool loop = true)
	{
		Play(Resources.Load<AudioClip>(path), loop);
	}

	/// <summary>Plays once (a jingle).</summary>
	public void PlayOne(string path)
	{
		Play(path, false);
	}

	public void SaveOldBG()
	{
		oldClip = source.clip;
	}

	public void PlayOld()
	{
		Play(oldClip, true);
	}

	public void PlayDefaultHome()
	{
		Play(HomeBGM);
	}

	void Play(AudioClip clip, bool loop)
	{
		source.clip = clip;
		source.loop = loop;
		source.Play();
	}
}
