/*
 * Shows a month calendar inside a given container and raises onDateSelected when a day is clicked.
 * initialize parents the calendar, builds the current month and wires the previous, next and close
 * buttons. Each month change rebuilds the grid through reset. reset finds the weekday column of
 * the month's first day and calls addWeek repeatedly; each call loads a week prefab and fills days
 * from its column until Saturday or the month's end. Day cells call back into fireSelectEvent with
 * their date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

//////////////////////////////////////////////////////////////////////////////////////////////////////

public class iGUICalendar : MonoBehaviour {
	
	public iGUI.iGUIContainer cntWeeks;
	public iGUI.iGUIPanel window;
	
	public iGUI.iGUIButton btnLastMonth, btnNextMonth;
	public iGUI.iGUIButton btnCloseCalendar;
	
	public DateTime currentDateTime;
	
	/// <summary>
	/// Columns 1 to 7 map to weekday names, Sunday first; reset looks up a column by matching the
	/// name DayOfWeek gives.
	/// </summary>
	private Dictionary<int, string> days = new Dictionary<int, string>();
	
	public int currentWeek = 1;
	
	public delegate void DateSelect(DateTime date);
	public event DateSelect onDateSelected;
	
	/////////////////////////////////////////////////////////

	private iGUI.iGUIContainer parentContainer;
	private iGUI.iGUIContainer container;
	
	public void initialize(iGUI.iGUIContainer parentContainer)
	{
		this.forceFocus();
		
		this.parentContainer = parentContainer;
		container = GetComponent<iGUI.iGUIContainer>();
		
		container.transform.parent = parentContainer.transform;
		parentContainer.refreshRect();
		
		// Add throws on a repeated key, so initialize must run only once per calendar.
		days.Add(1, "Sunday");
		days.Add(2, "Monday");
		days.Add(3, "Tuesday");
		days.Add(4, "Wednesday");
		days.Add(5, "Thursday");
		days.Add(6, "Friday");
		days.Add(7, "Saturday");
		
		this.reset(currentDateTime = DateTime.Now);
		
		btnLastMonth.clickCallback += delegate {
			this.reset(currentDateTime = currentDateTime.AddMonths(-1));
		};
		
		btnNextMonth.clickCallback += delegate {
			this.reset(currentDateTime = currentDateTime.AddMonths(1));
		};
		
		// Assignment replaces any earlier close handler, unlike the += used on the month buttons.
		btnCloseCalendar.clickCallback = delegate {
			this.dismiss();
		};
	}
	
	private void forceFocus()
	{
		// A temporary text field takes focus and removes itself when its focus callback fires.
		iGUI.iGUITextfield temp = window.addElement<iGUI.iGUITextfield>();
		temp.focus();
		temp.focusCallback += delegate {
			window.removeElement(temp);
		};
	}
	
	public void dismiss()
	{
		parentContainer.removeElement(container);
	}
	
	public void fireSelectEvent(DateTime date)
	{
		if(this.onDateSelected != null) {
			this.onDateSelected(date);
		}
	}
	
	private void reset(DateTime start)
	{
		cntWeeks.removeAll();
		currentWeek = 1;
		
		window.label.text = start.ToString("MMM")+" - "+start.Year;
		
		// Steps back to the first of the month, e.g. 17 March becomes 1 March.
		DateTime move = start.AddDays(-(start.Day-1));
		DayOfWeek startOfMonth = move.DayOfWeek;
		
		// For example, a month starting on a Wednesday gives column 4. The first week then fills
		// columns 4 to 7, and every later week starts at column 1.
		int key = days.Single(d => d.Value == startOfMonth.ToString()).Key;
		
		while(move.Month == start.Month)
		{
			move = this.addWeek(key, move);
			key = 1;
		}
	}
	
	/// <summary>
	/// Fills a week from column on, starting at date. Returns the first date not placed, which ends
	/// the loop once it falls in the next month.
	/// </summary>
	private DateTime addWeek(int column, DateTime date)
	{
		DateTime firstDate = date;
		
		iGUICalendarWeek week = this.loadPrefab<iGUICalendarWeek>("Custom Components/iGUI Calendar/Week");
		week.name = currentWeek.ToString();
		week.transform.parent = cntWeeks.transform;
		cntWeeks.refreshRect();
			
		while(column <= 7)
		{
			// Stops mid-week when the month ends, leaving the later cells of that week
			// uninitialized.
			if(date.Month != firstDate.Month)
				break;
			
			
			// Cells are found by the child names "1" to "7" in the week prefab.
			iGUICalendarDay day = week.transform.Find(column.ToString()).GetComponent<iGUICalendarDay>();
			day.initialize(this,date);
			
			column++;
			date = date.AddDays(1);
		}
		
		currentWeek++;
		return date;
	}

}
