/*
 * Computes iodine exposure results for a point and for a zone, using helpers inherited from
 * ReactorDestructionCalculator for the numeric work. The point calculation returns adult and
 * children doses side by side. The zone calculation validates the requested dose, scales it by the
 * prophylaxis coefficient, obtains a depth and derives width and area from it. It then fills an
 * ellipse zone that uses the wind direction as azimuth and carries a title built from the dose,
 * category and prophylaxis flag.
 */
using System;

using Cylevo.CS3.Model.ReactorDestruction;
using PeopleCategory = Cylevo.CS3.Model.ReactorDestruction.PeopleCategory;
using Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Source.ReactorDestruction
{
    public class IodineIrradiationCalculator : ReactorDestructionCalculator
    {
        /// <summary>
        /// A negative X is rejected before any work. Both categories use the same input and the
        /// same prophylaxis flag.
        /// </summary>
        public IodineIrradiationInPointResult CalculateIodineIrradiationInPoint(IodineIrradiationInPointInputData inputData)
        {
            if (inputData.X < 0)
            {
                throw new ArgumentException("Значение параметра X не может быть отрицательным", "inputData");
            }
            return new IodineIrradiationInPointResult()
            {
                AdultDose = CalculateIodineIrradiationDose(inputData, PeopleCategory.Adult, inputData.IsIodineProphylaxisDone),
                ChildrenDose = CalculateIodineIrradiationDose(inputData, PeopleCategory.Children, inputData.IsIodineProphylaxisDone)
            };
        }

        /// <summary>
        /// Upper bound both for the requested dose and for the dose after the prophylaxis
        /// coefficient is applied.
        /// </summary>
        private const double MAX_DOSE = 5000;
        public IodineIrradiationZoneResult CalculateIodineIrradiationZone(IodineIrradiationZoneInputData inputData)
        {
            if ((inputData.Dose <= 0) || (inputData.Dose > MAX_DOSE))
            {
                throw new ArgumentException("Заданное значение параметра DoseRate выходит за допустимые пределы", "inputData");
            }

            double dose = inputData.Dose;
            double coef = GetIodineProphylaxisCoefficient(inputData.IsIodineProphylaxisDone);
            IodineIrradiationZoneResult result = new IodineIrradiationZoneResult();

            double depth;
            // If the scaled dose exceeds MAX_DOSE (for example, a scaled value of 6000), no depth
            // is looked up and the zone collapses to zero.
            if ((dose * coef) <= MAX_DOSE)
            {
                depth = GetIodineIrradiationZoneDepth(dose * coef, inputData.ReactorType, inputData.PeopleCategory, inputData.Weather.AtmosphereState.Value, inputData.Weather.Wind.Speed.Value);
                // Depths below 3 are treated as no zone, so width and area are then computed from
                // 0.
                if (depth < 3) depth = 0;
            }
            else
            {
                depth = 0;
            }

            // Width and area always come from the final depth, including the zero cases.
            double width = CalculateZoneWidth(depth, inputData.Weather.AtmosphereState.Value);
            double area = CalculateZoneArea(depth, width);

            result.Zone = new EllipseZoneParameters();
            result.Zone.Depth = depth;
            result.Zone.Width = width;
            result.Zone.Area = area;
            result.Zone.Azimuth = (double)inputData.Weather.Wind.Direction.Value;

            // The title shows the requested dose, not the dose scaled by the prophylaxis
            // coefficient.
            string title = String.Format("Зона внутреннего облучения щитовидной железы дозой {0} мЗв", dose);
            // Only Adult and Children produce a result. Any other category throws here, after
            // depth, width and area have already been computed.
            if (inputData.PeopleCategory == PeopleCategory.Adult)
            {
                title += ", взрослые";
            }
            else if (inputData.PeopleCategory == PeopleCategory.Children)
            {
                title += ", дети";
            }
            else
            {
                throw new ArgumentException("Неверно задан параметр PeopleCategory", "inputData");
            }

            if (inputData.IsIodineProphylaxisDone)
            {
                title += ", йодная профилактика";
            }

            result.Zone.Title = title;
            result.Dose = dose;
            result.IsIodineProphylaxisDone = inputData.IsIodineProphylaxisDone;
            result.PeolpeCategory = inputData.PeopleCategory;

            return result;
        }

    }
}
