using Cylevo.InterMap.Annotation;

namespace Cylevo.InterMap
{
    /// <summary> Задает меру длины и размера </summary>
    public enum SizeUnits
    {
        /// <summary>
        /// Name supplies the displayed caption; Pixels is 0 and the default.
        /// </summary>
        [Name("Пикселы")]
        Pixels,

        [Name("Проценты")]
        Percents
    }
}
