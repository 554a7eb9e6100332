using System;
using System.Collections.Generic;
using System.IO;
using Cylevo.CS3.Engine.Flood.DamBreak;
using Cylevo.CS3.Engine.Flood.DamBreak.Calculators;
using Cylevo.CS3.Model.Flood.DamBreak;
using Cylevo.CS3.Service.Wcf.Flood.DamBreak;
using Cylevo.InterMap;
using Xunit;

namespace Cylevo.Tests.Engines
{
    [Collection(Providers.CommonSettingsCollection.Name)]
    public class DamBreakTests
    {
        private const double G = 9.80665, Godd = 1.51;

        [Fact]
        public void WaveAtThreeGaugesFollowsCalculators()
        {
            // Плотина 30 м, порог прорана 5 м шириной 20 м, форма 0,5; водохранилище глубиной 22 м (и в момент
            // прорыва), площадь 4550, объём 16670, ширина у плотины 568,8, отметка 102. Порядок расчёта - как в
            // DamBreakModule.CalculateAsync.
            double ap = DamBreakCalculator.Ap(20, 30 - 5, 0.5);                 // 20/25^0,5 = 4
            double nb = DamBreakCalculator.Nb(22, 4550, 16670);                 // 22·4550/16670 = 6,004799
            double wbp = DamBreakCalculator.Wbp(16670, DamBreakCalculator.En(22, 22, nb)); // (22/22)^Nb·100 % -> 16670
            Assert.Equal(4, ap, 9);
            Assert.Equal(16670, wbp, 6);

            // Створы (глубина Hm, урез Zm, ширина Bm, ширина B1 и отметка Z1 первой горизонтали, скорость) в 2, 7 и 15 км
            // от плотины; подъём уровня до прорыва 0 (Hb = Hm).
            var gauges = new[] { Gauge(3, 80, 100, 300, 85, 1.0, 2000, 0), Gauge(2.5, 76, 120, 400, 81, 0.9, 7000, 2000), Gauge(2, 70, 150, 450, 75, 0.8, 15000, 7000) };
            // K0 = ln(B1/Bm)/ln((Z1 - Zd)/Hm) = ln(3)/ln(8/3) = 1,120085; Qb = Hb·Bb·Vb/(K+1)/1,55 = 300/2,120085/1,55 = 91,292742
            Assert.Equal(1.120085, gauges[0].Ki, 6);
            Assert.Equal(91.292742, gauges[0].Qbi, 6);

            double wb0 = DamBreakCalculator.Wc(wbp, 22, 5, nb, gauges[0].Hbi);  // 16670·(1 - (5/22)^Nb) = 16667,718967
            double k0 = DamBreakCalculator.K0(568.8, 100, 22, 3);               // ln(5,688)/ln(22/3) = 0,872482
            double hc = DamCalculator.Hc(22, 5, 0.5);                           // 17·(3/4)² = 9,5625
            double vc = DamCalculator.Vc(G, hc, 0.5);                           // (g·9,5625/1,5)^0,5 = 7,906794
            double qc = DamCalculator.Qc(ap, 0.5, vc, hc);                      // 4/1,5·7,906794·9,5625^1,5 = 623,48547
            double tc = DamCalculator.Tc(DamCalculator.Kc(nb, k0), 5, wbp, nb, qc, 22, wb0, gauges[0].Hbi);
            Assert.Equal(623.48547, qc, 4);
            Assert.Equal(12221.3449, tc, 3);                                    // 16670·Nb·1000/3,6/Qc/Kc·(1 - (5/22)^Kc), Kc = 3,632317

            // Створ 0: H0 = Hb·(Qc/Qb)^(1/(K+1,667)) = 5,977211; фронт и гребень - в момент прорыва; Cf0 = (g·H0/(K+1))^0,5.
            var r0 = new HydrologicalStationResultItem { Hi = WaterGauge0Calculator.H0(3, qc, gauges[0].Qbi, gauges[0].Ki), Txi = WaterGauge0Calculator.Tx0(tc) };
            r0.Cfi = WaterGauge0Calculator.Cf0(G, r0.Hi, gauges[0].Ki);
            // Створ 1 (L = 5 км): Cf1 = 3,420147; Tf1 = 2·5000/3600/(Cf0 + Cf1) = 0,320083 ч; Tx1 = Tc + 5000/3600/0,9;
            // Qr1 = 2·Wb0·1000/3,6/(Tx1 - Tf1) + Qb1 = 840,7136; H1 = Hb·(1,51·Qr1/Qb1)^(1/(K1+1,667)) = 6,70597 м;
            // Cr1 = Vb/1,51/Np·(H1/Hb)^0,667 = 1,151038 < Cf1 (без пересчёта); Tg1 = 5000/3600/Cr1 = 1,206641 ч.
            var w1 = gauges[1];
            var r1 = new HydrologicalStationResultItem { Cfi = WaterGauge1Calculator.Cf1(G, w1.Hbi, w1.Ki) };
            r1.Tfi = WaterGauge1Calculator.Tf1(0, w1.Li, r1.Cfi, r0.Cfi);
            r1.Txi = WaterGauge1Calculator.Tx1(r0.Txi, w1.Li, w1.Vbi);
            r1.Qri = WaterGauge1Calculator.Qr1(wb0, r1.Txi, r1.Tfi, w1.Qbi);
            r1.Hi = WaterGauge1Calculator.H1(w1.Hbi, Godd, r1.Qri, w1.Qbi, w1.Ki);
            r1.Cri = WaterGauge1Calculator.Cr1(w1.Vbi, Godd, 1.0, r1.Hi, w1.Hbi);
            r1.Tgi = WaterGauge1Calculator.Tg1(0, w1.Li, r1.Cri);
            // Створ 2 (L = 8 км): Cf2 = 3,232577; Tf2 = Tf1 + 8000/3600/Cf2 = 1,007529 ч; Qr2 = 839,9674; H2 = 5,85536 м;
            // Cr2 = 1,084636; Tg2 = Tg1 + 8000/3600/Cr2 = 3,255458 ч (не раньше фронта - без пересчёта).
            var w2 = gauges[2];
            var r2 = new HydrologicalStationResultItem { Cfi = WaterGaugeICalculator.Cfi(G, w2.Hbi, w2.Ki) };
            r2.Tfi = WaterGaugeICalculator.Tfi(r1.Tfi, w2.Li, r2.Cfi);
            r2.Txi = WaterGaugeICalculator.Txi(r1.Txi, w2.Li, w2.Vbi);
            r2.Qri = WaterGaugeICalculator.Qri(wb0, r2.Txi, r2.Tfi, w2.Qbi);
            r2.Hi = WaterGaugeICalculator.Hi(w2.Hbi, Godd, r2.Qri, w2.Qbi, w2.Ki);
            r2.Cri = WaterGaugeICalculator.Cri(w2.Vbi, Godd, 1.0, r2.Hi, w2.Hbi);
            r2.Tgi = WaterGaugeICalculator.Tgi(r1.Tgi, w2.Li, r2.Cri);

            Assert.Equal(new[] { 0, 0.320083, 1.007529 }, new[] { r0.Tfi, Math.Round(r1.Tfi, 6), Math.Round(r2.Tfi, 6) });
            Assert.Equal(new[] { 0, 1.206641, 3.255458 }, new[] { r0.Tgi, Math.Round(r1.Tgi, 6), Math.Round(r2.Tgi, 6) });
            Assert.Equal(new[] { 5.977211, 6.70597, 5.85536 }, new[] { Math.Round(r0.Hi, 6), Math.Round(r1.Hi, 5), Math.Round(r2.Hi, 5) });
            // Скорость потока Vi = (g·H/2/(K+1))^0,5 и отметка гребня Zr = Zd + H.
            Assert.Equal(3.96087, WaterGaugeICalculator.Vi(G, r1.Hi, w1.Ki), 5);
            Assert.Equal(3.91107, WaterGaugeICalculator.Vi(G, r2.Hi, w2.Ki), 5);
            Assert.Equal(80.20597, WaterGaugeICalculator.Zri(w1.ZDi, r1.Hi), 5);
        }

        [Fact]
        public void WidthLawPassesThroughGaugeWidth()
        {
            // Створ: Hm = 3, Bm = 100, B1 = 300 на глубине 8; K = ln(3)/ln(8/3) = 1,120085, A = Bm/Hm^K,
            // так что ширина B = A·H^K на глубине створа равна Bm, а на глубине 8 - B1.
            double k = DamBreakCalculator.Ki(300, 100, 85, 77, 3);
            double a = DamBreakCalculator.Ai(100, 3, k);
            Assert.Equal(100, WaterGaugeICalculator.Bi(a, 3, k), 9);
            Assert.Equal(300, WaterGaugeICalculator.Bi(a, 8, k), 9);
        }

        [Fact]
        public void ServiceTaskRefusesWithoutLicence()
        {
            string relief = FloodZoneTests.WriteValleyRelief(100);
            try
            {
                FreshetTests.LoadFloodSettings(new Dictionary<string, MapObject[]>(), relief, "<freshetTask/>");
                var service = new DamBreakService();
                var error = Assert.Throws<AggregateException>(() => service.ExecuteTask(service.CreateTask()));
                Assert.IsType<UnauthorizedAccessException>(error.InnerException);
            }
            finally
            {
                File.Delete(relief);
            }
        }

        private static WaterGaugeCharacteristics Gauge(double hm, double zm, double bm, double b1, double z1, double vm, double distance, double previousDistance)
        {
            double zd = DamBreakCalculator.Zdi(zm, hm);
            double hb = DamBreakCalculator.Hbi(hm, 0);
            var gauge = new WaterGaugeCharacteristics
            {
                Distance = distance,
                Li = distance - previousDistance,
                ZDi = zd,
                Ki = DamBreakCalculator.Ki(b1, bm, z1, zd, hm),
                Hbi = hb,
                Bbi = DamBreakCalculator.Bbi(bm, hb, hm),
                Vbi = DamBreakCalculator.Vbi(vm, hb, hm)
            };
            gauge.Qbi = DamBreakCalculator.Qbi(hb, gauge.Bbi, gauge.Vbi, gauge.Ki);
            return gauge;
        }
    }
}
