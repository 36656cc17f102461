/// <summary>
/// White area screen height.
/// Basically the entire body section of the screen (excluding top and bottom area)
/// </summary>

using UnityEngine;

public class WhiteAreaScreenHeight : MonoBehaviour {

	public iGUI.iGUIPanel pnlMainPanel;
	public iGUI.iGUIPanel pnlHeadArea;
	public iGUI.iGUIPanel pnlLightArea;
	public iGUI.iGUIContainer cntDarkArea;
	public iGUI.iGUIPanel pnlBottomButton;

	// Use this for initialization
	void Start () {
		
		// With no bottom button the light area also takes that space.
		float bottomHeight = 0f;
		
		if(pnlBottomButton != null)
		{
			bottomHeight = pnlBottomButton.rect.height;
		}
		
		// Light area gets what is left: 1000 - (120 + 200 + 80) = 600. All panels except the
		// bottom one must be assigned.
		pnlLightArea.setHeight(pnlMainPanel.rect.height - (pnlHeadArea.rect.height + cntDarkArea.rect.height + bottomHeight ));
	}
}
