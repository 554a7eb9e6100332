/*
 * Loads one elevation grid from a file when the service is built and then answers queries against
 * that in-memory grid. A ".xyz" file is parsed as comma-separated text and snapped onto a regular
 * lattice, while a ".grd" file is opened as a Surfer block grid. Construction must succeed before
 * any member is used, because every property and query reads _Grid. Point and matrix queries run
 * as tasks started through Task.Factory.StartNew, and GridStep caches its value on first read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Engine.Common;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;

namespace Cylevo.CS3.Provider.Relief.File
{
    public class FileReliefService : IReliefService, IService
    {
        #region GridRecord struct
        /// <summary>
        /// One parsed text line. Coordinates are held as float, so values with more than about
        /// seven significant digits lose precision before they reach the grid.
        /// </summary>
        private struct Record
        {
            public float X;
            public float Y;
            public float Value;
        }
        #endregion GridRecord struct

        private IGrid _Grid;
        /// <summary>
        /// Cached copy of the grid's ScaleX. Zero means not yet read, so if ScaleX is itself zero
        /// it is fetched again on every call.
        /// </summary>
        private double _GridStep;

        #region IReliefService implementation

        /// <summary>
        /// Midpoint of the grid extent. For example, X 0..1000 and Y 0..500 give (500, 250).
        /// </summary>
        public PointD Center
        {
            get
            {
                var ext = _Grid.Extent;
                return new PointD(((ext.XMin + ext.XMax) * 0.5), ((ext.YMin + ext.YMax) * 0.5));
            }
        }

        public ExtentD Extent
        {
            get
            {
                return _Grid.Extent;
            }
        }

        public IGrid Grid
        {
            get
            {
                return _Grid;
            }
        }
        #endregion

        /// <summary>
        /// Takes the file path and coordinate system code from the relief provider entry of the
        /// shared settings instance.
        /// </summary>
        public FileReliefService()
            : this(CommonSettings.Instance.Providers.ReliefProvider.InitString, CommonSettings.Instance.Providers.ReliefProvider.CoordSystemCode)
        { }

        public FileReliefService(string filePath, int coordSystemCode)
        {
            Trace.WriteLine("Загрузка рельефа.");
            // A relative path is resolved against the folder of the assembly file (CodeBase turned
            // into a local path), not the process working directory.
            var sourceUri = new Uri(GetType().Assembly.CodeBase);
            if (!Path.IsPathRooted(filePath))
                filePath = Path.Combine(Path.GetDirectoryName(sourceUri.LocalPath), filePath);
            Trace.WriteLine(String.Format("Загрузка рельефа из файла {0}.", filePath));
            if (!System.IO.File.Exists(filePath))
                throw new FileNotFoundException(String.Format("Не найдена матрица рельефа {0}.", filePath));
            // The extension is lowercased, so ".XYZ" and ".xyz" load the same way. Any extension
            // other than these two throws.
            string ext = Path.GetExtension(filePath).ToLower();
            if (ext == ".xyz")
                _Grid = _LoadGridXYZ(filePath);
            else
                if (ext == ".grd")
                    _Grid = BlockGrid.OpenGSSurfer(filePath, 32, 1000000, MathModes.Local);
                else
                    throw new Exception(String.Format("Нейзвестное расширение файла с матрицей ({0})!", ext));
            // Name holds only the file name, while Description keeps the full resolved path.
            Name = Path.GetFileName(filePath);
            Description = filePath;
            CoordSystemCode = coordSystemCode;
            Trace.WriteLine("Рельеф загружен.");
        }

        /// <summary>
        /// Reads each non-blank line, splits it on commas and parses the first three fields with
        /// the invariant culture, so the decimal separator must be a dot. Extra fields are ignored.
        /// A line with fewer than three fields throws IndexOutOfRangeException, and a bad number
        /// throws FormatException.
        /// </summary>
        private Grid _LoadGridXYZ(string filePath)
        {
            var nfi = NumberFormatInfo.InvariantInfo;
            List<Record> records = new List<Record>();
            using (TextReader tr = System.IO.File.OpenText(filePath))
            {
                while (true)
                {
                    string line = tr.ReadLine();
                    if (line == null)
                        break;
                    if (line.Trim() == String.Empty)
                        continue;
                    string[] items = line.Split(new char[] { ',' });
                    Record record;
                    record.X = Single.Parse(items[0], nfi);
                    record.Y = Single.Parse(items[1], nfi);
                    record.Value = Single.Parse(items[2], nfi);
                    records.Add(record);
                }
            }
            // A file with no data lines throws here, before the bounding-box code reads
            // records[0].
            if (records.Count == 0)
                throw new Exception();
            // The bounding box starts from the first record, so no sentinel values are needed.
            float xMin, yMin, xMax, yMax;
            xMin = records[0].X;
            yMin = records[0].Y;
            xMax = xMin;
            yMax = yMin;
            for (int i = 1; i < records.Count; i++)
            {
                Record record = records[i];
                if (record.X < xMin)
                    xMin = record.X;
                if (record.X > xMax)
                    xMax = record.X;
                if (record.Y < yMin)
                    yMin = record.Y;
                if (record.Y > yMax)
                    yMax = record.Y;
            }
            double step;
            // Assumes the points fill the bounding box evenly on a lattice that includes both
            // edges, so count = (width / step + 1) * (height / step + 1), solved here for step.
            // Example: a 1000 x 500 box with 5151 points gives step 10. With a single point the
            // step is NaN and the divisions below are NaN.
            double w = xMax - xMin, h = yMax - yMin, n1 = records.Count - 1;
            step = ((w + h) + Math.Sqrt((w + h) * (w + h) + 4.0 * n1 * w * h)) / (2.0 * n1);
            // Matching the example above, step 10 gives rows = 500/10+1 = 51 and cols = 1000/10+1
            // = 101. Their product is the 5151 points the step was solved from.
            int rows = (int)Math.Round((yMax - yMin) / step) + 1;
            int cols = (int)Math.Round((xMax - xMin) / step) + 1;
            Grid grid = new Grid(new System.Drawing.Size(cols, rows), (PointD)new System.Drawing.PointF(xMin, yMin), (PointD)new System.Drawing.PointF(xMax, yMax), MathModes.Local);
            for (int i = 0; i < records.Count; i++)
            {
                Record record = records[i];
                // Each point goes to its nearest lattice node. If two points land on the same
                // node, the later line wins. Nodes that no point reaches keep whatever the new
                // Grid starts with.
                int row = (int)Math.Round((record.Y - yMin) / step);
                int col = (int)Math.Round((record.X - xMin) / step);
                grid[row, col] = record.Value;
            }
            return grid;
        }

        #region IReliefService async members
        /// <summary>
        /// Converts the requested extent to row and column indices relative to the grid start. A
        /// request fully inside the grid is copied with ToGrid. A partly overlapping request gets a
        /// full-size grid with NaN outside the overlap. A request with no overlap yields null.
        /// </summary>
        public Task<Grid> ReliefMatrixAsync(SpatialMatrixProperties properties)
        {
            return Task<Grid>.Factory.StartNew(
                () =>
                {
                    var origin = _Grid.StartPoint;
                    var ext = properties.Extent;
                    // Math.Round rounds halves to even. With origin X 0 and step 10, XMin 205
                    // gives colStart 20, but 215 gives 22.
                    var rowStart = (int)Math.Round((ext.YMin - origin.Y) / _Grid.StepY);
                    var colStart = (int)Math.Round((ext.XMin - origin.X) / _Grid.StepX);
                    // The span is not incremented by one, so a 100-unit-wide extent at step 10
                    // gives 10 columns, unlike the +1 used when the XYZ lattice is built.
                    var rows = (int)Math.Round((ext.YMax - ext.YMin) / _Grid.StepY);
                    var cols = (int)Math.Round((ext.XMax - ext.XMin) / _Grid.StepX);
                    if ((rowStart >= _Grid.StartRow) &&
                        (colStart >= _Grid.StartCol) &&
                        ((rowStart + rows) <= _Grid.EndRow) &&
                        ((colStart + cols) <= _Grid.EndCol))
                    {
                        return _Grid.ToGrid(rowStart, colStart, rows, cols);
                    }
                    else if (
                        (rowStart < _Grid.EndRow) &&
                        (colStart < _Grid.EndCol) &&
                        ((rowStart + rows) > _Grid.StartRow) &&
                        ((colStart + cols) > _Grid.StartCol))
                    {
                        int startRow, colRow;
                        int endRow, endCol;
                        // startRow/colRow are the request start clamped up to the grid start, and
                        // endRow/endCol are the request end clamped down to the grid end. Together
                        // they bound the overlapping window.
                        startRow = Math.Max(rowStart, _Grid.StartRow);
                        colRow = Math.Max(colStart, _Grid.StartCol);
                        endRow = Math.Min(rowStart + rows, _Grid.EndRow);
                        endCol = Math.Min(colStart + cols, _Grid.EndCol);
                        // The result always has the requested size. Its corners come from GetPoint
                        // at the unclamped indices, even where those lie outside the source grid.
                        System.Drawing.Size size = new System.Drawing.Size(cols, rows);
                        PointD startPoint = _Grid.GetPoint(rowStart, colStart);
                        PointD endPoint = _Grid.GetPoint(rowStart + rows, colStart + cols);
                        Grid grid = new Grid(size, startPoint, endPoint, 0);
                        // Only the overlapping window is locked for reading, and lockGrid is
                        // indexed relative to startRow and colRow.
                        using (LockedGrid lockGrid = _Grid.Lock(startRow, colRow, endRow - startRow, endCol - colRow, GridLockMode.Read))
                        {
                            // These four loops write NaN to rows before startRow, rows from endRow
                            // on, columns before colRow and columns from endCol on. Corner cells
                            // are written twice, with the same value.
                            for (int row = rowStart; row < startRow; row++)
                                for (int col = colStart; col < colStart + cols; col++)
                                    grid[row - rowStart, col - colStart] = Double.NaN;
                            for (int row = endRow; row < rowStart + rows; row++)
                                for (int col = colStart; col < colStart + cols; col++)
                                    grid[row - rowStart, col - colStart] = Double.NaN;
                            for (int row = rowStart; row < rowStart + rows; row++)
                                for (int col = colStart; col < colRow; col++)
                                    grid[row - rowStart, col - colStart] = Double.NaN;
                            for (int row = rowStart; row < rowStart + rows; row++)
                                for (int col = endCol; col < colStart + cols; col++)
                                    grid[row - rowStart, col - colStart] = Double.NaN;
                            // Copies the overlap. The offsets turn source indices into result
                            // indices (minus rowStart/colStart) and locked-window indices (minus
                            // startRow/colRow).
                            for (int row = startRow; row < endRow; row++)
                                for (int col = colRow; col < endCol; col++)
                                    grid[row - rowStart, col - colStart] = lockGrid[row - startRow, col - colRow];
                        }
                        return grid;
                    }
                    else return null;
                });
        }

        /// <summary>
        /// Returns NaN for points outside the grid extent and otherwise the bilinear interpolation
        /// of the surrounding nodes.
        /// </summary>
        public Task<double> ReliefPointAsync(PointD point)
        {
            return Task<double>.Factory.StartNew
                (() =>
                    {
                        if (!_Grid.Extent.Contains(point))
                            return Double.NaN;
                        return _Grid.GetBilinear(point);
                    });
        }
        #endregion IReliefService async members

        #region ISpatialMatrixProvider implementation

        public int CoordSystemCode { get; set; }

        public double GridStep
        {
            get
            {
                if (_GridStep == 0)
                    _GridStep = _Grid.ScaleX;
                return _GridStep;
            }
        }

        /// <summary>
        /// Returns the same extent as the Extent property.
        /// </summary>
        public ExtentD GetExtent()
        {
            return _Grid.Extent;
        }
        #endregion ISpatialMatrixProvider implementation

        #region IService implementation
        public string Name { get; private set; }

        public string Description { get; private set; }
        #endregion
    }
}
