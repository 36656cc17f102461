using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// Timestamps are true Unix seconds; dates without a zone are read as local time, as in
/// CalendarIndex.ConvertToTimestamp, so "yyyy-MM-dd" stands for local midnight.
/// </summary>
public static class Utilities
{
	private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	public static DateTime getEpoch(int seconds)
	{
		return epoch.AddSeconds(seconds);
	}

	public static string timestampToString(int timestamp, string format)
	{
		return getEpoch(timestamp).ToLocalTime().ToString(format, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Past the Int32 range (2038-01-19 west of UTC) the result is capped at int.MaxValue.
	/// </summary>
	public static int dateToTimestamp(DateTime date)
	{
		return (int)Math.Min(int.MaxValue, Math.Floor((date.ToUniversalTime() - epoch).TotalSeconds));
	}

	public static int stringToTimeStamp(string date)
	{
		return dateToTimestamp(DateTime.ParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal));
	}

	public static string asciiOnlyString(this string text)
	{
		return new string(text.Where(c => c < 128).ToArray());
	}

	public static class TextureScale
	{
		/// <summary>
		/// Resizes the texture in place, each new pixel mixed from the four nearest old ones.
		/// </summary>
		public static void Bilinear(Texture2D texture, int width, int height)
		{
			Color[] source = texture.GetPixels();
			int oldWidth = texture.width, oldHeight = texture.height;
			Color[] result = new Color[width * height];
			float ratioX = width > 1 ? (oldWidth - 1f) / (width - 1) : 0, ratioY = height > 1 ? (oldHeight - 1f) / (height - 1) : 0;
			for (int y = 0; y < height; y++) {
				float fy = y * ratioY;
				int y0 = (int)fy, y1 = Math.Min(y0 + 1, oldHeight - 1);
				for (int x = 0; x < width; x++) {
					float fx = x * ratioX;
					int x0 = (int)fx, x1 = Math.Min(x0 + 1, oldWidth - 1);
					Color top = Color.Lerp(source[y1 * oldWidth + x0], source[y1 * oldWidth + x1], fx - x0);
					Color bottom = Color.Lerp(source[y0 * oldWidth + x0], source[y0 * oldWidth + x1], fx - x0);
					result[y * width + x] = Color.Lerp(bottom, top, fy - y0);
				}
			}
			texture.Resize(width, height);
			texture.SetPixels(result);
			texture.Apply();
		}
	}
}
