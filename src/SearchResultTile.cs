/*
 * Shows one found contact's name and phone number; its button raises onResultSelected with that
 * contact. The static reset clears the list box of whichever tile began last and then refreshes
 * the screen, doing nothing when no tile has begun.
 */
using iGUI;

/// <summary>
/// Contact found by the calendar form's search; tapping it raises onResultSelected with the contact.
/// </summary>
public class SearchResultTile : ListBoxPrefabTile
{
	public Contact contact;
	public iGUILabel txtName;
	public iGUILabel txtPhoneNumber;
	public iGUIButton btnButton;
	
	private static SearchResultTile instance;
	
	public delegate void OnResultSelected(Contact contact);
	public event OnResultSelected onResultSelected;
	
	protected override void Begin (object[] args)
	{
		instance = this;
		
		contact = (Contact)entity;
		
		txtName.label.text = contact.first_name + " " + contact.last_name;
		txtPhoneNumber.label.text = contact.phone_number;
		
		btnButton.clickCallback += (caller)=>
		{
			if(onResultSelected != null)
				onResultSelected(contact);
		};
	}
	
	public static void reset()
	{
		if(instance == null)
			return;
		
		instance.listBox.removeAll();
		
		ScratchBehaviour.refresh();
	}
}
