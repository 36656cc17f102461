/*
 * Stores a calendar event locally and pushes it to the server directly, not through the shared
 * transaction queue. forwardSync posts the event's fields and one guests[] entry for each linked
 * CalendarSubscription to either a new or an edit route. The reply comes back to onForwardSync.
 * For a new event, that callback takes the server id, writes it and a cleared sync flag into each
 * subscription, and then saves the event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CalendarEvent : BaseEntity {
	private TextValues _textValues = new TextValues();
	
	public CalendarEvent() {
		tableName = "calendar_events";
		// Maps each dependent type to the column in it that holds this event's id.
		dependentTables = new Dictionary<Type, string> {
			{ typeof(CalendarSubscription), "calendar_event_id" }
		};
	}
	
	public string name { get; set; }
	public string description { get; set; }
	public int schedule_date { get; set; }
	
	public string company { get; set; }
	public int owner_id { get; set; }
	public int? group_id { get; set; }
	
	public string location { get; set; }
	public string guest_name { get; set; }
	public string guest_phone { get; set; }

	[NotDatabaseField]
	public TextValues textValues { get { return _textValues; } set { _textValues = value; } }

	public class TextValues {
		public string schedule_date { get; set; }
	}
	
	/**
	 * Find the local record
	 */
	public override BaseEntity findLocalRecord<T>(string where = null) {
		return base.findLocalRecord<CalendarEvent>(where);
	}
	
	/**
	 * Sync the event remotely
	 * - insert it if id is a negative number or 0, otherwise useupdate
	 */
	public override BaseEntity.ForwardSyncState forwardSync() {
		if (base.forwardSync() != BaseEntity.ForwardSyncState.OkToSync) return base.forwardSync();
		
		var form = new WWWForm();
		var calendarSubscriptions = getCalendarSubscriptions();
		
		form.AddField("name", name);
		form.AddField("description", description);
		// The stored integer timestamp is sent as a date only, so any time of day is not sent.
		form.AddField("schedule_date", Utilities.timestampToString(schedule_date, "yyyy-MM-dd"));
		form.AddField("location", location);
		
		foreach (var calendarSubscription in calendarSubscriptions) {
			// Each guest is sent as "contact_" plus the contact id; for example, contact_id 12
			// gives "contact_12".
			form.AddField("guests[]", "contact_" + calendarSubscription.contact_id);
		}
		
		// A null, zero or negative id means the server has no copy of this event yet, so it goes
		// to the new route.
		if (id != null && id > 0) {
			StartCoroutine(Router.genericRoute("calendar/edit/" + id + "/", form, onForwardSync));
		} else {
			StartCoroutine(Router.genericRoute("calendar/new/", form, onForwardSync));
		}
		
		return BaseEntity.ForwardSyncState.NoSyncNeeded;
	}
	
	/**
	 * After successful forward sync
	 */
	public override void onForwardSync(Response response) {
		base.onForwardSync(response);
		
		if (response.responseType == "fail") {
			forwardSyncFail();
			return;
		}
		
		// Read before id may change below, because the query filters on the current id and would
		// miss these rows afterwards.
		var calendarSubscriptions = getCalendarSubscriptions();
		
		requires_forward_sync = 0;
		
		// Only a new event takes its id from the reply; an edited event keeps its own.
		if (id == null || id <= 0 || id == null) {
			id = (int)response.data["id"];
		}
		
		foreach (var calendarSubscription in calendarSubscriptions) {
			calendarSubscription.requires_forward_sync = 0;
			calendarSubscription.calendar_event_id = (int)id;
			calendarSubscription.update("local_id");
		}
		
		update("local_id");
		
		forwardSyncSuccess();
	}
	
	public CalendarSubscription[] getCalendarSubscriptions() {
		return Database.queryEntity<CalendarSubscription>("SELECT * FROM `calendar_subscriptions` WHERE `calendar_event_id` = " + id);
	}
}
