/*
 * Models conversation messages and the per-user subscriptions that tie users to a conversation,
 * both kept in the local database. Sending a message posts it to the server with any invitee and
 * team ids, and first inserts a local pending subscription for each invitee. The server reply then
 * replaces the local message id, conversation id and pending subscription ids with server ids. A
 * message's subscriptions are cached per message. When the author has no local users row, a
 * placeholder User is created and later filled from the server.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ConversationMessage : BaseEntity
{
    public ConversationMessage()
    {
        tableName = "conversation_messages";
    }
    /// <summary>
    /// Left null until assigned; the getter then hands out a new empty list rather than storing
    /// one.
    /// </summary>
    private System.Collections.Generic.List<int> _invitees;
    private System.Collections.Generic.List<int> _teams;
    public System.Nullable<int> conversation_id { get; set; }
    public System.Nullable<int> user_id { get; set; }
    public System.Nullable<int> contact_id { get; set; }
    public string message { get; set; }
    public System.Nullable<int> timestamp { get; set; }
    public int is_read { get; set; }

    [BaseEntity.NotDatabaseField]
    public System.Collections.Generic.List<ConversationMessage> siblingMessages { get; set; }

    [BaseEntity.NotDatabaseField]
    public System.Collections.Generic.List<int> invitees
    {
        get
        {
            // When nothing has been assigned, each read returns a fresh empty list, so items added
            // to it are not kept; assign a list through the setter instead.
            return _invitees ?? (new List<int>());
        }
        set
        {
            _invitees = value;
        }
    }

    [BaseEntity.NotDatabaseField]
    public System.Collections.Generic.List<int> teams
    {
        get
        {
            return _teams ?? (new List<int>());
        }
        set
        {
            _teams = value;
        }
    }

    private string _prettyTime = null;
    [BaseEntity.NotDatabaseField()]
    public string pretty_time
    {
        get
        {
            // Computed once and cached, so later changes to timestamp or requires_forward_sync, or
            // the day rolling over, do not change the text. timestamp must be set, because .Value
            // on null throws.
            if (_prettyTime != null) return _prettyTime;
            System.DateTime _d = Utilities.getEpoch(this.timestamp.Value);
            // Messages still waiting for forward sync keep the time exactly as Utilities.getEpoch
            // returned it; synced ones are shifted to local time.
            _d = (this.requires_forward_sync == 1) ? _d : _d.ToLocalTime();
            System.DateTime dt = System.DateTime.Parse(_d.ToString());
            // Times from today show as hour and minute with AM/PM ("h:mm tt"); older ones show as
            // abbreviated month and day ("MMM d").
            _prettyTime = (_d.Date == System.DateTime.Today) ? dt.ToString("h:mm tt") : dt.ToString("MMM d");
            return _prettyTime;
        }
    }

    public override ForwardSyncState forwardSync()
    {
        var state = base.forwardSync();
        if (state != ForwardSyncState.OkToSync) return state;
        var form = new WWWForm();
        // A message not yet tied to a conversation sends its own id as the conversation id. The
        // same fallback is used for the subscriptions below and in getConversationSubscriptions.
        form.AddField("conversation_id", (this.conversation_id == null ? this.id.Value : this.conversation_id.Value));
        form.AddField("message", this.message);
        if (this.invitees.Count > 0)
        {
            foreach (int inviteeId in this.invitees)
            {
                // Each invitee adds its own invitees[] field, so invitees 4 and 9 give two
                // invitees[] entries.
                form.AddField("invitees[]", inviteeId);
                // insert a pending subscription so that pending conversations load tidily
                var subscription = new ConversationSubscription { user_id = inviteeId };
                subscription.conversation_id = this.conversation_id == null ? this.id.Value : this.conversation_id.Value;
                subscription.timestamp = this.timestamp;
                subscription.contact_id = this.contact_id;
                // These local subscriptions are what onForwardSync later matches, in order,
                // against the server's new_subscription_ids; a retried send keeps the ones it made.
                if (!selectAll<ConversationSubscription>().Any(s => s.conversation_id == subscription.conversation_id && s.user_id == inviteeId))
                    subscription.insert();
            }
        }
        if (this.teams.Count > 0)
        {
            foreach(int teamId in this.teams)
            {
                form.AddField("teams[]", teamId);
            }
        }
        // The request runs as a coroutine and onForwardSync handles the reply later, so this
        // reports NoSyncNeeded rather than waiting for it.
        StartCoroutine(Router.genericRoute("conversation/send/", form, onForwardSync));
        return ForwardSyncState.NoSyncNeeded;
    }

    public override void onForwardSync(Response response)
    {
        base.onForwardSync(response);
        if (response.responseType == "fail")
        {
            // conversation failure. completely remove the conversation given a certain reason
            if (response.message == "Something bad happened")
            {
                // Only this exact server message removes the local message. Any other failure
                // leaves it stored, and both cases report the server's message through
                // forwardSyncFail.
                this.delete();
            }
            this.forwardSyncFail(response.message);
            return;
        }

        this.requires_forward_sync = 0;

        var dict = response.data;
        // Read before id and conversation_id are overwritten below, because the query keys on the
        // local conversation id (or this message's id) that the pending subscriptions were
        // inserted with. If the array was already cached, the cached one is used.
        var _subscriptions = this.getConversationSubscriptions();
        // The reply's id, conversation_id and timestamp values must be ints, or these casts throw.
        this.id = (int)dict["id"];
        this.conversation_id = (int)dict["conversation_id"];
        this.timestamp = (int)dict["timestamp"];
        if (dict.ContainsKey("new_subscription_ids"))
        {
            // Only the pending local subscriptions (no server id yet) take the server's ids, in
            // the same order.
            var subIds = (int[])dict["new_subscription_ids"];
            var counter = 0;
            foreach (var sub in _subscriptions.Where(s => s.id <= 0))
            {
                sub.conversation_id = this.conversation_id;
                // Example: pending subscriptions with ids -2 and -5 and new_subscription_ids [31,
                // 32] become 31 and 32 in that order, and each also takes the server
                // conversation_id.
                sub.id = subIds[counter];
                sub.update("local_id");
                counter++;
            }
        }
        this.update("local_id");

        this.forwardSyncSuccess();
    }

    private ConversationSubscription[] _conversationSubscriptions;
    /// <summary>
    /// Cached after the first call and never re-queried, so subscriptions inserted later for this
    /// conversation are not seen through this message.
    /// </summary>
    public ConversationSubscription[] getConversationSubscriptions()
    {
        if(this._conversationSubscriptions != null)
        {
            return this._conversationSubscriptions;
        }
        this._conversationSubscriptions = Database.queryEntity<ConversationSubscription>("SELECT * FROM `conversation_subscriptions` WHERE `conversation_id` = " + (this.conversation_id == null ? this.id.Value : this.conversation_id.Value));
        return this._conversationSubscriptions;
    }

    private User _user;
    public User getUser(User.OnUserSkeletonRetrieved handler)
    {
        // Only the placeholder path below sets _user. A user found in the database is returned
        // without caching, so each such call queries again.
        if (this._user != null)
        {
            return this._user;
        }
        
        User[] result = Database.queryEntity<User>("SELECT * FROM `users` WHERE `id` = " + this.user_id);
        // With no local row, a placeholder User with the author's id and a loading name is
        // inserted and returned at once, and the server is asked for the real details. user_id
        // must be non-null here because of .Value.
        if (result.Length < 1)
        {
            var form = new WWWForm();
            this._user = new User { id = this.user_id, full_name = "Loading information...", first_name = string.Empty, last_name = string.Empty, email = string.Empty, phone_number = string.Empty, username = string.Empty, company = string.Empty, is_linked = 1 };
            form.AddField("user_id", this.user_id.Value);
            this._user.insert();
            // User keeps only the first handler registered, so a later caller's handler is ignored
            // while one is set.
            this._user.setUserSkeletonRetrievedHandler(handler);

            StartCoroutine(Router.genericRoute("social/retrieve-user-shell/", form, delegate (Response response)
            {
                // On any reply other than success, the placeholder's name becomes an error text
                // and its local row is deleted. The object already returned still exists in
                // memory.
                if (response.responseType != "success")
                {
                    this._user.full_name = "Error retrieving.";
                    this._user.delete();
                    return;
                }

                User retrievedUser = response.getEntity<User>("linked_user");
                // Copies the server's details and id into the placeholder, saves it and calls the
                // registered handler.
                this._user.triggerUserSkeletonRetrieved(retrievedUser);
            }));
            return this._user;
        }
            
        return result[0];
    }

    public static List<ConversationMessage> getAll()
    {
        return (selectAll<ConversationMessage>()).ToList();
    }
}

public class ConversationSubscription : BaseEntity
{
    public ConversationSubscription()
    {
        tableName = "conversation_subscriptions";
    }
    public System.Nullable<int> conversation_id { get; set; }
    public System.Nullable<int> user_id { get; set; }
    public System.Nullable<int> contact_id { get; set; }
    public System.Nullable<int> timestamp { get; set; }

    /// <summary>
    /// Returns null when no local users row matches user_id.
    /// </summary>
    public User getUser() {
        User[] result = Database.queryEntity<User>("SELECT * FROM `users` WHERE `id` = " + this.user_id);
        if(result.Length == 0) {
            return null;
        }
        return result[0];
    }
}
