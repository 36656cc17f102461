/*
 * Checkbox tile for a contact. It shows the name, and the phone number with a type word in front.
 * Begin runs again on recycle so that a reused tile takes on the new entity.
 */
using UnityEngine;
using iGUI;

public class NativeContactTile : CheckBoxTile <Contact> {

	public iGUILabel lblName;
	public iGUILabel lblNumber;

	public Contact contact;

	protected override void Begin (object[] args) {
        base.Begin(args);
        contact = entity as Contact;

        var phoneType = string.Empty;
        // The type code is a string, so "3" gives "WORK". Any value not listed, null included,
        // falls to the default and gives "NULL".
        switch (contact.phone_type)
        {
            case "0":
                phoneType = "CELL";
                break;
            case "1":
                phoneType = "HOME";
                break;
            case "2":
                phoneType = "MOBILE";
                break;
            case "3":
                phoneType = "WORK";
                break;
            case "4":
                phoneType = "FAX WORK";
                break;
            case "5":
                phoneType = "FAX HOME";
                break;
            case "6":
                phoneType = "PAGER";
                break;
            case "7":
                phoneType = "OTHER";
                break;
            case "8":
                phoneType = "CALLBACK";
                break;
            case "9":
                phoneType = "CAR";
                break;
            case "10":
                phoneType = "COMPANY MAIN";
                break;
            case "11":
                phoneType = "ISDN";
                break;
            case "12":
                phoneType = "MAIN";
                break;
            case "13":
                phoneType = "OTHER FAX";
                break;
            case "14":
                phoneType = "RADIO";
                break;
            case "15":
                phoneType = "TELEX";
                break;
            case "16":
                phoneType = "TTY TDD";
                break;
            case "17":
                phoneType = "WORK MOBILE";
                break;
            case "18":
                phoneType = "WORK PAGER";
                break;
            case "19":
                phoneType = "ASSISTANT";
                break;
            case "20":
                phoneType = "MMS";
                break;
            default:
                phoneType = "NULL";
                break;
        }

        // The labels are checked for null, so a prefab can leave either one out.
        if (lblName != null) {
			// Here + binds tighter than ??, so a null full_name gives "first last", such as "Ann
			// Lee".
			lblName.label.text = contact.full_name ?? contact.first_name + " " + contact.last_name;
		}

        if (lblNumber != null) {
            // Example result: "WORK - " followed by the internationally formatted number.
            lblNumber.label.text = phoneType + " - " + PhoneNumberFormat.InternationalFormatting(contact.phone_number);
        }
    }
    

    public override void onRecycle(BaseEntity entity) {
		base.onRecycle(entity);
		// Begin is passed null, so base.Begin also gets null args on a recycle.
		Begin (null);
	}
}
