/*
 * Models a team in the teams table whose owner is resolved as a cached leader User.
 * respondToInvite stores the answer, stores the team locally and links its leader on acceptance,
 * and reports the answer to the server.
 */
using UnityEngine;

public class Team : BaseEntity
{
    public Team()
    {
        tableName = "teams";
    }

    public string name { get; set; }

    public int owner_id { get; set; }

    private User _leaderObject;

    [NotDatabaseField()]
    public User leader_object
    {
        // A null result from getLeader is not kept, so reads go on querying until a leader row
        // exists.
        get
        {
            // Loaded from the database on the first read and kept, so every read gives the same User.
            return this._leaderObject == null ? (this._leaderObject = this.getLeader()) : this._leaderObject;
        }
        set
        {
            this._leaderObject = value;
        }
    }
    
    public int is_verified { get; set; }

    public int subscription_id { get; set; }

    [NotDatabaseField()]
    public int subscription_count { get; set; }

    public override string getGenericLabel()
    {
        return this.name;
    }

    public void respondToInvite (int value)
    {
        this.is_verified = value;
        // Only 1 counts as acceptance: the team row is inserted and its leader is linked and
        // synced. Any other value only sends the answer.
        if (value == 1)
        {
            this.insert();
            this.leader_object.is_linked = 1;
            this.leader_object.sync();
        }
        var form = new WWWForm();
        form.AddField("subscription_id", this.subscription_id);
        form.AddField("is_accepted", value);
        // Sent for every value, without a callback.
        StartCoroutine(Router.genericRoute("team/respond-to-invite/", form));
    }

    public User getLeader()
    {
        User[] result = Database.queryEntity<User>("SELECT * FROM `users` WHERE `id` = " + this.owner_id);
        if(result.Length == 0) {
            Debug.Log("No user found?!");
            return null;
        }
        return result[0];
    }
}
