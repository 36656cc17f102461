using UnityEngine;
using iGUI;

/// <summary>
/// Row showing a contact's name and formatted number; tapping it opens the recruit editor for that
/// contact.
/// </summary>
public class ContactTile : ListBoxPrefabTile {
	
	public iGUILabel txtFullName;
	public iGUILabel txtPhoneNumber;
	public iGUIButton btnButton;
	public iGUIImage imgProfilePicture;
	
	public Contact contact;
	BaseEntity.OnForwardSyncFail onSyncFail;

	protected override void Begin (object[] args) {
		// A recycled tile takes its handler off the contact it showed before.
		if (contact != null)
			contact.onForwardSyncFail -= onSyncFail;
		contact = entity as Contact;
		this.txtFullName.label.text = contact.first_name + " " + contact.last_name;
		this.txtPhoneNumber.label.text = PhoneNumberFormat.InternationalFormatting (contact.phone_number);

		this.btnButton.clickCallback = delegate(iGUIElement elem) {
			CrmRecruit.contact = contact;
			CrmRecruit.operation = "edit";
			Root.loadContentPanel("crm/recruit", true);
		};

		// The handler is kept so that a recycle can take it off again.
		contact.onForwardSyncFail += onSyncFail = delegate(BaseEntity baseEntity, string reason) {
			
			var message = Language.getString("Error.AddContactFail") + "\n" + 
				contact.first_name + " " + contact.last_name + "\n\n" +
				reason;

			Alert.show(Root.instance.root, 
				message, 
				"OK",
				null
			);
			
		};
	}

	public override void onRecycle(BaseEntity entity) {
		base.onRecycle(entity);
		// Recycled tiles rerun Begin with a single null argument so they pick up the new entity.
		Begin(new object[1]);
	}
}
