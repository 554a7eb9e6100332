/*
 * Maps a string equal to "ж" in any case to 1. Every other input, including null and non-string
 * values, maps to 2, and resultType is ignored.
 */
using System;

namespace Cylevo.CS3.Configurations.ValueConverters
{
    public class LordebexDataBuildingConverter:ValueConverter
    {
        public override object Convert(object from, Type resultType)
        {
            var value=from as string;
            if (value!=null)
            {
                if (value.ToLower()=="ж")
                {
                    return 1;
                }
                return 2;
            }

            return 2;
        }
    }
}
