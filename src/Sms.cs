/// <summary>
/// Holds an SMS record in the sms table with user, sid, uri, status and price. Lookups search as
/// SMS.
/// </summary>
public class SMS : BaseEntity
{
    public SMS()
    {
        tableName = "sms";
    }

    public int user_id { get; set; }

    public string sid { get; set; }

    public string uri { get; set; }

    public string status { get; set; }

    public float price { get; set; }

    public override BaseEntity findLocalRecord<T>(string where)
    {
        return base.findLocalRecord<SMS>(where);
    }
}
