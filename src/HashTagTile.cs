/*
 * Tile that shows one hash tag with a remove button. initialize must run first: it stores the
 * parent, prepares a ContactGroupSubscription carrying the tag's id, sets the label, and reparents
 * the tile under the parent container.
 */
using System.Collections.Generic;
using UnityEngine;
using iGUI;

public class HashTagTile : MonoBehaviour {
	
	iGUIContainer container;
	iGUIContainer parentContainer;
	
	[HideInInspector]
	public HashTag hashTag;
	
	[HideInInspector]
	public ContactGroupSubscription subscription;
	
	public iGUILabel label;
	public iGUIButton button;
	
	public static List < HashTagTile > tiles = new List < HashTagTile > ();
	
	public void initialize (iGUIContainer parentContainer, HashTag hashTag) {
		
		this.parentContainer = parentContainer;
		this.container = base.GetComponent<iGUIContainer>();
		this.hashTag = hashTag;
		this.subscription = new ContactGroupSubscription();
		subscription.hash_tag_id = hashTag.id.Value;
		
		label.label.text = hashTag.tag;
		
		button.clickCallback += delegate(iGUIElement a) {
			this.remove();
		};
		
		this.addToParent ();
	}
	
	private void addToParent () {
		// attach tile to the parent container
		this.transform.parent = this.parentContainer.transform;
		// Example: a count of 2 and tag "vip" give the name "2-vip".
		this.name = tiles.Count + "-" + hashTag.tag;
	}

	private void remove () {
		// The click removes this tile's own container from the parent it was attached to.
		this.parentContainer.removeElement (this.container);
	}
	
	public static void reset () {
		tiles = new List< HashTagTile >();
	}
}
