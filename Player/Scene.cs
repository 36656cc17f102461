// The start: builds the main scene as the app's Unity scene did (the scene file is not in the repo).
using System;
using UnityEngine;
using iGUI;

public static class Scene
{
	// Root's header and side-menu elements, nested as the designer placed them: "parent: children".
	static readonly string[] nesting = {
		"cntWholeContainer: cntPanelBar cntContentLoader btnClickConsumer",
		"cntPanelBar: cntHamburger cntBack cntPanelTitleArea cntSearch cntPlus cntDone",
		"cntHamburger: btnHamburger", "cntBack: btnBack", "cntPanelTitleArea: lblPageTitle",
		"cntSearch: btnSearch txtSearch btnSearchClear", "cntPlus: btnPlus", "cntDone: btnDone lblDone",
		"cntContentLoader: pnlContent", "pnlNavigation: lstNavigation",
		"container: loadingIndicator"
	};

	public static Root Build()
	{
		// Every component goes onto this one object, and Root's router and database fields are
		// then set by hand.
		GameObject layout = new GameObject("Root Layout");
		layout.AddComponent<iGUIRoot>();
		Root root = layout.AddComponent<Root>();
		root.router = layout.AddComponent<Router>();
		root.router.wwwHandshakeTimeout = 10;
		root.database = layout.AddComponent<Database>();
		root.database.sqlightSchema = (TextAsset)Resources.Load("Database/schema", typeof(TextAsset));
		layout.AddComponent<SynctransactionHopper>();
		layout.AddComponent<KeyboardManger>();
		layout.AddComponent<LoadingIndicator>();
		NavigationMenu menu = layout.AddComponent<NavigationMenu>();
		// The menu's own list box is destroyed and replaced by Root's lstNavigation, which the
		// nesting below places under pnlNavigation.
		UnityEngine.Object.Destroy(menu.NavigationListBox.gameObject);
		menu.NavigationListBox = root.lstNavigation;
		foreach (string line in nesting)
		{
			// Dropping the colon and splitting on spaces puts the parent first and its children
			// after, so "cntBack: btnBack" gives [cntBack, btnBack].
			string[] names = line.Replace(":", "").Split(' ');
			// Every name is looked up from the layout root, so the order of the lines does not
			// matter; a child that is not found is null, and setting its parent throws.
			Transform parent = find(layout.transform, names[0]);
			for (int i = 1; i < names.Length; i++)
				find(layout.transform, names[i]).parent = parent;
		}
		// Each handler gets the button itself and ignores the event argument.
		root.btnClickConsumer.clickCallback += e => root.btnClickConsumer_Click(root.btnClickConsumer);
		root.btnHamburger.clickCallback += e => root.btnHamburger_Click(root.btnHamburger);
		root.btnPlus.clickCallback += e => root.btnPlus_Click(root.btnPlus);
		return root;
	}

	/// <summary>
	/// Searches depth-first, checking the node itself before its children in order; returns the
	/// first match, or null when there is none.
	/// </summary>
	static Transform find(Transform parent, string name)
	{
		if (parent.name == name)
			return parent;
		foreach (Transform child in parent)
		{
			Transform found = find(child, name);
			if (found != null)
				return found;
		}
		return null;
	}
}
