using System;
using System.Collections.Generic;
using System.Linq;

namespace Cylevo.CS3.Engine.Common.MyMath
{
    /// <summary>
    /// Класс линенйной апроксимации матричной ф-ции с использованием матричной апроксимации
    /// </summary>
    public class LinearInterpolationMatrix
    {
        /// <summary>
        /// Both axes must be non-decreasing; valueF[i][j] is the value at (arg1[i], arg2[j]), with
        /// arg1.Count rows of arg2.Count columns. Empty lists fail on the [0] index.
        /// </summary>
        public LinearInterpolationMatrix(IList<Double> arg1, IList<Double> arg2, List<List<Double>> valueF)
        {
            Double min = arg1[0];

            foreach (Double argFirst in arg1)
            {
                if (argFirst < min)
                {
                    throw new Exception("Следующие значение аргумента 1 меньше преведущего");
                }
                min = argFirst;
            }
            min = arg2[0];
            foreach (Double argSecond in arg2)
            {
                if (argSecond < min)
                {
                    throw new Exception("Следующие значение аргумента 2 меньше преведущего");
                }
                min = argSecond;
            }
            // Shape checks run after the order checks, so an unordered axis is reported first.
            if (arg1.Count != valueF.Count)
            {
                throw new Exception("Длины массивов значений аргумента и значения функции не совпадают");
            }
            if (valueF.Any(massiv => massiv.Count != arg2.Count))
            {
                throw new Exception("Длины массивов значений аргумента и значения функции не совпадают");
            }
            Argument1 = arg1;
            Argument2 = arg2;
            ValueF = valueF;
        }

        /// <summary>
        /// Интепполируемый аргумент 1 
        /// </summary>
        public IList<Double> Argument1 { get; protected set; }

        /// <summary>
        /// Интепполируемый аргумент 2 
        /// </summary>
        public IList<Double> Argument2 { get; protected set; }

        /// <summary>
        /// Матричное Значение значения ф-ции для указанных аргументов
        /// </summary>
        public List<List<Double>> ValueF { get; protected set; }

        /// <summary>
        /// Апроксимированное значение матричной ф-ции 
        /// </summary>
        /// <param name="arg1">Значение первого аргумента (по х)</param>
        /// <param name="arg2">Значение второго аргумента (по у)</param>
        /// <returns>если координаты заданы внутри матрицы значений то возвращается рассчитанное значение, если вне то останется экстраполированное значение</returns>
        public Double F(Double arg1, Double arg2)
        {
            // Arguments are clamped to the grid, so outside points take the edge value instead of
            // being extrapolated.
            if (arg1 < Argument1[0])
            {
                arg1 = Argument1[0];
            }
            if (arg1 > Argument1.Last())
            {
                arg1 = Argument1.Last();
            }

            if (arg2 < Argument2[0])
            {
                arg2 = Argument2[0];
            }
            if (arg2 > Argument2.Last())
            {
                arg2 = Argument2.Last();
            }
            

            for (int i = 0; i < Argument1.Count-1; i++)
            {
                if (arg1>=Argument1[i] && arg1<=Argument1[i+1])
                {
                    
                    for (int j = 0; j < Argument2.Count-1; j++)
                    {
                        // First along arg1 on rows j and j+1, then along arg2 between those
                        // results: standard bilinear interpolation.
                        if (arg2 >= Argument2[j] && arg2 <= Argument2[j+1])
                        {
                            Double Low1 = FInterval(Argument1[i], ValueF[i][j],Argument1[i+1], ValueF[i + 1][j], arg1);
                            Double Low2 = FInterval(Argument1[i], ValueF[i][j+1], Argument1[i + 1], ValueF[i + 1][j + 1], arg1);
                            return FInterval(Argument2[j], Low1,Argument2[j+1],Low2,arg2);
                        }
                    }
                    
                }
            }
            // Reached when an axis has a single point or for NaN arguments.
            return Double.NaN;
        }

        #region Service methods

        /// <summary>
        /// Линейная апроксимация
        /// </summary>
        /// <param name="minArg">Нижняя граница аргумента</param>
        /// <param name="minF">Значение ф-ции для нижней границы</param>
        /// <param name="maxArg">Верхняя граница аргумента</param>
        /// <param name="maxF">Значение ф-ции для верхней границы</param>
        /// <param name="valueArg">Значение аргумента который лежит между верхней и нижней границей</param>
        /// <returns>Значение ф-ции для valueArg</returns>
        private double FInterval(double minArg, double minF, double maxArg, double maxF, double valueArg )
        {
            // Equal neighbouring arguments make this 0/0 and give NaN.
            return minF + ((maxF - minF) / (maxArg - minArg) * (valueArg - minArg));
        } 
        #endregion 
    }
}
