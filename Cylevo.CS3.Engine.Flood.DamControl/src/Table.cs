/*
 * Two lookup tables loaded from whitespace-separated text: ValveTable maps upstream level and
 * relative valve opening to outflow, and VolumeTable converts between upstream level and stored
 * volume. Both loaders trim each line of spaces and tabs, skip blank lines and lines starting with
 * '#', and require at least two data rows. Lookups use InterpolationUtils.Search to find the pair
 * of adjacent rows around the requested value and blend linearly between them. ValveTable also
 * interpolates across position columns and steps around cells marked '-', which are stored as NaN.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Cylevo.CS3.Engine.Flood.DamControl.Utils;

namespace Cylevo.CS3.Engine.Flood.DamControl
{
    /// <summary>
    /// Таблица расхода воды, выходящего из затвора.
    /// </summary>
    /// <remarks>
    /// Данные загружаются из файла. Гарантируется, что две строки в этом файле никогда не идентичны
    /// по значению относительного уровня верхнего бьефа.
    /// Ниже представлен небольшой фрагмент таблицы. Первые две колонки значит высоту уровня воды верхнего 
    /// бьефа для текущего значения расхода и для предыдущего. Коментариями считаются строки, начинающиеся с решетки (#).
    /// Колонки = разделены табуляцией, строки табуляцией или пробелом.
    /// </remarks>
    /// <example>
    /// #	h	0.4	0.8	1.2	1.6	2.0	2.4	2.8	3.2	3.6
    ///     40.63	0	0	0	2.12	4.18	6.21	8.29	10.44	12.46
    ///	40.61	51	0	0	2.12	4.18	6.21	8.29	10.44	12.46
    /// </example>
    public class ValveTable
    {
        /// <summary>
        /// Spaces and tabs both count as separators, both for trimming lines and for splitting them
        /// into cells.
        /// </summary>
        static readonly char[] SEPARATORS = new char[] { ' ', '\t' };
        const int LEVEL_COL = 0;

        public static ValveTable Load(string fileName)
        {
            using (FileStream stream = File.OpenRead(fileName))
            {
                return Load(stream);
            }
        }

        /// <summary>
        /// Reads the stream to the end, keeping the last '#' line as the header and every other
        /// non-empty line as a data row; fewer than two data rows or a missing header throws
        /// TableFormatException.
        /// </summary>
        public static ValveTable Load(Stream stream)
        {
            using (var reader = new StreamReader(stream))
            {
                string headerRow = null;
                var rows = new List<string>();
                while (true)
                {
                    string row = reader.ReadLine();
                    if (row == null)
                    {
                        break;
                    }

                    row = row.Trim(SEPARATORS);
                    if (row.StartsWith("#"))
                    {
                        headerRow = row;
                    }
                    else if (row != "")
                    {
                        rows.Add(row);
                    }
                }

                if (rows.Count < 2 || headerRow == null)
                {
                    throw new TableFormatException();
                }

                var table = new ValveTable();
                // The header without its '#' gives the column names, and its cell count must match
                // every data row.
                table._Cols = headerRow.Substring(1).Split(SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
                int firstPositionCol;
                // When the second header cell is "h", the first two columns are level columns and
                // positions start at column 2; otherwise only column 0 is a level and positions
                // start at column 1.
                if (table._Cols[1] == "h")
                {
                    firstPositionCol = 2;
                }
                else
                {
                    firstPositionCol = 1;
                }
                // Positions gets a leading 0 for the fully closed valve, so it has one more entry
                // than there are position columns in the file.
                List<double> positions = table._Cols.Skip(firstPositionCol).Select(_ParseDouble).ToList();
                positions.Insert(0, 0);
                table.Positions = positions.ToArray();
                table.FirstPositionCol = firstPositionCol;
                int numRows = rows.Count;
                int numCols = table._Cols.Length;
                if (table.Data == null)
                {
                    // One extra column makes room for the inserted zero-position column, and each
                    // position column from the file is shifted right by one to follow it.
                    table.Data = new double[numRows, 1 + numCols];
                }
                for (int row = 0; row < numRows; row++)
                {
                    // A row whose cell count differs from the header's throws
                    // TableFormatException.
                    string[] parts = rows[row].Split(SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length != numCols)
                    {
                        throw new TableFormatException();
                    }
                    for (int col = 0; col < firstPositionCol; col++)
                    {
                        table.Data[row, col] = _ParseDouble(parts[col]);
                    }
                    // The closed-valve column always holds zero outflow, so positions between 0
                    // and the first position in the file interpolate from zero.
                    table.Data[row, firstPositionCol] = 0;
                    for (int col = firstPositionCol; col < numCols; col++)
                    {
                        table.Data[row, col + 1] = _ParseDouble(parts[col]);
                    }
                }

                return table;
            }
        }

        private string[] _Cols { get; set; }
        public double[,] Data { get; private set; }
        public double[] Positions { get; set; }
        /// <summary>
        /// Data column holding the outflow for Positions[0]; the outflow for Positions[i] is read
        /// from column FirstPositionCol + i.
        /// </summary>
        public int FirstPositionCol { get; set; }

        public int NumRows
        {
            get
            {
                return Data.GetLength(0);
            }
        }

        /// <summary>
        /// Includes the inserted zero-position column, so it is one more than the header cell
        /// count.
        /// </summary>
        public int NumCols
        {
            get
            {
                return Data.GetLength(1);
            }
        }

        public double this[int row, int col]
        {
            get
            {
                return Data[row, col];
            }
        }

        /// <summary>
        /// Возвращает расход при заданном относительном уровне верхнего бьефа и относительной высоте
        /// открытия затвора
        /// </summary>
        /// <param name="level">Относительный уровень воды верхнего бьефа</param>
        /// <param name="position">Относительная высота открытия затвора</param>
        /// <returns>Расход</returns>
        public double GetOutflow(double level, double position)
        {
            // levelRowLeft and levelRowLeft + 1 are the two adjacent rows around level, and
            // posColIndex is the lower of two adjacent entries in Positions; the level factor is
            // shared by every branch below.
            int levelRowLeft = InterpolationUtils.Search(Data, LEVEL_COL, level);
            int posColIndex = InterpolationUtils.Search(Positions, position);
            double lerpFactor = InterpolationUtils.GetLerpFactor(Data[levelRowLeft, LEVEL_COL], Data[levelRowLeft + 1, LEVEL_COL], level);

            // At exactly the largest position there is no column to the right, so only the two
            // level rows of the last column are blended.
            if (position == Positions.Last())
            {
                double outflowLeft = Data[levelRowLeft, FirstPositionCol + Positions.Length - 1];
                double outflowRight = Data[levelRowLeft + 1, FirstPositionCol + Positions.Length - 1];
                if (!double.IsNaN(outflowLeft) && !double.IsNaN(outflowRight))
                {
                    double outflow = InterpolationUtils.Lerp(outflowLeft, outflowRight, lerpFactor);
                    if (outflow < 0)
                    {
                        outflow = 0;
                    }
                    return outflow;
                }
            }

            // The four cells around the requested level and position, used as the corners of a
            // bilinear interpolation.
            double topLeft = Data[levelRowLeft, FirstPositionCol + posColIndex];
            double topRight = Data[levelRowLeft, FirstPositionCol + posColIndex + 1];
            double bottomLeft = Data[levelRowLeft + 1, FirstPositionCol + posColIndex];
            double bottomRight = Data[levelRowLeft + 1, FirstPositionCol + posColIndex + 1];

            if (!double.IsNaN(topLeft) && !double.IsNaN(topRight) && !double.IsNaN(bottomLeft) && !double.IsNaN(bottomRight))
            {
                // Positions are blended first within each row, then the two rows are blended by
                // level; e.g. row cells 2.12 and 4.18 at a position factor of 0.5 give 3.15 for
                // that row.
                double posFactor = InterpolationUtils.GetClampedLerpFactor(Positions[posColIndex], Positions[posColIndex + 1], position);
                double outflow = InterpolationUtils.Lerp(
                    InterpolationUtils.Lerp(topLeft, topRight, posFactor),
                    InterpolationUtils.Lerp(bottomLeft, bottomRight, posFactor),
                    lerpFactor
                );

                // Negative interpolation results are clipped to zero outflow.
                if (outflow < 0)
                {
                    outflow = 0;
                }

                return outflow;
            }

            /* Если не для всех столбцов заданы данные, то пытаемся использовать только левый столбец.
               Например, когда затвор полностью закрыт или полностью открыт */
            while (posColIndex >= 0)
            {
                // Steps leftward from posColIndex to the nearest column where both level rows have
                // values, and blends only by level, ignoring the position; because the
                // closed-valve column always holds 0, the walk stops there at the latest.
                double topLeftPartial = Data[levelRowLeft, FirstPositionCol + posColIndex];
                double bottomLeftPartial = Data[levelRowLeft + 1, FirstPositionCol + posColIndex];

                if (!double.IsNaN(topLeftPartial) && !double.IsNaN(bottomLeftPartial))
                {
                    double outflow = InterpolationUtils.Lerp(topLeftPartial, bottomLeftPartial, lerpFactor);

                    if (outflow < 0)
                    {
                        outflow = 0;
                    }

                    return outflow;
                }

                posColIndex--;
            }

            return 0;
        }

        /// <summary>
        /// A lone '-' marks a missing cell and becomes NaN; every other cell is parsed with the
        /// invariant culture.
        /// </summary>
        private static double _ParseDouble(string str)
        {
            if (str == "-") // прочерк
            {
                return double.NaN;
            }

            return double.Parse(str, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Таблица высоты уровня верхнего бьефа к объему, содержащемуся в водохранилище.
    /// </summary>
    /// <remarks>
    /// Данные загружаются из файла. Гарантируется, что две строки в этом файле никогда не идентичны
    /// по значению относительного уровня верхнего бьефа.
    /// Ниже представлен небольшой фрагмент таблицы. Первая колонка это высота уровня относительно нуля,
    /// необходимого для отсчета уровня верхнего или нижнего бьефа. Коментариями считаются строки, начинающиеся с решетки (#).
    /// Колонки = разделены табуляцией
    /// </remarks>
    /// <example>
    /// #           H           W (KM3)
    ///             45          0
    /// 45,21	0,075
    ///	45,38	0,166
    /// </example>
    public class VolumeTable
    {
        static readonly char[] SEPARATORS = new char[] { ' ', '\t' };
        const int LEVEL_COL = 0;
        const int VOLUME_COL = 1;
        const int NUM_COLS = 2;
        /// <summary>
        /// Rows of level and volume pairs, one row per data line of the file.
        /// </summary>
        private double[,] _Data;

        public static VolumeTable Load(string fileName)
        {
            using (FileStream stream = File.OpenRead(fileName))
            {
                return Load(stream);
            }
        }

        /// <summary>
        /// Unlike ValveTable, all '#' lines are ignored and no header is needed; only the first two
        /// cells of each row are read, so any extra cells are ignored.
        /// </summary>
        public static VolumeTable Load(Stream stream)
        {
            using (var reader = new StreamReader(stream))
            {
                var rows = new List<string>();
                while (true)
                {
                    string row = reader.ReadLine();
                    if (row == null)
                    {
                        break;
                    }

                    row = row.Trim(SEPARATORS);
                    if (!row.StartsWith("#"))
                    {
                        if (row != "")
                        {
                            rows.Add(row);
                        }
                    }
                }

                if (rows.Count < 2)
                {
                    throw new TableFormatException();
                }

                int numRows = rows.Count;
                var table = new VolumeTable();
                if (table._Data == null)
                {
                    table._Data = new double[numRows, NUM_COLS];
                }
                table.Cols = new[] { "H", "W" };
                for (int row = 0; row < numRows; row++)
                {
                    string[] parts = rows[row].Split(SEPARATORS, StringSplitOptions.RemoveEmptyEntries);

                    table._Data[row, LEVEL_COL] = _ParseDouble(parts[LEVEL_COL]);
                    // The volume cell is stored multiplied by 1000000, e.g. 0.075 is kept as
                    // 75000, so VolumeByLevel and LevelByVolume work in the scaled units.
                    table._Data[row, VOLUME_COL] = _ParseDouble(parts[VOLUME_COL]) * 1000000d; // Переводим в кубометры
                }

                return table;
            }
        }

        private string[] Cols { get; set; }

        public double this[int row, int col]
        {
            get
            {
                return _Data[row, col];
            }
        }

        public int NumRows
        {
            get
            {
                return _Data.GetLength(0);
            }
        }

        public int NumCols
        {
            get
            {
                return NUM_COLS;
            }
        }

        /// <summary>
        /// Вычисляет объем набранной воды в водохранилище при заданном уровне
        /// </summary>
        /// <param name="level">Уровень воды в верхем бьефе.</param>
        /// <returns>
        /// Объем в кубических метрах
        /// </returns>
        public double VolumeByLevel(double level)
        {
            // Finds the adjacent pair of rows around level and blends their volumes by where level
            // falls between them, e.g. level 45.295 between 45.21 and 45.38 with volumes 75000 and
            // 166000 gives 120500.
            int levelRowLeft = InterpolationUtils.Search(_Data, LEVEL_COL, level);
            double lerpFactor = InterpolationUtils.GetLerpFactor(_Data[levelRowLeft, LEVEL_COL], _Data[levelRowLeft + 1, LEVEL_COL], level);
            double left = _Data[levelRowLeft, VOLUME_COL];
            double right = _Data[levelRowLeft + 1, VOLUME_COL];
            return InterpolationUtils.Lerp(left, right, lerpFactor);
        }

        /// <summary>
        /// Вычисляет уровень верхнего бьефа при заданном объеме воды в водохранилище.
        /// </summary>
        /// <param name="volume">Объем в кубических метрах.</param>
        /// <returns>
        /// Уровень воды в верхнем бьефе.
        /// </returns>
        public double LevelByVolume(double volume)
        {
            // The inverse lookup searches the volume column instead of the level column and blends
            // the two levels the same way.
            int volumeRowLeft = InterpolationUtils.Search(_Data, VOLUME_COL, volume);
            double lerpFactor = InterpolationUtils.GetLerpFactor(_Data[volumeRowLeft, VOLUME_COL], _Data[volumeRowLeft + 1, VOLUME_COL], volume);
            double left = _Data[volumeRowLeft, LEVEL_COL];
            double right = _Data[volumeRowLeft + 1, LEVEL_COL];
            return InterpolationUtils.Lerp(left, right, lerpFactor);
        }

        /// <summary>
        /// There is no '-' handling here, so every cell must be a number in invariant-culture
        /// format.
        /// </summary>
        static double _ParseDouble(string str)
        {
            return double.Parse(str, CultureInfo.InvariantCulture);
        }
    }
}
