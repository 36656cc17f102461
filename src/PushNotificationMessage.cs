/// <summary>
/// Extends ConversationMessage with one- and two-letter properties that read and write id,
/// conversation_id, user_id, contact_id, message and timestamp; all of them are marked
/// NotDatabaseField. Except for c and m, each getter reads .Value, so it throws
/// InvalidOperationException when the underlying nullable value is null.
/// </summary>
public class PushNotificationMessage : ConversationMessage
{
    [NotDatabaseField]
    public int i
    {
        get
        {
            return this.id.Value;
        }
        set
        {
            this.id = value;
        }
    }

    [NotDatabaseField]
    public int ci
    {
        get
        {
            return this.conversation_id.Value;
        }
        set
        {
            this.conversation_id = value;
        }
    }

    [NotDatabaseField]
    public int u
    {
        get
        {
            return this.user_id.Value;
        }
        set
        {
            this.user_id = value;
        }
    }

    [NotDatabaseField]
    public int? c
    {
        get
        {
            return this.contact_id;
        }
        set
        {
            this.contact_id = value;
        }
    }

    [NotDatabaseField]
    public string m
    {
        get
        {
            return this.message;
        }
        set
        {
            this.message = value;
        }
    }

    [NotDatabaseField]
    public int t
    {
        get
        {
            return this.timestamp.Value;
        }
        set
        {
            this.timestamp = value;
        }
    }
}
