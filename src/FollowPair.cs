/// <summary>
/// Maps a follower and followee id pair to the follow_pair table, and record lookups are done as
/// FollowPair.
/// </summary>
public class FollowPair : BaseEntity
{
    public FollowPair()
    {
        tableName = "follow_pair";
    }

    public int follower_id { get; set; }
    public int followee_id { get; set; }

    public override BaseEntity findLocalRecord<T>(string where)
    {
        return base.findLocalRecord<FollowPair>(where);
    }
}
