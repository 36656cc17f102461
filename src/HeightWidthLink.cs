/*
 * Every frame, in edit mode too, this squares whichever iGUI panel, container and checkbox group
 * sit on this object by copying one side to the other. Each of the three is handled on its own,
 * and exceptions are swallowed.
 */
using UnityEngine;
using iGUI;

[ExecuteInEditMode]
public class HeightWidthLink : MonoBehaviour {
	
	/// <summary>
	/// True copies height into width; false, the default, copies width into height, so a rect 120
	/// wide becomes 120 high.
	/// </summary>
	public bool setWidthEqualToHeight;
	
	void Update () {
		try {
			iGUIPanel myPanel = this.GetComponent<iGUIPanel>();
			iGUIContainer myContainer = this.GetComponent<iGUIContainer>();
			iGUICheckboxGroup myCheckboxGorup = this.GetComponent<iGUICheckboxGroup>(); 			
			if (myPanel != null && setWidthEqualToHeight == true) {
				myPanel.setWidth(myPanel.rect.height);
			} else if (myPanel != null && setWidthEqualToHeight == false) {
				myPanel.setHeight(myPanel.rect.width);
			}
			if (myContainer != null && setWidthEqualToHeight == true) {
				myContainer.setWidth(myContainer.rect.height);
			} else if (myContainer != null && setWidthEqualToHeight == false) {
				myContainer.setHeight(myContainer.rect.width);
			}
			if (myCheckboxGorup != null && setWidthEqualToHeight == true) {
				myCheckboxGorup.setWidth(myCheckboxGorup.rect.height);
			} else if (myCheckboxGorup != null && setWidthEqualToHeight == false) {
				myCheckboxGorup.setHeight(myCheckboxGorup.rect.width);
			}
						
		} catch {
		}
	}
}
