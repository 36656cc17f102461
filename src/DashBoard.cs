/*
 * Shows the signed-in user's dashboard. Begin localizes the labels, points the three navigation
 * buttons at their content panels, and fills in the name, title and point totals. It then requests
 * "user/" so that onLoad can refresh the points and start the avatar download. The point texts and
 * the avatar texture are static caches, so a later visit shows the last known values at once.
 * reset clears these caches on logout. The avatar comes from the user's avatar_location when it is
 * set; otherwise it comes from Gravatar.
 */
using UnityEngine;
using JsonFx.Json;
using System;
using iGUI;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

public class DashBoard : ScratchBehaviour
{
    public iGUIImage imgUserProflePic;
    public iGUILabel lblToday;
    public iGUILabel lblPointsToday;
    public iGUILabel lblWeek;
    public iGUILabel lblPointsThisWeek;
    public iGUILabel lblFirstName;
    public iGUILabel lblTitle;
    public iGUILabel lblPeople;
    public iGUILabel lblGroups;
    public iGUILabel lblCampaigns;
    public iGUIButton btnPeople;
    public iGUIButton btnGroups;
    public iGUIButton btnCampaigns;
    User user;
    private static Texture2D imageTexture;

    /// <summary>
    /// The cached static texts and texture are shown first so the page isn't empty while the
    /// "user/" request runs; onLoad replaces them when the response arrives.
    /// </summary>
    public override void Begin(object args)
    {
        user = User.currentUser;
        title = "Dashboard.PageName";
        lblToday.localize("Dashboard.Today");
        lblWeek.localize("Dashboard.Week");
        lblPeople.localize("People.PageName");
        lblPeople.label.text = lblPeople.label.text.ToUpper();
        lblGroups.localize("Groups.PageName");
        lblGroups.label.text = lblGroups.label.text.ToUpper();
        lblCampaigns.localize("Campaigns.PageName");
        Root.changePanelButtonState(Root.PanelButtonState.Default, Root.PanelAction.None);

        // userData carries the content panel path that each button opens; the shared
        // onDashBoardButtonClick reads it back, so a new button needs only a path and the same
        // callback.
        btnPeople.userData = "crm/people";
        btnGroups.userData = "groups/groups";
        btnCampaigns.userData = "campaign/campaign";

        btnPeople.clickCallback += onDashBoardButtonClick;
        btnGroups.clickCallback += onDashBoardButtonClick;
        btnCampaigns.clickCallback += onDashBoardButtonClick;

        // The welcome string is joined directly to first_name and "!", so any spacing must come
        // from the localized text.
        lblFirstName.label.text = Language.getString("Dashboard.Welcome") + user.first_name + "!";
        lblTitle.label.text = user.title;
        lblPointsToday.label.text = textsToday;
        lblPointsThisWeek.label.text = textsThisWeek;

        if (imageTexture != null)
        {
            imgUserProflePic.image = imageTexture;
        }

        StartCoroutine(Router.genericRoute("user/", onLoad));
    }

    void onDashBoardButtonClick(iGUIElement caller)
    {
        Root.closePanels();
        Root.loadContentPanel(caller.userData.ToString(), true);
    }

    /// <summary>
    /// A null response skips the point update but still starts the avatar fetch; a non-success
    /// response returns before both.
    /// </summary>
    void onLoad(Response response)
    {
        if (response != null)
        {
            if (response.responseType != "success")
            {
                return;
            }

            var data = response.data;

            // Points come from the freshly returned user, while the avatar coroutines still read
            // avatar_location and email from the user field set in Begin.
            User user = data["user"].toEntity<User>();

            int pointsToday = user.pointsToday;
            String textToday = pointsToday.ToString();
            lblPointsToday.label.text = textToday;

            // Kept in the static so the next Begin can show this value before its own request
            // completes.
            textsToday = textToday;

            int pointsThisWeek = user.pointsThisWeek;
            string textThisWeek = pointsThisWeek.ToString();
            lblPointsThisWeek.label.text = textThisWeek;

            textsThisWeek = textThisWeek;
        }

        try
        {
            StartCoroutine(getAvatarImage());
        }
        catch { }
    }

    /// <summary>
    /// Called on logout; clears the static point texts and avatar texture so the next Begin does
    /// not show them.
    /// </summary>
    public static void reset()
    {
        textsThisWeek = null;
        textsToday = null;
        imageTexture = null;
    }

    /// <summary>
    /// Holds "---" until the first successful onLoad.
    /// </summary>
    private static String textsToday = "---";
    private static String textsThisWeek = "---";

    private IEnumerator getAvatarImage()
    {

        // With no stored avatar, the Gravatar lookup takes over and this coroutine ends.
        if (string.IsNullOrEmpty(user.avatar_location))
        { //no image from user object
            StartCoroutine(getGravatarImage());
            yield break;
        }

        string imageURL = "http://media-host.example/img/user_avatar/" + user.avatar_location;
        WWW www = new WWW(imageURL);
        yield return www;
        // A failed download keeps the current picture.
        if (www.error != null)
            yield break;
        imgUserProflePic.image = imageTexture = www.texture;
    }

    private IEnumerator getGravatarImage()
    {
        // Gravatar's d parameter names the fallback image, here the company logo built from
        // user.company; it is URL-escaped because it sits inside the query string.
        string escapedDefaultImage = WWW.EscapeURL("http://media-host.example/img/company/" + user.company + "/company-logo.png");

        // Gravatar looks images up by the lowercase hex MD5 of the email; CalculateMD5Hash returns
        // uppercase digits, hence ToLower.
        WWW www = new WWW("http://www.gravatar.com/avatar/" + CalculateMD5Hash(user.email).ToLower() + "?d=" + escapedDefaultImage);
        yield return www;

        // A failed download or a missing texture keeps the current picture.
        if (www.error != null || www.texture == null)
        {
            yield break;
        }

        imgUserProflePic.image = imageTexture = www.texture;
    }

    /// <summary>
    /// Encodes the input as ASCII (non-ASCII characters become '?'), hashes it with MD5, and writes
    /// each of the 16 bytes as two uppercase hex digits, giving 32 characters; for example, byte
    /// 0x0A becomes "0A".
    /// </summary>
    string CalculateMD5Hash(string input)
    {
        // step 1, calculate MD5 hash from input
        MD5 md5 = MD5.Create();
        byte[] inputBytes = Encoding.ASCII.GetBytes(input);
        byte[] hash = md5.ComputeHash(inputBytes);

        // step 2, convert byte array to hex string
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < hash.Length; i++)
        {
            sb.Append(hash[i].ToString("X2"));
        }
        return sb.ToString();
    }
}
