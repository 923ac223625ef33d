using Android.Graphics;
using System;

namespace MeltaRo
{
	public static class ColorConverters
	{
		/// <summary>
		/// Accepts 3, 4, 6 or 8 hex digits, with an optional leading '#'; other lengths throw
		/// ArgumentException.
		/// </summary>
		public static System.Drawing.Color FromHex(string hex)
		{
			// check and strip hash prefix
			if (hex.Length < 3)
			{
				throw new ArgumentException(nameof(hex));
			}

			var start = 0;
			if (hex[0] == '#')
			{
				start++;
			}

			switch (hex.Length - start)
			{
				// CSS #rgb
				case 3:
					// Short form doubles each digit, so "#f80" gives 255, 136, 0.
					var red = ToHexD(hex[start++]);
					var green = ToHexD(hex[start++]);
					var blue = ToHexD(hex[start]);
					// Three-argument FromArgb makes the colour fully opaque.
					return System.Drawing.Color.FromArgb((int)red, (int)green, (int)blue);

				// #argb: alpha first, as Android writes colours
				case 4:
					var alpha = ToHexD(hex[start++]);
					var red4 = ToHexD(hex[start++]);
					var green4 = ToHexD(hex[start++]);
					var blue4 = ToHexD(hex[start]);
					return System.Drawing.Color.FromArgb((int)alpha, (int)red4, (int)green4, (int)blue4);

				// CSS #rrggbb
				case 6:
					// Digits pair as high and low nibble: "1a" is 0x1a, 26.
					return System.Drawing.Color.FromArgb((int)((ToHex(hex[start++]) << 4) | ToHex(hex[start++])), (int)((ToHex(hex[start++]) << 4) | ToHex(hex[start++])), (int)(ToHex(hex[start++]) << 4) | (int)ToHex(hex[start]));

				// #aarrggbb: alpha first, as Android writes colours and ToHex(true) gives them
				case 8:
					return System.Drawing.Color.FromArgb((int)((ToHex(hex[start++]) << 4) | ToHex(hex[start++])), (int)((ToHex(hex[start++]) << 4) | ToHex(hex[start++])), (int)((ToHex(hex[start++]) << 4) | ToHex(hex[start++])), (int)(ToHex(hex[start++]) << 4) | (int)ToHex(hex[start]));
				default:
					throw new ArgumentException(nameof(hex));
			}
		}

		// note: no checks, do not call with invalid chars!
		internal static uint ToHexD(char c)
		{
			var hex = ToHex(c);
			return (hex << 4) | hex;
		}

		// note: no checks, do not call with invalid chars!
		internal static uint ToHex(char c)
		{
			ushort u = c;

			// use unsigned integer trick to avoid two comparisons
			if (u >= 48u && u <= 57u) // 0-9
				return u - 48u;

			// Setting bit 0x20 folds 'A'-'F' onto 'a'-'f'; digits have already returned above.
			u |= 0x20; // to lower

			if (u >= 97u && u <= 102u) // a-f
				return u - 97u + 10u;

			// Non-hex characters read as 0 instead of failing.
			return 0u;
		}
		public static System.Drawing.Color ToSystemColor(this Android.Graphics.Color color)
        {
			return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

		public static Android.Graphics.Color ToPlatformColor(this System.Drawing.Color color)
		{
			return new Android.Graphics.Color(color.R, color.G, color.B, color.A);
		}
	}
}
