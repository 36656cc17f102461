using System.Collections.Generic;
using System.Linq;
using iGUI;
using UnityEngine;

/// <summary>
/// Lists the current members of GroupDetails.group; unchecking a member removes them from the
/// group.
/// </summary>
public class GroupMembers : ScratchBehaviour
{

    public iGUIScrollView lstMembers;

    public iGUIButton btnAddContacts;
    public NativeContactTile nativeContactTilePrefab;

   private List<Contact> groupContacts = new List<Contact>();
	
   // Where no search is done, this is the main page to be displayed
	List<Contact> sortedContacts;

	public override void Begin(object args)
   {
      Root.changePanelButtonState(Root.PanelButtonState.BackWithSearch, Root.PanelAction.Done);
		title = GroupDetails.group.tag;
		
		btnAddContacts.label.localize("_Global.AssignMore");
		
		// Get Contacts within group
      groupContacts =  GroupDetails.group.getContacts().OrderBy(x => x.full_name).ToList();

      // Both names point to the same list at first, so removing from one list before any search
      // also changes the other.
      sortedContacts = groupContacts;

      // Create event on 'Add More' button to navigate to GroupAddContacts page
		btnAddContacts.clickCallback += (iGUIElement e)=>
		{
         GroupsAddContacts.group = GroupDetails.group;
			GroupDetails.isComingFromAddContactsScreen = true;
			Root.loadContentPanel("groups/add-contacts", true);
		};
		
		populateContacts();
		
		ScratchBehaviour.refresh();
	}

   // Return to the previous screen
	public override void onDoneButtonClicked()
	{
		Root.goBack(false);
	}

	protected override void initSearch(iGUIElement button)
	{
        // The search always filters groupContacts, the full member list, never an earlier result.
        initSearch<Contact>(groupContacts, new string[] { "full_name" }, (string searchText, List<Contact> results) =>
        {
            sortedContacts = results;
			
			// Snapshot the currently selected contacts
            List<Contact> selectedEntities = CheckBoxTile<Contact>.getSelectedEntities(lstMembers);
			
			// Refresh the filtered list according to the typed search term
			populateContacts();
			lstMembers.triggerEvent("Init");
			
            CheckBoxTile<Contact>.setSelectedEntities(lstMembers, selectedEntities);
		});
	}

	// Called every frame; don't do unscalable stuff here (like "FindObjectsOfType" or "Find")
	void Update()
	{
		lstMembers.smartRender<Contact>(); // lazy loads contacts in and out as you scroll the list view up and down
	}

	private void populateContacts()
	{
		lstMembers.setTileList<Contact>(sortedContacts, nativeContactTilePrefab, null, false);
		
		// CheckBoxTile's `onInit` function is fired when they become visible in the listbox (as tiles are re-used when a list is large).
        lstMembers.initCallback += (iGUIElement e) =>
		{
            // Any exception from the tile setup is swallowed, so a failure here leaves no trace.
            try
            {
                // All members of the group start checked
                CheckBoxTile<Contact>.selectAll(lstMembers);

                // Setup a callback for when a contact is checked or unchecked
                CheckBoxTile<Contact>.setSelectionHandler(lstMembers, new CheckBoxTile<Contact>.EntitySelectionHandler(selectionHandler));
            }
            catch { }
		};
	}
	
	// Called when a contact is checked or unchecked
    private void selectionHandler(Contact contact, bool isSelected)
	{
		// subscription gets removed from group on un-checking contact
		if (!isSelected)
		{
			// Single throws if the contact has no subscription to this group, or more than one.
			ContactGroupSubscription contactGroupSubscription = contact.getContactGroupSubscriptions().Single(x => x.hash_tag_id == GroupDetails.group.id);
			
			contactGroupSubscription.requires_forward_delete = 1;
			contactGroupSubscription.forwardSync();
			
			// The contact is taken out of both lists, since after a search they can be different
			// lists.
			groupContacts.Remove(contact);
			sortedContacts.Remove(contact);
			populateContacts();
			lstMembers.triggerEvent("Init");
		}
	}
	
}
