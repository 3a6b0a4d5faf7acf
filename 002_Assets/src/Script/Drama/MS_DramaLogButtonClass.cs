using UnityEngine;

// A line of the drama log (MS_DramaClass.AddLog): its voice button plays the line's voice again.
public class MS_DramaLogButtonClass : MonoBehaviour
{
	public string voice;
	public AS_VoicePlayer VoicePlayer;

	void VoiceButtonClick()
	{
		if (VoicePlayer == null || string.IsNullOrEmpty(voice))
			return;

		if (voice.IndexOf("/") != -1)
			VoicePlayer.PlayWithPath(voice, true, true);
		else
			VoicePlayer.Play(voice, true, true);
	}
}
