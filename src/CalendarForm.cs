/*
 * Drives the create-or-edit form for one calendar event, chosen by the static operation and event
 * fields that other panels set before loading this one. Begin resets the attendee tiles, loads all
 * contacts sorted by first name, binds the text fields to the event, and in edit mode rebuilds one
 * attendee tile per stored subscription. Typing in the search box swaps the attendee list for
 * matching contacts, and picking one adds an attendee tile. Submit validates four fields, then
 * inserts or updates the event and writes a subscription for each attendee tile that lacks one.
 */
using UnityEngine;
using System;
using iGUI;
using System.Linq;

public class CalendarForm : ScratchBehaviour {
	
	public static string operation = "create";
	
	/// <summary>
	/// Shared with CalendarEventTile, which stores the tapped event here before loading the form;
	/// beginCreate replaces it with a new event.
	/// </summary>
	public static CalendarEvent @event;
	private Contact[] contacts;
	
	public iGUITextfield txtName;
	public iGUITextfield txtScheduleDate;
	public iGUIButton btnScheduleDate;
	public iGUITextfield txtDescription;
	public iGUITextfield txtLocation;
	
	public iGUITextfield txtContactSearch;
	
	public iGUIPanel pnlEventInfo;
	public iGUIPanel pnlAttendees;
	public iGUIButton btnSubmit;
	
	public iGUIContainer cntSearch;
	public iGUIListBox lstSearchResults;
	
	public iGUIListBox lstAttendees;
	
	private User user;
	
	public override void Begin (object args)
	{
		Root.changePanelButtonState(Root.PanelButtonState.Back, Root.PanelAction.None);
		
		user = User.currentUser;
		
		// Runs before any attendee tile is created, so the static tile list holds only this form's
		// attendees.
		CalendarEventAttendeeTile.reset();
		
		contacts = BaseEntity.selectAll<Contact>("first_name");
		
		lstSearchResults.enabled = false;
		
		if(operation == "edit")
		{
			beginEdit();
			title = "Calendar.EDITTASK";
		}
		else
		{
			beginCreate();
			title = "Calendar.NEWTASK";
		}
		
		// The bindings come after beginEdit or beginCreate because beginCreate swaps in a new
		// event object; schedule_date binds to the text copy, which submit converts to a
		// timestamp.
		txtName.bind(@event,"name",Language.getString("_Global.Name"));
		txtDescription.bind(@event,"description", Language.getString("_Global.Description"));
		txtScheduleDate.bind(@event.textValues,"schedule_date", "Date");
		
		txtLocation.bind(@event,"location", Language.getString("_Global.Location"));
		
		txtContactSearch.bind(new User(),"username", Language.getString("_Global.Search"));
		txtContactSearch.valueChangeCallback += onContactSearch;
		
		btnScheduleDate.clickCallback += onCalendarFieldFocus;
		
		// The attendee list gets the panel height less padding, search bar and submit button, e.g.
		// 600 - (20 + 80 + 60) = 440.
		lstAttendees.setHeight(pnlAttendees.rect.height - (pnlAttendees.padding.vertical + cntSearch.rect.height + btnSubmit.rect.height));
	}
	
	private void onCalendarFieldFocus(iGUIElement e)
	{
		txtScheduleDate.unFocus();
		
		// A picked date is written as yyyy-MM-dd, the same format beginEdit puts in the text copy.
		iGUICalendar calendar = this.loadPrefab<iGUICalendar>("Custom Components/iGUI Calendar/iGUICalendar");
		calendar.initialize(transform.parent.GetComponent<iGUIContainer>());
		
		calendar.onDateSelected += delegate(DateTime date) {
			
			string datestring = date.ToString("yyyy-MM-dd");
			
			txtScheduleDate.setValue(datestring);
			
			calendar.dismiss();
		};
	}
	
	private void onContactSearch(iGUIElement caller)
	{
		
		string query = txtContactSearch.value;
		
		if(query.Length > 0)
		{
			// Lowercasing both sides makes the match case-insensitive, e.g. "an" matches a first
			// name of "Dana".
			string lowerQuery = query.ToLower();
			Contact[] results = contacts.Where(c =>
			{
				// Matches only on first or last name, ignoring case; a missing name part does not match.
				return (c.first_name != null && c.first_name.ToLower().Contains(lowerQuery)) || 
					   (c.last_name != null && c.last_name.ToLower().Contains(lowerQuery));
			}).ToArray();

			initSearchResults(results);	
		}
		else
		{
			SearchResultTile.reset();
			lstAttendees.enabled = true;
			lstSearchResults.enabled = false;
		}
	}
	private void initSearchResults(Contact[] results)
	{
		SearchResultTile.reset();
		
		lstAttendees.enabled = false;
		
		lstSearchResults.enabled = true;
		
		foreach(Contact con in results)
		{
			var searchResult = this.loadPrefab<SearchResultTile>("Content Panels/search/etc/Search Result Tile");
			searchResult.initialize(lstSearchResults,con);
			
			// Each pick adds a new attendee tile, so picking the same contact twice gives two
			// tiles and later two subscriptions.
			searchResult.onResultSelected += (c)=>
			{
				var attendeeTile = this.loadPrefab<CalendarEventAttendeeTile>("Content Panels/calendar/etc/Calendar Event Attendee Tile");
				
				txtContactSearch.value = string.Empty;
				
				lstAttendees.enabled = true;
				lstSearchResults.enabled = false;
				
				attendeeTile.initialize(lstAttendees,c);
				
				refresh();
				lstAttendees.scrollToBottom();
				
				
				SearchResultTile.reset();
				
				txtContactSearch.unFocus();
				
			};
		}
		
		refresh();
	}
	
	private void beginCreate()
	{
		@event = new CalendarEvent();
		
		btnSubmit.clickCallback += clientSideFormValidation;
	}
	private void submitCreate()
	{
		// Flags the new row for a later forward sync; owner and company come from the user read in
		// Begin.
		@event.requires_forward_sync = 1;
		@event.owner_id = user.id.Value;
		@event.company = user.company;
		
		@event.schedule_date = Utilities.stringToTimeStamp(@event.textValues.schedule_date);
		
		// createSubscriptions runs after insert because it reads @event.id.Value for each new
		// subscription.
		@event.insert();
		
		// Create event subscriptions
		createSubscriptions();
		
		LoadingIndicator.hide();
		
		string successMessage = Language.getString("_Global.SubmissionSuccessful");
		
		Alert.show(root, successMessage, "OK");
		
		Root.loadContentPanel("calendar/calendar");
	}
	
	private void beginEdit()
	{
		@event.textValues.schedule_date = Utilities.timestampToString(@event.schedule_date,"yyyy-MM-dd");
		
		foreach(CalendarSubscription subscription in @event.getCalendarSubscriptions())
		{
			var attendeeTile = this.loadPrefab<CalendarEventAttendeeTile>("Content Panels/calendar/etc/Calendar Event Attendee Tile");
			
			// Single throws unless exactly one loaded contact has the subscription's contact id.
			attendeeTile.initialize(lstAttendees,contacts.Single(c => c.id == subscription.contact_id));
		}
		
		// userData tells clientSideFormValidation to take the edit path.
		btnSubmit.userData = "edit";
		btnSubmit.clickCallback += clientSideFormValidation;
	}
	private void submitEdit()
	{
		// Every stored subscription is deleted first; createSubscriptions then writes new ones for
		// all current tiles, since tiles built in beginEdit never set their subscription field.
		@event.getCalendarSubscriptions().delete();
		
		@event.requires_forward_sync = 1;
		
		@event.schedule_date = Utilities.stringToTimeStamp(@event.textValues.schedule_date);
		
		@event.update();

		// Create event subscriptions
		createSubscriptions();
		
		LoadingIndicator.hide();
		
		string successMessage = Language.getString("_Global.UpdateSuccessful");
		
		Alert.show(root, successMessage, "OK");	

		Root.loadContentPanel("calendar/calendar");
	}
	
	private void createSubscriptions()
	{
		var tiles = CalendarEventAttendeeTile.tiles;
		
		foreach(CalendarEventAttendeeTile tile in tiles)
		{
			// Tiles whose subscription is already set are skipped, so a second pass over the same
			// tiles inserts nothing new.
			if(tile.subscription != null)
				continue;
			
			Contact contact = tile.contact;
			
			tile.subscription = new CalendarSubscription();
			tile.subscription.contact_id = contact.id;
			tile.subscription.calendar_event_id = @event.id.Value;
			
			tile.subscription.insert();
		}
	}
	
	private void clientSideFormValidation(iGUIElement caller)
	{
		ValidatedForm form = new ValidatedForm();
		
		// All four fields must be non-empty; the date is checked only as text.
		form.add("name", 			txtName.value, 					new ValidatedForm.ValidationType[]{ValidatedForm.ValidationType.NotNullOrEmpty},txtName)
			.add("description",  	txtDescription.value, 			new ValidatedForm.ValidationType[]{ValidatedForm.ValidationType.NotNullOrEmpty}, txtDescription)
			.add("schedule_date",	txtScheduleDate.value,new ValidatedForm.ValidationType[]{ValidatedForm.ValidationType.NotNullOrEmpty}, txtScheduleDate)
			.add("location",		txtLocation.value, 				new ValidatedForm.ValidationType[]{ValidatedForm.ValidationType.NotNullOrEmpty}, txtLocation);
		
		if(form.isValid())
		{
			LoadingIndicator.show(string.Empty);

			// Create-mode buttons have no userData, so the cast gives null and submitCreate runs.
			if((string)caller.userData == "edit")
			{
				submitEdit();
			}
			else
			{
				submitCreate();
			}
			return;
		}
		else
		{

			string errorMessage = string.Empty;
			// Every message is followed by a blank line; with errors present the separator is always
			// two newlines.
			int errorCount = form.errors.Count;
			string separator = string.Empty;
			if(errorCount > 0)
				separator = "\n\n";

			foreach(ValidatedForm.ValidatedItem field in form.errors)
			{
				foreach(string error in field.validationErrors)
				{
					Debug.Log(field.key + ": " + error);

					// Repeated messages are shown once; the substring check also drops a message
					// contained in an earlier one.
					if(errorMessage.Contains(error))
					{
						Debug.Log("Following message already exists in string: " + error);
					}
					else
					{
						errorMessage += (error + separator);
					}
				}
			}	
			Alert.show(root, errorMessage, "OK");
			
			// Only fields with a linked UI element are coloured red.
			foreach(ValidatedForm.ValidatedItem field in form.errors)
			{
				if(field.fieldObject == null)
					continue;

				field.fieldObject.setLabelColor(Color.red);
			}
		}	
	}
}
