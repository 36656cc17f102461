/*
 * Edits which campaigns `CrmRecruit.contact` is subscribed to. `Begin` loads the contact's
 * subscriptions and all campaigns sorted by name, then pre-checks the subscribed ones. Checkbox
 * changes are tracked in `selectedCampaigns`, and search rebuilds the tiles from `sortedList`
 * while keeping the checks. On Done, the selection is compared with the existing subscriptions:
 * removed ones are deleted at once, and new ones are inserted after a confirmation, each with its
 * first drip scheduled.
 */
using System;
using System.Linq;
using System.Collections.Generic;

public class CrmRecruitCampaigns : ScratchBehaviour 
{
  public iGUI.iGUIScrollView lstCampaigns;
  public RecruitCampaignSubscriptionTile recruitCampaignSubscriptionTilePrefab;
  iGUI.iGUIButton btnDone;

  bool isSelectingContacts;

  List<Campaign> selectedCampaigns = new List<Campaign>();
  List<Campaign> campaigns = new List<Campaign>();
  List<Campaign> sortedList = new List<Campaign>();
  public CampaignSubscription[] campaignSubscriptions;

  /// <summary>
  /// The initializer reads the static field when the component is created, so `CrmRecruit.contact`
  /// must already be set by then.
  /// </summary>
  Contact _contact = CrmRecruit.contact;
  
  public override void Begin(object args)
  {
    Root.changePanelButtonState(Root.PanelButtonState.BackWithSearch, Root.PanelAction.Done);
    

    title = _contact.full_name;

    campaignSubscriptions = _contact.getCampaignSubscriptions();
      
    // Loading application data into the app
    campaigns = BaseEntity.selectAll<Campaign>()
                        .OrderBy(c => c.name)
                        .ToList();
      
    // A campaign counts as selected when some existing subscription has its id.
    selectedCampaigns = campaigns.Where(x => campaignSubscriptions.Any(y => x.id == y.campaign_id)).ToList();
      
    // `sortedList` refers to the same list object as `campaigns` until a search replaces it.
    sortedList = campaigns;
    PopulateCampaigns();

    refresh();
  }

    
  protected override void initSearch(iGUI.iGUIElement button) 
  {
    base.initSearch<Campaign>
    (
      campaigns, new string[] { "name", "keyword" }, 
      delegate(string searchText, List<Campaign> results) 
      { 
        sortedList = results;
        // The current checks are captured before the tiles are rebuilt. The `Init` event then
        // reapplies `selectedCampaigns`, and the captured checks are restored on top.
        List<Campaign> existingCampaigns = CheckBoxTile<Campaign>.getSelectedEntities(lstCampaigns);
        PopulateCampaigns();
        lstCampaigns.triggerEvent("Init");
        CheckBoxTile<Campaign>.setSelectedEntities(lstCampaigns, existingCampaigns);

      }
    );

  }
        
public override void onDoneButtonClicked()
{
        SubmitUpdate(root);
}

void PopulateCampaigns()
{
    lstCampaigns.setTileList<Campaign>
    (
      sortedList, 
      recruitCampaignSubscriptionTilePrefab
    );

    // The selection handler keeps `selectedCampaigns` free of duplicates and removes an entity
    // only if it is present.
    lstCampaigns.initCallback += delegate(iGUI.iGUIElement caller) {
      CheckBoxTile<Campaign>.setSelectedEntities(lstCampaigns, selectedCampaigns);
        
      CheckBoxTile<Campaign>.setSelectionHandler(lstCampaigns, delegate(Campaign entity, bool selected) 
      {
          if (selected) 
          {
              if (!selectedCampaigns.Contains(entity)) 
              {
                  selectedCampaigns.Add(entity);
              }
          } 
          else if (selectedCampaigns.Contains(entity)) 
          {
              selectedCampaigns.Remove(entity);
          }
      });
    };
}

void Update()
{
    if (!isSelectingContacts)
        lstCampaigns.smartRender<Campaign>();
    else
        lstCampaigns.smartRender<Contact>();
}

void SubmitUpdate(iGUI.iGUIElement e)
{
    // Campaigns to insert
    List<Campaign> uniqueNewCampaigns = selectedCampaigns.Where(x => campaignSubscriptions.Any(y => y.campaign_id == x.id.Value) == false).ToList();
    // Campaigns to remove
    List<CampaignSubscription> uniqueRemovedCampaignSubscriptions = campaignSubscriptions.Where(x => selectedCampaigns.All(y => y.id != x.campaign_id)).ToList();
    
    #region  Deleting removed subscriptions
    // Removed subscriptions are flagged and synced before the confirmation alert appears, so
    // pressing Cancel there does not restore them.
    uniqueRemovedCampaignSubscriptions.ForEach(subscription => 
                                               {
                                                  subscription.requires_forward_delete = 1;
                                                  subscription.forwardSync(); 
                                               });
    #endregion
    
    // With nothing new to add, the panel closes without asking.
    if (uniqueNewCampaigns.Count == 0) {
      Root.goBack(false);
      return;
    }
    
    #region Creating new subscriptions

    // Getting count of selectedCampaigns -> campaignName
    Alert.show(root, uniqueNewCampaigns.Count() + " " + Language.getString("Campaigns.WillBeSent"), Language.getString("_Global.Ok"), Language.getString("_Global.Cancel"), delegate() {
      
      foreach(Campaign c in uniqueNewCampaigns) {
        // Campaigns are skipped when the contact or the campaign has no id, since both ids are
        // needed for the subscription.
        if(_contact.id == null) {
          continue;
        }
        if(c.id == null) {
          continue;
        }
        var _drips = c.getCampaignDrips();
        if(c.id == null) {
            Alert.show(root, "An unexpected error has occurred when sending your campaign, please check your internet and try again", Language.getString("_Global.Ok"), null, null, null);
            continue;
        }
        
        var subscription = new CampaignSubscription { 
          campaign_id = c.id.Value, 
          contact_id = _contact.id.Value, 
          subscription_date = Epoch.dateTimeToEpoch(DateTime.Now),
          requires_forward_sync = 1
        };

        if (_drips.Any())
        {
      // The day comes from the first drip's `drip_days`, and the clock time is then replaced by
      // `drip_time`. For example, 2 days and "3:30:PM" gives two days from today at 15:30.
      var nextDripDate = DateTime.Now.AddDays(_drips[0].drip_days);
      string[] timeSplitted = _drips[0].drip_time.Split(':');
      // The third part is AM or PM and turns the 12-hour time into 24 hours ("12:00:AM" is 0:00,
      // "3:30:PM" 15:30). Fewer than three parts throws.
      TimeSpan dripTime = new TimeSpan(Convert.ToInt32(timeSplitted[0]) % 12 + (timeSplitted[2].ToUpper() == "PM" ? 12 : 0), Convert.ToInt32(timeSplitted[1]), 0);
      nextDripDate = nextDripDate.Date + dripTime;
      var nextDripDateEpoched = Epoch.dateTimeToEpoch(nextDripDate);

          
          // Only the first drip is scheduled here.
          subscription.next_drip_id = _drips[0].id;
          subscription.next_drip_date = nextDripDateEpoched;
        }

        int res = subscription.insert();
        
        // Each new subscription is synced forward right after its local insert.
        subscription.forwardSync();
      }
      
      Root.goBack(false);
      return;
    }, null);
    
    #endregion 

  }

}
