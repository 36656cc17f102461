// Stands in for U3DXT's iOS Foundation bindings (NSData, NSError); nothing iOS happens here.
using System.IO;

namespace U3DXT.iOS.Native.Foundation
{
	public class NSData
	{
		public readonly long Length;

		public NSData(string filePath)
		{
			Length = File.Exists(filePath) ? new FileInfo(filePath).Length : 0;
		}
	}

	public class NSError
	{
	}
}
