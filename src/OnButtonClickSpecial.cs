using UnityEngine;

/// <summary>
///  Abstract class to allow Custom Behaviours on calls from iGUIButton clicks.
/// </summary>
public abstract class OnButtonClickSpecial : MonoBehaviour 
{
	/// <summary>
	///  You should call this method somewhere in your click.
	/// </summary>
	public abstract void invoke();
}
