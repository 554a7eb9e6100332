namespace Cylevo.CS3.Model.Hydrology
{
    using System;

    /// <summary>
    /// Данные для вычисления гидродинамической модели на основе формул Гаучклера-Маннинга.
    /// </summary>
    [Serializable]
    public class GaucklerManningFloodInputData
    {
        #region Properties

        /// <summary>
        /// Дата и время расчета.
        /// <para>Влияет на уровень начальных условий и граничных условий.</para>
        /// </summary>
        public DateTime? DateTime
        {
            // When null, the calculation has no moment for its initial and boundary levels, and
            // the result date stays empty as well.
            get;
            set;
        }

        /// <summary>
        /// Замеренные отметки воды на речной сети в заданное время для установки начальных условий и последующего сравнения с расчетными значениями.
        /// </summary>
        public WaterLevelMeasurement[] WaterLevelMeasurements
        {
            get;
            set;
        }

        /// <summary>
        /// Замеры расхода в соответствующих точках.
        /// Используются в качестве граничных условий для входных сечений.
        /// </summary>
        public NumericMeasurementInPoint[] FlowMeasurements
        {
            // Each flow measurement is matched to an inlet cross-section by its point; the Units
            // text is carried along, not converted.
            get;
            set;
        }

        #endregion
    }
}
