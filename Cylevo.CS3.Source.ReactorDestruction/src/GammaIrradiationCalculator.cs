/*
 * Computes gamma exposure after a reactor accident. It finds the dose and dose rate at one point
 * over a time window, and the elliptical contamination zone for a given dose or dose rate. The
 * point calculation gets the time the radioactive cloud arrives, starts the exposure window no
 * earlier than that, and combines a first-hour dose rate with an accumulation coefficient and a
 * shelter coefficient. The dose-rate zone, and the dose zone when StartTime is nonzero, turn their
 * input into a first-hour dose rate. They then solve for the distance at which the reactor's gamma
 * table gives that rate; that depth sets the zone width and area.
 */
using System;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.ReactorDestruction;
using Cylevo.CS3.Source.ReactorDestruction.Utils;

namespace Cylevo.CS3.Source.ReactorDestruction
{
    public class GammaIrradiationCalculator : ReactorDestructionCalculator
    {
        /// <summary>
        /// Accepted range for the requested zone Dose; CalculateGammaIrradiationZone rejects values
        /// outside [5, 3000].
        /// </summary>
        private const double MIN_DOSE = 5.0;
        private const double MAX_DOSE = 3000.0;
        /// <summary>
        /// Accepted range for the requested DoseRate in CalculateDoseRateZone, inclusive at both
        /// ends.
        /// </summary>
        private const double MIN_DOSE_RATE = 0.1;
        private const double MAX_DOSE_RATE = 500.0;
        /// <summary>
        /// Interval searched by the zone-depth solver; PRECISION below is the tolerance passed to
        /// it.
        /// </summary>
        private const double MIN_DEPTH = 1.0;
        private const double MAX_DEPTH = 300.0;

        private const double PRECISION = 0.001;


        /// <summary>
        /// Throws on a negative StartTime or an EndTime earlier than StartTime. All times are
        /// converted to hours before use.
        /// </summary>
        public GammaIrradiationInPointResult CalculateGammaIrradiationInPoint(GammaIrradiationInPointInputData inputData)
        {
            if (inputData.StartTime < TimeSpan.Zero)
            {
                throw new ArgumentException("inputData", "Значение параметра StartTime не должно быть отрицательным");
            }
            
            if (inputData.EndTime < inputData.StartTime)
            {
                throw new ArgumentException("inputData", "Значение параметра EndTime не должно быть меньше чем StartTime");
            }

            
            // Cloud arrival time in hours at the point's X coordinate; it moves the start of
            // exposure and decides whether a dose rate is reported.
            double arrivalTime = RadioactiveCloudArrivalTimeCalculator.Instance.CalculateRadioactiveCloudArrivalTime(inputData, inputData.X);
            double t1 = inputData.StartTime.TotalHours;
            double t2 = inputData.EndTime.TotalHours;

            // Exposure cannot begin before the cloud arrives, unless the caller asks to ignore
            // arrival time.
            if (t1 < arrivalTime && !inputData.IsIgnoreRadioactiveCloudArrivalTime)
            {
                // A measured dose rate taken before the cloud arrived is run through both
                // interpretations below, and the larger dose wins.
                if (inputData.MeasuredDoseRate != null && inputData.MeasurementTime != null && inputData.MeasurementTime.Value.TotalHours < arrivalTime)
                {
                    GammaIrradiationInPointInputData inputDataWithoutMeasurement = new GammaIrradiationInPointInputData();
                    inputDataWithoutMeasurement.CopyPropertiesFrom(inputData);
                    inputDataWithoutMeasurement.MeasurementTime = null;
                    inputDataWithoutMeasurement.MeasuredDoseRate = null;
                    // This copy has no measurement, so the recursive call skips this branch, moves
                    // t1 to the arrival time and ends.
                    GammaIrradiationInPointResult resultWithoutMeasurement = CalculateGammaIrradiationInPoint(inputDataWithoutMeasurement);

                    GammaIrradiationInPointInputData inputDataWithCloud = new GammaIrradiationInPointInputData();
                    inputDataWithCloud.CopyPropertiesFrom(inputData);
                    inputDataWithCloud.IsIgnoreRadioactiveCloudArrivalTime = true;
                    
                    // This copy ignores arrival time, so the recursive call skips the outer branch
                    // and keeps the measurement with the original StartTime.
                    GammaIrradiationInPointResult resultWithCloud = CalculateGammaIrradiationInPoint(inputDataWithCloud);

                    if (resultWithoutMeasurement.Dose > resultWithCloud.Dose)
                    {
                        return resultWithoutMeasurement;
                    }
                    else
                    {
                        return resultWithCloud;
                    }
                }

                // Example: StartTime 1 h, arrival 2.5 h, so exposure is integrated from 2.5 h.
                t1 = arrivalTime;
            }

            GammaIrradiationInPointResult result = new GammaIrradiationInPointResult();

            double doseRateOnFirstHour = GetDoseRateOnFirstHour(inputData);
            double doseRateOnT2 = CalcDoseRateOnTime(inputData, t2);

            double k0 = GetShelterAttenuationCoefficient(inputData.RadiationShieldType);

            // An empty window gives zero dose. For example, StartTime 1 h, EndTime 2 h and arrival
            // 3 h make t1 = 3 > t2 = 2, so Dose = 0.
            if (t2 > t1)
            {
                double kd = GetAccumulationCoefficient(t1, t2);
                result.Dose = CalcGammaIrradiationDose(doseRateOnFirstHour, kd, k0);
            }
            else
            {
                result.Dose = 0;
            }
            // The dose rate at EndTime is reported only once the cloud has arrived, even when
            // arrival time is ignored for the dose.
            if (t2 >= arrivalTime)
            {
                result.DoseRate = doseRateOnT2;
            }
            else
            {
                result.DoseRate = 0;
            }

            result.Time = inputData.EndTime;
            result.AttenuationCoefficient = k0;

            // True whenever a measured rate was supplied, whether or not MeasurementTime was set.
            result.IsMeasuredDoseRateUsed = inputData.MeasuredDoseRate != null;
            result.RadioactiveCloudArrivalTime = TimeSpan.FromHours(arrivalTime);

            return result;
        }



        /// <summary>
        /// Throws when EndTime is before StartTime, when StartTime is negative, or when Dose is
        /// outside [MIN_DOSE, MAX_DOSE].
        /// </summary>
        public GammaIrradiationZoneResult CalculateGammaIrradiationZone(GammaIrradiationZoneInputData inputData)
        {
            if (inputData.EndTime < inputData.StartTime)
            {
                throw new ArgumentException("inputData", "Значение параметра EndTime не должно быть меньше StartTime");
            }
            
            if (inputData.StartTime < TimeSpan.Zero)
            {
                throw new ArgumentException("inputData", "Значение параметра StartTime не должно быть отрицательным");
            }

            if (inputData.Dose < MIN_DOSE || inputData.Dose > MAX_DOSE)
            {
                throw new ArgumentException("inputData", "Заданное значение параметра Dose выходит за допустимые пределы");
            }

            double Dose = inputData.Dose;
            double t1 = inputData.StartTime.TotalHours;
            double t2 = inputData.EndTime.TotalHours;

            double k0 = GetShelterAttenuationCoefficient(inputData.RadiationShieldType);
            
            GammaIrradiationZoneResult result = new GammaIrradiationZoneResult();
            
            double rZone;

            // по дозе за первый час строим зону
            if (inputData.StartTime != TimeSpan.Zero)
            {
                // The accumulation coefficient over [t1, t2] converts the target dose back into a
                // first-hour dose rate, which the gamma table is then solved against.
                double kd = GetAccumulationCoefficient(t1, t2);

                double doseRateOnFirstHour = _CalcDoseRateOnFirstHourByDose(Dose, kd, k0);

                rZone = _CalculateZoneDepthByDoseRateOnFirstHour(doseRateOnFirstHour, inputData.ReactorType, inputData.Weather.AtmosphereState.Value, inputData.Weather.Wind.Speed.Value);
            }
            else
            {
                // With exposure starting at zero, the zone-depth table gives the depth directly
                // from the shelter-scaled dose and the end time.
                ZoneDepthTable table = ZoneDepthTable.GetTable(inputData.ReactorType, inputData.Weather.Wind.Speed.Value, inputData.Weather.AtmosphereState.Value);
                rZone = table.Interpolate(Dose * k0, t2);
            }
            
            
            // Depths below 3.0 are treated as no zone, and width and area are then computed from
            // zero.
            if (rZone < 3.0)
            {
                rZone = 0;
            }

            // Width and area come from the final depth, so a zero depth is passed through as well.
            double width = CalculateZoneWidth(rZone, inputData.Weather.AtmosphereState.Value);
            double zoneArea = CalculateZoneArea(rZone, width);

            result.Zone = new EllipseZoneParameters();
            result.Zone.Depth = rZone;
            result.Zone.Width = width;
            result.Zone.Area = zoneArea;
            result.Zone.Azimuth = (double) inputData.Weather.Wind.Direction.Value;
            // The end time is shown with at most one decimal, so 2.25 h becomes "2.3" (assuming
            // '.' is the culture's separator).
            result.Zone.Title = $"Зона радиоактивного загрязнения местности {Dose} мЗв через {t2:0.#} ч";
            result.Dose = Dose;
            result.Time = TimeSpan.FromHours(t2);
            result.AttenuationCoefficient = k0;
            
            // A named shelter type is appended to the title in parentheses.
            if (inputData.RadiationShieldType != null && !string.IsNullOrEmpty(inputData.RadiationShieldType.Name))
            {
                result.Zone.Title += "(" + inputData.RadiationShieldType.Name + ")";
            }

            return result;
        }


        /// <summary>
        /// Throws when DoseRate is outside [MIN_DOSE_RATE, MAX_DOSE_RATE] or Time is negative.
        /// </summary>
        public GammaDoseRateZoneResult CalculateDoseRateZone(GammaDoseRateZoneInputData inputData)
        {
            if (inputData.DoseRate < MIN_DOSE_RATE || inputData.DoseRate > MAX_DOSE_RATE)
            {
                throw new ArgumentException("inputData", "Заданное значение параметра DoseRate выходит за допустимые пределы");
            }
            
            if (inputData.Time < TimeSpan.Zero)
            {
                throw new ArgumentException("inputData", "Значение параметра Time не должно быть отрицательным");
            }

            
            double doseRateHere = inputData.DoseRate;
            double t1 = inputData.Time.TotalHours;


            double k0 = GetShelterAttenuationCoefficient(inputData.RadiationShieldType);
            
            GammaDoseRateZoneResult result = new GammaDoseRateZoneResult();

            // Time attenuation factor from hour 1 to the requested time t1, used to scale the
            // given dose rate back to the first hour.
            double kt = GetTimeAttenuationFactor(1.0, t1);

            // First-hour dose rate = DoseRate · k0 / kt. For example, DoseRate 10, k0 1 and kt 0.5
            // give P1 = 20.
            double P1 = _CalcDoseRateOnFirstHourByDoseRate(doseRateHere, kt, k0);

            double rZone = _CalculateZoneDepthByDoseRateOnFirstHour(P1, inputData.ReactorType, inputData.Weather.AtmosphereState.Value, inputData.Weather.Wind.Speed.Value);
            // As in the dose zone, depths below 3.0 count as no zone.
            if (rZone < 3.0)
            {
                rZone = 0;
            }

            double width = CalculateZoneWidth(rZone, inputData.Weather.AtmosphereState.Value);
            double zoneArea = CalculateZoneArea(rZone, width);
            
            result.Zone = new EllipseZoneParameters();
            result.Zone.Depth = rZone;
            result.Zone.Width = width;
            result.Zone.Area = zoneArea;
            result.Zone.Azimuth = (double) inputData.Weather.Wind.Direction.Value;
            result.Zone.Title = $"Зона радиоактивного загрязнения местности {doseRateHere} мЗв/ч через {t1:0.#} ч";
            result.DoseRate = doseRateHere;
            result.Time = TimeSpan.FromHours(t1);
            result.AttenuationCoefficient = k0;
            
            if (inputData.RadiationShieldType != null && !string.IsNullOrEmpty(inputData.RadiationShieldType.Name))
            {
                result.Zone.Title += " (" + inputData.RadiationShieldType.Name + ")";
            }

            return result;
        }

        
        /// <summary>
        /// Inverse of the dose accumulation: the target dose times the shelter coefficient, divided
        /// by the accumulation coefficient.
        /// </summary>
        private double _CalcDoseRateOnFirstHourByDose(double dose, double Kd, double K0)
        {
            return dose*K0/Kd;
        }

        /// <summary>
        /// Finds the distance within [MIN_DEPTH, MAX_DEPTH] where the reactor's gamma table rate,
        /// for the given weather, equals P1.
        /// </summary>
        private double _CalculateZoneDepthByDoseRateOnFirstHour(double P1, ReactorType reactorType, AtmosphereState atmosphereState, double windSpeed)
        {
            GammaRadiationTable table = GammaRadiationTable.GetTable(reactorType);
            
            ZeroCrossingSolver solver = new ZeroCrossingSolver();

            // The function handed to the solver is the table rate minus P1, so its zero crossing
            // is the depth where the two are equal.
            return solver.FindZeroCross(MIN_DEPTH, MAX_DEPTH, PRECISION, (x) =>
            {
                return  table.Interpolate(x, atmosphereState, windSpeed) - P1;
            });
        }

        /// <summary>
        /// Inverse of time attenuation: the dose rate at time t times the shelter coefficient,
        /// divided by the attenuation factor from hour 1.
        /// </summary>
        private double _CalcDoseRateOnFirstHourByDoseRate(double Pt, double Kt, double K0)
        {
            return Pt * K0/Kt;
        }
    }
}
