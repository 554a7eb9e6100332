namespace Cylevo.CS3.Engine.Common.Helpers
{
    public static class MathHelper
    {
        /// <summary>
        /// Квадрат числа.
        /// </summary>
        /// <param name="x">Число.</param>
        public static double Sqr(this double x)
        {
            return x * x;
        }

        /// <summary>
        /// Куб числа.
        /// </summary>
        /// <param name="x">Число.</param>
        public static double Pow3(double x)
        {
            return x * x * x;
        }
        /// <summary>
        /// 4-я степень числа.
        /// </summary>
        /// <param name="x">Число.</param>
        public static double Pow4(double x)
        {
            // Computes x² once and squares it, using 2 multiplications instead of 3.
            return x * x * (x * x);
        }

        /// <summary>
        /// Линейная интерполяция между точками s и е с коэффициентом u.
        /// </summary>
        /// <param name="u">Коэффициент.</param>
        /// <param name="s">Стартовая точка диапазона.</param>
        /// <param name="e">Конечная точка диапазона.</param>
        public static double Lerp(double u, double s, double e)
        {
            // u is not clamped, so u outside [0,1] extrapolates.
            return s + (e - s) * u;
        }

        /// <summary>
        /// Обратная линейная интерполяция значения x в диапазоне [s:e].
        /// </summary>
        /// <param name="x">Число.</param>
        /// <param name="s">Стартовая точка диапазона.</param>
        /// <param name="e">Конечная точка диапазона.</param>
        public static double InvLerp(double x, double s, double e)
        {
            // When s == e the result is infinity or NaN.
            return (x - s) / (e - s);
        }
    }
}
