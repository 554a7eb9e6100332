/*
 * Resolves a time zone name and UTC offset for a coordinate pair. GetTimeZone encodes the point as
 * a 5-character geohash, and SeekTimeZoneFile binary-searches TimezoneFileReader's lines for that
 * prefix. GetTzDataLineNumbers collects the neighbouring lines with the same prefix and parses
 * their trailing numbers, and GetTzsFromData maps those to zone names in the embedded
 * GeoTimeZone.TZL.dat list. GetOffset gives fixed offsets only to a table of Russian zone names.
 * Without a match, the offset is estimated from longitude and named as an Etc/GMT zone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Diagnostics;

namespace Cylevo.CS3.Model.Common.GeoTimeZone
{
    /// <summary>
    /// Result is the chosen zone name and AlternativeResults holds the other matches. Offset is
    /// null when the name is outside GetOffset's table. The constructor starts AlternativeResults
    /// empty.
    /// </summary>
    public class TimeZoneResult
    {
        public TimeZoneResult()
        {
            AlternativeResults = new List<string>();
        }

        public string Result { get; set; }
        public List<string> AlternativeResults { get; set; }
        public TimeSpan? Offset { get; set; }
    }
    public static class TimeZoneLookup
    {
        private const string TIMEZONE_NAME_FILE = "GeoTimeZone.TZL.dat"; 
        /// <summary>
        /// Loaded once, on first access from GetTzsFromData, by LoadLookupData; later lookups reuse
        /// the same list.
        /// </summary>
        static readonly Lazy<IList<string>> LookupData =
            new Lazy<IList<string>>(LoadLookupData);

        public static TimeZoneResult GetTimeZone(double latitude, double longitude)
        {
            var query = GetTzDataLineNumbers(Geohash.Encode(latitude, longitude, 5));
            var fromData = GetTzsFromData(query).ToList();
            if (fromData.Count == 1)
                return new TimeZoneResult
                {
                    Result = fromData[0],
                    Offset = GetOffset(fromData[0])
                };
            // Matches arrive sorted by line number, so Result is the lowest-numbered zone and the
            // rest become alternatives.
            if (fromData.Count > 1)
            {
                var result = new TimeZoneResult
                {
                    Result = fromData[0],
                    Offset = GetOffset(fromData[0]),
                    AlternativeResults = fromData.Skip(1).ToList()
                };
                return result;
            }
            // No prefix matched: fall back to longitude bands, e.g. 37.6 gives 3, named Etc/GMT-3
            // with Offset +3 h. This path always sets Offset.
            var calculatedOffsetFromLongitude = CalculateOffsetHoursFromLongitude(longitude);
            var name = GetTimeZoneId(calculatedOffsetFromLongitude);

            return new TimeZoneResult
            {
                Result = name,
                Offset = TimeSpan.FromHours(calculatedOffsetFromLongitude)
            };
        }

 

        public static DateTime GetLocalDateTime(this DateTimeOffset dateTime, double latitude, double longitude)
        {
            var data = GetTimeZone(latitude, longitude);
            // Offset is null only when a matched name is missing from GetOffset; the clock time is
            // then returned unshifted.
            if (!data.Offset.HasValue)
            {
                Trace.TraceWarning("Координаты: '{0}, {1}' попали в зону {2}. Она не относится к России.",
                    latitude, longitude, data.Result);
                return dateTime.DateTime;
            }
            // Shift by the zone offset minus the value's own offset, e.g. 12:00 at +00:00 in a +3
            // h zone gives 15:00; the result comes from DateTimeOffset.DateTime, so its Kind is
            // Unspecified.
            var diff = data.Offset.Value - dateTime.Offset;
            return dateTime.DateTime.Add(diff);
        }

        private static IEnumerable<int> GetTzDataLineNumbers(string geohash)
        {
            var curr = SeekTimeZoneFile(geohash);
            // 0 is SeekTimeZoneFile's not-found value, because lines are numbered from 1.
            if (curr == 0)
                return new List<int>();
            var first = curr;
            var last = curr;
            var hash = TimezoneFileReader.GetLine(curr).Substring(0, 5);

            // Lines sharing a prefix are contiguous, so the range widens up and down from the hit
            // until the first five characters change.
            while (true)
            {
                var t = TimezoneFileReader.GetLine(first - 1).Substring(0, 5);

                if (hash != t)
                    break;
                first--;
            }
            while (true)
            {
                var t = TimezoneFileReader.GetLine(last + 1).Substring(0, 5);

                if (hash != t)
                    break;
                last++;
            }
            var result = new List<int>();
            for (var i = first; i <= last; i++)
            {
                var num = int.Parse(TimezoneFileReader.GetLine(i).Substring(5));// Gets the line number from bytes 5+
                result.Add(num);
            }
            return result;
        }

        private static long SeekTimeZoneFile(string hash)
        {
            long first = 1;
            long last = TimezoneFileReader.Count;

            var restart = false;

            while (true)
            {
                var curr = (last - first) / 2 + first;
                var data = TimezoneFileReader.GetLine(curr);

                for (var i = 0; i < hash.Length; i++)
                {
                    if (data[i] == '-')
                        return curr;

                    // Line sorts after hash: move last down to curr, or onto first when curr is
                    // already last, so the range can close.
                    if (data[i] > hash[i])
                    {
                        last = curr == last ? first : curr;
                        break;
                    }

                    // Line sorts before hash: move first up to curr, or onto last when curr is
                    // already first.
                    if (data[i] < hash[i])
                    {
                        first = curr == first ? last : curr;
                        break;
                    }

                    if (i == 4) // Last digit
                        return curr;

                    if (first == curr) // Avoid infinintely looping as first continues to approach last
                    {
                        first = last; // Move first until first == last. This allows us just to check the current line after first == last
                        break;
                    }
                }

                // When first meets last, one more pass probes that single line (restart); meeting
                // a second time ends the search with 0.
                if (first == last)
                {
                    if (restart)
                        break;
                    restart = true;
                }
            }
            return 0;
        }

        /// <summary>
        /// Reads the resource named after the assembly plus ".GeoTimeZone.TZL.dat" line by line,
        /// keeping line order so positions match the numbers in the index lines; a missing resource
        /// throws InvalidOperationException.
        /// </summary>
        static IList<string> LoadLookupData()
        {
            var asm = typeof(TimeZoneLookup).Assembly;
            string assemblyName = asm.GetName().Name;
            assemblyName += "." + TIMEZONE_NAME_FILE;
            using (var stream = asm.GetManifestResourceStream(assemblyName))
            {
                if (stream == null)
                    throw new InvalidOperationException();

                using (var reader = new StreamReader(stream))
                {
                    var result = new List<string>();

                    while (true)
                    {
                        var line = reader.ReadLine();
                        if (line == null)
                            break;
                        result.Add(line);
                    }

                    return result;
                }
            }
        }

        static IEnumerable<string> GetTzsFromData(IEnumerable<int> lineNumbers)
        {
            // The numbers are 1-based positions in the resource, hence x - 1. The query is
            // deferred and runs when GetTimeZone calls ToList.
            var lookupData = LookupData.Value;
            var result = lineNumbers
                .OrderBy(x => x)
                .Select(x => lookupData[x - 1]);
            return result;
        }

        /// <summary>
        /// Splits |longitude| into 15° bands: up to 7.5° gives 0, and each started 15° beyond that
        /// adds an hour. For 37.6, v = 30.1 and 30.1/15 = 2.007; the remainder is above 0, so this
        /// becomes 3.007 and floors to 3. Exactly 22.5 gives v = 15 with no remainder, so 1. The
        /// sign follows longitude, so -100 gives -7.
        /// </summary>
        static int CalculateOffsetHoursFromLongitude(double longitude)
        {
            var sign = longitude < 0 ? -1 : 1;
            var v  = Math.Sqrt(Math.Pow(longitude, 2));
            if (v <= 7.5)
                return 0;
            v -= 7.5;

            var deg = v / 15;
            if (v % 15 > 0)
                deg++;
            return sign * (int)Math.Floor(deg);
        }

        /// <summary>
        /// Etc/GMT names carry the inverted sign, so +3 becomes Etc/GMT-3 and -7 becomes Etc/GMT+7;
        /// zero maps to UTC.
        /// </summary>
        static string GetTimeZoneId(int offsetHours)
        {
            if (offsetHours == 0)
                return "UTC";
            var result = "Etc/GMT";

            result += (double)offsetHours >= 0 ? "-" : "+";
            result += Math.Abs(offsetHours).ToString();
            return result;
        }
        /// <summary>
        /// Fixed offsets for the listed names only; any other name yields null, which
        /// GetLocalDateTime reports as a zone outside Russia.
        /// </summary>
        static TimeSpan? GetOffset(string name)
        {
            switch (name)
            {
                case "Asia/Anadyr":
                case "Asia/Kamchatka":
                    return TimeSpan.FromHours(+12);
                case "Asia/Magadan":
                case "Asia/Sakhalin":
                case "Asia/Srednekolymsk":
                    return TimeSpan.FromHours(+11);
                case "Asia/Ust-Nera":
                case "Asia/Vladivostok":
                    return TimeSpan.FromHours(+10);
                case "Asia/Chita":
                case "Asia/Khandyga":
                case "Asia/Yakutsk":
                    return TimeSpan.FromHours(+9);
                case "Asia/Barnaul":
                case "Asia/Krasnoyarsk":
                case "Asia/Novokuznetsk":
                case "Asia/Novosibirsk":
                case "Asia/Tomsk":
                    return TimeSpan.FromHours(+7);
                case "Asia/Irkutsk":
                    return TimeSpan.FromHours(+8);
                case "Asia/Omsk":
                    return TimeSpan.FromHours(+6);
                case "Asia/Yekaterinburg":
                    return TimeSpan.FromHours(+5);
                case "Europe/Astrakhan":
                case "Europe/Samara":
                case "Europe/Saratov":
                case "Europe/Ulyanovsk":
                    return TimeSpan.FromHours(+4);
                case "Europe/Kaliningrad":
                    return TimeSpan.FromHours(+2);
                case "Europe/Kirov":
                case "Europe/Moscow":
                case "Europe/Volgograd":
                case "Europe/Lordebex":
                    return TimeSpan.FromHours(+3);
                default:
                    return null;
            }

        }
    }
}
