using System;

namespace Cylevo.InterMap.Grids
{
    /// <summary>
    /// Голые операции над рядами, без производных структур.
    /// </summary>
    public static class SeriesOp
    {
        /// <summary>
        /// Режим дифференцирования
        /// </summary>
        public enum DifferentiationMode
        {
            /// <summary>
            /// Центральные разности, результат записывается в новый ряд
            /// </summary>
            SymmetricalCopy = 1,
            /// <summary>
            /// Центральные разности на месте исходного ряда, для крайних отсчетов - односторонние разности
            /// </summary>
            SymmetricalInPlace = 2,
            /// <summary>
            /// Разности вперед, новый ряд сдвинут на половину шага
            /// </summary>
            NewtonWithResampling = 3
        }

        #region === Специальные операции ==================================================================

        /// <summary>
        /// Дифференцирование функции, заданной в узлах сетки
        /// </summary>
        /// <param name="series">Исходный ряд</param>
        /// <param name="mode">Способ. По умолчанию "SymmetricalCopy"</param>
        /// <returns></returns>
        public static SeriesF Differentiate(SeriesF series, DifferentiationMode mode = DifferentiationMode.SymmetricalCopy)
        {
            int n = series.Count;
            float invStep = (float)series.InvStep;

            if (mode == DifferentiationMode.SymmetricalCopy)
            {
                //результат для исходных границ
                var result = SeriesF.CreateCompatible(series);
                // The copy is differentiated in place, so the source series stays unchanged.
                Array.Copy(series.Data, result.Data, n);

                if (!(string.IsNullOrEmpty(series.ValueUnits) || string.IsNullOrEmpty(series.PositionUnits)))
                    result.ValueUnits = series.ValueUnits + '/' + series.PositionUnits;
                result.Name = "Производная";

                Differentiate(result, DifferentiationMode.SymmetricalInPlace);
                return result;
            }

            if (mode == DifferentiationMode.SymmetricalInPlace)
            {
                // Both one-sided ends need a neighbour, so a series of one sample cannot be
                // differentiated in place.
                if (n <= 1) throw new ArgumentException("Ряд должен содержать не менее двух отсчетов");

                //частные производные элементов, пошагово
                float[] res = series.Data;

                // v0 and v1 keep the original neighbours, because res[i - 1] has already been
                // overwritten by the time res[i] is computed. Example with step 1: [0, 1, 4]
                // becomes [1, 2, 3].
                float v0 = res[0];
                float v1 = res[1];
                // The first sample has no left neighbour, so it takes a one-sided forward
                // difference.
                res[0] = (v1 - v0) * invStep;

                for (int i = 1; i < n - 1; i++)
                {
                    float v2 = res[i + 1];
                    res[i] = (v2 - v0) * 0.5f * invStep; //дифференциал для i
                    v0 = v1;
                    v1 = v2;
                }

                // The last sample takes a one-sided backward difference from the two original tail
                // values. With n == 2 the loop is skipped and both ends get the same slope.
                res[n - 1] = (v1 - v0) * invStep;

                return series;
            }

            if (mode == DifferentiationMode.NewtonWithResampling)
            {
                var data = new float[n - 1];

                for (int k = 0; k < n - 1; k++)
                    data[k] = (series[k + 1] - series[k]) * invStep;

                // The resampled series has n - 1 values placed midway between source samples, so
                // sample k lies at Start + (k + 0.5) * Step.
                return new SeriesF(data, series.Start + series.Step * 0.5, series.Step);
            }

            throw new ArgumentException();
        }

        /// <summary>
        /// Интегрирование методом трапеций.
        /// Теоретически, dz/dx = y ==>> z = Integrate(y).
        /// Значения сдвигаются так, чтобы выполнялось равенство z(start) = 0.
        /// </summary>
        /// <param name="series">Функция</param>
        /// <param name="start">Позиция, в которой интеграл принимается равным нулю</param>
        public static SeriesF Integrate(SeriesF series, double start = 0)
        {
            var result = SeriesF.CreateCompatible(series);

            // cur is the running sum with the first sample counted at half weight. Adding half of
            // the next sample gives the trapezoid sum. Example with y = [2, 2, 2] and step 1:
            // result[1] = 2 and result[2] = 4.
            double cur = series[0] * 0.5;
            double step = series.Step;

            for (int i = 1; i < result.Count; i++)
            {
                double next = series[i];
                result[i] = (float)((cur + next * 0.5) * step);
                cur += next;
            }

            // The whole curve is shifted by its interpolated value at start, so z(start) = 0 even
            // when start falls between samples.
            double shift = -result.GetLinear(start);
            if (shift != 0) Add(result, shift);

            return result;
        }

        #endregion

        #region === Арифметические операции, записанные в объекте ===========================================


        #region Set

        /// <summary>
        /// Устанавливает для всего ряда постоянное значение
        /// </summary>
        public static SeriesF Set(SeriesF series, double value)
        {
            int n = series.Count;
            for (int i = 0; i < n; i++) series[i] = (float)value;
            return series;
        }

        /// <summary>
        /// Устанавливает для некоторого диапазона ряда постоянное значение,
        /// учитывая диапазоны за пределами исходного.
        /// Тут, к сожалению, все завязано на представлении равномерно распределенных отсчетов любого ряда на числовой оси.
        /// </summary>
        public static SeriesF Set(SeriesF series, IntervalD interval, double value)
        {
            if (_PrepareDoInInterval(series, interval, out int si, out int ei, out float sw, out float ew))
            {
                float[] data = series.Data;
                float v = (float)value;

                // Edge samples are blended toward v by their covered fraction. A weight of 1
                // replaces the sample outright, and a weight of 0 leaves it unchanged.
                data[si] = data[si] + (v - data[si]) * sw;
                for (int i = si + 1; i < ei; i++) data[i] = v;
                // When the interval fits inside one sample, si == ei. That sample was already
                // weighted by sw, so it must not be weighted again.
                if (ei > si) data[ei] = data[ei] + (v - data[ei]) * ew;
            }
            return series;
        }

        #endregion

        #region Add

        /// <summary>
        /// Добавляет постоянное значение ко всему ряду
        /// </summary>
        public static SeriesF Add(SeriesF series, double value)
        {
            int n = series.Count;
            for (int i = 0; i < n; i++) series[i] += (float)value;
            return series;
        }

        /// <summary>
        /// См. <see cref="Set(SeriesF, IntervalD, double)" />
        /// </summary>
        public static SeriesF Add(this SeriesF series, IntervalD interval, double value)
        {
            if (value != 0.0 && _PrepareDoInInterval(series, interval, out int si, out int ei, out float sw, out float ew))
            {
                float[] data = series.Data;
                float v = (float)value;
                // Edge samples receive only their covered fraction of the added value.
                data[si] += v * sw;
                for (int i = si + 1; i < ei; i++) data[i] += v;
                if (ei > si) data[ei] += v * ew;
            }
            return series;
        }

        /// <summary>
        /// Сложение рядов, если ряды имеют совместимую структуру, то сложение производится напрямую.
        /// </summary>
        public static SeriesF Add(SeriesF series, SeriesF other, double weight = 1.0)
        {
            if (series.IsCompatibleWith(other, 1E-6))
            {
                int n = series.Count;

                float[] data1 = series.Data, data2 = other.Data;

                if (weight != 0)
                {
                    if (weight == 1.0) for (int i = 0; i < n; i++) data1[i] += data2[i];
                    else
                    {
                        float w = (float)weight;
                        for (int i = 0; i < n; i++) data1[i] += data2[i] * w;
                    }
                }

                return series;
            }
            else
                throw new NotSupportedException("Ряды имеют несовместимую структуру");
        }
        #endregion

        #region Mul

        /// <summary>
        /// Перемножает все элементы ряда на заданное значение
        /// </summary>
        /// <returns></returns>
        public static SeriesF Mul(SeriesF series, double value)
        {
            int n = series.Count;
            for (int i = 0; i < n; i++) series[i] *= (float)value;
            return series;
        }

        /// <summary>
        /// Перемножает элементы ряда на заданное значение в интервале
        /// </summary>	
        public static SeriesF Mul(SeriesF series, IntervalD interval, double value)
        {
            if (value != 1.0 && _PrepareDoInInterval(series, interval, out int si, out int ei, out float sw, out float ew))
            {
                float[] data = series.Data;
                float v = (float)value;

                // The factor is blended between 1 and v, so a partly covered sample is scaled only
                // partly.
                data[si] *= 1 + (v - 1f) * sw;
                for (int i = si + 1; i < ei; i++) data[i] *= v;
                if (ei > si) data[ei] *= 1f + (v - 1f) * ew;
            }
            return series;
        }

        /// <summary>
        /// Перемножает элементы ряда, если ряды имеют совместимую структуру, то умножение производится напрямую.
        /// Иначе - бросается исключение.
        /// </summary>	
        public static SeriesF Mul(SeriesF series, SeriesF other)
        {
            if (series.IsCompatibleWith(other, 1E-6))
            {
                int n = series.Count;

                float[] data1 = series.Data, data2 = other.Data;

                for (int i = 0; i < n; i++)
                    data1[i] *= data2[i];

                return series;
            }
            else
                throw new NotSupportedException("Ряды имеют несовместимую структуру");
        }

        #endregion

        #endregion

        #region === Обычные арифметические операции ========================================================

        /// <summary>
        /// Вычисляет сумму всех элементов ряда
        /// </summary>
        /// <param name="series">Ряд</param>
        /// <returns>Сумма всех элементов</returns>
        public static double Sum(SeriesF series)
        {
            int n = series.Count;
            float[] rd = series.Data;
            // The end samples count at half weight, as in the trapezoid rule. With n == 1 the
            // expression gives rd[0] itself.
            double sum = (rd[0] + rd[n - 1]) * 0.5;
            for (int i = 1; i < n - 1; i++) sum += series[i];
            return sum;
        }

        /// <summary>
        /// Вычисляет сумму элементов ряда, принадлежавших области
        /// </summary>
        public static double Sum(SeriesF series, IntervalD interval)
        {
            if (_PrepareDoInInterval(series, interval, out int si, out int ei, out float sw, out float ew))
            {
                float[] data = series.Data;

                // The weights returned by _PrepareDoInInterval are doubled for the end samples.
                // Halving them here gives those samples the trapezoid half weight in the sum.
                if (si == 0 || si == data.Length - 1) sw *= 0.5f;
                if (ei == data.Length - 1) ew *= 0.5f;

                double sum = data[si] * sw;
                for (int i = si + 1; i < ei; i++) sum += data[i];
                if (ei > si) sum += data[ei] * ew;

                return sum;
            }
            return 0.0;
        }

        /// <summary>
        /// Определяет арифметическое среднее элементов ряда
        /// </summary>
        public static double Avg(SeriesF series)
        {
            if (series.Count == 1) return series[0];
            // The sum already halves both ends, so dividing by n - 1 gives the mean over the
            // spanned length. With a single sample this would divide by zero, which is why that
            // case is handled first.
            return Sum(series) / (series.Count - 1); //доп учет границ
        }

        /// <summary>
        /// Определяет арифметическое среднее элементов ряда в интервале
        /// </summary>
        public static double Avg(SeriesF series, IntervalD interval)
        {
            if (interval.Width <= 0) throw new ArgumentException("Передан пустой интервал");
            // The weighted sum is multiplied by Step to give an area, which is then divided by the
            // width to give the mean value over the positions.
            return Sum(series, interval) * series.Step / interval.Width;
        }

        #endregion

        #region === Мин/Макс/Диап ==========================================================================

        /// <summary>
        /// Находит минимальное значение в ряду
        /// </summary>
        public static double Min(SeriesF series)
        {
            float m = series[0];

            int n = series.Count;
            for (int i = 0; i < n; i++)
            {
                float v = series[i];
                if (v < m) m = v;
            }

            return m;
        }

        /// <summary>
        /// Находит минимальное значение в ряду на определенном интервале
        /// </summary>
        public static double? Min(SeriesF series, IntervalD interval)
        {
            var data = series.Data;
            int sc = data.Length;

            double rSt = (interval.Start - series.Start) * series.InvStep;
            double rEn = (interval.End - series.Start) * series.InvStep;

            // A null result means the interval misses the series entirely.
            if (interval.IsEmpty || rEn < 0 || rSt > sc - 1) return null;

            // sn is the first sample at or after the start. en is one past the last sample at or
            // before the end.
            int sn = (int)Math.Ceiling(rSt);
            int en = (int)Math.Floor(rEn) + 1;
            if (sn < 0) sn = 0;
            if (en > data.Length) en = data.Length;

            float min = float.PositiveInfinity;

            // If the interval starts or ends between samples, the interpolated value at that
            // boundary also competes for the minimum, not just the samples inside.
            if (rSt > 0) min = Math.Min(min, series.TryGetLinear(interval.Start) ?? float.PositiveInfinity);
            if (rEn < sc - 1) min = Math.Min(min, series.TryGetLinear(interval.End) ?? float.PositiveInfinity);

            for (int i = sn; i < en; i++)
            {
                float v = data[i];
                if (v < min) min = v;
            }

            return min;
        }

        /// <summary>
        /// Находит максимальное значение в ряду
        /// </summary>
        public static double Max(SeriesF series)
        {
            float m = series[0];

            int n = series.Count;
            for (int i = 0; i < n; i++)
            {
                float v = series[i];
                if (v > m) m = v;
            }

            return m;
        }

        /// <summary>
        /// Находит максимальное значение в ряду на определенном интервале
        /// </summary>
        public static double? Max(SeriesF series, IntervalD interval)
        {
            var data = series.Data;
            int sc = data.Length;

            double rSt = (interval.Start - series.Start) * series.InvStep;
            double rEn = (interval.End - series.Start) * series.InvStep;

            if (interval.IsEmpty || rEn < 0 || rSt > sc - 1) return null;

            int sn = (int)Math.Ceiling(rSt);
            int en = (int)Math.Floor(rEn) + 1;
            if (sn < 0) sn = 0;
            if (en > data.Length) en = data.Length;

            float max = float.NegativeInfinity;

            // If an interval boundary falls inside the series, the interpolated value there also
            // competes for the maximum.
            if (rSt > 0) max = Math.Max(max, series.TryGetLinear(interval.Start) ?? float.NegativeInfinity);
            if (rEn < sc - 1) max = Math.Max(max, series.TryGetLinear(interval.End) ?? float.NegativeInfinity);

            for (int i = sn; i < en; i++)
            {
                float v = data[i];
                if (v > max) max = v;
            }

            return max;
        }

        /// <summary>
        /// Определяет диапазон значений ряда
        /// </summary>
        public static IntervalF Diapason(SeriesF series)
        {
            float min = series[0], max = min;

            int n = series.Count;
            for (int i = 0; i < n; i++)
            {
                float v = series[i];
                if (v > max) max = v;
                else if (v < min) min = v;
            }

            return new IntervalF(min, max);
        }

        /// <summary>
        /// Находит диапазон значений ряда в определенном интервале
        /// </summary>
        public static IntervalF Diapason(SeriesF series, IntervalD interval)
        {
            var data = series.Data;
            int sc = data.Length;

            double rSt = (interval.Start - series.Start) * series.InvStep;
            double rEn = (interval.End - series.Start) * series.InvStep;

            if (interval.IsEmpty || rEn < 0 || rSt > sc - 1) return IntervalF.Empty;

            int sn = (int)Math.Ceiling(rSt);
            int en = (int)Math.Floor(rEn) + 1;
            if (sn < 0) sn = 0;
            if (en > data.Length) en = data.Length;

            float min = float.PositiveInfinity, max = float.NegativeInfinity;

            if (rSt > 0)
            {
                min = Math.Min(min, series.TryGetLinear(interval.Start) ?? float.PositiveInfinity);
                max = Math.Max(max, series.TryGetLinear(interval.Start) ?? float.NegativeInfinity);
            }
            if (rEn < sc - 1)
            {
                min = Math.Min(min, series.TryGetLinear(interval.End) ?? float.PositiveInfinity);
                max = Math.Max(max, series.TryGetLinear(interval.End) ?? float.NegativeInfinity);
            }

            for (int i = sn; i < en; i++)
            {
                float v = data[i];
                if (v < min) min = v;
                if (v > max) max = v;
            }

            // If no sample and no boundary value was found, min stays above max and the result is
            // Empty.
            if (min <= max) return new IntervalF(min, max);

            return IntervalF.Empty;
        }

        #endregion

        #region === Поиск (Solve) ==========================================================================
        /// <summary>
        /// Возвращает одну из позиций, где ряд принимает определенное значение.
        /// </summary>
        /// <param name="value">Значение</param>
        /// <param name="series">Ряд</param>
        /// <returns>При успешном поиске одна из позиций, где ряд принимает определенное значение. 
        /// В противном случае - null.</returns>
        public static double? Solve(double value, SeriesF series)
        {
            int? bsr = BinarySearch(value, series);
            if (bsr == null) return null;
            int bs = bsr.Value;

            // The match is at the last sample, so there is no following sample to interpolate
            // toward.
            if (bs == series.Count - 1) return series.End;

            float v1 = series[bs], v2 = series[bs + 1];
            // A flat bracket equal to the value has no unique crossing point, so its left sample
            // is returned.
            if (v1 == v2) return series.Start + bs * series.Step;

            return series.Start + (bs + SolveLinear(value, v1, v2)) * series.Step;
        }

        /// <summary>
        /// <para> Находит точку в интервале, где значение равно заданному. </para>
        /// <para> Разрешена передача интервала, выходящего за пределы ряда. При этом также может быть получен null, </para>
        /// </summary>
        /// <param name="value">Значение</param>
        /// <param name="series">Ряд</param>
        /// <param name="interval">Интервал</param>
        /// <returns>При успешном поиске одна из позиций, где ряд принимает определенное значение. 
        /// В противном случае - null.</returns>
        public static double? Solve(double value, SeriesF series, IntervalD interval)
        {
            if (!interval.IntersectsWith(series.Interval)) return null;

            // An interval reaching outside the series is clipped once and the method is called
            // again. After that, Contains holds.
            if (!series.Interval.Contains(interval))
                return Solve(value, series, series.Interval.IntersectBy(interval));

            int bs = (int)Math.Floor((interval.Start - series.Start) * series.InvStep);
            int be = (int)Math.Floor((interval.End - series.Start) * series.InvStep);

            // The bracket containing the interval start is checked first, so the leftmost crossing
            // is preferred. A crossing before interval.Start is rejected and the search moves on.
            float v1 = series[bs], v2 = series[bs + 1];
            if (value == v1 && value == v2) return interval.Start;

            if (value <= v1 && value >= v2 || value >= v1 && value <= v2)
            {
                double ret = series.Start + (bs + SolveLinear(value, v1, v2)) * series.Step;
                if (interval.Contains(ret)) return ret;
                else bs++;
            }
            else
                bs++;

            double? ret_end = null;

            // The end bracket is checked next. Its crossing is kept only as a fallback in case no
            // crossing is found between the two brackets.
            if (be < series.Count - 1)
            {
                float ve1 = series[be], ve2 = series[be + 1];
                if (value == ve1 && value == ve2) ret_end = series.Start + be * series.Step;
                else if (value <= ve1 && value >= ve2 || value >= ve1 && value <= ve2)
                {
                    double ret = series.Start + (be + SolveLinear(value, ve1, ve2)) * series.Step;
                    if (interval.Contains(ret)) ret_end = ret;
                }
            }
            else
                be = series.Count - 1;

            if (bs >= be) return ret_end;

            // The interior brackets are searched by bisection. This assumes the series is monotone
            // within them.
            var bss = BinarySearch(value, series, new IntervalI(bs, be + 1));
            if (bss != null)
            {
                int bt = bss.Value;

                if (bt == be) return series.Start + be * series.Step;
                float v = series[bt], nv = series[bt + 1];
                return series.Start + (bt + SolveLinear(value, v, nv)) * series.Step;
            }

            return ret_end;
        }

        /// <summary>
        /// Ищет x, который удовлетворяет значению y = func(x).
        /// Это дихотомия, решения найденные таким способо - хоть и не очень осмысленно - являются локальными.
        /// (выбор одного из нескольких возможных решений определен алгоритмом)
        /// </summary>
        /// <param name="value">Значение y</param>
        /// <param name="interval">Область изменений функции - пожертвуем приставку "monotoneous" в названии, забудем о ней)</param>
        /// <param name="eps">Необходимая точность определения аргумента</param>
        /// <param name="func">Одномерная функция</param>
        /// <returns></returns>
        public static double? Solve(double value, IntervalD interval, Func<double, double> func, double eps = 1E-6)
        {
            double sx = interval.Start, ex = interval.End;
            double sy = func(sx), ey = func(ex);

            // When both ends lie on the same side of value, no crossing is guaranteed, so null is
            // returned.
            if (sy > value && ey > value) return null;
            if (sy < value && ey < value) return null;

            if (value == sy) return sx;

            if (sy < ey) //-----------------------------------------------------------------------
                while (ex - sx > eps)
                {
                    double mx = (sx + ex) / 2;

                    // dichotomy - that's the main idea
                    double my = func(mx);
                    // Bisection keeps value between sy and ey. Which half is kept depends on
                    // whether the function rises or falls across the interval.
                    if (value <= my) { ex = mx; ey = my; } else { sx = mx; sy = my; }
                }
            else //-------------------------------------------------------------------------------
                while (ex - sx > eps)
                {
                    double mx = (sx + ex) / 2;

                    double my = func(mx);
                    if (value >= my) { ex = mx; ey = my; } else { sx = mx; sy = my; }
                }

            // After bisection the bracket is narrower than eps. A linear step inside it refines
            // the answer, except when it is flat, where that step would divide by zero.
            if (ey != sy)
            {
                double y = SolveLinear(value, sy, ey);
                return sx + y * (ex - sx);
            }
            else
            {
                return sx;
            }
        }

        /// <summary>
        /// Находит в упорядоченном ряду значений индекс, примерно соответствующий заданному значению.
        /// </summary>
        /// <param name="value">Значение для поиска</param>
        /// <param name="indexInterval">Интервал индексов</param>
        /// <param name="samplingFunc">Сэмплинг-функция упорядоченного ряда</param>
        /// <returns>Индекс сэмпла. Может иметь дробное значение, что указывает на промежуточное значение.</returns>
        public static double? Solve(double value, IntervalI indexInterval, Func<int, double> samplingFunc)
        {
            int? bsr = BinarySearch(value, indexInterval, samplingFunc);
            if (bsr == null) return null;

            int bs = bsr.Value;

            // At the last index there is no next sample, so the integer index itself is returned.
            if (bs == indexInterval.End - 1) return bs;

            double v1 = samplingFunc(bs), v2 = samplingFunc(bs + 1);
            return bs + SolveLinear(value, v1, v2);
        }

        /// <summary>
        /// <para> Ищет в упорядоченном ряду значений (в интервале [si..ei)) отсчет, наиболее приближенный к искомому. </para>
        /// <para> Ориентиром при поиске служит вхождение значения в вилку значений [vi, vi+1), где i - найденный отсчет.
        /// Если в ряду есть равные соседние значения, гарантируется, 
        /// что поиск выберет самый правый отсчет из соседних равных:
        /// vi != vi-1 &amp;&amp; vi == value.
        /// </para>
        /// </summary>
        /// <param name="value">Искомое значение</param>
        /// <param name="series">Упорядоченный ряд</param>
        /// <returns>Отфильтрованный индекс ближайшего сэмпла.</returns>
        public static int? BinarySearch(double value, SeriesF series)
        {
            int si = 0, ei = series.Count;

            double s = series[si], e = series[ei - 1];

            // A value outside the range of the two end samples returns null. This assumes the
            // series is monotone.
            if (s > value && e > value) return null;
            if (s < value && e < value) return null;

            if (value == s) return si;

            int mi;
            if (s < e) //---------------------------------------
                while (ei - si > 1)
                {
                    mi = (si + ei) / 2;

                    // Invariant: value lies in the bracket from sample si to sample ei, and the
                    // loop stops when the two indices are adjacent.
                    if (value <= series[mi]) { ei = mi; } else { si = mi; }
                }
            else //---------------------------------------------
                while (ei - si > 1)
                {
                    mi = (si + ei) / 2;

                    if (value >= series[mi]) { ei = mi; } else { si = mi; }
                }

            // If the value equals the right sample of the bracket exactly, the search advances to
            // that sample so the rightmost equal sample is chosen.
            if (ei < series.Count && series[ei] == value && series[si] != value)
                si++;

            return si;
        }

        /// <summary>
        /// <para> Ищет в упорядоченном ряду значений (в интервале [si..ei)) отсчет, наиболее приближенный к искомому. </para>
        /// <para> Ориентиром при поиске служит вхождение значения в вилку значений [vi, vi+1), где i - найденный отсчет.
        /// Если в ряду есть равные соседние значения, гарантируется, 
        /// что поиск выберет самый правый отсчет из соседних равных:
        /// vi != vi-1 &amp;&amp; vi == value.
        /// </para>
        /// </summary>
        /// <param name="value">Искомое значение</param>
        /// <param name="series">Упорядоченный ряд</param>
        /// <param name="indexInterval">Интервал индексов</param>
        /// <returns>Отфильтрованный индекс ближайшего сэмпла.</returns>
        public static int? BinarySearch(double value, SeriesF series, IntervalI indexInterval)
        {
            // The index range is clamped to the series, and an empty result returns null.
            int si = Math.Max(indexInterval.Start, 0), ei = Math.Min(indexInterval.End, series.Count);
            if (si >= ei) return null;

            double s = series[si], e = series[ei - 1];

            if (s > value && e > value) return null;
            if (s < value && e < value) return null;

            if (value == s) return si;

            int mi;
            if (s < e) //---------------------------------------
                while (ei - si > 1)
                {
                    mi = (si + ei) / 2;

                    if (value <= series[mi]) { ei = mi; } else { si = mi; }
                }
            else //---------------------------------------------
                while (ei - si > 1)
                {
                    mi = (si + ei) / 2;

                    if (value >= series[mi]) { ei = mi; } else { si = mi; }
                }

            // The step to the right never leaves the requested index range.
            if (ei < series.Count && ei < indexInterval.End && series[ei] == value && series[si] != value)
                si++;

            return si;
        }

        /// <summary>
        /// <para> Ищет в упорядоченном ряду значений (в интервале [si..ei)) отсчет, наиболее приближенный к искомому. </para>
        /// <para> Ориентиром при поиске служит вхождение значения в вилку значений [vi, vi+1), где i - найденный отсчет.
        /// Если в ряду есть равные соседние значения, гарантируется, 
        /// что поиск выберет самый правый отсчет из соседних равных:
        /// vi != vi-1 &amp;&amp; vi == value.
        /// </para>
        /// </summary>
        /// <param name="value">Искомое значение</param>
        /// <param name="indexInterval">Интервал индексов</param>
        /// <param name="samplingFunc">Сэмплинг-функция</param>
        /// <returns>Отфильтрованный индекс ближайшего сэмпла.</returns>
        public static int? BinarySearch(double value, IntervalI indexInterval, Func<int, double> samplingFunc)
        {
            if (indexInterval.IsEmpty)
                return null;

            int si = indexInterval.Start, ei = indexInterval.End;

            double s = samplingFunc(si), e = samplingFunc(ei - 1);

            if (s > value && e > value) return null;
            if (s < value && e < value) return null;

            if (value == s) return si;

            int mi;
            if (s < e) //---------------------------------------
                while (ei - si > 1)
                {
                    mi = (si + ei) / 2;

                    if (value <= samplingFunc(mi)) { ei = mi; } else { si = mi; }
                }
            else //---------------------------------------------
                while (ei - si > 1)
                {
                    mi = (si + ei) / 2;

                    if (value >= samplingFunc(mi)) { ei = mi; } else { si = mi; }
                }

            // The step to the right uses the exclusive End, so samplingFunc is never called
            // outside the interval.
            if (ei < indexInterval.End && samplingFunc(ei) == value && samplingFunc(si) != value)
                si++;

            return si;
        }

        /// <summary>
        /// <para> Возвращает позицию значения, расположенного между двумя заданными ранее. </para>
        /// <para>
        /// Пусть A - значение в начале интервала, B - значение в конце, A ≠ B, X - найденное значение.
        /// Тогда результат вычисляется по формуле: (X - A) / (B - A)
        /// </para>
        /// </summary>
        /// <param name="y">Найденное значение</param>
        /// <param name="sy">Начало интервала</param>
        /// <param name="ey">Конец</param>
        public static double SolveLinear(double y, double sy, double ey)
        {
            if (sy == ey) throw new InvalidOperationException("Значение sy не должно быть равно ey");

            // The result is the fractional position of y between sy and ey. Example: y = 3, sy =
            // 2, ey = 6 gives 0.25. Values outside 0 to 1 extrapolate.
            return (y - sy) / (ey - sy);
        }
        #endregion

        #region === Инвентаризация структуры данных ========================================================

        /// <summary>
        /// Инвертировать ось координат.
        /// </summary>
        /// <param name="originalSeries">Оригинальный ряд</param>
        /// <param name="step">Шаг, с которым строится новый ряд.</param>
        /// <returns>Инвертированный ряд.</returns>
        public static SeriesF Inverse(SeriesF originalSeries, int step)
        {
            if (step <= 0)
                throw new ArgumentOutOfRangeException();

            // The new position axis spans the value range of the original series, in units of
            // step.
            IntervalF d = Diapason(originalSeries);

            var inverted = new SeriesF((int)Math.Ceiling((d.Size / step)) + 1, d.Start, step)
            {
                ValueUnits = originalSeries.PositionUnits,
                PositionUnits = originalSeries.ValueUnits
            };

            double ova = originalSeries[0];
            double opa = originalSeries.GetPosition(0);

            double start = inverted.Start;
            double invStep = inverted.InvStep;

            int lastIndex = -1;
            double latestSE = 0, latestEnd = 0, latestSlope = 0;

            for (int n = 1; n < originalSeries.Count; n++)
            {
                double lva = ova;
                double lpa = opa;

                ova = originalSeries[n];
                opa = originalSeries.GetPosition(n);

                // A flat segment has an infinite dx/dy slope, so it adds nothing to the inverted
                // series.
                if (ova == lva) continue; // горизонтальный участок пропускаем

                int
                    sk = (int)Math.Ceiling((Math.Min(lva, ova) - start) * invStep),
                    ek = (int)Math.Floor((Math.Max(lva, ova) - start) * invStep) + 1;

                if (sk < 0) sk = 0;
                if (ek > inverted.Count) ek = inverted.Count;

                // curSlope is the change in position per unit value. Each inverted sample inside
                // the segment's value span gets the linearly interpolated position.
                double curSlope = (opa - lpa) / (ova - lva);

                for (int k = sk; k < ek; k++)
                {
                    double passedy = inverted.GetPosition(k);
                    double fyc = lpa + (passedy - lva) * curSlope;
                    // When segments overlap in value, the later segment overwrites earlier ones,
                    // so the last crossing wins.
                    inverted[k] = (float)fyc;

                    // The segment that reached the highest inverted index is remembered so the
                    // tail can be extrapolated from it.
                    if (k > lastIndex)
                    {
                        lastIndex = k;
                        latestSE = lpa;
                        latestEnd = lva;
                        latestSlope = curSlope;
                    }
                }
            }

            if (lastIndex < inverted.Count && lastIndex != -1)
            {
                // Samples from lastIndex to the end are extrapolated with the last segment's line.
                // The Ceiling in the count can add samples beyond the value range.
                for (int k = lastIndex; k < inverted.Count; k++)
                {
                    double posy = inverted.GetPosition(k);
                    double fyc = latestSE + (posy - latestEnd) * latestSlope;
                    inverted[k] = (float)fyc;
                }
            }

            return inverted;
        }

        #endregion

        #region === Отложенная логика ======================================================================

        /// <summary>
        /// Подготавливает данные для выполнения арифметических операций над значениями на внутреннем интервале
        /// </summary>
        private static bool _PrepareDoInInterval(SeriesF series, IntervalD interval,
            out int si, out int ei, out float sw, out float ew)
        {
            // Positions are turned into fractional indices. Sample i owns the cell [i - 0.5, i +
            // 0.5], and the two end samples own only half a cell, which is why their weights are
            // doubled.
            int n = series.Count;

            double sr = (interval.Start - series.Start) * series.InvStep;
            double er = (interval.End - series.Start) * series.InvStep;

            // An interval that ends at or before the first sample, or starts at or after the last
            // one, touches nothing. The caller then skips the operation.
            if (interval.IsEmpty || er <= 0 || sr >= n - 1)
            {
                si = -1;
                ei = -1;
                sw = 0;
                ew = 0;
                return false;
            }

            // An interval starting before the series gives sample 0 full weight if it reaches past
            // index 0.5. Otherwise the weight is the covered fraction of sample 0's half cell.
            if (sr < 0)
            {
                si = 0;
                if (er > 0.5) sw = 1;
                else sw = (float)er * 2;
            }
            else
            {
                // Math.Round uses banker's rounding here, so a start of exactly 2.5 maps to sample
                // 2.
                si = (int)Math.Round(sr);
                // If the interval ends inside the start sample's own cell, only the part between
                // sr and er counts toward sw.
                if (er <= si + 0.5)
                {
                    if (er >= n - 1) sw = (float)(n - 1 - sr) * 2;
                    else if (si == 0 || si == n - 1) sw = (float)(er - sr) * 2;
                    else sw = (float)(er - sr);
                }
                else
                {
                    // Example: sr = 1.2 gives si = 1 and sw = 1.5 - 1.2 = 0.3 when the interval
                    // continues past the cell.
                    if (si > 0) sw = (float)(si + 0.5 - sr);
                    else if (si == 0) sw = (float)(0.5 - sr) * 2;
                    else throw new Exception();
                }
            }

            // An interval reaching the last sample or beyond covers the last sample completely.
            if (er >= n - 1)
            {
                ei = n - 1;
                ew = 1;
            }
            else
            {
                ei = (int)Math.Round(er);
                // Example with n = 5 and er = 3.7: ei = 4 = n - 1, so ew = (3.7 - 3.5) * 2 = 0.4,
                // because the last sample owns only half a cell.
                if (ei < n - 1) ew = (float)(er - (ei - 0.5));
                else if (ei == n - 1) ew = (float)(er - (n - 1.5)) * 2;
                else throw new Exception();
            }

            return true;
        }

        #endregion
    }
}
