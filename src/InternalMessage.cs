/*
 * Represents a direct message between two users, stored in internal_messages. Forward sync queues
 * insert or update transactions, and the server reply assigns the id on first insert and saves the
 * row. markRead posts to the server and sends its reply through the same onForwardSync, so read
 * state and sync flags are handled in one place.
 */
using UnityEngine;

public class InternalMessage : BaseEntity
{
    public InternalMessage()
    {
        tableName = "internal_messages";
    }

    public int is_retrieved { get; set; }
    public int is_read { get; set; }
    public int from_user_id { get; set; }
    public int to_user_id { get; set; }

    public string subject { get; set; }
    public string message { get; set; }
    public int timestamp { get; set; }

    [NotDatabaseField]
    public InternalMessage [] siblingMessages { get; set; }

    [NotDatabaseField]
    public int endpoint
    {
        get
        {
            // Gives the other participant. Example: with current user 5, a message from 9 to 5
            // gives 9, and one from 5 to 9 also gives 9.
            return User.currentUserId == this.to_user_id ? this.from_user_id : this.to_user_id;
        }
    }

    public override BaseEntity findLocalRecord<T>(string where)
    {
        return base.findLocalRecord<InternalMessage>(where);
    }

    public override ForwardSyncState forwardSync()
    {
        var state = base.forwardSync();
        if (state != ForwardSyncState.OkToSync) return state;

        var syncAction = "update";
        if (this.id == null || this.id <= 0)
        {
            syncAction = "insert";
        }
        SynctransactionHopper.add(new SyncTransaction("InternalMessage", syncAction, this));
        return ForwardSyncState.NoSyncNeeded;
    }

    public override void onForwardSync(Response response)
    {
        base.onForwardSync(response);
        if (response.responseType == "fail")
        {
            this.forwardSyncFail();
            return;
        }

        this.requires_forward_sync = 0;
        // Only a row without a server id takes the id from the reply; updates keep their id.
        if (this.id == null || this.id <= 0)
        {
            this.id = (int)response.data["id"];
        }

        this.update("local_id");
        this.forwardSyncSuccess();
    }

    public User getUser()
    {
        // Looks up the other participant through endpoint, returning null if there is no local
        // row.
        User[] result = Database.queryEntity<User>("SELECT * FROM `users` WHERE `id` = " + this.endpoint);
        if (result.Length < 1)
        {
            return null;
        }
        return result[0];
    }

    public void markRead(System.Action<Response> callback = null)
    {
        // Flagged before the request so the row stays marked for sync until the reply.
        // onForwardSync clears the flag only when the reply is not a failure.
        this.requires_forward_sync = 1;
        var form = new WWWForm();
        form.AddField("internal_message_id", this.id.Value);
        // id.Value requires an id. is_read is set only on success, before onForwardSync saves the
        // row, and the callback runs afterwards whatever the outcome.
        StartCoroutine(Router.genericRoute("internal-messaging/mark-read", form, delegate (Response response)
       {
           if (response.responseType == "success")
           {
               this.is_read = 1;
           }
           this.onForwardSync(response);
           if (callback != null) callback(response);
       }));
    }

    public static InternalMessage[] getUnreadMessages()
    {
        // Reads only locally stored rows whose is_read is 0.
        return Database.queryEntity<InternalMessage>("SELECT * FROM `internal_messages` WHERE `is_read` = 0");
    }

    public static InternalMessage[] getAll()
    {
        // Sorted by timestamp, oldest first.
        return Database.queryEntity<InternalMessage>("SELECT * FROM `internal_messages` ORDER BY `timestamp`");
    }
}
