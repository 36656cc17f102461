/*
 * Holds the calendar's event tile, which shows an event's local date, name, description and
 * location, and on tap hands the event to CalendarForm in edit mode; a small button hook sets the
 * form back to create mode. The tile drops its sync icon at once when the event needs no forward
 * sync, or else when the sync succeeds.
 */
using UnityEngine;
using System;
using iGUI;

public class NewEventButtonClickSpecial : OnButtonClickSpecial {

	public override void invoke ()
	{
		CalendarForm.operation = "create";
	}
}

public class CalendarEventTile : PrefabTile {
	
	private CalendarEvent @event;
	
	public iGUIPanel pnlTile;
	
	public iGUILabel lblDay;
	public iGUILabel lblMonth;
	public iGUILabel lblYear;
	
	public iGUILabel lblName;
	public iGUILabel lblDescription;
	public iGUILabel lblLocation;
	
	public iGUIButton button;
	
	public iGUIContainer syncIcon;
	
	private float tileHeight = 0.2f;
	
	public override void initialize (iGUIContainer parentContainer, BaseEntity entity)
	{
		base.initialize (parentContainer, entity);
		
		// Tile height is a fifth of the screen, e.g. 216 for a screen 1080 high.
		float height = Screen.height * tileHeight;
		
		pnlTile.setHeight(height);
		
		@event = (CalendarEvent)entity;
		
		// The stored Unix seconds are shown as the local date.
		DateTime dt = Utilities.getEpoch(@event.schedule_date).ToLocalTime();

		lblDay.label.text = dt.ToString("dd");
		lblMonth.label.text = dt.ToString("MMM");
		lblYear.label.text = dt.ToString("yyyy");
		
		lblName.label.text = @event.name;
		lblDescription.label.text = @event.description;
		lblLocation.label.text = @event.location;
		
		button.clickCallback += (a)=>
		{
			CalendarForm.@event = @event;
			CalendarForm.operation = "edit";
			Root.loadContentPanel("calendar/calendar form");
		};
		
		if(syncIcon != null)
		{
			if(entity.requires_forward_sync == 0)
			{
				removeSyncIcon();
			}
			else
			{
				entity.onForwardSyncSuccess += (a)=>
				{
					removeSyncIcon();
				};
			}
		}
	}
	
	private void removeSyncIcon()
	{
		
		// Any error from removing or destroying the icon is caught and ignored.
		try {
			this.container.removeElement(syncIcon);
			GameObject.Destroy(syncIcon);
		} catch {}
	}
}
