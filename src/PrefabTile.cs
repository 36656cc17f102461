/*
 * Puts a tile prefab into a parent container for an entity and grows the parent to fit, then
 * refreshes the current page layout.
 */
using UnityEngine;
using iGUI;

public class PrefabTile : MonoBehaviour 
{
	protected iGUIContainer parentContainer = null;
	protected iGUIContainer container = null;
	protected BaseEntity entity = null;

	public virtual void initialize( iGUIContainer parentContainer, BaseEntity entity )
	{
		this.parentContainer = parentContainer;
		this.entity = entity;
		container = GetComponent<iGUIContainer>();

		addToParent();
	}

	protected virtual void addToParent()
	{
		container.transform.parent = parentContainer.transform;
		// The parent grows by the tile's height plus the vertical margin. For example, 200 + 50 +
		// 10 gives 260.
		parentContainer.setHeight( parentContainer.rect.height + container.rect.height + parentContainer.itemsMargin.vertical );
		
		ScratchBehaviour.refresh();
	} 
}
