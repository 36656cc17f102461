/*
 * Opens the iOS mail composer as soon as the component starts, prefilled with a support recipient,
 * a subject, the current user's full name in the body and the database file attached. The
 * attachment is named from the user's phone number followed by "debug.s3db". The nested delegate
 * only dismisses the composer once composing finishes.
 */
using U3DXT.iOS.Native.Foundation;
using U3DXT.iOS.Native.MessageUI;
using U3DXT.iOS.Native.UIKit;
using UnityEngine;

public class SendDatabaseForDebug : MonoBehaviour
{
	MFMailComposeViewController _mailController;

	MyMFMailComposeViewControllerDelegate _mailControllerDelegate;

	void Start ()
	{
		_mailController = new MFMailComposeViewController ();
		_mailControllerDelegate = new MyMFMailComposeViewControllerDelegate ();
		_mailController.mailComposeDelegate = _mailControllerDelegate;
		
		_mailController.SetToRecipients (new object[] { "support@app.example" });
		_mailController.SetSubject ("DEBUG DATA DUMP");
		_mailController.SetMessageBody ("See the following debug data for review from User: " + User.currentUser.full_name, false);
		
		_mailController.AddAttachmentData (new NSData (Database.databaseFile), "application/octet-stream", User.currentUser.phone_number + "debug.s3db");

		UIApplication.deviceRootViewController.PresentViewController (_mailController, true, null);
	}

	internal class MyMFMailComposeViewControllerDelegate : MFMailComposeViewControllerDelegate
	{
		public override void DidFinish (MFMailComposeViewController viewController, MFMailComposeResult result, NSError error)
		{
			viewController.DismissViewController (true, null);
		}	
	}
}
