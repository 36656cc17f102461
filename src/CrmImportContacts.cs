/*
 * Imports device contacts that are not stored yet. populateListBox reads the phone's contact list,
 * drops numbers that are already stored and duplicate numbers, and shows the rest as checkbox
 * tiles. Tile events, the select buttons and search keep selectedContacts in step with the
 * checkboxes. Done inserts each selected contact, flagged for forward sync, returns to the
 * previous screen and reports how many inserts succeeded.
 */
using UnityEngine;
using System.Collections.Generic;

using iGUI;
using System.Linq;

public class CrmImportContacts : ScratchBehaviour
{

	public iGUIScrollView scrollView;
	public iGUIButton btnSelectAll;
	public iGUIButton btnSelectNone;
	public List<NativeContactTile> tiles;
	public NativeContactTile modelTile;

	List<Contact> relevantContacts = new List<Contact> ();
	List<Contact> sortedContacts = new List<Contact> ();
	List<Contact> selectedContacts = new List<Contact> ();
	List<string> knownNumbers;

	private float tHeight;
	private float tWidth;
	private Vector2 lastScrollPosition = Vector2.zero;
	private bool isReady;

	#region ScratchBehaviour Overrides
	public override void Begin (System.Object args)
	{
		Root.changePanelButtonState (Root.PanelButtonState.BackWithSearch, Root.PanelAction.Done);
		this.title = "_Global.ImportContacts";
		btnSelectAll.label.localize ("_Global.SelectAll");
		btnSelectNone.label.localize ("_Global.SelectNone");


		populateListBox ();
		btnSelectAll.clickCallback = OnBtnSelectAllClick;
		btnSelectNone.clickCallback = OnBtnSelectNoneClick;
	}

	public override void onDoneButtonClicked ()
	{
		OnSubmit (this.root);
	}

	protected override void initSearch (iGUIElement button)
	{
		base.initSearch<Contact> (relevantContacts, new string[] { "full_name", "phone_number", "phone_type" }, delegate (string searchText, List<Contact> results) {
			sortedContacts = results;
			ScrollViewBegin ();
			scrollView.triggerEvent ("Init");
			// After search rebuilds the tiles, their checkboxes are set again from
			// selectedContacts, so earlier choices survive a new search.
			CheckBoxTile<Contact>.setSelectedEntities (scrollView, selectedContacts);
		});
	}
	#endregion

	void populateListBox ()
	{
		if (knownNumbers == null) {
			// The phone numbers of stored contacts are read once and reused on later calls.
			knownNumbers = BaseEntity.selectAll<Contact> ().Select(contact => contact.phone_number).ToList ();
		}
		// Sorting by name before grouping by number keeps the alphabetically first name for each
		// number: native entries Ann and Bob that share one number leave only Ann.
		relevantContacts.AddRange (NativeBridge.getContactList ().ToList ().OrderBy (x => x.full_name).Where (contact => !knownNumbers.Contains (contact.phone_number)).GroupBy (x => x.phone_number).Select (x => x.First ()));
		sortedContacts = relevantContacts;
		ScrollViewBegin ();
	}

	void ScrollViewBegin ()
	{
		// While the tile list is being rebuilt, Update skips smartRender.
		isReady = false;
		scrollView.setTileList<Contact> (sortedContacts, modelTile, delegate (Contact c, ListBoxPrefabTile t, ref object[] a) {
			var tile = t as NativeContactTile;
			tile.onEntitySelected += delegate(Contact entity) {
				if (selectedContacts.Contains (entity))
					return;
				selectedContacts.Add (entity);
			};
			tile.onEntityDeselected += delegate(Contact entity) {
				selectedContacts.Remove (entity);
			};
		});
		isReady = true;
	}

	void OnBtnSelectAllClick (iGUIElement e)
	{
		selectedContacts.Clear ();
		// Selects every relevant contact, including any that the current search hides.
		selectedContacts.AddRange (this.relevantContacts);
		CheckBoxTile<Contact>.selectAll (scrollView);
	}

	void OnBtnSelectNoneClick (iGUIElement e)
	{
		selectedContacts.Clear ();
		CheckBoxTile<Contact>.selectNone (scrollView);
	}

	void Update ()
	{
		if (!isReady)
			return;
		scrollView.smartRender<Contact> ();
	}


	void OnSubmit (iGUIElement e)
	{
		var imported = 0;
		selectedContacts.ForEach (delegate(Contact contact) {
			contact.requires_forward_sync = 1;
			// Only inserts that return nonzero count toward the reported total.
			imported += contact.insert () != 0 ? 1 : 0;
		});
        Root.goBack(false);
        Alert.show(root, imported + " " + Language.getString("Global.ContactsImported"), "OK", null, null, null);
    }
}
