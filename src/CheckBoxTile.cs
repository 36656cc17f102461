/*
 * Generic list tile with one checkbox whose selection lives not in the tile but in a CheckBoxData
 * object stored as the scroll view's userData, where getData finds it again, so it survives tiles
 * being recycled. The first tile to begin converts the view's plain data into CheckBoxData by
 * copying its fields; later tiles and the static helpers reuse it. Ticking or unticking adds or
 * removes the tile's entity and fires the tile's events and handler, while the static helpers
 * read, set or clear the selection for the whole view and update every live tile's box.
 */
using UnityEngine;
using System.Collections.Generic;
using iGUI;
using System.Linq;
using System;
public class CheckBoxTile<T> : ListBoxPrefabTile where T : BaseEntity
{
	protected List<T> selectedEntities = new List<T>();
	private List<T> itemsTouched = new List<T>();
	private CheckBoxData<T> data;
	public static List<T> callbackList;

	public iGUICheckboxGroup checkBox;

	public delegate void OnEntitySelectionChange(T entity);
	public delegate void EntitySelectionHandler(T entity,bool isSelected);
	public EntitySelectionHandler entitySelectionHandler;

	public event OnEntitySelectionChange onEntitySelected;
	public event OnEntitySelectionChange onEntityDeselected;

	public class CheckBoxData<T1> : iGUIScrollViewExtensions.Data<T1> where T1 : BaseEntity
	{
		public List<T1> selectedItems = new List<T1>();

		public CheckBoxData(iGUIScrollView scrollView)
		{
			iGUIScrollViewExtensions.Data<T1> data = scrollView.getData<T1>();
			
			this.backingList 			 = data.backingList;
			this.tiles 					        = data.tiles;
			this.isReady 				 = data.isReady;
			this.lastScrollPosition 	 = data.lastScrollPosition;
			this.baseArea 				 = data.baseArea;
			scrollView.userData 		 = this;
		}
	}
	protected override void Begin (object[] args)
	{
		iGUIScrollViewExtensions.Data<T> untypedData = scrollView.getData<T>();
		if(untypedData is CheckBoxData<T>)
		{
			this.data = untypedData as CheckBoxData<T>;
		}
		else
		{
			this.data = new CheckBoxData<T>(scrollView);
		}
		// The box is set from the shared selection before the callback is wired, so a recycled
		// entity shows its earlier state.
		checkBox.values[0] = data.selectedItems.Contains((T)entity);

		checkBox.valueChangeCallback = (caller)=> 
		{
			if(checkBox.values[0])
			{
				if(data.selectedItems.Contains((T)entity))
					return;

				data.selectedItems.Add((T)entity);

				if(onEntitySelected != null)
					onEntitySelected((T)entity);
				if(entitySelectionHandler != null)
					entitySelectionHandler((T)entity,true);
			}
			else
			{
				// Remove returns false when the entity was not selected, so unticking an
				// unselected box raises no events.
				if(!data.selectedItems.Remove((T)entity))
					return;
				if(onEntityDeselected != null)
					onEntityDeselected((T)entity);
				if(entitySelectionHandler != null)
					entitySelectionHandler((T)entity,false);
			}
		};

		if(!itemsTouched.Contains((T)entity))
			itemsTouched.Add((T)entity);

		// Replaying ValueChange changes no selection, since the box was just set from it and both
		// branches return early.
		triggerValueChange();
		triggerOnBeginHandler();
	}
	public override void onRecycle (BaseEntity entity)
	{
		base.onRecycle (entity);

		if(!itemsTouched.Contains((T)entity))
			itemsTouched.Add((T)entity);

		// The box follows the shared selection, as in Begin and the callback.
		checkBox.values[0] = data.selectedItems.Contains((T)entity);
	}

	public static List<T> getSelectedEntities(iGUIScrollView scrollView)
	{
		// Nothing is selected until a tile has begun, because data is null until Begin converts it.
		CheckBoxData<T> data = scrollView.getData<T>() as CheckBoxData<T>;

		return data == null ? new List<T>() : data.selectedItems;
	}
	public static void setSelectedEntities(iGUIScrollView scrollView, List<T> list)
	{
		CheckBoxData<T> data = scrollView.getData<T>() as CheckBoxData<T>;

		if(data == null)
			return;

		List<ListBoxPrefabTile> prefabTiles = data.tiles;

		for(int i = 0; i < prefabTiles.Count; i++)
		{
			CheckBoxTile<T> tile = prefabTiles[i] as CheckBoxTile<T>;

			// Entities match by reference, not by id.
			if(list.Any(e=>(object)e == (object)tile.entity))
			{
				tile.checkBox.values[0] = true;
				tile.triggerValueChange();
				tile.container.refreshRect();
			}
			else
			{
				// Left out of the list: unticked with no event, as the list replaces the selection below.
				tile.checkBox.values[0] = false;
			}
		}
		// The caller's list becomes the shared selection itself, so later ticks change that list.
		data.selectedItems = list;
	}
	
	public static void setSelectionHandler(iGUIScrollView scrollView,EntitySelectionHandler handler)
	{
		// Requires that a tile has already begun and converted the data.
		CheckBoxData<T> data = scrollView.getData<T>() as CheckBoxData<T>;
		
		List<ListBoxPrefabTile> prefabTiles = data.tiles;
		
		foreach(ListBoxPrefabTile tile in prefabTiles)
		{
			CheckBoxTile<T> actual = (CheckBoxTile<T>)tile;
			actual.entitySelectionHandler = handler;
		}
	}
	public static void selectAll(iGUIScrollView scrollView)
	{
		CheckBoxData<T> data = scrollView.getData<T>() as CheckBoxData<T>;
		
		List<ListBoxPrefabTile> prefabTiles = data.tiles;

		data.selectedItems.Clear();
		// Selects every backing entity, including those with no live tile, which pick it up in
		// Begin or onRecycle.
		data.selectedItems.AddRange(data.backingList);

		for(int i = 0; i < prefabTiles.Count; i++)
		{
			CheckBoxTile<T> tile = prefabTiles[i] as CheckBoxTile<T>;
			tile.checkBox.values[0] = true;
			// No select events fire, because the entity is already selected and the callback
			// returns early.
			tile.triggerValueChange();
			tile.container.refreshRect();
		}
	}
	public static void selectNone(iGUIScrollView scrollView)
	{
		CheckBoxData<T> data = scrollView.getData<T>() as CheckBoxData<T>;
		
		List<ListBoxPrefabTile> prefabTiles = data.tiles;
		
		data.selectedItems.Clear();

		for(int i = 0; i < prefabTiles.Count; i++)
		{
			CheckBoxTile<T> tile = prefabTiles[i] as CheckBoxTile<T>;
			tile.checkBox.values[0] = false;
			// No deselect events fire, since the selection was cleared first.
			tile.triggerValueChange();
			tile.container.refreshRect();
		}
	}
	void triggerValueChange()
	{
		checkBox.triggerEvent("ValueChange");
	}
}
