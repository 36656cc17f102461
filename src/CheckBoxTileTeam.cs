/*
 * Checkbox tile for teams; recycling reruns Begin so the label and box match the new entity.
 */
using UnityEngine;
using iGUI;

public class CheckBoxTileTeam : CheckBoxTile<Team>
{
	public iGUILabel label;
	
	protected override void Begin (object[] args)
	{
		base.Begin (args);
		label.label.text = entity.getGenericLabel();
	}
	public override void onRecycle (BaseEntity entity)
	{
		base.onRecycle (entity);
		Begin(null);
	}
}
