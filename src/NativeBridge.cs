/*
 * Reaches native platform code for contacts and for a loading indicator. getContactList picks a
 * loader by Application.platform: Android calls a static Java method through JNI, iOS calls a
 * statically linked native function, and every other platform gets an empty array. Both real
 * loaders pass the JSON string they receive to populateContacts, which stamps each contact with
 * the current user and the first stored company. The loading indicator is shown and hidden only on
 * Android; other platforms do nothing.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class NativeBridge : MonoBehaviour {

	/// <summary>
	/// __Internal binds to a function linked into the iOS player itself.
	/// </summary>
	[DllImport ("__Internal")]
	private static extern string _getContactList();

	public static Contact[] getContactList()
	{	
		switch(Application.platform)
		{
		case RuntimePlatform.Android:		return getContactListAndroid();
		case RuntimePlatform.IPhonePlayer:	return getContactListIOS();
		case RuntimePlatform.BB10Player:	return getContactListBlackBerry();
		case RuntimePlatform.WP8Player:		return getContactListWindowsPhone();
		default:							return new Contact[0];
		}
	}
	
	public static void ShowNativeLoading( string optionalMessage = null )
	{
		switch (Application.platform)
		{
		case RuntimePlatform.Android:		ShowAndroidLoading();	break;
		case RuntimePlatform.IPhonePlayer:							break;
		case RuntimePlatform.BB10Player:							break;
		case RuntimePlatform.WP8Player:								break;
		default:													break;
		}
	}
	
	static void ShowAndroidLoading()
	{
		// The calling thread is attached to the JVM before any Java call is made from it.
		AndroidJNI.AttachCurrentThread();
		using (var actionClass = new AndroidJavaClass("com.brineno.LoadingIndicator"))
		{
			
			// The string returned by the Java method is not used.
			string message = actionClass.CallStatic<string>("showAndroidLoading");
			
		}
	}
	
	public static void HideNativeLoading()
	{
		switch (Application.platform) 
		{
		case RuntimePlatform.Android:		HideAndroidLoading();	break;
		case RuntimePlatform.IPhonePlayer:							break;
		case RuntimePlatform.BB10Player:							break;
		case RuntimePlatform.WP8Player:								break;
		}
	}
	
	static void HideAndroidLoading()
	{
		AndroidJNI.AttachCurrentThread();
		using (var actionClass = new AndroidJavaClass("com.brineno.LoadingIndicator"))
		{
			
			string message = actionClass.CallStatic<string>("hideAndroidLoading");
			
		}
	}

	private static Contact[] populateContacts( string jsonString )
	{
		if( string.IsNullOrEmpty(jsonString) == true )
		{
			return new Contact[0];
		}

		// Requires User.currentUser to be set with an id, and at least one Company row in the
		// store; the first Company returned is the one used.
		int userId = User.currentUser.id.Value;
		int companyId = BaseEntity.selectAll<Company>()[0].id.Value;

		// Assign current user as owner
		Contact[] contacts = JsonFx.Json.JsonReader.Deserialize<Contact[]>(jsonString);
		foreach( Contact thisContact in contacts )
		{
			thisContact.contact_owner_id = userId;
			thisContact.company_id = companyId;
		}

		return contacts;
	}
	
	private static Contact[] getContactListAndroid()
	{
		AndroidJNI.AttachCurrentThread();
		using (var actionClass = new AndroidJavaClass("com.brineno.MainActivity"))
		{
			
			// The Java side returns the contacts as one JSON array string; a null or empty string
			// yields no contacts.
			string contactList = actionClass.CallStatic<string>("getContactList");
			
			return populateContacts( contactList );
		}
	}
	
	private static Contact[] getContactListIOS()
	{
		string contactList = _getContactList();
		return populateContacts( contactList );
	}

	public static void getIOSContactListPermission( System.Action<bool> callback )
	{
		U3DXT.iOS.Native.AddressBook.ABAuthorizationStatus status = U3DXT.iOS.Native.AddressBook.ABAddressBook.GetAuthorizationStatus();
		// If access is already authorized, the callback gets true at once. Otherwise the address
		// book asks for access, and the callback gets the answer from its completion handler.
		if( status == U3DXT.iOS.Native.AddressBook.ABAuthorizationStatus.Authorized )
		{
			callback( true );
		}
		else
		{
			U3DXT.iOS.Native.AddressBook.ABAddressBook ab = U3DXT.iOS.Native.AddressBook.ABAddressBook.Create();
			ab.RequestAccess( ( bool b, U3DXT.iOS.Native.Foundation.NSError error ) =>
			                 {
				callback( b );
			} );
		}
	}

	private static Contact[] getContactListWindowsPhone()
	{
		// No native loader exists for this platform, so it always gets an empty array.
		return new Contact[0];
	}
	
	private static Contact[] getContactListBlackBerry()
	{
		return new Contact[0];
	}
}
