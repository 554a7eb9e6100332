/*
 * Sends LibTiff errors and warnings to System.Diagnostics.Trace. Errors are always traced, while
 * two kinds of warning are dropped: notices that directory tags are unsorted, and unknown-field
 * notices whose tag number is in the known set.
 */
using System;
using System.Collections.Generic;
using BitMiracle.LibTiff.Classic;

namespace Cylevo.InterMap.GeoTiff
{
    internal class GeoTiffErrorHandler : TiffErrorHandler
    {
        public override void ErrorHandler(Tiff tif, string method, string format, params object[] args)
        {
            System.Diagnostics.Trace.TraceError(format, args);
        }

        public override void WarningHandler(Tiff tif, string method, string format, params object[] args)
        {
            if (format.Contains("invalid TIFF directory; tags are not sorted in ascending order"))
            {
                return;
            }
            // args[1] fills the {1} placeholder and is compared as a string against the known tag
            // numbers.
            if (format.Contains("unknown field with tag {1}") && _KnownTags.Contains(args[1].ToString()))
            {
                return;
            }
            System.Diagnostics.Trace.TraceWarning(format, args);
        }

        /// <summary>
        /// Tag numbers, as decimal strings, whose unknown-field warnings are silenced.
        /// </summary>
        private static HashSet<string> _KnownTags = new HashSet<string>(new[] { "33550", "33922", "34735", "34736", "34737", "42113" });
    }
}
