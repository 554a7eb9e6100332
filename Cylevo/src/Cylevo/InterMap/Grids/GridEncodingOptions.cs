namespace Cylevo.InterMap.Grids
{
    /// <summary>
    /// Параметры записи грида в файл.
    /// </summary>
    /// <remarks>
    /// Обязательным является только размер блока <see cref="BlockSize"/> и емкость буфера - <see cref="CacheSize"/>.
    /// Остальные значения устанавливаются автоматически (если равны Default) в зависимости от имени файла.
    /// </remarks>
    public class GridEncodingOptions
    {
        /// <summary>
        /// Размер блока.
        /// </summary>
        /// <remarks>
        /// По умолчанию - 32x32.
        /// Блоки должны помещаться в оперативную память, их размер не ограничен.
        /// Если задать 0, то блок будет имет размер точно такой же, как весь грид.
        /// Это может быть неэффективно, если грид затем загружается с очень большого множества компьютеров.
        /// </remarks>
        public int BlockSize { get; set; } = 32;

        /// <summary>
        /// Максимальный размер кэшируемого грида на диск. По умолчанию - 1 000 000.
        /// </summary>
        public int CacheSize { get; set; } = 1_000_000;

        /// <summary>
        /// Количество гридов, записываемых в один файл.
        /// </summary>
        public int Channel { get; set; }

        /// <summary>
        /// Auto leaves the sample format to be picked elsewhere; ToString leaves it out.
        /// </summary>
        public enum GridSampleFormat
        {
            Auto = 0,
            Single = 1,
            Double = 2
        }

        /// <summary>
        /// Формат записи значений элементов грида.
        /// </summary>
        public GridSampleFormat SampleFormat { get; set; }

        /// <summary>
        /// Флаг, указывающий, нужно ли сжимать грид при записи.
        /// </summary>
        public bool IsCompress { get; set; }

        /// <summary>
        /// Код СК
        /// </summary>
        public int CoordinateSystemCode { get; set; }

        /// <summary>
        /// Возвращает строковое представление данных текущего объекта.
        /// </summary>
        /// <returns>Строковое представление данных текущего объекта.</returns>
        public override string ToString()
        {
            // Only values differing from their defaults are listed, joined with "; ", e.g.
            // "Double; IsCompress=true"; nothing set gives "Auto".
            string res = "";

            if (SampleFormat != GridSampleFormat.Auto)
            {
                res += $"{SampleFormat}";
            }

            if (IsCompress)
            {
                if (res.Length > 0)
                {
                    res += "; ";
                }

                res += "IsCompress=true";
            }

            if (Channel != default)
            {
                if (res.Length > 0)
                {
                    res += "; ";
                }

                res += $"Channel={Channel}";
            }

            if (string.IsNullOrEmpty(res))
            {
                return "Auto";
            }

            return res;
        }

        /// <summary>
        /// По умолчанию - несжатая запись.
        /// </summary>
        public static GridEncodingOptions Default { get; set; } = new GridEncodingOptions();

        /// <summary>
        /// Сжатая запись гридов.
        /// </summary>
        /// <remarks>
        /// Плохо работает с гридами с большими выбросами,
        /// характерными, например, для осадков - в таких случаях используй несжатую запись.
        /// </remarks>
        public static GridEncodingOptions DefaultCompressed { get; set; } = new GridEncodingOptions() { IsCompress = true };
    }
}
