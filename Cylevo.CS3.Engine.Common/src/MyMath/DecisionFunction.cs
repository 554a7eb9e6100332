using System;
using System.Collections.Generic;

namespace Cylevo.CS3.Engine.Common.MyMath
{
    /// <summary>
    /// Finds the argument at which a monotonic function reaches a given value by widening a bracket
    /// and then bisecting it.
    /// </summary>
    public class DecisionFunction
    {
        public DecisionFunction()
        {
            // Defaults: bracket [-1, 1], direction detected on first use, caching enabled.
            AccuracySolutions = 0.005;
            MinStartArgFuncation = -1.0;
            MaxStartArgFuncation = 1.0;
            TypeFunctionAscending = null;
            UsingHash = true;
        }

        private Func<double, double> _function;

        /// <summary>
        /// От какой функции ищется обратная
        /// </summary>
        public Func<double, double> Function {
            get
            {
                return _function;
            }
            set
            {
                _function = value;
                // Cached values and a detected direction belong to the previous function, so they
                // must be dropped when it changes; a direction set by the caller is kept.
                hash.Clear();
                if (typeFunctionDetected)
                    TypeFunctionAscending = null;
                typeFunctionDetected = false;
            }
        }

        /// <summary>
        /// Точность рассчета обратной функции
        /// </summary>
        public double AccuracySolutions { get; set; }

        /// <summary>
        /// Минимальное стартовое значение аргумента ф-ции
        /// </summary>
        public double MinStartArgFuncation { get; set; }

        /// <summary>
        /// Максимальное стартовое значение аргумента ф-ции
        /// </summary>
        public double MaxStartArgFuncation { get; set; }

        /// <summary>
        /// Индикатор типа функции. TRUE - от меньшего к большему
        /// </summary>
        public bool? TypeFunctionAscending { get; set; }

        /// <summary>
        /// Использовать кеширования значений ф-ции
        /// </summary>
        public bool UsingHash { get; set; }

        /// <summary>
        /// Keyed by exact argument; grows without limit while UsingHash is on and the function is
        /// unchanged.
        /// </summary>
        Dictionary<double, double> hash = new Dictionary<double, double>();

        // TypeFunctionAscending was detected from the current function, not set by the caller.
        bool typeFunctionDetected;

        /// <summary>
        /// Модуль рассчета значения обратной ф-ции, с известным значением
        /// </summary>
        /// <param name="valueFucation">Известное значение ф-ции</param>
        /// <returns>Значение аргумента при котоором ф-ция будет равна известной</returns>
        public double InverseFunction(double valueFucation)
        {
            #region TestPrepare

            if (MinStartArgFuncation >= MaxStartArgFuncation)
            {
                throw new Exception("Минимальное стартовое значение аргумента ф-ции больше или равно максимального стартового значения");
            }
            if (Function == null)
            {
                throw new Exception("Не заданная функция от которой будет искаться обратная");
            }

            #endregion

            double min, max, minF, maxF;

            //Если тип функции не определён
            if (TypeFunctionAscending == null)
            {
                // Direction is detected once from the two start points and then kept for later
                // calls, until it is reset to null or a new function is assigned.
                CalculateTypeFunction();
            }

            min = MinStartArgFuncation;
            max = MaxStartArgFuncation;
            minF = CalculateFunction(min);
            maxF = CalculateFunction(max);

            //Если тип функции от меньшего к большему
            if (TypeFunctionAscending == true)
            {

                // Each step moves min down by the current width, so the bracket doubles: [-1,1]
                // becomes [-3,1], then [-7,1]. Overflow to infinity stops the search instead of
                // looping.
                while (minF >= valueFucation)
                {
                    min = min - (max - min);
                    if (Double.IsInfinity(min))
                    {
                        throw new Exception("при поиске минимального значения выход из диапазона double");
                    }
                    minF = CalculateFunction(min);
                }

                while (maxF <= valueFucation)
                {
                    max = max + (max - min);
                    if (Double.IsInfinity(max))
                    {
                        throw new Exception("при поиске максимального значения выход из диапазона double");
                    }
                    maxF = CalculateFunction(max);
                }

                double mean = (min + max) / 2.0;
                double meanF = CalculateFunction(mean);

                // Halves the bracket until its width is at most AccuracySolutions; the midpoint is
                // returned, so the error is about half that width.
                while (Math.Abs(max - min) > AccuracySolutions)
                {
                    if (meanF > valueFucation)
                    {
                        max = mean;
                        mean = (min + max) / 2.0;
                        meanF = CalculateFunction(mean);
                    }
                    else
                    {
                        min = mean;
                        mean = (min + max) / 2.0;
                        meanF = CalculateFunction(mean);
                    }
                }
                return mean;
            }

            //Если тип функции от большего к меньшему
            while (minF <= valueFucation)
            {
                min = min - (max - min);
                // Doubling can overflow to infinity when the target is out of range; this stops
                // the search instead of looping.
                if (Double.IsInfinity(min))
                {
                    throw new Exception("при поиске минимального значения выход из диапазона double");
                }
                minF = CalculateFunction(min);
            }

            while (maxF >= valueFucation)
            {

                max = max + (max - min);
                if (Double.IsInfinity(max))
                {
                    throw new Exception("при поиске максимального значения выход из диапазона double");
                }
                maxF = CalculateFunction(max);
            }

            double mean1 = (min + max) / 2.0;
            double meanF1 = CalculateFunction(mean1);

            while (Math.Abs(max - min) > AccuracySolutions)
            {
                // For a decreasing function, a midpoint value below the target means the root lies
                // to the left.
                if (meanF1 < valueFucation)
                {
                    max = mean1;
                    mean1 = (min + max) / 2.0;
                    meanF1 = CalculateFunction(mean1);
                }
                else
                {
                    min = mean1;
                    mean1 = (min + max) / 2.0;
                    meanF1 = CalculateFunction(mean1);
                }
            }
            return mean1;
        }

        /// <summary>
        /// Вычислить значение в заданной текке функции, используя кеширование при необходимости
        /// </summary>
        /// <param name="arg">Точка в которой необходимо вычислить значение ф-ции</param>
        /// <returns>Вычисленное значение</returns>
        private double CalculateFunction(double arg)
        {
            if (UsingHash)
            {
                // The exact double is the key, so only repeated arguments such as the start bounds
                // hit the cache.
                if (hash.ContainsKey(arg))
                {
                    return hash[arg];
                }
                double val = Function(arg);
                hash.Add(arg, val);
                return val;
            }
            return Function(arg);
        }

        /// <summary>
        /// Метод рассчета типа функции, результат записывается в поле TypeFunctionAscending
        /// </summary>
        private void CalculateTypeFunction()
        {
            double minF = CalculateFunction(MinStartArgFuncation);
            double maxF = CalculateFunction(MaxStartArgFuncation);
            // Equal values at both ends count as decreasing.
            TypeFunctionAscending = minF < maxF;
            typeFunctionDetected = true;
        }

    }
}
