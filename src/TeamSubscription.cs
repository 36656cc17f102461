/*
 * Ties a user to a team with a permission level and a verification flag. The member's User is read
 * from users on demand, and each permission level maps to a display name.
 */
using System.Collections.Generic;
using UnityEngine;

public class TeamSubscription : BaseEntity
{
    public enum PermissionLevel
    {
        /// <summary>
        /// Levels start at 1, so a default permission_id of 0 has no entry in permissionNames and
        /// getPermissionName throws KeyNotFoundException for it.
        /// </summary>
        Leader = 1,
        Administrator = 2,
        Coach = 3,
        Member = 4
    }
    public int user_id { get; set; }
    public int team_id { get; set; }
    public PermissionLevel permission_id { get; set; }

    public int is_verified { get; set; }

    [NotDatabaseField]
    private User _user;
    [NotDatabaseField]
    private Dictionary<PermissionLevel, string> permissionNames;

    public TeamSubscription()
    {
        permissionNames = new Dictionary<PermissionLevel, string> {
            {PermissionLevel.Leader, "Leader"},
            {PermissionLevel.Administrator, "Administrator"},
            {PermissionLevel.Coach, "Coach"},
            {PermissionLevel.Member, "Member"}
        };
    }
    
    [NotDatabaseField()]
    public User user
    {
        get
        {
            // Nothing is cached here: each read without an assigned user queries the database
            // again.
            return this._user == null ? this.getUser() : this._user;
        }
        set
        {
            // Assigning a user also marks it linked, so a null value throws.
            this._user = value;
            this._user.is_linked = 1;
        }
    }

    public User getUser()
    {
        User[] result = Database.queryEntity<User>("SELECT * FROM `users` WHERE `id` = " + this.user_id);
        if(result.Length == 0) {
            Debug.Log("No user found?!");
            return null;
        }
        return result[0];
    }

    public string getPermissionName()
    {
        return permissionNames[this.permission_id];
    }
}
