/*
 * Holds a per-reactor-type table of iodine dose values loaded from an embedded text resource. It
 * is built like the depth table, but with one line per row and nine columns chosen only by
 * atmosphere state and wind speed. GetTable picks the resource and coefficient, keeps a single
 * cached instance, and reparses when either changes. _Parse turns each significant line into a row
 * key plus nine values. Interpolate brackets a distance among the row keys, blends the two values
 * in the chosen column, and scales the result by Coefficient.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.ReactorDestruction;
using Cylevo.CS3.Source.ReactorDestruction.Utils;

namespace Cylevo.CS3.Source.ReactorDestruction
{
    internal class IodineDoseTable
	{
        /// <summary>
        /// Three atmosphere states with three wind buckets each. The order must match the order of
        /// values on each line of the resource.
        /// </summary>
        private const int CONVECTION_2MPS_COL = 0;
        private const int CONVECTION_3MPS_COL = 1;
        private const int CONVECTION_4MPS_COL = 2;
        private const int ISOTHERMAL_2MPS_COL = 3;
        private const int ISOTHERMAL_5MPS_COL = 4;
        private const int ISOTHERMAL_7MPS_COL = 5;
        private const int INVERSION_2MPS_COL = 6;
        private const int INVERSION_3MPS_COL = 7;
        private const int INVERSION_4MPS_COL = 8;

        private const int NUM_COLS = 9;

        static readonly char[] SEPARATORS = new char[] { ' ', '\t' };

        /// <summary>
        /// Single shared cache slot; a request with a different resource or coefficient replaces
        /// it.
        /// </summary>
        private static IodineDoseTable _LoadedTable;
        public static IodineDoseTable GetTable(ReactorType reactorType)
        {
            string resName;
            double coef;
            if (reactorType == ReactorType.RBMK1000)
            {
                resName = "Rbmk1000-Iodine-Dose";
                coef = 1;
            }
            else if (reactorType == ReactorType.WWER1000)
            {
                resName = "Wwer1000-Iodine-Dose";
                coef = 1;
            }
            else if (reactorType == ReactorType.WWER1000_Unpleasnoe)
            {
                // Uses the same resource as WWER1000, scaled by 0.44 at lookup time instead of
                // having a separate file.
                resName = "Wwer1000-Iodine-Dose";
                coef = 0.44;
            }
            else
            {
                throw new ArgumentException("reactorType");
            }

            // Reuse requires both name and coefficient to match, so switching between the two
            // WWER1000 variants reparses the same file.
            if ((_LoadedTable == null) || (_LoadedTable.Name != resName) || (_LoadedTable.Coefficient != coef))
            {
                _LoadedTable = new IodineDoseTable();
                using (Stream stream = EmbeddedResourceHelper.GetStream("Tables/" + resName + ".txt"))
                {
                    // The instance is stored before parsing. A failed parse leaves Name unset,
                    // which forces a reparse on the next call.
                    _LoadedTable._Parse(stream);
                }
                _LoadedTable.Name = resName;
                _LoadedTable.Coefficient = coef;
            }

            return _LoadedTable;
        }

        public double Coefficient { get; set; }

        public string Name { get; set; }

        public string[] Cols { get; private set; }

        public double[] Rows { get; private set; }

        public int NumRows { get; private set; }

        public int NumCols { get; private set; }

        private double[,] _Data;
        public double this[int i, int j]
        {
            get { return _Data[i, j]; }
            set { _Data[i, j] = value; }
        }

        /// <summary>
        /// The row keys are searched with a distance, and only the row direction is blended.
        /// Example: with Coefficient 0.44, a blended value of 50 becomes 22.
        /// </summary>
        public double Interpolate(double distance, AtmosphereState atmospereState, double windSpeed)
        {
            int before = InterpolationUtils.Search(this.Rows, distance);
            int col = _GetCol(atmospereState, windSpeed);
            double factor = InterpolationUtils.GetClampedLerpFactor(this.Rows[before], this.Rows[before + 1], distance);
            double val1 = this._Data[before, col];
            double val2 = this._Data[before + 1, col];
            return InterpolationUtils.Lerp(val1, val2, factor) * Coefficient;
        }

        #region Protected

        protected void SetSize(int numRows, int numCols)
        {
            this.NumRows = numRows;
            this.NumCols = numCols;
            this.Rows = new double[numRows];
            this.Cols = new string[numCols];
            this._Data = new double[numRows, numCols];
        }

        /// <summary>
        /// Unlike the depth table, every significant line is one row, so any count of two or more
        /// is accepted.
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

                    // Trimming happens before the '#' test, so indented comment lines and lines of
                    // only spaces or tabs are dropped.
                    line = line.Trim(SEPARATORS);
                    if (line.StartsWith("#") || (line == ""))
                    {
                        continue;
                    }

                    lines.Add(line);
                }

                // At least two rows are required because Interpolate always reads the row after
                // the one it finds.
                if (lines.Count < 2)
                {
                    throw new TableFormatException();
                }

                int numRows = lines.Count;
                this.SetSize(numRows, NUM_COLS);

                this.Cols = new string[NUM_COLS];
                this.Cols[CONVECTION_2MPS_COL] = "Convection, U0<=2";
                this.Cols[CONVECTION_3MPS_COL] = "Convection, U0=3";
                this.Cols[CONVECTION_4MPS_COL] = "Convection, U0>=4";
                this.Cols[ISOTHERMAL_2MPS_COL] = "Isothermal, U0<=2";
                this.Cols[ISOTHERMAL_5MPS_COL] = "Isothermal, U0=5";
                this.Cols[ISOTHERMAL_7MPS_COL] = "Isothermal, U0>=7";
                this.Cols[INVERSION_2MPS_COL] = "Inversion, U0<=2";
                this.Cols[INVERSION_3MPS_COL] = "Inversion, U0=3";
                this.Cols[INVERSION_4MPS_COL] = "Inversion, U0>=4";

                for (int i = 0; i < numRows; i++)
                {
                    this.Rows[i] = this._ParseDataRow(i, lines[i]);
                }
            }
        }

        /// <summary>
        /// Row line format: key, then nine values, so exactly 10 tokens, with no category marker.
        /// The key is returned to fill Rows.
        /// </summary>
        private double _ParseDataRow(int rowIndex, String line)
        {
            string[] tokens = line.Split(SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length != (NUM_COLS + 1))
            {
                throw new TableFormatException();
            }

            double dose = this._ParseDouble(tokens[0]);
            for (int i = 0; i < NUM_COLS; i++)
            {
                this[rowIndex, i] = this._ParseDouble(tokens[1 + i]);
            }
            return dose;
        }

        /// <summary>
        /// Only a lone '-' is special here and reads as 0. A token with a '&gt;' prefix is not
        /// stripped, so double.Parse rejects it.
        /// </summary>
        private double _ParseDouble(String text)
        {
            if (text == "-")
            {
                return 0;
            }

            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Same thresholds as the depth table: at or below 2 gives the first bucket, at or above 4
        /// (7 for isothermal) the last, otherwise the middle.
        /// </summary>
        private int _GetCol(AtmosphereState atmospereState, double windSpeed)
        {
            if (atmospereState == AtmosphereState.Convection)
            {
                if (windSpeed <= 2) return CONVECTION_2MPS_COL;
                if (windSpeed >= 4) return CONVECTION_4MPS_COL;
                return CONVECTION_3MPS_COL;
            }

            if (atmospereState == AtmosphereState.Isothermal)
            {
                if (windSpeed <= 2) return ISOTHERMAL_2MPS_COL;
                if (windSpeed >= 7) return ISOTHERMAL_7MPS_COL;
                return ISOTHERMAL_5MPS_COL;
            }

            if (atmospereState == AtmosphereState.Inversion)
            {
                if (windSpeed <= 2) return INVERSION_2MPS_COL;
                if (windSpeed >= 4) return INVERSION_4MPS_COL;
                return INVERSION_3MPS_COL;
            }

            // Any other atmosphere state has no column.
            throw new ArgumentException();
        }

        #endregion

    }
}
