/*
 * Persists datums as length-prefixed binary records for the shared dictionary base. Each datum is
 * written as its code, name and description, followed by the code of its ellipsoid. When a record
 * is read, that code is looked up in ProjectEngine.Ellipsoids, so the ellipsoid dictionary must
 * already be loaded before any datum file or stream is read. The typed indexer and name lookup
 * only cast what the base class returns.
 */
using System.IO;
using System.Collections;

namespace Cylevo.InterMap
{
    public class DatumDictionary : DictionaryBase
    {
        #region Конструкторы

        internal DatumDictionary(string fileName) : base(fileName) { }

        internal DatumDictionary(Stream stream) : base(stream) { }

        #endregion

        #region Реализация абстрактных методов

        /// <summary>
        /// The fields are written in the order Deserialize reads them back. BinaryWriter gives each
        /// string its own length prefix, so the reads know where each field ends.
        /// </summary>
        protected override byte[] Serialize(SpatialObject value)
        {
            Datum sourceDatum = (Datum)value;
            MemoryStream outStream = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(outStream);
            bw.Write(sourceDatum.Code);
            bw.Write(sourceDatum.Name);
            bw.Write(sourceDatum.Description);
            bw.Write(sourceDatum.Ellipsoid.Code);
            byte[] outBytes = outStream.ToArray();
            bw.Close();
            return outBytes;
        }

        protected override SpatialObject Deserialize(byte[] value)
        {
            MemoryStream inStream = new MemoryStream(value);
            BinaryReader br = new BinaryReader(inStream);

            int code = br.ReadInt32();
            string name = br.ReadString();
            Datum result;
            // Positive codes are registered under EPSG. Zero or negative codes go through the
            // name-only constructor, so the stored code is not passed on.
            if (code > 0)
            {
                result = new Datum(name, code, CoordinateSystemAuthority.EPSG);
            }
            else
            {
                result = new Datum(name);
            }
            result.Description = br.ReadString();

            int ellipsoidCode = br.ReadInt32();
            // The base indexer returns null for an unknown code. That null is turned into an
            // exception here, so no datum is returned without an ellipsoid.
            Ellipsoid ellipsoid = ProjectEngine.Ellipsoids[ellipsoidCode];
            if (ellipsoid != null)
            {
                result.Ellipsoid = ellipsoid;
            }
            else
            {
                throw new ProjectionEngineException("В справочнике отсутствует эллипсоид с кодом " + ellipsoidCode.ToString());
            }

            br.Close();

            return result;
        }

        #endregion

        #region Поля и свойства

        /// <summary>
        /// Casting null succeeds, so an unknown code yields null rather than an exception.
        /// </summary>
        public new Datum this[int code]
        {
            get
            {
                return (Datum)base[code];
            }
        }

        public new Datum GetByName(string name)
        {
            return (Datum)base.GetByName(name);
        }

        internal override string FileName
        {
            get { return "Datum.dat"; }
        }

        #endregion

    }

}
