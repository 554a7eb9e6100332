// Заменитель библиотеки Proj4Net: разбор строки proj4 ("+proj=tmerc +lon_0=39 ...") и перевод её в WKT
// для пакета ProjNET. Поддерживаются проекции, которые есть в каталогах: longlat, tmerc, utm, merc
// (только merc на сфере с +nadgrids=@null - Web Mercator), эллипсоиды WGS84, krass, +a/+b/+rf и +towgs84.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Proj4Net
{
    internal static class Proj4Parameters
    {
        /// <summary>
        /// Эллипсоиды +ellps: большая полуось и обратное сжатие
        /// </summary>
        private static readonly Dictionary<string, double[]> _Ellipsoids = new Dictionary<string, double[]>
        {
            { "WGS84", new[] { 6378137.0, 298.257223563 } },
            { "krass", new[] { 6378245.0, 298.3 } },
        };

        public static Dictionary<string, string> Parse(string parameters)
        {
            var result = new Dictionary<string, string>();
            foreach (var token in parameters.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!token.StartsWith("+"))
                {
                    continue;
                }
                int eq = token.IndexOf('=');
                if (eq < 0)
                {
                    result[token.Substring(1)] = string.Empty;
                }
                else
                {
                    result[token.Substring(1, eq - 1)] = token.Substring(eq + 1);
                }
            }
            return result;
        }

        public static string ToWkt(string name, Dictionary<string, string> p, out Projection.Projection projection)
        {
            string proj;
            if (!p.TryGetValue("proj", out proj))
            {
                throw new Proj4NetException("Не задан параметр +proj");
            }
            string units;
            // Only metres are accepted. PROJ also defines +units values such as ft, us-ft and km,
            // which throw here.
            if (p.TryGetValue("units", out units) && units != "m")
            {
                throw new Proj4NetException("Не поддерживаются единицы +units=" + units);
            }
            string pm;
            // +pm is accepted only as greenwich or 0, although PROJ also takes other named prime
            // meridians and numeric degree values.
            if (p.TryGetValue("pm", out pm) && pm != "greenwich" && pm != "0")
            {
                throw new Proj4NetException("Не поддерживается начальный меридиан +pm=" + pm);
            }

            double a, rf;
            _GetEllipsoid(p, out a, out rf);

            bool south = p.ContainsKey("south");
            switch (proj)
            {
                case "longlat":
                case "latlong":
                    projection = new Projection.LongLatProjection();
                    return _GeogCS(name, a, rf, _GetToWgs84(p));

                case "tmerc":
                    projection = new Projection.TransverseMercatorProjection(south);
                    return _ProjCS(name, _GeogCS(name, a, rf, _GetToWgs84(p)), "Transverse_Mercator",
                        "latitude_of_origin", _Get(p, "lat_0", 0),
                        "central_meridian", _Get(p, "lon_0", 0),
                        "scale_factor", _Get(p, "k_0", _Get(p, "k", 1)),
                        "false_easting", _Get(p, "x_0", 0),
                        "false_northing", _Get(p, "y_0", 0));

                case "utm":
                    projection = new Projection.TransverseMercatorProjection(south);
                    // A missing +zone throws here, whereas PROJ derives the UTM zone from +lon_0
                    // when +zone is absent.
                    double zone = _Get(p, "zone", double.NaN);
                    if (double.IsNaN(zone) || zone < 1 || zone > 60)
                    {
                        throw new Proj4NetException("Неверная зона UTM");
                    }
                    return _ProjCS(name, _GeogCS(name, a, rf, _GetToWgs84(p)), "Transverse_Mercator",
                        "latitude_of_origin", 0,
                        "central_meridian", zone * 6 - 183,
                        "scale_factor", 0.9996,
                        "false_easting", 500000,
                        "false_northing", south ? 10000000 : 0);

                case "merc":
                    projection = new Projection.Projection(false);
                    string nadgrids;
                    if (rf == 0 && p.TryGetValue("nadgrids", out nadgrids) && nadgrids == "@null")
                    {
                        // Сферический Меркатор по координатам WGS84 без пересчёта датума (Web Mercator)
                        return _ProjCS(name, _GeogCS("WGS 84", a, 298.257223563, new double[7]), "Pseudo-Mercator",
                            "latitude_of_origin", 0,
                            "central_meridian", _Get(p, "lon_0", 0),
                            "false_easting", _Get(p, "x_0", 0),
                            "false_northing", _Get(p, "y_0", 0));
                    }
                    throw new Proj4NetException("Поддерживается только сферический Меркатор (Web Mercator)");

                default:
                    throw new Proj4NetException("Не поддерживается проекция +proj=" + proj);
            }
        }

        private static void _GetEllipsoid(Dictionary<string, string> p, out double a, out double rf)
        {
            string ellps;
            string datum;
            if (p.TryGetValue("datum", out datum))
            {
                // Only +datum=WGS84 is known. Other PROJ datums such as NAD83 or potsdam throw
                // here instead of supplying their ellipsoid and shift.
                if (datum != "WGS84")
                {
                    throw new Proj4NetException("Не поддерживается датум +datum=" + datum);
                }
                ellps = "WGS84";
            }
            else if (!p.TryGetValue("ellps", out ellps))
            {
                ellps = null;
            }

            if (ellps != null)
            {
                double[] ellipsoid;
                if (!_Ellipsoids.TryGetValue(ellps, out ellipsoid))
                {
                    throw new Proj4NetException("Не поддерживается эллипсоид +ellps=" + ellps);
                }
                a = ellipsoid[0];
                rf = ellipsoid[1];
                return;
            }

            // +R, PROJ's sphere radius, is not read, so a sphere given only by +R throws the "Не
            // задан эллипсоид" error.
            a = _Get(p, "a", double.NaN);
            if (double.IsNaN(a))
            {
                throw new Proj4NetException("Не задан эллипсоид");
            }
            double b = _Get(p, "b", double.NaN);
            if (!double.IsNaN(b))
            {
                // обратное сжатие 0 - сфера
                rf = a == b ? 0 : a / (a - b);
            }
            else
            {
                // +f, PROJ's flattening parameter, is not read, so a figure given by +a and +f is
                // built as if only +a were set.
                rf = _Get(p, "rf", 0);
            }
        }

        private static double[] _GetToWgs84(Dictionary<string, string> p)
        {
            string towgs84;
            if (p.TryGetValue("towgs84", out towgs84))
            {
                var values = towgs84.Split(',');
                if (values.Length != 3 && values.Length != 7)
                {
                    throw new Proj4NetException("Неверный параметр +towgs84=" + towgs84);
                }
                var result = new double[7];
                for (int i = 0; i < values.Length; i++)
                {
                    result[i] = _Parse(values[i]);
                }
                return result;
            }
            if (p.ContainsKey("datum"))
            {
                return new double[7];
            }
            return null;
        }

        private static string _GeogCS(string name, double a, double rf, double[] toWgs84)
        {
            var wkt = new StringBuilder();
            wkt.Append("GEOGCS[\"").Append(_Escape(name)).Append("\",DATUM[\"").Append(_Escape(name))
                .Append("\",SPHEROID[\"").Append(_Escape(name)).Append("\",").Append(_Format(a)).Append(',')
                .Append(_Format(rf)).Append(']');
            if (toWgs84 != null)
            {
                wkt.Append(",TOWGS84[");
                for (int i = 0; i < toWgs84.Length; i++)
                {
                    wkt.Append(i == 0 ? "" : ",").Append(_Format(toWgs84[i]));
                }
                wkt.Append(']');
            }
            wkt.Append("],PRIMEM[\"Greenwich\",0],UNIT[\"degree\",0.0174532925199433]]");
            return wkt.ToString();
        }

        private static string _ProjCS(string name, string geogcs, string projection, params object[] parameters)
        {
            var wkt = new StringBuilder();
            wkt.Append("PROJCS[\"").Append(_Escape(name)).Append("\",").Append(geogcs)
                .Append(",PROJECTION[\"").Append(projection).Append("\"]");
            for (int i = 0; i < parameters.Length; i += 2)
            {
                wkt.Append(",PARAMETER[\"").Append(parameters[i]).Append("\",")
                    .Append(_Format(Convert.ToDouble(parameters[i + 1], CultureInfo.InvariantCulture))).Append(']');
            }
            wkt.Append(",UNIT[\"metre\",1]]");
            return wkt.ToString();
        }

        private static double _Get(Dictionary<string, string> p, string key, double defaultValue)
        {
            string value;
            return p.TryGetValue(key, out value) ? _Parse(value) : defaultValue;
        }

        private static double _Parse(string value)
        {
            double result;
            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            {
                throw new Proj4NetException("Неверное число " + value);
            }
            return result;
        }

        private static string _Format(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        private static string _Escape(string name)
        {
            return (name ?? string.Empty).Replace("\"", "'");
        }
    }
}
