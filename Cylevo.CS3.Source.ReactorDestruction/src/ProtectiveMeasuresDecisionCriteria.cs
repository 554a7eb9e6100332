/*
 * Holds the fixed dose thresholds that decide protective measures, the split of measures into
 * early and middle accident phases, and the population group whose iodine dose each measure is
 * judged on. Callers reach the lookups through the shared Instance and read the phase arrays
 * directly, and the lookups keep no state.
 */
using System;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.ReactorDestruction;
using PeopleCategory = Cylevo.CS3.Model.ReactorDestruction.PeopleCategory;

namespace Cylevo.CS3.Source.ReactorDestruction
{
    internal class ProtectiveMeasuresDecisionCriteria
    {
        /// <summary>
        /// Returned where a measure has no threshold for an irradiation type; a finite dose
        /// compared against either limit never reaches it.
        /// </summary>
        private static readonly Range POSITIVE_INFINITY_RANGE = new Range(double.PositiveInfinity, double.PositiveInfinity);

        /// <summary>
        /// Each measure maps to one pair per single irradiation type, so asking for None or
        /// GammaAndIodine throws even for a listed measure, and callers request Gamma and Iodine
        /// separately. An unlisted measure throws for the protectiveMeasure argument. Example:
        /// Evacuation with Gamma returns Range(5, 50), whose limits callers use for levels A and B.
        /// </summary>
        public Range GetDecisionCriteria(ProtectiveMeasures protectiveMeasure, IrradiationTypes irradiationType)
        {
            if (protectiveMeasure == ProtectiveMeasures.Evacuation)
            {
                if (irradiationType == IrradiationTypes.Gamma)
                {
                    return new Range(5, 50);
                }
                if (irradiationType == IrradiationTypes.Iodine)
                {
                    return new Range(50, 500);
                }
                throw new ArgumentException("irradiationType");
            }
            // Iodine prophylaxis measures are triggered only by iodine, because their gamma pair
            // is infinite.
            if (protectiveMeasure == ProtectiveMeasures.IodineProphylaxisOnEvacuationRoute)
            {
                if (irradiationType == IrradiationTypes.Gamma)
                {
                    return POSITIVE_INFINITY_RANGE;
                }
                if (irradiationType == IrradiationTypes.Iodine)
                {
                    return new Range(50, 500);
                }
                throw new ArgumentException("irradiationType");
            }
            if (protectiveMeasure == ProtectiveMeasures.IodineProphylaxisOnSettlements)
            {
                if (irradiationType == IrradiationTypes.Gamma)
                {
                    return POSITIVE_INFINITY_RANGE;
                }
                if (irradiationType == IrradiationTypes.Iodine)
                {
                    return new Range(50, 250);
                }
                throw new ArgumentException("irradiationType");
            }
            if (protectiveMeasure == ProtectiveMeasures.ReturnOnHousing)
            {
                if (irradiationType == IrradiationTypes.Gamma)
                {
                    return new Range(50, 500);
                }
                if (irradiationType == IrradiationTypes.Iodine)
                {
                    return new Range(500, 5000);
                }
                throw new ArgumentException("irradiationType");
            }
            if (protectiveMeasure == ProtectiveMeasures.PartialEvacuation)
            {
                if (irradiationType == IrradiationTypes.Gamma)
                {
                    return new Range(10, 50);
                }
                if (irradiationType == IrradiationTypes.Iodine)
                {
                    return new Range(200, 500);
                }
                throw new ArgumentException("irradiationType");
            }
            // Resettlement uses the same pairs as Evacuation.
            if (protectiveMeasure == ProtectiveMeasures.Resettlement)
            {
                if (irradiationType == IrradiationTypes.Gamma)
                {
                    return new Range(5, 50);
                }
                if (irradiationType == IrradiationTypes.Iodine)
                {
                    return new Range(50, 500);
                }
                throw new ArgumentException("irradiationType");
            }
            // TemporaryHiding is the reverse: only gamma counts.
            if (protectiveMeasure == ProtectiveMeasures.TemporaryHiding)
            {
                if (irradiationType == IrradiationTypes.Gamma)
                {
                    return new Range(50, 500);
                }
                if (irradiationType == IrradiationTypes.Iodine)
                {
                    return POSITIVE_INFINITY_RANGE;
                }
                throw new ArgumentException("irradiationType");
            }
            throw new ArgumentException("protectiveMeasure");
        }

        /// <summary>
        /// Five early-phase measures, judged on the early dose time by the calculator; every listed
        /// measure has an entry in GetDecisionCriteria.
        /// </summary>
        public static readonly ProtectiveMeasures[] EarlyPhaseProtectiveMeasures =
        {
            ProtectiveMeasures.Evacuation,
            ProtectiveMeasures.ReturnOnHousing,
            ProtectiveMeasures.PartialEvacuation,
            ProtectiveMeasures.IodineProphylaxisOnEvacuationRoute,
            ProtectiveMeasures.IodineProphylaxisOnSettlements
        };

        /// <summary>
        /// Two middle-phase measures, judged on the middle dose time; no measure appears in both
        /// arrays.
        /// </summary>
        public static readonly ProtectiveMeasures[] MiddlePhaseProtectiveMeasures =
        {
            ProtectiveMeasures.Resettlement,
            ProtectiveMeasures.TemporaryHiding
        };

        /// <summary>
        /// Picks whose iodine dose applies: adults for ReturnOnHousing and evacuation-route
        /// prophylaxis, children for PartialEvacuation and settlement prophylaxis, and both for
        /// every other value, including Evacuation, Resettlement and TemporaryHiding. Unlike
        /// GetDecisionCriteria, it never throws.
        /// </summary>
        public PeopleCategory GetPeopleCategoryForProtectiveMeasure(ProtectiveMeasures protectiveMeasure)
        {
            if (protectiveMeasure == ProtectiveMeasures.ReturnOnHousing
                || protectiveMeasure == ProtectiveMeasures.IodineProphylaxisOnEvacuationRoute)
            {
                return PeopleCategory.Adult;
            }
            if (protectiveMeasure == ProtectiveMeasures.PartialEvacuation
                || protectiveMeasure == ProtectiveMeasures.IodineProphylaxisOnSettlements)
            {
                return PeopleCategory.Children;
            }
            return PeopleCategory.AdultAndChildren;
        }

        /// <summary>
        /// Single shared instance that the calculator uses for both lookups.
        /// </summary>
        public static readonly ProtectiveMeasuresDecisionCriteria Instance = new ProtectiveMeasuresDecisionCriteria();
    }
}
