namespace Cylevo.CS3.Model.Hydrology
{
    using System.ComponentModel;

    /// <summary>
    /// Система высот.
    /// </summary>
    public enum HeightSystem
    {
        /// <summary>
        /// Балтийская система высот.
        /// </summary>
        [Description(@"Балтийская система высот")]
        Baltic = 0,

        /// <summary>
        /// Относительная высота.
        /// </summary>
        [Description(@"Относительная высота")]
        Relative = 1
    }

    /// <summary>
    /// Данные измерения уровня воды в заданной точке плоскости.
    /// </summary>
    public class WaterLevelMeasurement: NumericMeasurementInPoint
    {
        /// <summary>
        /// Tells how Value should be read: as an absolute Baltic height, or relative to a local
        /// zero.
        /// </summary>
        public HeightSystem HeightSystem
        {
            get;
            set;
        }
    }
}
