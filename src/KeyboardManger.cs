using UnityEngine;
using iGUI;

public class KeyboardManger : MonoBehaviour 
{
	public KeyboardManagerContainer manager = null;

	public static KeyboardManger instance = null;
	public static float keyboardHeight = 0f;
	public static TouchScreenKeyboard keyboard = null;
	public static iGUIElement element = null;
	public static string lastText = null;
	
	public void Start()
	{
		instance = this;
	}

	public void Update()
	{
		if( manager == null )
			return;

		if( manager.keyboard == null )
			return;

		// onKeyboardText fires only when the keyboard's text has changed since the last frame.
		if( manager.keyboard.text != manager.lastText )
		{
			manager.lastText = manager.keyboard.text;

			if( manager.getOnKeyboardText() != null )
				manager.triggerOnKeyboardText( manager.keyboard.text );
		}

		if( manager.keyboard.done )
		{
			string text = manager.keyboard.text;

			if( manager.getOnKeyboardFinished() != null )
				manager.triggerOnKeyboardFinished( text );

			// reset() drops all three handlers and detaches this container from the manager, so
			// each container serves exactly one keyboard session.
			manager.reset();
		}
		else if( manager.keyboard.wasCanceled )
		{
			string text = manager.keyboard.text;
			// The keyboard is cleared before the cancel handler runs, so a handler reading
			// manager.keyboard sees null.
			manager.keyboard = null;

			if( manager.getOnKeyboardCancelled() != null )
				manager.triggerOnKeyboardCancelled( text );

			manager.reset();
		}
	}

	/// <summary>
	/// Creating a container registers it as the active manager through the static instance.
	/// KeyboardManger.Start must therefore have run first, or the constructor throws.
	/// </summary>
	public class KeyboardManagerContainer
	{
		/// <summary>
		///  Event that gets triggered when the Keyboard finishes editing (user pressed the done button).
		/// </summary>
		public event OnKeyboardFinished onKeyboardFinished = null;
		
		/// <summary>
		///  Event that gets triggered when the Keyboard editing is cancelled (user pressed cancel button).
		/// </summary>
		public event OnKeyboardCancelled onKeyboardCancelled = null;
		
		/// <summary>
		///  Event that gets triggered everytime text is entered through the keyboard.
		/// </summary>
		public event OnKeyboardText onKeyboardText = null;

		public TouchScreenKeyboard keyboard = null;
		public string lastText = null;
		
		public delegate void OnKeyboardFinished( string text );
		public delegate void OnKeyboardCancelled( string text );
		public delegate void OnKeyboardText( string text );

		/// <summary>
		/// Only one container is active at a time. Constructing a new one replaces any earlier
		/// container without resetting it.
		/// </summary>
		public KeyboardManagerContainer()
		{
			instance.manager = this;
		}

		public OnKeyboardText getOnKeyboardText()
		{
			return onKeyboardText;
		}

		public OnKeyboardFinished getOnKeyboardFinished()
		{
			return onKeyboardFinished;
		}

		public OnKeyboardCancelled getOnKeyboardCancelled()
		{
			return onKeyboardCancelled;
		}
		
		/// <summary>
		/// The trigger methods invoke the event without a null check, so callers test the matching
		/// getter first, as Update does.
		/// </summary>
		public void triggerOnKeyboardText( string text )
		{
			onKeyboardText( text );
		}
		
		public void triggerOnKeyboardFinished( string text )
		{
			onKeyboardFinished( text );
		}
		
		public void triggerOnKeyboardCancelled( string text )
		{
			onKeyboardCancelled( text );
		}
		
		public void reset()
		{
			keyboard = null;
			onKeyboardCancelled = null;
			onKeyboardFinished = null;
			onKeyboardText = null;

			instance.manager = null;
		}
	}
}
