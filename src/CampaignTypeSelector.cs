/*
 * Lets the user pick a campaign type. Each type button carries its type string in userData, so one
 * shared click handler reads it, stores it in the static type field and passes it to
 * CampaignEdit.SetTypeSelected. Cancel navigates back.
 */
using UnityEngine;
using iGUI;

public class CampaignTypeSelector : MonoBehaviour
{
	public static string type;


	public iGUILabel LblSingleType, LblSequentialType, LblRepeatingType, LblClose;
	public iGUIButton BtnSingleType, BtnSequentialType, BtnRepeatingType, BtnClose;

	void Start ()
	{

		// Starts from the type already chosen in the editor.
		type = CampaignEdit.type;

		//localize labels
		LblSingleType.localize ("_Global.Single");
		LblSequentialType.localize ("_Global.Sequential");
		LblRepeatingType.localize ("_Global.Repeating");
		LblClose.localize ("_Global.Cancel");

		//assign userdata values to each button selector
		BtnSingleType.userData = "single";
		BtnSequentialType.userData = "drip";
		BtnRepeatingType.userData = "repeat";

		BtnClose.clickCallback = delegate(iGUIElement a) {
			Root.goBack (true);
		};

		BtnSingleType.clickCallback = BtnSequentialType.clickCallback = BtnRepeatingType.clickCallback = delegate(iGUIElement e) {
			type = e.userData.ToString ();
			CampaignEdit.SetTypeSelected(type);
		};
	}
}
