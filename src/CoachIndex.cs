/*
 * Shows only a localized coming-soon label under the Coach page title.
 */
using System;
using iGUI;

public class CoachIndex : ScratchBehaviour
{

	public iGUILabel lblComingSoon;

	public override void Begin (System.Object args)
	{
		title = "Coach.PageName";
		lblComingSoon.label.text = Language.getString ("_Global.ComingSoon");
	}
}
