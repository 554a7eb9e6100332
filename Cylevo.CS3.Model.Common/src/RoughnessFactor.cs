namespace Cylevo.CS3.Model.Common
{
    /// <summary>
    /// Метод расчета скорости движения воды на реке.
    /// Отношение скорости в среднем слое потока к динамической скорости
    /// </summary>
    public class RoughnessFactor
    {
        #region Public Properties

        /// <summary>
        /// Наименование метода.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Величина метода.
        /// </summary>
        public double Value { get; set; } = double.NaN;

        #endregion
    }
}
