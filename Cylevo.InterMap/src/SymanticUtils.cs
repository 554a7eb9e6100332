using System.Drawing;
using System.IO;
using Cylevo.InterMap.Helpers;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Получение значений семантики объектов карты.
    /// </summary>
    internal static class SymanticUtils
    {
        /// <summary>
        /// Возвращает изображение из значения поля: само изображение (без передачи владения) или
        /// изображение, прочитанное из массива байт (с передачей владения). Для других значений
        /// держатель пуст.
        /// </summary>
        public static ObjectHolder<Image> TryGetImageFromRowField(object value)
        {
            Image image = value as Image;
            if (image != null)
                return new ObjectHolder<Image>(image, false);

            byte[] data = value as byte[];
            if (data != null && data.Length > 0)
            {
                using (MemoryStream stream = new MemoryStream(data))
                using (Image loaded = Image.FromStream(stream))
                {
                    // Копия не зависит от потока, закрываемого после чтения.
                    return new ObjectHolder<Image>(new Bitmap(loaded), true);
                }
            }

            return new ObjectHolder<Image>(null, false);
        }
    }
}
