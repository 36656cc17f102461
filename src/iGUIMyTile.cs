using UnityEngine;
using iGUI;

/** <summary>
This element draws a tiled background of a bitmap.
</summary> */
public class iGUIMyTile : iGUI.iGUICustomElement
{
	public Texture texture;

	protected override void customDraw() 
	{
		if (this.texture != null)
		{
			// Texture coordinates above 1 repeat the texture when its wrap mode is Repeat: a 300px
			// wide rect over a 100px texture gives three tiles across.
			GUI.DrawTextureWithTexCoords(this.rect, this.texture, new Rect(0, 0, this.rect.width / this.texture.width, this.rect.height / this.texture.height));
		}
	}
}
