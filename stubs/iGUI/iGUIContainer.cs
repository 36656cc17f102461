// Stand-in for the iGUI UI framework: containers (root, panel, window, list box, scroll view...), layout and the root's host API.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace iGUI
{
	public class iGUIContainer : iGUIElement
	{
		public RectOffset padding = new RectOffset();
		public RectOffset itemsMargin = new RectOffset();

		public T addElement<T>() where T : iGUIElement
		{
			GameObject go = new GameObject(typeof(T).Name);
			T e = go.AddComponent<T>();
			go.transform.parent = transform;
			return e;
		}

		public void removeElement(iGUIElement element)
		{
			if (element == null)
				return;
			if (focused == element)
				focused = null;
			GameObject.DestroyImmediate(element.gameObject);
		}

		public void removeAll()
		{
			foreach (iGUIElement e in childElements)
				removeElement(e);
		}

		// Layout is computed whenever a rect is read, so there is nothing left to redo here.
		public void refreshRect() { }

		internal override string kind { get { return "container"; } }
	}

	public class iGUIPanel : iGUIContainer
	{
		internal override string kind { get { return "panel"; } }
	}

	public class iGUIWindow : iGUIContainer
	{
		internal override string kind { get { return "window"; } }
	}

	public class iGUITabPanel : iGUIContainer { }

	public class iGUISlidePanel : iGUIContainer
	{
		// The pages slide side by side; only the active one is on the screen.
		public void setActivePanel(int index)
		{
			int i = 0;
			foreach (iGUIElement page in childElements)
				page.enabled = i++ == index;
		}
	}

	// Stacks its children vertically and scrolls.
	public class iGUIListBox : iGUIContainer
	{
		public bool ignoreDisabledElements;
		public Vector2 scrollPosition;

		internal override Vector2 scrollOffset { get { return scrollPosition; } }

		internal override Rect childRect(iGUIElement child, Rect mine)
		{
			float y = itemsMargin.top;
			foreach (iGUIElement e in childElements)
			{
				Rect r = place(e.positionAndSize, mine.width, mine.height);
				if (e == child)
				{
					r.y = y;
					return r;
				}
				if (!ignoreDisabledElements || e.selfShown)
					y += r.height + itemsMargin.vertical;
			}
			return place(child.positionAndSize, mine.width, mine.height);
		}

		public void scrollToBottom()
		{
			float content = itemsMargin.top;
			Rect mine = rect;
			foreach (iGUIElement e in childElements)
				if (!ignoreDisabledElements || e.selfShown)
					content += place(e.positionAndSize, mine.width, mine.height).height + itemsMargin.vertical;
			scrollPosition.y = Math.Max(0, content - mine.height);
		}

		internal override string kind { get { return "listbox"; } }
	}

	// Free layout inside an explicit scroll area.
	public class iGUIScrollView : iGUIContainer
	{
		public float areaWidth, areaHeight;
		public Vector2 scrollPosition;

		internal override Vector2 scrollOffset { get { return scrollPosition; } }

		public void setAreaSize(bool relativeWidth, bool relativeHeight, float width, float height)
		{
			setAreaWidth(relativeWidth, width);
			setAreaHeight(relativeHeight, height);
		}

		public void setAreaWidth(bool relative, float width) { areaWidth = relative ? width * rect.width : width; }
		public void setAreaHeight(bool relative, float height) { areaHeight = relative ? height * rect.height : height; }

		public void scrollToBottom(float time)
		{
			scrollPosition.y = Math.Max(0, areaHeight - rect.height);
		}

		internal override string kind { get { return "scrollview"; } }
	}

	// Draw hooks for subclasses; they run around the children when the screen is printed.
	public class iGUICustomContainer : iGUIContainer
	{
		protected virtual void beforeDrawItems() { }
		protected virtual void afterDrawItems() { }
		internal override void beginDraw() { beforeDrawItems(); }
		internal override void endDraw() { afterDrawItems(); }
	}

	public class iGUIRoot : iGUIContainer
	{
		static List<iGUIRoot> roots = new List<iGUIRoot>();

		public iGUIRoot()
		{
			roots.Add(this);
		}

		// The newest live root that is not nested in another element.
		public static iGUIRoot instance
		{
			get
			{
				roots.RemoveAll(r => r == null);
				for (int i = roots.Count - 1; i >= 0; i--)
					if (roots[i].transform.parent == null)
						return roots[i];
				return roots.Count > 0 ? roots[roots.Count - 1] : null;
			}
		}

		public void refresh() { refreshRect(); }

		// Fires each element's init event once, late in the first frame after its handler is set (after the
		// frame's coroutines, so a page parented by one is included); runs a pending focus and the focused field's keyboard.
		void LateUpdate()
		{
			if (this != instance)
				return;
			List<iGUIElement> all = new List<iGUIElement>();
			collect(this, all, false);
			foreach (iGUIElement e in all)
				if (e != null && !e.initDone && e.initCallback != null)
				{
					e.initDone = true;
					e.initCallback(e);
				}
			if (pendingFocus != null)
			{
				iGUIElement f = pendingFocus;
				pendingFocus = null;
				f.setFocus(false);
			}
			if (focused != null)
				focused.pollKeyboard();
		}

		// Elements in draw order (siblings by layer, then by order); onlyVisible skips hidden branches.
		static void collect(iGUIElement e, List<iGUIElement> into, bool onlyVisible)
		{
			foreach (iGUIElement k in e.childElements.OrderBy(c => c.drawLayer))
			{
				if (onlyVisible && !k.selfShown)
					continue;
				into.Add(k);
				collect(k, into, onlyVisible);
			}
		}

		// The visible element named NAME (or whose path ends a/b/c); the topmost one wins.
		public static iGUIElement FindElement(string nameOrPath)
		{
			iGUIRoot root = instance;
			if (root == null)
				return null;
			string[] parts = nameOrPath.Split('/');
			List<iGUIElement> all = new List<iGUIElement>();
			collect(root, all, true);
			for (int i = all.Count - 1; i >= 0; i--)
			{
				Transform t = all[i].transform;
				int j = parts.Length - 1;
				while (j >= 0 && t != null && t.gameObject.name == parts[j])
				{
					j--;
					t = t.parent;
				}
				if (j < 0)
					return all[i];
			}
			return null;
		}

		// The screen as text: one line per shown element, indented by its depth; siblings by layer, then top to bottom.
		public string screenText()
		{
			StringBuilder sb = new StringBuilder();
			write(this, 0, sb);
			return sb.ToString();
		}

		static void write(iGUIElement e, int depth, StringBuilder sb)
		{
			foreach (iGUIElement k in e.childElements.OrderBy(c => c.drawLayer).ThenBy(c => c.rect.y))
			{
				if (!k.selfShown)
					continue;
				string text = k.opacity > 0 ? k.shownText() : null;
				if (text != null)
				{
					text = text.Replace("\r", "").Trim().Replace("\n", " / ");
					sb.Append(' ', depth * 2).Append(k.name).Append(" [").Append(k.kind).Append(']').Append(text.Length > 0 ? " " + text : "").Append('\n');
				}
				try { k.beginDraw(); } catch (Exception) { }
				write(k, depth + 1, sb);
				try { k.endDraw(); } catch (Exception) { }
			}
		}
	}
}
