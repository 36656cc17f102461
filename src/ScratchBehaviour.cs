using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using JsonFx.Json;
using iGUI;

public abstract class ScratchBehaviour : MonoBehaviour
{
	public static bool ShowDebug = true;

	public string title = "PAGE";
	public iGUIRoot root = null;
	protected iGUIButton searchButton = null;

	/// <summary>
	///  The current Scratch behaviour object.
	/// </summary>
	public static ScratchBehaviour scratchInstance = null;

	/// <summary>
	///  The index of the HELP panel to load (if set in Editor).
	/// </summary>
	public int helpFileIndex = -1;

	protected TouchScreenKeyboard kb = null;
	protected string currentSearchText = string.Empty;

	protected bool requiresBackConfirmation = false;

	/// <summary>
	/// This throws while no ScratchBehaviour has started, because scratchInstance is still null.
	/// </summary>
	public static bool RequiresBackConfirmation { get { return scratchInstance.requiresBackConfirmation; }}
	
	/// <summary>
	///  OnSearchEvent delegate.
	/// </summary>
	protected delegate void OnSearchEvent( string text );

	/// <summary>
	///  Raised when the user types in the search field.
	/// </summary>
	protected event OnSearchEvent onSearchEvent = null;
	
	/// <summary>
	///  The _extra_ arguments (besides the Campaign ) that should be passed
	///  to the Begin method.  Make sure any thing you assign this doesn't
	///  destroy itself BEFORE this object Start method clears it.
	/// </summary>
	public static object args = null;
	
	public void Start()
	{
		if( helpFileIndex > -1 )
			HelpIndex.helpPanelIndex = helpFileIndex;
		
		root = GameObject.Find( "Root Layout" ).GetComponent<iGUIRoot>();
		searchButton = Root.instance.btnSearch;

		scratchInstance = this;

		Root.changePanelButtonState( Root.PanelButtonState.Default, Root.PanelAction.None );
		
		// Make sure a button and a Callback exists for it before trying to use it.
		if( searchButton != null )
			searchButton.clickCallback = initSearch;
		
		// Begin runs before sync propagation and the message fetch, so the page is built before
		// any server data arrives.
		Begin( args );
		SynctransactionHopper.propagate();
		retrieveNewMessages();
	}
	
	public abstract void Begin( object args );

	private void OnApplicationPause( bool isPaused )
	{
		if( !isPaused ) // Got Unpaused!
		{
			if( ShowDebug )
				Debug.Log( "ScratchBehaviour => Unpausing..." );

			retrieveNewMessages();
		}
	}
	
	protected virtual void retrieveNewMessages()
	{
		WWWForm form = new WWWForm();

		object scalar = Database.executeScalar( "SELECT MAX(`id`) FROM `conversation_messages`" );
		// MAX over an empty table yields DBNull, which maps to 0 so the server returns every
		// message.
		int highest_message_id = ( scalar == DBNull.Value ) ? 0 : Convert.ToInt32( scalar );

		IEnumerable<int?> knownSubscriberIds = BaseEntity.selectAll<User>().Select( x => x.id );
		IEnumerable<int?> knownConversationSubscriberIds = BaseEntity.selectAll<ConversationSubscription>().Select( x => x.id );

		form.AddField( "highest_id", highest_message_id );
		
		// id.Value throws if any stored User or ConversationSubscription has a null id.
		foreach( int? id in knownSubscriberIds )
			form.AddField( "known_subscribers[]", id.Value );

		foreach( int? id in knownConversationSubscriberIds )
			form.AddField( "known_sub_ids[]", id.Value );

		StartCoroutine( Router.genericRoute( "conversation/retrieve-new/", form, onRetrieveNewMessagesResponse ) );
	}

	public void onPushPayload( string payload )
	{
		if( payload == null )
			return;

		var push = JsonReader.Deserialize<Dictionary<string, object>>( payload );
		// The push JSON holds a string field "u", which is itself JSON and carries a "custom"
		// object. The message sits under "m" inside that object.
		var apsPayload = JsonReader.Deserialize<Dictionary<string, object>>( push[ "u" ].ToString() );
		var customPayload = apsPayload[ "custom" ].toEntity<Dictionary<string, object>>();

		if( customPayload.ContainsKey( "m" ) )
		{
			var message = customPayload[ "m" ].toEntity<PushNotificationMessage>();
			var payloadMessages = new PushNotificationMessage[1] { message };

			onRetrieveNewMessages( payloadMessages );
		}
	}

	private void onRetrieveNewMessagesResponse( Response response )
	{
		if( response == null || response.responseType != "success" )
			return;

		// Users and subscriptions are synced before the messages are inserted, so the messages can
		// refer to rows that already exist.
		response.getEntity<User[]>( "linked_users" ).sync();
		response.getEntity<ConversationSubscription[]>( "conversation_subscriptions" ).sync();
		onRetrieveNewMessages( response.getEntity<ConversationMessage[]>( "conversation_messages" ) );
	}

	/// <summary>
	///  Virtual and overridable method for handling NEW ConversationMessages.
	/// </summary>
	/// <returns>A valid ConversationMessage array with the New Messages.</returns>
	/// <param name="newMessages">The messages retrieved from the server.</param>
	protected virtual ConversationMessage[] onRetrieveNewMessages( ConversationMessage[] newMessages )
	{
		if( newMessages == null || newMessages.Length == 0 )
			return new ConversationMessage[0];

		bool receivedNewMessages = false;

		foreach( ConversationMessage message in newMessages )
		{
			// The user's own messages are skipped unless they are reply notices. This stops them
			// from re-inserting and triggering a vibration.
			if( message.user_id == User.currentUserId && !message.message.StartsWith( "Reply received from " ) )
				continue;

			// A nonzero insert result counts as a new message. One vibration covers the whole
			// batch.
			if( message.insert() != 0 )
				receivedNewMessages = true;
		}

		if( receivedNewMessages )
			Handheld.Vibrate();

		// The whole input is returned, including messages that were skipped.
		return newMessages;
	}
	
	public static void refresh()
	{
		scratchInstance.root.refreshRect();
	}
	
	public virtual void onPlusButtonClicked()
	{
	}
	
	public virtual void onDoneButtonClicked()
	{
	}
	
	public virtual void onBackButtonClicked()
	{
		Root.goBack( false );
	}

	public void initSearchKeyboard()
	{
		TouchScreenKeyboard.hideInput = false;
		kb = TouchScreenKeyboard.Open( currentSearchText, TouchScreenKeyboardType.Default, false, false, false, false, "Search" );
	}

	public void LateUpdate()
	{
		if( kb == null )
			return;

		// The keyboard is finished or cancelled first, then text changes are checked, so a done
		// keyboard ends the search without a final search event.
		lock( kb )
		{
			if( kb.done || kb.wasCanceled )
			{
				endSearch();
				return;
			}

			// The search fires only when the text differs from the last searched text.
			// currentSearchText is updated inside the handler.
			if( !kb.text.Equals( currentSearchText ) && onSearchEvent != null )
				onSearchEvent( kb.text );
		}
	}
	
	protected virtual void initSearch( iGUIElement button )
	{
	}

	protected void initSearch<T>( List<T> inputList, string[] orderBy, Action<string, List<T>> searchResultCallback )
	{
		initSearchKeyboard();

		// Every orderBy name must be a public readable property, or GetProperty returns null and
		// this throws.
		Type type = typeof( T );

		List<MethodInfo> properties = orderBy.Select( m => type.GetProperty( m ).GetGetMethod() ).ToList();

		onSearchEvent = ( string text )=>
		{
			currentSearchText = text;

			if( !string.IsNullOrEmpty( text ) )
			{
				List<T> results = new List<T>();

				foreach( MethodInfo property in properties )
					results.AddRange( inputList.Where( r => !results.Contains( r ) && Convert.ToString( property.Invoke( r, null ) ).ToLower().Contains( text.ToLower() ) ).OrderBy( r => property.Invoke( r, null ) ).ToList() );

				searchResultCallback( text, results );
			}
			else
				searchResultCallback( text, inputList );
		};
	}

	/// <summary>
	///  Ends the search process.
	/// </summary>
	public void endSearch()
	{
		onSearchEvent = null;
		kb.text = null;
		kb = null;
	}
}
