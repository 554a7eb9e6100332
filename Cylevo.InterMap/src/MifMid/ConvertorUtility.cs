namespace Cylevo.InterMap.MifMid
{
    using System;

    using Cylevo.InterMap.ProjectionEngine;

    /// <summary>
    /// Поиск системы координат InterMap, соответствующей системе координат MapInfo.
    /// </summary>
    internal static class ConvertorUtility
    {
        /// <summary>Допуск сравнения параметров проекции.</summary>
        private const double PARAMETER_TOLERANCE = 1e-6;

        /// <summary>
        /// Возвращает систему координат справочников ProjectEngine с тем же датумом (по таблице
        /// соответствия датумов MapInfo и InterMap), а для проекции Гаусса-Крюгера (код 8) — с теми
        /// же параметрами поперечной проекции Меркатора. Если такой нет, возвращает null.
        /// </summary>
        public static SpatialObject ConvertCoordSys(MICoordSys coordSys)
        {
            int datumCode;
            if (!MItoIMdatums.DatumsCodes.TryGetValue(coordSys.DatumCode, out datumCode))
                return null;

            GeodeticCoordinateSystem geodeticCS = null;
            foreach (GeodeticCoordinateSystem cs in ProjectEngine.GeodeticCSDictionary)
            {
                if (cs.Datum != null && cs.Datum.Code == datumCode)
                {
                    geodeticCS = cs;
                    break;
                }
            }

            if (geodeticCS == null || coordSys.ProjectionCode == 1)
                return geodeticCS;

            if (coordSys.ProjectionCode != 8)
                return null;

            double[] expected =
            {
                coordSys.OriginLongitude, coordSys.OriginLatitude, coordSys.ScaleFactor,
                coordSys.FalseEasting, coordSys.FalseNorthing
            };
            foreach (ProjectedCoordinateSystem cs in ProjectEngine.ProjectedCSDictionary)
            {
                if (cs.GeodeticCS == null || cs.GeodeticCS.Code != geodeticCS.Code || !(cs.ProjectionMethod is TransverseMercator))
                    continue;
                if (cs.ProjectParameters == null || cs.ProjectParameters.Length < expected.Length)
                    continue;

                bool isEqual = true;
                for (int i = 0; i < expected.Length && isEqual; i++)
                    isEqual = Math.Abs(Convert.ToDouble(cs.ProjectParameters[i]) - expected[i]) < PARAMETER_TOLERANCE;
                if (isEqual)
                    return cs;
            }
            return null;
        }
    }
}
