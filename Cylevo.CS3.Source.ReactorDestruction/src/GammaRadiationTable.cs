/*
 * Loads and queries a reactor-specific table of gamma dose rates, indexed by distance in rows and
 * by atmosphere state plus wind-speed band in nine fixed columns. GetTable maps the reactor type
 * to an embedded text resource and a multiplier. It keeps one parsed instance in a static field
 * and reparses only when the requested name or multiplier differs from the cached one. Parsing
 * fills the distance array and the data grid row by row. Interpolate then picks a column from the
 * weather, finds the rows that bracket a distance, blends their values linearly and applies the
 * multiplier.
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
    internal class GammaRadiationTable
    {
        /// <summary>
        /// Space and tab both trim lines and separate fields; runs of them count as one separator.
        /// </summary>
        private static readonly char[] SEPARATORS = new[] { ' ', '\t' };

        /// <summary>
        /// Fixed layout of the nine value columns in each data line, in file order: three
        /// convection, three isothermal, three inversion.
        /// </summary>
        const int CONVECTION_2MPS_COL = 0;
        const int CONVECTION_3MPS_COL = 1;
        const int CONVECTION_4MPS_COL = 2;
        const int ISOTHERMAL_2MPS_COL = 3;
        const int ISOTHERMAL_5MPS_COL = 4;
        const int ISOTHERMAL_7MPS_COL = 5;
        const int INVERSION_2MPS_COL = 6;
        const int INVERSION_3MPS_COL = 7;
        const int INVERSION_4MPS_COL = 8;
        const int NUM_COLS= 9;
        
        /// <summary>
        /// The single cached table shared by all callers; a request for another reactor table
        /// replaces it.
        /// </summary>
        private static  GammaRadiationTable _LoadedTable = null;
        
        /// <summary>
        /// Dose-rate values indexed [row, column], where row i belongs to distance Rows[i].
        /// </summary>
        private double[,] _Data;
        
        
        /// <summary>
        /// Returns the cached table when it matches the reactor's resource name and multiplier;
        /// otherwise it loads and parses the resource first. Unsupported reactor types throw
        /// ArgumentException.
        /// </summary>
        public static GammaRadiationTable GetTable(ReactorType reactorType)
        {
            string tableName;
            double coefficient;
            
            if (reactorType == ReactorType.Rbmk1000)
            {
                tableName = "Rbmk1000-Gamma";
                coefficient = 1;
            }
            else if (reactorType == ReactorType.Wwer1000)
            {
                tableName = "Wwer1000-Gamma";
                coefficient = 1;
            }
            else if (reactorType == ReactorType.Wwer440)
            {
                // Wwer440 reuses the Wwer1000 data and scales every interpolated value by 0.44.
                tableName = "Wwer1000-Gamma";
                coefficient = 0.44;
            }
            else
            {
                throw new ArgumentException("reactorType");
            }

            // The multiplier is part of the cache key, so alternating Wwer1000 and Wwer440
            // reparses the same resource each time.
            if (_LoadedTable == null || _LoadedTable.Name != tableName || _LoadedTable.Coefficient != coefficient)
            {
                _LoadedTable = new GammaRadiationTable();
                
                using (Stream stream = EmbeddedResourceHelper.GetStream("Tables/" + tableName + ".txt"))
                {
                    _LoadedTable._Parse(stream);
                }
                
                _LoadedTable.Name = tableName;
                _LoadedTable.Coefficient = coefficient;
            }

            return _LoadedTable;
        }

        /// <summary>
        /// Multiplier applied to every interpolated value, set by GetTable.
        /// </summary>
        public double Coefficient { get; set; }
        public string Name { get; set; }
        
        /// <summary>
        /// Column labels and row distances; Rows is filled from the first field of each data line.
        /// </summary>
        public string[] Cols { get; private set; }
        public double[] Rows { get; private set; }
        public int NumRows { get; private set; }
        public int NumCols { get; private set; }
        
        public double this[int i ,int j]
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

        /// <summary>
        /// Dose rate at a distance for the given weather, linearly interpolated between the two
        /// rows that bracket the distance, then scaled by Coefficient.
        /// </summary>
        public double Interpolate(double distance, AtmosphereState atmospereState, double windSpeed)
        {
            // Index of the lower bracketing row; rowIndex + 1 is also read below, so this index
            // must leave a following row.
            int rowIndex = InterpolationUtils.Search(this.Rows, distance); 
            int col = _GetCol(atmospereState, windSpeed);
            
            // Fraction of the way from Rows[rowIndex] to Rows[rowIndex + 1] at which the distance
            // lies.
            double lerp = InterpolationUtils.GetClampedLerpFactor(this.Rows[rowIndex], this.Rows[rowIndex + 1], distance);
     
            double t1 = this[rowIndex, col];
            double t2 = this[rowIndex + 1, col];;
            
            return InterpolationUtils.Lerp(t1, t2, lerp) * this.Coefficient;
        }
        
        
        /// <summary>
        /// Allocates the row keys, column labels and data grid together, discarding any previous
        /// contents.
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
        /// Every non-empty line that does not start with '#' is a data row; this table has no
        /// header line.
        /// </summary>
        private void _Parse(Stream stream)
        {
            using (StreamReader sr = new StreamReader(stream))
            {
                List<string> lines = new List<string>();
                
                // считываем строки без комментариев 
                string line;
                while ((line = sr.ReadLine()) != null)
                {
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
                
                // At least two data rows are needed so that a pair of rows can bracket a distance.
                if (lines.Count < 2)
                {
                    throw new TableFormatException();
                }
                
                int numRows = lines.Count;


                int numCols = NUM_COLS;
                
                this.SetSize(numRows, numCols);

                // Column labels are fixed in code rather than read from the file.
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
                    // Lines are taken in file order, so distances must appear in the order the row
                    // search expects.
                    this.Rows[i] = _ParseDataRow(i, lines[i]);
                }
            }
        }

        
        /// <summary>
        /// Stores the nine values of the line into the grid row and returns the line's leading
        /// distance.
        /// </summary>
        private double _ParseDataRow(int rowIndex, string line)
        {
            string[] splittedLine = line.Split(SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
                    
            // Each line must hold exactly one distance plus NUM_COLS values; otherwise
            // TableFormatException is thrown.
            if (splittedLine.Length != (1 + NUM_COLS))
            {
                throw new TableFormatException();
            }

            double distance = _ParseDouble(splittedLine[0]);

            for (int colIndex = 0; colIndex < NUM_COLS; colIndex++)
            {
                this[rowIndex, colIndex] = _ParseDouble(splittedLine[1 + colIndex]);
            }
            
            return distance;
        }

        
        /// <summary>
        /// A lone "-" cell reads as 0. Other cells are parsed with the invariant culture, so '.' is
        /// always the decimal point.
        /// </summary>
        private double _ParseDouble(string text)
        {
            if (text == "-")
            {
                return 0;
            }
            
            
            return Double.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Wind bands per state: convection and inversion use ≤2, 3 and ≥4; isothermal uses ≤2, 5
        /// and ≥7. For example, isothermal at 4 m/s falls between 2 and 7 and gets
        /// ISOTHERMAL_5MPS_COL. An unknown state throws ArgumentException.
        /// </summary>
        private int _GetCol(AtmosphereState atmosphereState, double windSpeed)
        {
            if (atmosphereState == AtmosphereState.Convection)
            {
                if (windSpeed <= 2)
                {
                    return CONVECTION_2MPS_COL;
                }

                if (windSpeed >= 4)
                {
                    return CONVECTION_4MPS_COL;
                }

                return CONVECTION_3MPS_COL;

            }
            else if (atmosphereState == AtmosphereState.Isothermal)
            {
                if (windSpeed <= 2)
                {
                    return ISOTHERMAL_2MPS_COL;
                }

                if (windSpeed >= 7)
                {
                    return ISOTHERMAL_7MPS_COL;
                }

                return ISOTHERMAL_5MPS_COL;
            }
            else if (atmosphereState == AtmosphereState.Inversion)
            {
                if (windSpeed <= 2)
                {
                    return INVERSION_2MPS_COL;
                }

                if (windSpeed >= 4)
                {
                    return INVERSION_4MPS_COL;
                }

                return INVERSION_3MPS_COL;
            }

            throw new ArgumentException();
        }
    }
}
