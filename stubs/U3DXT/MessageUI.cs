// Stands in for U3DXT's iOS MessageUI bindings (mail composer): prints the mail it would send to the engine's output.
using System.Collections.Generic;
using U3DXT.iOS.Native.Foundation;
using U3DXT.iOS.Native.UIKit;

namespace U3DXT.iOS.Native.MessageUI
{
	public enum MFMailComposeResult { Sent }

	public class MFMailComposeViewControllerDelegate
	{
		public virtual void DidFinish(MFMailComposeViewController viewController, MFMailComposeResult result, NSError error) {}
	}

	public class MFMailComposeViewController : UIViewController
	{
		public MFMailComposeViewControllerDelegate mailComposeDelegate;
		string to = "", subject = "", body = "";
		readonly List<string> attachments = new List<string>();

		public void SetToRecipients(object[] recipients) { to = string.Join(", ", recipients); }
		public void SetSubject(string text) { subject = text; }
		public void SetMessageBody(string text, bool isHtml) { body = text; }

		public void AddAttachmentData(NSData data, string mimeType, string fileName)
		{
			attachments.Add(fileName + " (" + mimeType + ", " + data.Length + " bytes)");
		}

		protected override void Presented()
		{
			System.IO.TextWriter o = UnityEngine.Engine.Output;
			o.WriteLine("send mail to " + to + ": " + subject);
			o.WriteLine("  " + body);
			foreach (string a in attachments) o.WriteLine("  attachment " + a);
			// Reports Sent at once with no error; the real composer waits for the user, who may
			// also cancel, save or fail.
			if (mailComposeDelegate != null) mailComposeDelegate.DidFinish(this, MFMailComposeResult.Sent, null);
		}
	}
}
