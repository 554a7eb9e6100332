/*
 * Grids that stand for a locked piece of an owner grid. Each one keeps its own data, start point
 * and steps through the base grid class, and records its owner and whether it is read-only. When
 * disposed, it hands itself back through the owner's Unlock. The double and float variants mirror
 * each other line for line.
 */
using System;
using Cylevo.InterMap.Geometry;
using System.IO.Compression;

namespace Cylevo.InterMap.Grids
{
    public class LockedGrid : Grid, IDisposable
    {
        public IGrid Owner { get; private set; }

        /// <summary>
        /// The base constructor runs before the owner check, so a null owner still ends in
        /// ArgumentNullException, but only after the base grid has been built from the data.
        /// </summary>
        public LockedGrid(IGrid owner, double[,] data, PointD startPoint, double stepX, double stepY, bool isReadonly, int coordinateSystemCode = 0)
            : base(data, startPoint, stepX, stepY, coordinateSystemCode)
        {
            if (owner == null) { throw new ArgumentNullException("owner"); }
            Owner = owner;
            IsReadonly = isReadonly;
        }

        public override string ToString()
        {
            string info = base.ToString();
            if (this.IsReadonly)
            {
                return string.Format("{0}; Locked; Readonly", info);
            }

            return string.Format("{0}; Locked", info);
        }

        /// <summary>
        /// This is an explicit implementation, so Dispose is reachable only through IDisposable,
        /// for example in a using block, and it returns this grid to Owner.Unlock.
        /// </summary>
        void IDisposable.Dispose()
        {
            this.Owner.Unlock(this);
        }
    }

    public class LockedGridF : GridF, IDisposable
    {
        public IGridF Owner { get; private set; }

        public LockedGridF(IGridF owner, float[,] data, PointD startPoint, double stepX, double stepY, bool isReadonly, int coordinateSystemCode = 0)
            : base(data, startPoint, stepX, stepY, coordinateSystemCode)
        {
            if (owner == null) { throw new ArgumentNullException("owner"); }
            Owner = owner;
            IsReadonly = isReadonly;
        }

        public override string ToString()
        {
            string info = base.ToString();
            if (this.IsReadonly)
            {
                return string.Format("{0}; Locked; Readonly", info);
            }

            return string.Format("{0}; Locked", info);
        }

        void IDisposable.Dispose()
        {
            this.Owner.Unlock(this);
        }
    }
}
