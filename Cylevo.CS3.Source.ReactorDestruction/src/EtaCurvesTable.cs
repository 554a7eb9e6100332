/*
 * Holds a table of rows (eta, start time, allowed duration), loaded once from an embedded
 * resource. It converts between start time and duration for a given eta. Rows that share an eta
 * value form one curve, addressed as the index range from its first to its last row, so each
 * curve's rows are expected to be contiguous. For a query eta the code takes the nearest tabulated
 * eta at or below and at or above it. On each of those two curves it finds the segment bracketing
 * the known time, interpolates in log10 space, and then blends the two curve results by log eta.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Cylevo.CS3.Source.ReactorDestruction.Utils;

namespace Cylevo.CS3.Source.ReactorDestruction
{
	internal class EtaCurvesTable
	{
		#region Private nested constants
		
		private static readonly char[] SEPARATORS = new char[] { ' ', '\t' };

		/// <summary>
		/// Column positions in every data row and in the backing array.
		/// </summary>
		private const int ETA_COL = 0;
		private const int START_TIME_COL = 1;
		private const int DURATION_COL = 2;
		private const int NUM_COLS = 3;
		
		#endregion

		#region Private static fields
		
		/// <summary>
		/// Parsed on the first GetTable call and kept for the life of the process; unlike the other
		/// tables, the Name is not compared, so it is never reloaded.
		/// </summary>
		private static EtaCurvesTable _LoadedTable;
		
		#endregion

		#region Private fields

		private double[,] _Data;
		
		#endregion
		
		#region Public static methods
		
		public static EtaCurvesTable GetTable()
		{
			string tableName = "Eta-Curves";
			if (_LoadedTable == null)
			{
				_LoadedTable = new EtaCurvesTable();
				using (Stream stream = EmbeddedResourceHelper.GetStream("Tables/" + tableName + ".txt"))
				{
					_LoadedTable._Parse(stream);
				}
				_LoadedTable.Name = tableName;
			}
			return _LoadedTable;
		}
		
		#endregion

		#region Public properties
		
		public string Name { get; set; }
		
		public string[] Cols { get; private set; }
		
		public int NumRows { get; private set; }
		
		public int NumCols { get; private set; }
		
		public double this[int i, int j]
		{
			get
			{
				return _Data[i, j];
			}
			set
			{
				_Data[i, j] = value;
			}
		}
		
		#endregion

		#region Public methods
		
		/// <summary>
		/// Given eta and duration T, returns a start time. For example, suppose a curve segment
		/// runs from duration 1 to 10 with start times 2 to 20, and T is about 3.16, so log T is
		/// 0.5. Taking the factor as the fraction of the way log T lies between log 1 and log 10
		/// gives 0.5. The log start time is then log 2 + 0.5, which is about 6.32 hours. An eta
		/// outside the tabulated range finds no bounding value, and _FindRowRangeForEta then throws
		/// ArgumentException.
		/// </summary>
		public double InterpolateStartTime(double eta, double T)
		{
			double lowerEta = _FindPrevEta(eta);
			double upperEta = _FindNextEta(eta);
			double logLowerEta = Math.Log10(lowerEta);
			double logUpperEta = Math.Log10(upperEta);
			double logEta = Math.Log10(eta);
			double logT = Math.Log10(T);
			
			int downStartRow;
			int downEndRow;
			_FindRowRangeForEta(lowerEta, out downStartRow, out downEndRow);
			
			int upStartRow;
			int upEndRow;
			_FindRowRangeForEta(upperEta, out upStartRow, out upEndRow);
			
			// The duration column is searched separately within each bracketing curve, because the
			// two curves need not share duration points.
			int downRangeRow = _Search(DURATION_COL, T, downStartRow, downEndRow);
			int upRangeRow = _Search(DURATION_COL, T, upStartRow, upEndRow);
			
			double lowerLeftLogStartTime = Math.Log10(_Data[downRangeRow, START_TIME_COL]);
			double lowerRightLogStartTime = Math.Log10(_Data[downRangeRow + 1, START_TIME_COL]);
			double upperLeftLogStartTime = Math.Log10(_Data[upRangeRow, START_TIME_COL]);
			double upperRightLogStartTime = Math.Log10(_Data[upRangeRow + 1, START_TIME_COL]);
			
			double lowerLeftLogDuration = Math.Log10(_Data[downRangeRow, DURATION_COL]);
			double lowerRightLogDuration = Math.Log10(_Data[downRangeRow + 1, DURATION_COL]);
			double upperLeftLogDuration = Math.Log10(_Data[upRangeRow, DURATION_COL]);
			double upperRightLogDuration = Math.Log10(_Data[upRangeRow + 1, DURATION_COL]);

			double lerpEta = InterpolationUtils.GetClampedLerpFactor(logLowerEta, logUpperEta, logEta);
			double lowerLerpDuration = InterpolationUtils.GetClampedLerpFactor(lowerLeftLogDuration, lowerRightLogDuration, logT);
			double upperLerpDuration = InterpolationUtils.GetClampedLerpFactor(upperLeftLogDuration, upperRightLogDuration, logT);
			double lowerLog = InterpolationUtils.Lerp(lowerLeftLogStartTime, lowerRightLogStartTime, lowerLerpDuration);
			double upperLog = InterpolationUtils.Lerp(upperLeftLogStartTime, upperRightLogStartTime, upperLerpDuration);
			double fullLog = InterpolationUtils.Lerp(lowerLog, upperLog, lerpEta);
			
			return Math.Pow(10, fullLog);
		}
		
		/// <summary>
		/// Mirror of InterpolateStartTime with the roles swapped: the start time column is searched
		/// and the duration column is interpolated, again in log10 space on both curves and then
		/// across log eta.
		/// </summary>
		public double InterpolateDuration(double eta, double tn)
		{
			double lowerEta = _FindPrevEta(eta);
			double upperEta = _FindNextEta(eta);
			double logLowerEta = Math.Log10(lowerEta);
			double logUpperEta = Math.Log10(upperEta);
			double logEta = Math.Log10(eta);
			double logTn = Math.Log10(tn);
			
			int downStartRow;
			int downEndRow;
			_FindRowRangeForEta(lowerEta, out downStartRow, out downEndRow);
			
			int upStartRow;
			int upEndRow;
			_FindRowRangeForEta(upperEta, out upStartRow, out upEndRow);
			
			int downRangeRow = _Search(START_TIME_COL, tn, downStartRow, downEndRow);
			int upRangeRow = _Search(START_TIME_COL, tn, upStartRow, upEndRow);
			
			double downStartTimeA = Math.Log10(_Data[downRangeRow, START_TIME_COL]);
			double downStartTimeB = Math.Log10(_Data[downRangeRow + 1, START_TIME_COL]);
			double upStartTimeA = Math.Log10(_Data[upRangeRow, START_TIME_COL]);
			double upStartTimeB = Math.Log10(_Data[upRangeRow + 1, START_TIME_COL]);
			
			double downLogDurationA = Math.Log10(_Data[downRangeRow, DURATION_COL]);
			double downLogDurationB = Math.Log10(_Data[downRangeRow + 1, DURATION_COL]);
			double upLogDurationA = Math.Log10(_Data[upRangeRow, DURATION_COL]);
			double upLogDurationB = Math.Log10(_Data[upRangeRow + 1, DURATION_COL]);
			
			double factorEta = InterpolationUtils.GetClampedLerpFactor(logLowerEta, logUpperEta, logEta);
			double downFactorStartTime = InterpolationUtils.GetClampedLerpFactor(downStartTimeA, downStartTimeB, logTn);
			double upFactorStartTime = InterpolationUtils.GetClampedLerpFactor(upStartTimeA, upStartTimeB, logTn);
			double downLogDuration = InterpolationUtils.Lerp(downLogDurationA, downLogDurationB, downFactorStartTime);
			double upLogDuration = InterpolationUtils.Lerp(upLogDurationA, upLogDurationB, upFactorStartTime);
			double logDuration = InterpolationUtils.Lerp(downLogDuration, upLogDuration, factorEta);
			
			return Math.Pow(10, logDuration);
		}
		
		/// <summary>
		/// Uses the duration on the last row of each bracketing curve, since end is one past that
		/// row. This is the curve's maximum only if durations are ordered to end with the largest.
		/// </summary>
		public double GetMaxDuration(double eta)
		{
			double lowerEta = _FindPrevEta(eta);
			double upperEta = _FindNextEta(eta);
			
			int downStartRow;
			int downEndRow;
			_FindRowRangeForEta(lowerEta, out downStartRow, out downEndRow);
			
			int upStartRow;
			int upEndRow;
			_FindRowRangeForEta(upperEta, out upStartRow, out upEndRow);
			
			double lowerDuration = _Data[downEndRow - 1, DURATION_COL];
			double upperDuration = _Data[upEndRow - 1, DURATION_COL];
			
			double logLowerDuration = Math.Log10(lowerDuration);
			double logUpperDuration = Math.Log10(upperDuration);

			double logLowerEta = Math.Log10(lowerEta);
			double logUpperEta = Math.Log10(upperEta);
			double logEta = Math.Log10(eta);
			double lerpEta = InterpolationUtils.GetClampedLerpFactor(logLowerEta, logUpperEta, logEta);
			double logMaxDuration = InterpolationUtils.Lerp(logLowerDuration, logUpperDuration, lerpEta);
			return Math.Pow(10, logMaxDuration);
		}

		/// <summary>
		/// Uses the start time on the first row of each bracketing curve and blends them by log eta
		/// in the same way as GetMaxDuration.
		/// </summary>
		public double GetMinStartTime(double eta)
		{
			double lowerEta = _FindPrevEta(eta);
			double upperEta = _FindNextEta(eta);
			
			int downStartRow;
			int downEndRow;
			_FindRowRangeForEta(lowerEta, out downStartRow, out downEndRow);
			
			int upStartRow;
			int upEndRow;
			_FindRowRangeForEta(upperEta, out upStartRow, out upEndRow);
			
			double lowerStartTime = _Data[downStartRow, START_TIME_COL];
			double upperStartTime = _Data[upStartRow, START_TIME_COL];
			
			double logLowerStartTime = Math.Log10(lowerStartTime);
			double logUpperStartTime = Math.Log10(upperStartTime);

			double logLowerEta = Math.Log10(lowerEta);
			double logUpperEta = Math.Log10(upperEta);
			double logEta = Math.Log10(eta);
			double lerpEta = InterpolationUtils.GetClampedLerpFactor(logLowerEta, logUpperEta, logEta);
			double logMinStartTime = InterpolationUtils.Lerp(logLowerStartTime, logUpperStartTime, lerpEta);
			return Math.Pow(10, logMinStartTime);
		}

		/// <summary>
		/// Scans every row regardless of eta. It would return positive infinity on an empty table,
		/// but parsing requires at least two rows.
		/// </summary>
		public double GetMinStartTime()
		{
			double startTime = double.PositiveInfinity;
			for (int i = 0; i < NumRows; i++)
			{
				double v = _Data[i, START_TIME_COL];
				if (v < startTime)
				{
					startTime = v;
				}
			}
			return startTime;
		}

		public double GetMinEta()
		{
			double eta = double.PositiveInfinity;
			for (int i = 0; i < NumRows; i++)
			{
				double v = _Data[i, ETA_COL];
				if (v < eta)
				{
					eta = v;
				}
			}
			return eta;
		}

		/// <summary>
		/// Starts from zero, so it returns 0 if no tabulated eta is positive.
		/// </summary>
		public double GetMaxEta()
		{
			double eta = 0;
			for (int i = 0; i < NumRows; i++)
			{
				double v = _Data[i, ETA_COL];
				if (v > eta)
				{
					eta = v;
				}
			}
			return eta;
		}

		#endregion
		
		#region Protected methods
		
		/// <summary>
		/// Reallocates the backing array and column captions, discarding any previous contents.
		/// </summary>
		protected void SetSize(int numRows, int numCols)
		{
			NumRows = numRows;
			NumCols = numCols;
			Cols = new string[numCols];
			_Data = new double[numRows, numCols];
		}
		
		#endregion
		
		#region Private methods
		
		private void _Parse(Stream stream)
		{
			using (StreamReader reader = new StreamReader(stream))
			{
				List<string> lines = new List<string>();
				while (true)
				{
					string line = reader.ReadLine();
					if (line == null)
					{
						break;
					}
					line = line.Trim(SEPARATORS);
					if (line.StartsWith("#"))
					{
						continue;
					}
					if (line == "")
					{
						continue;
					}
					lines.Add(line);
				}
				if (lines.Count < 2)
				{
					throw new TableFormatException();
				}
				// Unlike the nonuniform tables there is no header row: every remaining line is a
				// data row, and fewer than two lines are rejected.
				int numRows = lines.Count;
				SetSize(numRows, NUM_COLS);
				// The captions are descriptive only; lookups address columns through the index
				// constants.
				Cols = new string[NUM_COLS];
				Cols[ETA_COL] = "Коэффициент Eta";
				Cols[START_TIME_COL] = "Время начала облучения tн, ч";
				Cols[DURATION_COL] = "Допустимое время пребывания на загрязнённой территории T, ч";
				for (int i = 0; i < numRows; i++)
				{
					_ParseDataRow(i, lines[i]);
				}
			}
		}
		
		private void _ParseDataRow(int rowIndex, string line)
		{
			string[] parts = line.Split(SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length != NUM_COLS)
			{
				throw new TableFormatException();
			}
			for (int j = 0; j < NUM_COLS; j++)
			{
				this[rowIndex, j] = _ParseDouble(parts[j]);
			}
		}
		
		private double _ParseDouble(string text)
		{
			// A leading '>' is stripped before parsing, so ">100" reads as 100.
			if (text.StartsWith(">"))
			{
				return _ParseDouble(text.Substring(1));
			}
			if (text == "-")
			{
				return 0;
			}
			return double.Parse(text, CultureInfo.InvariantCulture);
		}
		
		/// <summary>
		/// Returns the smallest tabulated eta not below the query. This equals the query when that
		/// value is listed, and is positive infinity when the query exceeds every row.
		/// </summary>
		private double _FindNextEta(double eta)
		{
			double v = double.PositiveInfinity;
			for (int i = 0; i < NumRows; i++)
			{
				double x = _Data[i, ETA_COL];
				if (x >= eta && x < v)
				{
					v = x;
				}
			}
			return v;
		}

		/// <summary>
		/// Returns the largest tabulated eta not above the query, or negative infinity when the
		/// query is below every row.
		/// </summary>
		private double _FindPrevEta(double eta)
		{
			double v = double.NegativeInfinity;
			for (int i = 0; i < NumRows; i++)
			{
				double x = _Data[i, ETA_COL];
				if (x <= eta && x > v)
				{
					v = x;
				}
			}
			return v;
		}
		
		/// <summary>
		/// Produces the half-open row range [start, end) of the curve whose eta equals the given
		/// value exactly; the bounding etas passed in come straight from the table, so exact
		/// comparison matches.
		/// </summary>
		private void _FindRowRangeForEta(double eta, out int start, out int end)
		{
			int first = int.MaxValue;
			int last = int.MinValue;
			for (int i = 0; i < NumRows; i++)
			{
				if (_Data[i, ETA_COL] == eta)
				{
					if (i < first)
					{
						first = i;
					}
					if (i > last)
					{
						last = i;
					}
				}
			}
			// Covers two cases. When no row matches, first stays int.MaxValue and last stays
			// int.MinValue. When only one row matches, first equals last. Either way no two-row
			// segment exists to interpolate on.
			if (first >= last)
			{
				throw new ArgumentException("eta");
			}
			start = first;
			end = last + 1;
		}
		
		/// <summary>
		/// Returns the index i of the segment from row i to row i + 1 that should be used for
		/// interpolating value within [start, end).
		/// </summary>
		private int _Search(int col, double value, int start, int end)
		{
			if (end - start < 2)
			{
				throw new ArgumentException("end");
			}
			for (int i = start; i + 1 < end; i++)
			{
				// The XOR is true when value lies on different sides of the two neighbours, which
				// works whether the column rises or falls. With neighbours 1 and 10, value 5
				// matches, and so does value 1, while value 10 does not match this segment.
				if ((value < _Data[i, col]) ^ (value < _Data[i + 1, col]))
				{
					return i;
				}
			}
			// No segment brackets the value, for example when it equals the last endpoint or lies
			// outside the curve. It is then snapped to the first segment (start) or the last
			// segment (end - 2), depending on whether the column rises or falls from first row to
			// last.
			double min = _Data[start, col];
			double max = _Data[end - 1, col];
			if (min < max)
			{
				if (value <= min)
				{
					return start;
				}
				if (value >= max)
				{
					return end - 2;
				}
				throw new InvalidCaseException();
			}
			if (min >= max)
			{
				if (value >= min)
				{
					return start;
				}
				if (value <= max)
				{
					return end - 2;
				}
				throw new InvalidCaseException();
			}
			throw new InvalidCaseException();
		}
		
		#endregion
	}
}
