/*
 * Checkbox tile for users labelled by full name; the label is set before the base Begin, and
 * recycling reruns Begin.
 */
using UnityEngine;
using iGUI;

public class CheckBoxTileUser : CheckBoxTile<User>
{
	public iGUILabel label;
	private User user;

	protected override void Begin (object[] args)
	{
		user = (User)entity;
		label.label.text = user.full_name;
		base.Begin (args);
	}
	public override void onRecycle (BaseEntity entity)
	{
		base.onRecycle (entity);
		Begin(null);
	}
}
