/*
 * Converts longitude and latitude in degrees to easting and northing on an ellipsoid and back,
 * with Krüger series in the third flattening n cut after n³. Init must run first: it reads the
 * ellipsoid and the five parameters, fills the series coefficients and the scaled rectifying
 * radius, then calls _Forward to find the northing of the origin latitude. FromLL and ToLL both
 * use that state and apply the false offsets and that northing in opposite directions.
 */
using System;
using System.Globalization;

namespace Cylevo.InterMap.ProjectionEngine
{
    /// <summary>
    /// Поперечная проекция Меркатора на эллипсоиде (Гаусса-Крюгера, UTM): ряды Крюгера до n³.
    /// </summary>
    /// <remarks>
    /// Параметры проекции: долгота осевого меридиана (°), широта начала отсчёта (°), масштаб на осевом
    /// меридиане, ложное смещение на восток (м), ложное смещение на север (м).
    /// Проекционные координаты: X - на восток, Y - на север.
    /// </remarks>
    public class TransverseMercator : IProjectionMethod
    {
        private double _CentralMeridian;
        private double _ScaleFactor;
        private double _FalseEasting;
        private double _FalseNorthing;

        /// <summary>Эксцентриситет</summary>
        private double _E;
        /// <summary>Радиус спрямления меридиана, умноженный на масштаб</summary>
        private double _KA;
        /// <summary>Смещение по северу для широты начала отсчёта</summary>
        private double _NorthingOffset;

        /// <summary>
        /// _Alpha maps conformal to projected coordinates in _Forward, _Beta undoes that in ToLL,
        /// _Delta turns conformal into geodetic latitude.
        /// </summary>
        private double[] _Alpha;
        private double[] _Beta;
        private double[] _Delta;

        public void Init(Datum datum, object[] parameters)
        {
            var ellipsoid = datum.Ellipsoid;
            // Third flattening; f = 1/298.257 gives n of about 0.001679.
            var n = ellipsoid.f / (2.0 - ellipsoid.f);
            var n2 = n * n;
            var n3 = n2 * n;

            _E = Math.Sqrt(ellipsoid.f * (2.0 - ellipsoid.f));
            _CentralMeridian = _Deg2Rad(_ToDouble(parameters[0]));
            _ScaleFactor = _ToDouble(parameters[2]);
            _FalseEasting = _ToDouble(parameters[3]);
            _FalseNorthing = _ToDouble(parameters[4]);
            // Rectifying radius a/(1+n)·(1+n²/4) times the central scale factor, so series results
            // scale straight to metres.
            _KA = _ScaleFactor * ellipsoid.a / (1.0 + n) * (1.0 + n2 / 4.0);

            _Alpha = new[] { n / 2.0 - 2.0 * n2 / 3.0 + 5.0 * n3 / 16.0, 13.0 * n2 / 48.0 - 3.0 * n3 / 5.0, 61.0 * n3 / 240.0 };
            _Beta = new[] { n / 2.0 - 2.0 * n2 / 3.0 + 37.0 * n3 / 96.0, n2 / 48.0 + n3 / 15.0, 17.0 * n3 / 480.0 };
            _Delta = new[] { 2.0 * n - 2.0 * n2 / 3.0 - 2.0 * n3, 7.0 * n2 / 3.0 - 8.0 * n3 / 5.0, 56.0 * n3 / 15.0 };

            double x;
            _NorthingOffset = 0.0;
            // _Forward needs _Alpha and _KA, so this call must follow them. Example: origin
            // latitude 0 gives t = 0, ξ' = 0 and an offset of 0.
            _Forward(0.0, _Deg2Rad(_ToDouble(parameters[1])), out x, out _NorthingOffset);
        }

        public void FromLL(double longitude, double latitude, out double x, out double y)
        {
            _Forward(_Deg2Rad(longitude) - _CentralMeridian, _Deg2Rad(latitude), out x, out y);
            x += _FalseEasting;
            // A point on the central meridian at the origin latitude lands exactly on (false
            // easting, false northing).
            y += _FalseNorthing - _NorthingOffset;
        }

        public void ToLL(double x, double y, out double longitude, out double latitude)
        {
            // Undoes FromLL's offsets and scale in reverse order before the inverse series.
            var xi = (y - _FalseNorthing + _NorthingOffset) / _KA;
            var eta = (x - _FalseEasting) / _KA;

            var xi1 = xi;
            var eta1 = eta;
            for (int j = 1; j <= 3; j++)
            {
                xi1 -= _Beta[j - 1] * Math.Sin(2 * j * xi) * Math.Cosh(2 * j * eta);
                eta1 -= _Beta[j - 1] * Math.Cos(2 * j * xi) * Math.Sinh(2 * j * eta);
            }

            // конформная широта
            var chi = Math.Asin(Math.Sin(xi1) / Math.Cosh(eta1));
            // Conformal latitude becomes geodetic latitude through the Delta series, with no
            // iteration.
            var phi = chi;
            for (int j = 1; j <= 3; j++)
            {
                phi += _Delta[j - 1] * Math.Sin(2 * j * chi);
            }

            latitude = _Rad2Deg(phi);
            longitude = _Rad2Deg(_CentralMeridian + Math.Atan2(Math.Sinh(eta1), Math.Cos(xi1)));
        }

        /// <summary>
        /// Прямое преобразование без ложных смещений: разность долгот и широта в радианах
        /// </summary>
        private void _Forward(double dLambda, double phi, out double x, out double y)
        {
            var sinPhi = Math.Sin(phi);
            // t is the tangent of the conformal latitude, from atanh(sin φ) − e·atanh(e·sin φ).
            var t = Math.Sinh(_Atanh(sinPhi) - _E * _Atanh(_E * sinPhi));
            var xi1 = Math.Atan2(t, Math.Cos(dLambda));
            // For dλ = 0, η' is 0 and ξ' is the conformal latitude.
            var eta1 = _Atanh(Math.Sin(dLambda) / Math.Sqrt(1.0 + t * t));

            var xi = xi1;
            var eta = eta1;
            for (int j = 1; j <= 3; j++)
            {
                xi += _Alpha[j - 1] * Math.Sin(2 * j * xi1) * Math.Cosh(2 * j * eta1);
                eta += _Alpha[j - 1] * Math.Cos(2 * j * xi1) * Math.Sinh(2 * j * eta1);
            }

            x = _KA * eta;
            y = _KA * xi;
        }

        private static double _Atanh(double value)
        {
            // Holds only for arguments strictly between -1 and 1; sin φ of exactly ±1 gives an
            // infinite value.
            return 0.5 * Math.Log((1.0 + value) / (1.0 - value));
        }

        private static double _ToDouble(object value)
        {
            // Invariant culture, so a string such as "0.9996" reads the same under any locale.
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        private static double _Deg2Rad(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }

        private static double _Rad2Deg(double radians)
        {
            return radians * 180.0 / Math.PI;
        }
    }
}
