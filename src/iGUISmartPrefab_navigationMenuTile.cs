/*
 * A navigation menu tile that shows its localized label in upper case. A click first runs any
 * OnButtonClickSpecial on the same object, then opens help, loads PanelToLoad, or just closes the
 * menu.
 */
using UnityEngine;
using System;

public class iGUISmartPrefab_navigationMenuTile : MonoBehaviour
{
    public iGUI.iGUILabel Label;
    public iGUI.iGUIButton Button;
    public iGUI.iGUIImage Image;

    public string LabelText;
    public string PanelToLoad;

    private OnButtonClickSpecial _onButtonClickSpecial;

	void Start()
	{
        Label.label.text = Language.getString(LabelText);
        Label.label.text = Label.label.text.ToUpper();
        this.Button.clickCallback += OnButtonClick;
	}

    void OnButtonClick (iGUI.iGUIElement caller)
    {
        if ((_onButtonClickSpecial = this.GetComponent<OnButtonClickSpecial>()) != null)
        {
            _onButtonClickSpecial.invoke();
        }

        // The help path is intercepted and never loaded through Root.
        if (this.PanelToLoad == "help/help")
        {
            HelpIndex.goToHelpPage();
            return;
        }
        
        // An empty PanelToLoad only closes the menu; a null one throws here.
        if (this.PanelToLoad.Length != 0)
        {
            Root.loadContentPanel(this.PanelToLoad);
        }
        else
        {
            Root.closePanels();
        }
    }
}
