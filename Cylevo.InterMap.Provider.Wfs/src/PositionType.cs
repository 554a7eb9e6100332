/*
 * Stores a position as a list of doubles, which XmlSerializer reads and writes as one
 * space-separated text node through XMLContent. GmlConverter.FloatFormat is used in both
 * directions.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Cylevo.InterMap.Provider.Wfs
{
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.opengis.net/ows")]
    public class PositionType : List<double> {

        public PositionType() { }

        public PositionType(string source) : this()
        {
            Parse(source);
        }

        public void Parse(string source)
        {
            // The list is cleared first, so a null or empty string leaves an empty position rather
            // than keeping the old values.
            Clear();

            if (string.IsNullOrEmpty(source))
                return;

            // The text is split on single spaces, so each item must parse as a double. This
            // includes any empty item left by doubled spaces; an item that does not parse makes
            // double.Parse throw FormatException.
            var parts = source.Split(' ');
            Capacity = parts.Length;
            foreach (var item in parts)
                Add(double.Parse(item, GmlConverter.FloatFormat));
        }

        public override string ToString()
        {
            return string.Join(" ", ConvertAll(d => d.ToString(GmlConverter.FloatFormat)));
        }

        [XmlText()]
        public string XMLContent
        {
            get
            {
                return ToString();
            }
            set
            {
                Parse(value);
            }
        }
    }
}
