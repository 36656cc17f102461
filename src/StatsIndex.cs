/*
 * Shows the Stats page title and a localized coming-soon message, and nothing else.
 */
using iGUI;
using UnityEngine;

public class StatsIndex : ScratchBehaviour
{
   
    public iGUILabel lblComingSoon;
    
    
    public override void Begin(object args) {
        title = "Stats.PageName";
        lblComingSoon.label.text = Language.getString("_Global.ComingSoon");
    }
    
}
