using System.Collections.Generic;
using JsonFx.Json;

public class Validation
{
	/// <summary>
	///  Turn a rule into an error message.
	/// </summary>
	/// <param name="rule">Rule</param>
	/// <returns>string</returns>
	public static string getMessageForRule( string rule, string entryKey )
	{
		// A new map is built on every call. A rule missing from it gives the rule's own name.
		// entryKey only appears in the "recordFound" text.
		Dictionary<string, string> map = new Dictionary<string, string>()
		{
			{"recordFound", "The " + entryKey + " you provided is already registered."},
			{"isEmpty", "This field is required."},
			{"stringLengthTooShort", Language.getString( "Error.PasswordLength" )},
			{"notInArray", "Option chosen was invalid."},
			{"notSame", Language.getString( "Error.FieldsDontMatch" )},
			{"emailAddressInvalidFormat", Language.getString( "Error.InvalidEmail" )},
			{"emailAddressInvalidHostname", Language.getString( "Error.InvalidEmail" )},
			{"hostnameUnknownTld", Language.getString( "Error.InvalidEmail" )},
			{"hostnameLocalNameNotAllowed", Language.getString( "Error.InvalidEmail" )},
			{"hostnameInvalidHostname", Language.getString( "Error.InvalidEmail" )},
		};

		return map.ContainsKey(rule) ? map[rule] : rule;
	}
}
