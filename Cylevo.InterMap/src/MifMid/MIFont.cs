/*
 * Holds a MapInfo font definition, either parsed from a space-separated string or given directly.
 * It converts this to a System.Drawing Font by mapping the style flags and resolving the family
 * name against installed font families.
 */
using System;
using Cylevo.InterMap.Managers;
using System.Drawing;

namespace Cylevo.InterMap.MifMid
{
	/// <summary>
	/// Specifies font style, size, and color used for an object.
	/// </summary>
	internal class MIFont
	{
		#region Fields
		private string _FontName;
		private MIFontStyle _Style;
		private int _SizeInPoints;
		private System.Drawing.Color _ForeGroundColor;
		private System.Drawing.Color _BackGroundColor;
		#endregion

		#region Constructors
		public MIFont(string init)
		{
			// Quoted names stay one token. Any count other than 4 or 5 returns early and leaves
			// every field at its default.
			string[] s_SubStr = StringUtility.Split(init, ' ');
			if ((s_SubStr.Length != 4) && (s_SubStr.Length != 5))
			{
				return;
			}
			_FontName = s_SubStr[0].Replace("\"", string.Empty);
			_Style = _GetFontStyle(s_SubStr[1]);
			int.TryParse(s_SubStr[2], out _SizeInPoints);
			_ForeGroundColor = _GetColor(s_SubStr[3]);
			if (s_SubStr.Length == 5)
			{
				_BackGroundColor = _GetColor(s_SubStr[4]);
			}
			else
			{
				// Without a fifth token the background is ARGB 0, which is fully transparent
				// black.
				_BackGroundColor = Color.FromArgb(0);
			}
		}

		public MIFont(string fontName, MIFontStyle fontStyle,
			int sizeInPoints, System.Drawing.Color fgColor, System.Drawing.Color bgColor)
		{
			_FontName = fontName;
			_Style = fontStyle;
			_SizeInPoints = sizeInPoints;
			_ForeGroundColor = fgColor;
			_BackGroundColor = bgColor;
		}
		#endregion

		#region Methods

		/// <summary>
		/// A numeric value goes through Color.FromArgb(int), which takes alpha from the top byte,
		/// so alpha is then forced to 255. For example, 255 gives opaque blue (R 0, G 0, B 255).
		/// Other text is looked up as a color name.
		/// </summary>
		private System.Drawing.Color _GetColor(string color)
		{
			int i_Color;
			if (int.TryParse(color, out i_Color))
			{
				return Color.FromArgb(255, Color.FromArgb(i_Color));
			}
			else
			{
				return Color.FromName(color);
			}
		}

		private MIFontStyle _GetFontStyle(string fontStyle)
		{
			int i_FontStyle;
			int.TryParse(fontStyle, out i_FontStyle);
			return (MIFontStyle)i_FontStyle;
		}

		/// <summary>
		/// Returns the first installed family whose first word equals the name, or an empty string
		/// if none does.
		/// </summary>
		private static string _GetAccordingFontName(string miFontName)
		{
			foreach (FontFamily fontFamily in System.Drawing.FontFamily.Families)
			{
				string s_FirstWord = fontFamily.Name.Split(' ')[0];
				if (miFontName == s_FirstWord)
				{
					return fontFamily.Name;
				}
			}
			return string.Empty;
		}

		public Font GetFont()
		{
			return new Font(ConvertToFontName(_FontName),
				(float)_SizeInPoints, ConvertToFontStyle(_Style));
		}

		/// <summary>
		/// Only Bold, Italic and Underline carry over; other flags are dropped.
		/// </summary>
		public static System.Drawing.FontStyle ConvertToFontStyle(
			MIFontStyle miFontStyle)
		{
			System.Drawing.FontStyle style = System.Drawing.FontStyle.Regular;
			if ((miFontStyle & MIFontStyle.Bold) != 0)
			{
				style |= System.Drawing.FontStyle.Bold;
			}
			if ((miFontStyle & MIFontStyle.Italic) != 0)
			{
				style |= System.Drawing.FontStyle.Italic;
			}
			if ((miFontStyle & MIFontStyle.Underline) != 0)
			{
				style |= System.Drawing.FontStyle.Underline;
			}
			return style;
		}

		/// <summary>
		/// Multi-word names are returned unchanged. The single words Times, Courier and Helvetica
		/// are replaced by an installed family starting with that word, and any other single word
		/// is returned as is.
		/// </summary>
		public static string ConvertToFontName(string miFontName)
		{
			string[] s_MiFontName = miFontName.Split(' ');

			// For system fonts with appended string like "Times Bl" or "Helvetica Black"
			if (s_MiFontName.Length != 1)
			{
				return miFontName;
			}

			if (s_MiFontName[0] == "Times")
			{
				return _GetAccordingFontName("Times");
			}
			else if (s_MiFontName[0] == "Courier")
			{
				return _GetAccordingFontName("Courier");
			}
			else if (s_MiFontName[0] == "Helvetica")
			{
				return _GetAccordingFontName("Helvetica");
			}
			return miFontName;
		}
		#endregion

		#region Properties

		public string FontName
		{
			get { return _FontName; }
		}

		public MIFontStyle Style
		{
			get { return _Style; }
		}

		public int SizeInPoints
		{
			get { return _SizeInPoints; }
		}

		public System.Drawing.Color ForeGroundColor
		{
			get { return _ForeGroundColor; }
		}

		public System.Drawing.Color BackGroundColor
		{
			get { return _BackGroundColor; }
		}
		#endregion
	}
}
