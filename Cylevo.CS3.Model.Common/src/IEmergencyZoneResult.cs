using System.Collections.Generic;

namespace Cylevo.CS3.Model.Common
{
	/// <summary>
    /// Зона ЧС, как результат расчета
	/// </summary>
    public interface IEmergencyZoneResult
	{
		/// <summary>
        /// Данные в формате семейства WKT
		/// </summary>
        string EmergencyZoneWkt { get; }
        /// <summary>
        /// Coordinate system code for the WKT geometry.
        /// </summary>
        int CoordSystemCode { get; }

    }

    public interface IExtendedEmergencyZoneResult : IEmergencyZoneResult
    {
        /// <summary>
        /// Returns every zone of the result as AccidentZoneExtended.
        /// </summary>
        List<AccidentZoneExtended> GelAllZones();
    }
}
