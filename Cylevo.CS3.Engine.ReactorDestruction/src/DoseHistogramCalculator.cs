/*
 * Builds a population-by-dose histogram for one locality. SetDoseZone defines ranges by minimum
 * dose and an optional polygon zone. Begin validates them and resets the counts, AddObject adds
 * each object's population to the range its dose falls into, and End returns the per-range totals.
 * Calls go SetDoseZone, Begin, any number of AddObject, then End; ranges are kept between runs, so
 * Begin can start another locality. People in the locality total but not counted in objects are
 * spread by End: by area overlap for a polygon locality, or into one range for a point.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Cylevo.CS3.Engine.Common.Helpers;
using Cylevo.Diagnostics;
using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Engine.ReactorDestruction
{
    public class DoseHistogramCalculator
    {
        /// <summary>
        /// Inclusive upper bound on a range index, so at most 101 ranges.
        /// </summary>
        const int MAX_INDEX = 100;

        int _SumPopulation;
        /// <summary>
        /// Reported in-object population; End uses it as a floor for the sum counted through
        /// AddObject.
        /// </summary>
        int _SumPopulationInObjects;
        double? _MaxDose;
        string? _LocalityWkt;

        /// <summary>
        /// Grows the list until index is valid, and clears the cached Zone so that Begin parses the
        /// new WKT.
        /// </summary>
        public void SetDoseZone(int index, int dose, string? zoneWkt)
        {
            if (index < 0 || index > MAX_INDEX)
                throw new ArgumentOutOfRangeException(nameof(index));

            while (_DoseRanges.Count <= index)
                _DoseRanges.Add(new DoseRange { Index = index });

            _DoseRanges[index].MinDose = dose;
            _DoseRanges[index].ZoneWkt = zoneWkt;
            _DoseRanges[index].Zone = null;
        }

        public void Begin(string localityWkt, int? sumPopulation = null, 
            int? sumPopulationInObjects = null, double? maxDose = null)
        {
            foreach (var range in _DoseRanges)
            {
                // Each range's MinDose must be strictly below the next one's; AddObject and
                // _IndexByDose search from the top and depend on this order.
                if (_DoseRanges.IndexOf(range) + 1 < _DoseRanges.Count && 
                    range.MinDose >= _DoseRanges[_DoseRanges.IndexOf(range) + 1].MinDose)
                    throw new Exception("Зоны облучения должны идти в списке в порядке увеличения дозы и без пропусков");

                range.SumPopulation = 0;

                // The zone is parsed once and reused until SetDoseZone replaces its WKT; a
                // non-polygon zone throws.
                if (range.Zone == null && !string.IsNullOrEmpty(range.ZoneWkt))
                {
                    range.Zone = PrimitiveHelper.ToPrimitiveFromWkt(range.ZoneWkt);
                    if (range.Zone.GeometryType != GeometryType.Polygon)
                        throw new Exception("Недопустимый тип геометрии зоны");
                }
            }

            _LocalityWkt = localityWkt;
            _SumPopulation = sumPopulation ?? 0;
            _SumPopulationInObjects = sumPopulationInObjects ?? 0;
            _MaxDose = maxDose;
        }

        public int[]? End()
        {
            int countRange = _DoseRanges.Count, sumInObjects = 0;

            for (int i = 0; i < countRange; i++)
                sumInObjects += _DoseRanges[i].SumPopulation;

            // Example: total 500, counted 300, reported 350 gives an excess of 150 instead of 200.
            if (_SumPopulationInObjects > sumInObjects)
                sumInObjects = _SumPopulationInObjects;

            // With nothing counted and no total, the result is null rather than an array of zeros.
            if (_SumPopulation == 0 && sumInObjects == 0)
                return null;

            int excessNumberInDistribution = _SumPopulation - sumInObjects;
            if (excessNumberInDistribution > 0)
            {
                var polygon = PrimitiveHelper.ToPrimitiveFromWkt(_LocalityWkt);

                if (polygon.GeometryType == GeometryType.Polygon)
                    _DistributeExcessPeopleByArea(excessNumberInDistribution, polygon);
                else if (polygon.GeometryType == GeometryType.Point && _MaxDose != null)
                    _DistributeExcessPeopleByDose(excessNumberInDistribution, (double)_MaxDose!);
                else if (polygon.GeometryType == GeometryType.Point)
                    _DistributeExcessPeopleByPoint(excessNumberInDistribution, polygon[0][0]);
                else
                    throw new Exception("Недопустимый тип геометрии населённого пункта");
            }

            var totalInObjects = new int[countRange]; 
            for (int i = 0; i < countRange; i++)
                totalInObjects[i] = _DoseRanges[i].SumPopulation;

            return totalInObjects;
        }

        public void AddObject(int pupulation, double dose)
        {
            for (int i = _DoseRanges.Count - 1; i >= 0; i--)
            {
                var range = _DoseRanges[i];
                // Takes the highest range whose MinDose is at or below the dose. With MinDose 0,
                // 10 and 50, dose 20 goes to range 1; a dose below range 0's MinDose is not
                // counted.
                if (dose >= range.MinDose)
                {
                    range.SumPopulation += pupulation;
                    break;
                }
            }
        }

        void _DistributeExcessPeopleByArea(int populationToDistribute, Primitive polygon)
        {
            double areaOfPolygon = PrimitiveOp.GetArea(polygon);

            // A zero area would divide by zero in the share formula below, so the whole excess
            // goes to a single range instead.
            if (areaOfPolygon <= 0)
            {
                Log.Warn($"Геометрия населённого пункта является вырожденным полигоном");

                if (_MaxDose != null)
                    _DistributeExcessPeopleByDose(populationToDistribute, (double)_MaxDose!);
                else
                    _DistributeExcessPeopleByPoint(populationToDistribute, polygon[0][0]);

                return;
            }

            int countRange = _DoseRanges.Count;

            var areaForDoseIndex = new double[countRange];
            // Range 0 is given the full locality area, so the last step of the loop below assigns
            // everything still left.
            areaForDoseIndex[0] = areaOfPolygon;

            for (int i = 1; i < _DoseRanges.Count; i++) 
            {
                var range = _DoseRanges[i];
                if (range.Zone != null)
                {
                    areaForDoseIndex[i] = PrimitiveOp.GetArea(PrimitiveOp.Intersection(polygon, range.Zone));
                }
            }

            int distributionSum = 0;
            for (int i = countRange - 1; i >= 0; i--)
            {
                var areaPart = areaForDoseIndex[i];
                // Each range gets its rounded share minus what the higher ranges already took.
                // Example: 100 people, area 10, overlaps 4 for range 1 and 1 for range 2: range 2
                // gets 10, range 1 gets 40-10=30, range 0 gets 100-40=60.
                int numberOfCitizens = (int)Math.Round(populationToDistribute * areaPart / areaOfPolygon) - distributionSum;
                _DoseRanges[i].SumPopulation += numberOfCitizens;
                distributionSum += numberOfCitizens;
            }
        }

        void _DistributeExcessPeopleByPoint(int populationToDistribute, PointF point)
        {
            int index = _IndexByPoint(point);
            _DoseRanges[index].SumPopulation += populationToDistribute;
        }

        void _DistributeExcessPeopleByDose(int populationToDistribute, double dose)
        {
            int index = _IndexByDose(dose);
            _DoseRanges[index].SumPopulation += populationToDistribute;
        }

        int _IndexByPoint(PointF point)
        {
            // Range 0 is never tested; it is the default when no higher zone contains the point.
            for (int i = _DoseRanges.Count - 1; i > 0; i--)
            {
                var range = _DoseRanges[i];
                if (range.Zone != null && PrimitiveOp.IsPointInside(point, range.Zone, true))
                    return i;
            }

            return 0;
        }

        int _IndexByDose(double dose)
        {
            // Same top-down search as AddObject, but a dose below every MinDose falls back to
            // range 0.
            for (int i = _DoseRanges.Count - 1; i > 0; i--)
            {
                if (dose >= _DoseRanges[i].MinDose)
                    return i;
            }

            return 0;
        }

        class DoseRange 
        {
            public int Index;
            public int SumPopulation;
            public string? ZoneWkt;
            public Primitive? Zone;
            /// <summary>
            /// Inclusive lower bound of the range.
            /// </summary>
            public double MinDose;
        }

        List<DoseRange> _DoseRanges = new();
    }
}
