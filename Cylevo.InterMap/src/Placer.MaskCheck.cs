using System.Drawing.Imaging;

namespace Cylevo.InterMap
{
    public partial class Placer
    {
        /// <summary>
        /// Проверяет, что прямоугольник маски целиком лежит на растре и (если маска цветов
        /// используется) не содержит пикселов слоёв, отмеченных в маске цветов.
        /// </summary>
        private bool _CheckRectangle(int x, int y, int width, int height, bool isUsedMask)
        {
            if (x < 0 || y < 0 || x + width > _Width || y + height > _Height)
            {
                return false;
            }

            if (!isUsedMask)
            {
                return true;
            }

            BitmapData bitmapData = _LockMaskBitmapData();

            try
            {
                unsafe
                {
                    fixed (bool* colorMask = _ColorMask)
                    {
                        int stride = bitmapData.Stride >> 2;
                        var pixels = (int*)bitmapData.Scan0 + x + y * stride;
                        for (int i = 0; i < height; ++i)
                        {
                            int* pix = pixels + i * stride;
                            for (int j = 0; j < width; ++j)
                            {
                                if (colorMask[pix[j] & 0xFFFF])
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

        /// <summary>
        /// Сканирует строку y маски от left до right для поиска места подписи шириной width:
        /// для каждого начального столбца xx, у которого отрезок [xx, xx + width) строки занят
        /// (или выходит за right), запоминает y в _HeightLine[xx] как последнюю занятую строку.
        /// </summary>
        /// <param name="line">Начало строки маски.</param>
        /// <param name="colorMask">Маска цветов, занимающих место.</param>
        /// <param name="left">Первый сканируемый столбец.</param>
        /// <param name="right">Столбец за последним сканируемым.</param>
        /// <param name="lastBusyX">Последний занятый столбец до начала строки (left - 1, если нет).</param>
        /// <param name="shift">Степень двойки, большая ширины сканирования (не используется).</param>
        /// <param name="width">Ширина подписи.</param>
        /// <param name="y">Номер строки.</param>
        /// <returns>true, если в строке есть хотя бы одно свободное место шириной width.</returns>
        private unsafe bool _ScanLine(uint* line, bool* colorMask, int left, int right, int lastBusyX, int shift, int width, int y)
        {
            bool isAnyFree = false;

            for (int px = left; px < right; ++px)
            {
                if (colorMask[line[px] & 0xFFFF])
                {
                    lastBusyX = px;
                }

                // Отрезок, заканчивающийся в px, начинается в xx.
                int xx = px - width + 1;
                if (xx < left)
                {
                    continue;
                }

                if (lastBusyX >= xx)
                {
                    if (_HeightLine[xx] < y)
                    {
                        _HeightLine[xx] = y;
                    }
                }
                else
                {
                    isAnyFree = true;
                }
            }

            // Начала, с которых подпись не помещается до right, заняты.
            for (int xx = System.Math.Max(left, right - width + 1); xx < right; ++xx)
            {
                if (_HeightLine[xx] < y)
                {
                    _HeightLine[xx] = y;
                }
            }

            return isAnyFree;
        }
    }
}
