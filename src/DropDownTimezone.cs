/*
 * Builds a fixed table that maps display labels to time-zone identifiers, fills a drop-down list
 * with the labels, and returns the table so the caller can turn the chosen label into an
 * identifier. Each label is a GMT offset plus a place name. All the work happens in the static
 * initialize, which creates a short-lived instance only to hold the dictionary. Several labels
 * share one identifier, so the table is many-to-one, and an identifier has no single label to map
 * back to. The offsets are plain text inside the keys; no code here reads or checks them.
 */
using System.Collections.Generic;
using UnityEngine;
using iGUI;

/// <summary>
/// Holds nothing beyond the dictionary; the static initialize is the entry point.
/// </summary>
public class DropDownTimezone {

	/// <summary>
	/// Not set by initialize, which fills the list passed to it instead.
	/// </summary>
	public iGUIDropDownList ddlTimezone;

	/// <summary>
	/// Keys are the exact texts shown in the list and values are the identifiers, so a lookup must
	/// match the label text character for character.
	/// </summary>
	public Dictionary<string, string> strings = new Dictionary<string, string>();

	public DropDownTimezone () {			
	}

	/// <summary>
	/// Fills the dictionary, adds each key to list as an option, and returns the same dictionary
	/// the new instance holds. Every call builds a fresh dictionary, so separate calls share
	/// nothing. A null list throws a NullReferenceException at the first addOption, after the whole
	/// table is built.
	/// </summary>
	public static Dictionary<string, string> initialize (iGUIDropDownList list) {

		var obj = new DropDownTimezone ();

		// Dictionary.Add throws ArgumentException on a repeated key, so a new label must differ
		// from every existing one. Repeated values, such as the two Pacific/Apia entries below,
		// are allowed.
		obj.strings.Add("(GMT-12:00) International Date Line West","Pacific/Wake");
		obj.strings.Add("(GMT-11:00) Midway Island","Pacific/Apia");
		obj.strings.Add("(GMT-11:00) Samoa","Pacific/Apia");
		obj.strings.Add("(GMT-10:00) Hawaii","Pacific/Honolulu");
		obj.strings.Add("(GMT-09:00) Alaska","America/Anchorage");
		obj.strings.Add("(GMT-08:00) Pacific Time (US & Canada); Tijuana","America/Los_Angeles");
		obj.strings.Add("(GMT-07:00) Arizona","America/Phoenix");
		obj.strings.Add("(GMT-07:00) Chihuahua","America/Chihuahua");
		// The same place with another offset is a distinct key: this La Paz and the one at
		// GMT-04:00 both stay, and they map to different identifiers.
		obj.strings.Add("(GMT-07:00) La Paz","America/Chihuahua");
		obj.strings.Add("(GMT-07:00) Mazatlan","America/Chihuahua");
		obj.strings.Add("(GMT-07:00) Mountain Time (US & Canada)","America/Denver");
		obj.strings.Add("(GMT-06:00) Central America","America/Managua");
		obj.strings.Add("(GMT-06:00) Central Time (US & Canada)","America/Chicago");
		obj.strings.Add("(GMT-06:00) Guadalajara","America/Mexico_City");
		obj.strings.Add("(GMT-06:00) Mexico City","America/Mexico_City");
		obj.strings.Add("(GMT-06:00) Monterrey","America/Mexico_City");
		obj.strings.Add("(GMT-06:00) Saskatchewan","America/Regina");
		obj.strings.Add("(GMT-05:00) Bogota","America/Bogota");
		obj.strings.Add("(GMT-05:00) Eastern Time (US & Canada)","America/New_York");
		obj.strings.Add("(GMT-05:00) Indiana (East)","America/Indiana/Indianapolis");
		obj.strings.Add("(GMT-05:00) Lima","America/Bogota");
		obj.strings.Add("(GMT-05:00) Quito","America/Bogota");
		obj.strings.Add("(GMT-04:00) Atlantic Time (Canada)","America/Halifax");
		obj.strings.Add("(GMT-04:00) Caracas","America/Caracas");
		obj.strings.Add("(GMT-04:00) La Paz","America/Caracas");
		obj.strings.Add("(GMT-04:00) Santiago","America/Santiago");
		// Half-hour and quarter-hour offsets, like -03:30 here or +05:45 further down, appear only
		// in the label text; the value is just the identifier string.
		obj.strings.Add("(GMT-03:30) Newfoundland","America/St_Johns");
		obj.strings.Add("(GMT-03:00) Brasilia","America/Sao_Paulo");
		obj.strings.Add("(GMT-03:00) Buenos Aires","America/Argentina/Buenos_Aires");
		obj.strings.Add("(GMT-03:00) Georgetown","America/Argentina/Buenos_Aires");
		obj.strings.Add("(GMT-03:00) Greenland","America/Godthab");
		obj.strings.Add("(GMT-02:00) Mid-Atlantic","America/Noronha");
		obj.strings.Add("(GMT-01:00) Azores","Atlantic/Azores");
		obj.strings.Add("(GMT-01:00) Cape Verde Is.","Atlantic/Cape_Verde");
		// Zero-offset labels are written (GMT) with no sign or digits, so any code that reads
		// offsets from these keys must accept that form.
		obj.strings.Add("(GMT) Casablanca","Africa/Casablanca");
		obj.strings.Add("(GMT) Edinburgh","Europe/London");
		obj.strings.Add("(GMT) Greenwich Mean Time : Dublin","Europe/London");
		obj.strings.Add("(GMT) Lisbon","Europe/London");
		obj.strings.Add("(GMT) London","Europe/London");
		obj.strings.Add("(GMT) Monrovia","Africa/Casablanca");
		obj.strings.Add("(GMT+01:00) Amsterdam","Europe/Berlin");
		obj.strings.Add("(GMT+01:00) Belgrade","Europe/Belgrade");
		obj.strings.Add("(GMT+01:00) Berlin","Europe/Berlin");
		obj.strings.Add("(GMT+01:00) Bern","Europe/Berlin");
		obj.strings.Add("(GMT+01:00) Bratislava","Europe/Belgrade");
		obj.strings.Add("(GMT+01:00) Brussels","Europe/Paris");
		obj.strings.Add("(GMT+01:00) Budapest","Europe/Belgrade");
		obj.strings.Add("(GMT+01:00) Copenhagen","Europe/Paris");
		obj.strings.Add("(GMT+01:00) Ljubljana","Europe/Belgrade");
		obj.strings.Add("(GMT+01:00) Madrid","Europe/Paris");
		obj.strings.Add("(GMT+01:00) Paris","Europe/Paris");
		obj.strings.Add("(GMT+01:00) Prague","Europe/Belgrade");
		obj.strings.Add("(GMT+01:00) Rome","Europe/Berlin");
		obj.strings.Add("(GMT+01:00) Sarajevo","Europe/Sarajevo");
		obj.strings.Add("(GMT+01:00) Skopje","Europe/Sarajevo");
		obj.strings.Add("(GMT+01:00) Stockholm","Europe/Berlin");
		obj.strings.Add("(GMT+01:00) Vienna","Europe/Berlin");
		obj.strings.Add("(GMT+01:00) Warsaw","Europe/Sarajevo");
		obj.strings.Add("(GMT+01:00) West Central Africa","Africa/Lagos");
		obj.strings.Add("(GMT+01:00) Zagreb","Europe/Sarajevo");
		obj.strings.Add("(GMT+02:00) Athens","Europe/Istanbul");
		obj.strings.Add("(GMT+02:00) Bucharest","Europe/Bucharest");
		obj.strings.Add("(GMT+02:00) Cairo","Africa/Cairo");
		obj.strings.Add("(GMT+02:00) Harare","Africa/Johannesburg");
		obj.strings.Add("(GMT+02:00) Helsinki","Europe/Helsinki");
		obj.strings.Add("(GMT+02:00) Istanbul","Europe/Istanbul");
		obj.strings.Add("(GMT+02:00) Jerusalem","Asia/Jerusalem");
		obj.strings.Add("(GMT+02:00) Kyiv","Europe/Helsinki");
		obj.strings.Add("(GMT+02:00) Minsk","Europe/Istanbul");
		obj.strings.Add("(GMT+02:00) Pretoria","Africa/Johannesburg");
		obj.strings.Add("(GMT+02:00) Riga","Europe/Helsinki");
		obj.strings.Add("(GMT+02:00) Sofia","Europe/Helsinki");
		obj.strings.Add("(GMT+02:00) Tallinn","Europe/Helsinki");
		obj.strings.Add("(GMT+02:00) Vilnius","Europe/Helsinki");
		obj.strings.Add("(GMT+03:00) Baghdad","Asia/Baghdad");
		obj.strings.Add("(GMT+03:00) Kuwait","Asia/Riyadh");
		obj.strings.Add("(GMT+03:00) Moscow","Europe/Moscow");
		obj.strings.Add("(GMT+03:00) Nairobi","Africa/Nairobi");
		obj.strings.Add("(GMT+03:00) Riyadh","Asia/Riyadh");
		obj.strings.Add("(GMT+03:00) St. Petersburg","Europe/Moscow");
		obj.strings.Add("(GMT+03:00) Volgograd","Europe/Moscow");
		obj.strings.Add("(GMT+03:30) Tehran","Asia/Tehran");
		obj.strings.Add("(GMT+04:00) Abu Dhabi","Asia/Muscat");
		obj.strings.Add("(GMT+04:00) Baku","Asia/Tbilisi");
		obj.strings.Add("(GMT+04:00) Muscat","Asia/Muscat");
		obj.strings.Add("(GMT+04:00) Tbilisi","Asia/Tbilisi");
		obj.strings.Add("(GMT+04:00) Yerevan","Asia/Tbilisi");
		obj.strings.Add("(GMT+04:30) Kabul","Asia/Kabul");
		obj.strings.Add("(GMT+05:00) Ekaterinburg","Asia/Yekaterinburg");
		obj.strings.Add("(GMT+05:00) Islamabad","Asia/Karachi");
		obj.strings.Add("(GMT+05:00) Karachi","Asia/Karachi");
		obj.strings.Add("(GMT+05:00) Tashkent","Asia/Karachi");
		obj.strings.Add("(GMT+05:30) Chennai","Asia/Calcutta");
		obj.strings.Add("(GMT+05:30) Kolkata","Asia/Calcutta");
		obj.strings.Add("(GMT+05:30) Mumbai","Asia/Calcutta");
		obj.strings.Add("(GMT+05:30) New Delhi","Asia/Calcutta");
		obj.strings.Add("(GMT+05:45) Kathmandu","Asia/Katmandu");
		obj.strings.Add("(GMT+06:00) Almaty","Asia/Novosibirsk");
		obj.strings.Add("(GMT+06:00) Astana","Asia/Dhaka");
		obj.strings.Add("(GMT+06:00) Dhaka","Asia/Dhaka");
		obj.strings.Add("(GMT+06:00) Novosibirsk","Asia/Novosibirsk");
		obj.strings.Add("(GMT+06:00) Sri Jayawardenepura","Asia/Colombo");
		obj.strings.Add("(GMT+06:30) Rangoon","Asia/Rangoon");
		obj.strings.Add("(GMT+07:00) Bangkok","Asia/Bangkok");
		obj.strings.Add("(GMT+07:00) Hanoi","Asia/Bangkok");
		obj.strings.Add("(GMT+07:00) Jakarta","Asia/Bangkok");
		obj.strings.Add("(GMT+07:00) Krasnoyarsk","Asia/Krasnoyarsk");
		obj.strings.Add("(GMT+08:00) Beijing","Asia/Hong_Kong");
		obj.strings.Add("(GMT+08:00) Chongqing","Asia/Hong_Kong");
		obj.strings.Add("(GMT+08:00) Hong Kong","Asia/Hong_Kong");
		obj.strings.Add("(GMT+08:00) Irkutsk","Asia/Irkutsk");
		obj.strings.Add("(GMT+08:00) Kuala Lumpur","Asia/Singapore");
		obj.strings.Add("(GMT+08:00) Perth","Australia/Perth");
		obj.strings.Add("(GMT+08:00) Singapore","Asia/Singapore");
		obj.strings.Add("(GMT+08:00) Taipei","Asia/Taipei");
		obj.strings.Add("(GMT+08:00) Ulaan Bataar","Asia/Irkutsk");
		obj.strings.Add("(GMT+08:00) Urumqi","Asia/Hong_Kong");
		obj.strings.Add("(GMT+09:00) Osaka","Asia/Tokyo");
		obj.strings.Add("(GMT+09:00) Sapporo","Asia/Tokyo");
		obj.strings.Add("(GMT+09:00) Seoul","Asia/Seoul");
		obj.strings.Add("(GMT+09:00) Tokyo","Asia/Tokyo");
		obj.strings.Add("(GMT+09:00) Yakutsk","Asia/Yakutsk");
		obj.strings.Add("(GMT+09:30) Adelaide","Australia/Adelaide");
		obj.strings.Add("(GMT+09:30) Darwin","Australia/Darwin");
		obj.strings.Add("(GMT+10:00) Brisbane","Australia/Brisbane");
		obj.strings.Add("(GMT+10:00) Canberra","Australia/Sydney");
		obj.strings.Add("(GMT+10:00) Guam","Pacific/Guam");
		obj.strings.Add("(GMT+10:00) Hobart","Australia/Hobart");
		// Worked lookup: the label (GMT+10:00) Melbourne yields Australia/Sydney, the same value
		// as Canberra and Sydney, so a caller can't tell these three apart from the value alone.
		obj.strings.Add("(GMT+10:00) Melbourne","Australia/Sydney");
		obj.strings.Add("(GMT+10:00) Port Moresby","Pacific/Guam");
		obj.strings.Add("(GMT+10:00) Sydney","Australia/Sydney");
		obj.strings.Add("(GMT+10:00) Vladivostok","Asia/Vladivostok");
		obj.strings.Add("(GMT+11:00) Magadan","Asia/Magadan");
		obj.strings.Add("(GMT+11:00) New Caledonia","Asia/Magadan");
		obj.strings.Add("(GMT+11:00) Solomon Is.","Asia/Magadan");
		obj.strings.Add("(GMT+12:00) Auckland","Pacific/Auckland");
		obj.strings.Add("(GMT+12:00) Fiji","Pacific/Fiji");
		obj.strings.Add("(GMT+12:00) Kamchatka","Pacific/Fiji");
		obj.strings.Add("(GMT+12:00) Marshall Is.","Pacific/Fiji");
		obj.strings.Add("(GMT+12:00) Wellington","Pacific/Auckland");
		// The \" escape puts a literal double quote into the key, so both the displayed label and
		// any lookup use that character.
		obj.strings.Add("(GMT+13:00) Nuku\"alofa","Pacific/Tongatapu");

		// Options are added in the dictionary's enumeration order. Dictionary does not promise
		// that this matches the order of the Add calls, so the list order rests on that behaviour.
		foreach (KeyValuePair<string, string> kv in obj.strings) 
		{
			// addOption gets only the key; the identifier stays in the dictionary for lookup once
			// a label is selected.
			list.addOption(kv.Key);
		}
		
		// The dictionary is returned as is, so a caller that edits it changes what its own later
		// lookups see.
		return obj.strings;
	}

}
