/*
 * Shows one campaign as a single checkbox option, checked when a subscription came in with the
 * arguments, and adds each tile to a static list that reset() replaces with an empty one.
 */
using System.Collections.Generic;
using UnityEngine;
using iGUI;

public class CampaignListItem : ListBoxPrefabTile {

	public iGUICheckboxGroup checkbox;

	public Campaign campaign;
	public CampaignSubscription subscription;

	public static List <CampaignListItem> items = new List <CampaignListItem> ();

	protected override void Begin (object[] args) {

		campaign = entity as Campaign;
		// When args[0] is null or not a CampaignSubscription, the cast gives null and the box
		// starts unchecked.
		subscription = args [0] as CampaignSubscription;
		checkbox.userData = campaign.id;
		checkbox.optionList [0].text = campaign.name;
		checkbox.values [0] = (subscription != null);

		checkbox.valueChangeCallback += delegate(iGUIElement a) {
		};

		items.Add (this);
	}

	public static void reset () {
		items = new List <CampaignListItem> ();
	}
}
