/*
 * Checkbox tile for any entity type, labelled with its generic label and rebuilt through Begin on
 * recycle.
 */
using iGUI;

public class GenericCheckboxTile : CheckBoxTile<BaseEntity> 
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
