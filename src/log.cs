/// <summary>
/// Stores a log row in the logs table with a user id, event text, IP and stamp. Lookups search as
/// Log.
/// </summary>
public class Log : BaseEntity
{
    public Log()
    {
        tableName = "logs";
    }

    public int user_id = 0;

    public string eventString { get; set; }

    public string ip { get; set; }

    public int stamp { get; set; }

    public override BaseEntity findLocalRecord<T>(string where)
    {
        return base.findLocalRecord<Log>(where);
    }
}
