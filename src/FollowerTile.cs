/*
 * Fills one user row in a follower or following list and toggles following for that user. Begin
 * reads args[0] as the followers-screen flag, shows name and title, loads the avatar and wires the
 * toggle button. The avatar comes from avatar_location on the app's server or, when that is null,
 * from Gravatar by the MD5 of the email. A toggle flips isFollowing, sends a follow or unfollow
 * request, redraws the sign or removes the row, then raises onFollowStatusChanged with the new
 * state.
 */
using iGUI;
using UnityEngine;
using System.Collections;
using System.Security.Cryptography;
using System.Text;

public class FollowerTile : ListBoxPrefabTile
{
	public delegate void OnFollowStatusChanged (bool isFollowing);

	public event OnFollowStatusChanged onFollowStatusChanged;

	public iGUIPanel pnlTile;
	public iGUIImage imgUserProflePic;
	public iGUILabel lblFullName;
	public iGUILabel lblTitle;
	public iGUIButton btnFollowToggle;
	public iGUIImage imgFollowToggle;

	private User user;
	private float tileHeight = 0.13f;
	private bool isOnFollowersScreen;

	protected override void Begin (object[] args)
	{
		isOnFollowersScreen = ((bool)args[0]);

		user = (User)this.entity;
		
		// Rows shown outside the followers screen are marked as followed without asking the
		// server.
		if (!isOnFollowersScreen)
			user.isFollowing = true;

		lblFullName.label.text = user.full_name;
		lblTitle.label.text = user.title;
		
		StartCoroutine (getAvatarImage ());

		btnFollowToggle.clickCallback = btnFollowToggleClickCallback;

		showProperIcon ();
	}

	void showProperIcon ()
	{
		// A minus means the user is followed and a click will unfollow; a plus means the opposite.
		if (user.isFollowing == true)
			btnFollowToggle.label.text = "-";
		else
			btnFollowToggle.label.text = "+";
	}

	IEnumerator getAvatarImage ()
	{
		if (user.avatar_location == null) 
		{
			StartCoroutine (getGravatarImage ());
			yield break;
		}
		var www = new WWW ("http://app.example/img/user_avatar/" + user.avatar_location);
		
		yield return www;
		
		imgUserProflePic.image = www.texture;
	}

	IEnumerator getGravatarImage ()
	{
		var www = new WWW ("http://www.gravatar.com/avatar/" + CalculateMD5Hash (user.email).ToLower() + "?d=retro");
		
		yield return www;
		// Leaves the current picture in place when no texture came back.
		if (www.texture == null)
			yield break;
		
		imgUserProflePic.image = www.texture;
		
		
	}

	/// <summary>
	/// Returns the 32-character hex digest in uppercase, two characters per byte from "X2"; the
	/// caller lowers it.
	/// </summary>
	string CalculateMD5Hash (string input)
	{
		// step 1, calculate MD5 hash from input
		MD5 md5 = System.Security.Cryptography.MD5.Create ();
		byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes (input);
		byte[] hash = md5.ComputeHash (inputBytes);
		
		// step 2, convert byte array to hex string
		StringBuilder sb = new StringBuilder ();
		for (int i = 0; i < hash.Length; i++) {
			sb.Append (hash [i].ToString ("X2"));
		}
		return sb.ToString ();
	}

	void btnFollowToggleClickCallback (iGUIElement a)
	{
		// The flag is flipped before the request is chosen, so true here means a follow request is
		// sent.
		user.isFollowing = !user.isFollowing;

		if (user.isFollowing) 
			//Follow
			StartCoroutine (Router.genericRoute ("social/follow/" + user.id + "/", (Response response) => { }));
		else 
			//Unfollow
			StartCoroutine (Router.genericRoute ("social/unfollow/" + user.id + "/", (Response response) => { }));

		// On the followers screen the row stays and its sign is redrawn; elsewhere every row
		// starts followed, so the toggle is an unfollow and the row is removed.
		if (isOnFollowersScreen)
			showProperIcon();
		else
			listBox.removeElement(container);

		if (onFollowStatusChanged != null)
			onFollowStatusChanged(user.isFollowing);
	}
}
