/*
 * Sets up the legal page and grows each text area to the height its style needs to show all of its
 * text at the current width, using GUIStyle.CalcHeight.
 */
using iGUI;
using UnityEngine;


public class SettingsLegal : ScratchBehaviour
{
	public iGUITextarea txtPrivacy;
	public iGUITextarea txtLegal;

	public override void Begin (object args)
	{
		Root.changePanelButtonState (Root.PanelButtonState.Back, Root.PanelAction.None);
		
		title = "Legal.PageName";

		resizeTextArea (txtPrivacy);
		resizeTextArea (txtLegal);
	}

	void resizeTextArea (iGUITextarea textarea)
	{
		var textareaContent = new GUIContent (textarea.value);
		var textareaWidth = textarea.rect.width;
		
		var textareaCalHeight = textarea.style.CalcHeight (textareaContent, textareaWidth);
		
		textarea.setHeight (textareaCalHeight);
	}
}
