using UnityEngine;
using iGUI;

public class PanelItem : MonoBehaviour
{
	[HideInInspector]
	public iGUIContainer cntButtonContainer; // The first child
	[HideInInspector]
	public iGUIContainer cntElementContainer; // The wrapper around the Sidebar Elements.
	[HideInInspector]
	public iGUIButton btnButton; // Within the Button Container.
	
	public string loadsPage; // The name of the scene (or page) to load when the button is clicked.
	
	private void Start()
	{
		// The child names must match exactly, numeric prefix included, or Start throws a
		// NullReferenceException.
		cntButtonContainer = transform.Find( "1-Button Container" ).GetComponent<iGUIContainer>();
		cntElementContainer = transform.Find( "2-Element Container" ).GetComponent<iGUIContainer>();
		btnButton = cntButtonContainer.transform.Find( "1-Button" ).GetComponent<iGUIButton>();
		
		btnButton.clickCallback += this.btnButton_click;
	}
	
	private void btnButton_click( iGUIElement caller )
	{
		// loadsPage must name a scene in the build, set in the Inspector.
		Application.LoadLevel( loadsPage );
	}
}
