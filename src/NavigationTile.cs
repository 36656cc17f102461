/*
 * Relabels itself every frame from the LabelText key, so a language change shows at once. On
 * click, any attached OnButtonClickSpecial runs first. Then help/help opens the help page, any
 * other non-empty path loads that panel, and an empty path closes panels.
 */
using UnityEngine;
using iGUI;

public class NavigationTile : MonoBehaviour
{

	public iGUILabel Label;
	public iGUIButton Button;
	public iGUIImage Image;
	public string LabelText;

	public string PanelToLoad;

	private OnButtonClickSpecial _onButtonClickSpecial;

	void Start ()
	{
		Button.clickCallback += OnButtonClick;
	}

	void Update()
	{
		Label.label.text = LanguageManager.Instance.GetTextValue(LabelText);
	}

	private void OnButtonClick (iGUIElement caller)
	{
		if ((_onButtonClickSpecial = this.GetComponent<OnButtonClickSpecial>()) != null) {
			_onButtonClickSpecial.invoke();
		} 
		if (PanelToLoad == "help/help") {
			HelpIndex.goToHelpPage();
		} else if (PanelToLoad.Length != 0) {
			Root.loadContentPanel (PanelToLoad, true);
		}
		else {
			Root.closePanels();
		}
	}
}
