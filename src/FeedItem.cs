/// <summary>
/// Stores a feed entry in the feed_items table. Its record lookup ignores the requested type and
/// always searches as FeedItem.
/// </summary>
public class FeedItem : BaseEntity
{
    public FeedItem()
    {
        tableName = "feed_items";
    }

    public int user_id { get; set; }
    public int time_stamp { get; set; }
    public string title { get; set; }
    public string description { get; set; }
    public string visibility { get; set; }

    public override BaseEntity findLocalRecord<T>(string where)
    {
        // Ignores the given type, always searching as FeedItem.
        return base.findLocalRecord<FeedItem>(where);
    }
}
