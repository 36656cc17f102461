/*
 * Sizes a sibling iGUIContainer to a fraction of the screen height, also in the editor, and
 * recomputes the size whenever the fraction is set.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
public class SizeByScreenHeight : MonoBehaviour 
{

	[SerializeField, HideInInspector]
	private float _desiredHeightOfScreen;
	[ExposeProperty]
	public float desiredHeightOfScreen
	{
		get
		{
			return _desiredHeightOfScreen;
		}
		set
		{
			_desiredHeightOfScreen = value;
			setNewHeight();
		}
	}

	/// <summary>
	/// Needs an iGUIContainer on the same object. The height is the fraction times Screen.height,
	/// rounded to one decimal, e.g. 0.25 on a 1136-pixel screen gives 284.0.
	/// </summary>
	public void setNewHeight()
	{
		// Find this element
		iGUI.iGUIContainer element = GetComponent<iGUI.iGUIContainer>();
		
		// Calculate the desired height
		float desiredHeight = (float)Math.Round((Screen.height*_desiredHeightOfScreen),1);
		
		// Set the height
		element.setHeight(desiredHeight);
	}
}
