/*
 * Carries one datum transformation: a source and a target datum, a transform type, ten numeric
 * parameters and the string parameter ND. Clone deep-copies the datums.
 */
using System;

namespace Cylevo.InterMap
{
    public class DatumTransformParameters : SpatialObject
    {
        /// <summary>
        /// Sets every numeric parameter to 0.0 and ND to an empty string. The base defaults supply
        /// Code -1 and Custom authority, so an object built with an initializer starts from a known
        /// state.
        /// </summary>
        public DatumTransformParameters()
        {
            DX = 0.0;
            DY = 0.0;
            DZ = 0.0;
            RX = 0.0;
            RY = 0.0;
            RZ = 0.0;
            RS = 0.0;
            ND = String.Empty;
            XCR = 0.0;
            YCR = 0.0;
            ZCR = 0.0;
        }

        /// <summary>
        /// Goes through the name-only base constructor and then overwrites Code. Authority
        /// therefore stays Custom even when a catalogue code is passed, and the code gets no range
        /// check.
        /// </summary>
        public DatumTransformParameters(
            int code, string name, string description, Datum sourceDatum, Datum destDatum, 
            DatumTransformType transformType, 
            double dx, double dy, double dz, 
            double rx, double ry, double rz, double rs, 
            string nd,
            double xcr, double ycr, double zcr) : base(name)
        {
            Code = code;
            Description = description;
            SourceDatum = sourceDatum;
            DestDatum = destDatum;
            TransformType = transformType;
            DX = dx;
            DY = dy;
            DZ = dz;
            RX = rx;
            RY = ry;
            RZ = rz;
            RS = rs;
            ND = nd;
            XCR = xcr;
            YCR = ycr;
            ZCR = zcr;
        }

        public Datum SourceDatum { get; set; }
        public Datum DestDatum { get; set; }

        public DatumTransformType TransformType { get; set; }

        public double DX { get; set; }
        public double DY { get; set; }
        public double DZ { get; set; }
        public double RX { get; set; }
        public double RY { get; set; }
        public double RZ { get; set; }
        public double RS { get; set; }
        public string ND { get; set; }
        public double XCR { get; set; }
        public double YCR { get; set; }
        public double ZCR { get; set; }

        /// <summary>
        /// Both datums are cloned, so neither may be null. The doubles and the transform type are
        /// copied as values, and the ND string reference is shared, which is harmless because
        /// strings are immutable.
        /// </summary>
        public override object Clone()
        {
            return new DatumTransformParameters()
            {
                Name = Name,
                Code = Code,
                Authority = Authority,

                SourceDatum = SourceDatum.Clone() as Datum,
                DestDatum = DestDatum.Clone() as Datum,

                DX = DX,
                DY = DY,
                DZ = DZ,
                ND = ND,
                RS = RS,
                RX = RX,
                RY = RY,
                RZ = RZ,
                XCR = XCR,
                YCR = YCR,
                ZCR = ZCR,

                TransformType = TransformType
            };
        }
    }
}
