/*
 * Shows the details of the contact held in the static `contact` field, which must be set before
 * the panel loads: name, phone, a progress slider, one tile per referral, and one tile per
 * campaign. Each campaign tile gets the contact's subscription to that campaign, or null if there
 * is none. The call and SMS buttons open `tel:` and `sms:` URLs built from the phone number.
 * Releasing the slider after a drag saves the contact and flags it for forward sync. Going back
 * moves to the referrer's details when the previous panel was also a details panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CrmPeopleDetails : ScratchBehaviour {

  public iGUI.iGUIListBox lstInterests;
  public iGUI.iGUIListBox lstReferrals;
  public iGUI.iGUITabPanel tpnMain;
  public iGUI.iGUILabel lblReferralHeading;
  public iGUI.iGUILabel lblActivityHeading;
  public iGUI.iGUILabel lblCold;
  public iGUI.iGUILabel lblWarm;
  public iGUI.iGUILabel lblHot;
  public iGUI.iGUILabel lblNoneFound;
  public iGUI.iGUILabel lblNoneFound2;
  public iGUI.iGUILabel lblFullName;
  public iGUI.iGUILabel lblPhoneNumber;
  public iGUI.iGUIImage imgContactPicture;
  public iGUI.iGUIButton btnEditContact;
  public iGUI.iGUIButton btnSms;
  public iGUI.iGUIButton btnCall;
  public iGUI.iGUIIntHorizontalSlider sldContactProgress;

  static public Contact contact;

  ExternalURLButton urlCall;

  Dictionary<int, CampaignSubscription> campaignSubscriptions = new Dictionary<int, CampaignSubscription>();

  public override void Begin(object args)
  {
    title = "_Global.Details";

    // Field Labels:
    lblCold       .localize("_Global.Cold");
    lblWarm       .localize("_Global.Warm");
    lblHot        .localize("_Global.Hot");
    // This chained assignment gives both "none found" labels the same localized text.
    lblNoneFound     .label.text = 
    lblNoneFound2.label.text = Language.getString("_Global.NoneFound");
    Root.changePanelButtonState(Root.PanelButtonState.Back, Root.PanelAction.None);
    
    lblFullName   .label.text = contact.first_name + " " + contact.last_name; 
    lblPhoneNumber.label.text = contact.phone_number;
    
    // bind contact progress slider
    sldContactProgress.bind(contact, "contact_progress");
    

    // edit button
    btnEditContact.clickCallback += delegate(iGUI.iGUIElement a) {
      Root.loadContentPanel("crm/people-edit", true);
    };

    btnCall.userData = "tel:" + contact.phone_number;
    btnSms.userData = "sms:" + contact.phone_number;
    // One delegate is attached to both buttons; it opens whatever URL the clicked button carries
    // in `userData`.
    btnCall.clickCallback += btnSms.clickCallback += delegate(iGUI.iGUIElement button) {
      Application.OpenURL(button.userData.ToString());
    };
    
    // Referrals
    lblReferralHeading.localize("PeopleDetails.Referrals");
    // Uppercasing has to come after `localize`, because `localize` is what sets the label text.
    lblReferralHeading.label.text = lblReferralHeading.label.text.ToUpper();
    Contact[] referrals = contact.getReferrals();
    foreach(Contact c in referrals) { 
      var item = this.loadPrefab<ContactTile>("Content Panels/crm/etc/Contact Tile");
      item.initialize(lstReferrals, c);
    }
    
    // Campaign Subscriptions
    lblActivityHeading.localize("_Global.Activity");
    lblActivityHeading.label.text = lblActivityHeading.label.text.ToUpper();
    CampaignSubscription[] subscriptions = contact.getCampaignSubscriptions();

    foreach(CampaignSubscription sub in subscriptions) {
      // `Dictionary.Add` throws if two subscriptions share a `campaign_id`.
      campaignSubscriptions.Add(sub.campaign_id, sub);
    }

    Campaign[] campaigns = BaseEntity.selectAll<Campaign>();
    foreach(Campaign campaign in campaigns) { 
      var item = this.loadPrefab<CampaignListItem>("Content Panels/crm/etc/Campaign List Item");
      // The one-element array carries either the contact's subscription to this campaign or null.
      item.initialize(lstInterests, campaign, new object[]{ campaignSubscriptions.ContainsKey(campaign.id.Value) ? campaignSubscriptions[campaign.id.Value] : null });
    }
    
      // The slider is bound to `contact_progress`, so the dragged value is already on the contact
      // when this handler flags it and calls `update`.
      sldContactProgress.dragEndCallback += delegate(iGUI.iGUIElement a) {
        contact.requires_forward_sync = 1;
        contact.update(null, false);
      };

    StartCoroutine(Router.genericRoute("crm/people/details/" + contact.id + "/", onDetails));

        // The "none found" placeholder is removed only once the list initializes and there is at
        // least one referral. With no referrals it stays visible.
        lstReferrals.initCallback += delegate(iGUI.iGUIElement a) {
           if(referrals.Length > 0) {
              lstReferrals.removeElement(lblNoneFound);
           }
        };
      
        lstInterests.initCallback += delegate(iGUI.iGUIElement a) {
           if(campaigns.Length > 0) {
             lstInterests.removeElement(lblNoneFound2);
           }
        };
  
    refresh();
  }

  public override void onBackButtonClicked()
  {
    // The entry second from the top of `navStack` is the previous panel.
    if(Root.navStack[Root.navStack.Count - 2] == "crm/people-details") {
      var referrer = contact.getReferrer();
      if(referrer != null) {
        // Both top entries are dropped and the panel then reloads for the referrer. For example,
        // if B's details were opened from A's details and B has a referrer R, pressing back shows
        // R instead of A.
        Root.navStack.RemoveRange(Root.navStack.Count -2, 2);
        contact = referrer;
        Root.loadContentPanel("crm/people-details", true);
        return;
      } 
    } 
    base.onBackButtonClicked();
  }

  void onDetails(Response response)
  {
  }
}
