/*
 * Sets up one menu row. It waits a frame, has SizeByScreenHeight resize the row, names the object
 * after its index and shows the text. On click it passes the index to the callback, then hides the
 * whole menu.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using iGUI;

public class LongPressContextMenuItem : MonoBehaviour {

	public iGUIButton btnTrigger;

	private int index;

	public void Start () {
	}

	public IEnumerator init (string item, int index, LongPressContextMenu.OnItemSelected callback) {

		SizeByScreenHeight container = this.GetComponent<SizeByScreenHeight>();
		yield return container;
		container.setNewHeight();
		name = index.ToString();
		btnTrigger.label.text = item;
		this.index = index;

		btnTrigger.clickCallback = delegate(iGUIElement caller) {
			callback(index);
			LongPressContextMenu.hide();
		};
	}

}
