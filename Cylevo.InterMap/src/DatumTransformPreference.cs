/*
 * Records which transformation code to use between a source datum code and a target datum code,
 * and extends the base binary layout with those three codes. ToWriter and FromReader must stay in
 * step: the base fields come first, then the source, target and transform codes as 32-bit integers
 * in that order.
 */
using System.IO;

namespace Cylevo.InterMap
{
    public class DatumTransformPreference : SpatialObject
    {
        /// <summary>
        /// FromReader fills these backing fields directly, bypassing the internal setters.
        /// </summary>
        int _SourceDatumCode;
        int _DestDatumCode;
        int _DatumTransformCode;

        /// <summary>
        /// Код рекомендуемого трансформационного алгоритма
        /// </summary>
        public int DatumTransformCode 
        { 
            get { return _DatumTransformCode; }
            set { _DatumTransformCode = value; }
        }

        /// <summary>
        /// Код датума, от которого следует выполнять трансформацию
        /// </summary>
        public int SourceDatumCode 
        { 
            get { return _SourceDatumCode; }
            internal set
            {
                _SourceDatumCode = value;
            }
        }
        /// <summary>
        /// Код датума, к которому следует выполнять трансформацию
        /// </summary>
        public int DestDatumCode 
        { 
            get { return _DestDatumCode; }
            internal set
            {
                _DestDatumCode = value;
            }
        }

        public DatumTransformPreference() { }

        /// <summary>
        /// Goes through the code-only base constructor, so Name becomes "EPSG:&lt;code&gt;", with
        /// that code and EPSG authority.
        /// </summary>
        public DatumTransformPreference(
            int code, int sourceDatumCode, int destDatumCode, int datumTransformCode) 
            : base(code, CoordinateSystemAuthority.EPSG)
        {
            _SourceDatumCode = sourceDatumCode;
            _DestDatumCode = destDatumCode;
            _DatumTransformCode = datumTransformCode;
        }

        /// <summary>
        /// The initializer can use the internal setters of SourceDatumCode and DestDatumCode
        /// because it runs inside the same assembly. Code and Authority are reachable through the
        /// base's protected setters.
        /// </summary>
        public override object Clone()
        {
            return new DatumTransformPreference()
            {
                Code = Code,
                Authority = Authority,
                SourceDatumCode = SourceDatumCode,
                DestDatumCode = DestDatumCode,
                DatumTransformCode = DatumTransformCode
            };
        }

        /// <summary>
        /// Authority is not in the stream, so an object restored by FromReader keeps whatever
        /// authority it already had; for one made with the parameterless constructor that is
        /// Custom. Convert.ToInt32 on an int returns it unchanged.
        /// </summary>
        public override void ToWriter(BinaryWriter writer)
        {
            base.ToWriter(writer);
            writer.Write(System.Convert.ToInt32(_SourceDatumCode));
            writer.Write(System.Convert.ToInt32(_DestDatumCode));
            writer.Write(System.Convert.ToInt32(_DatumTransformCode));
        }

        /// <summary>
        /// Must mirror ToWriter field for field. Reading a stream written by a different
        /// SpatialObject type would shift these three integers.
        /// </summary>
        public override void FromReader(BinaryReader reader)
        {
            base.FromReader(reader);
            _SourceDatumCode = reader.ReadInt32();
            _DestDatumCode = reader.ReadInt32();
            _DatumTransformCode = reader.ReadInt32();
        }
    }
}
