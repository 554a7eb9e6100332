/*
 * Persists ellipsoids as binary records for the dictionary base. Each record holds the code, name
 * and description, then the semi-major and semi-minor axes a and b as doubles. Reading needs no
 * other dictionary, unlike datums, geodetic systems and parameter sets. The typed indexer and name
 * lookup only cast the base results.
 */
using System.Collections;
using System.IO;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Определяет коллекцию эллипсоидов.
    /// </summary>
    public class EllipsoidDictionary : DictionaryBase
    {
        #region Конструкторы

        /// <exclude/>
        internal EllipsoidDictionary(string fileName) : base(fileName) { }

        /// <exclude/>
        internal EllipsoidDictionary(Stream stream) : base(stream) { }

        #endregion

        #region Реализация абстрактных методов

        /// <exclude/>
        protected override byte[] Serialize(SpatialObject value)
        {
            Ellipsoid sourceEllipsoid = (Ellipsoid)value;
            using (MemoryStream outStream = new MemoryStream())
            {
                BinaryWriter bw = new BinaryWriter(outStream);
                // The write order must stay in step with Deserialize, which reads the same
                // sequence back.
                bw.Write(sourceEllipsoid.Code);
                bw.Write(sourceEllipsoid.Name);
                bw.Write(sourceEllipsoid.Description);
                bw.Write(sourceEllipsoid.a);
                bw.Write(sourceEllipsoid.b);
                return outStream.ToArray();
            }
        }

        /// <exclude/>
        protected override SpatialObject Deserialize(byte[] value)
        {
            using (MemoryStream inStream = new MemoryStream(value))
            {
                BinaryReader br = new BinaryReader(inStream);
                int code = br.ReadInt32();
                string name = br.ReadString();
                Ellipsoid result;
                // Positive codes are registered under EPSG. Zero or negative codes use the
                // name-only constructor, and the stored code is not passed on.
                if (code > 0)
                {
                    result = new Ellipsoid(name, code, CoordinateSystemAuthority.EPSG);
                }
                else
                {
                    result = new Ellipsoid(name);
                }
                result.Description = br.ReadString();
                // Only a and b are stored; the flattening f, which the datum transform reads, is
                // not part of the record.
                result.a = br.ReadDouble();
                result.b = br.ReadDouble();
                return result;
            }
        }

        #endregion

        #region Поля и свойства

        /// <exclude/>
        public new Ellipsoid this[int code]
        {
            get
            {
                return (Ellipsoid)base[code];
            }
        }

        /// <exclude/>
        public new Ellipsoid GetByName(string name)
        {
            return (Ellipsoid)base.GetByName(name);
        }

        /// <exclude/>
        internal override string FileName
        {
            get { return "Ellipsoid.dat"; }
        }

        #endregion
    }
}
