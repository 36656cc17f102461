/*
 * Shows stored contacts as tiles that can be sorted by a chosen field, filtered by hashtag and
 * searched by name and number. Begin forward-syncs every stored contact, applies the default sort
 * and places the tiles. It then fills the hashtag list with "All", "Untagged" and each non-group
 * tag. On iOS, Import asks for contact permission first; a granted permission only sets a flag,
 * and the next Update loads the import screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using iGUI;

public class CrmPeople : ScratchBehaviour
{
	const string DEFAULT_SORT_OPTION = "First Name";
	const string DEFAULT_TAG = "";
	public iGUILabel lblImportContacts;
	public iGUIScrollView lstContacts;
	public iGUIDropDownList lstContactFieldsSelector;
	public iGUIDropDownList lstHashTagSelector;
	public iGUIButton btnImportContacts;

	Contact[] contacts, sortedContacts;

	public ContactTile contactTilePrefab;

	bool isOkToLoadImportContacts = false;
	public void Update ()
	{
		if (isOkToLoadImportContacts) {
			// The flag is cleared before loading, so the screen opens once per grant.
			isOkToLoadImportContacts = false;
            Root.loadContentPanel("crm/import-contacts", true);


		}
		lstContacts.smartRender<Contact> ();
	}

	public override void Begin (System.Object args)
	{
		Root.changePanelButtonState (Root.PanelButtonState.ActionWithSearch, Root.PanelAction.NewRecruit);
		this.title = "People.PageName";
		lblImportContacts.localize ("_Global.ImportContacts");
		lblImportContacts.label.text = lblImportContacts.label.text.ToUpper ();
		btnImportContacts.clickCallback += delegate(iGUIElement a) {

			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				// Lets request permissions first and then load the Import Contacts screen
				NativeBridge.getIOSContactListPermission (delegate(bool hasPermission) {
					if (hasPermission)
						isOkToLoadImportContacts = true;
					else
						Alert.show (root, Language.getString ("Error.ContactPermissions"), "OK", null, null, null);
				});
			} else {
                // not on an iphone so we want to skip permissions and just load the Import Contacts screen
                Root.loadContentPanel("crm/import-contacts", true);
            }

		};
		contacts = BaseEntity.selectAll<Contact> ();
		foreach (Contact c in contacts) {
			c.forwardSync ();
		}
		sort (DEFAULT_SORT_OPTION, DEFAULT_TAG);
		placeTiles ();

		// The inner += returns the hashtag list's combined callback, which the outer += adds to
		// the field list. Changing either list therefore reruns the sort with both current
		// selections.
		lstContactFieldsSelector.valueChangeCallback += lstHashTagSelector.valueChangeCallback += delegate(iGUIElement a) {
			sort (lstContactFieldsSelector.options [lstContactFieldsSelector.selectedIndex].text, lstHashTagSelector.options [lstHashTagSelector.selectedIndex].text);
			placeTiles ();
			lstContacts.triggerEvent ("Init");
		};

		lstHashTagSelector.addOption ("All");
		lstHashTagSelector.addOption ("Untagged");
		BaseEntity.selectAll<HashTag> ().Where (x=>x.is_group == 0).ToList ().ForEach (delegate(HashTag tag) {
			lstHashTagSelector.addOption ("#" + tag.tag.ToLower ());
		});
	}

	protected override void initSearch (iGUIElement button)
	{
		// Search runs over all stored contacts and ignores the current sort and tag filter.
		base.initSearch<Contact> (contacts.ToList (), new string[] {
			"full_name",
			"phone_number"
		}, delegate(string searchText, System.Collections.Generic.List<Contact> results) {
			this.sortedContacts = results.ToArray ();
			placeTiles ();
			lstContacts.triggerEvent ("Init");
		});
	}

	void sort (string key = "First Name", string tag = "")
	{
		// "All" means no tag filter.
		tag = tag == "All" ? string.Empty : tag;
		var contact = new Contact ();
		var type = contact.GetType ();
		// Changes the key into a property name, e.g. "First Name" becomes "first_name", and keeps
		// the contacts carrying the tag ("Untagged" or "#tag", as getHashTagsAsString writes them).
		var prop = type.GetProperty (key.Replace (" ", "_").ToLower ());
		// Values are compared as strings through Convert.ToString, so a null property sorts as an
		// empty string and numbers sort as text, with "10" before "9".
		sortedContacts = contacts.Where (c => tag == string.Empty || (c.getHashTagsAsString () + "#").ToLower ().Contains (tag.ToLower () + "#")).OrderBy (c => Convert.ToString (prop.GetValue (c, null))).ToArray ();
	}

	void placeTiles ()
	{
		// Contacts flagged for forward delete are left out of the tiles.
		lstContacts.setTileList<Contact> ((sortedContacts.Where (x => x.requires_forward_delete == 0)).ToList(), contactTilePrefab);
		ScratchBehaviour.refresh ();
	}
}
