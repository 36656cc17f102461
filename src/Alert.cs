/*
 * Shows a modal message window, loaded from a prefab under a given root, with a confirm button and
 * an optional cancel button, and keeps a static flag saying whether a window is open. show fills
 * in the text and wires the buttons. Each click clears the flag, runs the caller's action if there
 * is one, then removes the window from the root through ClickCallback.
 */
using UnityEngine;
using iGUI;

public class Alert : MonoBehaviour
{
	private iGUIRoot root;
	public iGUIWindow window;
	public iGUIListBox listBox;
	public iGUILabel label;
	public iGUIButton btnConfirm;
	public iGUIButton btnCancel;
	public iGUIContainer cntActionButtons;
	public iGUIImage verticalLine;
	
	public delegate void ButtonClick();

	/// <summary>
	/// Shared by all Alerts: set true at the end of each show and set false by any button click.
	/// </summary>
	private static bool _isVisible = false;
	
	public static bool IsVisible
	{ 
		get
		{
			return _isVisible;
		}
	}

	public static void show( iGUIRoot parent, string message, string confirmLabel = "OK", string cancelLabel = null, ButtonClick confirmAction = null, ButtonClick cancelAction = null )
	{
		Alert alert = parent.loadPrefab<Alert>( "Custom Components/Modal/Standard Modal Window" );
		alert.root = parent;
		alert.transform.parent = parent.transform;

		alert.label.label.text = message + "\r\n"; // Add a line break to avoid clip.
		alert.btnConfirm.label.text = confirmLabel ?? "OK";
		// This is the same layer LoadingIndicator.show gives its indicator.
		alert.GetComponent<iGUIContainer>().layer = 1000;

		// If there's no cancel label and no cancel action, we should remove the cancel button and stuff.
		alert.cntActionButtons.initCallback += delegate( iGUIElement a )
		{
			// Runs when the button container initializes. The cancel button is only dropped when
			// both cancelLabel and cancelAction are null.
			if( cancelAction == null && cancelLabel == null )
			{
				alert.cntActionButtons.removeElement( alert.btnCancel );
				alert.cntActionButtons.removeElement( alert.verticalLine );
				alert.btnConfirm.setWidth( 1f );
			}
			else
			{
				// With only cancelAction given, cancelLabel is null and the button text is set to
				// null.
				alert.btnCancel.label.text = cancelLabel;
				
				alert.btnCancel.clickCallback += delegate( iGUIElement b )
				{
					_isVisible = false;

					if( cancelAction == null )
						alert.ClickCallback( alert.btnCancel );
					else
					{
						cancelAction();
						alert.ClickCallback( alert.btnCancel );
					}
				};
			}
		};

		alert.btnConfirm.clickCallback += delegate( iGUIElement a )
		{
			_isVisible = false; // If it's here, surely it's not visible.

			if( confirmAction == null )
				alert.ClickCallback( alert.btnConfirm );
			else
			{
				// The flag is already false here, so the action sees IsVisible as false and the
				// window is still attached while the action runs.
				confirmAction();
				alert.ClickCallback( alert.btnConfirm );
			}
		};

		parent.refreshRect();

		_isVisible = true;
	}
	
	/// <summary>
	/// Relies on show having set root to the parent the window was loaded under.
	/// </summary>
	private void ClickCallback( iGUIElement caller )
	{
		root.removeElement( GetComponent<iGUIContainer>() );
	}
}
