/*
 * Converts longitude, latitude and height from one datum to another through a chain of one or two
 * transformation parameter sets. Init checks that both datums are ends of the chain (and, for two
 * steps, that the steps share a datum), then stores them for Shift to use. A single step, or two
 * steps that are not both translations, first go from geodetic to geocentric coordinates on the
 * source ellipsoid. Each 3D shift is then applied, forward or inverted, and the point returns to
 * geodetic coordinates on the destination ellipsoid. Two translations are summed and applied
 * directly to geodetic coordinates with the Molodensky formulas.
 */
using System;

namespace Cylevo.InterMap
{
    internal class DatumTransform
    {
        /// <summary>
        /// These three fields are set together, and only by Init after every check has passed.
        /// Shift and _MolodenskyShift read them, so Init must run before either.
        /// </summary>
        private Datum _SourceDatum;
        private Datum _DestDatum;
        private DatumTransformParameters[] _ParametersChain;

        internal DatumTransform()
        {

        }

        #region Простановки

        /// <summary>
        /// Преобразование из геодезических в геоцентрические координаты.
        /// </summary>
        /// <param name="ellipsoid"> Эллипсоид.</param>
        /// <param name="latitude"> Широта.</param>
        /// <param name="longitude"> Долгота.</param>
        /// <param name="height"> Высота.</param>
        /// <param name="x"> Геоцентрическая координата X (выходной аргумент).</param>
        /// <param name="y"> Геоцентрическая координата Y (выходной аргумент).</param>
        /// <param name="z"> Геоцентрическая координата Z (выходной аргумент).</param>
        private void _GeodeticToGeocentric(Ellipsoid ellipsoid, double latitude, double longitude, double height, out double x, out double y, out double z)
        {
            // Inputs are in degrees. A longitude above 180 degrees is wrapped into the negative
            // range before the trigonometry, e.g. 270 becomes -90.
            latitude = latitude / 180.0 * Math.PI;
            longitude = longitude / 180.0 * Math.PI;

            if (longitude > Math.PI)
            {
                longitude -= 2 * Math.PI;
            }
            double sinLat = Math.Sin(latitude);
            double cosLat = Math.Cos(latitude);
            double sqrLength = sinLat * sinLat;
            // eccentricity squared
            double e2 = 2.0 * ellipsoid.f - ellipsoid.f * ellipsoid.f;

            // m is the prime vertical radius of curvature. At the equator sinLat is 0, so m equals
            // a, and latitude 0, longitude 0, height 0 give x = a, y = 0, z = 0.
            double m = ellipsoid.a / Math.Sqrt(1.0 - e2 * sqrLength);

            x = (m + height) * cosLat * Math.Cos(longitude);
            y = (m + height) * cosLat * Math.Sin(longitude);
            // The z term scales m by (1 - e2). For a point on the pole at height 0 this gives z =
            // a(1 - e2)/sqrt(1 - e2) = a*sqrt(1 - e2), which is a(1 - f).
            z = ((m * (1 - e2)) + height) * sinLat;
        }

        /// <summary>
        /// Преобразование из геоцентрических в геодезические координаты.
        /// </summary>
        /// <param name="ellipsoid"> Эллипсоид.</param>
        /// <param name="x"> Геоцентрическая координата X.</param>
        /// <param name="y"> Геоцентрическая координата Y.</param>
        /// <param name="z"> Геоцентрическая координата Z.</param>
        /// <param name="latitude"> Широта (выходной аргумент).</param>
        /// <param name="longitude"> Долгота (выходной аргумент).</param>
        /// <param name="height"> Высота (выходной аргумент).</param>
        private void _GeocentricToGeodetic(Ellipsoid ellipsoid, double x, double y, double z, out double latitude, out double longitude, out double height)
        {
            // Longitude comes from Atan2 unless x is 0; then the sign of y gives plus or minus 90
            // degrees. When x and y are both 0 the point is on the polar axis: longitude is set to
            // 0, latitude is fixed from the sign of z, and poleFlag keeps that latitude from being
            // replaced later.
            latitude = 0.0;
            bool poleFlag = false;
            if (x != 0.0)
            {
                longitude = Math.Atan2(y, x);
            }
            else
            {
                if (y != 0.0)
                {
                    longitude = Math.Sign(y) * Math.PI / 2.0;
                }
                else
                {
                    poleFlag = true;
                    longitude = 0.0;
                    if (z != 0.0) // poles, unspecified longitude
                    {
                        latitude = Math.Sign(z) * Math.PI / 2.0;
                    }
                    else // center of earth
                    {
                        // At the origin the height is set to minus the semi-minor axis and the
                        // method returns at once.
                        latitude = Math.PI / 2.0;
                        height = -ellipsoid.b;
                        return;
                    }
                }
            }

            // xy_hypot is the point's distance from the polar axis.
            double xy_hypot_2 = x * x + y * y;
            double xy_hypot = Math.Sqrt(xy_hypot_2);


            // zp is z scaled by a fixed factor. It is used only to form r and the zp_r and xy_r
            // ratios; erp below starts from the unscaled z.
            double zp = z * 1.0026;

            double r_2 = zp * zp + xy_hypot_2;
            double r = Math.Sqrt(r_2);

            double zp_r = zp / r;
            double xy_r = xy_hypot / r;

            double zp_r_3 = zp_r * zp_r * zp_r;

            // eccentricity squared
            double e2 = 2.0 * ellipsoid.f - ellipsoid.f * ellipsoid.f;

            // e5 equals e2 / (1 - e2), the second eccentricity squared, written here as 1/(1 - e2)
            // - 1.
            double e5 = 1.0 / (1.0 - e2) - 1.0;

            // erp and rph are corrected values for z and for the axis distance. Their ratio gives
            // the latitude in one pass with no iteration, and sinLat and cosLat are normalised
            // from them.
            double erp = z + ellipsoid.b * e5 * zp_r_3;
            double rph = xy_hypot - ellipsoid.a * e2 * xy_r * xy_r * xy_r;
            double rphp_2 = erp * erp + rph * rph;

            double rphp = Math.Sqrt(rphp_2);
            double sinLat = erp / rphp;
            double cosLat = rph / rphp;

            double m = ellipsoid.a / Math.Sqrt(1.0 - e2 * sinLat * sinLat);

            // Height is taken from the axis distance while the absolute value of cosLat is at
            // least cos 67.5 degrees. Nearer the poles it comes from z / sinLat instead, because
            // dividing by a small cosLat would lose precision.
            const double COS_67P5 = 0.38268343236508978;

            if (cosLat >= COS_67P5)
            {
                height = xy_hypot / cosLat - m;
            }
            else if (cosLat <= -COS_67P5)
            {
                height = xy_hypot / -cosLat - m;
            }
            else
            {
                height = z / sinLat + m * (e2 - 1.0);
            }
            // On the axis, latitude was already set to plus or minus pi/2 and is kept. Otherwise
            // Atan of the ratio gives a value in (-90, 90) degrees after conversion.
            if (!poleFlag)
            {
                latitude = Math.Atan(sinLat / cosLat);
            }
            latitude = latitude / Math.PI * 180.0;
            longitude = longitude / Math.PI * 180.0;
        }

        /// <summary>
        /// Смешение центра координат.
        /// </summary>
        public void _GeocentricTranslationShift(DatumTransformParameters param, bool isInverse, double X, double Y, double Z, out double outX, out double outY, out double outZ)
        {
            // Forward adds DX, DY and DZ, and inverse subtracts them. With DX = 10, X = 1000
            // becomes 1010 forward and 990 inverse, so the two directions undo each other exactly.
            int sign = 1;
            if (isInverse)
            {
                sign = -1;
            }
            outX = X + sign * param.DX;
            outY = Y + sign * param.DY;
            outZ = Z + sign * param.DZ;
        }

        /// <summary>
        /// Преобразование вектора положения.
        /// </summary>
        private void _PositionVectorShift(DatumTransformParameters param, bool isInverse, double X, double Y, double Z, out double outX, out double outY, out double outZ)
        {
            double RXr;
            double RYr;
            double RZr;

            int sign = 1;
            if (isInverse)
            {
                sign = -1;
            }
            // RX, RY and RZ are in arc seconds. Dividing by 648000 (the seconds in 180 degrees)
            // and multiplying by pi gives radians, so 1 second is about 4.85e-6 rad.
            RXr = (sign * param.RX / 648000.0) * Math.PI;
            RYr = (sign * param.RY / 648000.0) * Math.PI;
            RZr = (sign * param.RZ / 648000.0) * Math.PI;

            // RS is in parts per million, so RS = 2 gives s = 1.000002. The inverse negates every
            // parameter rather than inverting the matrix.
            double s = 1.0 + sign * param.RS / 1000000.0;

            // A small-angle rotation matrix is applied to the point, the result is scaled by s,
            // and then the translation is added.
            outX = s * (X - (RZr * Y) + (RYr * Z)) + sign * param.DX;
            outY = s * ((RZr * X) + Y - (RXr * Z)) + sign * param.DY;
            outZ = s * (-(RYr * X) + (RXr * Y) + Z) + sign * param.DZ;
        }

        /// <summary>
        /// Преобразование поворота базисля.
        /// </summary>
        public void _CoordinateFrameShift(DatumTransformParameters param, bool isInverse, double X, double Y, double Z, out double outX, out double outY, out double outZ)
        {
            double RXr;
            double RYr;
            double RZr;

            int sign = 1;
            if (isInverse)
            {
                sign = -1;
            }
            // From arc seconds to radians
            RXr = (sign * param.RX / 648000.0) * Math.PI;
            RYr = (sign * param.RY / 648000.0) * Math.PI;
            RZr = (sign * param.RZ / 648000.0) * Math.PI;

            // As in the position vector method, the inverse negates the rotations, the scale
            // change and the translation alike.
            double s = 1.0 + sign * param.RS / 1000000.0;

            // Same scale and translation as the position vector method, but the rotation matrix is
            // transposed here.
            outX = s * (X + (RZr * Y) - (RYr * Z)) + sign * param.DX;
            outY = s * (-(RZr * X) + Y + (RXr * Z)) + sign * param.DY;
            outZ = s * ((RYr * X) - (RXr * Y) + Z) + sign * param.DZ;
        }

        /// <summary>
        /// Преобразование Молоденского.
        /// </summary>
        private void _MolodenskyShift(double dx, double dy, double dz, double inLat, double inLon, double inHeight, out double outLat, out double outLon, out double outHeight)
        {
            double dlon;
            double e2;
            double sinLat;
            double sinLon;
            double cosLat;
            double sinLat2;

            double adb;
            double rn;
            double rm;
            double rmd;
            double rnh;
            double latd;
            double lond;
            double hd;

            // da and df are destination minus source ellipsoid values, read from the fields Init
            // sets. Both datums must therefore carry ellipsoids.
            double da = _DestDatum.Ellipsoid.a - _SourceDatum.Ellipsoid.a;
            double df = _DestDatum.Ellipsoid.f - _SourceDatum.Ellipsoid.f;

            // convert to radians
            inLon = inLon / 180 * Math.PI;
            inLat = inLat / 180 * Math.PI;

            // dlon is the longitude wrapped into the range -pi to pi for the trigonometry. The
            // unwrapped inLon is what the longitude shift is added to.
            if (inLon > Math.PI)
            {
                dlon = inLon - (2 * Math.PI);
            }
            else
            {
                dlon = inLon;
            }
            // compute e^2
            e2 = 2.0 * _SourceDatum.Ellipsoid.f - _SourceDatum.Ellipsoid.f * _SourceDatum.Ellipsoid.f;

            // factor is e2 / (1 - e2), used in the flattening term of the latitude shift.
            double factor = e2 / (1.0 - e2);

            // compute sin/cos values
            sinLat = System.Math.Sin(inLat);
            cosLat = System.Math.Cos(inLat);
            sinLon = System.Math.Sin(dlon);
            sinLat2 = sinLat * sinLat;
            double temp = 1.0 - e2 * sinLat2;
            double sqrtTemp = Math.Sqrt(temp);
            // compute meridian and parallel radii of curvature
            rmd = temp * sqrtTemp;
            // rm = a(1 - e2)/(1 - e2 sin²φ)^1.5 and rn = a/sqrt(1 - e2 sin²φ). At the equator rn =
            // a and rm = a(1 - e2).
            rm = _SourceDatum.Ellipsoid.a * (1.0 - e2) / rmd;
            rn = _SourceDatum.Ellipsoid.a / sqrtTemp;
            // multiplierD is the translation projected onto the local north direction. adb and
            // multiplierF add the effects of the changes in semi-major axis and flattening.
            double multiplierD = cosLat * dz - sinLat * Math.Cos(dlon) * dx - sinLat * sinLon * dy;
            adb = e2 * sinLat * cosLat / sqrtTemp * da;
            double multiplierF = sinLat * cosLat * (2.0 * rn + factor * rm * sinLat2) * (1.0 - _SourceDatum.Ellipsoid.f) * df;
            // evaluate delta phi, lambda and height
            latd = (multiplierD + adb + multiplierF) / (rm + inHeight);
            lond = (-sinLon * dx + Math.Cos(dlon) * dy) / ((rn + inHeight) * cosLat);
            double multiplier = cosLat * Math.Cos(dlon) * dx + cosLat * sinLon * dy + sinLat * dz;
            // The height shift is the translation along the ellipsoid normal, minus da scaled by
            // sqrt(1 - e2 sin²φ), plus the flattening term.
            hd = multiplier + -(sqrtTemp * da) + _SourceDatum.Ellipsoid.a * (1.0 - _SourceDatum.Ellipsoid.f) / sqrtTemp * sinLat2 * df;

            // compute new latitude, longitude, height
            outLat = inLat + latd;
            outLon = inLon + lond;
            outHeight = inHeight + hd;
            // A result above 2pi loses one full turn and one below -pi gains one. Values between
            // pi and 2pi are left unchanged before the conversion to degrees.
            if (outLon > 2 * Math.PI)
            {
                outLon = outLon - 2 * Math.PI;
            }
            if (outLon < -Math.PI)
            {
                outLon = outLon + 2 * Math.PI;
            }

            outLat = outLat / Math.PI * 180;
            outLon = outLon / Math.PI * 180;
        }

        /// <summary>
        /// Геоцентрические координатные преобразования.
        /// </summary>
        private void _GeocentricShift(DatumTransformParameters param, bool isInverse, double X, double Y, double Z, out double outX, out double outY, out double outZ)
        {
            // Only translation, position vector and coordinate frame steps are handled; any other
            // TransformType value throws.
            switch (param.TransformType)
            {
                case DatumTransformType.GeocentricTranslation:
                    _GeocentricTranslationShift(param, isInverse, X, Y, Z, out outX, out outY, out outZ);
                    break;
                case DatumTransformType.PositionVector:
                    _PositionVectorShift(param, isInverse, X, Y, Z, out outX, out outY, out outZ);
                    break;
                case DatumTransformType.CoordinateFrame:
                    _CoordinateFrameShift(param, isInverse, X, Y, Z, out outX, out outY, out outZ);
                    break;
                default:
                    throw new ProjectionEngineException("Не реализованный тап преобразования датумов!");
            }
        }

        #endregion


        /// <summary>
        /// Accepts chains of one or two parameter sets. The checks use the non-short-circuit &amp;,
        /// so every comparison is evaluated, and a datum passes when it matches any end listed in
        /// the chain.
        /// </summary>
        public void Init(Datum sourceDatum, Datum destDatum, DatumTransformParameters[] parametersChain)
        {
            if (parametersChain.Length == 0)
            {
                throw new ArgumentException("Не указана цепь преобразований!");
            }
            if (parametersChain.Length > 2)
            {
                throw new ArgumentException("Цепь больше двух преобразований не реализована");
            }
            // With one step, both requested datums must be an end of that step, in either
            // direction.
            if (parametersChain.Length == 1)
            {
                if ((sourceDatum.Code != parametersChain[0].SourceDatum.Code) &
                    (sourceDatum.Code != parametersChain[0].DestDatum.Code))
                {
                    throw new ArgumentException("Исходного датума нет в цепи преобразований!");
                }
                if ((destDatum.Code != parametersChain[0].SourceDatum.Code) &
                    (destDatum.Code != parametersChain[0].DestDatum.Code))
                {
                    throw new ArgumentException("Конечного датума нет в цепи преобразований!");
                }
            }
            else
            {
                if ((sourceDatum.Code != parametersChain[0].SourceDatum.Code) &
                    (sourceDatum.Code != parametersChain[0].DestDatum.Code) &
                    (sourceDatum.Code != parametersChain[1].SourceDatum.Code) &
                    (sourceDatum.Code != parametersChain[1].DestDatum.Code))
                {
                    throw new ArgumentException("Исходного датума нет в цепи преобразований!");
                }
                if ((destDatum.Code != parametersChain[0].SourceDatum.Code) &
                    (destDatum.Code != parametersChain[0].DestDatum.Code) &
                    (destDatum.Code != parametersChain[1].SourceDatum.Code) &
                    (destDatum.Code != parametersChain[1].DestDatum.Code))
                {
                    throw new ArgumentException("Конечного датума нет в цепи преобразований!");
                }

                //цепь должна состоять из двух преобразований и последний размерный датум в цепи д.общий
                Datum commonDatum;
                // The shared datum is the end of chain[0] that is not the source. With source A
                // and chain[0] A→W, commonDatum is W; with chain[0] W→A it is also W. chain[1]
                // must then have W as one of its ends, e.g. B→W.
                if (sourceDatum.Code != parametersChain[0].SourceDatum.Code)
                {
                    commonDatum = parametersChain[0].SourceDatum;
                }
                else
                {
                    commonDatum = parametersChain[0].DestDatum;
                }
                //в итоге в commonDatum находится общий для двух цепей датум
                if ((commonDatum.Code != parametersChain[1].SourceDatum.Code) &
                    (commonDatum.Code != parametersChain[1].DestDatum.Code))
                {
                    throw new ArgumentException("Цепь из двух ппреобразований не содержит общего датума (Например, WGS84)!");
                }
            }
            // The fields are stored only after every check passes, so a failed Init leaves any
            // earlier configuration in place.
            _SourceDatum = sourceDatum;
            _DestDatum = destDatum;
            _ParametersChain = parametersChain;
        }

        /// <summary>
        /// Takes longitude before latitude, in degrees, while the helpers take latitude first. The
        /// outputs are zeroed first so they are assigned on every path.
        /// </summary>
        public void Shift(double inLon, double inLat, double inHeight,
            out double outLon, out double outLat, out double outHeight)
        {
            outLat = 0.0;
            outLon = 0.0;
            outHeight = 0.0;

            if (_ParametersChain.Length == 1)
            {
                DatumTransformParameters param = _ParametersChain[0];

                double tmpX;
                double tmpY;
                double tmpZ;

                _GeodeticToGeocentric(_SourceDatum.Ellipsoid, inLat, inLon, inHeight, out tmpX, out tmpY, out tmpZ);

                double tmpOutX;
                double tmpOutY;
                double tmpOutZ;
                bool isInversed;
                // The step runs forward only when the requested source and destination match the
                // step's own source and destination. Any other match, such as the two being
                // swapped, runs it inverted.
                if ((_SourceDatum.Code == param.SourceDatum.Code) & (_DestDatum.Code == param.DestDatum.Code))
                {
                    isInversed = false;
                }
                else
                {
                    isInversed = true;
                }
                _GeocentricShift(param, isInversed, tmpX, tmpY, tmpZ, out tmpOutX, out tmpOutY, out tmpOutZ);

                _GeocentricToGeodetic(_DestDatum.Ellipsoid, tmpOutX, tmpOutY, tmpOutZ, out outLat, out outLon, out outHeight);
            }
            if (_ParametersChain.Length == 2)
            {
                DatumTransformParameters param0, param1;
                // param0 is the entry that touches the source datum, checking chain[0] first, and
                // param1 is the other. The chain may therefore be supplied in either order.
                if (
                    (_SourceDatum.Code == _ParametersChain[0].SourceDatum.Code) |
                    (_SourceDatum.Code == _ParametersChain[0].DestDatum.Code))
                {
                    param0 = _ParametersChain[0];
                    param1 = _ParametersChain[1];
                }
                else
                {
                    param0 = _ParametersChain[1];
                    param1 = _ParametersChain[0];
                }
                // вычисляем direct/inverse по первому преобразованию
                bool direct0;
                // direct0 is passed as the isInverse argument. It is false when the source datum
                // is param0's own source, so A→W runs forward from A and W→A runs inverted.
                if ((_SourceDatum.Code == param0.SourceDatum.Code))
                {
                    direct0 = false;
                }
                else
                {
                    direct0 = true;
                }
                // вычисляем direct/inverse по второму преобразованию
                bool direct1;
                // direct1 is likewise an isInverse flag, false when the destination datum is
                // param1's own destination. For A→W then B→W, going from A to B, direct0 is false
                // and direct1 is true, so the second step runs W→B.
                if ((_DestDatum.Code == param1.DestDatum.Code))
                {
                    direct1 = false;
                }
                else
                {
                    direct1 = true;
                }

                // если оба преобразования - сдвиг ->  без перевода в геоцентрические координаты
                double tmpX;
                double tmpY;
                double tmpZ;
                // Shifts
                if ((param0.TransformType == DatumTransformType.GeocentricTranslation) &
                    param1.TransformType == DatumTransformType.GeocentricTranslation)
                {
                    // Two pure translations collapse into one, where each sign is -1 when its step
                    // runs inverted. DX0 = 10 forward and DX1 = 4 inverted give dx = 10 - 4 = 6.
                    // The result is applied by the Molodensky formulas between the source and
                    // destination ellipsoids.
                    int sign0 = 1;
                    int sign1 = 1;
                    if (direct0)
                    {
                        sign0 = -1;
                    }
                    if (direct1)
                    {
                        sign1 = -1;
                    }
                    double dx = sign0 * param0.DX + sign1 * param1.DX;
                    double dy = sign0 * param0.DY + sign1 * param1.DY;
                    double dz = sign0 * param0.DZ + sign1 * param1.DZ;

                    _MolodenskyShift(
                        dx,
                        dy,
                        dz, inLat, inLon, inHeight, out outLat, out outLon, out outHeight);
                    return;
                }
                else // остальные варианты - сначала в геоцентрику
                {
                    // Otherwise the point goes to geocentric XYZ on the source ellipsoid, passes
                    // through both shifts in order, and returns on the destination ellipsoid.
                    // Mixed chains, such as a translation followed by a position vector step, take
                    // this path.
                    _GeodeticToGeocentric(_SourceDatum.Ellipsoid, inLat, inLon, inHeight, out tmpX, out tmpY, out tmpZ);
                    double tmpOutX0;
                    double tmpOutY0;
                    double tmpOutZ0;
                    _GeocentricShift(param0, direct0, tmpX, tmpY, tmpZ, out tmpOutX0, out tmpOutY0, out tmpOutZ0);
                    // реверсируем датум, если необходимо и преобразуем
                    double tmpOutX1;
                    double tmpOutY1;
                    double tmpOutZ1;

                    _GeocentricShift(param1, direct1, tmpOutX0, tmpOutY0, tmpOutZ0, out tmpOutX1, out tmpOutY1, out tmpOutZ1);
                    // и обратно в геодезическую систему
                    _GeocentricToGeodetic(_DestDatum.Ellipsoid, tmpOutX1, tmpOutY1, tmpOutZ1, out outLat, out outLon, out outHeight);
                }
            }
        }
    }
}
