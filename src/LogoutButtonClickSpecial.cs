/*
 * Logs the user out by clearing navigation, stored credentials and dashboard caches, starting the
 * server logout, then opening the login panel.
 */
using UnityEngine;
using iGUI;

public class LogoutButtonClickSpecial : OnButtonClickSpecial
{
    public override void invoke()
    {
        Root.clearNavStack();
        PlayerPrefs.DeleteKey("last_password");
        PlayerPrefs.DeleteKey("session_token");
        DashBoard.reset();
        StartCoroutine(Router.userLogout());
        
        Root.loadContentPanel("user/login", true);
    }
}
