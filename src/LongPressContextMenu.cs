/*
 * Shows a modal list of text options. A static show loads the menu prefab from Resources, parents
 * it under Root and starts init as a coroutine, so the menu appears frames after show returns.
 * init builds one item per entry, sizes the menu and wires the click catcher to hide. The static
 * instance and IsVisible track the open menu, and hide clears both.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using iGUI;
using System.Linq;

public class LongPressContextMenu : MonoBehaviour {

	private const string PATH_TO_RESOURCE = "Custom Components/Long Press Context Menu/Long Press Context Menu";
	private const string PATH_TO_TILE = "Custom Components/Long Press Context Menu/Context Menu Item";

	private static LongPressContextMenu instance;
	public static bool IsVisible;

	private Dictionary<string, OnItemSelected> items;

	public iGUIImage clickEater;
	public iGUIListBox listBox;
	public LongPressContextMenuItem itemPrefab;
	public iGUIContainer cntRoot;

	public float maxMenuHeight;

	public delegate void OnItemSelected (int item);

	private IEnumerator init (Dictionary<string, OnItemSelected> items) {

		iGUIContainer container = this.GetComponent<iGUIContainer>();
		yield return container;
		this.items = items;

		float itemHeight = 0f;

		int i = 0;
		foreach (KeyValuePair<string, OnItemSelected> item in items) {
			LongPressContextMenuItem menuItem = (LongPressContextMenuItem)Instantiate(itemPrefab);
			yield return menuItem;
			yield return StartCoroutine(menuItem.init(item.Key, i, item.Value));
			menuItem.transform.parent = listBox.transform;
			if (i == 0) {
				itemHeight = menuItem.GetComponent<iGUIContainer>().getAbsoluteRect().height;
			}
			i++;
		}

		float desiredHeight = itemHeight * items.Count;
		// The menu is as tall as all items together, clamped between one item and maxMenuHeight of
		// the screen. Example: five 40-high items on an 800 screen with 0.2 give min(200, 160) =
		// 160.
		float resolvedHeight = Mathf.Clamp(desiredHeight, itemHeight * 1, (Screen.height * maxMenuHeight));

		cntRoot.setHeight(resolvedHeight);
		ScratchBehaviour.refresh();
		clickEater.clickCallback = delegate (iGUIElement e) {
			hide();
		};
	
		IsVisible = true;
	}

	private static IEnumerator _show (Dictionary<string, OnItemSelected> items) {
		LongPressContextMenu menu = (LongPressContextMenu)Instantiate(Resources.Load(PATH_TO_RESOURCE, typeof(LongPressContextMenu)));
		yield return menu;
		menu.transform.parent = Root.instance.transform;       
		iGUIRoot.instance.StartCoroutine(menu.init(items));
		instance = menu;
	}

	public static void show (Dictionary<string, OnItemSelected> items) {
		iGUIRoot.instance.StartCoroutine(_show(items));
	}

	public static void show (List<string> items, OnItemSelected callback) {
		// ToDictionary throws on repeated strings, so every option must be unique; all options
		// share one callback and are told apart by index.
		Dictionary<string, OnItemSelected> dict = items.ToDictionary(key => key, value => callback);
		show(dict);
	}

	public static void hide () {
		// Needs a shown menu: once instance is null, a further call throws.
		iGUIRoot.instance.removeElement(instance.GetComponent<iGUIContainer>());
		instance = null;
		IsVisible = false;
	}

}
