// Stand-in for the iGUI UI framework: leaf elements (buttons, labels, fields, lists of options...) with their values and events.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace iGUI
{
	public class iGUIButton : iGUIElement
	{
		internal override string kind { get { return "button"; } }
		internal override string shownText() { return label.text ?? ""; }
	}

	public class iGUILabel : iGUIElement
	{
		internal override string kind { get { return "label"; } }
	}

	public class iGUIImage : iGUIElement
	{
		public Texture image;

		internal override string kind { get { return "image"; } }
		internal override string shownText() { return clickCallback != null ? (label.text ?? "") : base.shownText(); }
	}

	public class iGUILoadingIndicator : iGUIElement
	{
		internal override string kind { get { return "loading"; } }
		internal override string shownText() { return label.text ?? ""; }
	}

	public class iGUIProgressBar : iGUIElement
	{
		public float value;

		internal override string kind { get { return "progress"; } }
		internal override string shownText() { return Mathf.RoundToInt(value) + "%"; }
	}

	// Text entry: a tap focuses the field and opens the phone keyboard, whose text becomes the value.
	public abstract class iGUITextInput : iGUIElement
	{
		public string value = "";
		public bool readOnly;
		TouchScreenKeyboard keyboard;

		public void setValue(string v)
		{
			value = v;
			triggerEvent("ValueChange");
		}

		public override string[] getEventNames() { return new string[] { "ValueChange", "Focus", "Blur" }; }

		internal override void tapped()
		{
			base.tapped();
			setFocus(true);
		}

		internal override void openKeyboard()
		{
			if (!readOnly)
				keyboard = TouchScreenKeyboard.Open(value, TouchScreenKeyboardType.Default, false, this is iGUITextarea, this is iGUIPasswordField, false, "");
		}

		internal override void pollKeyboard()
		{
			if (keyboard == null)
				return;
			if (keyboard.text != null && keyboard.text != value)
				setValue(keyboard.text);
			if (keyboard.done || keyboard.wasCanceled)
				unFocus();
		}

		internal override void closeKeyboard() { keyboard = null; }

		internal override string shownText() { return "\"" + value + "\""; }
	}

	public class iGUITextfield : iGUITextInput
	{
		internal override string kind { get { return "textfield"; } }
	}

	public class iGUITextarea : iGUITextInput
	{
		internal override string kind { get { return "textarea"; } }
	}

	public class iGUIPasswordField : iGUITextInput
	{
		internal override string kind { get { return "password"; } }
		internal override string shownText() { return new string('*', value == null ? 0 : value.Length); }
	}

	public class iGUINumberField : iGUIElement
	{
		public float value;

		public string strValue { get { return value.ToString(CultureInfo.InvariantCulture); } }

		public void setValue(float v)
		{
			value = v;
			triggerEvent("ValueChange");
		}

		public override string[] getEventNames() { return new string[] { "ValueChange" }; }

		internal override void tapped()
		{
			base.tapped();
			setFocus(true);
		}

		internal override string kind { get { return "number"; } }
		internal override string shownText() { return strValue; }
	}

	public class iGUIDropDownList : iGUIElement
	{
		public List<GUIContent> options = new List<GUIContent>();
		public int selectedIndex;

		public void addOption(string text) { options.Add(new GUIContent(text)); }

		public void removeAll()
		{
			options.Clear();
			selectedIndex = 0;
		}

		public override string[] getEventNames() { return new string[] { "ValueChange" }; }

		// Host: choose an option by its text or index, as the user would.
		public void simulateSelect(string optionTextOrIndex)
		{
			int index = options.FindIndex(o => o.text == optionTextOrIndex);
			if (index < 0)
				index = options.FindIndex(o => string.Equals(o.text, optionTextOrIndex, System.StringComparison.OrdinalIgnoreCase));
			if (index < 0 && !int.TryParse(optionTextOrIndex, out index))
				return;
			if (index < 0 || index >= options.Count)
				return;
			selectedIndex = index;
			triggerEvent("ValueChange");
		}

		internal override string kind { get { return "dropdown"; } }
		internal override string shownText() { return selectedIndex >= 0 && selectedIndex < options.Count ? options[selectedIndex].text : ""; }
	}

	public class iGUICheckboxGroup : iGUIElement
	{
		public bool[] values = new bool[1];
		public GUIContent[] optionList = new GUIContent[] { new GUIContent() };

		public override string[] getEventNames() { return new string[] { "ValueChange" }; }

		internal override void tapped()
		{
			base.tapped();
			values[0] = !values[0];
			triggerEvent("ValueChange");
		}

		internal override string kind { get { return "checkbox"; } }

		internal override string shownText()
		{
			string s = "";
			for (int i = 0; i < optionList.Length; i++)
				s += (i > 0 ? " " : "") + (i < values.Length && values[i] ? "[x] " : "[ ] ") + optionList[i].text;
			return s;
		}
	}

	public class iGUIIntHorizontalSlider : iGUIElement
	{
		public int value;

		public override string[] getEventNames() { return new string[] { "ValueChange" }; }

		internal override string kind { get { return "slider"; } }
		internal override string shownText() { return value.ToString(); }
	}

	// Draw hook for subclasses; it runs when the screen is printed.
	public class iGUICustomElement : iGUIElement
	{
		protected virtual void customDraw() { }
		internal override void beginDraw() { customDraw(); }
	}
}
