using UnityEngine;

/** <summary>
This container allows an inset clip window to be made as a child of another container - permitting a smaller interactable area on a larger surface.
</summary> */
public class iGUIClipContainer : iGUI.iGUICustomContainer
{
	public RectOffset offset = new RectOffset();
	private Vector2 scrollPosition = Vector2.zero;
	private Rect areaRect = new Rect();
	
	protected override void beforeDrawItems()
	{
		base.beforeDrawItems();
		
		// The scroll content area is this rect grown on each side by offset.
		this.areaRect = this.offset.Add(this.rect);
		// Paired with EndScrollView in afterDrawItems. scrollPosition never changes here, so the
		// view is not scrolled.
		GUI.BeginScrollView(this.rect, this.scrollPosition, this.areaRect);
	}
	
	protected override void afterDrawItems()
	{
		GUI.EndScrollView();
		
		base.afterDrawItems();
	}
}
