/*
 * Persists datum transformation parameter sets as binary records and finds the sets that touch a
 * given datum. Each record holds the code, name and description, followed by the source and
 * destination datum codes and the transform type as one byte. It then holds three translations,
 * three rotations, a scale value, ND as a string, and the doubles XCR, YCR and ZCR. Reading looks
 * up both datum codes in ProjectEngine.Datums, so datums must be loaded first.
 */
using System.Collections;
using System.IO;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Определяет коллекцию методов преобразования между датумами.
    /// </summary>
    public class ParametersDictionary : DictionaryBase
    {
        #region Конструкторы

        internal ParametersDictionary(string fileName) : base(fileName) { }

        internal ParametersDictionary(Stream stream) : base(stream) { }

        #endregion

        #region Реализация абстрактных методов

        protected override byte[] Serialize(SpatialObject value)
        {
            DatumTransformParameters sourceTransformPrm = (DatumTransformParameters)value;
            MemoryStream outStream = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(outStream);

            bw.Write(sourceTransformPrm.Code);
            bw.Write(sourceTransformPrm.Name);
            bw.Write(sourceTransformPrm.Description);

            bw.Write(sourceTransformPrm.SourceDatum.Code);
            bw.Write(sourceTransformPrm.DestDatum.Code);

            // The type is stored as a single byte, so TransformType values must fit in 0 to 255 to
            // survive the round trip.
            bw.Write((byte)sourceTransformPrm.TransformType);

            bw.Write(sourceTransformPrm.DX);
            bw.Write(sourceTransformPrm.DY);
            bw.Write(sourceTransformPrm.DZ);

            bw.Write(sourceTransformPrm.RX);
            bw.Write(sourceTransformPrm.RY);
            bw.Write(sourceTransformPrm.RZ);

            bw.Write(sourceTransformPrm.RS);
            // Deserialize reads this field with ReadString, so ND must be written as a string
            // here.
            bw.Write(sourceTransformPrm.ND);

            bw.Write(sourceTransformPrm.XCR);
            bw.Write(sourceTransformPrm.YCR);
            bw.Write(sourceTransformPrm.ZCR);

            byte[] outBytes = outStream.ToArray();
            bw.Close();
            return outBytes;
        }

        protected override SpatialObject Deserialize(byte[] value)
        {
            MemoryStream inStream = new MemoryStream(value);
            BinaryReader br = new BinaryReader(inStream);

            // C# evaluates arguments left to right, so the reads run in exactly the order
            // Serialize wrote the fields; reordering them would shift every later field. An
            // unknown datum code gives null from the datum indexer and is passed on as null.
            DatumTransformParameters transformPrm = new DatumTransformParameters(
                br.ReadInt32(), //code
                br.ReadString(), //name
                br.ReadString(), //desc
                ProjectEngine.Datums[br.ReadInt32()], // SourceDatum
                ProjectEngine.Datums[br.ReadInt32()], // DestDatum
                (DatumTransformType)br.ReadByte(), // TransformType
                br.ReadDouble(), // DX
                br.ReadDouble(), // DY
                br.ReadDouble(), // DZ
                br.ReadDouble(), // RX
                br.ReadDouble(), // RY
                br.ReadDouble(), // RZ
                br.ReadDouble(), // RS
                br.ReadString(), // ND
                br.ReadDouble(), // XCR
                br.ReadDouble(), // YCR
                br.ReadDouble() // ZCR
                );

            br.Close();

            return transformPrm;
        }

        #endregion

        /// <summary>
        /// Returns every set that has the datum at either end, in enumeration order. Matching is by
        /// code, and an empty array is returned when nothing matches.
        /// </summary>
        public DatumTransformParameters[] GetParametersForDatum(Datum datum)
        {
            ArrayList parameters = new ArrayList();
            foreach (DatumTransformParameters transParam in this)
            {
                if ((transParam.DestDatum.Code == datum.Code) | (transParam.SourceDatum.Code == datum.Code))
                {
                    parameters.Add(transParam);
                }
            }
            // Passing the element type makes ToArray build a typed array instead of object[].
            return (DatumTransformParameters[])parameters.ToArray(typeof(DatumTransformParameters));
        }

        public new DatumTransformParameters GetByName(string name)
        {
            return (DatumTransformParameters)base.GetByName(name);
        }

        public new DatumTransformParameters this[int code]
        {
            get
            {
                return (DatumTransformParameters)base[code];
            }
        }

        internal override string FileName
        {
            get { return "DatumTransform.dat"; }
        }

    }
}
