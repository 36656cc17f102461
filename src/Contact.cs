/*
 * Stores a contact with its referrals, tags and subscriptions, and cleans names and phone numbers
 * in their setters. forwardSync posts edits directly. A new contact is either queued as a
 * transaction or, when it has referrals or campaign subscriptions, posted straight to the recruit
 * route with them; a new referral waits for its referrer. For a new contact, onForwardSync takes
 * the server id, maps each referral to its returned id, moves subscriptions to the new id and
 * stores any linked user. Tags and groups are read through contact group subscriptions and cached
 * in two lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Contact : BaseEntity {
	private int? _referralId;
	
	private string _phoneNumber;
	private string _firstName;
	private string _lastName;
	
	[NotDatabaseField]
	private List<HashTag> hash_tags = new List<HashTag>();
	[NotDatabaseField]
	private List<HashTag> groups = new List<HashTag>();
	
	/// <summary>
	/// A contact starts with progress 50 unless a value is set.
	/// </summary>
	private int _contactProgress = 50;
	
	public Contact() {
		tableName = "contacts";
		// Includes Contact itself through referral_id, covering the contacts this one referred.
		dependentTables = new Dictionary<Type, string> {
			{ typeof(CalendarSubscription), "contact_id" },
			{ typeof(ContactGroupSubscription), "contact_id" },
			{ typeof(Contact), "referral_id" },
			{ typeof(CampaignSubscription), "contact_id" },
			{ typeof(MapMarker), "contact_id" },
		};
	}
	
	/// <summary>
	/// A null value is ignored, so a name once set cannot be cleared to null. The getter cleans the
	/// stored value again on each read.
	/// </summary>
	public string first_name { get { return _firstName == null ? null : _firstName.asciiOnlyString().Trim(); } set { if (value == null) return; _firstName = value.asciiOnlyString().Trim(); } }
	public string last_name { get { return _lastName == null ? null : _lastName.asciiOnlyString().Trim(); } set { if (value == null) return; _lastName = value.asciiOnlyString().Trim(); } }

	public string phone_type { get; set; }
	public string phone_number_norm { get; set; }
	public string email { get; set; }
	public int contact_owner_id { get; set; }
	public int company_id { get; set; }
	public string facebook { get; set; }
	public string linkedin { get; set; }
	public string twitter { get; set; }
	public string geo_location { get; set; }
	public string notes { get; set; }
	public int is_blacklisted { get; set; }
	public int local_creation_stamp { get; set; }
	public int? linked_user_id { get; set; }
	
	public int contact_progress { get { return _contactProgress; } set { _contactProgress = value; } }

	public int? referral_id { get { return _referralId; } set { _referralId = value; } }
	/// <summary>
	/// Keeps digits only; for example, "+1 (20) 3-4" is stored as "12034". Unlike the name setters,
	/// this setter does not check for null.
	/// </summary>
	public string phone_number { get { return _phoneNumber; } set { _phoneNumber = System.Text.RegularExpressions.Regex.Replace (value, @"[^0-9]", ""); } }
	
	[NotDatabaseField]
	public string full_name { 
		get {
			return (first_name + " " + last_name).Trim();
		}
		
		set {
			if (string.IsNullOrEmpty(value)) {
				return;
			}
			
			// Splits at the first space into at most two parts, so "Ann Lee Smith" gives first
			// "Ann" and last "Lee Smith". A single word leaves last_name unchanged.
			var name = value.Trim().Split(" ".ToCharArray(), 2);
			first_name = name[0];
			if (name.Length > 1) {
				last_name = name[1];
			}
		}
	}
	
	public User getLinkedUser() {
		if (linked_user_id == null) return null;
		return Database.queryEntity<User>("SELECT * FROM `users` WHERE `id` = " + linked_user_id)[0];
	}
	
	public override int insert() {
		// Stamps the local creation time before the row is written.
		local_creation_stamp = Utilities.dateToTimestamp(DateTime.Now);
		return base.insert();
	}
	
	/**
	 * Sync the the contact remotely
	 * - insert it if id is a negative number or 0, otherwise useupdate
	 */
	public override BaseEntity.ForwardSyncState forwardSync() {
		if (base.forwardSync() != BaseEntity.ForwardSyncState.OkToSync) return base.forwardSync();
		
		var syncType = "update";
		if (id == null || id <= 0) {
			syncType = "insert";
			
			// A new referral is not sent on its own. Its referrer's insert carries it in the
			// refer_friend fields, and the referrer's reply gives it an id.
			if (_referralId != null) {
				return BaseEntity.ForwardSyncState.NoSyncNeeded;
			}
		}
		
		
		WWWForm form = new WWWForm();
		
		form.AddField("full_name", first_name + " " + last_name);
		form.AddField("phone_number", phone_number);
		form.AddField("phone_type", phone_type ?? "mobile");
		form.AddField("contact_progress", _contactProgress);
		form.AddField("facebook", facebook ?? string.Empty); 
	    form.AddField("linkedin", linkedin ?? string.Empty);
		form.AddField("twitter", twitter ?? string.Empty);
		
		
		switch (syncType) {
			case "insert":
				var referrals = getReferrals();
				var campaignSubscriptions = getCampaignSubscriptions();
				
				foreach (var referral in referrals) {
					form.AddField("refer_friend_name[]", referral.first_name + " " + referral.last_name);
					form.AddField("refer_friend_phone[]", referral.phone_number);
					// Sends the referral's local id so that the reply's referrals map can be
					// matched back to each row.
					form.AddField("refer_id[]", (int)referral.id);
				}
				
				foreach (var campaignSubscription in campaignSubscriptions) {
					form.AddField("campaign_id[]", campaignSubscription.campaign_id);
				}
				
				
				// A new contact with no referrals and no campaign subscriptions is queued.
				// Otherwise the form with those extras is posted directly.
				if (referrals.Length == 0 && campaignSubscriptions.Length == 0) {
					SynctransactionHopper.add(new SyncTransaction("Contact", "insert", this));
				} else {
					StartCoroutine(Router.genericRoute("crm/recruit/", form, onForwardSync));
				}
				
				break;
				
			case "update":
				// The flag is saved as 1 before posting, so the edit stays pending until the reply
				// clears it.
				requires_forward_sync = 1;
				update();
				StartCoroutine(Router.genericRoute("crm/edit-recruit/" + id + "/", form, onForwardSync));
				break;
		}
		
		return BaseEntity.ForwardSyncState.NoSyncNeeded;
	}
	
	/**
	 * After successful forward sync
	 */
	public override void onForwardSync(Response response) {
		base.onForwardSync(response);
		
		if (response.responseType == "fail") {
			// When the server reports the number as already in use, the local contact is deleted
			// as well as reported as failed.
			if (response.message == "Number already in use") {
				delete();
			}
			
			forwardSyncFail(response.message);
			return;
		}
		
		requires_forward_sync = 0;
		
		var reponseData = response.data;
		
		// Only a new top-level contact enters this branch. A referral has _referralId set and gets
		// its id from its referrer's reply.
		if (
			id != null && id <= 0 && _referralId == null
		) {
			// These lists are read before id changes, since each query filters on the current
			// local id.
			var referrals = getReferrals();
			var campaignSubscriptions = getCampaignSubscriptions();
			var contactGroupSubscriptions = getContactGroupSubscriptions();
			
			id = (int)reponseData["id"];
			
			foreach (var referral in referrals) {
				// The reply's "referrals" map is keyed by each referral's local id as a string. A
				// returned 0 means the server did not create that referral, so the local copy is
				// deleted.
				int returnedId = reponseData["referrals"].toEntity<Dictionary<string,int>>()[referral.id.ToString()];
				
				if (returnedId == 0) {
					referral.delete();
				} else {
					referral.id = returnedId;
					referral._referralId = id;
					referral.requires_forward_sync = 0;
					referral.update("local_id");
				}
			}
			
			foreach (var campaignSubscription in campaignSubscriptions) {
				campaignSubscription.contact_id = (int)id;
				campaignSubscription.update("local_id");
			}
			
			foreach (var contactGroupSubscription in contactGroupSubscriptions) {
				contactGroupSubscription.contact_id = (int)id;
				contactGroupSubscription.update("local_id");
				// Group subscriptions are synced now that their contact_id is the server id;
				// campaign subscriptions are only saved.
				contactGroupSubscription.forwardSync();
			}
			
			// A linked user from the reply is inserted locally with is_linked set, and its id is
			// stored before the final save.
			if (reponseData.ContainsKey("linked_user") && reponseData["linked_user"] != null) {
				var user = reponseData["linked_user"].toEntity<User>();
				user.is_linked = 1;
				user.insert();
				linked_user_id = user.id;
			}
		}
		
		update("local_id");
		
		forwardSyncSuccess();
	}
	
	public Contact[] getReferrals() {
		return Database.queryEntity<Contact>("SELECT * FROM `" + tableName + "` WHERE `referral_id` = " + id);
	}
	
	public Contact getReferrer() {
		if (_referralId == null) return null;
		// FirstOrDefault gives null when the referrer row is missing, whereas the [0] lookups
		// elsewhere throw.
		return Database.queryEntity<Contact>("SELECT * FROM `" + tableName + "` WHERE `id` = " + _referralId).FirstOrDefault();
	}
	
	public HashTag[] getHashTags() {
		// An empty cache triggers a refresh, so a contact with no tags queries the database again
		// on every call.
		if (hash_tags.Count == 0) {
			refreshAllGroupsAndHashTags();
		}
		
		return hash_tags.ToArray();
	}
	
	/// <summary>
	/// Each call fills the lists afresh, and groups are added to the end of hash_tags.
	/// </summary>
	public List<HashTag> refreshAllGroupsAndHashTags() {
		
		hash_tags.Clear();
		groups.Clear();
		var contactGroupSubscriptions = getContactGroupSubscriptions();
		
		foreach (var contactGroupSubscription in contactGroupSubscriptions) {
			var hashTag = contactGroupSubscription.getHashTag();
			
			if (hashTag.is_group == 1) {
				groups.Add(hashTag);
			} else {
				hash_tags.Add(hashTag);
			}
		}
		
		hash_tags.AddRange(groups);
		
		return hash_tags;
	}
	
	public string getHashTagsAsString () {
		string result = string.Empty;
		
		foreach (var hashTag in getHashTags()) {
			// Tags are joined without separators, so "vip" and "lead" give "#vip#lead"; no tags
			// give "Untagged".
			result = result + "#" + hashTag.tag;
		}
		
		return result == string.Empty ? "Untagged" : result.Trim();
	}
	
	public ContactGroupSubscription[] getContactGroupSubscriptions() {
		return Database.queryEntity<ContactGroupSubscription>("SELECT * FROM `contact_group_subscriptions` WHERE `contact_id` = " + id);
	}
	
	public CalendarSubscription[] getCalendarSubscriptions() {
		return Database.queryEntity<CalendarSubscription>("SELECT * FROM `calendar_subscriptions` WHERE `contact_id` = " + id);
	}

	public CalendarEvent[] getCalendarEvents() {
		var result = new List<CalendarEvent>();
		var calendarSubscriptions = getCalendarSubscriptions();
		
		foreach (var calendarSubscription in calendarSubscriptions) {
			// Each subscription's event must exist locally, or [0] throws.
			result.Add(Database.queryEntity<CalendarEvent>("SELECT * FROM `calendar_events` WHERE `id` = " + calendarSubscription.calendar_event_id)[0]);
		}
		
		return result.ToArray();
	}
	
	public CampaignSubscription[] getCampaignSubscriptions() {
		return Database.queryEntity<CampaignSubscription>("SELECT * FROM `campaign_subscriptions` WHERE `contact_id` = " + id);
	}

	/**
	 * Find the local record
	 */
	public override BaseEntity findLocalRecord<T>(string where = null) {
		return base.findLocalRecord<Contact>(where);
	}
}
