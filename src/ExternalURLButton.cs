/*
 * Opens the configured external URL in the system browser when the assigned button is clicked.
 */
using UnityEngine;
using iGUI;

public class ExternalURLButton : MonoBehaviour 
{
	public iGUIButton btnBeingClicked;
	public string externalURL;

	void Start () {
		btnBeingClicked.clickCallback = OnMouseDown;
	}
	
	void OnMouseDown(iGUIElement caller)
	{
		Application.OpenURL(externalURL);
		Debug.Log("Opened URL " + externalURL);
	}
}
