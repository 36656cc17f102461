/*
 * Links a calendar event to a user or a contact, with an optional confirmation flag, stored in the
 * calendar_subscriptions table.
 */
using UnityEngine;

public class CalendarSubscription : BaseEntity {
	public CalendarSubscription() {
		tableName = "calendar_subscriptions";
	}
	
	public int calendar_event_id { get; set; }
	public int? user_id { get; set; }
	public int? contact_id { get; set; }
	public int? has_confirmed_subscription { get; set; }
	
	/**
	 * Find the local record
	 */
	public override BaseEntity findLocalRecord<T>(string where = null) {
		return base.findLocalRecord<CalendarSubscription>(where);
	}
}
