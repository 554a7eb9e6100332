/*
 * Keeps a 32-bit raster occupancy mask of the map, finds free places in it for point, polygon,
 * polyline and along-line symbol labels, and paints each placed label into the mask in a color the
 * caller chooses. A pixel counts as taken when the caller's bool array is true at the index given
 * by the pixel's low 16 bits. Drawing code reaches the mask through a shared GDI+ Graphics under a
 * read lock. The searches read and paint the raw locked bits under a write lock. Both locks are
 * tried without waiting, so overlapping use throws PlacerLockedException. Snapshots taken with
 * SaveState can later be copied back with RestoreState.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Threading;
using Cylevo.Diagnostics;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Parameters;

namespace Cylevo.InterMap
{
    public partial class Placer : IPlacer
    {
        /// <summary>
        /// Raised at the start of LockGraphics and of every raw-bits access, before the lock is
        /// tried, so handlers run even when the call then throws PlacerLockedException.
        /// </summary>
        public event EventHandler Used;

     
        /// <summary>
        /// Snapshot returned by SaveState. It owns a clone of the mask bitmap and disposes that
        /// clone along with itself. RestoreState only reads the clone, so one snapshot can be
        /// restored several times until it is disposed.
        /// </summary>
        private class BitmapPlacerState : PlacerState
        {
            public Bitmap Bitmap { get; }

            public BitmapPlacerState(Bitmap bitmap)
            {
                Bitmap = bitmap;
            }

            public override void Dispose()
            {
                Bitmap.Dispose();
            }
        }

        /// <summary>
        /// Mask size in pixels, fixed at construction. The searches and checks test their candidate
        /// positions against these values, and RestoreState requires snapshots of exactly this
        /// size.
        /// </summary>
        private int _Width, _Height;

        /// <summary>
        /// Four bytes per pixel. The unsafe code relies on this when it turns Stride into a count
        /// of ints with &gt;&gt; 2 and reads each pixel as a single int.
        /// </summary>
        private PixelFormat _PixelFormat = PixelFormat.Format32bppArgb;
        /// <summary>
        /// The occupancy mask itself; each placed label's area is painted into it in that label's
        /// place color.
        /// </summary>
        private Bitmap _BitmapMask;
        /// <summary>
        /// Created lazily and disposed whenever raw bits are locked, because GDI+ drawing and a
        /// LockBits lock on the same bitmap must not overlap. Null means the next GDI access has to
        /// recreate it with the same exact-color settings.
        /// </summary>
        private Graphics _GraphicsMask;
        /// <summary>
        /// LockBits result kept across raw operations, so consecutive checks and fills reuse a
        /// single lock. It is released only when GDI access, Clear, SaveState, RestoreState or
        /// Dispose needs the bitmap unlocked.
        /// </summary>
        private BitmapData _BitmapDataMask;
        /// <summary>
        /// Occupancy table for the current placement call, set from maskArray by each public
        /// placement method before any scan. Scans index it with pixel &amp; 0xFFFF through a fixed
        /// pointer, without bounds checks, so it must cover every low-16-bit value present in the
        /// mask (65536 entries for arbitrary content).
        /// </summary>
        private bool[] _ColorMask;

        //	для алгоритмов размещения полигональных подписей
        private int[] _HeightLine;

        /// <summary>
        /// Exposed through PlacerCache and emptied by Clear together with the mask.
        /// </summary>
        private DynamicPlacing.PlacerCache _PlacerCache;

        /// <summary>
        /// Always throws. The mask is reachable only through LockGraphics or the private raw-bits
        /// path.
        /// </summary>
        [Obsolete]
        public Bitmap MaskBitmap
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Used both for halving and for rounding: (int)(v + HALF) rounds a non-negative coordinate
        /// to the nearest pixel.
        /// </summary>
        private const float HALF = 0.5f;

        /// <summary>
        /// Caps how many cells the polygon search may grow a label box beyond its half-resolution
        /// size. Once bestWidthBorder reaches MAX_RECTANGLE_BORDER - 1, the search stops growing
        /// the box and only looks for more central positions.
        /// </summary>
        private const int MAX_RECTANGLE_BORDER = 5;
        /// <summary>
        /// Smallest half-resolution box width, used with the height below, so even tiny polygon
        /// labels reserve at least 6 by 4 mask pixels once the box is doubled.
        /// </summary>
        private const int MIN_RECTANGLE_WIDTH = 3;
        private const int MIN_RECTANGLE_HEIGHT = 2;
        private const int UNDEFINED = -1;
        private const float MIN_RECTANGLE_POSITION_BASE = 0.5f;
        /// <summary>
        /// PlacePolylineLabel rejects any smaller disc radius with ArgumentException.
        /// </summary>
        private const int MIN_CHECK_RADIUS = 1;
        /// <summary>
        /// Scales the summed letter widths when sizing a chain window, so each window spans 20%
        /// more line than the text itself.
        /// </summary>
        private const float CHAIN_LENGTH_SCALE = 1.2f;
        /// <summary>
        /// Lower bound on points per window, so every window has at least one joint for the bend
        /// sums in _PrepareChain and a first segment for _PlaceLetters.
        /// </summary>
        private const int MIN_CHAIN_LENGTH = 3;
        /// <summary>
        /// Weight of straightness in chain quality. _PrepareChain divides it by step squared, so a
        /// perfectly straight joint adds about BEND_WEIGHT whatever the step.
        /// </summary>
        private const float BEND_WEIGHT = 100;

        /// <summary>
        /// The read lock guards GDI+ use and the write lock guards raw bits. Every entry uses a
        /// zero timeout, so contention throws instead of waiting. Recursion support lets a thread
        /// that already holds the lock enter it again.
        /// </summary>
        private ReaderWriterLockSlim _Lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        /// <summary>
        /// Allocates the mask bitmap and its Graphics at once. _HeightLine gets one entry per mask
        /// column. The polygon searches index it by half-resolution column and the centred point
        /// search by full-resolution column.
        /// </summary>
        public Placer(int width, int height)
        {
            _Height = height;
            _Width = width;
            _BitmapMask = new Bitmap(_Width, _Height, _PixelFormat);
            _GraphicsMask = Graphics.FromImage(_BitmapMask);
            // No anti-aliasing and nearest-neighbour sampling keep drawn pixels at exactly the
            // colors given. This matters because each pixel's low 16 bits select an entry of the
            // occupancy table.
            _GraphicsMask.SmoothingMode = SmoothingMode.None;
            _GraphicsMask.InterpolationMode = InterpolationMode.NearestNeighbor;

            //	размещение полигональных подписей
            _HeightLine = new int[width];

            _PlacerCache = new DynamicPlacing.PlacerCache();
        }

        public DynamicPlacing.PlacerCache PlacerCache
            => _PlacerCache;


        /// <summary>
        /// Full-resolution mask size; the polygon searches work on a grid half this size in each
        /// direction.
        /// </summary>
        public Size Size
        => new Size(_Width, _Height);

        /// <summary>
        /// Returns the shared Graphics under a read lock. The caller must hand the same object back
        /// to UnlockGraphics on the same thread. If another thread holds the write lock,
        /// TryEnterReadLock(0) fails and PlacerLockedException is thrown.
        /// </summary>
        public Graphics LockGraphics()
        {
            Used?.Invoke(this, EventArgs.Empty);

            if (!_Lock.TryEnterReadLock(0))
            {
                throw new PlacerLockedException();
            }

            // Raw bits left locked by an earlier check or fill must be released before GDI+ draws
            // on the bitmap.
            if (_BitmapDataMask != null)
            {
                _BitmapMask.UnlockBits(_BitmapDataMask);
                _BitmapDataMask = null;
            }

            // Recreated after a raw access or SaveState disposed it, with the same exact-color
            // settings as in the constructor.
            if (_GraphicsMask == null)
            {
                _GraphicsMask = Graphics.FromImage(_BitmapMask);
                _GraphicsMask.SmoothingMode = SmoothingMode.None;
                _GraphicsMask.InterpolationMode = InterpolationMode.NearestNeighbor;
            }

            return _GraphicsMask;
        }

        /// <summary>
        /// Only releases the read lock; the Graphics stays alive for the next LockGraphics.
        /// IsReadLockHeld is per thread, so unlocking from a thread other than the one that locked
        /// throws InvalidOperationException.
        /// </summary>
        public void UnlockGraphics(Graphics lockedGraphics)
        {
            if (!_Lock.IsReadLockHeld)
            {
                throw new InvalidOperationException("Объект Graphics не заблокирован");
            }

            // The argument must be the very instance LockGraphics returned.
            if (lockedGraphics != _GraphicsMask)
            {
                throw new ArgumentException(nameof(lockedGraphics));
            }

            _Lock.ExitReadLock();
        }

        /// <summary>
        /// Очистка растрового фона
        /// </summary>
        public void Clear()
        {
            //	Error Image was aborted in method GDI+
            try
            {
                // A disposed Graphics is recreated first. Any raw bits are unlocked beforehand,
                // because GDI+ cannot draw on a bitmap whose bits are locked.
                if (_GraphicsMask == null)
                {
                    if (_BitmapDataMask != null)
                    {
                        _BitmapMask.UnlockBits(_BitmapDataMask);
                        _BitmapDataMask = null;
                    }

                    _GraphicsMask = Graphics.FromImage(_BitmapMask);
                    _GraphicsMask.SmoothingMode = SmoothingMode.None;
                    _GraphicsMask.InterpolationMode = InterpolationMode.NearestNeighbor;
                }

                // Resets the whole mask to PlacerElements.ClearColor, removing every placed label.
                _GraphicsMask.Clear(PlacerElements.ClearColor);
            }
            catch (Exception ex)
            {
                // On a GDI+ failure the Graphics is rebuilt from scratch and the clear is retried
                // once; an exception from the retry propagates to the caller.
                ex.LogError();

                _GraphicsMask.Dispose();
                _GraphicsMask = null;
                _GraphicsMask = Graphics.FromImage(_BitmapMask);
                _GraphicsMask.SmoothingMode = SmoothingMode.None;
                _GraphicsMask.InterpolationMode = InterpolationMode.NearestNeighbor;
                _GraphicsMask.Clear(PlacerElements.ClearColor);
            }

            // The placer cache is emptied in the same call as the mask.
            _PlacerCache?.Clear();
        }

        /// <summary>
        /// Уничтожение объекта
        /// </summary>
        public void Dispose()
        {
            // Releases the locked bits, the Graphics and the bitmap, in that order. A lock still
            // held by the calling thread is only logged, not released. Any exception is logged as
            // a warning and swallowed.
            try
            {
                if (_Lock.IsReadLockHeld || _Lock.IsWriteLockHeld)
                {
                    Log.Error("Объект Graphics заблокирован");
                }

                if (_BitmapDataMask != null)
                {
                    _BitmapMask.UnlockBits(_BitmapDataMask);
                    _BitmapDataMask = null;
                }

                if (_GraphicsMask != null)
                {
                    _GraphicsMask.Dispose();
                    _GraphicsMask = null;
                }

                _BitmapMask.Dispose();
            }
            catch (Exception ex)
            {
                ex.LogWarning();
            }
        }

        /// <summary>
        /// Requires that the calling thread holds neither lock. The Graphics is disposed and the
        /// bits unlocked first, so Clone copies an idle bitmap; the next LockGraphics recreates the
        /// Graphics. The returned state belongs to the caller, who must dispose it to free the
        /// clone.
        /// </summary>
        public PlacerState SaveState()
        {
            if (_Lock.IsReadLockHeld || _Lock.IsWriteLockHeld)
            {
                throw new PlacerLockedException();
            }

            if (_GraphicsMask != null)
            {
                _GraphicsMask.Dispose();
                _GraphicsMask = null;
            }

            if (_BitmapDataMask != null)
            {
                _BitmapMask.UnlockBits(_BitmapDataMask);
                _BitmapDataMask = null;
            }

            return new BitmapPlacerState((Bitmap)_BitmapMask.Clone());
        }

        /// <summary>
        /// Copies a snapshot back pixel by pixel into the existing mask bitmap rather than
        /// replacing it, so _GraphicsMask and the placer cache are left as they are. A snapshot of
        /// a different size is rejected with ArgumentException.
        /// </summary>
        public void RestoreState(PlacerState placerState)
        {
            if (_Lock.IsReadLockHeld || _Lock.IsWriteLockHeld)
            {
                throw new PlacerLockedException();
            }

            if (placerState == null)
            {
                throw new ArgumentNullException(nameof(placerState));
            }

            if (_BitmapDataMask != null)
            {
                _BitmapMask.UnlockBits(_BitmapDataMask);
                _BitmapDataMask = null;
            }

            // Any PlacerState that was not made by SaveState fails this cast with
            // InvalidCastException.
            Bitmap bitmap = ((BitmapPlacerState)placerState).Bitmap;

            if (bitmap.Width != _Width || bitmap.Height != _Height)
            {
                throw new ArgumentException(nameof(placerState));
            }

            const PixelFormat pixelFormat = PixelFormat.Format32bppArgb;

            Rectangle rectangle = new Rectangle(0, 0, _Width, _Height);
            // WriteOnly is enough for the mask, because every destination pixel is overwritten.
            BitmapData buffer1 = _BitmapMask.LockBits(rectangle, ImageLockMode.WriteOnly, pixelFormat);
            BitmapData buffer2 = bitmap.LockBits(rectangle, ImageLockMode.ReadOnly, pixelFormat);

            unsafe
            {
                var res = (int*)buffer1.Scan0;
                // Strides are in bytes. Shifting by 2 turns them into int steps, since one pixel
                // is one int.
                int resStride = buffer1.Stride >> 2;

                var src = (int*)buffer2.Scan0;
                int srcStride = buffer2.Stride >> 2;

                // Each row is addressed through its own bitmap's stride, so any row padding in
                // either bitmap is stepped over.
                for (int i = 0; i < _Height; i++)
                {
                    int* r = res + i * resStride;
                    int* s = src + i * srcStride;

                    for (int j = 0; j < _Width; j++)
                    {
                        r[j] = s[j];
                    }
                }
            }

            // Both temporary locks are released. _BitmapDataMask stays null, so the next raw
            // access locks the bits afresh.
            _BitmapMask.UnlockBits(buffer1);
            bitmap.UnlockBits(buffer2);
        }


        /// <summary>
        /// Squared vector length, computed without a square root; the overload below does the same
        /// in double precision.
        /// </summary>
        private static float _GetSqrLength(float dx, float dy)
        {
            return dx * dx + dy * dy;
        }

        private static double _GetSqrLength(double dx, double dy)
        {
            return dx * dx + dy * dy;
        }

        //	проверяет круг
        private bool _CheckCircle(int iX, int iY, int iRadius)
        {
            // Tests a filled disc of radius iRadius centred on pixel (iX, iY). It returns false on
            // the first occupied pixel, or when the disc's bounding square is not strictly inside
            // the mask. The centre row spans 2r+1 pixels. Each row dy above and below spans 2dx+1
            // pixels, where dx is the largest value with dx² + dy² <= r(r+1).
            BitmapData bitmapData = _LockMaskBitmapData();

            try
            {
                unsafe
                {
                    fixed (bool* colorMask = _ColorMask)
                    {
                        if
                        (
                            iX - iRadius < 0 || iX + iRadius >= _Width ||
                            iY - iRadius < 0 || iY + iRadius >= _Height
                        )
                        {
                            return false;
                        }

                        //	проверка первого слоя
                        int rad = iRadius * (iRadius + 1);
                        // The bound r(r+1) lies between r² and (r+0.5)², which gives a rounder
                        // disc than a plain r² test. For r = 2 the bound is 6: the centre row and
                        // both dy = 1 rows keep dx = 2, and the dy = 2 rows get dx = 1. That makes
                        // 5 + 5 + 5 + 3 + 3 = 21 pixels tested.
                        int stride = bitmapData.Stride >> 2;
                        var pixels = (int*)bitmapData.Scan0 + iX + iY * stride;
                        // pixels points at the centre pixel; starting iRadius to its left, indices
                        // 0 to 2r cover the whole centre row.
                        int* pix = pixels - iRadius;
                        for (int i = iRadius << 1; i >= 0; --i)
                        {
                            if (colorMask[pix[i] & 0xFFFF])
                            {
                                return false;
                            }
                        }

                        //	проверка остальных слоёв
                        for (int dy = 1; dy <= iRadius; dy++)
                        {
                            int dx = iRadius;
                            // dx restarts at iRadius for every row and shrinks until the row's
                            // edge fits under the bound.
                            while (dx * dx + dy * dy > rad)
                            {
                                dx--;
                            }

                            // The row dy above the centre and its mirror dy below are tested with
                            // the same half-width.
                            pix = pixels - dx - dy * stride;
                            for (int i = dx << 1; i >= 0; --i)
                            {
                                if (colorMask[pix[i] & 0xFFFF])
                                {
                                    return false;
                                }
                            }

                            pix = pixels - dx + dy * stride;
                            for (int i = dx << 1; i >= 0; --i)
                            {
                                if (colorMask[pix[i] & 0xFFFF])
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                _UnlockMaskBitmapData();
            }

            return true;
        }

        //	строит круг
        private void _FillCircle(int iX, int iY, int iRadius, int iColor)
        {
            // Paints the same disc shape that _CheckCircle tests, using the same r(r+1) bound, so
            // it covers exactly the pixels a passing check read. There is no bounds test here: the
            // whole disc must lie inside the mask.
            BitmapData bitmapData = _LockMaskBitmapData();

            try
            {
                unsafe
                {
                    //	отрисовка первого слоя
                    int rad = iRadius * (iRadius + 1);
                    int stride = bitmapData.Stride >> 2;
                    var pixels = (int*)bitmapData.Scan0 + iX + iY * stride;
                    int* pix = pixels - iRadius;
                    for (int i = iRadius << 1; i >= 0; --i)
                    {
                        pix[i] = iColor;
                    }

                    //	отрисовка остальных слоёв
                    for (int dy = 1; dy <= iRadius; dy++)
                    {
                        int dx = iRadius;
                        while (dx * dx + dy * dy > rad)
                        {
                            dx--;
                        }

                        pix = pixels - dx - dy * stride;
                        for (int i = dx << 1; i >= 0; --i)
                        {
                            pix[i] = iColor;
                        }

                        pix = pixels - dx + dy * stride;
                        for (int i = dx << 1; i >= 0; --i)
                        {
                            pix[i] = iColor;
                        }
                    }
                }
            }
            finally
            {
                _UnlockMaskBitmapData();
            }
        }

        //	заливает прямоугольник
        private void _FillRectangle(Point point, Size size, int iColor)
        {
            // Paints an axis-aligned block of size.Width by size.Height pixels whose top-left is
            // point, walking rows and columns back from the far corner. Nothing is clipped, so the
            // whole block must lie inside the mask.
            BitmapData bitmapData = _LockMaskBitmapData();

            try
            {
                unsafe
                {
                    int stride = bitmapData.Stride >> 2;
                    var pixels = (int*)bitmapData.Scan0 + point.X + point.Y * stride;
                    for (int i = size.Height - 1; i >= 0; --i)
                    {
                        var pix = pixels + i * stride;
                        for (int j = size.Width - 1; j >= 0; --j)
                        {
                            pix[j] = iColor;
                        }
                    }
                }
            }
            finally
            {
                _UnlockMaskBitmapData();
            }
        }

        //	проверяет повёрнутый прямоугольник
        private bool _CheckRotatedRectangle(float fSX, float fSY, float fDX, float fDY, float fWidth, float fHeight)
        {
            // Tests a rectangle with corner (fSX, fSY), unit direction (fDX, fDY) along fWidth,
            // and the perpendicular (-fDY, fDX) along fHeight. It returns false on the first
            // occupied sampled pixel. Parts above, below or beside the mask are clipped away
            // rather than rejected. Rows and columns are sampled every second pixel, so the test
            // reads about a quarter of the area _FillRotatedRectangle paints.
            BitmapData bitmapData = _LockMaskBitmapData();

            try
            {
                unsafe
                {
                    fixed (bool* colorMask = _ColorMask)
                    {
                        int stride = bitmapData.Stride >> 2;
                        var pixels = (int*)bitmapData.Scan0;
                        float fEX, fEY;
                        // Each pass turns the direction by a right angle, swaps width and height,
                        // and moves the start to the adjacent corner, so the rectangle itself
                        // stays the same. The loop stops once both direction components are
                        // non-negative, which takes at most three passes. The start is then the
                        // topmost corner, and the corner computed next is the bottommost.
                        while (fDX < 0 || fDY < 0)
                        {
                            float fTemp;
                            fTemp = -fDX;
                            fDX = fDY;
                            fDY = fTemp;
                            fTemp = fWidth;
                            fWidth = fHeight;
                            fHeight = fTemp;
                            fSX -= fWidth * fDX;
                            fSY -= fWidth * fDY;
                        }

                        // E is the corner opposite the start: start + width·direction +
                        // height·normal.
                        fEX = fSX + fDX * fWidth - fDY * fHeight;
                        fEY = fSY + fDX * fHeight + fDY * fWidth;
                        // Direction in fixed point, with 255 standing for one. When either
                        // component truncates to zero, for example direction (0.999, 0.003) giving
                        // iNX 254 and iNY 0, the rectangle is treated as axis-aligned.
                        int iNX = (int)(fDX * 0xFF);
                        int iNY = (int)(fDY * 0xFF);
                        int iSY = (int)fSY;
                        int iEY = (int)fEY;
                        int iXMin = 0;
                        int iXMax = _Width - 1;
                        // Rows outside the mask are dropped here; x limits are clamped separately.
                        if (iSY < 0)
                        {
                            iSY = 0;
                        }

                        if (iEY > _Height - 1)
                        {
                            iEY = _Height - 1;
                        }

                        if (iNX == 0 || iNY == 0)
                        {
                            int iX1 = (int)(fSX + 0.5);
                            int iX2 = (int)(fEX + 0.5);
                            if (iX1 < iXMin)
                            {
                                iX1 = iXMin;
                            }

                            if (iX2 > iXMax)
                            {
                                iX2 = iXMax;
                            }

                            // Every second row is sampled, from its first pixel and then every
                            // second pixel leftwards from iX2.
                            for (int y = iSY; y <= iEY; y += 2)
                            {
                                int* pix = pixels + y * stride + iX1;
                                if (colorMask[*pix & 0xFFFF])
                                {
                                    return false;
                                }

                                for (int j = iX2 - iX1; j > 0; j -= 2)
                                {
                                    if (colorMask[pix[j] & 0xFFFF])
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Fixed-point edge constants, each computed from a corner shifted half
                            // a pixel along x. iBX and iLX bound the projection x·iNX + y·iNY onto
                            // the direction. iTX and iRX bound the projection x·(-iNY) + y·iNX
                            // onto the normal. A pixel lies inside when both projections fall
                            // within their bounds.
                            int iBX = (int)((fSX + 0.5) * iNX + fSY * iNY);
                            int iTX = (int)((fSX - 0.5) * -iNY + fSY * iNX);
                            int iRX = (int)((fEX + 0.5) * -iNY + fEY * iNX);
                            int iLX = (int)((fEX - 0.5) * iNX + fEY * iNY);
                            int x;

                            // Both row limits start at the top corner's rounded column. Each row
                            // then nudges them along the edges instead of solving the edge
                            // equations anew.
                            int iRefXMin = (int)(fSX + 0.5);
                            int iRefXMax = iRefXMin;
                            if (iRefXMin < iXMin)
                            {
                                iRefXMin = iXMin;
                            }

                            if (iRefXMax > iXMax)
                            {
                                iRefXMax = iXMax;
                            }

                            for (int y = iSY; y <= iEY; y += 2)
                            {
                                // The left limit moves right while the next pixel lies beyond the
                                // normal-side bound iRX. Otherwise it moves left while the pixel
                                // is still inside both iBX and iRX and the mask's left border
                                // allows.
                                if ((iRefXMin + 1) * -iNY + y * iNX > iRX)
                                {
                                    do
                                    {
                                        iRefXMin++;
                                    }
                                    while ((iRefXMin + 1) * -iNY + y * iNX > iRX);
                                }
                                else
                                {
                                    while (iRefXMin * iNX + y * iNY >= iBX && iRefXMin * -iNY + y * iNX <= iRX && iRefXMin > iXMin)
                                    {
                                        iRefXMin--;
                                    }
                                }

                                // The right limit mirrors this against the bounds iLX and iTX,
                                // stopping at the mask's right border.
                                if ((iRefXMax - 1) * iNX + y * iNY > iLX)
                                {
                                    do
                                    {
                                        iRefXMax--;
                                    }
                                    while ((iRefXMax - 1) * iNX + y * iNY > iLX);
                                }
                                else
                                {
                                    while (iRefXMax * -iNY + y * iNX >= iTX && iRefXMax * iNX + y * iNY <= iLX && iRefXMax < iXMax)
                                    {
                                        iRefXMax++;
                                    }
                                }

                                // Each sampled row is tested at its left limit and then at every
                                // second pixel leftwards from its right limit.
                                int* pix = pixels + y * stride + iRefXMin;
                                if (colorMask[*pix & 0xFFFF])
                                {
                                    return false;
                                }

                                for (x = iRefXMax - iRefXMin; x > 0; x -= 2)
                                {
                                    if (colorMask[pix[x] & 0xFFFF])
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                _UnlockMaskBitmapData();
            }

            return true;
        }

        //	заливает повёрнутый прямоугольник
        private void _FillRotatedRectangle(float fSX, float fSY, float fDX, float fDY, float fWidth, float fHeight,
            int iColor)
        {
            // Paints the rectangle described by the same arguments as _CheckRotatedRectangle, with
            // the same corner normalisation and edge walking, but on every row and every pixel
            // between the limits. Rows outside the mask are skipped and the limits are clamped to
            // the mask's columns.
            BitmapData bitmapData = _LockMaskBitmapData();

            try
            {
                unsafe
                {
                    //	отрисовка
                    int stride = bitmapData.Stride >> 2;
                    var pixels = (int*)bitmapData.Scan0;

                    float fEX, fEY;
                    // Same corner rotation as in _CheckRotatedRectangle. Both methods must
                    // normalise identically, so the fill covers the area the check accepted.
                    while (fDX < 0 || fDY < 0)
                    {
                        float fTemp;
                        fTemp = -fDX;
                        fDX = fDY;
                        fDY = fTemp;
                        fTemp = fWidth;
                        fWidth = fHeight;
                        fHeight = fTemp;
                        fSX -= fWidth * fDX;
                        fSY -= fWidth * fDY;
                    }

                    fEX = fSX + fDX * fWidth - fDY * fHeight;
                    fEY = fSY + fDX * fHeight + fDY * fWidth;
                    int iNX = (int)(fDX * 0xFF);
                    int iNY = (int)(fDY * 0xFF);
                    int iSY = (int)fSY;
                    int iEY = (int)fEY;
                    int iXMin = 0;
                    int iXMax = _Width - 1;
                    if (iSY < 0)
                    {
                        iSY = 0;
                    }

                    if (iEY > _Height - 1)
                    {
                        iEY = _Height - 1;
                    }

                    if (iNX == 0 || iNY == 0)
                    {
                        int iX1 = (int)(fSX + 0.5);
                        int iX2 = (int)(fEX + 0.5);
                        if (iX1 < iXMin)
                        {
                            iX1 = iXMin;
                        }

                        if (iX2 > iXMax)
                        {
                            iX2 = iXMax;
                        }

                        for (int y = iSY; y <= iEY; y++)
                        {
                            var scan = pixels + y * stride + iX1;
                            for (int x = iX2 - iX1; x >= 0; x--)
                            {
                                scan[x] = iColor;
                            }
                        }
                    }
                    else
                    {
                        int iBX = (int)((fSX + 0.5) * iNX + fSY * iNY);
                        int iTX = (int)((fSX - 0.5) * -iNY + fSY * iNX);
                        int iRX = (int)((fEX + 0.5) * -iNY + fEY * iNX);
                        int iLX = (int)((fEX - 0.5) * iNX + fEY * iNY);

                        int iRefXMin = (int)(fSX + 0.5);
                        int iRefXMax = iRefXMin;
                        if (iRefXMin < iXMin)
                        {
                            iRefXMin = iXMin;
                        }

                        if (iRefXMax > iXMax)
                        {
                            iRefXMax = iXMax;
                        }

                        for (int y = iSY; y <= iEY; y++)
                        {
                            if ((iRefXMin + 1) * -iNY + y * iNX > iRX)
                            {
                                do
                                {
                                    iRefXMin++;
                                }
                                while ((iRefXMin + 1) * -iNY + y * iNX > iRX);
                            }
                            else
                            {
                                while (iRefXMin * iNX + y * iNY >= iBX && iRefXMin * -iNY + y * iNX <= iRX && iRefXMin > iXMin)
                                {
                                    iRefXMin--;
                                }
                            }

                            if ((iRefXMax - 1) * iNX + y * iNY > iLX)
                            {
                                do
                                {
                                    iRefXMax--;
                                }
                                while ((iRefXMax - 1) * iNX + y * iNY > iLX);
                            }
                            else
                            {
                                while (iRefXMax * -iNY + y * iNX >= iTX && iRefXMax * iNX + y * iNY <= iLX && iRefXMax < iXMax)
                                {
                                    iRefXMax++;
                                }
                            }

                            int* scan = pixels + y * stride + iRefXMin;
                            for (int x = iRefXMax - iRefXMin; x >= 0; x--)
                            {
                                scan[x] = iColor;
                            }
                        }
                    }
                }
            }
            finally
            {
                _UnlockMaskBitmapData();
            }
        }

        //	возвращает true, если маска занята
        private bool IsUsedMask(bool[] maskArray)
        {
            // Returns true when at least one table entry is true. An all-false table can block no
            // pixel, which some searches use to accept their first in-bounds candidate without
            // reading the mask.
            foreach (bool flag in maskArray)
            {
                if (flag)
                {
                    return true;
                }
            }

            return false;
        }

        //	для блокирования доступа к _MaskBitmapData
        private BitmapData _LockMaskBitmapData()
        {
            // Enters the write lock and returns the mask's pixel data, locking the bits only if
            // they are not already locked. Every call must be paired with _UnlockMaskBitmapData in
            // a finally block. If another thread holds either lock, TryEnterWriteLock(0) fails and
            // PlacerLockedException is thrown.
            Used?.Invoke(this, EventArgs.Empty);

            if (!_Lock.TryEnterWriteLock(0))
            {
                throw new PlacerLockedException();
            }

            // GDI+ access ends here. The Graphics is disposed so it cannot draw on locked bits;
            // LockGraphics later unlocks the bits and recreates it.
            if (_GraphicsMask != null)
            {
                _GraphicsMask.Dispose();
                _GraphicsMask = null;
            }

            // The bits stay locked after the write lock is released, so a run of checks and fills
            // locks them only once.
            if (_BitmapDataMask == null)
            {
                _BitmapDataMask = _BitmapMask.LockBits(new Rectangle(0, 0, _Width, _Height), ImageLockMode.ReadWrite,
                    _PixelFormat);
            }

            return _BitmapDataMask;
        }

        //	для разблокирования доступа к _MaskBitmapData
        private void _UnlockMaskBitmapData()
        {
            // Releases only the write lock taken by _LockMaskBitmapData; the bitmap data stays
            // locked for later raw calls. Calling it without holding the write lock throws, which
            // exposes unbalanced pairs.
            if (!_Lock.IsWriteLockHeld)
            {
                throw new InvalidOperationException();
            }

            _Lock.ExitWriteLock();
        }

        /// <summary>
        /// Finds a free rectangle of the given size beside the rounded point, recSize pixels away,
        /// paints it in placeColor and returns a translation to its top-left. maskArray becomes the
        /// occupancy table for this call and stays in use until another placement call replaces it.
        /// See _FindPlaceForPointLabel for the search order.
        /// </summary>
        public bool PlacePointLabel(
                    bool[]  maskArray,
                    int     placeColor,
                    PointF  point,
                    Size    size,
                    int     recSize,
                    out Matrix labelMatrix
            )
        {
            labelMatrix = new Matrix();
            _ColorMask = maskArray;

            //	Поиск места для размещения подписи
            Point lp = _FindPlaceForPointLabel(Point.Round(point), size, recSize,  IsUsedMask(maskArray));
            // _FindPlaceForPointLabel returns Point.Empty when every strip it tries is blocked or
            // out of bounds.
            if (lp.IsEmpty)
            {
                return false;
            }

            //	Размещение подписи по выбранным координатам
            _FillRectangle(lp, size, placeColor);

            // labelMatrix only translates: label coordinates whose origin is the label's top-left
            // map onto the placed position.
            labelMatrix.Translate(lp.X, lp.Y);
            return true;
        }

        /// <summary>
        /// Размещение подписи в центре точечного объекта
        /// </summary>
        /// <param name="maskArray">Маска размещения на растре</param>
        /// <param name="placeColor">Цвет, используемый для размещения подписи</param>
        /// <param name="point">Координаты центра точечного объекта</param>
        /// <param name="labelRect">Прямоугольник, в который вписывается подпись точечного объекта</param>
        /// <param name="maxDist">Максимальное отклонение подписи можно выбрать 0, тогда размещение будет в самом центре</param>
        /// <param name="labelMatrix">Матрица смещения абуса размещённой подписи</param>
        public bool PlacePointCenterLabel(
                    bool[]  maskArray,
                    int     placeColor,
                    PointF  point,
                    Rectangle labelRect,
                    int     maxDist,
                    out Matrix labelMatrix
            )
        {
            // labelRect is relative to the point, so its X and Y offsets give the label's
            // preferred top-left. The exact spot is tried first; the nearest-free-spot search runs
            // only if that spot is taken and maxDist is positive. Example: point (100, 50) with
            // labelRect (-20, -5, 40, 10) prefers (80, 45). If the label is found at (83, 47), the
            // matrix translates by (103, 52).
            labelMatrix = new Matrix();
            _ColorMask = maskArray;
            Size size = labelRect.Size;

            //	Поиск места для размещения подписи
            Point placePoints = Point.Empty;
            Point ppoint = Point.Round(point);
            bool isUsedMask = IsUsedMask(maskArray);

            //	Проверяем возможность размещения подписи в центре точечного объекта
            if (_CheckRectangle(ppoint.X + labelRect.X, ppoint.Y + labelRect.Y, labelRect.Width, labelRect.Height, isUsedMask))
            {
                placePoints = new Point(ppoint.X + labelRect.X, ppoint.Y + labelRect.Y);
            }
            else if (maxDist > 0)
            {
                Point startPoint = new Point(ppoint.X + labelRect.X, ppoint.Y + labelRect.Y);
                // maxDist bounds the search window on each side, and also the Euclidean distance
                // of any accepted corner from the preferred corner.
                placePoints = _FindPlaceForPointCenterLabel(startPoint, size, maxDist, isUsedMask);
            }

            if (placePoints == Point.Empty)
            {
                return false;
            }

            //	Размещение подписи по выбранным координатам
            _FillRectangle(placePoints, size, placeColor);

            labelMatrix.Translate(placePoints.X - labelRect.X, placePoints.Y - labelRect.Y);
            return true;
        }

        //	Для поиска свободного места для размещения подписи
        private Point _FindPlaceForPointLabel(Point point, Size size, int radius, bool isMaskUsed)
        {
            // Tries four strips around the point and returns the first free top-left found:
            // positions above the point, then below it, then to its right, then to its left.
            // Horizontal strips are swept right to left and vertical strips top to bottom. After a
            // blocked pixel, the sweep jumps just past that pixel instead of advancing by one.
            // With an all-false table, only the strips above and below are tried, and each accepts
            // its first in-bounds position.
            BitmapData bitmapData = _LockMaskBitmapData();

            try
            {
                unsafe
                {
                    int width = size.Width;
                    int height = size.Height;
                    int stride = bitmapData.Stride >> 2;
                    var pixels = (int*)bitmapData.Scan0;
                    fixed (bool* colorMask = _ColorMask)
                    {
                        //	Вверх от точки
                        int top = point.Y - radius - height;
                        // The strip above leaves radius rows between the label's bottom row and
                        // the point's row. The whole label must fit vertically inside the mask.
                        if (top >= 0 && top + height < _Height)
                        {
                            // right is an offset from left. Candidate columns run from left +
                            // right down to left, that is, from the point's column back to radius
                            // + width pixels left of it, clipped so the label stays inside the
                            // mask. A negative left is folded into right so that offsets are
                            // measured from column 0.
                            int left = point.X - radius - width;
                            int right = Math.Min(radius + width, _Width - left - width);
                            if (left < 0)
                            {
                                right += left;
                                left = 0;
                            }

                            if (!isMaskUsed && right >= 0)
                            {
                                return new Point(left + right, top);
                            }

                            // scanWidth is the number of leading columns of the current candidate
                            // still to be verified; the trailing columns overlap columns already
                            // found free.
                            int scanWidth = width;
                            while (right >= 0)
                            {
                                int* scan = pixels + left + right + top * stride;
                                int scanLeft = 0;
                                // Columns are scanned left to right, so the first blocked column
                                // decides the jump. Example: with width 10 and a block in column 3
                                // of the candidate at x = 50, the next candidate is x = 43. Its
                                // last three columns, 50 to 52, are known free, so only its first
                                // 7 columns are scanned.
                                for (; scanLeft < scanWidth; ++scanLeft)
                                {
                                    for (int scanY = 0; scanY < height; ++scanY)
                                    {
                                        if (colorMask[scan[scanY * stride + scanLeft] & 0xFFFF])
                                        {
                                            goto _FPP_1;
                                        }
                                    }
                                }

                                return new Point(left + right, top);
                                _FPP_1:
                                scanWidth = width - scanLeft;
                                right -= scanWidth;
                            }
                        }

                        //	Вниз от точки
                        top = point.Y + radius;
                        // The strip below starts radius rows under the point's row and is swept
                        // the same way.
                        if (top >= 0 && top + height < _Height)
                        {
                            int left = point.X - radius - width;
                            int right = Math.Min(radius + width, _Width - left - width);
                            if (left < 0)
                            {
                                right += left;
                                left = 0;
                            }

                            if (!isMaskUsed && right >= 0)
                            {
                                return new Point(left + right, top);
                            }

                            int scanWidth = width;
                            while (right >= 0)
                            {
                                int* scan = pixels + left + right + top * stride;
                                int scanLeft = 0;
                                for (; scanLeft < scanWidth; ++scanLeft)
                                {
                                    for (int scanY = 0; scanY < height; ++scanY)
                                    {
                                        if (colorMask[scan[scanY * stride + scanLeft] & 0xFFFF])
                                        {
                                            goto _FPP_2;
                                        }
                                    }
                                }

                                return new Point(left + right, top);
                                _FPP_2:
                                scanWidth = width - scanLeft;
                                right -= scanWidth;
                            }
                        }

                        // With an all-false table, only the strips above and below are considered.
                        if (!isMaskUsed)
                        {
                            return Point.Empty;
                        }

                        //	Вправа от точки
                        int left1 = point.X + radius;
                        // The strip to the right starts radius pixels right of the point.
                        // Candidate rows run from height rows above the point down to radius rows
                        // below it, shifted up when the label's bottom would leave the mask.
                        if (left1 >= 0 && left1 + width < _Width)
                        {
                            top = point.Y + radius;
                            int bottom = Math.Min(radius + height, top);
                            if (top + height > _Height)
                            {
                                bottom += _Height - top - height;
                                top = _Height - height;
                            }

                            int scanHeight = height;
                            while (bottom >= 0)
                            {
                                // scan points at the candidate's bottom-left pixel, and rows are
                                // checked from the bottom up. A block in row scanBottom, counted
                                // from the bottom, makes the next candidate start just below that
                                // row, leaving only height - scanBottom rows to check.
                                int* scan = pixels + left1 + (top - bottom + height - 1) * stride;
                                int scanBottom = 0;
                                for (; scanBottom < scanHeight; ++scanBottom)
                                {
                                    for (int scanX = width - 1; scanX >= 0; --scanX)
                                    {
                                        if (colorMask[scan[-scanBottom * stride + scanX] & 0xFFFF])
                                        {
                                            goto _FPP_3;
                                        }
                                    }
                                }

                                return new Point(left1, top - bottom);
                                _FPP_3:
                                scanHeight = height - scanBottom;
                                bottom -= scanHeight;
                            }
                        }

                        //	Влево от точки
                        left1 = point.X - width - radius;
                        // The strip to the left ends radius pixels left of the point and is swept
                        // like the strip to the right.
                        if (left1 >= 0 && left1 + width < _Width)
                        {
                            top = point.Y + radius;
                            int bottom = Math.Min(radius + height, top);
                            if (top + height > _Height)
                            {
                                bottom += _Height - top - height;
                                top = _Height - height;
                            }

                            int scanHeight = height;
                            while (bottom >= 0)
                            {
                                int* scan = pixels + left1 + (top - bottom + height - 1) * stride;
                                int scanBottom = 0;
                                for (; scanBottom < scanHeight; ++scanBottom)
                                {
                                    for (int scanX = width - 1; scanX >= 0; --scanX)
                                    {
                                        if (colorMask[scan[-scanBottom * stride + scanX] & 0xFFFF])
                                        {
                                            goto _FPP_4;
                                        }
                                    }
                                }

                                return new Point(left1, top - bottom);
                                _FPP_4:
                                scanHeight = height - scanBottom;
                                bottom -= scanHeight;
                            }
                        }

                        return Point.Empty;
                    }
                }
            }
            finally
            {
                _UnlockMaskBitmapData();
            }
        }

        //  Поиск места для размещения подписи в центра точечного объекта
        private Point _FindPlaceForPointCenterLabel(Point point, Size size, int maxDist, bool isMaskUsed)
        {
            // Searches a window of maxDist pixels around the preferred top-left for the free label
            // position closest to it by squared Euclidean distance. It returns Point.Empty if no
            // position lies strictly within maxDist. Rows are scanned with _ScanLine in bands of
            // height rows. After each band, columns whose _HeightLine entry shows enough usable
            // rows yield a candidate whose top lies in the band's first row.
            BitmapData bitmapData = _LockMaskBitmapData();

            try
            {
                unsafe
                {
                    int width = size.Width;
                    int height = size.Height;
                    int stride = bitmapData.Stride >> 2;
                    var pixels = (uint*)bitmapData.Scan0;

                    //	Сужение зоны сканирования до строк, затрагиваемых выделением области и аллоцированного буфера

                    int x0 = point.X, y0 = point.Y;

                    int x = x0 - maxDist;
                    int y = y0 - maxDist;
                    // right and bottom bound the pixels a label inside the window can touch, while
                    // right1 bounds the candidate top-left columns; all are clipped to the mask.
                    int right = x0 + width + maxDist + 1;
                    int bottom = y0 + height + maxDist + 1;

                    int right1 = x0 + maxDist + 1;

                    if (x < 0) { x = 0; }
                    if (y < 0) { y = 0; }
                    if (right > _Width) { right = _Width; }
                    if (right1 > _Width) { right1 = _Width; }
                    if (bottom > _Height) { bottom = _Height; }

                    // A window narrower or shorter than the label after clipping cannot hold it.
                    if (right - x < width || bottom - y < height)
                    {
                        return Point.Empty;
                    }

                    //	Ищем количество бит на которое сжимается строка
                    int shift = 1;
                    // shift becomes the smallest power of two greater than the window width and is
                    // handed to _ScanLine; a width of 45 gives 64.
                    for (; shift <= right - x; shift *= 2)
                    {
                    }

                    //	Лучший вариант
                    int bestX = -1, bestY = -1;
                    // Starting from maxDist² means a candidate exactly maxDist away is never
                    // accepted. bestX stays -1 when nothing closer is found.
                    int bestDist2 = maxDist * maxDist;

                    fixed (bool* colorMask = _ColorMask)
                    {
                        //	Сканирование описанного прямоугольника снизу вверх
                        //	первые height строк пропускаются, чтобы состояние буфера было консистентно
                        int minY = y, maxY = minY + height - 1, yy = maxY;

                        // minY..maxY is the current band and yy the row being scanned, moving
                        // upward from maxY. Each candidate column's _HeightLine entry starts at y
                        // - 1, one row above the window, the baseline against which the band test
                        // below measures.
                        for (int xx = x; xx < right1; xx++)
                        {
                            //	Cтобец высотой -1 влево от x, x + width
                            _HeightLine[xx] = y - 1;
                        }

                        // Bands are scanned until the next band would reach past the window
                        // bottom.
                        while (maxY < bottom)
                        {
                            bool breakScanning = false;

                            while (yy >= minY)
                            {
                                //	Сканируется строка видимой части карты
                                if (_ScanLine(pixels + yy * stride, colorMask, x, right, x - 1, shift, width, yy))
                                {
                                    //	Строка свободна, выбираем следующую строку
                                    yy--;
                                    // A free row only moves the scan one row up within the band.
                                    continue;
                                }

                                //	Выбрана строка со стоящим на ней объектом
                                //	к след. итерации пропускаем эту строку, как занятую объектом на карте
                                minY = maxY + 1;
                                // No label can cover a blocked row yy, so the next band is the
                                // height rows directly below it. minY is moved past the previous
                                // band, so only rows not yet scanned are read again. If that band
                                // would pass the window bottom, scanning stops.
                                maxY = yy + height;
                                yy = maxY;

                                if (maxY >= bottom)
                                {
                                    breakScanning = true;
                                    break;
                                }
                            }

                            if (breakScanning)
                            {
                                break;
                            }

                            //	столбцы, которые полностью в обработанных строках согласно буферу
                            //	но не ограничены объектами снизу и сверху

                            for (int xx = x; xx < right1; xx++)
                            {
                                // maxY - _HeightLine[xx] >= height is read as column xx having
                                // height usable rows ending at maxY, giving a candidate whose top
                                // row is maxY - height + 1. Example: preferred corner (100, 50)
                                // and candidate (103, 54) give d2 = 9 + 16 = 25. That is accepted
                                // while the best so far is larger, such as the initial 36 for
                                // maxDist 6.
                                if (maxY - _HeightLine[xx] >= height)
                                {
                                    int xv = xx;
                                    int yv = maxY - (height - 1);

                                    int d2 = (xv - x0) * (xv - x0) + (yv - y0) * (yv - y0);
                                    if (d2 < bestDist2)
                                    {
                                        //	потенциальный кандидат на лучшую точку
                                        bestDist2 = d2;
                                        bestX = xv;
                                        bestY = yv;
                                    }
                                }
                            }

                            // The band then slides down one row, and only that new row is scanned
                            // next.
                            minY = maxY + 1;
                            maxY++;
                            yy = maxY;
                        }
                    }

                    if (bestX == -1)
                    {
                        return Point.Empty;
                    }

                    return new Point(bestX, bestY);
                }
            }
            finally
            {
                _UnlockMaskBitmapData();
            }
        }

        #region Полигональное размещение

        /// <summary>
        /// Размещает подпись полигонального объекта в растр
        /// </summary>
        public PolygonLabelType PlacePolygonLabel(
            bool[]      maskArray,
            int         placeColor,
            Primitive   primitive,
            Size        size_First,
            Size        size_Second,
            int         iOnEdgeDistance,
            bool        isPlaceOnEdge,
            bool        isPlaceOnCenter,
            out Matrix  labelMatrix
        )
        {
            // Places a polygon's label by trying, in order: the first size inside the polygon, the
            // second size inside it, the first size outside along the edge if isPlaceOnEdge is
            // set, and the first size at the centre if isPlaceOnCenter is set. The result names
            // the variant that succeeded. The polygon becomes scan lines at half resolution, and
            // the inside searches use halved label sizes. Each success paints its rectangle in
            // placeColor and sets labelMatrix to a translation to its top-left.
            labelMatrix = new Matrix();
            bool isMaskUsed = IsUsedMask(maskArray);
            // The ScanLines grid is half the mask size in each direction, and the 0.5 scale maps
            // full-resolution polygon points into it, so CalcCenter and CalcBounds return
            // half-resolution values.
            ScanLines scanLines = new ScanLines(_Width / 2 - 1, _Height / 2 - 1, 10000);
            Matrix rotate = new Matrix();
            rotate.Scale(0.5f, 0.5f);
            scanLines.Matrix = rotate;

            foreach (Part part in primitive)
            {
                //	Не рисовать полигоны менее чем в три точки
                if (part.Count <= 2)
                {
                    // Parts with fewer than three points enclose no area and are left out of the
                    // scan lines.
                    continue;
                }

                scanLines.AddPolygon(part.Points);
            }

            scanLines.MakeScanLines();
            Point pointCenter = scanLines.CalcCenter();
            Rectangle rectangleBounds = scanLines.CalcBounds();
            _ColorMask = maskArray;

            //	Для варианта с обязательным размещением подписи на карте
            if (!(isPlaceOnEdge || isPlaceOnCenter))
            {
                // When no fallback outside the polygon is allowed, a polygon smaller than half of
                // both label sizes is rejected at once. Halves are compared because the bounds are
                // in half-resolution units: a 41-pixel-wide label has Width / 2 = 20 and needs
                // bounds at least 20 cells wide.
                if
                (
                    size_First.Width / 2 > rectangleBounds.Width ||
                    size_First.Height / 2 > rectangleBounds.Height
                )
                {
                    if (size_Second.IsEmpty)
                    {
                        return PolygonLabelType.NotPlaced;
                    }

                    if
                    (
                        size_Second.Width / 2 > rectangleBounds.Width ||
                        size_Second.Height / 2 > rectangleBounds.Height
                    )
                    {
                        return PolygonLabelType.NotPlaced;
                    }
                }
            }

            //	Первый вариант удовлетворяет размерам полигона
            if
            (
                size_First.Width / 2 <= rectangleBounds.Width &&
                size_First.Height / 2 <= rectangleBounds.Height
            )
            {
                // The label is searched as a half-resolution box of at least MIN_RECTANGLE_WIDTH
                // by MIN_RECTANGLE_HEIGHT cells, each side rounded up. The painted area is twice
                // the box, so an odd side reserves one extra pixel: 41 by 15 becomes a 21 by 8 box
                // and a 42 by 16 fill.
                int minWidthR = MIN_RECTANGLE_WIDTH;
                int minHeightR = MIN_RECTANGLE_HEIGHT;

                Size size = new Size
                (
                    Math.Max((size_First.Width + 1) / 2, minWidthR),
                    Math.Max((size_First.Height + 1) / 2, minHeightR)
                );

                // The returned point is already in full resolution, so it feeds the fill and the
                // matrix directly.
                if (_FindPlaceForPolygonLabel(out Point point, scanLines, size, pointCenter, rectangleBounds, isMaskUsed))
                {
                    _FillRectangle(point, new Size(size.Width * 2, size.Height * 2), placeColor);
                    labelMatrix.Translate(point.X, point.Y);
                    return PolygonLabelType.FirstInside;
                }
            }


            //	Второй вариант удовлетворяет размерам полигона
            if
            (
                !size_Second.IsEmpty &&
                size_Second.Width / 2 <= rectangleBounds.Width &&
                size_Second.Height / 2 <= rectangleBounds.Height
            )
            {

                // The second size goes through the same sizing and search as the first, and is
                // tried only when it is not empty.
                int minWidthR = MIN_RECTANGLE_WIDTH;
                int minHeightR = MIN_RECTANGLE_HEIGHT;

                Size size = new Size
                (
                    Math.Max((size_Second.Width + 1) / 2, minWidthR),
                    Math.Max((size_Second.Height + 1) / 2, minHeightR)
                );
                if (_FindPlaceForPolygonLabel(out Point point, scanLines, size, pointCenter, rectangleBounds, isMaskUsed))
                {
                    _FillRectangle(point, new Size(size.Width * 2, size.Height * 2), placeColor);
                    labelMatrix.Translate(point.X, point.Y);
                    return PolygonLabelType.SecondInside;
                }
            }


            //	Размещение снаружи полигона
            if (isPlaceOnEdge && _FindPlaceOnEdge(out Point point1, scanLines, size_First, iOnEdgeDistance))
            {
                // The edge variant uses the full first size. Its search returns a full-resolution
                // position already verified against the mask by _CheckRectangle.
                _FillRectangle(point1, size_First, placeColor);
                labelMatrix.Translate(point1.X, point1.Y);
                return PolygonLabelType.FirstOnEdge;
            }

            //	Размещение в центре полигона
            if (isPlaceOnCenter && _FindPlaceOnPolygonCenter(out Point point2, scanLines, size_First))
            {
                // The centre variant is the last one tried and needs only the area at the
                // polygon's centre to be free.
                _FillRectangle(point2, size_First, placeColor);
                labelMatrix.Translate(point2.X, point2.Y);
                return PolygonLabelType.FirstOnCenter;
            }

            return PolygonLabelType.NotPlaced;
        }

        //  Поиск места для подписи на полигонном объекте
        private bool _FindPlaceForPolygonLabel(out Point point, ScanLines scanLines, Size size, Point pointCenter, Rectangle rectangleBounds, bool isMaskUsed)
        {
            // Finds a box in the half-resolution grid, inside the polygon's scan lines and clear
            // of occupied mask pixels, preferring larger boxes first and then boxes nearer the
            // polygon's centre. Rows go bottom to top and columns right to left, while
            // _HeightLine[x] counts consecutive rows of column x that were inside and free. Each
            // completed box grows by one cell both ways, up to MAX_RECTANGLE_BORDER - 1 times;
            // after that, hits only narrow the search toward the centre.
            if (scanLines.LinesCount == 0)
            {
                point = Point.Empty;
                return false;
            }

            BitmapData bitmapData = _LockMaskBitmapData();

            try
            {
                unsafe
                {
                    int left = rectangleBounds.Left;
                    int top = rectangleBounds.Top;
                    int right = rectangleBounds.Right - 1;
                    int bottom = rectangleBounds.Bottom - 1;

                    ScanLine[] scanLinesLines = scanLines.Lines;

                    // Each half-resolution cell (x, y) is judged by two full-resolution pixels.
                    // Index y·pixPerRow + 2x is pixel (2x, 2y), since pixPerRow ints span two mask
                    // rows. Adding halfAlign reaches the pixel one row down and two columns right.
                    int pixPerRow = bitmapData.Stride / sizeof(UInt16);
                    int halfAlign = bitmapData.Stride / sizeof(UInt32) + 2;
                    var pixels = (int*)bitmapData.Scan0;

                    // width and height hold the box size minus one, the span from first to last
                    // cell; both grow by one with each enlargement.
                    int width = size.Width - 1;
                    int height = size.Height - 1;

                    //	Границы для сканирования полигона при длине и полигона
                    int widthR = width + MAX_RECTANGLE_BORDER;
                    // Centre target: the top-left of a box MAX_RECTANGLE_BORDER cells larger than
                    // the label, centred on the polygon's centre. Example: centre (100, 60), width
                    // 20 and height 7 give widthR 25 and heightR 12, so the target is (87, 54).
                    int heightR = height + MAX_RECTANGLE_BORDER;

                    //	Вычисление начальных координат для выбора центра записи
                    int xCenterRect = pointCenter.X - (widthR) / 2 - 1;
                    int yCenterRect = pointCenter.Y - heightR / 2;

                    //	Переменные для выбора подписи
                    int bestX = 0;
                    // bestWidthBorder counts successful enlargements. It stays 0 when no box of
                    // the starting size was found, which the method reports as failure.
                    int bestY = 0;
                    int bestWidthBorder = 0;

                    for (int i = left; i < right; i++)
                    {
                        // Column counters are reset across the polygon's bounds before the walk.
                        _HeightLine[i] = 0;
                    }

                    fixed (bool* colorMask = _ColorMask)
                    {
                        int index = scanLines.LinesCount - 1;

                        //	Смещение индекса к строке зоны видимоачти карты
                        for (; index >= 0; index--)
                        {
                            // Lines are consumed from the end of the array as y decreases, so the
                            // walk relies on them being ordered by ascending Y; this first step
                            // skips lines below the bottom row.
                            if (scanLinesLines[index].Y <= bottom)
                            {
                                break;
                            }
                        }

                        for (int y = bottom; y >= top; y--)
                        {
                            // right1 is the column cursor for this row. It only moves left across
                            // the row's spans, and every column it passes outside a span has its
                            // counter zeroed.
                            int right1 = right;

                            for (; index >= 0; index--)
                            {
                                //	Проверка, что сканируем часть объекта находящуюся на карте
                                if (scanLinesLines[index].Y < y)
                                {
                                    break;
                                }

                                int xEnd = scanLinesLines[index].EX;
                                int xStart = scanLinesLines[index].SX;

                                // Only spans overlapping the current left..right1 range matter;
                                // their left end is clipped to the search area.
                                if (xStart <= right1 && xEnd >= left)
                                {
                                    //	Вырезание части объекта на нарезанной карте
                                    if (xStart < left)
                                    {
                                        xStart = left;
                                    }

                                    //	Сброс _HeightLine в нули при выходе за границу объекта
                                    while (right1 > xEnd)
                                    {
                                        // Columns right of the span are outside the polygon in
                                        // this row, so their runs are broken.
                                        _HeightLine[right1] = 0;
                                        right1--;
                                    }

                                    // xEnd is reused as the leftmost column from which a full box
                                    // width still fits in the span; the stretch checks below run
                                    // only while right1 is to the right of it.
                                    xEnd = xStart + width + 1;
                                    while (right1 > xEnd)
                                    {
                                        //	Проверка текущей точки в маске и в объекте
                                        if (isMaskUsed)
                                        {
                                            // Occupied cells break their columns' runs. If the
                                            // occupied stretch reaches past xEnd, no box can start
                                            // in the rest of this span.
                                            while (colorMask[pixels[y * pixPerRow + (right1 << 1)] & 0xFFFF] ||
                                                   colorMask[pixels[y * pixPerRow + (right1 << 1) + halfAlign] & 0xFFFF])
                                            {
                                                _HeightLine[right1] = 0;
                                                if (right1-- < xEnd)
                                                {
                                                    goto _TPM_Label_End;
                                                }
                                            }
                                        }

                                        //	Проверка записи подписи на объекте
                                        if (isMaskUsed)
                                        {
                                            // right1 jumps left by almost a box width, and the
                                            // cells are then checked moving right. On an occupied
                                            // cell the remaining counters are reset, and the
                                            // window restarts just left of that cell. The span is
                                            // abandoned once a box no longer fits before xStart.
                                            right1 -= width - 2;
                                            int labelEnd = right1 + width - 2;
                                            for (; right1 <= labelEnd; right1++)
                                            {
                                                _HeightLine[right1] = 0;

                                                //	Проверка на пересечение записью маски
                                                if (colorMask[pixels[y * pixPerRow + (right1 << 1)] & 0xFFFF] ||
                                                    colorMask[pixels[y * pixPerRow + (right1 << 1) + halfAlign] & 0xFFFF])
                                                {
                                                    for (int k = right1; k <= labelEnd; k++)
                                                    {
                                                        _HeightLine[k] = 0;
                                                    }

                                                    if (right1 - width + 1 < xStart)
                                                    {
                                                        goto _TPM_Label_End;
                                                    }

                                                    labelEnd = right1 - 1;
                                                    right1 -= width - 1;
                                                }
                                            }

                                            right1 -= width - 1;
                                        }
                                        else
                                        {
                                            // With an all-false table the mask is never read; the
                                            // same stretch of width - 1 columns is zeroed without
                                            // any test.
                                            int dx = width - 1;

                                            while (dx > 0)
                                            {
                                                _HeightLine[right1] = 0;
                                                dx--;
                                                right1--;
                                            }
                                        }

                                        // Each free cell inside the span extends its column's run,
                                        // up to a cap of height. A column already at height whose
                                        // right neighbour's counter also equals height counts as a
                                        // fit.
                                        while (right1 >= xStart)
                                        {
                                            if (isMaskUsed &&
                                                (colorMask[pixels[y * pixPerRow + (right1 << 1)] & 0xFFFF] ||
                                                 colorMask[pixels[y * pixPerRow + (right1 << 1) + halfAlign] & 0xFFFF]))
                                            {
                                                break;
                                            }

                                            if (_HeightLine[right1] < height)
                                            {
                                                _HeightLine[right1]++;
                                            }
                                            else if (bestWidthBorder == MAX_RECTANGLE_BORDER - 1)
                                            {
                                                //	Лучший вариант
                                                if (y + height <= bottom) // поправка для getScrenGeom.LabelAreaRight При создании ScanLines даланной по высоте карты
                                                {
                                                    // At maximum size a fit counts only if the box stays
                                                    // above the search area's bottom. Each such fit
                                                    // shrinks the search area to a square of Chebyshev
                                                    // radius dist around the centre target, so every
                                                    // later fit is at least as central. Example: a fit
                                                    // at (95, 50) with target (87, 54) gives dist 8,
                                                    // limiting left to 79 and top to 46.
                                                    bestX = right1;
                                                    bestY = y;

                                                    //	Ограничиваем сегмент, где достаточно проверить
                                                    //	при следующих записях из-за того, что получилась выгодная
                                                    //	запись, отстоящая от предыдущей лучшей
                                                    //	на расстоянии, превышающая следующие записи

                                                    int dist = Math.Max(Math.Abs(right1 - xCenterRect),
                                                        Math.Abs(y - yCenterRect));

                                                    left = Math.Max(left, xCenterRect - dist);
                                                    right = Math.Min(right, xCenterRect + width + dist - 2);
                                                    top = Math.Max(top, yCenterRect - dist);
                                                    bottom = Math.Min(bottom, yCenterRect + height + dist - 2);

                                                    if (xStart < left)
                                                    {
                                                        xStart = left;
                                                    }
                                                }
                                            }
                                            else if (_HeightLine[right1 + 1] == height)
                                            {
                                                // Below maximum size, a fit records its position. It
                                                // then caps each counter at its right neighbour's
                                                // previous value, sweeping right to left, and grows
                                                // the box by one cell each way. The counter at
                                                // right1 is incremented again so the current column
                                                // keeps counting.
                                                bestX = right1;
                                                bestY = y;

                                                int prevHeight = 0;
                                                for (int i = right; i >= left; i--)
                                                {
                                                    int currHeight = _HeightLine[i];
                                                    if (currHeight > prevHeight)
                                                    {
                                                        _HeightLine[i] = prevHeight;
                                                    }

                                                    prevHeight = currHeight;
                                                }

                                                _HeightLine[right1]++;
                                                width++;
                                                height++;
                                                bestWidthBorder++;
                                            }

                                            right1--;
                                        }
                                    }
                                }

                                _TPM_Label_End: ;
                            }

                            // Columns left of the last span in this row are outside the polygon,
                            // so their runs end here.
                            while (right1 >= left)
                            {
                                _HeightLine[right1] = 0;
                                right1--;
                            }
                        }

                        if (bestWidthBorder == 0)
                        {
                            point = Point.Empty;
                            return false;
                        }

                        // The half-resolution fit is doubled and offset by bestWidthBorder pixels
                        // on both axes. Example: a fit at (30, 40) after two enlargements returns
                        // (62, 82).
                        point = new Point(
                            bestX * 2 + bestWidthBorder,  bestY * 2 + bestWidthBorder
                        );

                        return true;
                    }
                }
            }
            finally
            {
                _UnlockMaskBitmapData();
            }
        }

        //	Поиск места снаружи полигонов
        private bool _FindPlaceOnEdge(out Point point, ScanLines scanLines, Size size, int distance)
        {
            // Looks outside the polygon for a spot directly above or below its scan-line spans,
            // working in the half-resolution grid and verifying each candidate at full resolution
            // with _CheckRectangle. A candidate box is the label's half size plus distance cells
            // of margin on each side, and the cursor right1 is its right column. Rows go bottom to
            // top and columns right to left, and the first verified candidate wins.
            int widthHalf = ((size.Width + 1) / 2) + (distance << 1);
            // Example: width 41 and distance 3 give widthHalf = 21 + 6 = 27. The full-resolution
            // check then spans 27·2 - 12 = 42 pixels, starting at x = (right1 - 27 + 1 + 3)·2.
            int heightHalf = ((size.Height + 1) / 2) + (distance << 1);

            ScanLine[] scanLinesLines = scanLines.Lines;
            int index = scanLines.LinesCount - 1;
            Rectangle rectangleBounds = scanLines.CalcBounds();
            int left = Math.Max(rectangleBounds.Left, widthHalf);
            int right = Math.Min(rectangleBounds.Right + widthHalf, _Width / 2 - 1);

            // Rows run from one below the polygon's bounds to a box height above them, so boxes
            // directly under and on top of the polygon are both reachable.
            int top = Math.Max(rectangleBounds.Top - heightHalf, 0);
            int bottom = Math.Min(rectangleBounds.Bottom + 1, _Height / 2);

            if (left <= right)
            {
                Array.Clear(_HeightLine, left, right - left + 1);
            }

            // A box found under a span is accepted only if its top row is at most yCenter, which
            // keeps the whole box inside the half-resolution mask.
            int yCenter = _Height / 2 - heightHalf;

            //Смещение индекса к строке зоны видимоачти карты
            for (; index >= 0; index--)
            {
                if (scanLinesLines[index].Y <= bottom)
                {
                    break;
                }
            }

            // Walking upward, _HeightLine[x] is set to 2·heightHalf on a row inside a span and
            // drops by 2 on each later row outside. Reading 2 on an outside row means this row and
            // the heightHalf - 1 rows below it are outside while the row below them was inside, so
            // a box here rests on the polygon. A negative value met on entering a span means more
            // than heightHalf rows below are outside, so a box fits under this span.
            for (int y = bottom; y >= top; y--)
            {
                int right1 = right;
                while (index >= 0)
                {
                    //	Проверка, что сканируем часть объекта находящуюся на карте
                    if (scanLinesLines[index].Y < y)
                    {
                        break;
                    }

                    int xStart = scanLinesLines[index].SX;
                    // The index advances here, so each span is used once. xEnd is widened by
                    // widthHalf - 1 so that right1 names a box's right column and any box
                    // overlapping the span counts as inside.
                    int xEnd = scanLinesLines[index--].EX + widthHalf - 1;
                    if (xStart < left)
                    {
                        xStart = left;
                    }

                    while (right1 > xEnd)
                    {
                        if (_HeightLine[right1] == 2)
                        {
                            // A candidate resting on the polygon: its full-resolution top-left is
                            // inset by distance cells, and its size is the label's half size
                            // doubled.
                            if (_CheckRectangle((right1 - widthHalf + 1 + distance) * 2, (y + distance) * 2,
                                    (widthHalf * 2) - (distance * 4), (heightHalf * 2) - (distance * 4), true))
                            {
                                point = new Point((right1 - widthHalf + 1 + distance) * 2,
                                    (y + distance) * 2);
                                return true;
                            }
                        }

                        _HeightLine[right1] -= 2;
                        right1--;
                    }

                    while (right1 >= xStart)
                    {
                        if (_HeightLine[right1] < 0)
                        {
                            if (y <= yCenter)
                            {
                                // A candidate under the span starts one row lower, at y + 1.
                                if (_CheckRectangle((right1 - widthHalf + 1 + distance) * 2, ((y + 1 + distance) * 2),
                                        (widthHalf * 2) - (distance * 4), (heightHalf * 2) - (distance * 4), true))
                                {
                                    point = new Point((right1 - widthHalf + 1 + distance) * 2,
                                        (y + 1 + distance) * 2);
                                    return true;
                                }
                            }
                        }

                        _HeightLine[right1] = heightHalf * 2;
                        right1--;
                    }
                }

                while (right1 >= left)
                {
                    if (_HeightLine[right1] == 2)
                    {
                        if (_CheckRectangle((right1 - widthHalf + 1 + distance) * 2, (y + distance) * 2,
                                (widthHalf * 2) - (distance * 4), (heightHalf * 2) - (distance * 4), true))
                        {
                            point = new Point((right1 - widthHalf + 1 + distance) * 2, (y + distance) * 2);
                            return true;
                        }
                    }

                    _HeightLine[right1] -= 2;
                    right1--;
                }
            }

            point = Point.Empty;
            return false;
        }

        //	Поиск места для размещения в центре полигонального класса
        private bool _FindPlaceOnPolygonCenter(out Point point, ScanLines scanLines, Size size)
        {
            // Centres the full-size label on the doubled half-resolution centre. It is accepted if
            // it lies strictly inside the mask and _CheckRectangle finds it free. Example: centre
            // (60, 40) and size 41 by 15 give (120 - 20, 80 - 7) = (100, 73).
            Point pointCenter = scanLines.CalcCenter();
            point = new Point(
                pointCenter.X * 2 - size.Width / 2,
                pointCenter.Y * 2 - size.Height / 2
            );

            if (point.X < 0 || point.Y < 0 || point.X + size.Width >= _Width || point.Y + size.Height >= _Height)
            {
                point = Point.Empty;
                return false;
            }

            if (_CheckRectangle(point.X, point.Y, size.Width, size.Height, true))
            {
                return true;
            }

            point = Point.Empty;
            return false;
        }

        #endregion

        #region Подпись линейного объекта

        /// <summary>
        /// Размещает подпись линейного объекта
        /// </summary>
        public bool PlacePolylineLabel(
            bool[]              maskArray,
            int                 placeColor,
            Part                part,
            RectangleF[]        letterExtents,
            float               distance,
            float               radius,
            float               minCheckDistance,
            PolylineLabelDirection
                                direction,
            Matrix[]            letterMatrices
        )
        {
            // Places text along one polyline part, letter by letter. A chain of points spaced
            // radius apart is built, and every window of chainLength points is rated by
            // straightness and by closeness to the middle. Windows are taken best first: every
            // point must pass a disc test of radius checkRadius, and _PlaceLetters must fit the
            // letters along the window. Failures exclude every window sharing the failed point. On
            // success each letter's rotated box is painted.
            int lettersCount = letterExtents.Length;
            float labelLength = 0;
            for (int i = lettersCount - 1; i >= 0; --i)
            {
                labelLength += letterExtents[i].Width;
            }

            // One point per radius of scaled text length, plus one for the far end. Example:
            // letter widths summing to 80 with radius 10 give 80 · 1.2 / 10 = 9.6, rounded up to
            // 10, so chainLength is 11.
            int chainLength = (int)Math.Ceiling(labelLength * CHAIN_LENGTH_SCALE / radius) + 1;
            if (chainLength < MIN_CHAIN_LENGTH)
            {
                chainLength = MIN_CHAIN_LENGTH;
            }
            if (radius < MIN_CHECK_RADIUS)
            {
                throw new ArgumentException("Радиус не должен быть меньше " + MIN_CHECK_RADIUS, nameof(radius));
            }
            // A part shorter than the unscaled text cannot hold it, whatever its shape.
            if (part.Length() < labelLength)
            {
                return false;
            }

            // The discs are tested on a chain offset checkDist2 from the line, and the letters are
            // set checkDist1 further out from that chain. In every branch checkDist1 + checkDist2
            // equals distance, so the text always ends up distance from the line while the discs
            // may sit elsewhere.
            float checkDist1, checkDist2;
            int checkRadius;
            if (minCheckDistance > 0)
            {
                // With a positive minCheckDistance, the band within minCheckDistance of the line
                // is kept out of the discs, and distance itself must lie outside that band.
                if (distance < minCheckDistance && distance > -minCheckDistance)
                {
                    throw new ArgumentException(
                        "Расстояние distance должно превышать по модулю минимальное проверочное расстояние",
                        nameof(distance)
                    );
                }

                if (distance < 0)
                {
                    // Negative side: if the disc would reach into the band, its centre moves away
                    // from the line and its radius shrinks. Its near edge then touches
                    // -minCheckDistance while its far edge stays at distance - radius. Example:
                    // distance -8, radius 10 and minimum 2 give checkDist1 = 2, checkDist2 = -10
                    // and checkRadius 8, so the disc spans -18 to -2.
                    if (distance + radius > -minCheckDistance)
                    {
                        checkDist1 = (distance + radius + minCheckDistance) * HALF;
                        checkDist2 = distance - checkDist1;
                        checkRadius = (int)(radius - checkDist1);
                    }
                    else
                    {
                        checkDist1 = 0;
                        checkDist2 = distance;
                        checkRadius = (int)radius;
                    }
                }
                else
                {
                    // Positive side, mirrored: distance 8, radius 10 and minimum 2 give checkDist1
                    // = -2, checkDist2 = 10 and checkRadius 8, so the disc spans 2 to 18.
                    if (distance - radius < minCheckDistance)
                    {
                        checkDist1 = (distance - radius - minCheckDistance) * HALF;
                        checkDist2 = distance - checkDist1;
                        checkRadius = (int)(radius + checkDist1);
                    }
                    else
                    {
                        checkDist1 = 0;
                        checkDist2 = distance;
                        checkRadius = (int)radius;
                    }
                }
            }
            else if (minCheckDistance == 0)
            {
                // With no minimum, text within half a radius of the line keeps the discs on the
                // line itself, shrunk by the offset: distance 3 and radius 10 give checkRadius 7.
                // Otherwise the discs follow the text at full radius.
                if (distance < radius * HALF && distance > -radius * HALF)
                {
                    checkDist1 = distance;
                    checkDist2 = 0;
                    checkRadius = (int)(radius - Math.Abs(distance));
                }
                else
                {
                    checkDist1 = 0;
                    checkDist2 = distance;
                    checkRadius = (int)radius;
                }
            }
            else
            {
                throw new ArgumentException(
                    "Минимальное расстояние от линии, на котором осуществляется проверка не должно быть отрицательным",
                    nameof(minCheckDistance)
                );
            }


            var chain = new Chain();
            // With discs on the line, one chain serves every direction. LeftToRight lets
            // _PrepareChain mark each window forward or backward depending on which of its ends
            // lies further left.
            if (checkDist2 == 0)
            {
                _BuildChain(part, chain, radius, 0, false);
                switch (direction)
                {
                    case PolylineLabelDirection.ForwardOnly:
                        _PrepareChain(chain, radius, chainLength, true, false, false);
                        break;
                    case PolylineLabelDirection.Backward:
                        _PrepareChain(chain, radius, chainLength, false, true, false);
                        break;
                    case PolylineLabelDirection.LeftToRight:
                        _PrepareChain(chain, radius, chainLength, true, true, true);
                        break;
                    case PolylineLabelDirection.ForwardLeftToRight:
                        _PrepareChain(chain, radius, chainLength, true, false, true);
                        break;
                }
            }
            else
            {
                switch (direction)
                {
                    case PolylineLabelDirection.ForwardOnly:
                        _BuildChain(part, chain, radius, checkDist2, false);
                        _PrepareChain(chain, radius, chainLength, true, false, false);
                        break;
                    case PolylineLabelDirection.Backward:
                        _BuildChain(part, chain, radius, checkDist2, false);
                        _PrepareChain(chain, radius, chainLength, false, true, false);
                        break;
                    case PolylineLabelDirection.LeftToRight:
                        _BuildChain(part, chain, radius, checkDist2, false);
                        // LeftToRight with offset discs adds a second subchain, built with the
                        // opposite offset and reversed. Both subchains are prepared forward-only
                        // with the left-to-right test, so each keeps only its windows that run
                        // left to right.
                        _BuildChain(part, chain, radius, -checkDist2, true);
                        _PrepareChain(chain, radius, chainLength, true, false, true);
                        break;
                    case PolylineLabelDirection.ForwardLeftToRight:
                        _BuildChain(part, chain, radius, checkDist2, false);
                        _PrepareChain(chain, radius, chainLength, true, false, true);
                        break;
                }
            }

            // Windows are visited in descending quality; each window's Quality is stored on its
            // first section.
            chain.UpdateSortIndex();
            _ColorMask = maskArray;

            //	Размещение
            PointF[] chainPart = new PointF[chainLength];

            for (int i = 0; i < chain.Count; i++)
            {
                // IsChecked caches disc tests that passed, so a point shared by several windows is
                // tested only once per call.
                chain.Sections[i].IsChecked = false;
            }

            for (int i = 0; i < chain.Count; i++)
            {
                int indexFwd = chain.SortIndex[i];
                if
                (
                    chain.Sections[indexFwd].Type == ChainSectionTypes.FwdLabel ||
                    chain.Sections[indexFwd].Type == ChainSectionTypes.BwdLabel
                )
                {
                    if (!chain.Sections[indexFwd].IsChecked)
                    {
                        // The window's first point is tested before the rest. On failure, every
                        // window containing this point, back to the subchain's separator, is
                        // marked NoLabel so later iterations skip it.
                        if
                        (
                            !_CheckCircle(
                                    (int)(chain.Sections[indexFwd].X + HALF),
                                    (int)(chain.Sections[indexFwd].Y + HALF),
                                    checkRadius
                            )
                        )
                        {
                            int iStart = indexFwd - chainLength;
                            if (iStart < 0)
                            {
                                iStart = 0;
                            }

                            // Example: with chainLength 11, a failure at index 40 marks starts 40
                            // down to 30, the eleven windows that cover index 40.
                            for (int j = indexFwd; j > iStart; j--)
                            {
                                if (chain.Sections[j].Type == ChainSectionTypes.Separator)
                                {
                                    goto _PPL_0;
                                }

                                chain.Sections[j].Type = ChainSectionTypes.NoLabel;
                            }

                            continue;
                        }

                        chain.Sections[indexFwd].IsChecked = true;
                    }

                    // The remaining points are tested from the far end back. A failure at indexFwd
                    // + j excludes the windows covering that point in the same way and abandons
                    // this window.
                    for (int j = chainLength - 1; j > 0; j--)
                    {
                        if (!chain.Sections[indexFwd + j].IsChecked)
                        {
                            if
                            (   // Причиной залива дубликатов подписи может быть только отсутствие такого вызова.
                                !_CheckCircle(
                                    (int)(chain.Sections[indexFwd + j].X + HALF),
                                    (int)(chain.Sections[indexFwd + j].Y + HALF),
                                    checkRadius
                                 )
                            )
                            {
                                int iStart = indexFwd + j - chainLength;
                                if (iStart < 0)
                                {
                                    iStart = 0;
                                }

                                for (int k = indexFwd + j; k > iStart; k--)
                                {
                                    if (chain.Sections[k].Type == ChainSectionTypes.Separator)
                                    {
                                        goto _PPL_0;
                                    }

                                    chain.Sections[k].Type = ChainSectionTypes.NoLabel;
                                }

                                goto _PPL_0;
                            }

                            chain.Sections[indexFwd + j].IsChecked = true;
                        }
                    }

                    // Windows never cross a separator, because _PrepareChain marks as starts only
                    // sections with at least chainLength points before the next separator.
                    for (int j = 0; j < chainLength; j++)
                    {
                        chainPart[j] = (PointF)chain.Sections[indexFwd + j];
                    }

                    // Backward windows are reversed, so the letters run from the window's other
                    // end.
                    if (chain.Sections[indexFwd].Type == ChainSectionTypes.BwdLabel)
                    {
                        Array.Reverse(chainPart);
                    }

                    // A failed attempt may already have written some entries of letterMatrices;
                    // only a successful call leaves a complete set.
                    if (_PlaceLetters(chainPart, letterExtents, radius, checkDist1, letterMatrices))
                    {
                        for (int j = 0; j < lettersCount; j++)
                        {
                            // Elements 0 and 1 are the letter's unit direction, and 4 and 5 are
                            // its translation. Applying the matrix to the letter's top-left (Left,
                            // Top) gives the corner from which its rotated box is painted, Width
                            // along the direction and Height across it.
                            float dirX = letterMatrices[j].Elements[0];
                            float dirY = letterMatrices[j].Elements[1];
                            float textX = letterExtents[j].Left;
                            float textY = letterExtents[j].Top;
                            float sx = letterMatrices[j].Elements[4] + textX * dirX - textY * dirY;
                            float sy = letterMatrices[j].Elements[5] + textX * dirY + textY * dirX;
                            _FillRotatedRectangle(sx, sy, dirX, dirY, letterExtents[j].Width,
                                letterExtents[j].Height, placeColor);
                        }

                        return true;
                    }
                }

                _PPL_0: ;
            }

            return false;
        }

        //  Строит скользящую цепочку, начиная с точки part, содержащую опрелённое
        //  количество звеньев, на каждом по переменной длины
        private void _BuildChain(Part part, Chain chain, float step, float shift, bool isReverse)
        {
            //	Построение цепочки равноудалённых точек
            PointF[] chainPoints = part.BuildChain(step, shift);

            // Appends one subchain to chain: the points Part.BuildChain returns for this step and
            // offset, reversed if requested, followed by a Separator section. The radius given to
            // BeginSubchain is 0, so the subchain's cycle size is 0.
            chain.BeginSubchain(step, 0);

            if (isReverse)
            {
                Array.Reverse(chainPoints);
            }

            foreach (PointF p in chainPoints)
            {
                chain.AddSection(p.X, p.Y);
            }

            chain.EndSubchain();
        }

        // Выставление метки скользящей цепочки
        //	(переупорядочение только вариантов для надписи)
        //		chain - цепочка точек на линии со значением для каждой точки, ChainSection.isFwdLabel, 
        //                - допускается размещение для прямой или обратного направлением
        //		step - дискретность цепочки выбранных точек
        //		labelLength - длина подписи в точках
        //		isFwd - true, если цепочка в прямом направлении
        //		isBwd - true, если цепочка в обратном направлении
        private void _PrepareChain(Chain chain, float step, int labelLength, bool isFwd, bool isBwd, bool isLeftToRight)
        {
            // Rates every window start of every subchain and marks it FwdLabel, BwdLabel or
            // NoLabel; starts without labelLength points before their separator all become
            // NoLabel. Quality = -|start + end - (first + last)| + bendScale · (sum of dot
            // products of consecutive step vectors in the window), so centred windows on straight
            // stretches score highest.
            ChainSection[] chainSections = chain.Sections;
            int sectionsCount = chain.Count;
            // A straight joint's dot product is about step², so dividing by step² makes each
            // straight joint worth about BEND_WEIGHT; turns add less, and turns sharper than a
            // right angle subtract.
            float bendScale = BEND_WEIGHT / (step * step);

            for (int i = 0; i < sectionsCount; i++)
            {
                //	Движение по одной подпроблеме, остальные пропуск точки
                //	Сегменты, которые равны или длиннее подписи
                if (chainSections[i].Type != ChainSectionTypes.Separator)
                {
                    // s walks to the separator that closes this subchain. Running past Count
                    // without finding one throws, so every subchain must end with a Separator.
                    int s = i + 1;
                    while (chainSections[s].Type != ChainSectionTypes.Separator)
                    {
                        s++;
                        if (s > sectionsCount)
                        {
                            throw new Exception();
                        }
                    }

                    if (s - i >= labelLength)
                    {
                        // center is the subchain's first plus last index, twice its midpoint, and
                        // is compared with start + end of each window. Example: for a subchain of
                        // indices 0 to 19 and windows of 5, center is 19. Start 7 ends at 11, off
                        // by 1; start 0 ends at 4, off by 15.
                        int center = i + s - 1;

                        //	Подсчёт корректирующего поправочного коэффициента
                        double dC = 0;
                        // Primes the sliding sum with the joints of the first window, all but its
                        // last. Each window then adds its newest joint and, after rating, drops
                        // its oldest, so a window of labelLength points always sums labelLength -
                        // 2 joints.
                        for (int j = i + 2; j < i + labelLength - 1; j++)
                        {
                            dC += (chainSections[j].X - chainSections[j - 1].X) *
                                  (chainSections[j - 1].X - chainSections[j - 2].X) +
                                  (chainSections[j].Y - chainSections[j - 1].Y) *
                                  (chainSections[j - 1].Y - chainSections[j - 2].Y);
                        }

                        for (int spoint = i + labelLength - 1; spoint < s; spoint++)
                        {
                            //	Подсчёт поправочного коэффициента
                            dC += (chainSections[spoint].X - chainSections[spoint - 1].X) *
                                  (chainSections[spoint - 1].X - chainSections[spoint - 2].X) +
                                  (chainSections[spoint].Y - chainSections[spoint - 1].Y) *
                                  (chainSections[spoint - 1].Y - chainSections[spoint - 2].Y);


                            //	Определение предпочтительности данного варианта
                            chainSections[i].Quality = -Math.Abs(i + spoint - center) + (float)dC * bendScale;

                            //	Сохранение направления надписи в цепочке
                            if (isLeftToRight)
                            {
                                // Left-to-right mode compares the window's first and last x. The
                                // window is marked forward when it runs right and backward when it
                                // runs left, unless that direction is disabled.
                                if (chainSections[i].X < chainSections[spoint].X)
                                {
                                    chainSections[i].Type = isFwd ? ChainSectionTypes.FwdLabel : ChainSectionTypes.NoLabel;
                                }
                                else
                                {
                                    chainSections[i].Type = isBwd ? ChainSectionTypes.BwdLabel : ChainSectionTypes.NoLabel;
                                }
                            }
                            else if (isFwd)
                            {
                                chainSections[i].Type = ChainSectionTypes.FwdLabel;
                            }
                            else if (isBwd)
                            {
                                chainSections[i].Type = ChainSectionTypes.BwdLabel;
                            }
                            else
                            {
                                chainSections[i].Type = ChainSectionTypes.NoLabel;
                            }

                            dC -= (chainSections[i + 2].X - chainSections[i + 1].X) *
                                  (chainSections[i + 1].X - chainSections[i].X) +
                                  (chainSections[i + 2].Y - chainSections[i + 1].Y) *
                                  (chainSections[i + 1].Y - chainSections[i].Y);

                            // i doubles as the window start, so advancing it here slides the
                            // window; after the loop, i is the first start with too few points
                            // left.
                            i++;
                        }
                    }

                    // Leftover starts, including the whole subchain when it is shorter than
                    // labelLength, are excluded. The outer loop's increment then steps over the
                    // separator.
                    while (i < s)
                    {
                        chainSections[i++].Type = ChainSectionTypes.NoLabel;
                    }
                }
            }
        }

        /// <summary>
        /// Размещение текста подписи по заданным координатам вдоль скользящей цепочки
        /// </summary>
        /// <param name="points">Скользящая цепочка</param>
        /// <param name="lettersExtents">Размер букв в подписи</param>
        /// <param name="step">Шаг скользящей цепочки</param>
        /// <param name="labelOffset">Смещение подписи от линии</param>
        /// <param name="letterMatrices">Массив матриц для размещения букв</param>
        private bool _PlaceLetters(PointF[] points, RectangleF[] lettersExtents,
            float step, float labelOffset, Matrix[] letterMatrices)
        {
            // Lays the letters one after another along the window's points. For each letter it
            // searches forward from the current segment for the point where the letter's width
            // fits as a chord from the current pen position, testing from points offset by the
            // upper and lower letter extents. It fails when the points run out, when a chord
            // cannot reach, or when a letter would turn more than a right angle from the previous
            // one.
            int pointCount = points.Length;
            int lettersCount = lettersExtents.Length;

            //	Начальные условия
            float cx, cy;
            cx = points[0].X;
            cy = points[0].Y;

            // Initial direction from the first segment, divided by step so it is a unit vector
            // when the points lie step apart.
            float dx = (points[1].X - points[0].X) / step;
            float dy = (points[1].Y - points[0].Y) / step;

            float upperHeight_Prev = 0;
            float lowerHeight_Prev = 0;
            int startCPoint = 1;

            //	Размещение букв подписи
            for (int i = 0; i < lettersCount; ++i)
            {
                // The previous direction, kept for the turn check once this letter is aligned.
                float ndx = dx;
                float ndy = dy;

                // The extents used for this letter are the larger Top and the smaller Bottom of it
                // and the previous letter, both shifted by labelOffset.
                if (lettersExtents[i].Top > upperHeight_Prev)
                {
                    upperHeight_Prev = lettersExtents[i].Top;
                }

                if (lettersExtents[i].Bottom < lowerHeight_Prev)
                {
                    lowerHeight_Prev = lettersExtents[i].Bottom;
                }

                upperHeight_Prev += labelOffset;
                lowerHeight_Prev += labelOffset;

                float right = lettersExtents[i].Right;
                float letterWidth = lettersExtents[i].Width;


                // A and B are the pen position moved along the normal by the upper and lower
                // extents. The letter fits where the next pen point on the polyline lies
                // sqrt(letterWidth2) from A and more than sqrt(letterWidthS2) from B.
                float letterWidth2 = letterWidth * letterWidth + upperHeight_Prev * upperHeight_Prev;
                float letterWidthS2 = letterWidth * letterWidth + lowerHeight_Prev * lowerHeight_Prev;
                float cxA = cx - dy * upperHeight_Prev;
                float cyA = cy + dx * upperHeight_Prev;
                float cxB = cx - dy * lowerHeight_Prev;
                float cyB = cy + dx * lowerHeight_Prev;

                bool isAligned = false;

                float pointX1 = points[startCPoint - 1].X;
                float pointY1 = points[startCPoint - 1].Y;
                for (; startCPoint < pointCount; startCPoint++)
                {
                    float pointX2 = pointX1;
                    float pointY2 = pointY1;
                    pointX1 = points[startCPoint].X;
                    pointY1 = points[startCPoint].Y;

                    // Solving |P + t(Q - P) - A|² = letterWidth2 on the segment from the previous
                    // point P to Q gives a·t² - 2b·t + c = 0. A negative discriminant means the
                    // segment's line never comes that far from A, and placement fails. The larger
                    // root (b + √d) / a is taken; a root at or below 1 lies within this segment.
                    double a1 = (pointX1 - pointX2) * (pointX1 - pointX2) + (pointY1 - pointY2) * (pointY1 - pointY2);
                    double b1 = (pointX1 - pointX2) * (cxA - pointX2) + (pointY1 - pointY2) * (cyA - pointY2);
                    double c1 = (cxA - pointX2) * (cxA - pointX2) + (cyA - pointY2) * (cyA - pointY2) - letterWidth2;
                    double d1 = b1 * b1 - a1 * c1;

                    if (d1 < 0)
                    {
                        return false;
                    }

                    double w1 = b1 + Math.Sqrt(d1);
                    if (w1 <= a1)
                    {
                        w1 /= a1;
                        cx = (float)(pointX2 + w1 * (pointX1 - pointX2));
                        cy = (float)(pointY2 + w1 * (pointY1 - pointY2));

                        // The point is accepted only if it also lies farther from B than the lower
                        // extent requires. The direction is then the chord from A, rotated by the
                        // angle whose tangent is upperHeight_Prev / letterWidth and divided by
                        // letterWidth2. This yields a unit vector, because the chord's squared
                        // length is letterWidth2.
                        if ((cx - cxB) * (cx - cxB) + (cy - cyB) * (cy - cyB) > letterWidthS2)
                        {
                            //	Найдена точка для выравнивания буквы, определение вектора направления буквы
                            dx = ((cx - cxA) * letterWidth - (cy - cyA) * upperHeight_Prev) / letterWidth2;
                            dy = ((cy - cyA) * letterWidth + (cx - cxA) * upperHeight_Prev) / letterWidth2;
                            isAligned = true;
                        }

                        break;
                    }
                }

                if (startCPoint == pointCount)
                {
                    return false;
                }

                // Otherwise the point is found the same way from B with the lower extent,
                // restarting at the same segment, and the direction is derived from B.
                if (!isAligned)
                {
                    pointX1 = points[startCPoint - 1].X;
                    pointY1 = points[startCPoint - 1].Y;
                    for (; startCPoint < pointCount; startCPoint++)
                    {
                        float pointX0 = pointX1;
                        float pointY0 = pointY1;
                        pointX1 = points[startCPoint]
                            .X;
                        pointY1 = points[startCPoint]
                            .Y;

                        double a2 = (pointX1 - pointX0) * (pointX1 - pointX0) + (pointY1 - pointY0) * (pointY1 - pointY0);
                        double b2 = (pointX1 - pointX0) * (cxB - pointX0) + (pointY1 - pointY0) * (cyB - pointY0);
                        double c2 = (cxB - pointX0) * (cxB - pointX0) + (cyB - pointY0) * (cyB - pointY0) - letterWidthS2;
                        double d2 = b2 * b2 - a2 * c2;
                        if (d2 < 0)
                        {
                            return false;
                        }

                        double w2 = b2 + Math.Sqrt(d2);
                        if (w2 <= a2)
                        {
                            w2 /= a2;
                            cx = (float)(pointX0 + w2 * (pointX1 - pointX0));
                            cy = (float)(pointY0 + w2 * (pointY1 - pointY0));
                            dx = ((cx - cxB) * letterWidth - (cy - cyB) * lowerHeight_Prev) / letterWidthS2;
                            dy = ((cy - cyB) * letterWidth + (cx - cxB) * lowerHeight_Prev) / letterWidthS2;
                            break;
                        }
                    }

                    if (startCPoint == pointCount)
                    {
                        return false;
                    }
                }

                // A letter turning more than 90° from the previous one rejects the whole window.
                if (ndx * dx + ndy * dy < 0)
                {
                    return false;
                }

                // Maps letter coordinates onto the map: rotation by (dx, dy), and a translation
                // that puts the letter's Right edge at the pen point and its baseline labelOffset
                // along the normal (-dy, dx). startCPoint never moves back, so the letters advance
                // monotonically along the points.
                letterMatrices[i] = new Matrix
                (
                    dx, dy, -dy, dx,
                    cx - dx * right - dy * labelOffset,
                    cy - dy * right + dx * labelOffset
                );

                // The current letter's raw extents become the previous letter's extents for the
                // next iteration.
                upperHeight_Prev = lettersExtents[i].Top;
                lowerHeight_Prev = lettersExtents[i].Bottom;
            }

            return true;
        }

        #endregion

        #region Подпись точечного объекта вдоль линии

        /// <summary>
        /// Построение списка позиций подписи точечных объектов вдоль линейного объекта
        /// </summary>
        private void _PolylineFindCenterRectanglePositions(
            System.Collections.Generic.List<RectanglePosition>
                rectanglePositionsList,
            System.Collections.Generic.ICollection<PointF> line,
            float rectangleWidth,
            float step,
            double shift)
        {
            // Adds one candidate per pair of chain points count steps apart, where count is the
            // rectangle width in steps and at least 1. Each rectangle's start corner is placed so
            // its width is centred on the chord's midpoint, along the chord's unit direction.
            // Example: width 30 and step 10 give count 3, pairing points i and i + 3. The position
            // difference goes into Quality, which _PrepareRectanglePositions later overwrites.
            Lines.ChainPointF[] chainPoints = line.BuildChainWithPositions(step, shift);
            int count = (int)Math.Max(Math.Round(rectangleWidth / step), 1);
            // Too few points for a single pair add nothing.
            if (chainPoints.Length < count + 1)
            {
                return;
            }

            for (int i = 0; i + count < chainPoints.Length; ++i)
            {
                //	Позиция начала области
                Lines.ChainPointF p0 = chainPoints[i];
                Lines.ChainPointF p1 = chainPoints[i + count];
                double dx = p1.X - p0.X;
                double dy = p1.Y - p0.Y;
                double length = Math.Sqrt(dx * dx + dy * dy);
                // Coincident endpoints have no direction and are skipped.
                if (length != 0)
                {
                    double invLength = 1.0 / length;
                    rectanglePositionsList.Add(new RectanglePosition(
                        (float)((p0.X + p1.X) * 0.5 - dx * rectangleWidth * invLength * 0.5),
                        (float)((p0.Y + p1.Y) * 0.5 - dy * rectangleWidth * invLength * 0.5),
                        (float)(dx * invLength),
                        (float)(dy * invLength),
                        (p0.Position + p1.Position) * 0.5f,
                        p1.Position - p0.Position
                    ));
                }
            }
        }

        //	Определение лучших позиций для подписи точечных объектов
        private void _PrepareRectanglePositions(
            System.Collections.Generic.List<RectanglePosition>
                rectanglePositionsList,
            float polylineLength,
            float width,
            float yOffset,
            bool isFwd,
            bool isBwd,
            bool isLToR)
        {
            // Rates each candidate with a tent over the line length and orients it: quality is L/2
            // - |position - L/2|, peaking at the middle and 0 at either end. Example: L = 200 and
            // position 60 give 60. A candidate whose needed direction is disabled gets quality 0,
            // which PlacePolylineSymbol treats as unusable.
            for (int i = rectanglePositionsList.Count - 1; i >= 0; i--)
            {
                // RectanglePosition is a struct, so p is a copy; the write-back at the end of the
                // loop is what stores the changes.
                RectanglePosition p = rectanglePositionsList[i];
                p.Quality = (polylineLength * HALF) - Math.Abs(p.Position - polylineLength * HALF);
                if (isLToR)
                {
                    // A non-negative NX already reads left to right, so the start is moved yOffset
                    // along the normal (-NY, NX).
                    if (p.NX >= 0)
                    {
                        if (isFwd)
                        {
                            p.SX +=
                                -p.NY *
                                yOffset;
                            p.SY +=
                                p.NX *
                                yOffset;
                        }
                        else
                        {
                            p.Quality = 0;
                        }
                    }
                    else if (isBwd)
                    {
                        // Backward: the start moves to the rectangle's other end and yOffset along
                        // the reversed direction's normal, and the direction is negated, so the
                        // candidate is described from its far end.
                        p.SX += p.NX * width +
                                p.NY * yOffset;
                        p.SY += p.NY * width -
                                p.NX * yOffset;
                        p.NX = -p.NX;
                        p.NY = -p.NY;
                    }
                    else
                    {
                        p.Quality = 0;
                    }
                }
                else
                {
                    if (isFwd)
                    {
                        p.SX +=
                            -p.NY *
                            yOffset;
                        p.SY +=
                            p.NX *
                            yOffset;
                    }
                    else if (isBwd)
                    {
                        p.SX += p.NX * width +
                                p.NY * yOffset;
                        p.SY += p.NY * width -
                                p.NX * yOffset;
                        p.NX = -p.NX;
                        p.NY = -p.NY;
                    }
                    else
                    {
                        p.Quality = 0;
                    }
                }

                rectanglePositionsList[i] = p;
            }
        }

        //	Размещение подписи точечного объекта вдоль линейного объекта
        public bool PlacePolylineSymbol(
            bool[]                          maskArray,
            int                             placeColor,
            Part                            part,
            RectangleF                      symbolBounds,
            float                           distance,
            float                           step,
            PolylineLabelDirection          direction,
            PolylineLabelAlignment          alignment,
            out Matrix                      symbolMatrix
        )
        {
            // Places one symbol along a polyline part. It builds candidate rectangles along an
            // offset chain and rates them by closeness to the middle of the part. The best one
            // that _CheckRotatedRectangle finds free is painted with _FillRotatedRectangle.
            // symbolMatrix maps symbol coordinates onto that rectangle, or is the identity when
            // nothing fits.
            _ColorMask = maskArray;
            System.Collections.Generic.List<RectanglePosition> rectanglePositionsList =
                new System.Collections.Generic.List<RectanglePosition>();

            float lineLength = (float)part.Length();

            // labelShift is the chain's offset from the line for the chosen alignment. Example:
            // bounds Top -6, Bottom 4 and distance 5 give 5 - (-1) = 6 for AlignCenter, -5 - 4 =
            // -9 for AboveLine, and 5 - (-6) = 11 for BelowLine.
            double labelShift;
            switch (alignment)
            {
                case PolylineLabelAlignment.AlignCenter:
                    labelShift = distance - ((symbolBounds.Bottom + symbolBounds.Top) * HALF);
                    break;

                case PolylineLabelAlignment.AboveLine:
                    labelShift = -distance - symbolBounds.Bottom;
                    break;

                case PolylineLabelAlignment.BelowLine:
                    labelShift = distance - symbolBounds.Top;
                    break;
                default:
                    throw new ArgumentException(string.Format("Параметр alignment принимает недопустимое значение {0}", alignment));
            }

            //	Этот хак позволяет размещать одну подпись одновременно в двух противоположных направлениях таким образом,
            //	что сначала размещается по направлению линии. Если размещение не удачно, то производится попытка размещения,
            //	но в противоположном направлении. Например, размещение только в одном направлении линии дало бы невозможность размещения
            //	даже одной подписи, но данный хак помогает во многих случаях, если не во всех.
            if (direction == PolylineLabelDirection.LeftToRight && labelShift != 0)
            {
                _PolylineFindCenterRectanglePositions(rectanglePositionsList, part, symbolBounds.Width, step,
                    labelShift);

                // The reversed copy yields candidates running the other way. Both sets are
                // prepared forward-only in left-to-right mode, so each keeps only its
                // left-to-right candidates.
                PointF[] reversedLine = new PointF[part.Count];
                part.CopyTo(reversedLine, 0);
                Array.Reverse(reversedLine);

                _PolylineFindCenterRectanglePositions(rectanglePositionsList, reversedLine, symbolBounds.Width, step,
                    labelShift);

                // The tent quality is symmetric about the middle of the line, so both candidate
                // sets are rated on the same scale.
                _PrepareRectanglePositions(rectanglePositionsList, lineLength, symbolBounds.Width,
                    -symbolBounds.Height * HALF, true, false, true);
            }
            else
            {
                _PolylineFindCenterRectanglePositions(rectanglePositionsList, part, symbolBounds.Width, step,
                    labelShift);

                switch (direction)
                {
                    case PolylineLabelDirection.LeftToRight:
                        _PrepareRectanglePositions(rectanglePositionsList, lineLength, symbolBounds.Width,
                            -symbolBounds.Height * HALF, true, true, true);
                        break;
                    case PolylineLabelDirection.ForwardLeftToRight:
                        _PrepareRectanglePositions(rectanglePositionsList, lineLength, symbolBounds.Width,
                            -symbolBounds.Height * HALF, true, false, true);
                        break;
                    case PolylineLabelDirection.ForwardOnly:
                        _PrepareRectanglePositions(rectanglePositionsList, lineLength, symbolBounds.Width,
                            -symbolBounds.Height * HALF, true, false, false);
                        break;
                    case PolylineLabelDirection.Backward:
                        _PrepareRectanglePositions(rectanglePositionsList, lineLength, symbolBounds.Width,
                            -symbolBounds.Height * HALF, false, true, false);
                        break;
                    default:
                        throw new ArgumentException(string.Format("Параметр direction принимает недопустимое значение {0}", direction));
                }
            }

            // The list is sorted by descending quality, so the first non-positive quality ends the
            // search: every later candidate is unusable too.
            rectanglePositionsList.Sort(delegate(RectanglePosition l, RectanglePosition r) { return -l.Quality.CompareTo(r.Quality); });
            for (int i = 0; i < rectanglePositionsList.Count; ++i)
            {
                RectanglePosition pos = rectanglePositionsList[i];
                if (pos.Quality <= 0)
                {
                    break;
                }

                if (_CheckRotatedRectangle(pos.SX, pos.SY, pos.NX, pos.NY, symbolBounds.Width, symbolBounds.Height))
                {
                    _FillRotatedRectangle(pos.SX, pos.SY, pos.NX, pos.NY, symbolBounds.Width, symbolBounds.Height,
                        placeColor);

                    // Rotation by the candidate's direction plus translation to its start corner,
                    // matching the rectangle just painted.
                    symbolMatrix = new Matrix(pos.NX, pos.NY, -pos.NY, pos.NX, pos.SX, pos.SY);
                    return true;
                }
            }

            symbolMatrix = new Matrix();
            return false;
        }

        #endregion

        /// <summary>
        /// Growable array of chain sections holding several subchains, each closed by a Separator,
        /// plus an index array sorted by descending Quality. Fields are public and are written
        /// directly by PlacePolylineLabel and _PrepareChain. Count, not Sections.Length, marks the
        /// used part.
        /// </summary>
        private class Chain : IComparer<int>
        {
            private const int INITIAL_CAPACITY = 100;

            public ChainSection[] Sections;
            public int Count;
            public int[] SortIndex;
            /// <summary>
            /// Index of the current subchain's first section, the earliest section
            /// AddSectionAntiCycle looks back to.
            /// </summary>
            private int _FirstSection;
            private float _Step;
            /// <summary>
            /// Number of sections in a loop of the radius given to BeginSubchain; 0 when that
            /// radius is 0.
            /// </summary>
            private int _CycleSize;
            private double _InvStep;

            public Chain()
            {
                Sections = new ChainSection[INITIAL_CAPACITY];
                SortIndex = null;
                Count = 0;
            }

            /// <summary>
            /// Starts a new subchain at the current end; step and radius set the spacing used by
            /// the loop check. Example: radius 20 and step 5 give a cycle size of (int)(2π·20/5) =
            /// 25.
            /// </summary>
            public void BeginSubchain(float step, float radius)
            {
                _FirstSection = Count;
                _Step = step;
                _InvStep = 1 / step;
                _CycleSize = (int)(2 * Math.PI * radius / step);
            }

            /// <summary>
            /// Closes the subchain with a Separator at (0, 0), doubling the array when it is full.
            /// Separators stop window scans in PlacePolylineLabel and _PrepareChain.
            /// </summary>
            public void EndSubchain()
            {
                if (Count >= Sections.Length)
                {
                    Array.Resize(ref Sections, Sections.Length * 2);
                }

                Sections[Count].X = 0;
                Sections[Count].Y = 0;
                Sections[Count].Type = ChainSectionTypes.Separator;
                Count += 1;
            }

            /// <summary>
            /// Appends a section of type Undefined, doubling capacity when the array is full.
            /// </summary>
            public void AddSection(float x, float y)
            {
                if (Count >= Sections.Length)
                {
                    Array.Resize(ref Sections, Sections.Length * 2);
                }

                Sections[Count].X = x;
                Sections[Count].Y = y;
                Sections[Count].Type = ChainSectionTypes.Undefined;
                Count += 1;
            }

            // Добавление точки скользщей цепочки с проверкой зацикливания 
            // В случае зацикливания точки заменяются указателями
            public void AddSectionAntiCycle(ref double x, ref double y)
            {
                //	Проверяем, если зацикливание невозможно,
                //	т.к. ещё не набрана зацикливаемая длина цепочки,
                //	то добавляем секцию без проверки зацикливания
                if (Count < _CycleSize + 1)
                {
                    // While Count is at most _CycleSize, the loop check is skipped and the point
                    // is appended as is.
                    AddSection((float)x, (float)y);
                    return;
                }

                // Looks back for a segment that the new step from the last section to (x, y)
                // crosses, searching only sections between one and two cycle sizes back within
                // this subchain. If one is found, the loop in between is cut off by truncating
                // Count after that segment's first section. x and y are then moved, through ref,
                // to the point actually kept.
                bool sectionAdded = false;
                float x0 = Sections[Count - 1].X;
                float y0 = Sections[Count - 1].Y;
                double x1 = x;
                double y1 = y;

                for (int start = Math.Max(_FirstSection, Count - 2 * _CycleSize - 1), i = Count - _CycleSize - 1;
                    i >= start;
                    i--)
                {
                    float xt = Sections[i].X;
                    float yt = Sections[i].Y;

                    //	Быстрый поиск диапозона расстояний, когда можно не считать зацикливание
                    int span = (int)Math.Floor(Math.Sqrt((x1 - xt) * (x1 - xt) + (y1 - yt) * (y1 - yt)) * _InvStep - 2);
                    // The skip assumes consecutive sections are at most a step apart. Under that
                    // assumption, the span sections skipped are all too far from the new point to
                    // meet the new segment.
                    if (span >= 0)
                    {
                        i -= span;
                    }
                    else
                    {
                        //	Вычисление точек касания (xt, yt) (xt1, yt1)
                        float xt1 = Sections[i + 1].X;
                        // Two orientation tests: the section segment's ends lying on opposite
                        // sides of the new segment's line, and the new segment's ends lying on
                        // opposite sides of the section segment's line, mean the two segments
                        // cross.
                        float yt1 = Sections[i + 1].Y;

                        //	Если (x1, y1) лежат по разные стороны от (x0, y0)(xt1, yt1) - пересечение
                        if
                        (
                            !((xt - x0) * (y1 - y0) - (yt - y0) * (x1 - x0) > 0 ^
                              (xt1 - x0) * (y1 - y0) - (yt1 - y0) * (x1 - x0) < 0)
                        )
                        {
                            //	Если (x0, y0) лежат по разные стороны от (xt, yt)(xt1, yt1) - пересечение

                            if
                            (
                                !((x0 - xt) * (yt1 - yt) - (y0 - yt) * (xt1 - xt) > 0 ^
                                  (x1 - xt) * (yt1 - yt) - (y1 - yt) * (xt1 - xt) < 0)
                            )
                            {
                                // Sections after i form the loop and are dropped. The added point
                                // lies one step from section i toward the new point, or the
                                // caller's point snaps to section i when it is closer than a step.
                                Count = i + 1;

                                //	Корректировка точки в соответствии со смещением
                                double dx = x1 - xt;
                                double dy = y1 - yt;

                                double length = Math.Sqrt(dx * dx + dy * dy);
                                if (length > _Step)
                                {
                                    x = (float)(xt + dx * _Step / length);
                                    y = (float)(yt + dy * _Step / length);
                                    AddSection((float)x, (float)y);
                                }
                                else
                                {
                                    x = xt;
                                    y = yt;
                                }

                                sectionAdded = true;
                                break;
                            }
                        }
                    }
                }

                if (!sectionAdded)
                {
                    AddSection((float)x, (float)y);
                }
            }

            /// <summary>
            /// Удаление последней секции
            /// </summary>
            public void RemoveLastSection()
            {
                // Drops the last section by decrementing Count only. No check is made, so the
                // chain must not be empty.
                Count--;
            }

            //	Сортировка элементов цепочки
            public void UpdateSortIndex()
            {
                // Rebuilds SortIndex as the indices 0..Count-1 sorted by descending section
                // Quality, reusing the array when it is large enough; entries past Count are
                // stale. Array.Sort is not stable, so equal qualities come out in no guaranteed
                // order.
                if (SortIndex == null || SortIndex.Length < Count)
                {
                    SortIndex = new int[Count];
                }

                for (int i = 0; i < Count; i++)
                {
                    SortIndex[i] = i;
                }

                Array.Sort(SortIndex, 0, Count, this);
            }

            /// <summary>
            /// The negated CompareTo puts higher Quality first.
            /// </summary>
            int IComparer<int>.Compare(int l, int r)
            {
                float lq = Sections[l].Quality, rq = Sections[r].Quality;
                return -lq.CompareTo(rq);
            }
        }

        /// <summary>
        /// One chain point. Quality matters on window starts only, and Type says whether a window
        /// may start here and in which reading direction. IsChecked records that the disc test at
        /// this point passed during the current PlacePolylineLabel call.
        /// </summary>
        private struct ChainSection
        {
            public float X, Y;
            public ChainSectionTypes Type;
            public float Quality;
            public bool IsChecked;

            public static explicit operator PointF(ChainSection section)
                => new PointF(section.X, section.Y);
        }

        /// <summary>
        /// Separator closes a subchain. FwdLabel and BwdLabel mark window starts read forward or
        /// reversed. NoLabel marks starts that were excluded. Undefined is the state of a freshly
        /// added section.
        /// </summary>
        private enum ChainSectionTypes
        {
            Undefined,
            FwdLabel,
            BwdLabel,
            NoLabel,
            Separator
        }

        /// <summary>
        /// Polyline stored as segments, each with a unit direction, a length and a cumulative start
        /// position, after an axis-aligned scale and translation.
        /// </summary>
        private class Polyline
        {
            //	Кол-во сегментов в ломаной линии
            public int Count;

            //	Подготовленные сегменты ломаной линии
            public PolylineSegment[] Items;

            //	Длина ломаной линии
            public float Length;

            public Polyline()
            {
                Count = 0;
                Items = null;
                Length = 0;
            }

            //	Инициализация внутренних переменных
            public void SetPoints(PointF[] points, int pointsCount, Matrix matrix)
            {
                // Transforms the first pointsCount points by a scale-and-translate matrix,
                // rejecting any rotation or skew, and stores the non-zero segments. Example:
                // (0,0), (3,4), (3,4), (6,8) with the identity give two segments of length 5 at
                // positions 0 and 5, and Length 10. Items is reused when long enough, so entries
                // past Count keep older data. At least one point is required.
                if (matrix.Elements[1] != 0 || matrix.Elements[2] != 0)
                {
                    throw new ArgumentException("Матрица не должна содержать поворота и наклона", nameof(matrix));
                }

                float sx = matrix.Elements[0];
                float sy = matrix.Elements[3];
                float tx = matrix.Elements[4];
                float ty = matrix.Elements[5];

                //	Пересчёт ломаной линии
                double position = 0;
                // position is the distance travelled before the current segment; its final value
                // becomes Length.
                int segmentsCount = 0;
                if (Items == null || Items.Length < pointsCount)
                {
                    Items = new PolylineSegment[pointsCount];
                }

                float sx1 = points[0].X * sx + tx;
                float sy1 = points[0].Y * sy + ty;
                for (int i = 1; i < pointsCount; i++)
                {
                    float ex1 = points[i].X * sx + tx;
                    float ey1 = points[i].Y * sy + ty;
                    double dx = ex1 - sx1;
                    double dy = ey1 - sy1;
                    // The length is cut to float precision here, so the positions accumulate
                    // exactly the lengths the segments store.
                    double length = (float)Math.Sqrt(dx * dx + dy * dy);

                    //	Не записывать в ломанную линию нулевой сегмент
                    if (length == 0)
                    {
                        // A repeated point would give a zero direction, so it adds no segment; the
                        // start needs no update because the end equals it.
                        continue;
                    }

                    Items[segmentsCount] = new PolylineSegment()
                    {
                        SX = sx1,
                        SY = sy1,
                        NX = (float)(dx / length),
                        NY = (float)(dy / length),
                        Length = (float)length,
                        Position = (float)position
                    };
                    segmentsCount++;
                    position += length;
                    sx1 = ex1;
                    sy1 = ey1;
                }

                Count = segmentsCount;
                Length = (float)position;
            }
        }

        /// <summary>
        /// Segment of a Polyline: start (SX, SY), unit direction (NX, NY), length, and the distance
        /// of its start from the polyline's beginning. EX and EY derive the end point. Reverse
        /// swaps the ends in place by moving the start to the end and negating the direction,
        /// leaving Position unchanged.
        /// </summary>
        private struct PolylineSegment
        {
            public float SX, SY;
            public float NX, NY;
            public float Length;
            public float Position;

            public void Reverse()
            {
                SX += NX * Length;
                SY += NY * Length;
                NX = -NX;
                NY = -NY;
            }

            public float EX
            {
                get { return SX + NX * Length; }
            }

            public float EY
            {
                get { return SY + NY * Length; }
            }
        }

        /// <summary>
        /// Candidate box for a symbol along a line: start corner, unit direction along the box's
        /// width, mean position along the line, and a quality where higher is better and 0 or less
        /// means unusable.
        /// </summary>
        private struct RectanglePosition
        {
            public float SX, SY;
            public float NX, NY;
            public float Position;
            public float Quality;

            public RectanglePosition(float sx, float sy, float nx, float ny, float position, float quality)
            {
                SX = sx;
                SY = sy;
                NX = nx;
                NY = ny;
                Position = position;
                Quality = quality;
            }
        }
    }
}
