/*
 * Geohash encoder. It halves the longitude and latitude ranges in turn, records one bit per
 * halving, and emits one Base32 character per five bits. TimeZoneLookup calls it with precision 5
 * to get its search key.
 */
namespace Cylevo.CS3.Model.Common.GeoTimeZone
{
    static class Geohash
    {
        const string Base32 = "0123456789bcdefghjkmnpqrstuvwxyz";
        /// <summary>
        /// Bit weights within one 5-bit character, most significant first.
        /// </summary>
        static readonly int[] Bits = { 16, 8, 4, 2, 1 };

        public static string Encode(double latitude, double longitude, int precision = 12)
        {
            var isEven = true;

            var bit = 0;
            var ch = 0;
            var geohashLength = 0;

            var geohash = new char[precision];

            double[] lat = { -90.0, 90.0 };
            double[] lon = { -180.0, 180.0 };

            if (precision < 1 || precision > 20)
                precision = 12;

            // Even steps bisect longitude and odd steps bisect latitude, starting with longitude.
            // For 37.6, 55.7 the first five steps give bits 16 (lon > 0), 8 (lat > 0), 0 (lon <
            // 90), 2 (lat > 45) and 0 (lon < 45), so ch = 26 and the first character is 'u'.
            while (geohashLength < precision)
            {
                //  --- LOOP ACTIONS ---
                if (isEven)
                {
                    var mid = (lon[0] + lon[1]) / 2;

                    if (longitude > mid)
                    {
                        ch |= Bits[bit];
                        lon[0] = mid;
                    }
                    else
                    {
                        lon[1] = mid;
                    }
                }
                else
                {
                    var mid = (lat[0] + lat[1]) / 2;

                    if (latitude > mid)
                    {
                        ch |= Bits[bit];
                        lat[0] = mid;
                    }
                    else
                    {
                        lat[1] = mid;
                    }
                }


                //--- PROCESS/UPDATE DATA ---
                isEven = !isEven;

                // After the fifth bit, ch indexes Base32, and both the bit position and ch restart
                // for the next character.
                if (bit < 4)
                {
                    bit++;
                }
                else
                {
                    geohash[geohashLength] = Base32[ch];
                    geohashLength++;
                    bit = 0;
                    ch = 0;
                }
            }

            return new string(geohash);
        }
    }
}
