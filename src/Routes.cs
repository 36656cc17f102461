/*
 * Relative route strings grouped by area, most ending in a slash so an id or parameter can follow.
 * USER_REGISTER ends in a fixed segment, the internal messaging routes have no trailing slash, and
 * XDEBUG is a query string rather than a path.
 */
using UnityEngine;

public static class Routes
{
    public const string BILLING = "billing/";

    public const string CRM_PEOPLE = "crm/people/";
    public const string CRM_PEOPLE_DETAILS = "crm/people/details/";
    public const string CRM_EDIT_RECRUIT = "crm/edit-recruit/";
    public const string CRM_RECRUIT = "crm/recruit/";
    public const string CRM_JQUERY_UPDATE_CAMPAIGN_SUBSCRIPTION = "crm/jquery-update-campaign-subscription/";

    public const string COACH = "coach/";

    public const string USER = "user/";
    /// <summary>
    /// Unlike the others, ends with a fixed trailing segment instead of a slash.
    /// </summary>
    public const string USER_REGISTER = "user/register/1";
    public const string USER_LOGOUT = "user/logout/";
    public const string USER_AUTHENTICATE = "user/authenticate/";
    public const string USER_CHANGE_EMAIL = "user/change-email/";
    public const string USER_CHANGE_PASSWORD = "user/change-password/";

    /// <summary>
    /// The base SOCIAL route points at the leaderboard, not at the bare "social/" prefix.
    /// </summary>
    public const string SOCIAL = "social/leaderboard/";
    public const string SOCIAL_FOLLOWING = "social/following/";
    public const string SOCIAL_FOLLOWERS = "social/followers/";
    public const string SOCIAL_FOLLOW = "social/follow/";
    public const string SOCIAL_UNFOLLOW = "social/unfollow/";
    public const string SOCIAL_RETRIEVE_USER_SHELL = "social/retrieve-user-shell/";

    public const string CAMPAIGN = "campaign/";
    public const string CAMPAIGN_CREATE = "campaign/create/";
    public const string CAMPAIGN_EDIT = "campaign/edit/";
    public const string CAMPAIGN_UPDATE_CAMPAIGN_DRIP = "campaign/jquery-update-campaign-drip/";

    public const string CALENDAR = "calendar/";
    public const string CALENDAR_NEW = "calendar/new/";
    public const string CALENDAR_EDIT = "calendar/edit/";

    public const string STATS = "stats/";

    public const string SETTINGS = "settings/";
    public const string SETTINGS_LEGAL = "settings/legal/";
    public const string SETTINGS_CHANGE_IMAGE = "settings/change-image/";
    public const string SETTINGS_CHANGE_PERSONAL_INFORMATION = "settings/change-personal-information/";

    public const string SUPPORT = "support/";
    public const string SUPPORT_FORGOT_PASSWORD = "support/forgot-password/";

    public const string FULL_SYNC = "sync/";
    public const string SYNC_FORWARD = "sync/forward/";
    public const string SYNC_VERIFY_AUTH_TOKEN = "sync/verify-auth-token/";

    /// <summary>
    /// No trailing slash, so appending a segment directly would join it to the last word.
    /// </summary>
    public const string INTERNAL_MESSAGING_GET_UNRETRIEVED = "internal-messaging/get-unretrieved";
    public const string INTERNAL_MESSAGING_MARK_READ = "internal-messaging/mark-read";

    public const string CONVERSATION_SEND = "conversation/send/";
    public const string CONVERSATION_UNSUBSCRIBE = "conversation/unsubscribe/";
    public const string CONVERSATION_RETRIEVE_NEW = "conversation/retrieve-new/";

    public const string PUSH_NOTIFICATION_REGISTER_DEVICE = "push-notification/register-device/";

    public const string TEAM = "team/";
    public const string TEAM_CREATE = "team/create/";
    public const string TEAM_EDIT = "team/edit/";
    public const string TEAM_DELETE = "team/delete/";
    public const string TEAM_VIEW = "team/view/";
    public const string TEAM_INVITE = "team/invite/";
    public const string TEAM_RESPOND_TO_INVITE = "team/respond-to-invite/";
    public const string TEAM_CHANGE_SUBSCRIPTION_PERMISSION = "team/change-subscription-permission/";
    public const string TEAM_REMOVE_SUBSCRIPTION = "team/remove-subscription/";

    /// <summary>
    /// Starts with "?", so appending it after a route forms a query string.
    /// </summary>
    public const string XDEBUG = "?XDEBUG_SESSION_START=ECLIPSE_DBGP&KEY=UNITY_APPLICATION";
}
