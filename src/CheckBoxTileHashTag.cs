/*
 * Checkbox tile for hashtags, labelled with the entity's generic label and rebuilt through Begin
 * on recycle.
 */
using UnityEngine;
using iGUI;

public class CheckBoxTileHashTag : CheckBoxTile<HashTag>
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
