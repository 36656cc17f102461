/*
 * This class accepts a phone number and formats it depending on the number of digits (9, 10, 11 or 12).
 */
using System;

// PhoneNumberFormat class
public class PhoneNumberFormat
{
	public static string InternationalFormatting(string phoneParam)
	{
		// Ten characters are grouped as 3-3-4, e.g. "5551234567" becomes "555-123-4567".
		if (phoneParam.Length == 10)
		{
			string str =phoneParam;
			string sub1 = str.Substring(0, 3);
			string sub2 = str.Substring(3, 3);
			string sub3 = str.Substring(6);
			phoneParam = String.Format("{0}-{1}-{2}", sub1, sub2, sub3);
		}
		else if (phoneParam.Length == 9)
		{
			// Nine characters get a plus and 2-3-4 groups, e.g. "123456789" becomes
			// "+12-345-6789".
			string str = phoneParam;
			string sub1 = str.Substring(0, 2);
			string sub2 = str.Substring(2, 3);
			string sub3 = str.Substring(5);
			phoneParam = String.Format("+{0}-{1}-{2}", sub1, sub2, sub3);
		}
		else if (phoneParam.Length == 12)
		{
			// Twelve characters give +2-2-3-2-3, e.g. "123456789012" becomes "+12-34-567-89-012".
			string str =phoneParam;
			string sub1 = str.Substring(0, 2);
			string sub2 = str.Substring(2, 2);
			string sub3 = str.Substring(4, 3);
			string sub4 = str.Substring(7, 2);
			string sub5 = str.Substring(9);
			phoneParam = String.Format("+{0}-{1}-{2}-{3}-{4}", sub1, sub2, sub3, sub4, sub5);
		}
		else if (phoneParam.Length == 11)
		{
			// Eleven characters give one digit, a space, then 3-3-4, e.g. "15551234567" becomes "1
			// 555-123-4567".
			string str =phoneParam;
			string sub1 = str.Substring(0, 1);
			string sub2 = str.Substring(1, 3);
			string sub3 = str.Substring(4, 3);
			string sub4 = str.Substring(7);
			phoneParam = String.Format("{0} {1}-{2}-{3}", sub1, sub2, sub3, sub4);
		}
		// Any other length comes back unchanged; a null input throws at the first Length check.
		return phoneParam;
	}
}
