using System;
using UnityEngine;

public class CrmRecruit : ScratchBehaviour 
{

    public iGUI.iGUITextfield txtFullName;
    public iGUI.iGUITextfield txtPhoneNumber;
    public iGUI.iGUITextfield txtEmail;
    public iGUI.iGUITextarea txtNotes;
    public iGUI.iGUIContainer cntDeleteButton;
    public iGUI.iGUIContainer cntSendAssignButtons;
    public iGUI.iGUIContainer cntGroupAndCampaignButton;
    public iGUI.iGUILabel lblContactDelete;
    public iGUI.iGUILabel lblSendMessage, lblCall, lblCampaigns, lblGroups;
    public iGUI.iGUIButton btnContactDelete;
    public iGUI.iGUIButton btnSendMessage, btnCall, btnCampaigns, btnGroups;

    public static Contact contact;
    private User user;

  public static string operation = "create";

    public override void Begin(object args)
    {
        requiresBackConfirmation = false;
        Root.changePanelButtonState(Root.PanelButtonState.Back, Root.PanelAction.Done);
        title = "Recruit.EDITCONTACT";
        lblContactDelete.localize("_Global.Delete");
        lblContactDelete.label.text = lblContactDelete.label.text.ToUpper();
        lblSendMessage.localize("_Global.SendMessage");
        lblCall.localize("_Global.Call");
        lblCampaigns.localize("Campaigns.PageName");
        lblGroups.localize("Groups.PageName");
        lblGroups.label.text = lblGroups.label.text.ToUpper();
        if (operation == "create")
        {
            contact = new Contact();
            title = "Recruit.NEWCONTACT";
        }
        cntDeleteButton.enabled = operation == "edit";
        cntSendAssignButtons.enabled = operation == "edit";
        cntGroupAndCampaignButton.enabled = operation =="edit";
        user = User.currentUser;

        txtFullName.bind(contact, "full_name", Language.getString("_Global.FullName"), TouchScreenKeyboardType.Default);
        txtPhoneNumber.bind(contact, "phone_number", Language.getString("_Global.Phone"), TouchScreenKeyboardType.PhonePad);
        txtEmail.bind(contact, "email", Language.getString("_Global.Email"), TouchScreenKeyboardType.EmailAddress);
        txtNotes.bind(contact, "notes", Language.getString("_Global.Notes"), TouchScreenKeyboardType.Default);

        txtFullName.focusCallback = txtPhoneNumber.focusCallback = txtEmail.focusCallback = txtNotes.focusCallback = TriggerNeedsBackConfirmation;

        btnContactDelete.clickCallback = deleteButtonClicked;

        btnSendMessage.clickCallback = onBtnSendMessageClick;
        btnCall.clickCallback = onBtnCallClick;
        btnCampaigns.clickCallback = campaignButtonClicked;
        btnGroups.clickCallback = groupButtonClicked;
    }

    void TriggerNeedsBackConfirmation(iGUI.iGUIElement caller)
    {
        requiresBackConfirmation = true;
    }

    void groupButtonClicked(iGUI.iGUIElement caller)
    {
        Root.loadContentPanel("crm/recruit-groups", true); 
    }
    
    void campaignButtonClicked(iGUI.iGUIElement caller)
    {
        Root.loadContentPanel("crm/recruit-campaigns", true); 
    }

    void onBtnCallClick(iGUI.iGUIElement e) 
    {
        invokeNativePhoneCall(contact.phone_number);
    }
    
    public override void onDoneButtonClicked() 
    {    
        clientSideValidation(root);    
    }

    void onBtnSendMessageClick(iGUI.iGUIElement e) 
    {
        invokeNativeSMS(contact.phone_number);
    }
    
    void invokeNativeSMS(string phone_number) 
    {
        #if UNITY_IPHONE
          Application.OpenURL("sms://" + phone_number);
        #elif UNITY_ANDROID
          Application.OpenURL("sms:" + phone_number);
        #else
          Application.OpenURL("sms:" + phone_number);
        #endif
    }
    
    void invokeNativePhoneCall(string phone_number) 
    {
        #if UNITY_IPHONE
          Application.OpenURL("tel://" + phone_number);
        #elif UNITY_ANDROID
          Application.OpenURL("tel:" + phone_number);
        #else 
          Application.OpenURL("tel:" + phone_number);
        #endif
    }
    
    void deleteButtonClicked (iGUI.iGUIElement e) 
    {
        Alert.show(Root.instance.root, Language.getString("_Global.AreYouSureDelete"), Language.getString("_Global.Ok"), Language.getString("_Global.Cancel"), deleteConfirmed, deleteCancelled);     
    }
    
    void deleteConfirmed()
    {
        contact.requires_forward_delete = 1;
        contact.forwardSync();    
        Root.goBack(true);
    }
    
    void deleteCancelled()
    {
        Debug.Log("Group Deletion Cancelled");
    }

    void submitRecruit()
    {
        string message = string.Empty; 

        if (operation == "edit")
        {
          contact.requires_forward_sync = 1;
          contact.update("local_id", false);
          if (contact.referral_id != null)
          {
              var referrer = contact.getReferrer();
              if(referrer != null && (referrer.id == null || referrer.id <= 0)) {
                referrer.forwardSync();
                return;
              }
          }

          Root.goBack(true);
          message = Language.getString("People.Contact") + " " + Language.getString("_Global.UpdateSuccessful");
          Alert.show(root, message, "OK", null, null, null);
        }
        else
        {
          contact.contact_owner_id = user.id.Value;
          contact.company_id = BaseEntity.selectAll<Company>()[0].id.Value;
          contact.requires_forward_sync = 1;

          if (contact.insert() == 0)
          {
              // phone number Already exists in the Database
              Alert.show(root, contact.full_name + "'s phone number already exists", "OK", null, null, null);
          }
          else
          {
              Root.goBack(true);
              Alert.show(root, Language.getString("Recruit.ContactAdded")+ ":\n" + contact.full_name , "OK", null, null, null);
          }
        }
    }

    void clientSideValidation(iGUI.iGUIElement caller)
    {
        ValidatedForm form = new ValidatedForm();
        form.add("full_name", txtFullName.value, new[] { ValidatedForm.ValidationType.NotNullOrEmpty }, txtFullName, null, null)
        .add("phone_number", txtPhoneNumber.value, new[] { ValidatedForm.ValidationType.NotNullOrEmpty, ValidatedForm.ValidationType.InsufficientDigits }, txtPhoneNumber, null, PhoneNumberConstraintsHandler)
        .add("email", txtEmail.value, new[] { ValidatedForm.ValidationType.InvalidEmailStructure }, txtEmail, null, null);

       if (form.isValid())
       {
          submitRecruit (); 
          return;
       }



        // FAILURE CASE ONLY
        string message = string.Empty;
        int totalErrors = form.errors.Count;
        string delimiter = string.Empty;
        if (totalErrors > 0)
        {
            delimiter = "\n\n";          
        }

        foreach (ValidatedForm.ValidatedItem item in form.errors)
        {
            foreach (string error in item.validationErrors)
            {
                Debug.Log(item.key + ": " + error);

                if(message.Contains(error))
                {
                  Debug.Log("Following message already exists in string: " + error);
                  continue;
                }
                
                message = message + error + delimiter;
            }
        }
        

        Alert.show(root, message, "OK", null, null, null);
        foreach (ValidatedForm.ValidatedItem obj in form.errors)
        {
            if (obj.fieldObject == null)
                continue;
            obj.fieldObject.setLabelColor(Color.red);
        }
     }


    string PhoneNumberConstraintsHandler()
    {
        var existingIdClause = contact.id.HasValue ? "AND `id` != " + contact.id.ToString() : string.Empty;
        var escapedPhoneNumber = (contact.phone_number ?? string.Empty).Replace("'", "''");
        var contacts = Database.queryEntity<Contact>("SELECT * FROM `contacts` WHERE `phone_number` = '" + escapedPhoneNumber + "' COLLATE NOCASE " + existingIdClause + " LIMIT 1");

        if (contacts.Length > 0)
        {
            return "The phone number '" + txtPhoneNumber.value + "' is already in your contact list.";
        }

        return null;
    }
}
