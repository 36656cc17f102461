// Stand-in for the iGUI UI framework: element base class, event delegate and static helpers. Nothing draws; iGUIRoot.screenText prints the screen.
using System.Collections.Generic;
using UnityEngine;

namespace iGUI
{
	public delegate void iGUIEventCallback(iGUIElement caller);

	public static class GestureManager
	{
		// Set by the host: 1 right swipe, 2 left swipe.
		public static int gestureId;
	}

	public static class iTweeniGUI
	{
		public static Vector2 Vector2Update(Vector2 current, Vector2 target, float speed)
		{
			float k = speed * Time.deltaTime;
			return new Vector2(current.x + (target.x - current.x) * k, current.y + (target.y - current.y) * k);
		}
	}

	// Every element is a MonoBehaviour; the element tree is the transform tree.
	public class iGUIElement : MonoBehaviour
	{
		public iGUIEventCallback clickCallback, valueChangeCallback, initCallback, focusCallback, blurCallback, enterKeyCallback, dragEndCallback;
		public object userData;
		public GUIContent label = new GUIContent();
		public GUIStyle style = new GUIStyle();
		public bool passive;
		public int layer;
		public float opacity = 1f;
		public Color labelColor = Color.black, backgroundColor = Color.white;
		// Values of 1 or less are fractions of the parent (x/y: 0 left/top .. 1 right/bottom), larger ones pixels.
		public Rect positionAndSize = new Rect(0, 0, 1, 1);

		internal bool initDone;
		internal static iGUIElement focused;
		internal static iGUIElement pendingFocus;

		public GUIStyle labelStyle { get { return style; } }

		public void setX(float x) { positionAndSize.x = x; }
		public void setY(float y) { positionAndSize.y = y; }
		public void setWidth(float w) { positionAndSize.width = w; }
		public void setHeight(float h) { positionAndSize.height = h; }
		public void setPosition(Vector2 p) { positionAndSize.x = p.x; positionAndSize.y = p.y; }
		public void setLayer(int l) { layer = l; }
		public void setOpacity(float o) { opacity = o < 0 ? 0 : o > 1 ? 1 : o; }
		public void setEnabled(bool e) { enabled = e; }
		public void setColor(Color c) { }
		public void setLabelColor(Color c) { labelColor = c; }
		public void setBackgroundColor(Color c) { backgroundColor = c; }
		public void setShadowDisplacement(Vector2 d) { }
		public void setDynamicFontSize(float s) { }
		public void setVariableName(string n) { }
		public void refreshStyle() { }

		public virtual string[] getEventNames() { return new string[0]; }

		public void triggerEvent(string name)
		{
			iGUIEventCallback cb = null;
			switch (name)
			{
				case "Click": cb = clickCallback; break;
				case "ValueChange": cb = valueChangeCallback; break;
				case "Init": cb = initCallback; if (cb != null) initDone = true; break;
			}
			if (cb != null)
				cb(this);
		}

		// Layout is computed when read, so it always reflects the current tree.
		public Rect rect
		{
			get
			{
				iGUIElement p = parentElement;
				if (p == null)
					return place(positionAndSize, Screen.width, Screen.height);
				return p.childRect(this, p.rect);
			}
		}

		public Rect getAbsoluteRect()
		{
			Rect r = rect;
			iGUIElement p = parentElement;
			if (p != null)
			{
				Rect pr = p.getAbsoluteRect();
				Vector2 s = p.scrollOffset;
				r.x += pr.x - s.x;
				r.y += pr.y - s.y;
			}
			return r;
		}

		internal virtual Vector2 scrollOffset { get { return Vector2.zero; } }

		internal virtual Rect childRect(iGUIElement child, Rect mine)
		{
			return place(child.positionAndSize, mine.width, mine.height);
		}

		internal static Rect place(Rect p, float pw, float ph)
		{
			float w = (p.width >= 0 && p.width <= 1) ? p.width * pw : p.width;
			float h = (p.height >= 0 && p.height <= 1) ? p.height * ph : p.height;
			float x = (p.x > 0 && p.x <= 1) ? (pw - w) * p.x : p.x;
			float y = (p.y > 0 && p.y <= 1) ? (ph - h) * p.y : p.y;
			return new Rect(x, y, w, h);
		}

		internal static IEnumerable<iGUIElement> elementsOf(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
				if (c is iGUIElement)
					yield return (iGUIElement)c;
		}

		// The element that stands for a GameObject: its most specific element component.
		internal static iGUIElement mainOf(GameObject go)
		{
			iGUIElement found = null;
			foreach (iGUIElement e in elementsOf(go))
			{
				if (e == null)
					continue;
				if (e.GetType() != typeof(iGUIContainer))
					return e;
				if (found == null)
					found = e;
			}
			return found;
		}

		internal iGUIElement parentElement
		{
			get
			{
				for (Transform t = transform.parent; t != null; t = t.parent)
				{
					iGUIElement e = mainOf(t.gameObject);
					if (e != null)
						return e;
				}
				return null;
			}
		}

		// Child elements in transform order, skipping destroyed ones.
		internal List<iGUIElement> childElements
		{
			get
			{
				List<iGUIElement> list = new List<iGUIElement>();
				foreach (Transform t in transform.children)
				{
					iGUIElement e = mainOf(t.gameObject);
					if (e != null)
						list.Add(e);
				}
				return list;
			}
		}

		// Shown: every element component on the object is enabled.
		internal bool selfShown
		{
			get
			{
				if (this == null)
					return false;
				foreach (iGUIElement e in elementsOf(gameObject))
					if (e != null && !e.enabled)
						return false;
				return true;
			}
		}

		internal bool isVisible
		{
			get
			{
				if (!selfShown)
					return false;
				iGUIElement p = parentElement;
				return p == null || p.isVisible;
			}
		}

		internal int drawLayer
		{
			get
			{
				int l = layer;
				foreach (iGUIElement e in elementsOf(gameObject))
					if (e != null && e.layer > l)
						l = e.layer;
				return l;
			}
		}

		internal bool blocked
		{
			get
			{
				for (iGUIElement e = this; e != null; e = e.parentElement)
					if (e.passive)
						return true;
				return false;
			}
		}

		// A tap as a finger gives it; a passive element passes it to an element laid over it.
		public void simulateTap()
		{
			if (!isVisible)
				return;
			if (blocked)
			{
				// The element laid over this one: the one its userData links to (the app's bind keeps its tap button
				// there), else a sibling on a higher layer with the same position and size.
				iGUIElement p = parentElement, over = null;
				System.Reflection.FieldInfo link = userData == null ? null : userData.GetType().GetField("button");
				if (link != null)
					over = link.GetValue(userData) as iGUIElement;
				if (over == null && p != null)
					foreach (iGUIElement s in p.childElements)
						if (s != this && !s.passive && s.selfShown && s.drawLayer > drawLayer && sameRect(s.positionAndSize, positionAndSize))
							over = s;
				if (over != null && over.isVisible && !over.blocked)
					over.tapped();
				return;
			}
			tapped();
		}

		static bool sameRect(Rect a, Rect b)
		{
			return a.x == b.x && a.y == b.y && a.width == b.width && a.height == b.height;
		}

		internal virtual void tapped()
		{
			if (clickCallback != null)
				clickCallback(this);
		}

		// Screen text: null when the element shows nothing of its own.
		internal virtual string kind { get { return "container"; } }

		internal virtual string shownText()
		{
			return string.IsNullOrEmpty(label.text) ? null : label.text;
		}

		internal virtual void beginDraw() { }
		internal virtual void endDraw() { }

		internal void setFocus(bool byUser)
		{
			if (focused == this)
				return;
			if (focused != null)
				focused.unFocus();
			focused = this;
			if (focusCallback != null)
				focusCallback(this);
			if (byUser && focused == this)
				openKeyboard();
		}

		internal virtual void openKeyboard() { }
		internal virtual void pollKeyboard() { }
		internal virtual void closeKeyboard() { }

		public void focus()
		{
			pendingFocus = this;
		}

		public void unFocus()
		{
			if (focused != this)
				return;
			focused = null;
			closeKeyboard();
			if (blurCallback != null)
				blurCallback(this);
		}
	}
}
