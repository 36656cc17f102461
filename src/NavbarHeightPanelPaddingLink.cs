/*
 * Every frame, in edit mode too, this sets the top padding of this panel and container to the
 * navbar height rounded up, so 43.2 becomes 44; errors are ignored.
 */
using UnityEngine;
using iGUI;
using System;

[ExecuteInEditMode]
public class NavbarHeightPanelPaddingLink : MonoBehaviour {
	
	void Update () {
		try {
			iGUIPanel myPanel = this.GetComponent<iGUIPanel>();
			iGUIContainer myContainer = this.GetComponent<iGUIContainer>();
			if (myPanel != null) {
				myPanel.padding.top = (int) Math.Ceiling(Root.instance.cntPanelBar.rect.height);
			}
			if (myContainer != null) {
				myContainer.padding.top = (int) Math.Ceiling(Root.instance.cntPanelBar.rect.height);
			}			
		} catch {
		}
	}
}
