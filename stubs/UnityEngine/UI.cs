// Stand-in for Unity's uGUI (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems.UIBehaviour) and Canvas,
// written from the calls in src/ and what the host in example/ needs. Nothing is drawn: widgets hold values,
// events keep their listeners so the host can click, and Toggle/Slider fire onValueChanged when their value changes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft = 0, UpperRight = 2 }

	public sealed class Canvas : Behaviour
	{
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public abstract class UnityEventBase
	{
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		readonly List<UnityAction> calls = new List<UnityAction>();

		public void AddListener(UnityAction call) { calls.Add(call); }
		public void Invoke() { foreach (UnityAction a in calls.ToArray()) a(); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) { calls.Add(call); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in calls.ToArray()) a(arg0); }
	}
}

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;
	using UnityEngine.EventSystems;

	public class Selectable : UIBehaviour
	{
		public bool interactable { get; set; } = true;
	}

	public class Button : Selectable
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}

	public abstract class Graphic : UIBehaviour
	{
		public Color color { get; set; } = Color.white;

		// UI objects are expected to carry a RectTransform; null when this one has a plain Transform.
		public RectTransform rectTransform { get { return transform as RectTransform; } }
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic
	{
		public Sprite sprite { get; set; }
	}

	public class Text : MaskableGraphic
	{
		public string text { get; set; } = "";
	}

	public class Toggle : Selectable
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		bool on;
		ToggleGroup toggleGroup;

		public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

		public ToggleGroup group
		{
			get { return toggleGroup; }
			set {
				if (toggleGroup != null) toggleGroup.toggles.Remove(this);
				toggleGroup = value;
				if (value == null) return;
				value.toggles.Add(this);
				if (on) value.NotifyToggleOn(this);
			}
		}

		// As in Unity, an enabled toggle is a member of its group.
		void OnEnable() { if (toggleGroup != null && !toggleGroup.toggles.Contains(this)) toggleGroup.toggles.Add(this); }
		void OnDisable() { if (toggleGroup != null) toggleGroup.toggles.Remove(this); }

		// Setting a new value turns the rest of the group off (when on) and fires onValueChanged.
		public bool isOn
		{
			get { return on; }
			set {
				if (on == value) return;
				on = value;
				if (value && toggleGroup != null) toggleGroup.NotifyToggleOn(this);
				onValueChanged.Invoke(value);
			}
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		internal readonly List<Toggle> toggles = new List<Toggle>();

		internal void NotifyToggleOn(Toggle toggle)
		{
			foreach (Toggle t in toggles.ToArray())
				if (t != toggle && t != null) t.isOn = false;
		}
	}

	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float> { }

		float current;

		public SliderEvent onValueChanged { get; set; } = new SliderEvent();

		// Clamped to [0, 1]; a new value fires onValueChanged.
		public float value
		{
			get { return current; }
			set {
				float v = Mathf.Clamp01(value);
				if (v == current) return;
				current = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	public class InputField : Selectable
	{
		public string text { get; set; } = "";
		public bool isFocused { get; internal set; }
	}

	public class LayoutGroup : UIBehaviour
	{
		public TextAnchor childAlignment { get; set; }
	}
}
