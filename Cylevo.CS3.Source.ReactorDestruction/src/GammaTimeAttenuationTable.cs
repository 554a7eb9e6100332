/*
 * Loads a two-dimensional table of gamma time attenuation factors from an embedded text resource
 * and interpolates over it through the NonuniformTable base. The first data line lists target
 * times, which become the column keys. Each following line starts with an initial time, which
 * becomes a row key, and then holds one value per column. GetTable parses the resource once and
 * keeps the result in a static field for later calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Cylevo.CS3.Model.ReactorDestruction;
using Cylevo.CS3.Source.ReactorDestruction.Utils;

namespace Cylevo.CS3.Source.ReactorDestruction
{
    internal class GammaTimeAttenuationTable: NonuniformTable
    {
        private static readonly char[] SEPARATORS = new[] { ' ', '\t' };

        /// <summary>
        /// Cached parsed table; its name is fixed, so after the first load the resource is not read
        /// again.
        /// </summary>
        private static  GammaTimeAttenuationTable _LoadedTable = null;

        public static GammaTimeAttenuationTable GetTable()
        {
            string tableName = "Kt-Gamma";
            
            if (_LoadedTable == null || _LoadedTable.Name != tableName)
            {
                _LoadedTable = new GammaTimeAttenuationTable();
                
                using (Stream stream = EmbeddedResourceHelper.GetStream("Tables/" + tableName + ".txt"))
                {
                    _LoadedTable._Parse(stream);
                }
                
                _LoadedTable.Name = tableName;
            }

            return _LoadedTable;
        }
        
        /// <summary>
        /// Attenuation factor for going from initialTime to targetTime, delegated to the base table
        /// lookup.
        /// </summary>
        public double Interpolate(double initialTime, double targetTime)
        {
            return base.Interpolate(initialTime, targetTime);
        }
        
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
                
                // At least the header line and one data line are required.
                if (lines.Count < 2)
                {
                    throw new TableFormatException();
                }
                
                // 1 строка - заголовок таблицы
                double[] header = _ParseHeaderRow(lines[0]);
                // The header's field count sets the column count, so every data line must match
                // it.
                int numCols = header.Length;

                // 2 строка и далее - время начала
                int numRows = lines.Count - 1;
                
                // Rows exclude the header line, hence lines.Count - 1.
                this.SetSize(numRows, numCols);

                // инициализируем временем t2
                for (int i = 0; i < numCols; i++)
                {
                    this.Cols[i] = header[i];
                }

                for (int i = 0; i < numRows; i++)
                {
                    _ParseInitialTimeAndDataRow(i, lines[1 + i]);
                }
            }
        }

        private double[] _ParseHeaderRow(string line)
        {
            string[] splittedLine = line.Split(SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
            
            double[] data = new double[splittedLine.Length];
            
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = _ParseDouble(splittedLine[i]);
            }
            
            return data;
        }
        
        private void _ParseInitialTimeAndDataRow(int rowIndex, string line)
        {
            string[] splittedLine = line.Split(SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
                    
            // A data line holds its initial time plus exactly one value per header column; any
            // other field count throws TableFormatException.
            if (splittedLine.Length != 1 + NumCols)
            {
                throw new TableFormatException();
            }

            double T1 = _ParseDouble(splittedLine[0]);

            for (int colIndex = 0; colIndex < NumCols; colIndex++)
            {
                this[rowIndex, colIndex] = _ParseDouble(splittedLine[1 + colIndex]);
            }
            
            // The initial time becomes this row's key, and rows keep the order of the file.
            Rows[rowIndex] = T1;
        }

        /// <summary>
        /// Reads a lone "-" as 0 and parses other fields with the invariant culture.
        /// </summary>
        private double _ParseDouble(string text)
        {
            if (text == "-")
            {
                return 0;
            }
            
            
            return Double.Parse(text, CultureInfo.InvariantCulture);
        }

    }
}
