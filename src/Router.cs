/*
 * Runs each server call as a Unity coroutine over WWW and turns the reply into a Response. Update
 * disposes watched requests that show no upload progress within wwwHandshakeTimeout seconds, and
 * the routes read the resulting exception as a handshake timeout. Each route parses the JSON body,
 * saves the session, and passes the result through verify. When the server answers loginRequired,
 * verify signs in again with stored credentials and repeats the request. syncIndex also rebuilds
 * the local database from the full download, and syncForward posts queued entity transactions.
 */
using JsonFx.Json;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class Router : MonoBehaviour {
    internal const string METHOD = "http://";
	private const string REMOTE_DOMAIN = "app-service.example/";
	public const string WEBSERVICE_FLAG = "1";
    public const string REMOTE_LIVE = "app-service.example/";
    public const string REMOTE_DEV = "dev1.app-service.example/";
    
    /// <summary>
    /// Set in Start. The static routes start nested coroutines on it, so that Start must have run
    /// before they are used.
    /// </summary>
    public static Router instance;
    /// <summary>
    /// A handshake timeout in genericRoute clears this flag, and the next other outcome there sets
    /// it again.
    /// </summary>
    public static bool HasActiveInternet = true;
    /// <summary>
    /// Maps each watched request to the seconds it has waited so far.
    /// </summary>
    public static Dictionary<Request, float> outgoingRequests = new Dictionary<Request, float>();
    /// <summary>
    /// Seconds a request may go without upload progress before Update disposes it.
    /// </summary>
    public float wwwHandshakeTimeout;

    void Start() {

		// Keeps this object across scene loads, so the static instance stays valid.
		DontDestroyOnLoad (this);
        instance = this;

    }

    void Update() {

        // The loop removes entries and changes values, so it enumerates a copy of the keys rather
        // than the live dictionary.
        List<Request> requests = new List<Request>(outgoingRequests.Keys);

        foreach (Request request in requests) {

            float elapsedTime = outgoingRequests[request];

            // Any upload progress ends the watch. Example: with a timeout of 10 at 50 frames a
            // second, a request still at zero progress is disposed after about 500 frames.
            if (request.www.uploadProgress > 0) {

                outgoingRequests.Remove(request);

            } else if (elapsedTime >= wwwHandshakeTimeout) {

                request.www.Dispose();
                outgoingRequests.Remove(request);

            } else {

                outgoingRequests[request] += Time.deltaTime;

            }

        }

    }
	
    public static IEnumerator genericRoute(string route, Action<Response> callback = null) {

        yield return instance.StartCoroutine(genericRoute(route, null, callback));

    }

    /// <summary>
    /// Sends the route with an optional form, resolves the reply step by step, and hands the final
    /// Response to callback. Exceptions from callback are logged under ShowDebug and are not
    /// rethrown.
    /// </summary>
    public static IEnumerator genericRoute(string route, WWWForm form, Action<Response> callback = null) {

        Request request = Request.initialize(route, form);
        Response response = null;

        yield return request.www;

        try {

            // A transport error or an empty body becomes a Response carrying only the error text,
            // which is null for a blank body with no error.
            if ((request.www.error != null) || (string.IsNullOrEmpty(request.www.text))) {

                request.response = response = new Response() { message = request.www.error };

                if (ScratchBehaviour.ShowDebug) {
                    Debug.LogError("Response: " + request.requestId + " => " + (request.www.error ?? request.www.text ?? "Unexplained blank response from server..."));
                }

            }

        }
        catch (NullReferenceException e) {

            // A WWW that Update disposed throws here. Only a message mentioning dispose counts as
            // a timeout; any other NullReferenceException leaves response null, so the body is
            // parsed below.
            if (e.Message.ToLower().Contains("dispose")) {

                // handshake timeout triggered...not really a null reference exception
                request.response = response = new Response() { message = "handshakeTimeout" };
                HasActiveInternet = false;

                if (ScratchBehaviour.ShowDebug) {
                    Debug.LogWarning("Response: " + request.requestId + " => Handshake timeout. Check Internet Connection/Local Routes");
                }

            }

        }

        if (response == null) {

            if (ScratchBehaviour.ShowDebug) {
                Debug.Log(request.www.text);
            }
            // Reached only when no error was recorded, so the body is expected to be JSON. A
            // malformed body reads as a failure, as a blank one does.
            try {
                request.response = response = JsonReader.Deserialize<Response>(request.www.text);
            }
            catch (Exception e) {
                Debug.LogError(e);
                request.response = response = new Response();
            }

        }

        if (ScratchBehaviour.ShowDebug) {
            Debug.Log("Internet shows as active");
        }

        // A handshake timeout above leaves the flag false; any other outcome sets it true again.
        Router.HasActiveInternet = response.message != Response.MESSAGE_HANDSHAKE_TIMEOUT;
        Request.SaveSession(request);
        // verify calls back only for loginRequired, so response is replaced only then, and it may
        // become null if signing in again failed.
        yield return instance.StartCoroutine(verify(request, response, aResponse => response = aResponse));

        if (callback != null) {

            try {

                callback(response);

            }
            catch (ArgumentNullException e) {

                if (ScratchBehaviour.ShowDebug) {

                    Debug.LogException(e);
                }
            }
            catch (UnityException e) {

                if (ScratchBehaviour.ShowDebug) {

                    Debug.LogException(e);
                }

            }
            catch (Exception e) {

                if (ScratchBehaviour.ShowDebug) {
                    Debug.LogWarning("Response : " + request.requestId + " => Could not invoke declared callback (possibly the listening panel was destroyed) {" + e.Message + "}");
                    Debug.LogException(e);
                }

            }

        }        

    }

    /// <summary>
    /// Acts only on a loginRequired message: it authenticates with the stored username and password
    /// and yields the logout route on invalidLogin. On a success reply it repeats the original
    /// request with the same URL, form and hashtable. callback receives the repeated request's
    /// Response, or null when authentication did not succeed.
    /// </summary>
    private static IEnumerator verify(Request request, Response response, Action<Response> callback) {

        if (response.message == "loginRequired") {

            Response authResponse = null;
            Response newResponse = null;

	        WWWForm form = new WWWForm();
	        form.AddField("identity", UserLogin.getLastUsername());
	        form.AddField("credential", UserLogin.getLastPassword());

            yield return instance.StartCoroutine(userAuthenticate(form, aResponse => authResponse = aResponse));

            if (authResponse.message == "invalidLogin") {

                // login IS required, but the username/password is incorrect.
                // redirect this user back to the login page.
                yield return userLogout();
                
            }
            
            if (authResponse.responseType == "success") {

                Request newRequest = Request.initialize(request.url, request.formData, request.hashtable);

                yield return newRequest.www;

                newRequest.getResponse(out newResponse);

                yield return newResponse;
            }

            callback(newResponse);

        }

    }

    /// <summary>
    /// Posts the given sign-in form and passes the parsed reply through verify before handing it to
    /// callback, which may be null.
    /// </summary>
    public static IEnumerator userAuthenticate(WWWForm form, Action<Response> callback) {

        Request request = Request.initialize("user/authenticate/", form);

        yield return request.www;

        Response response;
        request.getResponse(out response);

        yield return response;

        yield return instance.StartCoroutine(verify(request, response, aResponse => response = aResponse));

        if (callback != null) {

            callback(response);
            
        }

    }

    /// <summary>
    /// Sends a logout request and waits for it; the reply is not read.
    /// </summary>
    public static IEnumerator userLogout() {

        Request request = Request.initialize("user/logout/", null);

        yield return request.www;

    }
    
    /// <summary>
    /// Returns the verified sync index without touching the local database; callback must not be
    /// null.
    /// </summary>
    public static IEnumerator syncIndex(Action<Response> callback) {

        Request request = Request.initialize("sync/", null);

        yield return request.www;

        Response response;
        request.getResponse(out response);

        yield return response;

        yield return instance.StartCoroutine(verify(request, response, aResponse => response = aResponse));

        callback(response);

    }

    /// <summary>
    /// Full download. Each failure reports a localized message through callback and ends the
    /// coroutine, while callback(null) marks success. updateCallback receives a label after each
    /// entity group is stored.
    /// </summary>
    public static IEnumerator syncIndex(Action<string> callback, Action<string> updateCallback) {

        Request request = Request.initialize("sync/", null);
        Response response = null;

        yield return request.www;

        try {

            if ((request.www.error != null) || (string.IsNullOrEmpty(request.www.text))) {

                request.response = response = new Response() { message = request.www.error };
                Debug.LogError("Response: " + request.requestId + " => " + (request.www.error ?? request.www.text ?? "Unexplained blank response from server..."));
            }

        }
        catch (NullReferenceException e) {

            if (e.Message.ToLower().Contains("dispose")) {

                // handshake timeout triggered...not really a null reference exception
                request.response = response = new Response() { message = "handshakeTimeout" };
                Debug.LogWarning("Response: " + request.requestId + " => Handshake timeout.");

            }

        }         
 
        if (response == null) {

            try {
                request.response = response = JsonReader.Deserialize<Response>(request.www.text);
            }
            catch (Exception e) {
                Debug.LogError(e);
                // Here unparsable JSON ends the sync with the connection error instead of becoming
                // an empty Response.
                callback(Language.getString("Error.CantConnectToServer"));

                yield break;
            }

        }
        
        Request.SaveSession(request);
        yield return instance.StartCoroutine(verify(request, response, aResponse => response = aResponse));

        // verify hands back null when signing in again with the stored credentials failed.
        if (response == null || response.message == "invalidLogin") {

            if (ScratchBehaviour.ShowDebug) {
                Debug.LogWarning("There seems to be a problem with the username/password");
            }

            callback(Language.getString("Error.AccountProblem") + " " + Language.getString("_Global.SupportEmail"));
            yield break;
        }
        
        // A past-due account stops before the schema script runs, so this coroutine leaves the
        // local database as it was.
        if (response.billingIsPastDue) {

            callback(Language.getString("Error.BillingPastDue"));
            yield break;
        }
        
        int affectedRows = 0;
        // The schema script runs before any insert; yielding its int result only pauses the
        // coroutine for a frame.
        yield return Database.execute(Database.sqlSchema, null);

        // syncKeysCount records how many entries response.data holds.
        if (response.data != null) {
            SyncIndex.syncKeysCount = response.data.Count;
        } else {

            if (ScratchBehaviour.ShowDebug) {
                Debug.LogWarning("Sync exception: NULL response.data");
            }


            callback(Language.getString("Error.AccountProblem") + " " + Language.getString("_Global.SupportEmail"));
            yield break;


        }

        // Clearing the cached counters makes each type's next insert read MAX(local_id) from the
        // tables again.
        BaseEntity.nextIds.Clear();

        // Each group is read from its own key in response.data.
        User user = response.getEntity<User>("users");
        Company company = response.getEntity<Company>("companies");
        HashTag[] hashTags = response.getEntity<HashTag[]>("hash_tags");
        ContactGroupSubscription[] contactGroups = response.getEntity<ContactGroupSubscription[]>("contact_group_subscriptions");
        Contact[] contacts = response.getEntity<Contact[]>("contacts");
        CalendarEvent[] calendarEvents = response.getEntity<CalendarEvent[]>("calendar_events");
        CalendarSubscription[] calendarSubscriptions = response.getEntity<CalendarSubscription[]>("calendar_subscriptions");
        Campaign[] campaigns = response.getEntity<Campaign[]>("campaign");
        CampaignDrip[] campaignDrips = response.getEntity<CampaignDrip[]>("campaign_drips");
        CampaignSubscription[] campaignSubscriptions = response.getEntity<CampaignSubscription[]>("campaign_subscriptions");
        GroupCampaignSubscription[] groupCampaignSubscriptions = response.getEntity<GroupCampaignSubscription[]>("group_campaign_subscriptions");
        User[] linkedUsers = response.getEntity<User[]>("linked_users");
        ConversationMessage[] conversationMessages = response.getEntity < ConversationMessage[]>("conversation_messages");

        // Each step adds its result to affectedRows, reports a label and waits for the end of the
        // frame before the next step. The calendar subscription and conversation steps do not
        // wait.
        affectedRows += company.insert();
        updateCallback("Companies");
        yield return new WaitForEndOfFrame();

        affectedRows += user.insert();
        updateCallback("User");
        yield return new WaitForEndOfFrame();

        affectedRows += hashTags.insert();
        updateCallback("Hash Tags");
        yield return new WaitForEndOfFrame();

        affectedRows += contactGroups.insert();
        updateCallback("Contact Groups");
        yield return new WaitForEndOfFrame();

        affectedRows += contacts.insert();
        updateCallback("Contacts");
        yield return new WaitForEndOfFrame();

        affectedRows += calendarEvents.insert();
        updateCallback("Calendar Events");
        yield return new WaitForEndOfFrame();

        affectedRows += campaigns.insert();
        updateCallback("Campaigns");
        yield return new WaitForEndOfFrame();

        affectedRows += campaignDrips.insert();
        updateCallback("Campaign Drips");
        yield return new WaitForEndOfFrame();

        affectedRows += campaignSubscriptions.insert();
        updateCallback("Campaign Subscriptions");
        yield return new WaitForEndOfFrame();

        affectedRows += groupCampaignSubscriptions.insert();
        updateCallback("Group Campaign Subscriptions");
        yield return new WaitForEndOfFrame();

        affectedRows += calendarSubscriptions.insert();
        updateCallback("Calendar Subscriptions");

        affectedRows += conversationMessages.insert();
        updateCallback("Conversations");

        // The signed-in user was inserted above, so its entry is skipped. Every other linked user
        // is flagged is_linked and synced, which inserts it when no local row has its id.
        foreach (User linkedUser in linkedUsers) {

            if (linkedUser.id == user.id)
                continue;

            linkedUser.is_linked = 1;
            affectedRows += linkedUser.sync();

        }

        updateCallback("Linked Users");

        // Null marks a finished sync; affectedRows is not passed on.
        callback(null);

    }

    /// <summary>
    /// Posts the form to the sign-in route, runs verify, then calls callback without passing any
    /// result.
    /// </summary>
    public static IEnumerator scratchpad(WWWForm form, Action callback) {

        Request request = Request.initialize("user/authenticate/", form);

        yield return request.www;

        Response response;
        request.getResponse(out response);

        yield return response;

        yield return instance.StartCoroutine(verify(request, response, aResponse => response = aResponse));

        callback();

    }

    /// <summary>
    /// Posts the transaction list as JSON in one form field and resolves the reply like
    /// genericRoute, without touching HasActiveInternet. callback gets the verified Response, which
    /// is null after a failed re-sign-in, together with the same list, so replies can be matched by
    /// transaction_id.
    /// </summary>
    public static IEnumerator syncForward(List<SyncTransaction> transactions, Action<Response, List<SyncTransaction>> callback) {

        WWWForm form = new WWWForm();
        form.AddField("transactions", JsonWriter.Serialize(transactions));

        Request request = Request.initialize("sync/forward/", form);
        Response response = null;

        yield return request.www;

        try {

            if ((request.www.error != null) || (string.IsNullOrEmpty(request.www.text))) {

                request.response = response = new Response() { message = request.www.error };
                Debug.LogError("Response: " + request.requestId + " => " + (request.www.error ?? request.www.text ?? "Unexplained blank response from server..."));
            }

        }
        catch (NullReferenceException e) {

            if (e.Message.ToLower().Contains("dispose")) {

                // handshake timeout triggered...not really a null reference exception
                request.response = response = new Response() { message = "handshakeTimeout" };
                Debug.LogWarning("Response: " + request.requestId + " => Handshake timeout.");

            }

        }         
 
        if (response == null) {
            try {
                request.response = response = JsonReader.Deserialize<Response>(request.www.text);
            }
            catch (Exception e) {
                Debug.LogError(e);
                // A body that is not valid JSON becomes an empty Response.
                request.response = response = new Response();
            }
        }

        Request.SaveSession(request);
        yield return instance.StartCoroutine(verify(request, response, aResponse => response = aResponse));

        callback(response, transactions);

    }
}
