/*
 * Records which cells of a fixed grid over a map extent are already loaded, so a cache can tell
 * whether a query box still needs data. The extent is split into XSize by YSize equal cells held
 * row by row in one BitArray, with x varying fastest. Every box method clamps its edges a quarter
 * cell inside the extent, turns corners into indices with _GetIndex and walks the covered
 * rectangle of cells. Serialization packs the coordinate system code, extent, sizes and bits into
 * one byte array.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap
{
	[Serializable]
    public sealed class BitMatrixCacheInfo : ICacheInfo, ISerializable 
    {
		public ExtentF Extent { get; }
		public int XSize { get; }
	    public int YSize { get; }
	    public SpatialObject CoordSystem { get; set; }

	    /// <summary>
	    /// Size of one cell in map units; both constructors derive them from the extent and grid
	    /// size, and _GetIndex divides by them. Example: extent 0..100 with XSize 10 gives _StepX
	    /// 10.
	    /// </summary>
	    private float _StepX;
	    private float _StepY;

	    public BitArray LoadedCells { get; }

	    public BitMatrixCacheInfo(ExtentF maxExtent, int xSize, int ySize) 
        {
	        // An empty extent returns before anything is set, leaving LoadedCells null and the
	        // sizes and steps at zero.
	        if (maxExtent == ExtentF.Empty)
	            return;
            LoadedCells = new BitArray(xSize*ySize);
            Extent = maxExtent;
            XSize = xSize;
            YSize = ySize;
            _StepX = (Extent.XMax - Extent.XMin)/XSize;
            _StepY = (Extent.YMax - Extent.YMin)/YSize;
        }

        /// <summary>
        /// Returns true at the first touched cell not marked loaded; false when every touched cell
        /// is loaded or the box lies wholly outside the extent.
        /// </summary>
        public bool IsNeedToLoad(double xmin, double ymin, double xmax, double ymax, SpatialObject viewCoordSys) 
        {
            if (xmax < Extent.XMin || xmin > Extent.XMax || ymax < Extent.YMin || ymin > Extent.YMax)
                return false;
            // The quarter-cell clamp keeps indices in range: with cells of 10 over 0..100, xmax
            // 100 becomes 97.5 and lands in column 9, not column 10, which would be the next row's
            // first cell. Raising xmin keeps x - XMin positive under the Math.Abs in _GetIndex. A
            // zero-width box is pinned to one column by the upper clamp alone.
            if (xmax == xmin)
                xmax = xmin = Math.Min(Extent.XMax - _StepX / 4f, xmax);
            else 
            {
                xmax = Math.Min(Extent.XMax - _StepX / 4f, xmax);
                xmin = Math.Max(Extent.XMin + _StepX / 4f, xmin);
            }
            if (ymax == ymin)
                ymax = ymin = Math.Min(Extent.YMax - _StepY / 4f, ymax);
            else 
            {
                ymax = Math.Min(Extent.YMax - _StepY / 4f, ymax);
                ymin = Math.Max(Extent.YMin + _StepY / 4f, ymin);
            }
            // Example on a 10 by 10 grid over 0..100: box (15,25)-(42,38) gives lnStart 21, lnEnd
            // 24 and lnEndY 31, so lnCnt 4 and lnCntY (31-21)/10+1 = 2, covering cells 21-24 and
            // 31-34.
            var lnStart = _GetIndex(xmin, ymin);
            var lnEnd = _GetIndex(xmax, ymin);
            var lnEndY = _GetIndex(xmin, ymax);
            var lnCnt = lnEnd - lnStart + 1;
            var lnCntY = (lnEndY - lnStart) / XSize + 1;
            for (var lnY = 0; lnY < lnCntY; lnY++) 
            {
                for (var lnX = 0; lnX < lnCnt; lnX++) 
                {
                    var lnIndex = lnX + lnStart;
                    if (!LoadedCells[lnIndex])
                        return true;
                }
                lnStart += XSize;
            }
            return false;
        }

        /// <summary>
        /// Marks every cell touched by the box as loaded, with the same clamping and row walk as
        /// IsNeedToLoad.
        /// </summary>
        public void SetLoaded(double xmin, double ymin, double xmax, double ymax) 
        {
            if (xmax < Extent.XMin || xmin > Extent.XMax || ymax < Extent.YMin || ymin > Extent.YMax)
                return;
            if (xmax == xmin)
                xmax = xmin = Math.Min(Extent.XMax - _StepX / 4f, xmax);
            else 
            {
                xmax = Math.Min(Extent.XMax - _StepX / 4f, xmax);
                xmin = Math.Max(Extent.XMin + _StepX / 4f, xmin);
            }
            if (ymax == ymin)
                ymax = ymin = Math.Min(Extent.YMax - _StepY / 4f, ymax);
            else 
            {
                ymax = Math.Min(Extent.YMax - _StepY / 4f, ymax);
                ymin = Math.Max(Extent.YMin + _StepY / 4f, ymin);
            }
            var lnStart = _GetIndex(xmin, ymin);
            var lnEnd = _GetIndex(xmax, ymin);
            var lnEndY = _GetIndex(xmin, ymax);
            var lnCnt = lnEnd - lnStart + 1;
            var lnCntY = (lnEndY - lnStart) / XSize + 1;
            for (var lnY = 0; lnY < lnCntY; lnY++) 
            {
                for (var lnX = 0; lnX < lnCnt; lnX++) 
                {
                    var lnIndex = lnX + lnStart;
                    LoadedCells[lnIndex] = true;
                }
                lnStart += XSize;
            }
        }

        /// <summary>
        /// As in SetLoaded, a box fully outside the extent clears nothing; otherwise its edges are
        /// clamped before they are indexed.
        /// </summary>
        public void SetUnloaded(double xmin, double ymin, double xmax, double ymax) 
        {
            if (xmax < Extent.XMin || xmin > Extent.XMax || ymax < Extent.YMin || ymin > Extent.YMax)
                return;
            if (xmax == xmin)
                xmax = xmin = Math.Min(Extent.XMax - _StepX / 4f, xmax);
            else 
            {
                xmax = Math.Min(Extent.XMax - _StepX / 4f, xmax);
                xmin = Math.Max(Extent.XMin + _StepX / 4f, xmin);
            }
            if (ymax == ymin)
                ymax = ymin = Math.Min(Extent.YMax - _StepY / 4f, ymax);
            else 
            {
                ymax = Math.Min(Extent.YMax - _StepY / 4f, ymax);
                ymin = Math.Max(Extent.YMin + _StepY / 4f, ymin);
            }
            var lnStart = _GetIndex(xmin, ymin);
            var lnEnd = _GetIndex(xmax, ymin);
            var lnEndY = _GetIndex(xmin, ymax);
            var lnCnt = lnEnd - lnStart + 1;
            var lnCntY = (lnEndY - lnStart) / XSize + 1;
            for (var lnY = 0; lnY < lnCntY; lnY++) 
            {
                for (var lnX = 0; lnX < lnCnt; lnX++) 
                {
                    var lnIndex = lnX + lnStart;
                    LoadedCells[lnIndex] = false;
                }
                lnStart += XSize;
            }
        }

        public void SetLoadedAll() 
        {
            LoadedCells.SetAll(true);
        }

        public void SetUnloadedAll() 
        {
            LoadedCells.SetAll(false);
        }

        public byte[] GetLoadedCells() 
        {
            // BitArray.CopyTo packs eight cells per byte, cell i in byte i/8 at bit i%8, so 100
            // cells give 13 bytes.
            var lData = new byte[(int)Math.Ceiling(LoadedCells.Count/8d)];
            LoadedCells.CopyTo(lData, 0);
            return lData;
        }

        /// <summary>
        /// Returns a mask in the GetLoadedCells layout with only the unloaded cells inside the box
        /// set; a box outside the extent, or one whose cells are all loaded, yields all-zero bytes.
        /// </summary>
        public byte[] GetNeededCells(Geometry.ExtentF box) 
        {
            var lData = new byte[(int)Math.Ceiling(LoadedCells.Count/8d)];
            if (box.XMax < Extent.XMin || box.XMin > Extent.XMax || box.YMax < Extent.YMin || box.YMin > Extent.YMax)
                return lData;
            var lXMin = box.XMin;
            var lYMin = box.YMin;
            var lXMax = box.XMax;
            var lYMax = box.YMax;
            lXMax = Math.Min(Extent.XMax - _StepX / 4f, lXMax);
            lXMin = Math.Max(Extent.XMin + _StepX / 4f, lXMin);
            lYMax = Math.Min(Extent.YMax - _StepY / 4f, lYMax);
            lYMin = Math.Max(Extent.YMin + _StepY / 4f, lYMin);
            var lnStart = _GetIndex(lXMin, lYMin);
            var lnEnd = _GetIndex(lXMax, lYMin);
            var lnEndY = _GetIndex(lXMin, lYMax);
            var lnCnt = lnEnd - lnStart + 1;
            var lnCntY = (lnEndY - lnStart) / XSize + 1;
            var lTempArr = new BitArray(XSize * YSize);
            var lNeeded = false;
            for (var lnY = 0; lnY < lnCntY; lnY++) 
            {
                for (var lnX = 0; lnX < lnCnt; lnX++) 
                {
                    var lnIndex = lnX + lnStart;
                    if (LoadedCells[lnIndex])
                        continue;
                    lTempArr.Set(lnIndex, true);
                    lNeeded = true;
                }
                lnStart += XSize;
            }
            if (lNeeded)
                lTempArr.CopyTo(lData, 0);
            return lData;
        }

        /// <summary>
        /// Written in order: coordinate system code or -1 for none, the four extent bounds, XSize,
        /// YSize, the packed byte count and the bytes; the private constructor reads them back in
        /// this exact order.
        /// </summary>
        private byte[] _Serialize() 
        {
            var stream = new System.IO.MemoryStream();
            var writer = new System.IO.BinaryWriter(stream);
            if (CoordSystem != null)
                writer.Write(CoordSystem.Code);
            else
                writer.Write(-1);
            writer.Write(Extent.XMin);
            writer.Write(Extent.YMin);
            writer.Write(Extent.XMax);
            writer.Write(Extent.YMax);
            writer.Write(XSize);
            writer.Write(YSize);
            var lnCnt = (int)Math.Ceiling(LoadedCells.Count/8d);
            var lData = new byte[lnCnt];
            LoadedCells.CopyTo(lData, 0);
            writer.Write(lData.Length);
            writer.Write(lData);
            var lCache = stream.ToArray();
            stream.Close();
            return lCache;
        }

        /// <summary>
        /// Maps a point to its row-major index: floored column plus XSize times floored row.
        /// Example with steps of 10 and XSize 10: (15, 25) gives 1 + 2*10 = 21. Callers clamp
        /// first.
        /// </summary>
        private int _GetIndex(double x, double y) 
        {
            var ix = Math.Floor((Math.Abs(x - Extent.XMin)) / _StepX);
            var iy = Math.Floor((Math.Abs(y - Extent.YMin)) / _StepY);
            return (int)Math.Round(ix + iy * XSize);
        }

        /// <summary>
        /// Rebuilds the grid from the bytes _Serialize wrote and recomputes the steps, which are
        /// not stored.
        /// </summary>
        private BitMatrixCacheInfo(SerializationInfo info, StreamingContext context) 
        {
            var dataStream = (byte[])info.GetValue("stream", typeof(byte[]));
            var stream = new System.IO.MemoryStream(dataStream);
            var reader = new System.IO.BinaryReader(stream);
            var lnCoordSystemCode = reader.ReadInt32();
            if (lnCoordSystemCode == -1)
                CoordSystem = null;
            else
                CoordSystem = CoordinateSystem.FromCode(lnCoordSystemCode);
            Extent = new ExtentF(
                reader.ReadSingle(),
                reader.ReadSingle(),
                reader.ReadSingle(),
                reader.ReadSingle());
            XSize = reader.ReadInt32();
            YSize = reader.ReadInt32();
            _StepX = (Extent.XMax - Extent.XMin) / XSize;
            _StepY = (Extent.YMax - Extent.YMin) / YSize;
            var lnNodes = reader.ReadInt32();
            var lData = reader.ReadBytes(lnNodes);
            // A BitArray built from bytes holds eight bits per byte, so 100 cells come back as 104
            // bits.
            LoadedCells = new BitArray(lData);
            stream.Close();
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context) 
        {
            info.AddValue("stream", _Serialize());
        }
	}
}
