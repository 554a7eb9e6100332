using System;
using System.Drawing;

namespace Cylevo.InterMap.MifMid
{
	/// <summary>
	/// Defines a symbol for labels and map objects that are points.
	/// Can be defined via its shape and color. The symbol definition 
	/// is specified differently for the four styles (variants) of 
	/// symbol: TrueType, MapInfo3, RasterFile, and Undefined.
	/// </summary>
	public class MISymbol
	{
		#region Structures

		/// <summary>The style of the symbol.</summary>
		public enum Variant
		{
			Undefined,
			MapInfo3,
			TrueType,
			RasterFile
		}

		/// <summary>
		/// The options for a symbol taken from a raster file.
		/// </summary>
		[Flags]
		public enum MISymbolCustomStyle
		{
			/// <summary>White pixels will be transparent</summary>
			WhitePixelsTransparent = 0,
			
			/// <summary>White pixels will be opaque</summary>
			WhitePixelsOpaque = 1,

			/// <summary>All the non-white pixels will have the same color</summary>
			NotWhitePixelsHaveOneColor = 2
		}

		/// <summary>
		/// The options for the appearance of TrueType symbol. 
		/// This is the variant of a symbol.
		/// </summary>
		[Flags]
		public enum MISymbolFontStyle
		{
			/// <summary>The symbol is not bold.</summary>
			Regular = 0,
			Bold = 1,
			/// <summary>
			/// The symbol has a black border around it.
			/// </summary>
			BlackEdging = 16,
			/// <summary>The symbol is shaded.</summary>
			Shaded = 32,
			/// <summary>The symbol has a white border around it.</summary>
			WhiteEdging = 256
		}
		#endregion

		#region Fields

		private Variant _Var;
		private int _Shape;
		private System.Drawing.Color _Color;
		private int _SizeInPoints;
		private string _FontName;
		private MISymbolFontStyle _FontStyle;
		private double _Rotation;
		private string _FileName;
		private MISymbolCustomStyle _CustomStyle;
		#endregion

		#region Static Methods

		/// <summary>
		/// Converts the symbol font options to font style.
		/// </summary>
		/// <param name="miSymbolFontStyle">The MiSymbol font options.</param>
		/// <returns>The converted font style.</returns>
		public static System.Drawing.FontStyle ConvertToFontStyle(
			MISymbolFontStyle miSymbolFontStyle)
		{
			System.Drawing.FontStyle style = System.Drawing.FontStyle.Regular;
			if ((miSymbolFontStyle & MISymbolFontStyle.Bold) != 0)
			{
				style |= System.Drawing.FontStyle.Bold;
			}
			return style;
		}
		#endregion

		#region Constructors
		public MISymbol(string init)
		{
			// The token count after quote-aware splitting selects the variant: 3 is MapInfo3, 4 is
			// RasterFile, 6 is TrueType; any other count leaves every field at its default.
			string[] s_SubStr = _Split(init, ' ', out _Var);

			switch (_Var)
			{
				case Variant.TrueType:
					_ParseShape(s_SubStr[0]);
					_ParseColor(s_SubStr[1]);
					_ParseSize(s_SubStr[2]);
					_ParseFontName(s_SubStr[3]);
					_ParseFontStyle(s_SubStr[4]);
					_ParseRotation(s_SubStr[5]);
					break;
				case Variant.RasterFile:
					_ParseFileName(s_SubStr[0]);
					_ParseColor(s_SubStr[1]);
					_ParseSize(s_SubStr[2]);
					_ParseCustomStyle(s_SubStr[3]);
					break;
				case Variant.MapInfo3:
					_ParseShape(s_SubStr[0]);
					_ParseColor(s_SubStr[1]);
					_ParseSize(s_SubStr[2]);
					break;
				case Variant.Undefined:
				default:
					break;
			}
		}

		public MISymbol(int shape, Color color, int size)
		{
			_Var = Variant.MapInfo3;
			_Shape = shape;
			_Color = color;
			_SizeInPoints = size;
			// Shape 31 gets a fully transparent colour (alpha 0) while keeping its RGB, so it
			// draws nothing visible.
			if (shape == 31)
			{
				// Color.FromArgb(0, c) keeps the red, green and blue of c and only zeroes alpha.
				_Color = Color.FromArgb(0, _Color);
			}
		}

		public MISymbol(int shape, Color color, int size, string fontName,
			MISymbolFontStyle fontStyle, double rotation)
		{
			_Var = Variant.TrueType;
			_Shape = shape;
			_Color = color;
			_SizeInPoints = size;
			_FontName = fontName;
			_FontStyle = fontStyle;
			_Rotation = rotation;
			if (shape == 31)
			{
				_Color = Color.FromArgb(0, _Color);
			}
		}

		public MISymbol(string fileName, Color color, int size,
			MISymbolCustomStyle customStyle)
		{
			_Var = Variant.RasterFile;
			_FileName = fileName;
			_Color = color;
			_SizeInPoints = size;
			_CustomStyle = customStyle;
		}
		#endregion

		#region Methods
		/// <summary>
		/// The separator is ignored inside double quotes, so a quoted font or file name with spaces
		/// stays one token.
		/// </summary>
		private string[] _Split(string init, char separator, out Variant var)
		{
			string[] s_SubStr = StringUtility.Split(init, separator);
			switch (s_SubStr.Length)
			{
				case 3:
					var = Variant.MapInfo3;
					break;
				case 4:
					var = Variant.RasterFile;
					break;
				case 6:
					var = Variant.TrueType;
					break;
				default:
					var = Variant.Undefined;
					break;
			}
			return s_SubStr;
		}

		private void _ParseCustomStyle(string customStyle)
		{
			int i_N;
			// A value that fails to parse becomes 0, which is WhitePixelsTransparent.
			int.TryParse(customStyle, out i_N);
			_CustomStyle = (MISymbolCustomStyle)i_N;
		}

		private void _ParseFileName(string fileName)
		{
			_FileName = fileName.Replace("\"", string.Empty);
		}

		private void _ParseRotation(string rotation)
		{
			// A cloned culture with "." as decimal separator lets "45.5" parse the same under any
			// current culture; a failed parse leaves rotation 0.
			System.Globalization.NumberFormatInfo numberFormat =
			    (System.Globalization.NumberFormatInfo)System.Globalization.NumberFormatInfo.CurrentInfo.Clone();
			        numberFormat.NumberDecimalSeparator = ".";
			    double.TryParse(rotation,
			        System.Globalization.NumberStyles.Number, numberFormat, out _Rotation);
			}

		private void _ParseFontStyle(string fontStyle)
		{
			int i_FontStyle;
			int.TryParse(fontStyle, out i_FontStyle);
			_FontStyle = (MISymbolFontStyle)i_FontStyle;
		}

		private void _ParseFontName(string fontName)
		{
			_FontName = fontName.Replace("\"", string.Empty);

			_FontName = MIFont.ConvertToFontName(_FontName);
		}

		private void _ParseSize(string size)
		{
			int.TryParse(size, out _SizeInPoints);
		}

		private void _ParseColor(string color)
		{
			int i_Color;
			if (int.TryParse(color, out i_Color)) {
			    // A numeric colour is a packed RGB integer; forcing alpha to 255 makes it opaque,
			    // e.g. 16711680 gives opaque red (255, 0, 0).
			    _Color = Color.FromArgb(255, Color.FromArgb(i_Color));
			}
			else {
				// A non-numeric token is taken as a known colour name; an unknown name gives a
				// colour with all components zero.
				_Color = Color.FromName(color);

			}
			// This relies on the shape being parsed before the colour, as in both string-driven
			// branches; RasterFile never sets a shape, so the check does not fire there.
			if (_Shape == 31) { 

				_Color = Color.FromArgb(0, _Color);
			}
		}

		private void _ParseShape(string shape)
		{
			int.TryParse(shape, out _Shape);
		}
		#endregion

		#region Properties

		public Variant Var
		{
			get { return _Var; }
		}

		public int Shape
		{
			get { return _Shape; }
		}

		public System.Drawing.Color Color
		{
			get { return _Color; }
		}

		public int SizeInPoints
		{
			get { return _SizeInPoints; }
		}

		public string FontName
		{
			get { return _FontName; }
		}

		public MISymbolFontStyle FontStyle
		{
			get { return _FontStyle; }
		}

		public double Rotation
		{
			get { return _Rotation; }
		}

		public string FileName
		{
			get { return _FileName; }
		}

		public MISymbolCustomStyle CustomStyle
		{
			get { return _CustomStyle; }
		}
		#endregion
	}
}
