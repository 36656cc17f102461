/*
 * Lets the user browse folders and pick an image, then shrinks that image to fit outputDimensions,
 * encodes it as PNG and posts it as the user's avatar. Start chooses a home folder for the
 * platform and lists it. listFiles rebuilds listBox with a back tile, the subfolders and the
 * matching image files. Each tile's handler either lists the chosen folder or starts loadPicture,
 * which shows the picture in image and hands its texture to upload for scaling, encoding and
 * sending. currentDir holds the listed folder and is read when the back tile is chosen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using iGUI;
using UnityEngine;

public class FileBrowser : MonoBehaviour
{
	public iGUIListBox listBox;

	public iGUIImage image;

	public Rect outputDimensions;

	public iGUIContainer overallContainer;

	string home;
	string currentDir;

	iGUIPanel parentElement;

	iGUIPanel container;
	


	public void Start ()
	{


		container = GetComponent<iGUIPanel> ();
		
		
		
		image.setWidth( outputDimensions.width);
		
		image.setHeight( outputDimensions.height);
		
		// Desktop home is HOME on macOS and Unix, and otherwise HOMEDRIVE joined with HOMEPATH;
		// the Android and iPhone checks below replace it.
		home = System.Environment.OSVersion.Platform == PlatformID.MacOSX
			|| System.Environment.OSVersion.Platform == PlatformID.Unix
			? System.Environment.GetEnvironmentVariable("HOME")
			: System.Environment.ExpandEnvironmentVariables("%HOMEDRIVE%%HOMEPATH%");
		
		if(Application.platform == RuntimePlatform.Android)
			home = "/mnt/sdcard";
		else if (Application.platform == RuntimePlatform.IPhonePlayer)
			home = "/private/var/root/Media/DCIM";
		
		// The panel gets the screen height left after the panel bar and the preview image.
		container.setHeight(Screen.height - Root.instance.cntPanelBar.rect.height-outputDimensions.height);

		listFiles (home);


	}

	public void listFiles (string path)
	{
		currentDir = path;


		container.label.text = currentDir;

		Debug.Log ("LOADING PATH: " + path);
		listBox.removeAll ();
		
		var returnImmediately = false;
		
		
		// The back tile is built with a null path; choosing it lists the parent of currentDir, and
		// does nothing at a root, where Parent is null.
		Extensions.loadPrefab<FileListTile> (this, "Content Panels/settings/File List Tile").initialize (listBox, null).onFileSelected += (path_) => 
		{
			var parent = new DirectoryInfo (currentDir).Parent;
			
			if (parent != null)
			{
				returnImmediately = true;
				listFiles (parent.FullName);
			}
		};
		
		if (returnImmediately)
		return;

		// Folders come first, in the order Directory returns them, followed by image files already
		// sorted by GetFiles.
		var fileList = Directory.GetDirectories (path).ToList ();
		
		fileList.AddRange (GetFiles (path, "*.gif|*.jpg|*.tiff|*.png", SearchOption.TopDirectoryOnly));
		
		foreach (var fullPath in fileList) 
		{
			var tile = Extensions.loadPrefab<FileListTile> (this, "Content Panels/settings/File List Tile");
			tile.initialize (listBox, fullPath);
			tile.onFileSelected += (path_) => 
			{


				// The check runs at click time, so a folder opens as a new listing and anything
				// else is loaded as a picture.
				if (Directory.Exists (fullPath))
				{
					listFiles (fullPath);
				} else
				{
					StartCoroutine(loadPicture(fullPath));
				}
			};
			
		}

	
	}
	
	/// <summary>
	/// Runs Directory.GetFiles once per '|'-separated pattern and sorts the combined list; for
	/// example "*.gif|*.jpg" makes two searches whose results are merged before sorting.
	/// </summary>
	public static string[] GetFiles(string path, string searchPattern, SearchOption searchOption)
	{
		string[] searchPatterns = searchPattern.Split('|');
		List<string> files = new List<string>();
		foreach (string sp in searchPatterns)
			files.AddRange(Directory.GetFiles(path, sp, searchOption));
		files.Sort();
		return files.ToArray();
	}

	public IEnumerator loadPicture(string path)
	{
		var www = new WWW("file:///" + path);
		yield return www; // must wait
		
		// Frees the texture currently shown before the new one is assigned.
		Destroy(image.image);
		
		yield return new WaitForEndOfFrame();
		
		image.image = www.texture;
		
		StartCoroutine(upload(www.texture));
	}

	public IEnumerator upload(Texture2D img)
	{
		User user = User.currentUser;

		Rect dummy = new Rect(0, 0, img.width, img.height);

		// Fits the image inside outputDimensions while keeping its aspect ratio, width first and
		// then height: 1000x3000 into 500x500 gives ratio 2 and 500x1500, then ratio 3 and 166x500
		// after flooring; an equal side gives ratio 1 and no change.
		if(dummy.width >= outputDimensions.width)
		{
			float ratio = dummy.width / outputDimensions.width;
			dummy.width = Mathf.Floor(dummy.width / ratio);
			dummy.height = Mathf.Floor(dummy.height / ratio);
		}

		if(dummy.height >= outputDimensions.height)
		{
			float ratio = dummy.height / outputDimensions.height;
			dummy.width = Mathf.Floor(dummy.width / ratio);
			dummy.height = Mathf.Floor(dummy.height / ratio);
		}

		Utilities.TextureScale.Bilinear(img, (int)dummy.width, (int)dummy.height);
		
		// img is freed right after encoding, so only bytes is used from here on.
		var bytes = img.EncodeToPNG ();
		Destroy (img);
		
		var form = new WWWForm ();
		
		// The file is named after the username, and avatar_location is set to the same name and
		// saved through user.update before the upload request starts.
		form.AddBinaryData ("image-file", bytes, user.username + ".png", "image/png");
		user.avatar_location = user.username + ".png";
		user.update ("local_id", false);

		StartCoroutine (Router.genericRoute ("settings/change-image/", form, onImageUpload));
		
		yield break;
	}
	
	void onImageUpload (Response response)
	{

	}
}
