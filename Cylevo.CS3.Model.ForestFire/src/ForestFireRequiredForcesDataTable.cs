/*
 * Turns an embedded tab-separated table into lists of staffing rows for each hazard class, then
 * looks rows up by hazard class, wind speed and fire area. The static _Table stays null until the
 * first GetValues call, which runs defautInit; after that, calls read the same lists. Within the
 * wind-speed band that contains windSpeed, GetValues picks the row at or below the area and the
 * row at or above it, and returns both as a two-element array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Cylevo.CS3.Model.Common.Weather;
using Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Model.ForestFire
{
    public static class ForestFireRequiredForcesDataTable
    {
        /// <summary>
        /// Keyed by hazard class. FirstClass, SecondClass and ThirdClass all point to one list
        /// instance, so a change made through one key is seen through all three.
        /// </summary>
        private static Dictionary<FireHazardClass, List<ForestFireRequiredForcesTableValue>> _Table;
        private static void defautInit()
        {
            _Table = new Dictionary<FireHazardClass, List<ForestFireRequiredForcesTableValue>>();

            string[] rows = data.Split('\n');
            List<Range> speedLists = new List<Range>();
            // Each row's nine cells are read as three wind-speed bands of three columns each, with
            // bounds 0–7, 7–13 and 13–18. The flags passed to Range, used through Range.Contains,
            // decide whether a boundary speed such as 7 falls in the lower or the upper band.
            speedLists.Add(new Range(0, 7, true, false));
            speedLists.Add(new Range(7, 13, true, false));
            speedLists.Add(new Range(13, 18, true, false));
            // Keys 1 to 3 are a cell's column position inside its band, not the band itself; each
            // list collects that position across every band and row.
            Dictionary<int, List<ForestFireRequiredForcesTableValue>> dataSets = new Dictionary<int, List<ForestFireRequiredForcesTableValue>>()
            {
                    {1,new List<ForestFireRequiredForcesTableValue>()},
                    {2,new List<ForestFireRequiredForcesTableValue>()},
                    {3,new List<ForestFireRequiredForcesTableValue>()}
            };
            foreach (var row in rows)
            {
                string[] cols = row.Split('\t');
                int area = int.Parse(cols[0]);
                int startIndex = 0;
                for (int j = 0; j < speedLists.Count; j++)
                {
                    startIndex = j * 3;
                    // For band j the cells are cols[3j+1] to cols[3j+3], and i - startIndex maps
                    // them to keys 1 to 3; for j = 1 the cells are cols 4, 5 and 6.
                    for (int i = startIndex + 1; i <= startIndex + 3; i++)
                    {
                            // A cell such as "16(2)" splits into "16" and "2)", giving 16 people
                            // and 2 machines. A cell without '(' throws IndexOutOfRangeException,
                            // and a non-numeric part throws FormatException.
                            string[] dataStrings = cols[i].Split('(');
                        ForestFireRequiredForcesTableValue data = new ForestFireRequiredForcesTableValue()
                        {
                            Area = area,
                            Speed = speedLists[j],
                            PeopleQuantity = int.Parse(dataStrings[0]),
                            MachinesQuantity = int.Parse(dataStrings[1].TrimEnd(')')),

                        };
                        dataSets[i - startIndex].Add(data);
                    }
                    startIndex = j * 3;
                }
            }

            // Classes 1 to 3 use column position 1, class 4 uses position 2 and class 5 uses
            // position 3.
            _Table.Add(FireHazardClass.FirstClass, dataSets[1]);
            _Table.Add(FireHazardClass.SecondClass, dataSets[1]);
            _Table.Add(FireHazardClass.ThirdClass, dataSets[1]);
            _Table.Add(FireHazardClass.FourthClass, dataSets[2]);
            _Table.Add(FireHazardClass.FifthClass, dataSets[3]);
        
        }

        /// <summary>
        /// A hazard class other than the five added in defautInit throws KeyNotFoundException at
        /// the dictionary lookup.
        /// </summary>
        public static ForestFireRequiredForcesTableValue[] GetValues(FireHazardClass fireHazardClass, double windSpeed, double area)
        {
            if (_Table == null)
            {
                defautInit();
            }
            var dataSet = _Table[fireHazardClass];
            // Finds the largest tabulated area not above area in the matching band. With area 20,
            // wind 10 and FourthClass, this is the area-10 row: 16 people and 2 machines. Below
            // the smallest area, the fallback row has zero quantities, Area 0 and a null Speed.
            var topValue = dataSet.Where(r => area >= r.Area && r.Speed.Contains(windSpeed)).OrderByDescending(r => r.Area).FirstOrDefault();
            if (topValue == null)
            {
                topValue = new ForestFireRequiredForcesTableValue();
                
            }
            // Finds the smallest tabulated area not below area; for the same input this is the
            // area-50 row, 24 people and 2 machines. An exact match such as area 10 returns the
            // same row twice. Above the largest area, or when no band contains windSpeed, this
            // fallback carries double.MaxValue quantities.
            var botValue = dataSet.Where(r => area <= r.Area && r.Speed.Contains(windSpeed)).OrderBy(r => r.Area).FirstOrDefault();
            if (botValue == null)
            {
                botValue = new ForestFireRequiredForcesTableValue();
                botValue.MachinesQuantity = double.MaxValue;
                botValue.PeopleQuantity = double.MaxValue;
            }
            return new List<ForestFireRequiredForcesTableValue>(){topValue,botValue}.ToArray();
        }
        /// <summary>
        /// Rows are separated by '\n' with no trailing newline, because an empty final row would
        /// fail int.Parse. Each row is an area followed by nine people(machines) cells.
        /// </summary>
        private static string data =
            "1\t6(0)\t10(0)\t20(0)\t10(0)\t20(0)\t10(1)\t8(1)\t12(1)\t24(1)\n" +
            "3\t8(0)\t16(0)\t10(1)\t16(0)\t10(1)\t16(1)\t10(1)\t16(1)\t32(1)\n" +
            "5\t12(0)\t20(0)\t16(1)\t8(1)\t12(1)\t24(1)\t12(1)\t24(1)\t48(2)\n" +
            "10\t16(0)\t10(1)\t30(2)\t10(1)\t16(2)\t32(2)\t16(1)\t32(2)\t64(2)\n" +
            "50\t12(1)\t20(2)\t40(2)\t16(2)\t24(2)\t42(2)\t36(2)\t80(2)\t150(3)\n" +
            "100\t16(2)\t32(2)\t50(3)\t25(2)\t36(2)\t80(2)\t50(2)\t100(3)\t200(3)\n" +
            "300\t24(2)\t40(2)\t80(3)\t40(3)\t80(4)\t120(4)\t80(6)\t160(6)\t300(6)\n" +
            "500\t48(2)\t80(2)\t120(3)\t60(3)\t120(4)\t240(4)\t120(6)\t240(6)\t500(6)";
    }
    /// <summary>
    /// One table cell: its area threshold, its wind-speed band and two quantities. The quantities
    /// are doubles so GetValues can use double.MaxValue as a marker.
    /// </summary>
    public class ForestFireRequiredForcesTableValue
    {
        public int Area { get; set; }

        public Range Speed { get; set; }

        public double MachinesQuantity { get; set; }

        public double PeopleQuantity { get; set; }
    }
}
