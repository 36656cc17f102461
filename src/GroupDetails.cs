/*
 * Edit screen for the group held in the static group field, which a group tile sets before opening
 * this panel. Begin binds the name and description fields to that group and wires the Assign
 * Members, Assign Campaigns and Delete buttons. Done runs formValidation. If the form is valid, it
 * flags the group, saves it, goes back and shows a success alert; otherwise it lists the errors
 * and colours the failing fields red. Delete asks for confirmation, then flags the group for
 * forward deletion and syncs it.
 */
using System;
using System.Linq;
using iGUI;
using UnityEngine;

public class GroupDetails : ScratchBehaviour
{
    public iGUITextfield txtGroupName;
    public iGUITextarea txtGroupDescription;
    public iGUILabel lblGroupMembers;
    public iGUILabel lblGroupCampaigns;
    public iGUILabel lblGroupDelete;
    public iGUIButton btnGroupMembers;
    public iGUIButton btnGroupCampaigns;
    public iGUIButton btnGroupDelete;

	public static HashTag group;

    public static bool isComingFromAddContactsScreen; //flag used to check whether the user is returning from the add contacts screen

    public override void Begin(object args)
    {
        requiresBackConfirmation = true;
		Root.changePanelButtonState(Root.PanelButtonState.Back, Root.PanelAction.Done);
	    
		title = "_Global.Details";
		lblGroupDelete.localize("_Global.Delete");
		// Upper-cases the text that localize has just set, so it must run after that call.
		lblGroupDelete.label.text = lblGroupDelete.label.text.ToUpper();
		lblGroupMembers.localize("Groups.AssignMembers");
		lblGroupCampaigns.localize("Groups.AssignCampaigns");
		
		// Bind this.group.tag to this.txtGroupName
        txtGroupName.bind(group, "tag", Language.getString("Groups.GroupName"));
        // Same as above, but for groups description
        txtGroupDescription.bind(group, "description", Language.getString("_Global.Description"));

        // The members screen sets this flag before opening the add-contacts screen, and this is
        // the only place it is cleared.
        if (isComingFromAddContactsScreen)
        {
            isComingFromAddContactsScreen = false;
        }

		btnGroupMembers.userData = "groups/group-members";
		btnGroupCampaigns.userData = "groups/group-campaigns";
		
		// Both buttons share one handler, which opens the panel path stored in the clicked
		// button's userData.
		btnGroupCampaigns.clickCallback = btnGroupMembers.clickCallback = panelButtonClicked;
		btnGroupDelete.clickCallback = deleteButtonClicked;
		
		ScratchBehaviour.refresh();
	}
		
	public override void onDoneButtonClicked()
	{
		formValidation(root);
	}

	// When user taps Assign Members/Assign Campaigns, load next screen
	private void panelButtonClicked(iGUIElement e)
	{
		// Concatenating with an empty string turns the object userData into the path string.
		Root.loadContentPanel("" + e.userData, true);
	}
	
	// User click Delete button, do confirmation
	private void deleteButtonClicked(iGUIElement e)
	{
        Alert.show(Root.instance.root, Language.getString("_Global.AreYouSureDelete"), Language.getString("_Global.Ok"), Language.getString("_Global.Cancel"), deleteConfirmed, deleteCancelled);	
	}
	
	// Confirm Delete and delete
	private void deleteConfirmed()
	{
        group.requires_forward_delete = 1;
        group.forwardSync();
		Root.goBack(true);
	}

    // Cancel delete
	private void deleteCancelled()
	{
        Debug.Log("Group Deletion Cancelled");
	}

    // Process update
	private void submitUpdate()
	{
        // The flag is set before update so the saved record carries it.
        group.requires_forward_sync = 1;
        group.update();
		Root.goBack(true);
		Alert.show(root, Language.getString("Groups.Group") + " " + Language.getString("_Global.UpdateSuccessful"), "OK", null, null, null);
	}

    // Method to ensure local data validation before posting to server
	private void formValidation(iGUIElement e)
	{
		ValidatedForm form = new ValidatedForm();
		form
            .add("tag", txtGroupName.value, ValidatedForm.ValidationType.NotNullOrEmpty, txtGroupName)
		    .add("description", txtGroupDescription.value, ValidatedForm.ValidationType.NotNullOrEmpty, txtGroupDescription);
        
		if(form.isValid())
		{
			submitUpdate();
		}
        else
        {
            string message = string.Empty;
            int total = form.errors.Count;
            string separator = string.Empty;
            // Each collected error is followed by two newlines, the last one included.
            if (total > 0) separator = "\n\n";
            foreach (ValidatedForm.ValidatedItem item in form.errors)
            {
                foreach (string error in item.validationErrors)
                {
                    Debug.Log(item.key + ": " + error);

                    // Drops an error whose text is already in the message, so two fields failing
                    // with the same text show it once. This is a substring check, so an error
                    // contained in an earlier one is dropped as well.
                    if (message.Contains(error))
                    {
                        Debug.Log("Following message already exists in string: " + error);
                        continue;
                    }
                    
                    message += error + separator;
                    
                }
            }
           
			Alert.show(root, message, "OK", null, null, null);
            
            foreach(ValidatedForm.ValidatedItem item in form.errors)
            {
                // Items with no linked field still appear in the alert but get no red label.
                if (item.fieldObject == null) continue;
				item.fieldObject.setLabelColor(Color.red);
            }
           
        }
        
    }

}
