using System;
using System.Collections.Generic;

namespace Cylevo.CS3.Engine.Common.MyMath
{
    /// <summary>
    /// Логарифмическая интерполяция через линейную
    /// </summary>
    public class LogarithmicInterpolation
    {
        /// <summary>
        /// Works in log space: ln is applied to the chosen axes of the nodes and of the query, and
        /// exp is applied to the result.
        /// </summary>
        private LinearInterpolation _LinearInterpolation;

        /// <summary>
        /// Задано ли в контсрукторе этой интерполяции, что мы работаем с логарифмом для аргумента
        /// </summary>
        public bool IsLogarithmicArgument { get; private set; }

        /// <summary>
        /// Задано ли в контсрукторе этой интерполяции, что мы работаем с логарифмом для значения
        /// </summary>
        public bool IsLogarithmicValue { get; private set; }

        /// <summary>
        /// Рассчитавать значение вне диапазона. TRUE - на вне диапазона будет считатся линейную ф-цию. FALSE - значение за пределами диапазона будет double.NaN
        /// </summary>
        public bool СalculateValuesOutRange
        {
            get
            {
                return _LinearInterpolation.СalculateValuesOutRange;
            }
            set
            {
                _LinearInterpolation.СalculateValuesOutRange = value;
            }
        }

        /// <summary>
        /// Логарифмическая интерполяция ф-ции
        /// </summary>
        /// <param name="points">Набор точек через которые должна проходить апроксимированная ф-ция. Все значения аргумента и значения должны быть положительны, иначе получим исключение</param>
        /// <param name="isLogarithmicArgument">Считается ли аргемент логарифмически, иначе - линейно</param>
        /// <param name="isLogarithmicValue">Считается ли значение логарифмически, иначе - линейно. Исключительная ситуация, если они оба в false</param>
        public LogarithmicInterpolation(IList<PointFunction> points, bool isLogarithmicArgument = true, bool isLogarithmicValue = true)
        {
            if (!isLogarithmicArgument && !isLogarithmicValue)
            {
                // With neither axis logarithmic this would be plain linear interpolation, so that
                // case is rejected.
                throw new InvalidOperationException();
            }
            // Checked before taking the log, since ln of zero or a negative number gives -infinity
            // or NaN.
            _CheckPoints(points, isLogarithmicArgument, isLogarithmicValue);
            IsLogarithmicArgument = isLogarithmicArgument;
            IsLogarithmicValue = isLogarithmicValue;

            int count = points.Count;
            PointFunction[] linePoints = new PointFunction[count];

            for (int iPoint = 0; iPoint < count; iPoint++)
            {
                PointFunction point = points[iPoint];
                double argument;
                if (IsLogarithmicArgument)
                {
                    // ln keeps order for positive arguments, so ascending input stays ascending
                    // for the linear check.
                    argument = Math.Log(point.Argument);
                }
                else
                {
                    argument = point.Argument;
                }

                double value;
                if (IsLogarithmicValue)
                {
                    value = Math.Log(point.Value);
                }
                else
                {
                    value = point.Value;
                }

                PointFunction pointForLineInterpolation = new PointFunction(argument, value);
                linePoints[iPoint] = pointForLineInterpolation;
            }
            // Throws if there are fewer than two points.
            _LinearInterpolation = new LinearInterpolation(linePoints);
        }

        /// <summary>
        /// Вычислить апроксимированное значение ф-ции в заданной точке
        /// </summary>
        /// <param name="argument">Опорный аргумент ф-ции</param>
        /// <returns>Если argument меньше нижней границы диапазона значений аргумента, то возвращается значения опорного элемента опорной
        /// Если argument не входит в диапазон значений -> исключение</returns>
        public double F(double argument)
        {
            double argumentLogar;
            if (IsLogarithmicArgument)
            {
                // A query argument that is zero or negative gives -infinity or NaN; -infinity
                // falls below the range and gets the first node's value.
                argumentLogar = Math.Log(argument);
            }
            else
            {
                argumentLogar = argument;
            }
            double result = _LinearInterpolation.F(argumentLogar);
            if (IsLogarithmicValue)
            {
                // With a logarithmic value, linear steps in log space become geometric steps:
                // values 1 and 100 at the ends give 10 at the log-midpoint.
                return Math.Exp(result);
            }
            else
            {
                return result;
            }
        }

        private void _CheckPoints(IList<PointFunction> points, bool isLogarithmicArgument, bool isLogarithmicValue)
        {
            if (isLogarithmicArgument)
            {
                for (int i = 0; i < points.Count; i++)
                {
                    if (points[i].Argument <= 0.0)
                    {
                        throw new ArgumentException("Аргементы должны быть положительными", "points");
                    }
                }
            }
            if (isLogarithmicValue)
            {
                for (int i = 0; i < points.Count; i++)
                {
                    if (points[i].Value <= 0)
                    {
                        throw new ArgumentException("Значения должны быть положительными", "points");
                    }
                }
            }
        }
    }
}
