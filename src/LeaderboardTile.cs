/*
 * Shows one user as a leaderboard row, with their name, title, points today and points this week,
 * and loads their picture in the background. Begin fills the labels and then starts
 * getAvatarImage. If the user has no stored avatar, that method hands off to getGravatarImage,
 * which requests an image keyed by the MD5 hash of the user's email.
 */
using iGUI;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class LeaderboardTile : ListBoxPrefabTile {
	public iGUIPanel pnlTile;
	public iGUIImage imgProfile;
	public iGUILabel lblFullName;
	public iGUILabel lblTitle;
	public iGUILabel lblTodayCount;
	public iGUILabel lblWeekCount;
	public iGUIContainer cntImageContainer;

	protected User user;

	override protected void Begin(object[] args) {
		// When the arguments are a User array, its first element is used; otherwise the tile's
		// bound entity is cast to User.
		user = ((args is User[]) ? ((User[])args)[0] : ((User)entity));

		name = index + "-" + user.full_name;
		lblFullName.label.text = user.full_name;
		lblTitle.label.text = user.title;
		lblTodayCount.label.text = user.pointsToday.ToString();
		lblWeekCount.label.text = user.pointsThisWeek.ToString();
		StartCoroutine(getAvatarImage());
	}

	IEnumerator getAvatarImage() {
		// With no stored avatar location, the email-hash image request is used instead and this
		// coroutine ends at once.
		if (user.avatar_location == null) {
			StartCoroutine(getGravatarImage());
			yield break;
		}

		WWW www = new WWW("http://avatars.example/img/user_avatar/" + user.avatar_location);
		yield return www;
		while (!www.isDone) {
			yield return null;
		}
		// The image is applied only when the request reports no error; on failure the tile keeps
		// its current image.
		if (string.IsNullOrEmpty(www.error)) {
			imgProfile.image = www.texture;
			Destroy(www.texture);
		}
	}

	IEnumerator getGravatarImage() {
		// The hash is lowercased before it goes into the request, because CalculateMD5Hash returns
		// uppercase hex.
		WWW www = new WWW("http://www.gravatar.com/avatar/" + CalculateMD5Hash(user.email).ToLower() + "?d=retro&s=1");
		yield return www;
		if (www.texture == null)
			yield break;

		imgProfile.image = www.texture;
		Destroy(www.texture);
	}


	/// <summary>
	/// Encodes the input as ASCII and hashes it to 16 bytes. Each byte becomes two uppercase hex
	/// digits ("X2", so 0x0A becomes "0A"), which gives a 32-character string.
	/// </summary>
	string CalculateMD5Hash(string input) {
		// step 1, calculate MD5 hash from input
		MD5 md5 = MD5.Create();
		byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
		byte[] hash = md5.ComputeHash(inputBytes);
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < hash.Length; i++) {
			sb.Append(hash[i].ToString("X2"));
		}
		return sb.ToString();
	}
}
