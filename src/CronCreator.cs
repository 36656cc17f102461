/*
 * Builds a five-field cron string from dropdown selections and a start date, in the order minute,
 * hour, then a day-of-month, month and weekday part. It also splits such a string back into
 * fields, with the hour in 12-hour form and an AM/PM marker appended.
 */
using UnityEngine;
using iGUI;

public class CronCreator
{	
	public string GetPreparedCRONValue(iGUIDropDownList hour, iGUIDropDownList minute, iGUIDropDownList ampm, string startDate, iGUIDropDownList increments)
	{
		// Returns empty when any input is missing or the date still holds the "Date" placeholder
		// text.
		if (hour == null ||
			minute == null ||
			ampm == null ||
		    string.IsNullOrEmpty(startDate) ||
			startDate == "Date" ||
			increments == null)
			return string.Empty;
		string repeatTime = "";
		string hours = "";
		
		System.DateTime date;
		
		// Parsing text such as "3:05 PM" yields a 24-hour time, so hours becomes "15" and mins
		// becomes "05".
		date = System.DateTime.Parse(hour.options[hour.selectedIndex].text+":"+minute.options[minute.selectedIndex].text+" "+ampm.options[ampm.selectedIndex].text);
		
		
		
		// convert date to individual components
		
		
		System.DateTime formattedDate = System.DateTime.Parse(startDate);
		
		string mins = date.ToString("mm");
		string dayOfMonth = formattedDate.ToString("dd");
		// The month is made zero-based, so a date in March gives "14 2" in the yearly case.
		int monthOfYear = (formattedDate.Month-1);
		string dayOfMonthmonthOfYear = formattedDate.ToString("dd")+" "+monthOfYear;
		
		hours = date.ToString("HH");
		// Index 7 gives "05 15 14 * *" and index 8 gives "05 15 14 2 *". Any other index is used
		// as the weekday field, so index 2 gives "05 15 * * 2".
		switch (increments.selectedIndex) {
			
			case 7: // monthly
				DebugSelectedIncrement(increments);
				repeatTime = dayOfMonth+" * *";
				break;
			case 8: // yearly
				DebugSelectedIncrement(increments);
				repeatTime = dayOfMonthmonthOfYear+" *";
				
				break;
			default: // weekly
				DebugSelectedIncrement(increments);
				repeatTime = "* * "+increments.selectedIndex;
				break;
		}
		
		string preparedCronValue = mins+" "
			+hours
			+" "+repeatTime;
		return preparedCronValue;
	}
	
	
	
	public string[] DigestCronString(string cronString)
	{
		string[] cronStrings = cronString.Split(' ');
		System.DateTime time;
		time = new System.DateTime();
		try {
		    // Rebuilds the time from the hour and minute fields. If parsing fails, time keeps its
		    // default value of midnight.
		    time = System.DateTime.Parse(cronStrings[1]+":"+cronStrings[0]);
		}
			catch (System.Exception e) {
			Debug.LogWarning ("Invalid DateTime format, cron string provided: "+cronString+"\nThis is probably because it was set manually to a cron pattern that is not implemented.");
		}
		
		// The hour is rewritten in 12-hour form, so "15" becomes "03".
		cronStrings[1] = time.ToString ("hh");
		string[] newStrings = new string[cronStrings.Length+1];
		int i = 0;
		
		// copy the cron strings that are already there
		foreach(string j in cronStrings)
		{
			newStrings[i] = cronStrings[i];
			i++;
		}
		
		// add the new string at the end
		newStrings[5] = time.ToString ("tt");
		return newStrings;
	}
	
	void DebugSelectedIncrement(iGUIDropDownList increments)
	{
	}
}
