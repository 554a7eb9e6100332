/*
 * Traces oil down a chain of river segments, shrinking the volume in each by an exponential
 * adsorption law whose per-kilometre rate depends on width. Each segment yields a point at its
 * start with cumulative distance, elapsed hours and the volume entering it. Tracing stops once the
 * volume falls to MinVolume or below; otherwise a last point marks the end of the final segment.
 */
using Cylevo.CS3.Model.Oil.OilSpillage;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cylevo.CS3.Engine.Oil.OilSpillage
{
    /// <summary>
    /// 河流物化计算类
    /// </summary>
    public class RiverOilPollutionCalculator
    {
        private const double SECONDS_PER_HOUR = 3600;
        private const double METERS_PER_KILOMETER = 1000;

        /// <summary>
        /// Cutoff volume, in the same unit as oilVolume, at or below which the trace stops.
        /// </summary>
        public double MinVolume { get; set; } = 1;

        /// <summary>
        /// 计算
        /// </summary>
        /// <param name="oilVolume">扩散油量（吨）</param>
        /// <param name="riverSegments">此次泄漏所经过河段信息</param>
        public RiverOilPollutionPoint[] Calculate(double oilVolume, RiverSegment[] riverSegments)
        {
            var results = new List<RiverOilPollutionPoint>();
            double totalLength = 0;
            double totalTime = 0;
            double remainingOilVolume = oilVolume;

            for (int i = 0; i < riverSegments.Length; i++)
            {
                var seg = riverSegments[i];
                results.Add(new RiverOilPollutionPoint()
                {
                    Segment = seg,
                    Pos = totalLength,
                    PosInSegment = 0,
                    Volume = remainingOilVolume,
                    Time = totalTime / SECONDS_PER_HOUR
                });
                // 获取每公里吸附率
                double adsorpitionCoefficient = _GetAdsorptionCoefficient(seg.Width);
                // Segment length is in metres, and the coefficient is per kilometre.
                double len = seg.Length / METERS_PER_KILOMETER;

                // 计算此段河中吸附油量
                double lossVolume = (1 - Math.Exp(-adsorpitionCoefficient * len)) * remainingOilVolume;

                remainingOilVolume -= lossVolume;

                // Breaking here skips the totals below, and the end point after the loop is also
                // skipped because the same test fails there.
                if (remainingOilVolume <= this.MinVolume)
                {
                    break;
                }
                // Length over Speed gives seconds, divided by 3600 when recorded as hours.
                totalTime += (seg.Length / seg.Speed);
                totalLength += seg.Length;
            }

            if (remainingOilVolume > this.MinVolume)
            {
                // Stops Last() from throwing on an empty segment array, which yields an empty
                // result.
                if (riverSegments.Length != 0)
                {
                    var seg = riverSegments.Last();
                    results.Add(new RiverOilPollutionPoint()
                    {
                        Segment = seg,
                        Pos = totalLength,
                        PosInSegment = seg.Length,
                        Volume = remainingOilVolume,
                        Time = totalTime / SECONDS_PER_HOUR
                    });
                }
            }
            return results.ToArray();
        }

        private double _GetAdsorptionCoefficient(double riverWidth)
        {
            // Maps a width of 5 m to 2 and 50 m to 100, linearly. The per-kilometre coefficient is
            // the reciprocal, so a 5 m wide reach gives 0.5 per km. Widths below 5 m are held at
            // the 5 m value of 2.
            double denominator = Math.Max(2, 2 + 98 * (riverWidth - 5) / 45);
            return 1.0 / denominator;
        }
    }
}
