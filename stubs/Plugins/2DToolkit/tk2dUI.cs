// Stand-in for 2D Toolkit's UI components: tk2dUIItem (a button), tk2dUIManager, tk2dUIAudioManager,
// tk2dUISoundItem, tk2dUIScrollableArea, tk2dUIScrollbar, tk2dUIUpDownButton, tk2dUITextInput, tk2dUITweenItem.
// Nothing is touched or drawn: the engine console taps a button with `tap tk2dUIItem[#n] SimulateClick`, which
// raises its events and sends its configured messages, and drags a scroll bar (`drag`), which sends its message as
// its Value is set; scroll areas hold their values.
using System;
using UnityEngine;

/// <summary>A button. A tap (SimulateClick) raises OnDown, OnUp, OnClick, OnClickUIItem, OnRelease and sends the
/// SendMessageOn*MethodName messages (with the item as argument) to sendMessageTarget.</summary>
public class tk2dUIItem : MonoBehaviour
{
	// Set by the scripts (a property, so the engine does not fill it with a placeholder as a scene reference).
	public GameObject sendMessageTarget { get; set; }
	public string SendMessageOnDownMethodName = "";
	public string SendMessageOnUpMethodName = "";
	public string SendMessageOnClickMethodName = "";

	public event Action OnDown;
	public event Action OnUp;
	public event Action OnClick;
	public event Action OnRelease;
	public event Action<tk2dUIItem> OnClickUIItem;

	/// <summary>The player taps the button: nothing happens if it is inactive or disabled, or the UI manager's input is
	/// off; otherwise its events are raised and its messages sent. True if the tap was taken.</summary>
	public bool SimulateClick()
	{
		if (!isActiveAndEnabled) return false;
		tk2dUIManager manager = tk2dUIManager.Existing;
		if (manager != null && !manager.InputEnabled)
		{
			Debug.Log("tk2dUIItem " + name + ": tap ignored, UI input is off");
			return false;
		}
		Raise(OnDown, SendMessageOnDownMethodName);
		Raise(OnUp, SendMessageOnUpMethodName);
		Raise(OnClick, SendMessageOnClickMethodName);
		if (OnClickUIItem != null) OnClickUIItem(this);
		if (OnRelease != null) OnRelease();
		return true;
	}

	void Raise(Action handler, string method)
	{
		if (handler != null) handler();
		if (sendMessageTarget != null && !string.IsNullOrEmpty(method)) sendMessageTarget.SendMessage(method, this, SendMessageOptions.RequireReceiver);
	}
}

/// <summary>The scene's one UI manager; Instance finds it, or makes one as the scene would hold.</summary>
public class tk2dUIManager : MonoBehaviour
{
	static tk2dUIManager instance;
	static tk2dUIManager() { Engine.ResetHooks.Add(() => instance = null); }

	public bool InputEnabled { get; set; } = true;

	public static tk2dUIManager Instance
	{
		get { return Existing ?? (instance = new GameObject("tk2dUIManager").AddComponent<tk2dUIManager>()); }
	}
	internal static tk2dUIManager Existing
	{
		get
		{
			if (instance == null) instance = FindObjectOfType<tk2dUIManager>();
			return instance != null ? instance : null;
		}
	}
}

/// <summary>The UI sounds' volume (set with Volume(v)); Instance finds the scene's one, or makes one.</summary>
public class tk2dUIAudioManager : MonoBehaviour
{
	static tk2dUIAudioManager instance;
	static tk2dUIAudioManager() { Engine.ResetHooks.Add(() => instance = null); }

	internal float volume = 1f;

	public void Volume(float volume) { this.volume = Mathf.Clamp01(volume); }

	public static tk2dUIAudioManager Instance
	{
		get
		{
			if (instance == null) instance = FindObjectOfType<tk2dUIAudioManager>();
			if (instance == null) instance = new GameObject("tk2dUIAudioManager").AddComponent<tk2dUIAudioManager>();
			return instance;
		}
	}
}

/// <summary>Plays a button's sounds (nothing is played).</summary>
public class tk2dUISoundItem : MonoBehaviour { }

/// <summary>Swaps a button's up and down graphics (nothing is drawn).</summary>
public class tk2dUIUpDownButton : MonoBehaviour { }

/// <summary>A text field; holds its text.</summary>
public class tk2dUITextInput : MonoBehaviour
{
	public string Text { get; set; } = "";
}

/// <summary>Scales a button when pressed (nothing is drawn); knows its button.</summary>
public class tk2dUITweenItem : MonoBehaviour
{
	public tk2dUIItem uiItem { get; set; }
}

/// <summary>A scroll area (vertical): holds its content object, scroll bar, lengths and scroll position.</summary>
public class tk2dUIScrollableArea : MonoBehaviour
{
	public GameObject contentContainer;
	public tk2dUIScrollbar scrollBar;
	float value;

	public float ContentLength { get; set; }
	public float VisibleAreaLength { get; set; }
	/// <summary>The scroll position, 0 (top) to 1 (bottom).</summary>
	public float Value { get { return value; } set { this.value = Mathf.Clamp01(value); } }

	/// <summary>The height spanned by the active objects inside the content container.</summary>
	public float MeasureContentLength()
	{
		if (contentContainer == null) return 0f;
		Transform root = contentContainer.transform;
		float min = 0f, max = 0f;
		foreach (Transform t in contentContainer.GetComponentsInChildren<Transform>())
		{
			float y = root.InverseTransformPoint(t.position).y;
			min = Mathf.Min(min, y);
			max = Mathf.Max(max, y);
		}
		return max - min;
	}
}

/// <summary>A slider. Setting its Value (as a finger's drag does, or the scripts) sends SendMessageOnScrollMethodName (with
/// the bar as argument) to SendMessageTarget.</summary>
public class tk2dUIScrollbar : MonoBehaviour
{
	public Transform thumbTransform;
	public float scrollBarLength;
	// Set by the prefab's wiring (a property, so the engine does not fill it with a placeholder as a scene reference).
	public GameObject SendMessageTarget { get; set; }
	public string SendMessageOnScrollMethodName = "";
	float value;

	/// <summary>The bar's position, 0 to 1.</summary>
	public float Value
	{
		get { return value; }
		set
		{
			this.value = Mathf.Clamp01(value);
			if (SendMessageTarget != null && SendMessageOnScrollMethodName.Length > 0) SendMessageTarget.SendMessage(SendMessageOnScrollMethodName, this, SendMessageOptions.RequireReceiver);
		}
	}
}
