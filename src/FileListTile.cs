/*
 * Sets up one row of the file list with its name, icon and parent, and forwards a click on its
 * button to onFileSelected with the path it was built with. A null path makes a back row with
 * backIcon; otherwise the icon shows whether the path is a folder. nextIndex is shared by every
 * tile and numbers them in creation order, giving names such as "4-photo.png", so no two tiles
 * share a name.
 */
using System.IO;
using iGUI;
using UnityEngine;

public class FileListTile : MonoBehaviour
{
	
	public iGUIButton button;
	public iGUILabel label;
	public iGUIImage image;
	public iGUIContainer container;
	
	
	public Texture2D folderIcon;
	public Texture2D fileIcon;
	public Texture2D backIcon;
	
	public delegate void SelectedFile (string path);

	public event SelectedFile onFileSelected;

	static int nextIndex;
	int index;
	
	public FileListTile initialize (iGUIListBox listBox, string path)
	{
		index = nextIndex++;
		
		if (path != null)
		{
			var file = new FileInfo (path);
			
			name = index + "-" + file.Name;
			label.label.text = file.Name;
			
			if (Directory.Exists (path))
			{
				image.image = folderIcon;
			} else
			{
				image.image = fileIcon;
			}
		} else
		{
			name = index + "-" + path;
			label.label.text = path;
			
			image.image = backIcon;
		}
		
		transform.parent = listBox.transform;
		
		
		button.clickCallback = (a) => 
		{
			if (onFileSelected != null)
				onFileSelected (path);
			
		};
		
		
		
		listBox.refreshRect ();
		
		return this;
	}
}
