namespace Cylevo.CS3.Engine.Common.MyMath
{
    /// <summary>
    /// Точка задающая значение табличной ф-ции
    /// </summary>
    public class PointFunction
    {
        /// <summary>
        /// Конструктор без параметров
        /// </summary>
        public PointFunction()
        {

        }

        /// <summary>
        /// Конструктор с инициализацией
        /// </summary>
        /// <param name="argument">Значение аргумента ф-ции</param>
        /// <param name="value">Значение ф-ции</param>
        public PointFunction(double argument, double value) : this()
        {
            // Plain mutable pair, so a node can be changed after it has been checked by an
            // interpolator.
            Argument = argument;
            Value = value;
        }
        
        /// <summary>
        /// Значение аргумента ф-ции 
        /// </summary>
        public double Argument { get; set; }
        
        /// <summary>
        /// Значение значения ф-ции 
        /// </summary>
        public double Value { get; set; }
    }
}
