/*
 * Every frame, in edit mode too, this sets the object's iGUI container, or failing that its
 * button, to a height of 0.125, and any exception is swallowed.
 */
using UnityEngine;
using iGUI;

[ExecuteInEditMode]
public class GlobalButtonHeights : MonoBehaviour {
	
	private float buttonHeight = 0.125f;

	void Update () {
		try {
			iGUIContainer theContainer = this.GetComponent<iGUIContainer>();
			iGUIButton theButton = this.GetComponent<iGUIButton>(); 
			if (theContainer != null) {
				theContainer.setHeight(buttonHeight); 
			} else if (theButton != null) {
				theButton.setHeight(buttonHeight);
			}				
		} catch {
		}
	}
}
