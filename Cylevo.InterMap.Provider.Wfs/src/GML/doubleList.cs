using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Cylevo.InterMap.Provider.Wfs.GML {
    [XmlType(Namespace = "http://www.opengis.net/gml"), Serializable]
    public class doubleList : List<double> {

        public doubleList() { }

        public doubleList(string source) : this() {
            Parse(source);
        }

        public override string ToString() {
            return string.Join(" ", ConvertAll(item => item.ToString(GmlConverter.FloatFormat)));
        }

        /// <summary>
        /// Items are separated by spaces (repeated and trailing spaces are skipped) and parse with
        /// GmlConverter.FloatFormat. A null or empty source leaves the list empty.
        /// </summary>
        public void Parse(string source) {
            Clear();
            if (String.IsNullOrEmpty(source))
                return;
            var splitOut = source.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            Capacity = splitOut.Length;
            foreach (var splitItem in splitOut)
                Add(Double.Parse(splitItem, GmlConverter.FloatFormat));
        }

        /// <summary>
        /// The list is written as the element text, for example "1.5 2 3".
        /// </summary>
        [XmlText]
        public string XMLContent {
            get => ToString();
            set => Parse(value);
        }

    }

    /// <summary>
    /// A posList element: the coordinate text and the srsDimension attribute, the number of values
    /// in each position.
    /// </summary>
    [XmlType(Namespace = "http://www.opengis.net/gml"), Serializable]
    public class DirectPositionListType {
        [XmlAttribute("srsDimension", DataType = "positiveInteger")]
        public string srsDimension { get; set; }

        [XmlText]
        public string Value { get; set; }
    }
}
