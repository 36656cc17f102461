// Stands in for U3DXT's iOS UIKit bindings (UIApplication, UIViewController); nothing iOS happens here.
using System;

namespace U3DXT.iOS.Native.UIKit
{
	public class UIViewController
	{
		public void PresentViewController(UIViewController viewController, bool animated, Action completion)
		{
			viewController.Presented();
			if (completion != null) completion();
		}

		public void DismissViewController(bool animated, Action completion)
		{
			if (completion != null) completion();
		}

		protected virtual void Presented() {}
	}

	public class UIApplication
	{
		public static readonly UIViewController deviceRootViewController = new UIViewController();
	}
}
