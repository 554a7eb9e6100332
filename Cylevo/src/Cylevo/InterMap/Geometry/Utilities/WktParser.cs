/*
 * Parses a WKT string into a Primitive by recursive descent over a lexer that keeps one current
 * token. ParseWkt resets the position and reads the first token. Each _Parse* method starts on the
 * current token, checks parentheses and commas, and leaves the token that follows what it
 * consumed. Multi geometries are folded into fewer primitive kinds: MULTIPOLYGON becomes one
 * Polygon holding every ring, and coordinates are narrowed to float. The scan position, last token
 * and buffers are instance fields, so one instance handles one parse at a time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Drawing;

namespace Cylevo.InterMap.Geometry.Utilities
{
	/// <summary>
	/// Парсит геометрию в WKT.
	/// </summary>
	internal class WktParser
	{
		#region ЛЕКСЕР

		private static WktParser _DefaultInstance;
		/// <summary>
		/// Created on first access and reused afterwards. Its fields carry the state of the parse
		/// in progress.
		/// </summary>
		public static WktParser Default
		{
			get
			{
				if (_DefaultInstance == null)
				{
                    _DefaultInstance = new WktParser();
                }
				return _DefaultInstance;
			}
		}

		/// <summary>
		/// Start, length and kind of the current token. The length is set only for numbers and
		/// keywords.
		/// </summary>
		private int _LastTokenStart;
		private int _LastTokenLength;
		private TokenTypes _LastTokenType;
		private string _String;

		/// <summary>
		/// Index of the next unread character in _String, and the length of _String.
		/// </summary>
		private int _Pos;
		private int _Length;

		private enum TokenTypes
		{
			None,
			OpenParen,
			CloseParen,
			Keyword,
			Number,
			Comma,
			EndOfStream
		}

		private enum Keywords
		{
			Unknown,
			Point,
			LineString,
			Polygon,
			MultiPoint,
			MultiLineString,
			MultiPolygon,
			GeometryCollection,
			Empty
		}

		/// <summary>
		/// Reused buffers, one for coordinate pairs and one for the rings or lines of a single
		/// geometry.
		/// </summary>
		List<PointF> _PointsBuffer = new List<PointF>();
		List<PointF[]> _PartBuffer = new List<PointF[]>();
		#endregion


		public Primitive ParseWkt(string wkt)
		{
			_Pos = 0;
			_Length = wkt.Length;
			_String = wkt;

			// The finally block drops the string and empties the buffers even when parsing throws.
			try
			{
				_NextToken();
				var geometry = _ParseGeometry();
				// Anything left after the geometry, such as a second geometry, fails this check.
				_ValidateToken(TokenTypes.EndOfStream);
				return geometry;
			}
			finally
			{
				_String = null;
				_PartBuffer.Clear();
				_PointsBuffer.Clear();
			}
		}


		private Primitive _ParseGeometry()
		{
			var geometredType = _ParseKeyword();
			_NextToken();

			// EMPTY takes the place of the parenthesised body, so "POINT EMPTY" yields an empty
			// point Primitive.
			if (_LastTokenType == TokenTypes.Keyword && _ParseKeyword() == Keywords.Empty)
			{
				_NextToken();
				return _ConstructEmptyGeometry(geometredType);
			}

			// Each type parser below starts on the token after "(" and leaves the matching ")" as
			// the current token, which is checked after the branch.
			_ValidateToken(TokenTypes.OpenParen);
			_NextToken();

			Primitive geometry;
			if (geometredType == Keywords.Point) geometry = _ParsePointGeometry();
			else if (geometredType == Keywords.LineString) geometry = _ParseLineStringGeometry();
			else if (geometredType == Keywords.Polygon) geometry = _ParsePolygonGeometry();
			else if (geometredType == Keywords.MultiPoint) geometry = _ParseMultiPointGeometry();
			else if (geometredType == Keywords.MultiLineString) geometry = _ParseMultiLineStringGeometry();
			else if (geometredType == Keywords.MultiPolygon) geometry = _ParseMultiPolygonGeometry();
			else if (geometredType == Keywords.GeometryCollection) geometry = _ParseGeometryCollection();
			else throw new Exception("Invalid keyword: " + geometredType);

			_ValidateToken(TokenTypes.CloseParen);
			_NextToken();

			return geometry;
		}

		private Primitive _ParsePointGeometry()
		{
			var x = _ParseNumber();
			_NextToken();
			var y = _ParseNumber();
			_NextToken();
			// Coordinates are narrowed to float for the PointF-based primitives.
			return PrimitiveFactory.Point((float)x, (float)y);
		}

		private Primitive _ParseLineStringGeometry()
		{
			return PrimitiveFactory.Polyline(_ParsePoints());
		}

		private Primitive _ParsePolygonGeometry()
		{
			// Three forms are accepted. "()" gives an empty polygon, "((...), (...))" gives one
			// part per ring, and a bare "(x y, ...)" list is taken as a single ring.
			if (_LastTokenType == TokenTypes.CloseParen)
			{
                return PrimitiveFactory.Polygon(new PointF[0]);
			}
			else if (_LastTokenType == TokenTypes.OpenParen)
			{
				_PartBuffer.Clear();
				do
				{
					_ValidateToken(TokenTypes.OpenParen);
					_NextToken();
					// Each ring is read with the closing repeat of its first point dropped.
					_PartBuffer.Add(_ParsePoints(true));
					_ValidateToken(TokenTypes.CloseParen);
					// A comma means another ring follows. Any other token ends the list and stays
					// current for the caller's ")" check.
					if (_NextToken() != TokenTypes.Comma) break;
					_NextToken();
				}
				while (true);
                return PrimitiveFactory.Polygon(_PartBuffer);
			}
			else
			{
                return PrimitiveFactory.Polygon(_ParsePoints());
			}
		}


		private Primitive _ParseMultiLineStringGeometry()
		{
            // An empty body "()" yields an empty polyline.
            if (_LastTokenType == TokenTypes.CloseParen)
            {
                return PrimitiveFactory.Polyline(new PointF[0]);
            }
            _ValidateToken(TokenTypes.OpenParen);
			_PartBuffer.Clear();
			do
			{
				_ValidateToken(TokenTypes.OpenParen); 
				_NextToken();
				_PartBuffer.Add(_ParsePoints());
				_ValidateToken(TokenTypes.CloseParen);
				if (_NextToken() != TokenTypes.Comma) break;
				_NextToken();
			}
			while (true);
            return PrimitiveFactory.MultiLineString(_PartBuffer);
		}


		private Primitive _ParseMultiPolygonGeometry()
		{
            if (_LastTokenType == TokenTypes.CloseParen)
            {
                return PrimitiveFactory.Polygon(new PointF[0]);
            }
            
			// Each member "((...))" is parsed as a polygon, entered on the "(" of its first ring.
			var polygons = new List<Primitive>();
			do
			{
				_ValidateToken(TokenTypes.OpenParen);
				_NextToken();
				var polygon = _ParsePolygonGeometry();
				polygons.Add(polygon);
				_ValidateToken(TokenTypes.CloseParen);
				if (_NextToken() != TokenTypes.Comma) break;
				_NextToken();
			}
			while (true);

			// The rings of all members are flattened into one polygon primitive. For "MULTIPOLYGON
			// (((A)), ((B), (b)))" the result has three parts: A, B and b.
			_PartBuffer.Clear();
			foreach (var geometry in polygons)
			{
				foreach (Part part in geometry)
				{
					_PartBuffer.Add(part.Points);
				}
			}

            return PrimitiveFactory.Polygon(_PartBuffer);
		}


		private Primitive _ParseMultiPointGeometry()
		{
			PointF[] points;
            // Accepts both "((1 2), (3 4))", with each point in its own parentheses, and the bare
            // "(1 2, 3 4)" list.
            if (_LastTokenType == TokenTypes.OpenParen)
			{
				_PointsBuffer.Clear();
				do
				{
					_ValidateToken(TokenTypes.OpenParen);
					_NextToken();
					var x = _ParseNumber();
					_NextToken();
					var y = _ParseNumber();
					_PointsBuffer.Add(new PointF((float)x, (float)y));
					_NextToken();
					_ValidateToken(TokenTypes.CloseParen);
					if (_NextToken() != TokenTypes.Comma) break;
					_NextToken();
				}
				while (true);

				points = _PointsBuffer.ToArray();
			}
			else
			{
				points = _ParsePoints();
			}

			return PrimitiveFactory.Points(points);
		}


		private Primitive _ParseGeometryCollection()
		{
			throw new NotSupportedException("Тип геометрии GEOMETRYCOLLECTION больше не поддерживается");
		}

		private PointF[] _ParsePoints(bool isRemoveLastPointIfClosed = false)
		{
			// An immediate ")" means there are no points; the caller still checks and consumes it.
			if (_LastTokenType == TokenTypes.CloseParen)
			{
				return new PointF[0];
			}

			_PointsBuffer.Clear();
			do
			{
				var x = _ParseNumber();
				_NextToken();
				var y = _ParseNumber();
				_PointsBuffer.Add(new PointF((float)x, (float)y));
				// After the loop, the current token is whatever followed the last pair, normally
				// ")".
				if (_NextToken() != TokenTypes.Comma) break;
				_NextToken();
			}
			while (true);

			// Удаление повторяющейся точки с конца геометрии, которая добавляется для обозначения её "замкнутости".
			if (isRemoveLastPointIfClosed && _PointsBuffer.Count > 0)
			{
				// The points are compared after the float cast. Ring 0 0, 1 0, 1 1, 0 0 yields
				// three points.
				var lastPointIndex = _PointsBuffer.Count - 1;
				if (_PointsBuffer[0] == _PointsBuffer[lastPointIndex]) _PointsBuffer.RemoveAt(lastPointIndex);
			}
			var result = _PointsBuffer.ToArray();
			_PointsBuffer.Clear();
			return result;
		}


		/// <summary>
		/// Reads the current token, which must be a Number, without advancing. Invariant culture
		/// makes "." the decimal separator, and exponents such as "1e5" are accepted.
		/// </summary>
		double _ParseNumber()
		{
			_ValidateToken(TokenTypes.Number);
			var numberString = _String.Substring(_LastTokenStart, _LastTokenLength);
			double result;
            if (double.TryParse(numberString, NumberStyles.Number | NumberStyles.AllowExponent, NumberFormatInfo.InvariantInfo, out result))
            {
                return result;
            }
            throw new Exception("Invalid number format: " + numberString);
		}


		/// <summary>
		/// Skips whitespace and classifies the next token. A number starts with a digit or "-" and
		/// then takes digits, ".", "e", "E" and "-", leaving validation to double.TryParse. A
		/// keyword is a run of letters, and any other character throws.
		/// </summary>
		private TokenTypes _NextToken()
		{
			while (_Pos < _Length && char.IsWhiteSpace(_String, _Pos)) _Pos++;

			if (_Pos >= _Length)
			{
				_LastTokenType = TokenTypes.EndOfStream;
			}
			else
			{
				var c = _String[_Pos];
				_LastTokenStart = _Pos;
				_Pos++;

				if (c == '(')
				{
					_LastTokenType = TokenTypes.OpenParen;
				}
				else if (c == ')')
				{
					_LastTokenType = TokenTypes.CloseParen;
				}
				else if (c == ',')
				{
					_LastTokenType = TokenTypes.Comma;
				}
				else if (char.IsDigit(c) || c == '-')
				{
					while (_Pos < _Length)
					{
						c = _String[_Pos];
						if ((c >= '0' && c <= '9') ||
							c == '.' ||
							c == 'e' || c == 'E' ||
							c == '-')
						{
							_Pos++;
						}
						else
						{
							break;
						}
					}
					_LastTokenLength = _Pos - _LastTokenStart;
					_LastTokenType = TokenTypes.Number;
				}
				else if (char.IsLetter(c))
				{
					while (_Pos < _Length && char.IsLetter(_String, _Pos)) _Pos++;
					_LastTokenLength = _Pos - _LastTokenStart;
					_LastTokenType = TokenTypes.Keyword;
				}
				else
				{
					throw new Exception("Invalid character: " + c);
				}
			}
			return _LastTokenType;
		}


		private Keywords _ParseKeyword()
		{
			_ValidateToken(TokenTypes.Keyword);

			if (_CheckKeyword("POINT")) return Keywords.Point;
			if (_CheckKeyword("LINESTRING")) return Keywords.LineString;
			if (_CheckKeyword("POLYGON")) return Keywords.Polygon;
			if (_CheckKeyword("MULTIPOINT")) return Keywords.MultiPoint;
			if (_CheckKeyword("MULTILINESTRING")) return Keywords.MultiLineString;
			if (_CheckKeyword("MULTIPOLYGON")) return Keywords.MultiPolygon;
			if (_CheckKeyword("GEOMETRYCOLLECTION")) return Keywords.GeometryCollection;
			if (_CheckKeyword("EMPTY")) return Keywords.Empty;
            return Keywords.Unknown;
		}


        private bool _CheckKeyword(string keyword)
        {
            // Ignores case and compares keyword.Length characters from the token start, so "point"
            // yields Keywords.Point.
            return string.Compare(_String, _LastTokenStart, keyword, 0, keyword.Length, StringComparison.OrdinalIgnoreCase) == 0;
        }


		private void _ValidateToken(TokenTypes tokenType)
		{
			if (_LastTokenType != tokenType) throw new Exception("Invalid token type: " + _LastTokenType);
		}



		/// <summary>
		/// Single and multi keywords map to the same empty primitive kind. GEOMETRYCOLLECTION EMPTY
		/// and unknown keywords throw.
		/// </summary>
		private Primitive _ConstructEmptyGeometry(Keywords geometryType)
		{
            switch (geometryType)
            {
                case Keywords.Point:
                case Keywords.MultiPoint:
                    return new Primitive(GeometryType.Point, 0);
                case Keywords.LineString:
                case Keywords.MultiLineString:
                    return new Primitive(GeometryType.Polyline, 0);
                case Keywords.Polygon:
                case Keywords.MultiPolygon:
                    return new Primitive(GeometryType.Polygon, 0);
                default:
                    throw new Exception("Invalid geometry type: " + geometryType);
            }
		}
	}
}
