/*
 * Persists geodetic coordinate systems as binary records of code, name, description and datum
 * code. Reading looks up the datum code in ProjectEngine.Datums and throws when it is not found.
 * Datums, and before them ellipsoids, must therefore be loaded first.
 */
using System.Collections;
using System.IO;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Определяет коллекцию геодезических систем координат.
    /// </summary>
    public class GeodeticCSDictionary : DictionaryBase
    {
        #region Конструкторы

        /// <exclude/>
        internal GeodeticCSDictionary(string fileName) : base(fileName) { }

        /// <exclude/>
        internal GeodeticCSDictionary(Stream stream) : base(stream) { }

        #endregion

        #region Реализация абстрактных методов

        /// <exclude/>
        protected override byte[] Serialize(SpatialObject value)
        {
            GeodeticCoordinateSystem sourceGeodeticCS = (GeodeticCoordinateSystem)value;
            MemoryStream outStream = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(outStream);
            // These writes follow the order in which Deserialize reads the fields back.
            bw.Write(sourceGeodeticCS.Code);
            bw.Write(sourceGeodeticCS.Name);
            bw.Write(sourceGeodeticCS.Description);
            bw.Write(sourceGeodeticCS.Datum.Code);
            byte[] outBytes = outStream.ToArray();
            bw.Close();
            return outBytes;
        }

        /// <exclude/>
        protected override SpatialObject Deserialize(byte[] value)
        {
            MemoryStream inStream = new MemoryStream(value);
            BinaryReader br = new BinaryReader(inStream);

            int code = br.ReadInt32();
            string name = br.ReadString();
            GeodeticCoordinateSystem result;
            // Positive codes are registered under EPSG; others go through the name-only
            // constructor.
            if (code > 0)
            {
                result = new GeodeticCoordinateSystem(name, code, CoordinateSystemAuthority.EPSG);
            }
            else
            {
                result = new GeodeticCoordinateSystem(name);
            }
            result.Description = br.ReadString();

            int datumCode = br.ReadInt32();
            // The datum indexer returns null for an unknown code, and the check below turns that
            // null into an exception.
            result.Datum = ProjectEngine.Datums[datumCode];
            if (result.Datum == null)
            {
                throw new ProjectionEngineException("Не найден датум с кодом " + datumCode.ToString());
            }
            br.Close();
            return result;
        }

        #endregion

        #region Поля и свойства

        /// <exclude/>
        public new GeodeticCoordinateSystem this[int code]
        {
            get
            {
                // as returns null both for a missing code and for an entry that is not a
                // GeodeticCoordinateSystem.
                return base[code] as GeodeticCoordinateSystem;
            }
        }

        /// <exclude/>
        public new GeodeticCoordinateSystem GetByName(string name)
        {
            return (GeodeticCoordinateSystem)base.GetByName(name);
        }

        /// <exclude/>
        internal override string FileName
        {
            get { return "GeodeticCS.dat"; }
        }

        #endregion
    }
}
