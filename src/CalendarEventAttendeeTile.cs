/*
 * Shows one contact as an attendee row and records every begun tile in a static list that
 * CalendarForm reads when creating subscriptions; removing a tile drops it from that list and from
 * its list box.
 */
using iGUI;
using System.Collections.Generic;

public class CalendarEventAttendeeTile : ListBoxPrefabTile
{
	public Contact contact;
	public CalendarSubscription subscription;
	public iGUILabel txtName;
	public iGUILabel txtPhoneNumber;
	public iGUIButton btnRemove;
	
	private static CalendarEventAttendeeTile instance;
	
	public static List<CalendarEventAttendeeTile> tiles = new List<CalendarEventAttendeeTile>();
	
	protected override void Begin (object[] args)
	{
		instance = this;
		
		contact = (Contact)entity;
		
		txtName.label.text = contact.first_name + " " + contact.last_name;
		txtPhoneNumber.label.text = contact.phone_number;
		
		btnRemove.clickCallback += @remove;
		
		tiles.Add(this);
	}
	
	public void remove(iGUIElement caller)
	{
		tiles.Remove(this);
		
		listBox.removeElement(container);
		
		ScratchBehaviour.refresh();
	}
	
	public static void reset()
	{
		// The list is emptied even when no tile has ever begun.
		tiles = new List<CalendarEventAttendeeTile>();
		
		if(instance == null)
			return;
		
		instance.listBox.removeAll();
		
		ScratchBehaviour.refresh();
	}
	
}
