/*
 * Editable row for a friend referral, with name and phone fields bound to a Contact. Its button
 * adds another row and then turns into a remove button for this row. Each row is added to a static
 * tiles list when Begin runs, and removing the row takes it back out.
 */
using System.Collections.Generic;
using UnityEngine;
using iGUI;

public class ReferAFriendTile : ListBoxPrefabTile {
	
	private ReferAFriendTile tilePrefab;
	
	public iGUITextfield txtFullName;
	public iGUITextfield txtPhoneNumber;
	public iGUIButton btnAddOrRemove;
	
	public Contact contact;
	public static List < ReferAFriendTile > tiles = new List < ReferAFriendTile > ();

	protected override void Begin (object[] args) {

		// A rerun of Begin keeps the contact the tile already has.
		this.contact = this.contact ?? new Contact();
		
		// Taken off first, so a rerun of Begin leaves the handler attached once.
		this.btnAddOrRemove.clickCallback -= ClickCallback;
		this.btnAddOrRemove.clickCallback += ClickCallback;

		tiles.Add (this);

		txtFullName.bind (contact, "full_name", "Full Name", TouchScreenKeyboardType.Default);
		txtPhoneNumber.bind (contact, "phone_number", "Phone Number", TouchScreenKeyboardType.NumberPad);

		btnAddOrRemove.label.text = "ADD ANOTHER";
		ScratchBehaviour.refresh();

		listBox.refreshRect ();
		listBox.scrollToBottom ();
	}
	
	void ClickCallback (iGUIElement caller) {
		
		// The button text holds the row's state: "ADD ANOTHER" becomes "REMOVE" and loads a new
		// row, and "REMOVE" deletes this row.
		if (caller.label.text == "ADD ANOTHER") {

			caller.label.text = "REMOVE";
			
			var refer = this.loadPrefab<ReferAFriendTile> ("Content Panels/crm/etc/Refer a Friend Tile");
			refer.initialize (listBox, new Contact ());
			
		} else {

			tiles.Remove (this);
			listBox.removeElement (container);

			ScratchBehaviour.refresh();
		}
	}

	protected void Update () {
		// The button stays passive while either field is empty.
		btnAddOrRemove.passive = txtFullName.value.Length == 0 || txtPhoneNumber.value.Length == 0;
	}

}
