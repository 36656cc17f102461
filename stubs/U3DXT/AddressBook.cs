// Stands in for U3DXT's iOS AddressBook bindings; access is always granted here.
using System;
using U3DXT.iOS.Native.Foundation;

namespace U3DXT.iOS.Native.AddressBook
{
	public enum ABAuthorizationStatus { Authorized }

	public class ABAddressBook
	{
		public static ABAuthorizationStatus GetAuthorizationStatus() { return ABAuthorizationStatus.Authorized; }
		public static ABAddressBook Create() { return new ABAddressBook(); }
		public void RequestAccess(Action<bool, NSError> callback) { callback(true, null); }
	}
}
