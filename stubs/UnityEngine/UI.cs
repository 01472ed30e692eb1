// A stand-in for Unity's UI, not Unity: what the scripts set on UI elements, and what the text renderer shows of them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public class UnityEvent
	{
		List<UnityAction> calls = new List<UnityAction>();
		public void AddListener(UnityAction call) => calls.Add(call);
		public void Invoke() => calls.ToList().ForEach(c => c());
	}
}

namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public Color color = Color.white;
		float fadeAlpha = 1;
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => fadeAlpha = alpha;
		internal float alpha => color.a * fadeAlpha;
	}

	public class Image : Graphic
	{
		public Sprite sprite;
		internal override string Show() => "alpha " + alpha.ToString("0.00") + ", sprite " + (sprite ? sprite.name : "none");
	}

	public class Text : Graphic
	{
		public string text = string.Empty;
		internal override string Show() => "\"" + text.Replace("\n", "\\n") + "\"";
	}

	public class Button : MonoBehaviour
	{
		[NonSerialized] public UnityEvent onClick = new UnityEvent();
	}

	public class Slider : MonoBehaviour
	{
		public float value;
		internal override string Show() => "value " + value.ToString("0.00");
	}

	public class Toggle : MonoBehaviour
	{
		public bool isOn;
		internal override string Show() => isOn ? "on" : "off";
	}

	public class InputField : MonoBehaviour
	{
		public string text = string.Empty;
		internal override string Show() => "\"" + text + "\"";
	}

	public class Dropdown : MonoBehaviour
	{
		public List<string> options = new List<string>();
		public Text captionText;
		int chosen;

		public int value
		{
			get => chosen;
			// An index out of range throws in this stub; Unity clamps it.
			set => captionText.text = options[chosen = value];
		}
	}
}
