/*
 * Measures text with one shared Graphics object over a 1×1 bitmap, which is created on the first
 * call and reused by every later call.
 */
using System;
using System.Drawing;

namespace Cylevo.InterMap.Helpers
{
    public static class TextMeasurer
    {
        private static Bitmap _Bitmap;
        private static Graphics _Graphics;

        private static Object _Sync = new Object();

        public static SizeF MeasureString(String text, Font font)
        {
            // The lock lets only one call at a time use the shared Graphics object.
            lock (_Sync)
            {
                if (_Graphics == null)
                {
                    _Bitmap = new Bitmap(1, 1);
                    _Graphics = Graphics.FromImage(_Bitmap);
                }

                return _Graphics.MeasureString(text, font);
            }

        }

    }
}
