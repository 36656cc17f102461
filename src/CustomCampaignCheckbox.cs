using System.Collections.Generic;
using UnityEngine;
using iGUI;

/// <summary>
/// Each instance adds itself to the shared static list on Start and leaves it when destroyed.
/// </summary>
public class CustomCampaignCheckbox : MonoBehaviour {

	public iGUICheckboxGroup checkbox;

	public static List < CustomCampaignCheckbox > checkboxes = new List<CustomCampaignCheckbox>();

	void Start () {
		checkboxes.Add (this);
	}

	void Update () {
		
	}

	void OnDestroy () {
		checkboxes.Remove (this);
	}
}
