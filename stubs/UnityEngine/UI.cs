// Stand-in for Unity's uGUI (UnityEngine.UI) and UnityEngine.Events: the components hold their values; a Text is
// printed by the console's `screen`.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public class UnityEvent
	{
		readonly List<UnityAction> listeners = new List<UnityAction>();
		public void AddListener(UnityAction a) { listeners.Add(a); }
		public void RemoveListener(UnityAction a) { listeners.Remove(a); }
		public void RemoveAllListeners() { listeners.Clear(); }
		public void Invoke() { foreach (UnityAction a in listeners.ToArray()) a(); }
	}
	public class UnityEvent<T0>
	{
		readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> a) { listeners.Add(a); }
		public void RemoveListener(UnityAction<T0> a) { listeners.Remove(a); }
		public void RemoveAllListeners() { listeners.Clear(); }
		public void Invoke(T0 v) { foreach (UnityAction<T0> a in listeners.ToArray()) a(v); }
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;

	public class Graphic : Behaviour { public Color color { get; set; } = Color.white; }
	public class Text : Graphic
	{
		public string text { get; set; } = "";
		public int fontSize { get; set; } = 14;
		public Font font { get; set; }
		public TextAnchor alignment { get; set; }
	}
	public class Image : Graphic { public Sprite sprite { get; set; } public float fillAmount { get; set; } = 1f; }
	public class RawImage : Graphic { public Texture texture { get; set; } }
	public class Outline : Behaviour { public Color effectColor { get; set; } = Color.black; public Vector2 effectDistance { get; set; } }
	public class Button : Behaviour
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
		public bool interactable { get; set; } = true;
	}
	public class InputField : Behaviour
	{
		public class SubmitEvent : UnityEvent<string> { }
		public class OnChangeEvent : UnityEvent<string> { }
		string value = "";
		public string text { get { return value; } set { this.value = value ?? ""; onValueChanged.Invoke(this.value); } }
		public SubmitEvent onEndEdit { get; } = new SubmitEvent();
		public OnChangeEvent onValueChanged { get; } = new OnChangeEvent();
	}
	public class Slider : Behaviour
	{
		public class SliderEvent : UnityEvent<float> { }
		float v;
		/// <summary>
		/// Unlike Unity, the value is not clamped to minValue and maxValue, and onValueChanged
		/// fires even when the value is unchanged.
		/// </summary>
		public float value { get { return v; } set { v = value; onValueChanged.Invoke(v); } }
		public float minValue { get; set; }
		public float maxValue { get; set; } = 1f;
		public SliderEvent onValueChanged { get; } = new SliderEvent();
	}
	public class Toggle : Behaviour
	{
		public class ToggleEvent : UnityEvent<bool> { }
		bool on;
		/// <summary>
		/// Unlike Unity, setting isOn to its current value still fires onValueChanged.
		/// </summary>
		public bool isOn { get { return on; } set { on = value; onValueChanged.Invoke(on); } }
		public ToggleEvent onValueChanged { get; } = new ToggleEvent();
	}
}
