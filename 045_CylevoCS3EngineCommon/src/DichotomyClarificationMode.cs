namespace Cylevo.CS3.Engine.Common
{
    /// <summary>
    /// Способы уточнения концентраций дихотомией
    /// </summary>
    public enum DichotomyClarificationMode
    {
        /// <summary>
        /// Занижение найденной концентрации
        /// </summary>
        Underestimation,
        
        /// <summary>
        /// Завышение найденной концентрации
        /// </summary>
        Overestimateion,
        
        /// <summary>
        /// Среднее арифметическое между концентрацией, определённой методом дихотомии за N итераций и
        /// концентрацией, определённой за N+1 итерацию
        /// </summary>
        Middle,
        
        /// <summary>
        /// Линейная интерполяция между концентрацией, определённой методом дихотомии за N итераций и
        /// концентрацией, определённой за N+1 итерацию
        /// </summary>
        LinearInterpolation,
    }
}
