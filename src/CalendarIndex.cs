using UnityEngine;
using System;
using System.Linq;
using iGUI;

/// <summary>
/// Calendar overview that sorts events into today, the rest of this week and the rest of this
/// month.
/// </summary>
public class CalendarIndex : ScratchBehaviour {

	public iGUILabel lblToday;
	public iGUILabel lblWeek;
	public iGUILabel lblMonth;
	public iGUILabel lblNewTask;
	
	public iGUIContainer cntToday;
	public iGUIContainer cntThisWeek;
	public iGUIContainer cntThisMonth;
	
	public iGUIButton btnNewTask;
	
	public override void Begin (object args)
	{
		title = "Calendar.PageName";
		
		lblToday.localize("Calendar.Today");
		lblToday.label.text = lblToday.label.text.ToUpper();
		lblWeek.localize("Calendar.THISWEEK");
		lblMonth.localize("Calendar.THISMONTH");
		lblNewTask.localize("Calendar.NEWTASK");
		
		DateTime today = DateTime.Today;
		DateTime tomorrow = today.AddDays(1);
		DateTime week = today.AddDays(7);
		// The month range runs for one calendar month from today; for example, from 31 Jan it ends
		// at AddMonths' clamped date.
		DateTime month = today.AddMonths(1);
		
		var allEvents = BaseEntity.selectAll<CalendarEvent>();
		
		// Each event is forward synced while the list is built.
		foreach(var e in allEvents)
		{

			e.forwardSync();

			// The branches are checked in order, so each event lands in one bucket only; past
			// events and events beyond a month are not shown.
			if(e.schedule_date >= ConvertToTimestamp(today) && e.schedule_date < ConvertToTimestamp(tomorrow))
			{
				addTileToContainer(cntToday,e);
			}
			else if(e.schedule_date >= ConvertToTimestamp(today) && e.schedule_date < ConvertToTimestamp(week))
			{
				addTileToContainer(cntThisWeek,e);
			}
			else if(e.schedule_date >= ConvertToTimestamp(today) && e.schedule_date < ConvertToTimestamp(month))
			{
				addTileToContainer(cntThisMonth,e);
			}
		}
		
		btnNewTask.clickCallback += (caller)=>
		{
			Root.loadContentPanel("calendar/calendar form");
			// Set after the panel load call; the form reads operation inside its Begin.
			CalendarForm.operation = "create";
		};
	}
	
	void addTileToContainer(iGUIContainer container, CalendarEvent @event)
	{
		var tile = this.loadPrefab<CalendarEventTile>("Content Panels/calendar/etc/Calendar Event Tile");
		
		tile.initialize(container,@event);
	}

	/// <summary>
	/// A local date as true Unix seconds, so local dates compare with stored seconds; the int result
	/// overflows after 2038.
	/// </summary>
	private int ConvertToTimestamp(DateTime value)
	{
		//create Timespan by subtracting the value provided from
		//the Unix Epoch
		TimeSpan span = (value.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, 0));
		
		//return the total seconds (which is a UNIX timestamp)
		return (int)span.TotalSeconds;
	}
}
