/*
 * Handles the drama text options panel, whose speed, auto-advance time and transparency sliders
 * are saved into global data and shown as one-decimal labels. A looping preview types out
 * TextDummy at the chosen speed, then waits for the auto time and restarts. The alpha setting is
 * applied to both the drama frame and the name bar.
 */
using UnityEngine;

public class MS_OptionDramaClass : MonoBehaviour
{
	public tk2dUIScrollbar SpeedSlider;
	public tk2dUIScrollbar AutoTimeSlider;
	public tk2dUIScrollbar AlphaSlider;
	public TextMesh TextSpeed;
	public TextMesh TextAutoTime;
	public TextMesh TextAlpha;
	public tk2dSlicedSprite DramaFrame;
	public tk2dSlicedSprite NameBar;
	public TextMesh TextDummy;
	
	int TextCount = 0;
	float TextTime = 0f;
	string Content;

	float AutoTime = 0f;

	void Start()
	{
		SpeedSlider.Value = AS_GlobalData.Instance.dramaTextSpeed;
		// The speed label shows Lerp(0, DRAMA_TEXT_SPEED, value) × 10, matching the label set in
		// changeSpeed.
		TextSpeed.text = string.Format("{0:0.0}", Mathf.Lerp(0, AS_Define.DRAMA_TEXT_SPEED, SpeedSlider.Value) * 10f);

		AutoTimeSlider.Value = AS_GlobalData.Instance.dramaAutoTime;
		TextAutoTime.text = string.Format("{0:0.0}", Mathf.Lerp(0, AS_Define.DRAMA_AUTO_TIME, AutoTimeSlider.Value));

		AlphaSlider.Value = AS_GlobalData.Instance.dramaAlpha;
		TextAlpha.text = string.Format("{0:0.0}", AlphaSlider.Value);

		Color tmpColor = DramaFrame.color;
		tmpColor.a = AlphaSlider.Value;
		DramaFrame.color = tmpColor;
		NameBar.color = tmpColor;
	}
	
	void Update ()
	{
		// The preview waits until the localized text is loaded. Content is captured once with
		// TextCount at full length, so the preview starts in its waiting phase.
		if(GetComponent<UITextMeshClass>().Loaded == false) return;

		if(string.IsNullOrEmpty(Content))
		{
			Content = TextDummy.text;
			TextCount = Content.Length;
		}

		if(TextCount < Content.Length)
		{
			TextTime += Time.deltaTime;

			float speed = Mathf.Lerp(0, AS_Define.DRAMA_TEXT_SPEED, SpeedSlider.Value);
			// Speed is seconds per character: with speed 0.05 and TextTime 0.23, four characters
			// show; a speed of 0 shows the whole text at once.
			int idx = (speed > 0) ? (int)(TextTime / speed) : Content.Length;
			if(TextCount != idx)
			{
				TextCount = idx;
				if(TextCount >= Content.Length)
				{
					TextCount = Content.Length;
					AutoTime = 0f;
				}

				TextDummy.text = Content.Substring(0, TextCount);
			}
		}
		else
		{
			AutoTime += Time.deltaTime;
			float autotime = Mathf.Lerp(0, AS_Define.DRAMA_AUTO_TIME, AutoTimeSlider.Value);
			// Once the text is complete, the preview waits the auto time plus 0.2 seconds, then
			// clears the text and types it again.
			if(AutoTime > autotime + 0.2f)
			{
				AutoTime = 0f;
				TextCount = 0;
				TextTime = 0f;
				TextDummy.text = string.Empty;
			}
		}
	}

	public void changeSpeed()
	{
		AS_GlobalData.Instance.dramaTextSpeed = SpeedSlider.Value;
		TextSpeed.text = string.Format("{0:0.0}", Mathf.Lerp(0, AS_Define.DRAMA_TEXT_SPEED, SpeedSlider.Value) * 10f);
	}

	public void changeAutoTime()
	{
		AS_GlobalData.Instance.dramaAutoTime = AutoTimeSlider.Value;
		// Value × DRAMA_AUTO_TIME equals the Lerp from 0 used in Start, so both labels agree.
		TextAutoTime.text = string.Format("{0:0.0}", AutoTimeSlider.Value * AS_Define.DRAMA_AUTO_TIME);
	}

	public void changeAlpha()
	{
		AS_GlobalData.Instance.dramaAlpha = AlphaSlider.Value;
		TextAlpha.text = string.Format("{0:0.0}", AlphaSlider.Value);
		Color tmpColor = DramaFrame.color;
		tmpColor.a = AlphaSlider.Value;
		DramaFrame.color = tmpColor;
		NameBar.color = tmpColor;
	}

	public void OnBackButtonClick()
	{
		gameObject.SetActive(false);
	}
}
