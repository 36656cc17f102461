/*
 * The up and down buttons change the number field's value by one and fire its ValueChange event,
 * so listeners on the field also see changes made by the buttons.
 */
using UnityEngine;
using iGUI;

public class iGUINumericSpinner : MonoBehaviour {

	public iGUINumberField numberField;
	public iGUIButton btnUp;
	public iGUIButton btnDown;

	// Use this for initialization
	void Start () {
		numberField.label.localize("Campaigns.DaysAfter");

		btnUp.clickCallback += delegate (iGUIElement theCaller) {
			numberField.value += 1;
			triggerValueChangeEvent();
		};

		btnDown.clickCallback += delegate (iGUIElement theCaller) {
			numberField.value -= 1;
			triggerValueChangeEvent();
		};


	}

	private void triggerValueChangeEvent () {
		numberField.triggerEvent("ValueChange");
	}
}
