/*
 * Loads the gamma dose accumulation table from an embedded resource and interpolates it by start
 * and end time through the nonuniform table base. The file format matches the attenuation tables:
 * '#' and blank lines are skipped, the first line holds the column keys, and each later line holds
 * a row key followed by one value per column. A dash reads as zero. The start time is passed in
 * the base's row position and the end time in its column position.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Cylevo.CS3.Source.ReactorDestruction.Utils;

namespace Cylevo.CS3.Source.ReactorDestruction
{
	internal class GammaDoseAccumulationTable : NonuniformTable
	{
		#region Private nested constants

		private static readonly char[] SEPARATORS = new char[] { ' ', '\t' };
		
		#endregion

		#region Private static fields

		private static GammaDoseAccumulationTable _LoadedTable;
		
		#endregion

		#region Public static methods
		
		public static GammaDoseAccumulationTable GetTable()
		{
			string tableName = "Kd-Gamma";
			// Only one resource name is ever used, so this reparses only when nothing has been
			// cached yet.
			if (_LoadedTable == null || _LoadedTable.Name != tableName)
			{
				_LoadedTable = new GammaDoseAccumulationTable();
				using (Stream stream = EmbeddedResourceHelper.GetStream("Tables/" + tableName + ".txt"))
				{
					_LoadedTable._Parse(stream);
				}
				_LoadedTable.Name = tableName;
			}
			return _LoadedTable;
		}
		
		#endregion
		
		#region Public methods
		
		public new double Interpolate(double startTime, double endTime)
		{
			return base.Interpolate(startTime, endTime);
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
				// At least the header line and one data row must remain after comments and blanks
				// are dropped.
				if (lines.Count < 2)
				{
					throw new TableFormatException();
				}
				double[] initialTimes = _ParseHeaderRow(lines[0]);
				int numRows = lines.Count - 1;
				int numCols = initialTimes.Length;
				SetSize(numRows, numCols);
				for (int j = 0; j < numCols; j++)
				{
					Cols[j] = initialTimes[j];
				}
				for (int i = 0; i < numRows; i++)
				{
					_ParseInitialTimeAndDataRow(i, lines[1 + i]);
				}
			}
		}
		
		private double[] _ParseHeaderRow(string line)
		{
			string[] parts = line.Split(SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
			double[] cols = new double[parts.Length];
			for (int i = 0; i < cols.Length; i++)
			{
				cols[i] = _ParseDouble(parts[i]);
			}
			return cols;
		}
		
		private void _ParseInitialTimeAndDataRow(int rowIndex, string line)
		{
			string[] parts = line.Split(SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
			// A row must hold its key plus exactly one value per header column; any other field
			// count rejects the whole table.
			if (parts.Length != 1 + NumCols)
			{
				throw new TableFormatException();
			}
			double initialTime = _ParseDouble(parts[0]);
			for (int colIndex = 0; colIndex < NumCols; colIndex++)
			{
				this[rowIndex, colIndex] = _ParseDouble(parts[1 + colIndex]);
			}
			Rows[rowIndex] = initialTime;
		}
		
		private double _ParseDouble(string text)
		{
			if (text == "-")
			{
				return 0;
			}
			return double.Parse(text, CultureInfo.InvariantCulture);
		}

		#endregion
	}
}
