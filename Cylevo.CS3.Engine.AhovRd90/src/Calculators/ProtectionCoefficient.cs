/*
 * Computes a protection coefficient from a three-way table indexed by the period of the day, the
 * release duration and the shelter condition. Each call rebuilds the 8×5×6 table as a local array
 * before reading it. The hour of dateTime picks the period row. The warning and rural flags, plus
 * IsWinterTime's check against the agricultural-work bounds in CommonSettings, pick the condition
 * slice. A duration under 15 minutes or of 3 hours and more reads a single cell. Any duration in
 * between is passed to LinearInterpolation over the five duration columns of the chosen row and
 * slice.
 */
using System;
using System.Collections.Generic;
using Cylevo.CS3.Engine.Common.MyMath;
using Cylevo.CS3.Configurations;

namespace Cylevo.CS3.Engine.AhovRd90.Calculators
{
    /// <summary>
    /// Статический класс коэффициента защищенности
    /// </summary>
    public static class ProtectionCoefficient
    {
        /// <summary>
        /// Вычисляет коэффициент защищенности  
        /// </summary>
        /// <param name="duration">Длительность выброса(испарение)</param>
        /// <param name="warning">Предупреждение</param>
        /// <param name="rural">Сельская местность</param>
        /// <param name="dateTime">Время начала аварии</param>
        public static double Calculate(TimeSpan duration, bool warning, bool rural, DateTime dateTime)
        {
            /*Таблица А.10 
             * coefficientTable[i, j, k] 
             * i: период суток, определяемый по часу начала аварии.
             * Он может принимать значения 0 - 7
             * j: Продолжительность выброса (испарения) в минутах
             * j принимает следующие значения:
             *             0-15: 0
             *            16-30: 1
             *            31-60: 2
             *           61-120: 3
             *           121-180: 4
             * k: условие укрытия, значения 0 - 5: +3 при предупреждении,
             * для сельской местности +1 в период сельхозработ, +2 вне его
             */
            double[,,] coefficientTable = new double[8, 5, 6];
            // Slice k = 0 is reached only when warning and rural are both false; each period row
            // 0-7 gets five values, one per duration column 0-4.
            coefficientTable[0, 0, 0] = 0.95;
            coefficientTable[0, 1, 0] = 0.89;
            coefficientTable[0, 2, 0] = 0.76;
            coefficientTable[0, 3, 0] = 0.36;
            coefficientTable[0, 4, 0] = 0.09;
            coefficientTable[1, 0, 0] = 0.84;
            coefficientTable[1, 1, 0] = 0.72;
            coefficientTable[1, 2, 0] = 0.64;
            coefficientTable[1, 3, 0] = 0.29;
            coefficientTable[1, 4, 0] = 0.07;
            coefficientTable[2, 0, 0] = 0.64;
            coefficientTable[2, 1, 0] = 0.54;
            coefficientTable[2, 2, 0] = 0.35;
            coefficientTable[2, 3, 0] = 0.13;
            coefficientTable[2, 4, 0] = 0.02;
            coefficientTable[3, 0, 0] = 0.69;
            coefficientTable[3, 1, 0] = 0.58;
            coefficientTable[3, 2, 0] = 0.37;
            coefficientTable[3, 3, 0] = 0.15;
            coefficientTable[3, 4, 0] = 0.03;
            coefficientTable[4, 0, 0] = 0.72;
            coefficientTable[4, 1, 0] = 0.64;
            coefficientTable[4, 2, 0] = 0.47;
            coefficientTable[4, 3, 0] = 0.2;
            coefficientTable[4, 4, 0] = 0.04;
            coefficientTable[5, 0, 0] = 0.68;
            coefficientTable[5, 1, 0] = 0.58;
            coefficientTable[5, 2, 0] = 0.37;
            coefficientTable[5, 3, 0] = 0.15;
            coefficientTable[5, 4, 0] = 0.03;
            coefficientTable[6, 0, 0] = 0.69;
            coefficientTable[6, 1, 0] = 0.62;
            coefficientTable[6, 2, 0] = 0.47;
            coefficientTable[6, 3, 0] = 0.19;
            coefficientTable[6, 4, 0] = 0.04;
            coefficientTable[7, 0, 0] = 0.88;
            coefficientTable[7, 1, 0] = 0.82;
            coefficientTable[7, 2, 0] = 0.67;
            coefficientTable[7, 3, 0] = 0.3;
            coefficientTable[7, 4, 0] = 0.07;

            // Slice k = 1 is reached when rural is true, warning is false and IsWinterTime returns
            // false, that is, dateTime lies inside the configured agricultural period.
            coefficientTable[0, 0, 1] = 0.72;
            coefficientTable[0, 1, 1] = 0.69;
            coefficientTable[0, 2, 1] = 0.6;
            coefficientTable[0, 3, 1] = 0.28;
            coefficientTable[0, 4, 1] = 0.07;
            coefficientTable[1, 0, 1] = 0.39;
            coefficientTable[1, 1, 1] = 0.37;
            coefficientTable[1, 2, 1] = 0.32;
            coefficientTable[1, 3, 1] = 0.15;
            coefficientTable[1, 4, 1] = 0.1;
            coefficientTable[2, 0, 1] = 0.24;
            coefficientTable[2, 1, 1] = 0.23;
            coefficientTable[2, 2, 1] = 0.2;
            coefficientTable[2, 3, 1] = 0.1;
            coefficientTable[2, 4, 1] = 0.02;
            coefficientTable[3, 0, 1] = 0.19;
            coefficientTable[3, 1, 1] = 0.18;
            coefficientTable[3, 2, 1] = 0.16;
            coefficientTable[3, 3, 1] = 0.08;
            coefficientTable[3, 4, 1] = 0.02;
            coefficientTable[4, 0, 1] = 0.17;
            coefficientTable[4, 1, 1] = 0.14;
            coefficientTable[4, 2, 1] = 0.12;
            coefficientTable[4, 3, 1] = 0.06;
            coefficientTable[4, 4, 1] = 0.02;
            coefficientTable[5, 0, 1] = 0.15;
            coefficientTable[5, 1, 1] = 0.14;
            coefficientTable[5, 2, 1] = 0.12;
            coefficientTable[5, 3, 1] = 0.06;
            coefficientTable[5, 4, 1] = 0.02;
            coefficientTable[6, 0, 1] = 0.19;
            coefficientTable[6, 1, 1] = 0.18;
            coefficientTable[6, 2, 1] = 0.16;
            coefficientTable[6, 3, 1] = 0.08;
            coefficientTable[6, 4, 1] = 0.02;
            coefficientTable[7, 0, 1] = 0.48;
            coefficientTable[7, 1, 1] = 0.46;
            coefficientTable[7, 2, 1] = 0.4;
            coefficientTable[7, 3, 1] = 0.19;
            coefficientTable[7, 4, 1] = 0.05;

            // Slice k = 2 is reached when rural is true, warning is false and dateTime lies
            // outside the configured agricultural period.
            coefficientTable[0, 0, 2] = 0.87;
            coefficientTable[0, 1, 2] = 0.84;
            coefficientTable[0, 2, 2] = 0.72;
            coefficientTable[0, 3, 2] = 0.33;
            coefficientTable[0, 4, 2] = 0.15;
            coefficientTable[1, 0, 2] = 0.59;
            coefficientTable[1, 1, 2] = 0.57;
            coefficientTable[1, 2, 2] = 0.48;
            coefficientTable[1, 3, 2] = 0.23;
            coefficientTable[1, 4, 2] = 0.05;
            coefficientTable[2, 0, 2] = 0.24;
            coefficientTable[2, 1, 2] = 0.23;
            coefficientTable[2, 2, 2] = 0.2;
            coefficientTable[2, 3, 2] = 0.1;
            coefficientTable[2, 4, 2] = 0.02;
            coefficientTable[3, 0, 2] = 0.19;
            coefficientTable[3, 1, 2] = 0.18;
            coefficientTable[3, 2, 2] = 0.16;
            coefficientTable[3, 3, 2] = 0.08;
            coefficientTable[3, 4, 2] = 0.02;
            coefficientTable[4, 0, 2] = 0.24;
            coefficientTable[4, 1, 2] = 0.23;
            coefficientTable[4, 2, 2] = 0.2;
            coefficientTable[4, 3, 2] = 0.1;
            coefficientTable[4, 4, 2] = 0.02;
            coefficientTable[5, 0, 2] = 0.48;
            coefficientTable[5, 1, 2] = 0.46;
            coefficientTable[5, 2, 2] = 0.4;
            coefficientTable[5, 3, 2] = 0.19;
            coefficientTable[5, 4, 2] = 0.05;
            coefficientTable[6, 0, 2] = 0.59;
            coefficientTable[6, 1, 2] = 0.57;
            coefficientTable[6, 2, 2] = 0.48;
            coefficientTable[6, 3, 2] = 0.23;
            coefficientTable[6, 4, 2] = 0.05;
            coefficientTable[7, 0, 2] = 0.78;
            coefficientTable[7, 1, 2] = 0.73;
            coefficientTable[7, 2, 2] = 0.64;
            coefficientTable[7, 3, 2] = 0.3;
            coefficientTable[7, 4, 2] = 0.07;

            // Slice k = 3 is reached when warning is true and rural is false.
            coefficientTable[0, 0, 3] = 0.95;
            coefficientTable[0, 1, 3] = 0.89;
            coefficientTable[0, 2, 3] = 0.76;
            coefficientTable[0, 3, 3] = 0.36;
            coefficientTable[0, 4, 3] = 0.09;
            coefficientTable[1, 0, 3] = 0.93;
            coefficientTable[1, 1, 3] = 0.87;
            coefficientTable[1, 2, 3] = 0.74;
            coefficientTable[1, 3, 3] = 0.35;
            coefficientTable[1, 4, 3] = 0.1;
            coefficientTable[2, 0, 3] = 0.78;
            coefficientTable[2, 1, 3] = 0.68;
            coefficientTable[2, 2, 3] = 0.49;
            coefficientTable[2, 3, 3] = 0.22;
            coefficientTable[2, 4, 3] = 0.06;
            coefficientTable[3, 0, 3] = 0.79;
            coefficientTable[3, 1, 3] = 0.67;
            coefficientTable[3, 2, 3] = 0.47;
            coefficientTable[3, 3, 3] = 0.21;
            coefficientTable[3, 4, 3] = 0.04;
            coefficientTable[4, 0, 3] = 0.83;
            coefficientTable[4, 1, 3] = 0.74;
            coefficientTable[4, 2, 3] = 0.56;
            coefficientTable[4, 3, 3] = 0.25;
            coefficientTable[4, 4, 3] = 0.05;
            coefficientTable[5, 0, 3] = 0.79;
            coefficientTable[5, 1, 3] = 0.69;
            coefficientTable[5, 2, 3] = 0.49;
            coefficientTable[5, 3, 3] = 0.22;
            coefficientTable[5, 4, 3] = 0.04;
            coefficientTable[6, 0, 3] = 0.86;
            coefficientTable[6, 1, 3] = 0.78;
            coefficientTable[6, 2, 3] = 0.63;
            coefficientTable[6, 3, 3] = 0.28;
            coefficientTable[6, 4, 3] = 0.06;
            coefficientTable[7, 0, 3] = 0.91;
            coefficientTable[7, 1, 3] = 0.85;
            coefficientTable[7, 2, 3] = 0.71;
            coefficientTable[7, 3, 3] = 0.34;
            coefficientTable[7, 4, 3] = 0.09;

            // Slice k = 4 is reached when warning and rural are both true and dateTime lies inside
            // the configured agricultural period.
            coefficientTable[0, 0, 4] = 0.78;
            coefficientTable[0, 1, 4] = 0.73;
            coefficientTable[0, 2, 4] = 0.64;
            coefficientTable[0, 3, 4] = 0.3;
            coefficientTable[0, 4, 4] = 0.08;
            coefficientTable[1, 0, 4] = 0.5;
            coefficientTable[1, 1, 4] = 0.48;
            coefficientTable[1, 2, 4] = 0.42;
            coefficientTable[1, 3, 4] = 0.21;
            coefficientTable[1, 4, 4] = 0.07;
            coefficientTable[2, 0, 4] = 0.39;
            coefficientTable[2, 1, 4] = 0.37;
            coefficientTable[2, 2, 4] = 0.32;
            coefficientTable[2, 3, 4] = 0.15;
            coefficientTable[2, 4, 4] = 0.04;
            coefficientTable[3, 0, 4] = 0.33;
            coefficientTable[3, 1, 4] = 0.31;
            coefficientTable[3, 2, 4] = 0.27;
            coefficientTable[3, 3, 4] = 0.13;
            coefficientTable[3, 4, 4] = 0.03;
            coefficientTable[4, 0, 4] = 0.31;
            coefficientTable[4, 1, 4] = 0.3;
            coefficientTable[4, 2, 4] = 0.26;
            coefficientTable[4, 3, 4] = 0.12;
            coefficientTable[4, 4, 4] = 0.03;
            coefficientTable[5, 0, 4] = 0.31;
            coefficientTable[5, 1, 4] = 0.3;
            coefficientTable[5, 2, 4] = 0.26;
            coefficientTable[5, 3, 4] = 0.12;
            coefficientTable[5, 4, 4] = 0.05;
            coefficientTable[6, 0, 4] = 0.35;
            coefficientTable[6, 1, 4] = 0.33;
            coefficientTable[6, 2, 4] = 0.29;
            coefficientTable[6, 3, 4] = 0.14;
            coefficientTable[6, 4, 4] = 0.03;
            coefficientTable[7, 0, 4] = 0.59;
            coefficientTable[7, 1, 4] = 0.57;
            coefficientTable[7, 2, 4] = 0.48;
            coefficientTable[7, 3, 4] = 0.23;
            coefficientTable[7, 4, 4] = 0.07;

            // Slice k = 5 is the largest condition index the flags can produce: warning is true,
            // rural is true, and dateTime lies outside the agricultural period.
            coefficientTable[0, 0, 5] = 0.89;
            coefficientTable[0, 1, 5] = 0.85;
            coefficientTable[0, 2, 5] = 0.74;
            coefficientTable[0, 3, 5] = 0.35;
            coefficientTable[0, 4, 5] = 0.09;
            coefficientTable[1, 0, 5] = 0.81;
            coefficientTable[1, 1, 5] = 0.77;
            coefficientTable[1, 2, 5] = 0.67;
            coefficientTable[1, 3, 5] = 0.2;
            coefficientTable[1, 4, 5] = 0.08;
            coefficientTable[2, 0, 5] = 0.39;
            coefficientTable[2, 1, 5] = 0.37;
            coefficientTable[2, 2, 5] = 0.32;
            coefficientTable[2, 3, 5] = 0.15;
            coefficientTable[2, 4, 5] = 0.04;
            coefficientTable[3, 0, 5] = 0.33;
            coefficientTable[3, 1, 5] = 0.31;
            coefficientTable[3, 2, 5] = 0.27;
            coefficientTable[3, 3, 5] = 0.13;
            coefficientTable[3, 4, 5] = 0.03;
            coefficientTable[4, 0, 5] = 0.39;
            coefficientTable[4, 1, 5] = 0.37;
            coefficientTable[4, 2, 5] = 0.32;
            coefficientTable[4, 3, 5] = 0.15;
            coefficientTable[4, 4, 5] = 0.04;
            coefficientTable[5, 0, 5] = 0.59;
            coefficientTable[5, 1, 5] = 0.57;
            coefficientTable[5, 2, 5] = 0.48;
            coefficientTable[5, 3, 5] = 0.23;
            coefficientTable[5, 4, 5] = 0.05;
            coefficientTable[6, 0, 5] = 0.66;
            coefficientTable[6, 1, 5] = 0.62;
            coefficientTable[6, 2, 5] = 0.55;
            coefficientTable[6, 3, 5] = 0.26;
            coefficientTable[6, 4, 5] = 0.04;
            coefficientTable[7, 0, 5] = 0.81;
            coefficientTable[7, 1, 5] = 0.77;
            coefficientTable[7, 2, 5] = 0.67;
            coefficientTable[7, 3, 5] = 0.32;
            coefficientTable[7, 4, 5] = 0.06;

            // Holds the period-of-day row index 0-7, not the clock hour.
            int hour;
            // Duration column index; it is assigned only in the two branches that fall through to
            // the final table read.
            int time;
            // Built up from the flags below and always ends in the range 0-5, which matches the
            // table's third dimension of size 6.
            int condition = 0;
            // Only dateTime.Hour is used and minutes are ignored. For example, 23:30 and 00:10
            // give row 7, 03:00 gives 0, 06:45 gives 1, 08:00 gives 2, 12:59 gives 3, 14:00 gives
            // 4, 16:00 gives 5, and 18:59 gives 6.
            if ((dateTime.Hour == 0) || (dateTime.Hour >= 19))
                hour = 7;
            else if (dateTime.Hour < 6)
                hour = 0;
            else if (dateTime.Hour < 7)
                hour = 1;
            else if (dateTime.Hour < 10)
                hour = 2;
            else if (dateTime.Hour < 13)
                hour = 3;
            else if (dateTime.Hour < 15)
                hour = 4;
            else if (dateTime.Hour < 17)
                hour = 5;
            else
                hour = 6;

            // A warning moves the lookup from slices 0-2 to slices 3-5.
            if (warning)
                condition += 3;
            // Rural adds 1 when dateTime falls inside the configured agricultural period and 2
            // otherwise. For example, a warning with rural outside the period gives 3 + 2 = 5.
            if (rural)
                condition += IsWinterTime(dateTime) ? 2 : 1;

            // Any duration below 15 minutes, including a zero or negative one, reads column 0
            // directly with no interpolation.
            if (duration.TotalMinutes < 15)
            {
                time = 0;
            }
            else if (duration.TotalHours >= 3)
            {
                // Three hours or more reads column 4. Exactly 180 minutes lands here, so longer
                // releases never go past the last column.
                time = 4;
            }
            else
            {
                // These minute values are the x-coordinates of columns 0-4 in order. They must
                // stay aligned with the table's second index, or the interpolation will pair a
                // duration with the wrong column.
                int[] totalMinutes = { 15, 30, 60, 120, 180 };
                List<PointFunction> pointsFunction = new List<PointFunction>();
                for (int l = 0; l < 5; l++)
                {
                    // Builds (minutes, coefficient) nodes from one row and slice. For example, at
                    // 11:00 with no warning and urban terrain, hour is 3 and condition is 0, so
                    // the nodes are (15, 0.69), (30, 0.58), (60, 0.37), (120, 0.15) and (180,
                    // 0.03).
                    pointsFunction.Add(new PointFunction(totalMinutes[l], coefficientTable[hour, l, condition]));
                }
                // Returns at once for durations from 15 up to but not including 180 minutes. This
                // path leaves time unassigned and skips the final table read.
                return (new LinearInterpolation(pointsFunction)).F(duration.TotalMinutes);
            }
            // Reached only for durations under 15 minutes or of 3 hours and more, where time was
            // set to 0 or 4.
            return coefficientTable[hour, time, condition];
        }

        /// <summary>
        /// Returns false when dateTime lies between BeginningOfAgriculturalWork and
        /// EndOfAgriculturalWork, both ends inclusive, and true otherwise. Calculate turns this
        /// result into a rural condition offset of 1 or 2.
        /// </summary>
        private static bool IsWinterTime(DateTime dateTime)
        {
            // The bounds are read from the CommonSettings singleton on each call, so a change to
            // the settings affects the next calculation. Both comparisons use whole values, so a
            // moment equal to either bound counts as inside the period.
            if (dateTime >= CommonSettings.Instance.TaskSettings.AhovRd90Task.BeginningOfAgriculturalWork &&
                    dateTime <= CommonSettings.Instance.TaskSettings.AhovRd90Task.EndOfAgriculturalWork)
                return false;
            // Covers a dateTime before the beginning bound or after the end bound; it selects the
            // +2 rural offset.
            return true;
        }
    }
}
