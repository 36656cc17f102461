/*
 * Sets the attached panel's height to 9.5% of the screen height once, when the component starts.
 */
using UnityEngine;
using iGUI;

public class CallTextBar : MonoBehaviour {

	
	private iGUIPanel pnlTile;
	
	// display constants
	private float tileHeight = 0.095f;


	private void Start()
	{
		pnlTile = GetComponent<iGUIPanel>();
		
		float windowSize = Screen.height * tileHeight;
		pnlTile.setHeight(windowSize);
	}
	
}
