namespace Cylevo.CS3.Engine.Common
{
    /// <summary>
    /// Интерфейс калькулятора сетки
    /// </summary>
    public interface IGridCalculator
    {
        /// <summary>
        /// Дистанция расчёта в метрах
        /// </summary>
        double CalculationDistance { get; set; }

        /// <summary>
        /// Шаг сетки в метрах
        /// </summary>
        double GridStep { get; set; }

        /// <summary>
        /// Система координат, в которой производятся расчеты
        /// </summary>
        int CoordinateSystemCode { get; set; }
    }
}
