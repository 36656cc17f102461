/*
 * Sets the back button and the page title key when the image settings page opens.
 */
using iGUI;
using UnityEngine;

public class SettingsChangeImage : ScratchBehaviour
{
	public override void Begin (object args)
	{	
		Root.changePanelButtonState (Root.PanelButtonState.Back, Root.PanelAction.None);
		
		title = "ChangeImage.PageName";
	}
}
