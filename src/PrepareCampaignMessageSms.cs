/*
 * Fills placeholder tokens in a campaign's additional message, first with the user's details, then
 * with the contact's.
 */
using System.Text;

public class PrepareCampaignMessageSMS
{
    public string hydrateMessageVariables(Campaign campaign, User user, Contact contact = null){
        StringBuilder builder = new StringBuilder(campaign.additional_message);
        builder.Replace("<ufullname>", user.full_name);
        builder.Replace("<ufirstname>", user.first_name);
        builder.Replace("<ulastname>", user.last_name);
        builder.Replace("<uphone>", user.phone_number);
        builder.Replace("<uemail>", user.email);
        builder.Replace("<uwebsite>", user.website_url);
		if( contact == null )
			contact = new Contact();
        builder.Replace("<fullname>", contact.full_name);
        builder.Replace("<firstname>", contact.first_name);
        builder.Replace("<lastname>", contact.last_name);
        builder.Replace("<phone>", contact.phone_number);
        return builder.ToString();
    }
}
