using System;
using System.Collections.Generic;
using System.Linq;
using iGUI;
using UnityEngine;

/// <summary>
/// Lists the current user's groups and creates new ones through the wNewGroup window.
/// </summary>
public class GroupsIndex : ScratchBehaviour
{
	public iGUIScrollView contactListBox;
    public GroupTile groupTilePrefab;

    List<HashTag> groups; // Stores the groups related to this particular user

	//New Group Controls
	public iGUIWindow wNewGroup;
	public iGUITextfield txtNewGroupName;
	public iGUITextarea txtNewGroupDescription;
	public iGUIButton btnNewGroupOk;
	public iGUIButton btnNewGroupCancel;
	
    private HashTag newGroup;

    // Sorted list based on filtering
    HashTag[] sortedGroups;

    // Called when screen is opened
    public override void Begin(object args)
    {
		Root.changePanelButtonState(Root.PanelButtonState.ActionWithSearch, Root.PanelAction.Custom);
	    
		title = "Groups.PageName";

        // Only tags flagged as groups are kept; other hash tags are not groups.
        groups = BaseEntity.selectAll<HashTag>().Where(x => x.is_group == 1).OrderBy(x => x.tag).ToList();
        // sortedGroups must be set before populateGroups, which reads it.
        sortGroups();
        populateGroups();
    }

    //This method will be executed every frame, make sure you don't perform any heavy operation inside it. 
    void Update()
    {
		contactListBox.smartRender<HashTag>(); // Lazy loads Groups against scroll window to keep scrolling smooth
    }

    // If the 'New Group' Button is Clicked call method to create new group
    public override void onPlusButtonClicked()
    {
        freshNewGroupForm();
    }

	/// <summary>
	/// Clearing the fields comes before bind, so the new group does not pick up text left from the
	/// last form.
	/// </summary>
	private void freshNewGroupForm()
	{
		txtNewGroupDescription.setValue(string.Empty);
		txtNewGroupName.setValue(string.Empty);
		
        newGroup = getNewGroup();
        wNewGroup.enabled = true;
		txtNewGroupName.bind(newGroup, "tag", "Group Name");
		txtNewGroupDescription.bind(newGroup, "description", "Group Description");
		
		btnNewGroupOk.clickCallback = this.clientSideValidation;
        btnNewGroupCancel.clickCallback = (iGUIElement a) =>
        {
            wNewGroup.enabled = false;
        };
	}

    private HashTag getNewGroup()
    {
        // Sets the field and returns the same object.
        return this.newGroup = new HashTag()
        {
            is_group = 1,
            requires_forward_sync = 1,
            user_id = User.currentUser.id.Value,
        };
    }

    private void populateGroups()
    {
        // Every group, not just the shown ones, is sent to forwardSync each time the list is
        // drawn, search included.
        foreach (HashTag item in groups)
        {
            item.forwardSync();
        }

        // The list is cleared first, so tiles from an earlier filter are not left behind.
        contactListBox.removeAll();

        //Setting up the ListBox Tiles, leaving out groups marked for deletion
        contactListBox.setTileList<HashTag>(
			sortedGroups.Where(x => x.requires_forward_delete == 0).OrderBy(x => x.tag).ToList(), 
			groupTilePrefab, null, false);
        contactListBox.triggerEvent("Init");

        ScratchBehaviour.refresh();
    }

    // creating the New Group
    private void createGroup()
    {

            // if no name is applied to the new group, close the new group window
        if (newGroup.tag.Length == 0)
        {
            btnNewGroupCancel.triggerEvent("Click");
            return;
        }

        // The row is inserted before forwardSync, so it exists locally before the sync.
        newGroup.insert();
        newGroup.forwardSync();
        // Hides the indicator that clientSideValidation showed before calling this method.
        LoadingIndicator.hide();

		//Loading the group Details window to be able to edit the NewGroup
		GroupDetails.group = newGroup;
		Root.loadContentPanel("groups/group-details", true);
    }

    // Client Side validation for Creating the group
    private void clientSideValidation(iGUIElement sender)
    {
        //Validated Form for Client Side form checking
        ValidatedForm form = new ValidatedForm();
        form.add("tag", txtNewGroupName.value, ValidatedForm.ValidationType.NotNullOrEmpty, txtNewGroupName)
            .add("description", txtNewGroupDescription.value, ValidatedForm.ValidationType.NotNullOrEmpty, txtNewGroupDescription);

        if (form.isValid())
        {
            LoadingIndicator.show();
            this.createGroup();
			
        }
        else
        {
            string message = string.Empty;
            int total = form.errors.Count;
            string separator = string.Empty;
            if (total > 0) separator = "\n\n";
            foreach (ValidatedForm.ValidatedItem item in form.errors)
            {
                foreach (string error in item.validationErrors)
                {
					if(ScratchBehaviour.ShowDebug) Debug.Log(item.key + ": " + error);

                    if (message.Contains(error))
                    {
						if(ScratchBehaviour.ShowDebug) Debug.Log("Following message already exists in string: " + error);
                        continue;
                    }

                    message += error + separator;
                }
            }

            Alert.show(root, message, "OK", null, null, null);
            foreach (ValidatedForm.ValidatedItem item in form.errors)
            {
                if (item.fieldObject == null) continue;
                item.fieldObject.setLabelColor(Color.red);
            }
        }
    }

    // calling when searching a group
    protected override void initSearch(iGUIElement button)
    {
        // ToList hands the search a copy, so filtering never changes groups.
        initSearch<HashTag>(groups.ToList(), new string[] { "tag", "description" }, (string searchText, List<HashTag> results) =>
        {
            sortedGroups = results.ToArray();
            populateGroups();
        });
    }

    private void sortGroups()
    {
        sortedGroups = groups.OrderBy(g => g.tag).ToArray();
    }

}

/// <summary>
/// Its invoke does nothing.
/// </summary>
public class NewGroupButtonClickSpecial : OnButtonClickSpecial {
	public override void invoke() 
	{
	}
}
