/*
 * Parses MapInfo coordinate-system text into public fields: the constructor picks a parser by
 * Variant and feeds it the parameter, affine and bounds strings. Each string is split on spaces
 * into _SubStr, and typed _Parse overloads consume tokens from _CurIndex in order. They return
 * false only when the tokens run out, so a short string leaves the remaining fields at their
 * defaults. Clone copies every field into a new instance of the same variant.
 */
using System;
using System.Globalization;
using System.Resources;
using Cylevo.InterMap.Resources;

namespace Cylevo.InterMap.MifMid
{
	/// <summary>
	/// Coordinate system and projection information for the mapinfo
	/// </summary>
	internal class MICoordSys
	{
		#region Variants of CoordSys
		/// <summary>
		/// Variant of coordinate system
		/// </summary>
		public enum Variant
		{
			/// <summary>
			/// Earth projection coordinate system<para>&quot;Earth Projection 8, 1000, 7, -43.199996666666668, 
			/// -22.266666666666666, 0.99999899999999996, 200000, 300000&quot;</para>
			/// <para>&quot;Earth Projection 1, 7&quot;</para>
			/// </summary>
			Earth = 0,

			/// <summary>
			/// NonEarth coordinate system. "NonEarth Units &quot;ft&quot;"
			/// </summary>
			Nonearth = 1,

			/// <summary>
			/// Layout coordinate system. "Layout &lt;units&gt;"<para>&lt;unit&gt; may be one of
			/// "in", "mm", "cm", or "pt"</para><para>MapInfo 7.8 and above</para>
			/// </summary>
			Layout = 2,

			/// <summary>
			/// Coordinate system based on the coordinate system of some table. &quot;Table path&quot;
			/// </summary>
			Table = 3,

			/// <summary>
			/// Coordinate system of a window. 
			/// &quot;Window &lt;n&gt;&quot;
			/// </summary>
			Window = 4
		}
		#endregion
		#region Structures

		/// <summary>
		/// Unit and coefficients A to F, read in that order from the affine string.
		/// </summary>
		public struct AffineTransform
		{
			public DistanceUnit Unit;
			public double A, B, C, D, E, F;
		}

		/// <summary>
		/// Filled from the bounds string in MinX, MinY, MaxX, MaxY order.
		/// </summary>
		public struct Bound
		{
			public double MinX;
			public double MinY;
			public double MaxX;
			public double MaxY;
		}

		public int ProjectionCode;
		public int DatumCode;
		public DistanceUnit Unit;
		public double OriginLongitude;
		public double OriginLatitude;
		public double StandardParallel1;
		private double StandardParallel2;
		public double Azimuth;
		public double ScaleFactor;
		public double Range;
		public double FalseEasting; //set initial coordinate value for X-coordinate (in meters)
		public double FalseNorthing; //set initial coordinate value for Y-coordinate (in meters)
		public AffineTransform Affine;
		public Bound MapBound;
		public PaperUnit PaperUnit;
		public string TableName;
		public int WindowId;

		private Variant _Var;
		/// <summary>
		/// Tokens of the string being parsed and the index of the next unread one. _Split resets
		/// both, so each string is parsed from its start.
		/// </summary>
		private string[] _SubStr;
		private int _CurIndex;
		#endregion

		#region Constructors
		/// <summary>
		/// Earth and Nonearth read param, affine and bounds, while Layout, Window and Table read
		/// only param. Each call re-splits its own string, so their order does not affect the
		/// parsed values.
		/// </summary>
		public MICoordSys(Variant variant, string param, string affine, string bound)
		{
			_Var = variant;
			switch (variant)
			{
				case Variant.Earth:
					_Parse(Variant.Earth, param);
					_ParseAffine(affine);
					_ParseBound(bound);
					break;
				case Variant.Nonearth:
					_ParseAffine(affine);
					_Parse(Variant.Nonearth, param);
					_ParseBound(bound);
					break;
				case Variant.Layout:
					_Parse(Variant.Layout, param);
					break;
				case Variant.Table:
					_Parse(Variant.Table, param);
					break;
				case Variant.Window:
					_Parse(Variant.Window, param);
					break;
				default:
					break;
			}
		}

		public MICoordSys(Variant variant)
		{
			_Var = variant;
		}
		#endregion

		#region Methods

		#region Parse variants of string
		private bool _Parse(out int number)
		{
			number = 0;
			// Out of tokens: leave 0 and report failure. An unparsable token still counts as read
			// and yields 0.
			if (_SubStr.Length <= _CurIndex)
			{
				return false;
			}
			else
			{
				int.TryParse(_SubStr[_CurIndex], out number);
				++_CurIndex;
				return true;
			}
		}

		private bool _Parse(out DistanceUnit unit)
		{
			unit = DistanceUnit.M;
			if (_SubStr.Length <= _CurIndex)
			{
				return false;
			}
			else if (_SubStr[_CurIndex].Replace('"', ' ').Trim().ToLower() == "survey")
			{
				unit = DistanceUnit.SurveyFt;
				_CurIndex += 2;
			}
			else
			{
				string s_Str = _SubStr[_CurIndex].Replace('"', ' ');
				// Case-insensitive enum parse; an unknown unit name throws ArgumentException.
				unit = (DistanceUnit)Enum.Parse(typeof(DistanceUnit), s_Str, true);
				++_CurIndex;
			}
			return true;
		}

        private bool _Parse(out PaperUnit unit)
        {
            // Resets the PaperUnit field before parsing. Names are matched case-insensitively, as
            // for distance units.
            PaperUnit = default(PaperUnit);
            unit = PaperUnit;
            if (_SubStr.Length <= _CurIndex)
            {
                return false;
            }
            else
            {
                string s_Str = _SubStr[_CurIndex].Replace('"', ' ');
                unit = (PaperUnit)Enum.Parse(typeof(PaperUnit), s_Str, true);
                ++_CurIndex;
                return true;
            }
		}

		private bool _Parse(out double number)
		{
			number = 0;
			if (_SubStr.Length <= _CurIndex)
			{
				return false;
			}
			else
			{
				// A copy of the current format with "." as the decimal separator, so "0.99" reads
				// as 0.99 under any culture. A token that fails to parse yields 0 but is still
				// consumed.
				var numberFormat = (NumberFormatInfo)NumberFormatInfo.CurrentInfo.Clone();
				numberFormat.NumberDecimalSeparator = ".";
				double.TryParse(_SubStr[_CurIndex], NumberStyles.Number, numberFormat, out number);
				++_CurIndex;
				return true;
			}
		}
		#endregion

		private void _Parse(Variant variant, string param)
		{
			switch (variant)
			{
				case Variant.Earth:
					_ParseEarthParam(param);
					break;
				case Variant.Nonearth:
					_ParseNonEarthParam(param);
					break;
				case Variant.Layout:
					_ParseLayoutParam(param);
					break;
				case Variant.Table:
					_ParseTableParam(param);
					break;
				case Variant.Window:
					_ParseWindowParam(param);
					break;
				default:
					break;
			}
		}

		private void _Split(string str)
		{
			// Blank input gives no tokens, so every following _Parse returns false. Splitting on a
			// single space means two spaces in a row produce an empty token, which the numeric
			// parsers read as 0.
			if (str.Trim() == string.Empty)
			{
				_SubStr = new string[0];
			}
			else
			{
				_SubStr = str.Split(' ');
			}
			_CurIndex = 0;
		}

		private void _ParseLayoutParam(string param)
		{
			_Split(param);
			_Parse(out PaperUnit);
		}

		private void _ParseTableParam(string param)
		{
			// The whole parameter is kept as the table name without splitting.
			TableName = param;
		}

		private void _ParseWindowParam(string param)
		{
			_Split(param);
			_Parse(out WindowId);
		}

		private void _ParseNonEarthParam(string param)
		{
			_Split(param);
			_Parse(out Unit);
		}

		private void _ParseEarthParam(string param)
		{
			_Split(param);
			if (!_Parse(out ProjectionCode))
			{
				return;
			}
			
			// Code 1 reads datum and unit. Code 8 reads datum, unit, origin longitude, origin
			// latitude, scale factor, false easting and false northing, stopping at the first
			// missing token. Any other code throws.
			switch (ProjectionCode)
			{
				case 1:
					if (_Parse(out DatumCode))
					{
						_Parse(out Unit);
					}
					break;
				case 8:
					if (_Parse(out DatumCode))
					{
						if (_Parse(out Unit) &&
							_Parse(out OriginLongitude) &&
							_Parse(out OriginLatitude) &&
							_Parse(out ScaleFactor) &&
							_Parse(out FalseEasting))
						{
							_Parse(out FalseNorthing);
						}
					}
					break;
				default:
					throw new Exception("Неподдерживаемый тип проекции");
			}
		}

		private void _ParseBound(string bound)
		{
			_Split(bound);
			// Each field is read only if all earlier ones were present. For "0 0 100", MaxY stays
			// 0.
			if (!_Parse(out MapBound.MinX))
			{
				return;
			}
			if (!_Parse(out MapBound.MinY))
			{
				return;
			}
			if (!_Parse(out MapBound.MaxX))
			{
				return;
			}
			_Parse(out MapBound.MaxY);
		}

		private void _ParseAffine(string affine)
		{
			_Split(affine);
			if (!_Parse(out Affine.Unit))
			{
				return;
			}
			if (!_Parse(out Affine.A))
			{
				return;
			}
			if (!_Parse(out Affine.B))
			{
				return;
			}
			if (!_Parse(out Affine.C))
			{
				return;
			}
			if (!_Parse(out Affine.D))
			{
				return;
			}
			if (!_Parse(out Affine.E))
			{
				return;
			}
			_Parse(out Affine.F);
		}
		#endregion

		#region Properties

		/// <summary>
		/// Get variant of coordinate system
		/// </summary>
		public Variant Var
		{
			get { return _Var; }
		}
		#endregion

		public MICoordSys Clone()
		{
			// Affine and MapBound are structs, so assignment copies them.
			var cragm = new MICoordSys(_Var);
			cragm.ProjectionCode = ProjectionCode;
			cragm.DatumCode = DatumCode;
			cragm.Unit = Unit;
			cragm.OriginLongitude = OriginLongitude;
			cragm.OriginLatitude = OriginLatitude;
			cragm.StandardParallel1 = StandardParallel1;
			cragm.StandardParallel2 = StandardParallel2;
			cragm.Azimuth = Azimuth;
			cragm.ScaleFactor = ScaleFactor;
			cragm.Range = Range;
			cragm.FalseEasting = FalseEasting;
			cragm.FalseNorthing = FalseNorthing;
			cragm.Affine = Affine;
			cragm.MapBound = MapBound;
			cragm.PaperUnit = PaperUnit;
			cragm.TableName = TableName;
			cragm.WindowId = WindowId;
			return cragm;
		}
	}
}
