using System.Collections.Generic;
using System.Linq;
using iGUI;
using UnityEngine;

/// <summary>
/// Lists only the contacts not yet in the static group, and subscribes the checked ones when Done
/// is pressed.
/// </summary>
public class GroupsAddContacts : ScratchBehaviour
{
	public iGUIScrollView scrollView;
    public static HashTag group;

	List<Contact> list;
    List<Contact> sortedList;
	public NativeContactTile nativeContactTilePrefab;
		
    public override void Begin(object args)
    {
		title = Language.getString("_Global.Add").ToUpper();
		Root.changePanelButtonState(Root.PanelButtonState.BackWithSearch, Root.PanelAction.Done);
		
		// Contacts already subscribed to the group are left out of the list, so the same contact
		// is not added twice.
		List<int> knownSubscribers = group.getContactGroupSubscriptions().Select(x => x.contact_id).ToList();
        list = BaseEntity.selectAll<Contact>().Where(contact => !knownSubscribers.Contains(contact.id.Value)).OrderBy(c => c.full_name).ToList();
        sortedList = list;

		populateScrollView();
		
		ScratchBehaviour.refresh();
    }

    private void populateScrollView()
    { 
        scrollView.setTileList<Contact>(sortedList, nativeContactTilePrefab, null, false);
    }

    protected override void initSearch(iGUIElement button)
    {
        // The search always filters the full candidate list, and the checked state is carried over
        // the rebuild.
        initSearch<Contact>(list, new string[] { "full_name" }, (string searchText, List<Contact> results) =>
        {
			sortedList = results;
			
			// Snapshot the currently selected contacts
            List<Contact> selectedEntities = CheckBoxTile<Contact>.getSelectedEntities(scrollView);
			
			// Refresh the filtered list according to the typed search term
			populateScrollView();
			scrollView.triggerEvent("Init");
			
            CheckBoxTile<Contact>.setSelectedEntities(scrollView, selectedEntities);
		});
	}

    public override void onDoneButtonClicked()
    {
        onSubmit(root);
    }
	
	// Update() is going to be called every frame; you should never call FindObjectOfType, or anything similar, inside here
	void Update()
	{
		scrollView.smartRender<Contact>();
	}

    // when posting a contact that has been selected
    private void onSubmit(iGUIElement e)
    {
        CheckBoxTile<Contact>.getSelectedEntities(scrollView).ForEach(contact =>
        {
            // Creates the new subscription for the group
            new ContactGroupSubscription()
            {
                contact_id = contact.id.Value,
                hash_tag_id = group.id.Value,
                user_id = User.currentUser.id.Value,
                requires_forward_sync = 1
            }.insert();

			// Link contact to campaign as well
			group.getGroupCampaignSubscriptions().ToList().ForEach(subscription =>
			{
				CampaignSubscription campSub = new CampaignSubscription()
				{
					campaign_id = subscription.campaign_id,
					group_id = group.id,
					contact_id = contact.id.Value,
					group_subscription_id = subscription.id,
					requires_forward_sync = 1
				};
				
				// forwardSync only runs when insert returns non-zero.
				if(campSub.insert() != 0)
				{
					campSub.forwardSync();
				}					
			});
        });
        Root.goBack(false);
    }
}
