namespace Cylevo.CS3.Engine.Flood.Freshet
{
    using Model.Flood.Freshet;
    using System;
    using System.Text;

    /// <summary>
    /// Представляет калькулятор для расчёта параметров половодья
    /// </summary>
    public static class FreshetCalculator
    {
        /// <summary>
        /// Время добегания 0-го створа
        /// </summary>
        public const double Tof = 0.0;

        /// <summary>
        /// Вычисление объема стока дождевых вод в створе (3.1, 3.16)
        /// </summary>
        /// <param name="X">Максимальный суточный слой осадков 3% обеспеченности, мм</param>
        /// <param name="F">Площадь водосбора до рассчитываемого створа, км2</param>
        /// <param name="n">Коэффициент, учитывающий насыщенность поверхности талыми или дождевыми водами и залесенности</param>
        /// <param name="journal">Журнал подробных вычислений</param>
        /// <returns>Объем стока дождевых вод, м3</returns>
        public static double W(double X, double F, double n, StringBuilder journal = null)
        {
            // One millimetre of water over one square kilometre is 1000 m3, which is where the
            // factor comes from. For example, X = 50, F = 100 and n = 0.5 give 2,500,000 m3.
            var W = X * F * n * 1000;

            if (journal != null)
            {
                journal.AppendLine("Вычисление объема стока дождевых вод в створе (3.1, 3.16):");
                journal.AppendLine("\tW = X * F * n * 1000");
                journal.AppendFormat("\tX = {0}, F = {1}, n = {2}", X, F, n);
                journal.AppendLine();
                journal.AppendFormat("\tW = {0}", W);
                journal.AppendLine();
                journal.AppendLine();
            }
            

            return W;
        }

        /// <summary>
        /// Определение максимальной глубины затопления в створе (3.2, 3.18)
        /// </summary>
        /// <param name="Hb">Бытовая глубина в рассматриваемом створе, м</param>
        /// <param name="tau">Коэффициент шероховатости русла реки или дна водохранилища</param>
        /// <param name="Qm">Максимальный расход в створе, м3/сек</param>
        /// <param name="Qb">Расход бытового потока, м3/сек</param>
        /// <param name="k">Показатель формы долины</param>
        /// <param name="journal">Журнал подробных вычислений</param>
        /// <returns>Максимальная глубина затопления, м</returns>
        public static double Hm(double Hb, double tau, double Qm, double Qb, double k, StringBuilder journal = null)
        {
            // Qb must be non-zero and tau * Qm / Qb must be positive, or Math.Pow returns infinity
            // or NaN. For example, Hb = 2, tau = 1, Qm / Qb = 8 and k = 1.333 make the exponent
            // 1/3, so Hm = 2 * 2 = 4.
            var Hm = Hb * Math.Pow(tau * (Qm / Qb), 1.0 / (k + 1.667));

            if (journal != null)
            {
                journal.AppendLine("Определение максимальной глубины затопления в створе (3.2, 3.18):");
                journal.AppendLine("\tHm = Hb*(tau*(Qm/Qb)^(1/(k + 1.667))");
                journal.AppendFormat("\tHb = {0}, tau = {1}, Qm= {2}, Qb= {3}, k= {4}", Hb, tau, Qm, Qb, k);
                journal.AppendLine();
                journal.AppendFormat("\tHm = {0}", Hm);
                journal.AppendLine();
                journal.AppendLine();
            }
            

            return Hm;
        }

        /// <summary>
        /// Определение расхода бытового потока в створе (3.10)
        /// </summary>
        /// <param name="Hb">Бытовая глубина в рассматриваемом створе, м</param>
        /// <param name="Bb">Бытовая ширина в рассматриваемом створе</param>
        /// <param name="Vb">Средняя бытовая скорость течения потока</param>
        /// <param name="k">Показатель формы долины</param>
        /// <param name="tau">Коэффициент шероховатости русла реки или дна водохранилища</param>
        /// <param name="journal">Журнал подробных вычислений</param>
        /// <returns>Расход бытового потока, м3/сек</returns>
        public static double Qb(double Hb, double Bb, double Vb, double k, double tau, StringBuilder journal = null)
        {
            // (k + 1) * tau is the divisor, so k = -1 or tau = 0 makes the result infinite or NaN.
            // For example, Hb = 2, Bb = 50, Vb = 1, k = 1 and tau = 1 give 100 / 2 = 50 m3/s.
            var Qb = Hb * Bb * Vb / ((k + 1) * tau);

            if (journal != null)
            {
                journal.AppendLine("Определение расхода бытового потока в створе (3.10):");
                journal.AppendLine("\tQb = (Hb*Bb*Vb)/((k + 1)*tau)");
                journal.AppendFormat("\tHb = {0}, Bb = {1}, Vb = {2}, k = {3}, tau = {4}", Hb, Bb, Vb, k, tau);
                journal.AppendLine();
                journal.AppendFormat("\tQb = {0}", Qb);
                journal.AppendLine();
                journal.AppendLine();
            }

            return Qb;
        }

        /// <summary>
        /// Определение максимальной скорости течения потока в створе (3.8, 3.21)
        /// </summary>
        /// <param name="Hm">Максимальная глубина в рассматриваемом створе при прохождении волны половодья</param>
        /// <param name="k">Показатель формы долины</param>
        /// <param name="journal">Журнал подробных вычислений</param>
        /// <returns>Максимальная скорость течения потока, м/сек</returns>
        public static double Vm(double Hm, double k, StringBuilder journal = null)
        {
            // A negative Hm or k below -1 puts a negative value under the root, and the result is
            // NaN. For example, Hm = 4 and k = 1 give sqrt(9.81) ≈ 3.13 m/s.
            var Vm = Math.Sqrt(9.81 * Hm / (2 * (k + 1)));

            if (journal != null)
            {
                journal.AppendLine("Определение максимальной скорости течения потока в створе (3.8, 3.21):");
                journal.AppendLine("\tVm = ((9.81*Hm)/(2*(k + 1)))^0.5)");
                journal.AppendFormat("\tHm = {0}, k = {1}", Hm, k);
                journal.AppendLine();
                journal.AppendFormat("\tVm = {0}", Vm);
                journal.AppendLine();
                journal.AppendLine();
            }

            return Vm;
        }

        /// <summary>
        /// Определение максимальной ширины потока в створе (3.9)
        /// </summary>
        /// <param name="Bb">Бытовая ширина в рассматриваемом створе, м</param>
        /// <param name="Hm">Максимальная глубина в рассматриваемом створе при прохождении волны половодья, м</param>
        /// <param name="Hb">Бытовая глубина в рассматриваемом створе, м</param>
        /// <param name="k">Показатель формы долины</param>
        /// <param name="journal">Журнал подробных вычислений</param>
        /// <returns>Максимальная ширина потока, м</returns>
        public static double Bm(double Bb, double Hm, double Hb, double k, StringBuilder journal = null)
        {
            // e^(k * ln(Hm / Hb)) equals (Hm / Hb)^k. It is defined only when Hm / Hb > 0; a zero
            // ratio gives ln = -infinity. For example, Hm = 4, Hb = 2 and k = 1 double Bb.
            var Bm = Bb * Math.Pow(Math.E, k * Math.Log(Hm / Hb));

            if (journal != null)
            {
                journal.AppendLine("Определение максимальной ширины потока в створе (3.9):");
                journal.AppendLine("\tBm = Bb*(e)^(k*Ln(Hm/Hb))");
                journal.AppendFormat("\tBb = {0}, Hm = {1}, Hb = {2}, k = {3}", Bb, Hm, Hb, k);
                journal.AppendLine();
                journal.AppendFormat("\tBm = {0}", Bm);
                journal.AppendLine();
                journal.AppendLine();
            }

            return Bm;
        }

        /// <summary>
        /// Определение продолжительности затопления в створе (3.15)
        /// </summary>
        /// <param name="Tf">Время добегания фронта волны половодья до рассчитываемого створа, час</param>
        /// <param name="Tx">Время добегания хвоста волны половодья до рассчитываемого створа, час</param>
        /// <param name="journal">Журнал подробных вычислений</param>
        /// <returns>Продолжительность затопления, час</returns>
        public static double T(double Tf, double Tx, StringBuilder journal = null)
        {
            // No ordering is enforced, so the duration comes out negative whenever the tail
            // arrives before the front.
            var T = Tx - Tf;

            if (journal != null)
            {
                journal.AppendLine("Определение продолжительности затопления в створе (3.15):");
                journal.AppendLine("\tT = Tx-Tf");
                journal.AppendFormat("\tTf = {0}, Tx = {1}", Tf, Tx);
                journal.AppendLine();
                journal.AppendFormat("\tT = {0}", T);
                journal.AppendLine();
                journal.AppendLine();
            }

            return T;
        }

        /// <summary>
        /// Определение высоты волн паводка в створе (3.3, 3.19)
        /// </summary>
        /// <param name="Hm">Максимальная глубина в рассматриваемом створе при прохождении волны половодья, м</param>
        /// <param name="Hb">Бытовая глубина в рассматриваемом створе, м</param>
        /// <param name="journal">Журнал подробных вычислений</param>
        /// <returns>Высота волн паводка, м</returns>
        public static double Hr(double Hm, double Hb, StringBuilder journal = null)
        {
            // The result is negative when the peak depth is below the normal depth; nothing clamps
            // it.
            var Hr = Hm - Hb;

            if (journal != null)
            {
                journal.AppendLine("Определение высоты волн паводка в створе (3.3, 3.19):");
                journal.AppendLine("\tHr = Hm-Hb");
                journal.AppendFormat("\tHm = {0}, Hb = {1}", Hm, Hb);
                journal.AppendLine();
                journal.AppendFormat("\tHr = {0}", Hr);
                journal.AppendLine();
                journal.AppendLine();
            }

            return Hr;
        }

        /// <summary>
        /// Определение отметки уреза воды в створе при максимальной глубине затопления (3.26)
        /// </summary>
        /// <param name="Zb">Бытовая отметка уреза воды в рассматриваемом створе, м</param>
        /// <param name="Hr">Высота волны паводка, м</param>
        /// <param name="journal">Журнал подробных вычислений</param>
        /// <returns>Отметка уреза воды при максимальной глубине затопления, м</returns>
        public static double Zm(double Zb, double Hr, StringBuilder journal = null)
        {
            // Adds the wave height to the normal water level, so Zm inherits the sign of Hr.
            var Zm = Zb + Hr;

            if (journal != null)
            {
                journal.AppendLine("Определение отметки уреза воды в створе при максимальной глубине затопления (3.26):");
                journal.AppendLine("\tZm = Zb+Hr");
                journal.AppendFormat("\tZb = {0}, Hr = {1}", Zb, Hr);
                journal.AppendLine();
                journal.AppendFormat("\tZm = {0}", Zm);
                journal.AppendLine();
                journal.AppendLine();
            }

            return Zm;
        }

        /// <summary>
        /// Определение времени добегания фронта волны до i-го створа (3.13)
        /// </summary>
        /// <param name="previousTif">Время добегания фронта волны до предыдущего створа</param>
        /// <param name="L">Длина участка реки, м</param>
        /// <param name="previousVb">Скорость движения бытового потока в предыдущем створе, м/с</param>
        /// <param name="Cf">Скорость движения фронта волны на участке, м/с</param>
        /// <param name="journal">Журнал подробных вычислений</param>
        /// <returns>Время добегания фронта волны до i-го створа, час</returns>
        public static double Tif(double previousTif, double L, double previousVb, double Cf, StringBuilder journal = null)
        {
            // The factor 3.6 turns metres per second into kilometres per hour. 2 * L / (Vb + Cf)
            // divides the reach by the mean of the two speeds, and the time accumulates from the
            // previous gauge. For example, previousTif = 0, L = 36, Vb = 1 and Cf = 4 give 72 / 18
            // = 4.
            var Tif = previousTif + 2 * L / (3.6 * (previousVb + Cf));

            if (journal != null)
            {
                journal.AppendLine("Определение времени добегания фронта волны до i-го створа (3.13):");
                journal.AppendLine("\tTif = previousTif + (2*L)/(3.6*(previousVb + Cf))");
                journal.AppendFormat("\tpreviousTif = {0}, L = {1}, previousVb = {2}, Cf = {3}", previousTif, L, previousVb, Cf);
                journal.AppendLine();
                journal.AppendFormat("\tTif = {0}", Tif);
                journal.AppendLine();
                journal.AppendLine();
            }

            return Tif;
        }

        /// <summary>
        /// Определение времени добегания хвоста волны до 0- створа (3.7)
        /// </summary>
        /// <param name="W">Объеме стока дождевых вод в створе</param>
        /// <param name="Qm">Maксимальный расход в рассматриваемом створе</param>
        /// <param name="k">Показатель формы долины</param>
        /// <param name="journal">Журнал подробных вычислений</param>
        /// <returns>Время добегания хвоста волны до 0- створа, час</returns>
        public static double Tox(double W, double Qm, double k, StringBuilder journal = null)
        {
            // This is the same expression as Qom with Qm and Tx swapped, so Tox * Qm = Qom * Tx
            // for equal W and k. For example, W = 3,600,000, Qm = 4324 and k = 1 give 1000 hours.
            // A zero Qm or k gives infinity.
            var Tox = 4.324 * W / (3.6 * Qm * Math.Pow(k, 0.667));

            if (journal != null)
            {
                journal.AppendLine("Определение времени добегания хвоста волны до 0- створа (3.7):");
                journal.AppendLine("\tTox = (4.324*W)/(3.6*Qm*k^0.667)");
                journal.AppendFormat("\tW = {0}, Qm = {1}, k = {2}", W, Qm, k);
                journal.AppendLine();
                journal.AppendFormat("\tTox = {0}", Tox);
                journal.AppendLine();
                journal.AppendLine();
            }

            return Tox;
        }

        /// <summary>
        /// Определение времени добегания хвоста волны до i- створа (3.14)
        /// </summary>
        /// <param name="previousTix">Время добегания хвоста волны до предыдущего створа</param>
        /// <param name="L">Длина участка реки, м</param>
        /// <param name="Vb">Скорость движения бытового потока в предыдущем створе, м/с</param>
        /// <param name="journal">Журнал подробных вычислений</param>
        /// <returns>Время добегания хвоста волны до i- створа, час</returns>
        public static double Tix(double previousTix, double L, double Vb, StringBuilder journal = null)
        {
            // This has the same shape as Tif, but it uses the normal flow speed alone. For
            // example, previousTix = 0, L = 36 and Vb = 2 give 72 / 7.2 = 10.
            var Tix = previousTix + 2 * L / (3.6 * Vb);

            if (journal != null)
            {
                journal.AppendLine("Определение времени добегания хвоста волны до i- створа (3.14):");
                journal.AppendLine("\tTix = previousTix + (2*L)/(3.6*Vb)");
                journal.AppendFormat("\tpreviousTix = {0}, L = {1}, Vb = {2}", previousTix, L, Vb);
                journal.AppendLine();
                journal.AppendFormat("\tTix = {0}", Tix);
                journal.AppendLine();
                journal.AppendLine();
            }

            return Tix;
        }

        /// <summary>
        /// Определение максимального расхода в 0- створа (3.7)
        /// </summary>
        /// <param name="W">Объеме стока дождевых вод в створе</param>
        /// <param name="Tx">Время добегания хвоста волны половодья до рассчитываемого створа, час</param>
        /// <param name="k">Показатель формы долины</param>
        /// <param name="journal">Журнал подробных вычислений</param>
        /// <returns>Максимальный расход, м3/с</returns>
        public static double Qom(double W, double Tx, double k, StringBuilder journal = null)
        {
            // The mirror of Tox: given the tail time, it returns the peak flow. For example, W =
            // 3,600,000, Tx = 1000 and k = 1 give about 4324 m3/s.
            var Qom = 4.324 * W / (3.6 * Tx * Math.Pow(k, 0.667));

            if (journal != null)
            {
                journal.AppendLine("Определение максимального расхода в 0- створе (3.7):");
                journal.AppendLine("\tQom = (4.324*W)/(3.6*Tx*k^0.667)");
                journal.AppendFormat("\tW = {0}, Tx = {1}, k = {2}", W, Tx, k);
                journal.AppendLine();
                journal.AppendFormat("\tQom = {0}", Qom);
                journal.AppendLine();
                journal.AppendLine();
            }

            return Qom;
        }

        /// <summary>
        /// Определение максимального расхода в i-ом створе (3.17)
        /// </summary>
        /// <param name="W">Объем стока дождевых вод в створе, м3</param>
        /// <param name="T">Продолжительность затопления в створе, час</param>
        /// <param name="journal">Журнал подробных вычислений</param>
        /// <returns>Максимальный расход, м3/с</returns>
        public static double Qim(double W, double T, StringBuilder journal = null)
        {
            // The volume equals peak times duration divided by 2, as in a triangular wave, hence
            // the 2. For example, W = 3,600,000 and T = 1000 give 2000 m3/s. A zero or negative T
            // gives an infinite or negative rate.
            var Qim = 2 * W / (3.6 * T);

            if (journal != null)
            {
                journal.AppendLine("Определение максимального расхода в i-ом створе (3.17):");
                journal.AppendLine("\tQim = (2*W)/(3.6*T)");
                journal.AppendFormat("\tW = {0}, T = {1}", W, T);
                journal.AppendLine();
                journal.AppendFormat("\tQim = {0}", Qim);
                journal.AppendLine();
                journal.AppendLine();
            }

            return Qim;
        }

        /// <summary>
        /// Определение скорости движения гребня волны в 0- створе (3.5)
        /// </summary>
        /// <param name="Vb">Скорость движения бытового потока, м/с</param>
        /// <param name="tau">Коэффициент шероховатости русла реки или дна водохранилища</param>
        /// <param name="Hm">Максимальная глубина в рассматриваемом створе при прохождении волны половодья, м</param>
        /// <param name="Hb">Бытовая глубина в рассматриваемом створе, м</param>
        /// <param name="journal">Журнал подробных вычислений</param>
        /// <returns>Скорость движения гребня волны, м/с</returns>
        public static double Vor(double Vb, double tau, double Hm, double Hb, StringBuilder journal = null)
        {
            // The exponent 0.667 is rounded, while Vir uses the exact 2/3; the two give slightly
            // different powers. For example, Vb = 1, tau = 1 and Hm / Hb = 8 give about 4.0.
            var Vor = (Vb / tau) * Math.Pow(Hm / Hb, 0.667);

            if (journal != null)
            {
                journal.AppendLine("Определение скорости движения гребня волны в 0- створе (3.5):");
                journal.AppendLine("\tVor = (Vb/tau)*(Hm/Hb)^0.667");
                journal.AppendFormat("\tVb = {0}, tau = {1}, Hm = {2}, Hb = {3}", Vb, tau, Hm, Hb);
                journal.AppendLine();
                journal.AppendFormat("\tVor = {0}", Vor);
                journal.AppendLine();
                journal.AppendLine();
            }

            return Vor;
        }

        /// <summary>
        /// Определение скорости движения гребня волны в i- створе (3.20)
        /// </summary>
        /// <param name="Vb">Скорость движения бытового потока, м/с</param>
        /// <param name="Hm">Максимальная глубина в рассматриваемом створе при прохождении волны половодья, м</param>
        /// <param name="Hb">Бытовая глубина в рассматриваемом створе, м</param>
        /// <param name="journal">Журнал подробных вычислений</param>
        /// <returns>Скорость движения гребня волны, м/с</returns>
        public static double Vir(double Vb, double Hm, double Hb, StringBuilder journal = null)
        {
            // Unlike Vor, roughness does not enter here; the fixed 0.65 factor takes its place.
            var Vir = 0.65 * Vb * Math.Pow(Hm / Hb, 2.0 / 3.0);

            if (journal != null)
            {
                journal.AppendLine("Определение скорости движения гребня волны в i- створе (3.20):");
                journal.AppendLine("\tVir = (0.65*Vb)*(Hm/Hb)^(2.0/3.0)");
                journal.AppendFormat("\tVb = {0}, Hm = {1}, Hb = {2}", Vb, Hm, Hb);
                journal.AppendLine();
                journal.AppendFormat("\tVir = {0}", Vir);
                journal.AppendLine();
                journal.AppendLine();
            }

            return Vir;
        }

        /// <summary>
        /// Определение длины участка реки (3.11)
        /// </summary>
        /// <param name="Li">Расстояние 0-го створа до рассчитываемого</param>
        /// <param name="previousLi">Расстояние 0-го створа до предыдущего рассчитываемого</param>
        /// <param name="journal">Журнал подробных вычислений</param>
        /// <returns>Длина участка реки, м</returns>
        public static double L(double Li, double previousLi, StringBuilder journal = null)
        {
            // The distances are measured from gauge 0, so the reach length is their difference. It
            // is negative if the gauges are passed in reverse order.
            var L = Li - previousLi;

            if (journal != null)
            {
                journal.AppendLine("Определение длины участка реки (3.11):");
                journal.AppendLine("\tL = Li - previousLi");
                journal.AppendFormat("\tLi = {0}, previousLi = {1}", Li, previousLi);
                journal.AppendLine();
                journal.AppendFormat("\tL = {0}", L);
                journal.AppendLine();
                journal.AppendLine();
            }

            return L;
        }

        /// <summary>
        /// Определение скорости движения фронта волны на участке (3.12)
        /// </summary>
        /// <param name="Hb">Бытовая глубина в рассматриваемом створе, м</param>
        /// <param name="k">Показатель формы долины</param>
        /// <param name="journal">Журнал подробных вычислений</param>
        /// <returns>Скорость движения фронта волны на участке, м/с</returns>
        public static double Cf(double Hb, double k, StringBuilder journal = null)
        {
            // This is the same form as Vm, but it uses the normal depth and omits the factor 2 in
            // the denominator. For example, Hb = 2 and k = 1 give sqrt(9.81) ≈ 3.13.
            var Cf = Math.Pow(9.81 * Hb / (k + 1), 0.5);

            if (journal != null)
            {
                journal.AppendLine("Определение скорости движения фронта волны на участке (3.12):");
                journal.AppendLine("\tCf = ((9.81*Hb)/(k + 1))^0.5");
                journal.AppendFormat("\tHb = {0}, k = {1}", Hb, k);
                journal.AppendLine();
                journal.AppendFormat("\tCf = {0}", Cf);
                journal.AppendLine();
                journal.AppendLine();
            }

            return Cf;
        }

        /// <summary>
        /// Определение площади затопления на участке (3.24)
        /// </summary>
        /// <param name="B">Приведенная ширина долины затопления на участке</param>
        /// <param name="L">Длина участка реки, м</param>
        /// <param name="journal">Журнал подробных вычислений</param>
        /// <returns>Площадь затопления на участке</returns>
        public static double S(double B, double L, StringBuilder journal = null)
        {
            // Divides the product by 1000. For example, B = 200 and L = 5000 give 1000.
            var S = B * L / 1000.0;

            if (journal != null)
            {
                journal.AppendLine("Определение площади затопления на участке (3.24):");
                journal.AppendLine("\tS = (B*L)/1000.0");
                journal.AppendFormat("\tB = {0}, L = {1}", B, L);
                journal.AppendLine();
                journal.AppendFormat("\tS = {0}", S);
                journal.AppendLine();
                journal.AppendLine();
            }

            return S;
        }

        /// <summary>
        /// Определение средней приведенной ширины бытового потока на участке (3.22)
        /// </summary>
        /// <param name="Bb">Бытовая ширина в рассматриваемом створе, м</param>
        /// <param name="previousBb">Бытовая ширина в предыдущем створе, м</param>
        /// <param name="journal">Журнал подробных вычислений</param>
        /// <returns>Средняя приведенная ширины бытового потока на участке, м</returns>
        public static double Bsb(double Bb, double previousBb, StringBuilder journal = null)
        {
            // A plain arithmetic mean of the widths at the two ends of the reach.
            var Bsb = (Bb + previousBb) / 2.0;

            if (journal != null)
            {
                journal.AppendLine("Определение средней приведенной ширины бытового потока на участке (3.22):");
                journal.AppendLine("\tBsb = (Bb + previousBb)/2");
                journal.AppendFormat("\tBb = {0}, previousBb = {1}", Bb, previousBb);
                journal.AppendLine();
                journal.AppendFormat("\tBsb = {0}", Bsb);
                journal.AppendLine();
                journal.AppendLine();
            }

            return Bsb;
        }

        /// <summary>
        /// Определение средней приведенной максимальной ширины на участке (3.23)
        /// </summary>
        /// <param name="Bsb">Средняя приведенная ширина бытового потока на участке, м</param>
        /// <param name="Hm">Максимальная глубина в нижележащем рассматриваемом створе при прохождении волны половодья, м</param>
        /// <param name="Hb">Бытовая глубина в нижележащем рассматриваемом створе, м</param>
        /// <param name="k">Показатель формы долины</param>
        /// <param name="journal">Журнал подробных вычислений</param>
        /// <returns>Средняя приведенная максимальная ширина бытового потока на участке, м</returns>
        public static double Bsm(double Bsb, double Hm, double Hb, double k, StringBuilder journal = null)
        {
            // This is the same width growth as Bm, applied to the mean reach width and to the
            // depth ratio at the downstream gauge.
            var Bsm = Bsb * Math.Exp(k * Math.Log(Hm / Hb));

            if (journal != null)
            {
                journal.AppendLine("Определение средней приведенной максимальной ширины на участке (3.23):");
                journal.AppendLine("\tBsm = Bsb*e^(k*Ln(Hm/Hb))");
                journal.AppendFormat("\tBsb = {0}, Hm = {1}, Hb = {2}, k = {3}", Bsb, Hm, Hb, k);
                journal.AppendLine();
                journal.AppendFormat("\tBsm = {0}", Bsm);
                journal.AppendLine();
                journal.AppendLine();
            }

            return Bsm;
        }

        /// <summary>
        /// Определение времени добегания гребня волны до 0- створа (3.6)
        /// </summary>
        /// <param name="Lo">Расстояние 0-го створа до нижележащего створа с засекреченной информацией</param>
        /// <param name="Vor">Скорость движения гребня волны в 0- створе, м/с</param>
        /// <param name="journal">Журнал подробных вычислений</param>
        /// <returns>Время добегания гребня волны до 0- створа, час</returns>
        public static double Tor(double Lo, double Vor, StringBuilder journal = null)
        {
            // For example, Lo = 36 and Vor = 1 give 0.33 * 36 / 3.6 = 3.3 hours. A zero Vor gives
            // infinity.
            var Tor = 0.33 * Lo / (3.6 * Vor);

            if (journal != null)
            {
                journal.AppendLine("Определение времени добегания гребня волны до 0- створа (3.6):");
                journal.AppendLine("\tTor = (0.33*Lo)/(3.6*Vor)");
                journal.AppendFormat("\tLo = {0}, Vor = {1}", Lo, Vor);
                journal.AppendLine();
                journal.AppendFormat("\tTor = {0}", Tor);
                journal.AppendLine();
                journal.AppendLine();
            }

            return Tor;
        }

        /// <summary>
        /// Метод возобновления 1-го створа
        /// </summary>
        public static void CalculateForFirstWaterGauge(this WaterGaugeResult result, 
                                                        double maximumDailyPrecipitation, 
                                                        double rainwaterIrrigatedFactor, 
                                                        double formValleysFactor, 
                                                        double riverbedRoughness, 
                                                        double waveTailLagTimeInFirstWaterGauge,
                                                        double flowRateInFirstWaterGauge, 
                                                        double maximumFlowRateInFirstWaterGauge,
                                                        StringBuilder journal = null)
        {
            // Only result is checked. A null result.WaterGauge still fails on the first property
            // access.
            if (result == null) throw new ArgumentNullException("result");

            if (journal != null)
            {
                journal.AppendFormat("=============== Расчет для 0- створа ({0}) ===============", result.WaterGauge.Code);
                journal.AppendLine();
                journal.AppendLine();
            }

            // Must run first: Tox below reads RunoffVolume.
            result.RunoffVolume = W(maximumDailyPrecipitation, result.WaterGauge.CatchmentArea, rainwaterIrrigatedFactor, journal: journal);

            // At gauge 0 both flow rates come from the caller instead of from Qb and Qim. They
            // must be set before Tox and Hm use MaximumFlowRate and FlowRate.
            result.FlowRate = flowRateInFirstWaterGauge;
            result.MaximumFlowRate = maximumFlowRateInFirstWaterGauge;

            // The front is taken to be at gauge 0 at time zero, so the flood duration here equals
            // the tail lag time.
            result.WaveFrontLagTime = Tof;
            result.WaveTailLagTime = Tox(result.RunoffVolume, result.MaximumFlowRate, formValleysFactor, journal);
            
            result.FloodingDuration = T(result.WaveFrontLagTime, result.WaveTailLagTime, journal);
            
            // Depth, wave height and level form a chain: each step reads the property set by the
            // step before it.
            result.MaximumFloodingDepth = Hm(result.WaterGauge.FlowDepth, riverbedRoughness, result.MaximumFlowRate, result.FlowRate, formValleysFactor, journal);
            result.FloodWavesHeight = Hr(result.MaximumFloodingDepth, result.WaterGauge.FlowDepth, journal);
            result.WaterLevelAtMaximumFloodingDepth = Zm(result.WaterGauge.WaterLevel, result.FloodWavesHeight, journal);

            result.MaximumFlowVelocity = Vm(result.MaximumFloodingDepth, formValleysFactor, journal);
            result.WaveCrestSpeed = Vor(result.WaterGauge.FlowSpeed, riverbedRoughness, result.MaximumFloodingDepth, result.WaterGauge.FlowDepth, journal);
            // Only gauge 0 gets a crest lag time; the other gauges store NaN.
            result.WaveCrestLagTime = Tor(result.Distance, result.WaveCrestSpeed, journal);

            result.MaximumFlowWidth = Bm(result.WaterGauge.FlowWidth, result.MaximumFloodingDepth, result.WaterGauge.FlowDepth, formValleysFactor, journal);

            if (journal != null)
            {
                journal.AppendLine();
                journal.AppendLine();
            }
        }

        /// <summary>
        /// Метод возобновления для предыдущих створов
        /// </summary>
        public static void CalculateForWaterGauge(this WaterGaugeResult result,
                                                WaterGaugeResult previousGaugeResult,
                                                double maximumDailyPrecipitation,
                                                double rainwaterIrrigatedFactor,
                                                double formValleysFactor,
                                                double riverbedRoughness,
                                                StringBuilder journal = null)
        {
            // previousGaugeResult is not checked and is dereferenced below. It must already hold
            // the lag times produced by an earlier call for the upstream gauge.
            if (result == null) throw new ArgumentNullException("result");

            if (journal != null)
            {
                journal.AppendFormat("=============== Расчет для i- створа ({0}) ===============", result.WaterGauge.Code);
                journal.AppendLine();
                journal.AppendLine();
            }

            // Each gauge computes its own volume from its own catchment area, so volumes are not
            // carried downstream.
            result.RunoffVolume = W(maximumDailyPrecipitation, result.WaterGauge.CatchmentArea, rainwaterIrrigatedFactor, journal: journal);

            result.FlowRate = Qb(result.WaterGauge.FlowDepth, result.WaterGauge.FlowWidth, result.WaterGauge.FlowSpeed, formValleysFactor, riverbedRoughness, journal);

            // No journal is passed, so this step and the inner Cf call are not written to the log.
            var l = L(result.Distance, previousGaugeResult.Distance);

            // Front and tail times build on the previous gauge's values, so the gauges must be
            // processed in downstream order.
            result.WaveFrontLagTime = Tif(previousGaugeResult.WaveFrontLagTime, l, previousGaugeResult.WaterGauge.FlowSpeed, Cf(result.WaterGauge.FlowDepth, formValleysFactor), journal);
            result.WaveTailLagTime = Tix(previousGaugeResult.WaveTailLagTime, l, previousGaugeResult.WaterGauge.FlowSpeed, journal);
            result.FloodingDuration = T(result.WaveFrontLagTime, result.WaveTailLagTime, journal);
            // Here the peak flow is derived from the duration. That is the reverse of gauge 0,
            // where the duration follows from the given peak flow.
            result.MaximumFlowRate = Qim(result.RunoffVolume, result.FloodingDuration, journal: journal);

            result.MaximumFloodingDepth = Hm(result.WaterGauge.FlowDepth, riverbedRoughness, result.MaximumFlowRate, result.FlowRate, formValleysFactor, journal);
            result.FloodWavesHeight = Hr(result.MaximumFloodingDepth, result.WaterGauge.FlowDepth, journal);
            result.WaterLevelAtMaximumFloodingDepth = Zm(result.WaterGauge.WaterLevel, result.FloodWavesHeight, journal);

            result.MaximumFlowVelocity = Vm(result.MaximumFloodingDepth, formValleysFactor, journal);
            result.WaveCrestSpeed = Vir(result.WaterGauge.FlowSpeed, result.MaximumFloodingDepth, result.WaterGauge.FlowDepth, journal);
            // NaN marks that a crest lag time is computed only for gauge 0.
            result.WaveCrestLagTime = double.NaN;

            result.MaximumFlowWidth = Bm(result.WaterGauge.FlowWidth, result.MaximumFloodingDepth, result.WaterGauge.FlowDepth, formValleysFactor, journal);

            if (journal != null)
            {
                journal.AppendLine();
                journal.AppendLine();
            }
        }

        /// <summary>
        /// Метод возобновления для участка
        /// </summary>
        public static RiverSectionResult CalculateForRiverSection(WaterGaugeResult firstGaugeResult, WaterGaugeResult lastGaugeResult, double formValleysFactor, StringBuilder journal = null)
        {
            // Both gauge results must already be computed. MaximumFloodingDepth and
            // MaximumFlowWidth are read, not recalculated.
            if (firstGaugeResult == null) throw new ArgumentNullException("firstGaugeResult");
            if (lastGaugeResult == null) throw new ArgumentNullException("lastGaugeResult");

            if (journal != null)
            {
                journal.AppendFormat("=============== Расчет для участка между {0} и {1} створами ===============", firstGaugeResult.WaterGauge.Code, lastGaugeResult.WaterGauge.Code);
                journal.AppendLine();
                journal.AppendLine();
            }

            var result = new RiverSectionResult();

            result.FirstWaterGauge = firstGaugeResult.WaterGauge;
            result.LastWaterGauge = lastGaugeResult.WaterGauge;

            // The length is logged here, unlike in CalculateForWaterGauge. It is negative if the
            // first gauge lies further from gauge 0 than the last one.
            result.Length = L(lastGaugeResult.Distance, firstGaugeResult.Distance, journal);
            // The front speed uses only the downstream gauge's normal depth.
            result.WaveFrontSpeed = Cf(lastGaugeResult.WaterGauge.FlowDepth, formValleysFactor, journal);

            result.FlowWidth = Bsb(lastGaugeResult.WaterGauge.FlowWidth, firstGaugeResult.WaterGauge.FlowWidth, journal);
            // Must follow the FlowWidth assignment, since it scales that mean width by the
            // downstream depth ratio.
            result.MaximumFlowWidth = Bsm(result.FlowWidth, lastGaugeResult.MaximumFloodingDepth, lastGaugeResult.WaterGauge.FlowDepth, formValleysFactor, journal);

            // Must follow the Length and MaximumFlowWidth assignments, which it reads.
            result.FloodAreas = S(result.MaximumFlowWidth, result.Length, journal);

            if (journal != null)
            {
                journal.AppendLine();
                journal.AppendLine();
            }
            return result;
        }
    }
}
