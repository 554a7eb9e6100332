/*
 * Looks up a rate in a grid whose first row holds temperatures and whose first column holds
 * accumulation coefficients. It finds the two rows and two columns that bracket the inputs, turns
 * each input into a fraction between them, and blends the four surrounding cells.
 */
namespace Cylevo.CS3.Engine.BuildingCooling
{
    public class TemperatureLossTable
    {
        // 引数をx, 戻り値をfxとすると
        // (0, 0) = null, (0, x) = x, (x 0) = f(x, 0)
        // のようなフォーマット
        // 値\温度          0        -10      -20     -30
        // 蓄積係数 20     0.80     1.40     1.80    2.40
        // 蓄積係数 40     0.50     0.80     1.10    1.50
        // 蓄積係数 60     0.40     0.60     0.80    1.00

        private double[,] Table = new double[,]
            {
                { 00, 0.00, -10, -20, -30 },
                { 20, 0.80, 1.40, 1.80, 2.40 },
                { 40, 0.50, 0.80, 1.10, 1.50 },
                { 60, 0.40, 0.60, 0.80, 1.00 }
            };

        /// <summary>
        /// Example: coefficient 30 and temperature 0 give row 1, column 1, rowCoefficient 0.5 and
        /// columnCoefficient 0, so the result is 1 / (0.5 × (1.25 + 2)) ≈ 0.615.
        /// </summary>
        public double GetTemperatureLossRate(double accumulationCoefficient, double temperature)
        {
            var row = _GetRow(accumulationCoefficient);
            var column = _GetColumn(temperature);
            var rowCoefficient = _GetLerpCoefficient(accumulationCoefficient, Table[row, 0], Table[row + 1, 0]);
            var columnCoefficient = _GetLerpCoefficient(temperature, Table[0, column], Table[0, column + 1]);

            // Blending happens on reciprocals, so the result between two coefficient rows leans
            // toward the smaller rate.
            var startRowLoss = 1 / _Lerp(rowCoefficient, 1 / Table[row, column], 1 / Table[row + 1, column]);
            var endRowLoss = 1 / _Lerp(rowCoefficient, 1 / Table[row, column + 1], 1 / Table[row + 1, column + 1]);
            return _Lerp(columnCoefficient, startRowLoss, endRowLoss);
        }

        /// <summary>
        /// Inputs past either end keep the edge pair, and the unclamped fraction then extrapolates.
        /// </summary>
        private int _GetRow(double accumulationCoefficient)
        {
            var count = Table.GetLength(0);
            for (int i = 1; i + 1 < count; ++i)
            {
                if (accumulationCoefficient <= Table[i + 1, 0])
                {
                    return i;
                }
            }
            return count - 2;
        }

        /// <summary>
        /// Temperatures fall across the header, hence the &gt;= test; −15 stops at column 2,
        /// bracketing −10 and −20.
        /// </summary>
        private int _GetColumn(double temperature)
        {
            var count = Table.GetLength(1);
            for (int i = 1; i + 1 < count; ++i)
            {
                if (temperature >= Table[0, i + 1])
                {
                    return i;
                }
            }
            return count - 2;
        }

        private double _GetLerpCoefficient(double x, double sx, double ex)
        {
            return (x - sx) / (ex - sx);
        }

        private double _Lerp(double u, double s, double e)
        {
            return s + u * (e - s);
        }
    }
}
