/*
 * Sets up one calendar cell: it shows the day number, highlights today's date and forwards clicks
 * to the owning calendar.
 */
using System;
using UnityEngine;

//////////////////////////////////////////////////////////////////////////////////////////////////////

public class iGUICalendarDay : MonoBehaviour {
	
	public iGUI.iGUIButton btnButton;
	
	public static DateTime selectedDate;
	
	private Color labelColourForToday = Color.yellow;
	
	/////////////////////////////////////////////////////////
	
	public void initialize(iGUICalendar calendar, DateTime date)
	{
		DateTime today = DateTime.Now;
		
		// Highlight today
		if(date.Month == today.Month && date.Day == today.Day && date.Year == today.Year)
		{
			btnButton.backgroundColor = labelColourForToday;
			btnButton.refreshStyle();
		}
		
		btnButton.label.text = date.Day.ToString();
		
		// Each initialize call adds another handler. The date captured here is the one passed to
		// fireSelectEvent.
		btnButton.clickCallback += delegate {
			calendar.fireSelectEvent(date);
		};
	}
	
	void Update()
	{
		// Days without a number are not selectable
		if(btnButton.label.text.Length == 0)
		{
			// Checked every frame, so a button is disabled as soon as its label is empty; nothing
			// here enables it again.
			btnButton.enabled = false;
		}
	}
}
