/*
 * Holds a per-reactor-type lookup table of iodine depth values. It reads the table from an
 * embedded text resource, keeps it in a single static cache, and interpolates it. GetTable picks a
 * resource name and a scale coefficient, reuses the cached instance when both match, and otherwise
 * builds a new one through _Parse. _Parse reads pairs of lines (an adult line carrying the row
 * key, then a children line) into an 18-column matrix. Interpolate brackets the requested dose
 * among the row keys, gets a column from _GetCol using people category, atmosphere state and wind
 * speed, and returns the blended value times Coefficient.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.ReactorDestruction;
using PeopleCategory = Cylevo.CS3.Model.ReactorDestruction.PeopleCategory;
using Cylevo.CS3.Source.ReactorDestruction.Utils;

namespace Cylevo.CS3.Source.ReactorDestruction
{
    internal class IodineDepthTable
	{
        /// <summary>
        /// Column layout: indices 0-8 hold adult values and 9-17 children values. Each block is
        /// ordered convection, isothermal, inversion, with three wind-speed buckets apiece.
        /// _ParseChildrenDataRow relies on the children block starting at NUM_ADULT_COLS.
        /// </summary>
        private const int ADULT_CONVECTION_2MPS_COL = 0;
        private const int ADULT_CONVECTION_3MPS_COL = 1;
        private const int ADULT_CONVECTION_4MPS_COL = 2;
        private const int ADULT_ISOTHERMAL_2MPS_COL = 3;
        private const int ADULT_ISOTHERMAL_5MPS_COL = 4;
        private const int ADULT_ISOTHERMAL_7MPS_COL = 5;
        private const int ADULT_INVERSION_2MPS_COL = 6;
        private const int ADULT_INVERSION_3MPS_COL = 7;
        private const int ADULT_INVERSION_4MPS_COL = 8;
        private const int CHILDREN_CONVECTION_2MPS_COL = 9;
        private const int CHILDREN_CONVECTION_3MPS_COL = 10;
        private const int CHILDREN_CONVECTION_4MPS_COL = 11;
        private const int CHILDREN_ISOTHERMAL_2MPS_COL = 12;
        private const int CHILDREN_ISOTHERMAL_5MPS_COL = 13;
        private const int CHILDREN_ISOTHERMAL_7MPS_COL = 14;
        private const int CHILDREN_INVERSION_2MPS_COL = 15;
        private const int CHILDREN_INVERSION_3MPS_COL = 16;
        private const int CHILDREN_INVERSION_4MPS_COL = 17;

        /// <summary>
        /// NUM_COLS must equal NUM_ADULT_COLS + NUM_CHILDREN_COLS, because children values are
        /// written at offset NUM_ADULT_COLS.
        /// </summary>
        private const int NUM_CHILDREN_COLS = 9;
        private const int NUM_ADULT_COLS = 9;
        private const int NUM_COLS = 18;

        /// <summary>
        /// The second token of an adult line and the first token of a children line are compared
        /// with these markers after ToLower, so the markers must stay in lower case.
        /// </summary>
        private const string ADULT_ROW_MARKER = "взрослые";
        private const string CHILDREN_ROW_MARKER = "дети";

        /// <summary>
        /// Used both to trim each line and to split it into tokens, so spaces and tabs are
        /// interchangeable and runs of them collapse into one separator.
        /// </summary>
        static readonly char[] SEPARATORS = new char[] { ' ', '\t' };

        /// <summary>
        /// Single cache slot shared by all callers. Requesting another reactor type replaces it, so
        /// alternating between types reparses the resource each time.
        /// </summary>
        private static IodineDepthTable _LoadedTable;
        public static IodineDepthTable GetTable(ReactorType reactorType)
        {
            // The two WWER1000 variants share one resource and differ only in the coefficient
            // applied after interpolation.
            string resName;
            double coef;
            if (reactorType == ReactorType.RBMK1000)
            {
                resName = "Rbmk1000-Iodine-Depth";
                coef = 1;
            }
            else if (reactorType == ReactorType.WWER1000)
            {
                resName = "Wwer1000-Iodine-Depth";
                coef = 1;
            }
            else if (reactorType == ReactorType.WWER1000_Unpleasnoe)
            {
                resName = "Wwer1000-Iodine-Depth";
                coef = 0.663;
            }
            else
            {
                // Any other reactor type has no table.
                throw new ArgumentException("reactorType");
            }

            // Reuse requires both name and coefficient to match. Switching between WWER1000 and
            // WWER1000_Unpleasnoe therefore reparses the same file, because only the coefficient
            // changes.
            if ((_LoadedTable == null) || (_LoadedTable.Name != resName) || (_LoadedTable.Coefficient != coef))
            {
                _LoadedTable = new IodineDepthTable();
                using (Stream stream = EmbeddedResourceHelper.GetStream("Tables/" + resName + ".txt"))
                {
                    // The new instance is stored before parsing. If _Parse throws, Name is still
                    // unset, so the next call fails the match and parses again.
                    _LoadedTable._Parse(stream);
                }
                _LoadedTable.Name = resName;
                _LoadedTable.Coefficient = coef;
            }

            return _LoadedTable;
        }

        /// <summary>
        /// Set by GetTable, applied to every Interpolate result, and also part of the cache key.
        /// </summary>
        public double Coefficient { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Labels for the 18 columns, filled by _Parse; lookups go through _GetCol, not these
        /// labels.
        /// </summary>
        public string[] Cols { get; private set; }

        /// <summary>
        /// Row keys, taken from the first token of each adult line; Interpolate searches them with
        /// the requested dose.
        /// </summary>
        public double[] Rows { get; private set; }

        public int NumRows { get; private set; }

        public int NumCols { get; private set; }

        private double[,] _Data;
        /// <summary>
        /// Indexer into the value matrix: i is the row (one line pair) and j a column constant. The
        /// parser writes through the setter.
        /// </summary>
        public double this[int i, int j]
        {
            get { return _Data[i, j]; }
            set { _Data[i, j] = value; }
        }

        /// <summary>
        /// Only the row direction is blended. The column is a fixed wind bucket, so wind speed is
        /// never interpolated between columns.
        /// </summary>
        public double Interpolate(double dose, PeopleCategory peopleCategory, AtmosphereState atmospereState, double windSpeed)
        {
            // The found index and the next one form the bracketing pair, so Rows[before + 1] must
            // exist.
            int before = InterpolationUtils.Search(this.Rows, dose);
            int col = _GetCol(peopleCategory, atmospereState, windSpeed);
            double factor = InterpolationUtils.GetClampedLerpFactor(this.Rows[before], this.Rows[before + 1], dose);
            double val1 = this._Data[before, col];
            double val2 = this._Data[before + 1, col];
            // Example: a Coefficient of 0.663 turns a blended value of 10 into 6.63.
            return InterpolationUtils.Lerp(val1, val2, factor) * Coefficient;
        }

        #region Protected

        /// <summary>
        /// Allocates new zero-filled arrays for keys, labels and values, discarding any previous
        /// content.
        /// </summary>
        protected void SetSize(int numRows, int numCols)
        {
            this.NumRows = numRows;
            this.NumCols = numCols;
            this.Rows = new double[numRows];
            this.Cols = new string[numCols];
            this._Data = new double[numRows, numCols];
        }

        /// <summary>
        /// Expects an even number of significant lines, alternating adult line then children line,
        /// one pair per table row.
        /// </summary>
        private void _Parse(Stream stream)
        {
            using (StreamReader streamReader = new StreamReader(stream))
            {
                List<string> lines = new List<string>();
                while (true)
                {
                    String line = streamReader.ReadLine();
                    if (line == null)
                    {
                        break;
                    }

                    // Lines are trimmed before the '#' test, so indented comment lines are skipped
                    // too.
                    line = line.Trim(SEPARATORS);
                    if (line.StartsWith("#") || (line == ""))
                    {
                        continue;
                    }

                    lines.Add(line);
                }

                // Fewer than two significant lines cannot form even one adult/children pair.
                if (lines.Count < 2)
                {
                    throw new TableFormatException();
                }

                if ((lines.Count % 2) == 1)
                {
                    throw new TableFormatException("Количество строк таблицы должно быть чётным");
                }

                int numRows = lines.Count / 2;
                this.SetSize(numRows, NUM_COLS);

                // The labels mirror the column constants, and their bucket boundaries match the
                // thresholds used in _GetCol.
                this.Cols = new string[NUM_COLS];
                this.Cols[ADULT_CONVECTION_2MPS_COL] = "Adult, Convection, U0<=2";
                this.Cols[ADULT_CONVECTION_3MPS_COL] = "Adult, Convection, U0=3";
                this.Cols[ADULT_CONVECTION_4MPS_COL] = "Adult, Convection, U0>=4";
                this.Cols[ADULT_ISOTHERMAL_2MPS_COL] = "Adult, Isothermal, U0<=2";
                this.Cols[ADULT_ISOTHERMAL_5MPS_COL] = "Adult, Isothermal, U0=5";
                this.Cols[ADULT_ISOTHERMAL_7MPS_COL] = "Adult, Isothermal, U0>=7";
                this.Cols[ADULT_INVERSION_2MPS_COL] = "Adult, Inversion, U0<=2";
                this.Cols[ADULT_INVERSION_3MPS_COL] = "Adult, Inversion, U0=3";
                this.Cols[ADULT_INVERSION_4MPS_COL] = "Adult, Inversion, U0>=4";
                this.Cols[CHILDREN_CONVECTION_2MPS_COL] = "Children, Convection, U0<=2";
                this.Cols[CHILDREN_CONVECTION_3MPS_COL] = "Children, Convection, U0=3";
                this.Cols[CHILDREN_CONVECTION_4MPS_COL] = "Children, Convection, U0>=4";
                this.Cols[CHILDREN_ISOTHERMAL_2MPS_COL] = "Children, Isothermal, U0<=2";
                this.Cols[CHILDREN_ISOTHERMAL_5MPS_COL] = "Children, Isothermal, U0=5";
                this.Cols[CHILDREN_ISOTHERMAL_7MPS_COL] = "Children, Isothermal, U0>=7";
                this.Cols[CHILDREN_INVERSION_2MPS_COL] = "Children, Inversion, U0<=2";
                this.Cols[CHILDREN_INVERSION_3MPS_COL] = "Children, Inversion, U0=3";
                this.Cols[CHILDREN_INVERSION_4MPS_COL] = "Children, Inversion, U0>=4";

                for (int i = 0; i < numRows; i++)
                {
                    this.Rows[i] = this._ParseDoseAndAdultDataRow(i, lines[i * 2]);
                    this._ParseChildrenDataRow(i, lines[i * 2 + 1]);
                }
            }
        }

        /// <summary>
        /// Adult line format: row key, adult marker, then nine values for columns 0-8, so exactly
        /// 11 tokens. The parsed key is returned to fill Rows.
        /// </summary>
        private double _ParseDoseAndAdultDataRow(int rowIndex, String line)
        {
            string[] tokens = line.Split(SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length != (NUM_ADULT_COLS + 2))
            {
                throw new TableFormatException();
            }

            double dose = this._ParseDouble(tokens[0]);

            // The marker check catches a pair in the wrong order: a children line placed here
            // fails on token count or on this marker.
            if (tokens[1].ToLower() != ADULT_ROW_MARKER)
            {
                throw new TableFormatException("Неверное значение элемента таблицы");
            }

            for (int i = 0; i < NUM_ADULT_COLS; i++)
            {
                this[rowIndex, i] = this._ParseDouble(tokens[2 + i]);
            }

            return dose;
        }

        /// <summary>
        /// Children line format: marker, then nine values stored at columns 9-17, so exactly 10
        /// tokens. It carries no row key; the row shares the key of the adult line before it.
        /// </summary>
        private void _ParseChildrenDataRow(int rowIndex, String line)
        {
            string[] tokens = line.Split(SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length != (NUM_CHILDREN_COLS + 1))
            {
                throw new TableFormatException();
            }

            if (tokens[0].ToLower() != CHILDREN_ROW_MARKER)
            {
                throw new TableFormatException("Неверное значение элемента таблицы");
            }

            for (int i = 0; i < NUM_CHILDREN_COLS; i++)
            {
                this[rowIndex, NUM_ADULT_COLS + i] = this._ParseDouble(tokens[1 + i]);
            }
        }

        /// <summary>
        /// Parses both keys and cells. A leading '&gt;' is dropped, so '&gt;5' reads as 5, and
        /// repeated '&gt;' are stripped one at a time by recursion. A lone '-' reads as 0. Anything
        /// else is parsed with invariant culture, so the decimal separator must be a point.
        /// </summary>
        private double _ParseDouble(String text)
        {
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
        /// Maps a people category, atmosphere state and wind speed to one of the 18 column
        /// constants.
        /// </summary>
        private int _GetCol(PeopleCategory peopleCategory, AtmosphereState atmospereState, double windSpeed)
        {
            // Personnel reuses the children columns by recursing with Children.
            if (peopleCategory == PeopleCategory.Personnel)
            {
                return _GetCol(PeopleCategory.Children, atmospereState, windSpeed);
            }

            // Wind buckets: a speed at or below 2 picks the first column, and a speed at or above
            // the upper threshold (4 here and for inversion, 7 for isothermal) picks the last.
            // Anything between picks the middle column. For example, convection at 2.5 gives the
            // 3MPS column and isothermal at 6 gives the 5MPS column.
            if ((peopleCategory == PeopleCategory.Adult) && (atmospereState == AtmosphereState.Convection))
            {
                if (windSpeed <= 2) return ADULT_CONVECTION_2MPS_COL;
                if (windSpeed >= 4) return ADULT_CONVECTION_4MPS_COL;
                return ADULT_CONVECTION_3MPS_COL;
            }

            if ((peopleCategory == PeopleCategory.Adult) && (atmospereState == AtmosphereState.Isothermal))
            {
                if (windSpeed <= 2) return ADULT_ISOTHERMAL_2MPS_COL;
                if (windSpeed >= 7) return ADULT_ISOTHERMAL_7MPS_COL;
                return ADULT_ISOTHERMAL_5MPS_COL;
            }

            if ((peopleCategory == PeopleCategory.Adult) && (atmospereState == AtmosphereState.Inversion))
            {
                if (windSpeed <= 2) return ADULT_INVERSION_2MPS_COL;
                if (windSpeed >= 4) return ADULT_INVERSION_4MPS_COL;
                return ADULT_INVERSION_3MPS_COL;
            }

            if ((peopleCategory == PeopleCategory.Children) && (atmospereState == AtmosphereState.Convection))
            {
                if (windSpeed <= 2) return CHILDREN_CONVECTION_2MPS_COL;
                if (windSpeed >= 4) return CHILDREN_CONVECTION_4MPS_COL;
                return CHILDREN_CONVECTION_3MPS_COL;
            }

            if ((peopleCategory == PeopleCategory.Children) && (atmospereState == AtmosphereState.Isothermal))
            {
                if (windSpeed <= 2) return CHILDREN_ISOTHERMAL_2MPS_COL;
                if (windSpeed >= 7) return CHILDREN_ISOTHERMAL_7MPS_COL;
                return CHILDREN_ISOTHERMAL_5MPS_COL;
            }

            if ((peopleCategory == PeopleCategory.Children) && (atmospereState == AtmosphereState.Inversion))
            {
                if (windSpeed <= 2) return CHILDREN_INVERSION_2MPS_COL;
                if (windSpeed >= 4) return CHILDREN_INVERSION_4MPS_COL;
                return CHILDREN_INVERSION_3MPS_COL;
            }

            // Reached for any category or atmosphere state combination not handled above.
            throw new ArgumentException();
        }

        #endregion

    }
}
