/*
 * Every frame, even in the editor, sizes an image element to its texture's pixel width, height or
 * both, as the two flags select.
 */
using UnityEngine;
using iGUI;

[ExecuteInEditMode]
public class ConstrainImageSize : MonoBehaviour 
{
	public iGUIImage imgImage;
	public bool compareWidth = false;
	public bool compareHeight = false;
	
	void Update()
	{
		if (compareWidth) {
			int width = imgImage.image.width;
			imgImage.setWidth(Mathf.Clamp(width, 0, width));
		}
		
		if (compareHeight) {
			int height = imgImage.image.height;
			imgImage.setHeight(Mathf.Clamp(height, 0, height));
		}
	}
}
