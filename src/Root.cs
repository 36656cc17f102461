/*
 * Runs the app shell: a header bar whose buttons follow a flags state, a content area filled from
 * prefabs under Resources "Content Panels/", a stack of visited panel paths, and a side menu
 * opened by swiping or the hamburger button. Start stores the static instance, and every static
 * method reads it, so they only work once Start has run. Update redoes the layout when the screen
 * width changes, slides the content container toward swipeCoordinates[activePanel], and turns
 * single-touch moves into swipes. loadContentPanel pushes a path and starts a coroutine that swaps
 * pnlContent; goBack pops.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using iGUI;

public class Root : MonoBehaviour
{
	/// <summary>
	/// Side panel width is 66% of screen width but at least minimumSidePanelWidth: 1000 px gives
	/// 660, while 400 px gives 264, which is raised to 300.
	/// </summary>
	private const float sidePanelRatio = .66f;
	private const float minimumSidePanelWidth = 300f;
	private const float animationSpeed = .175f;

	/// <summary>
	/// Buttons are set per flag in changePanelButtonState, while Update compares the whole value,
	/// so the combined members matter there.
	/// </summary>
	[Flags]
	public enum PanelButtonState
	{
		Default = 1 << 0,
		ActionEnabled = 1 << 1,
		SearchEnabled = 1 << 2,
		Blank = 1 << 3,
		Back = 1 << 4,
		ActionWithSearch = ActionEnabled | SearchEnabled,
		DefaultWithSearch = Default | SearchEnabled,
		BackWithSearch = Back | SearchEnabled,
		BackWithSearchAndAction = Back | SearchEnabled | ActionEnabled
	};

	public enum PanelAction
	{
		None, NewRecruit, NewGroup, NewCampaign, Custom, Done
	};

	[HideInInspector]
	public iGUITextfield txtSearch;
	[HideInInspector]
	public iGUIButton btnSearchClear;
	[HideInInspector]
	public iGUIContainer cntPanelTitleArea;
	[HideInInspector]
	public iGUIContainer cntPlus;
	[HideInInspector]
	public iGUIContainer cntHamburger;
	[HideInInspector]
	public iGUIContainer cntSearch;
	[HideInInspector]
	public iGUIContainer cntBack;
	[HideInInspector]
	public iGUIContainer cntDone;
	[HideInInspector]
	public iGUIButton btnPlus;
	[HideInInspector]
	public iGUIButton btnHamburger;
	[HideInInspector]
	public iGUIButton btnSearch;
	[HideInInspector]
	public iGUIButton btnBack;
	[HideInInspector]
	public iGUIButton btnDone;
	[HideInInspector]
	public iGUILabel lblDone;
	[HideInInspector]
	public iGUILabel lblPageTitle;
	[HideInInspector]
	public iGUIContainer cntPanelBar;
	[HideInInspector]
	public iGUIContainer cntContentLoader;

	[HideInInspector]
	public iGUIButton btnClickConsumer;

	[HideInInspector]
	public iGUIContainer cntWholeContainer;
	[HideInInspector]
	public iGUIElement pnlContent;

	[HideInInspector]
	public iGUIPanel pnlNavigation;

	[HideInInspector]
	public iGUIListBox lstNavigation;

	[HideInInspector]
	public iGUIRoot root;

	public Router router;
	public Database database;

	/// <summary>
	/// Paths of visited panels, newest last; goBack reads the top two entries.
	/// </summary>
	public static List<string> navStack = new List<string>();
	private float calculatedSidePanelWidth;
	private static PanelButtonState panelButtonState = PanelButtonState.Blank;
	private static PanelAction plusButtonAction = PanelAction.None;
	/// <summary>
	/// Content container x positions indexed by activePanel: index 0 shifts right by the side panel
	/// width to show the menu, 1 is centered, 2 shifts left.
	/// </summary>
	private float[] swipeCoordinates;
	/// <summary>
	/// Starts at 1, centered; swipeRight moves it to 0 and swipeLeft or closePanels back to 1.
	/// </summary>
	private int activePanel = 1;
	/// <summary>
	/// Limits each touch to one swipe; cleared when the touch ends, is cancelled, or the touch
	/// count is not 1.
	/// </summary>
	private bool hasAlreadySwiped = false;
	private bool isTweening = false;
	internal static Root instance;
	/// <summary>
	/// Starts at 0, so the first Update with a nonzero width runs setScreenMath.
	/// </summary>
	private float lastScreenWidth;
	private string currentPanelPath;

	/** <summary>
	Changes the image and function of the buttons on the left and right of the header bar.
	</summary> */
	public static void changePanelButtonState(PanelButtonState state, PanelAction action = PanelAction.None)
	{
		// The state is stored even if the button update below throws, because Update and
		// btnPlus_Click read these fields.
		panelButtonState = state;
		plusButtonAction = action;

		try
		{
			// Enum.GetValues returns values sorted by size (1, 2, 4, 5, 6, 8, 16, 20, 22), so a
			// later flag overrides an earlier one: for BackWithSearchAndAction the ActionEnabled
			// case shows plus, then the Back case hides it again unless action is Custom.
			Array states = System.Enum.GetValues(typeof(PanelButtonState));

			foreach (PanelButtonState value in states)
			{
				// Combined members masked with state only reach a case when the result is a single
				// flag, repeating the same settings.
				switch (state & value)
				{
					case PanelButtonState.Default:
					{
						instance.cntHamburger.enabled = true;
						instance.cntPlus.enabled = instance.cntBack.enabled = instance.cntDone.enabled = false;
					} break;

					case PanelButtonState.ActionEnabled:
					{
						instance.cntHamburger.enabled = instance.cntPlus.enabled = true;
						instance.cntBack.enabled = instance.cntDone.enabled = false;
					} break;

					case PanelButtonState.Blank:
					{
						instance.cntHamburger.enabled = instance.cntPlus.enabled = instance.cntBack.enabled = instance.cntDone.enabled = false;
					} break;

					case PanelButtonState.Back:
					{
						instance.cntHamburger.enabled = instance.cntPlus.enabled = false;
						
						instance.cntBack.enabled = true;

						// Custom keeps the plus button on a Back header; btnPlus_Click then
						// forwards to the panel's onPlusButtonClicked.
						if(action == PanelAction.Custom)
						{
							instance.cntPlus.enabled = true;
						}

						if (action == PanelAction.Done)
						{
							instance.cntDone.enabled = true;
						}
						else
						{
							instance.cntDone.enabled = false;
						}
					} break;
				}
			}

			// Search is shown exactly when the SearchEnabled bit is set, whatever the other flags.
			instance.cntSearch.enabled = (state & PanelButtonState.SearchEnabled) == 0 ? false : true;

		}
		catch(Exception) 
		{ 
		}
	}

	public void Start()
	{
		// Set before lblDone.localize and the first panel's lookups.
		LanguageManager.Instance.SetDefaultLanguage("en-US");
		// Must precede changePanelButtonState and loadContentPanel below, which both go through
		// instance.
		instance = this;

		this.pnlNavigation.enabled = true;
		this.lstNavigation.enabled = false;
		this.btnClickConsumer.enabled = true;
		this.cntContentLoader.enabled = true;
		this.lblDone.localize("_Global.Done");

		Root.changePanelButtonState(PanelButtonState.Blank, PanelAction.None);

		// The handlers look up ScratchBehaviour at click time, so they follow whichever panel is
		// loaded.
		btnBack.clickCallback = delegate(iGUIElement a) 
		{
			pnlContent.GetComponent<ScratchBehaviour>().onBackButtonClicked();
		};

		btnDone.clickCallback = delegate(iGUIElement a)
		{
			pnlContent.GetComponent<ScratchBehaviour>().onDoneButtonClicked();
		};

		Root.loadContentPanel("user/login");
	}

	private void setScreenMath()
	{
		// Puts activePanel back to 1 before the coordinates are rebuilt.
		Root.closePanels();
		this.lastScreenWidth = Screen.width;
		this.cntWholeContainer.setWidth(Screen.width);

		float calculatedWidthAttempt = Screen.width * sidePanelRatio;
		calculatedSidePanelWidth = Mathf.Clamp(calculatedWidthAttempt, minimumSidePanelWidth, calculatedWidthAttempt);
		// For a 1000 px screen this gives {660, 0, -660}.
		swipeCoordinates = new float[] { calculatedSidePanelWidth, 0, -calculatedSidePanelWidth };

		this.pnlNavigation.setWidth(this.calculatedSidePanelWidth);
		this.cntContentLoader.setWidth(Screen.width);
		this.pnlNavigation.setX(0);
		this.pnlNavigation.setLayer(0);
		this.cntContentLoader.setLayer(1);
		this.root.refreshRect();
	}

	public void Update()
	{
		if (Screen.width != lastScreenWidth)
		{
			setScreenMath();
		}
		if (Input.GetKeyDown("escape"))
		{
			// android supports backbutton down which triggers escape
			pnlContent.GetComponent<ScratchBehaviour>().onBackButtonClicked();
		}
		// Each frame moves the container toward swipeCoordinates[activePanel] and snaps it onto
		// the target once within 1 px, ending the tween.
		if (isTweening == true)
		{
			Vector2 lhs = new Vector2(this.cntContentLoader.positionAndSize.x, 0);
			Vector2 rhs = new Vector2(this.swipeCoordinates[activePanel], 0);
			this.cntContentLoader.setPosition(iTweeniGUI.Vector2Update(lhs, rhs, animationSpeed / Time.deltaTime));

			lhs = new Vector2(this.cntContentLoader.positionAndSize.x, 0);

			if (Vector2.Distance(lhs, rhs) <= 1)
			{
				this.isTweening = false;
				this.cntContentLoader.setPosition(rhs);
			}
		}

		// Swipes only work when the state equals Default or ActionEnabled exactly; combined states
		// such as DefaultWithSearch or ActionWithSearch disable them.
		if (panelButtonState != PanelButtonState.Default && panelButtonState != PanelButtonState.ActionEnabled)
		{
			return;
		}

		if (Input.touchCount != 1)
		{
			hasAlreadySwiped = false;
			return;
		}

		Touch touch = Input.touches[0];

		switch (touch.phase)
		{
			// The swipe fires on the first Moved phase; direction comes from
			// GestureManager.gestureId.
			case TouchPhase.Moved:
			{
				if (this.hasAlreadySwiped)
				{
					return;
				}

				this.swipeCallback();
			}
			break;

			case TouchPhase.Canceled:
			case TouchPhase.Ended:
			{
				this.hasAlreadySwiped = false;
			}
			break;
		}
	}

	/** <summary>
	Create a content panel with the given prefab name and add it to the navigation stack.
	</summary> */
	public static void loadContentPanel(string prefabPath, bool addToNavStack = true)
	{
		// This overload closes the menu before loading; passing null as args resolves to the
		// three-argument overload, avoiding recursion.
		Root.closePanels();
		Root.loadContentPanel(prefabPath, null, addToNavStack);
	}

    public static void loadContentPanel(string prefabPath, object args)
    {
        loadContentPanel(prefabPath, args, true);
    }

	/** <summary>
	Load a content panel by prefab path, optionally adding it to the nav stack.
	</summary> */
    public static void loadContentPanel(string prefabPath, object args, bool addToNavStack)
    {
        // Pushed before loading, even when the coroutine then finds the path already shown.
        if (addToNavStack)
        {
            navStack.Add(prefabPath);
        }

        instance.StartCoroutine(beginCoroutinePanelLoad(prefabPath, args));
    }

	/** <summary>
	Go back to the previous content panel.
	</summary> */
	public static void goBack(bool hasConfirmed = false)
	{
		// Back is ignored while a loading indicator or alert is on screen.
		if (LoadingIndicator.IsVisible || Alert.IsVisible)
		{
			return;
		}

		// Confirming calls goBack again with hasConfirmed true; cancelling does nothing.
		if (ScratchBehaviour.RequiresBackConfirmation && !hasConfirmed)
		{
			Alert.show(instance.root, Language.getString("_Global.LeavePageConfirm"), Language.getString("_Global.Ok"), Language.getString("_Global.Cancel"),
			delegate()
			{
				Root.goBack(true);
			},
			null);

			return;
		}

		// If the top entry is the current panel, the target is the entry below it, so at least two
		// entries are needed. For [login, home, detail] with detail shown, home is loaded, the
		// stack becomes [login, home], and home is not pushed again.
		string path = Root.navStack[Root.navStack.Count-1] == instance.currentPanelPath ? Root.navStack[Root.navStack.Count - 2] : Root.navStack[Root.navStack.Count - 1];
		Root.navStack.RemoveRange(Root.navStack.Count - 1, 1);
		Root.loadContentPanel(path, false);
		Root.closePanels();
	}

	/** <summary>
	Simply empty the navigation stack array.
	</summary> */
	public static void clearNavStack()
	{
		Root.navStack.Clear();
	}

	/** <summary>
	Load a content panel from a prefab at the given path.
	</summary> */
	private static System.Collections.IEnumerator beginCoroutinePanelLoad(string prefabPath, object args)
	{
		// Reloading the shown path only closes the menu, so selecting the current menu item keeps
		// the panel as it is.
		if (instance.currentPanelPath == prefabPath)
		{
			Root.closePanels();
			yield break;
		}

		instance.currentPanelPath = prefabPath;

		// args is placed in a static field before instantiation so the new panel can read it.
		ScratchBehaviour.args = args;
		iGUIElement oldContent = instance.pnlContent;
		ScratchBehaviour scratchBehaviour = (ScratchBehaviour)GameObject.Instantiate(Resources.Load("Content Panels/" + prefabPath, typeof(ScratchBehaviour)));
		// Yielding a plain object resumes the coroutine on the next frame, after the new panel has
		// started.
		yield return instance.pnlContent = scratchBehaviour.GetComponent<iGUIElement>();

		if(scratchBehaviour.title != null)
		{
			instance.lblPageTitle.localize(scratchBehaviour.title);
			instance.lblPageTitle.label.text = instance.lblPageTitle.label.text.ToUpper();
		}

		instance.pnlContent.name = "2-Loaded Content Panel";
		// The new panel is attached before the old one is removed from the loader.
		instance.pnlContent.transform.parent = instance.cntContentLoader.transform;

		/* Remove any previously loaded content. */
		if (oldContent != null)
		{
			instance.cntContentLoader.removeElement(oldContent);
		}

		instance.root.refreshRect();
	}

    

	/** <summary>
	A left / right swipe callback.
	</summary> */
	private void swipeCallback()
	{
		// gestureId 1 opens the menu and 2 closes it; other ids do nothing.
		switch (iGUI.GestureManager.gestureId)
		{
			case 1:
			{
				this.swipeRight();
			} break;

			case 2:
			{
				this.swipeLeft();
			} break;
		}
	}

	/** <summary>
	A swipe left function.
	</summary> */
	private void swipeLeft()
	{
		// Only moves from 0 to 1, closing an open menu.
		if (this.activePanel >= 1)
		{
			return;
		}

		this.activePanel += 1;
		this.animatePanel();
	}

	/** <summary>
	A swipe right function.
	</summary> */
	private void swipeRight()
	{
		// Only moves from 1 to 0, sliding content right to show the menu.
		if (this.activePanel <= 0)
		{
			return;
		}
		

		this.activePanel -= 1;
		this.animatePanel();
	}

	/** <summary>
	Animate the panel to its current position.
	</summary> */
	private void animatePanel()
	{
		// Marks the touch as used so further Moved phases of it are ignored.
		this.hasAlreadySwiped = true;
		this.pnlNavigation.enabled = (activePanel != 2);
		// The navigation list is enabled only while activePanel is not 1, so it is active only
		// while the menu is open.
		this.lstNavigation.enabled = (activePanel != 1);
		// Update performs the movement toward swipeCoordinates[activePanel].
		this.isTweening = true;
	}

	/** <summary>
	Close the hamburger menu.
	</summary> */
	public static void closePanels()
	{
		// Does nothing when already centered, which lets btnHamburger_Click act as a toggle.
		if (instance.activePanel == 1)
		{
			return;
		}

		instance.activePanel = 1;
		instance.animatePanel();
	}

	/* <summary>
	Handler for the UI button.
	</summary> */
	public void btnClickConsumer_Click(iGUIButton button)
	{
		Root.closePanels();
	}

	/* <summary>
	Handler for the UI button.
	</summary> */
	public void btnHamburger_Click(iGUIButton button)
	{
		if (instance.activePanel == 1)
		{
			this.swipeRight();
		}
		else
		{
			Root.closePanels();
		}
	}

	/* <summary>
	Handler for the UI button.
	</summary> */
	public void btnPlus_Click(iGUIButton button)
	{
		try
		{
			// NewGroup and Done have no case and do nothing; exceptions are swallowed.
			switch (plusButtonAction)
			{
				case PanelAction.None:
				{
				}
				break;

				case PanelAction.NewRecruit:
				{
					// Static flags are set before the panel is loaded.
					CrmRecruit.operation = "create";
					Root.loadContentPanel("crm/recruit");
				}
				break;

				case PanelAction.NewCampaign:
				{
					CampaignEdit.operation = "create";
					CampaignEdit.freshCampaign = true;
					Root.loadContentPanel("campaign/campaign form");
				}
				break;

				case PanelAction.Custom:
				{
					this.pnlContent.GetComponent<ScratchBehaviour>().onPlusButtonClicked();
				}
				break;
			}
		}
		catch
		{
		}
	}
}
