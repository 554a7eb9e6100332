/*
 * Finds the .prj file beside a shapefile and turns its WKT text into a SpatialObject.
 * FromShapeFile builds the sibling path, and the SpatialObject property rereads and reparses the
 * file on every access. Geographic text is matched first by a top-level AUTHORITY code, then by
 * its name. Projected text is matched by name, with Web Mercator and northern WGS 84 UTM zones
 * mapped straight to codes. Unmatched names give null, and text starting with neither keyword
 * throws.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;

namespace Cylevo.InterMap
{
    public class ShapeProjectionFile
    {
        public static ShapeProjectionFile FromShapeFile(string shapeFileName)
        {
            // Only the shapefile's existence is checked; a missing .prj surfaces later as a null
            // SpatialObject.
            if (!System.IO.File.Exists(shapeFileName))
                return null;
            string dir = Path.GetDirectoryName(shapeFileName);
            string filename = Path.GetFileNameWithoutExtension(shapeFileName);
            string ext = ".prj";
            // Keeps the directory and base name and swaps the extension, so C:\data\roads.shp
            // gives C:\data\roads.prj, joined with a fixed backslash.
            string shapeProjectionFileName = string.Format("{0}\\{1}{2}",
                dir,
                filename,
                ext);
            return new ShapeProjectionFile(shapeProjectionFileName);
        }
        public string FileName
        {
            get
            {
                return fileName;
            }
        }
        public bool FileExists
        {
            get
            {
                return File.Exists(fileName);
            }
        }
        public SpatialObject SpatialObject
        {
            get
            {
                return GetSpatialObject();
            }
        }
        string fileName = string.Empty;
        private ShapeProjectionFile() { }
        public ShapeProjectionFile(string shapeProjectionFileName)
        {
            fileName = shapeProjectionFileName;
        }
        SpatialObject GetSpatialObject()
        {
            if (!FileExists) return null;
            SpatialObject spatialObject;
            string prj = File.ReadAllText(fileName);
            // An exact prefix test, so text with anything before the keyword falls through to the
            // throw.
            if (prj.StartsWith("PROJCS"))
            {
                spatialObject = _ParseProjectedCS(prj);
            }
            else if (prj.StartsWith("GEOGCS"))
            {
                spatialObject = _ParseGeodeticsSC(prj);
            }
            else
            {
                throw new Exception();
            }
            return spatialObject;
        }
        private SpatialObject _ParseGeodeticsSC(string prj)
        {
            CoordinateSystem coordinateSystem = null;
            string pattern = @"AUTHORITY";
            Regex regex = new Regex(pattern);
            foreach (Match match in regex.Matches(prj))
            {
                int startBracketIndex = match.Index;
                string prefix = prj.Substring(0, startBracketIndex);
                // Each Split yields one more piece than separators, so this holds when the text
                // before AUTHORITY has exactly one more '[' than ']', meaning the tag sits
                // directly inside the outer node and not inside DATUM or another nested node.
                if (prefix.Split(new char[] { '[' }).Length == prefix.Split(new char[] { ']' }).Length + 1)
                {
                    // Takes from after the word AUTHORITY through its closing bracket, e.g.
                    // ["EPSG","4326"]; the next line keeps the second comma field without quotes,
                    // giving 4326. With several top-level tags the last one wins.
                    string AUTHORITY = prj.Substring(startBracketIndex + pattern.Length, prj.IndexOf(']', startBracketIndex) - pattern.Length - startBracketIndex + 1);
                    // int.Parse throws when the code field is not numeric.
                    int code = int.Parse(AUTHORITY.TrimStart(new char[] { '[' }).TrimEnd(new char[] { ']' }).Split(new char[] { ',' })[1].Trim().Trim(new char[] { '\"' }));
                    coordinateSystem = CoordinateSystem.FromCode(code);
                }
            }
            if (coordinateSystem == null)
            {
                // The name group accepts only word characters, so "GCS_WGS_1984" matches but a
                // quoted name containing spaces does not.
                var match = Regex.Match(prj, @"GEOGCS\w*\[\w*\""(?<csName>\w*)\""");
                if (match.Success)
                {
                    // Underscores become spaces, so "GCS_WGS_1984" turns into "GCS WGS 1984",
                    // which returns code 4326 below.
                    var csName = match.Groups["csName"].Value.Replace('_', ' ');
                    if (csName == "WGS 84" ||
                        csName == "GCS WGS 84" ||
                        csName == "WGS 1984" ||
                        csName == "GCS WGS 1984")
                    {
                        return CoordinateSystem.FromCode(4326);
                    }
                    coordinateSystem = CoordinateSystem.EPSG.Values.FirstOrDefault(coordSys => coordSys.Name == csName);
                    if (coordinateSystem == null)
                    {
                        // A second lookup without the prefix: "GCS_Some_Name" is tried as "GCS
                        // Some Name", then as "Some Name".
                        if (csName.StartsWith("GCS "))
                            csName = csName.Remove(0, 4).Trim();
                        coordinateSystem = CoordinateSystem.EPSG.Values.FirstOrDefault(coordSys => coordSys.Name == csName);
                    }
                }
            }
            return coordinateSystem;
        }
        private SpatialObject _ParseProjectedCS(string prj)
        {
            // Same word-character-only name capture as in the geographic parser.
            var match = Regex.Match(prj, @"PROJCS\w*\[\w*\""(?<csName>\w*)\""");
            if (match.Success)
            {
                var csName = match.Groups["csName"].Value.Replace('_', ' ');
                if (csName == @"WGS 1984 Web Mercator Auxiliary Sphere")
                {
                    return CoordinateSystem.FromCode(3857);
                }
                // "WGS_1984_UTM_Zone_33N" lowercases to "wgs 1984 utm zone 33n", zone 33, code
                // 32633; names ending in s do not match and go to the name lookup.
                if (Regex.IsMatch(
                    csName.ToLower(),
                    @"wgs\s(1984|84)\sutm\szone\s(?<Zone>\d+)n"))
                {
                    var match2 = Regex.Match(csName.ToLower(), @"wgs\s(1984|84)\sutm\szone\s(?<Zone>\d+)n");
                    var zone = int.Parse(match2.Groups["Zone"].Value);
                    // Zones outside 1 to 60, such as 61, return null without a name lookup.
                    if (zone >= 1 && zone <= 60)
                    {
                        return CoordinateSystem.FromCode(32600 + zone);
                    }
                    return null;
                }
                // Exact, case-sensitive match against the EPSG names; null when none matches.
                return CoordinateSystem.EPSG.Values.FirstOrDefault(coordSys => coordSys.Name == csName);
            }
            return null;
        }
    }
}
