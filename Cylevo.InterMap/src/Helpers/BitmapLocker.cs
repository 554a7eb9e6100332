/*
 * Gives direct access to the pixels of a bitmap locked as 32bppArgb. The caller calls `Lock`,
 * reads or writes pixels, then calls `Unlock` with the same bitmap. Coordinates are not
 * range-checked.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace Cylevo.InterMap.Helpers
{
    /// <summary>
    /// Прямой доступ к пикселам растра, заблокированного в формате 32bppArgb.
    /// </summary>
    public sealed class BitmapLocker
    {
        private readonly BitmapData _Data;

        private BitmapLocker(BitmapData data)
        {
            _Data = data;
        }

        /// <summary>
        /// Блокирует весь растр в формате 32bppArgb.
        /// </summary>
        public static BitmapLocker Lock(Bitmap bitmap, ImageLockMode lockMode = ImageLockMode.ReadWrite)
        {
            Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            // Requesting 32bppArgb lets every pixel be handled as one int, whatever format the
            // bitmap is stored in.
            return new BitmapLocker(bitmap.LockBits(rect, lockMode, PixelFormat.Format32bppArgb));
        }

        /// <summary>
        /// Снимает блокировку с растра, заблокированного этим объектом.
        /// </summary>
        public void Unlock(Bitmap bitmap)
        {
            bitmap.UnlockBits(_Data);
        }

        public int Width
        {
            get { return _Data.Width; }
        }

        public int Height
        {
            get { return _Data.Height; }
        }

        public unsafe Color GetPixel(int x, int y)
        {
            // `Stride` is the byte length of a row, padding included. For example, y=2 and stride
            // 400 start the row at byte 800, so x=3 reads the int at byte 812.
            int* row = (int*)((byte*)_Data.Scan0 + y * _Data.Stride);
            return Color.FromArgb(row[x]);
        }

        public unsafe void SetPixel(int x, int y, Color color)
        {
            int* row = (int*)((byte*)_Data.Scan0 + y * _Data.Stride);
            row[x] = color.ToArgb();
        }
    }
}
