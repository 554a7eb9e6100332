/*
 * Stores a two-dimensional value grid with separate key arrays for rows and columns, and
 * interpolates it bilinearly at a (y, x) point. Interpolate finds the bracketing row and column
 * pairs, takes the four corner values, and blends across columns and then across rows. When
 * corners hold infinities, it either rebuilds one infinite corner from the other three or returns
 * an infinite value. Callers or subclasses fill keys and values through Rows, Cols and the indexer
 * after SetSize.
 */
using System;

using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Source.ReactorDestruction.Utils;

namespace Cylevo.CS3.Source.ReactorDestruction
{
    #region Tables

    internal class NonuniformTable
    {
        /// <summary>
        /// Values indexed [row, column], aligned with the Rows and Cols keys.
        /// </summary>
        private double[,] _Data;

        public String Name { get; set; }

        /// <summary>
        /// Row keys searched with y. Interpolate needs at least two, because it reads the entry
        /// after the found index; the same holds for Cols.
        /// </summary>
        public double[] Rows { get; private set; }

        public double[] Cols { get; private set; }

        public int NumRows { get; private set; }
        public int NumCols { get; private set; }

        /// <summary>
        /// For subclasses that size the table later through SetSize; until then all arrays are
        /// null.
        /// </summary>
        protected NonuniformTable()
        {
        }

        /// <summary>
        /// Keys and values start at zero until the caller fills them.
        /// </summary>
        public NonuniformTable(int numRows, int numCols)
        {
            this.SetSize(numRows, numCols);
        }

        public double this[int i, int j]
        {
            get { return this._Data[i, j]; }
            set { this._Data[i, j] = value; }
        }

        /// <summary>
        /// The argument order is row key first: y is searched in Rows and x in Cols.
        /// </summary>
        public double Interpolate(double y, double x)
        {
            int beforeRow = InterpolationUtils.Search(this.Rows, y);
            int beforeCol = InterpolationUtils.Search(this.Cols, x);
            double factorRow = InterpolationUtils.GetClampedLerpFactor(this.Rows[beforeRow], this.Rows[beforeRow + 1], y);
            double factorCol = InterpolationUtils.GetClampedLerpFactor(this.Cols[beforeCol], this.Cols[beforeCol + 1], x);

            double val00 = this._Data[beforeRow, beforeCol];
            double val01 = this._Data[beforeRow, beforeCol + 1];
            double val10 = this._Data[beforeRow + 1, beforeCol];
            double val11 = this._Data[beforeRow + 1, beforeCol + 1];

            // Only infinite corners get special handling; a NaN corner flows through the blend.
            if (double.IsInfinity(val00) || double.IsInfinity(val01) || double.IsInfinity(val10) || double.IsInfinity(val11))
            {
                if (this._GetInfiniteCount(val00, val01, val10, val11) == 1)
                {
                    // With one infinite corner, a finite replacement is substituted only when the
                    // point lies in the half of the cell away from that corner (the plane through
                    // the three finite corners); otherwise the infinite value is returned.
                    if (double.IsInfinity(val00) && ((factorRow + factorCol) >= 1.0))
                    {
                        // Example: val01 = 2, val10 = 3 and val11 = 4 give val00 = 2 + 3 - 4 = 1,
                        // the value that puts all four corners on one plane. The other three
                        // branches use the same relation for their corner.
                        val00 = val01 + val10 - val11;
                    }
                    else if (double.IsInfinity(val01) && ((factorRow - factorCol) >= 0.0))
                    {
                        val01 = val00 + val11 - val10;
                    }
                    else if (double.IsInfinity(val10) && ((factorRow - factorCol) <= 0.0))
                    {
                        val10 = val00 + val11 - val01;
                    }
                    else if (double.IsInfinity(val11) && ((factorRow + factorCol) <= 1.0))
                    {
                        val11 = val01 + val10 - val00;
                    }
                    else
                    {
                        // The point lies on the infinite corner's side of the cell, so that
                        // infinity, sign included, is the result.
                        return this._Infinity(val00, val01, val10, val11);
                    }
                }
                else
                {
                    // With two or more infinite corners, the first one in the order 00, 01, 10, 11
                    // is returned, whatever the factors.
                    return this._Infinity(val00, val01, val10, val11);
                }
            }

            // Blends across columns on each bracketing row, then blends the two row results.
            double lerpY = InterpolationUtils.Lerp(val00, val01, factorCol);
            double lerpZ = InterpolationUtils.Lerp(val10, val11, factorCol);
            return InterpolationUtils.Lerp(lerpY, lerpZ, factorRow);
        }

        #region Protected

        protected void SetSize(int numRows, int numCols)
        {
            this.NumRows = numRows;
            this.NumCols = numCols;
            this.Rows = new double[numRows];
            this.Cols = new double[numCols];
            this._Data = new double[numRows, numCols];
        }

        /// <summary>
        /// Example: a 3x4 table named T prints "T; 3x4", and an unnamed one prints "3x4".
        /// </summary>
        public override string ToString()
        {
            if (String.IsNullOrEmpty(Name))
            {
                return String.Format("{0}x{1}", NumRows, NumCols);
            }
            else
            {
                return String.Format("{0}; {1}x{2}", Name, NumRows, NumCols);
            }
        }

        private int _GetInfiniteCount(double a1, double a2, double a3, double a4)
        {
            int c = 0;
            if (double.IsInfinity(a1)) c++;
            if (double.IsInfinity(a2)) c++;
            if (double.IsInfinity(a3)) c++;
            if (double.IsInfinity(a4)) c++;
            return c;
        }

        /// <summary>
        /// Returns the first infinite argument. Interpolate calls it only after finding at least
        /// one infinite corner, so the throw is not reached from there.
        /// </summary>
        private double _Infinity(double a1, double a2, double a3, double a4)
        {
            if (double.IsInfinity(a1)) return a1;
            if (double.IsInfinity(a2)) return a2;
            if (double.IsInfinity(a3)) return a3;
            if (double.IsInfinity(a4)) return a4;
            throw new InvalidCaseException();
        }

        #endregion

    }

    #endregion
}
