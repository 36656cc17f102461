/*
 * Models a user row with profile fields, a locale that defaults to en_US, and in-memory points and
 * following state. A placeholder user is filled in later through triggerUserSkeletonRetrieved,
 * which copies server details, saves the row and notifies one registered handler. The static
 * currentUser and currentUserId give the signed-in user from the database, with its id cached.
 */
using System.Linq;

public class User : BaseEntity
{
    public User()
    {
        tableName = "users";
    }

    public string username { get; set; }

    public string email { get; set; }

    public string display_name { get; set; }

    protected string password { get; set; }

    public int state { get; set; }

    public string company { get; set; }

    public string full_name { get; set; }

    public string first_name { get; set; }

    public string last_name { get; set; }

    public string phone_number { get; set; }

    public string facebook { get; set; }

    public string linkedin { get; set; }

    public string twitter { get; set; }

    protected string password_reset_code { get; set; }

    protected string verification_code { get; set; }

    protected string pay_pal_email { get; set; }

    public string title { get; set; }

    public string time_zone { get; set; }

    public string avatar_location { get; set; }

    public string website_url { get; set; }

    public int registration_stamp { get; set; }

    public float sms_bucket { get; set; }

    public float sms_tokens { get; set; }

    public int is_beta { get; set; }

    public int is_archived { get; set; }

    public int is_linked { get; set; }

    private string _locale = "en_US";
    public string locale
    {
        get
        {
            return _locale;
        }
        set
        {
            _locale = value;
        }
    }

    [NotDatabaseField]
    public string displayName
    {
        get
        {
            return this.display_name;
        }
        set
        {
            this.display_name = value;
        }
    }

    [NotDatabaseField]
    public int pointsToday { get; set; }

    [NotDatabaseField]
    public int pointsThisWeek { get; set; }

    [NotDatabaseField]
    public int pointsYesterday { get; set; }

    [NotDatabaseField]
    public int pointsLastWeek { get; set; }

    private bool _isFollowing = false;
    [NotDatabaseField]
    public bool isFollowing
    {
        get
        {
            return this._isFollowing;
        }
        set
        {
            this._isFollowing = value;
        }
    }

    // Delegates
    public delegate void OnUserSkeletonRetrieved(User retrievedUser);
    public event OnUserSkeletonRetrieved onUserSkeletonRetrieved;

    // Payload-Passing User Skeleton Retrived Callback Functions
    public void setUserSkeletonRetrievedHandler(OnUserSkeletonRetrieved handler)
    {
        // Only the first handler is kept; later calls return without adding while one is
        // registered.
        if(this.onUserSkeletonRetrieved != null)
        {
            return;
        }
        this.onUserSkeletonRetrieved += handler;
    }

    public void triggerUserSkeletonRetrieved(User retrievedUser)
    {
        // A null user leaves this one unchanged and raises no event.
        if(retrievedUser == null)
        {
            return;
        }
        this.full_name = retrievedUser.full_name;
        this.first_name = retrievedUser.first_name;
        this.last_name = retrievedUser.last_name;
        this.email = retrievedUser.email;
        this.phone_number = retrievedUser.phone_number;
        this.username = retrievedUser.username;
        // The id is copied too, so after saving, this object carries the server user's id.
        this.id = retrievedUser.id;
        this.update("local_id");

        if (this.onUserSkeletonRetrieved != null)
        {
            this.onUserSkeletonRetrieved(retrievedUser);
        }
    }

    [NotDatabaseField()]
    static int _currentUserId = -1;
    
    [NotDatabaseField]
    public static User currentUser
    {
        get
        {
            // Queries on every read and refreshes the cached id, so currentUserId follows the
            // latest user read here.
            User results = Database.getCurrentUser();
            if (results == null)
            {
                return null;
            }
            _currentUserId = results.id.Value;
            return results;
        }
    }

    [NotDatabaseField]
    public static int currentUserId
    {
        get
        {
            // Queries only while the cache is -1. With no current user it returns -1 and leaves
            // the cache unset, so the next read tries again.
            if (_currentUserId == -1)
            {
                var user = User.currentUser; // loads it from the DB
                if (user == null) return -1;
                _currentUserId = User.currentUser.id.Value;
            }
            return _currentUserId;
        }
    }

    /// <summary>
    /// where defaults to null here; lookups always search as User.
    /// </summary>
    public override BaseEntity findLocalRecord<T>(string where = null)
    {
        return base.findLocalRecord<User>(where);
    }
}
