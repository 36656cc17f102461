/*
 * Builds the advanced-options panel for the campaign being edited: Start localizes the labels,
 * switches off the clone container and binds each button. Copy to SMS fills the message variables
 * of CampaignEdit.campaign for the current user and hands the text to the device's SMS handler
 * through an sms: URL. Cancel hides the panel.
 */
using iGUI;
using UnityEngine;

public class CampaignAdvancedOptions : MonoBehaviour
{


	//cntCopyToSMS
	public iGUIPanel pnlAdvancedOptions;

	public iGUILabel lblAdvancedOptions;

	public iGUILabel lblCopyToSMS;
	public iGUIButton btnCopyToSMS;

	//cntCloneCampaign
	public iGUIContainer cntCloneCampaign;
	public iGUILabel lblCloneCampaign;
	public iGUIButton btnCloneCampaign;

	//cntClose
	public iGUILabel lblClose;
	public iGUIButton btnClose;

	void Start ()
	{
		//fill out labels
		lblAdvancedOptions.label.text = Language.getString ("_Global.AdvancedOptions").ToUpper ();
		lblCopyToSMS.localize ("Campaigns.CopyToSMS");
		lblCloneCampaign.label.text = (Language.getString ("Campaigns.Clone") + " " + Language.getString ("Campaigns.Campaign")).ToUpper();
		lblClose.label.text = Language.getString ("_Global.Cancel").ToUpper ();

		//disabled clone campaign container
		cntCloneCampaign.enabled = false;

		//bind events to buttons
		btnCopyToSMS.clickCallback = copyToSMS;
		btnCloneCampaign.clickCallback = cloneCampaign;
		btnClose.clickCallback = closeOptionsPanel;
	}

	void copyToSMS (iGUIElement e)
	{
		//prepare campaign message for SMS
		PrepareCampaignMessageSMS prepareMessage = new PrepareCampaignMessageSMS ();
		string message = prepareMessage.hydrateMessageVariables (CampaignEdit.campaign, User.currentUser, null);
		// The message is URL-escaped because it is placed in the URL's body parameter, where
		// spaces or ampersands in the text would otherwise break the parameter.
		string urlMessage = "sms:?body=" + WWW.EscapeURL (message);
		Application.OpenURL (urlMessage);
	}

	void cloneCampaign (iGUIElement e)
	{

	}

	void closeOptionsPanel (iGUIElement e = null)
	{
		pnlAdvancedOptions.setEnabled (false);
	}
}
