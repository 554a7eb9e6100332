/*
 * Persists projected coordinate systems as binary records. Each record holds the code, name and
 * description, the geodetic system's code and the projection method's full type name. It ends with
 * a counted parameter list, each value preceded by its type name. Reading looks up the geodetic
 * system in ProjectEngine.GeodeticCSDictionary and recreates the method by reflection, so geodetic
 * systems must be loaded first and the method type must be loadable by name.
 */
using System;
using System.Collections;
using System.IO;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Определяет коллекцию проекционных систем координат.
    /// </summary>
    public class ProjectedCSDictionary : DictionaryBase
    {
        #region Конструкторы

        /// <exclude/>
        internal ProjectedCSDictionary(string fileName) : base(fileName) { }

        /// <exclude/>
        internal ProjectedCSDictionary(Stream stream) : base(stream) { }

        #endregion

        #region Реализация абстрактных методов

        protected override byte[] Serialize(SpatialObject value)
        {
            ProjectedCoordinateSystem sourceProjectedCS = (ProjectedCoordinateSystem)value;
            MemoryStream outStream = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(outStream);
            bw.Write(sourceProjectedCS.Code);
            bw.Write(sourceProjectedCS.Name);
            bw.Write(sourceProjectedCS.Description);
            bw.Write(sourceProjectedCS.GeodeticCS.Code);
            // Only the type name is stored, not the method object's state; on load the object is
            // rebuilt through its parameterless constructor.
            bw.Write(sourceProjectedCS.ProjectionMethod.GetType().FullName);
            // The parameter list is a count, then for each item a tag from GetType().Name followed
            // by the value. A boxed 3.5 is written as the tag "Double" and 8 bytes. Only String,
            // Double and Int32 are supported; any other type throws.
            bw.Write(sourceProjectedCS.ProjectParameters.Length);
            for (int i = 0; i < sourceProjectedCS.ProjectParameters.Length; i++)
            {
                bw.Write(sourceProjectedCS.ProjectParameters[i].GetType().Name);
                switch (sourceProjectedCS.ProjectParameters[i].GetType().Name)
                {
                    case "String":
                        bw.Write((string)sourceProjectedCS.ProjectParameters[i]);
                        break;
                    case "Double":
                        bw.Write((double)sourceProjectedCS.ProjectParameters[i]);
                        break;
                    case "Int32":
                        bw.Write((int)sourceProjectedCS.ProjectParameters[i]);
                        break;
                    default:
                        throw new ProjectionEngineException("Неизвестный тип!");
                }
            }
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
            ProjectedCoordinateSystem result;
            // Positive codes are registered under EPSG; others use the name-only constructor.
            if (code > 0)
            {
                result = new ProjectedCoordinateSystem(name, code, CoordinateSystemAuthority.EPSG);
            }
            else
            {
                result = new ProjectedCoordinateSystem(name);
            }
            result.Description = br.ReadString();
            int geodeticCSCode = br.ReadInt32();
            // An unknown code comes back as null from the indexer, and the check below raises an
            // exception for it.
            result.GeodeticCS = ProjectEngine.GeodeticCSDictionary[geodeticCSCode];
            if (result.GeodeticCS == null)
            {
                throw new ProjectionEngineException("Не найдена географическая система с кодом " + geodeticCSCode.ToString());
            }
            string projectionMethodName = br.ReadString();
            // Type names stored under the Cylevo.Gis namespace are mapped to Cylevo.InterMap
            // so that files written under that namespace still load.
            projectionMethodName = projectionMethodName.Replace("Cylevo.Gis", "Cylevo.InterMap");
            // With a namespace-qualified name and no assembly name, Type.GetType searches only the
            // executing assembly and the core library.
            Type type = Type.GetType(projectionMethodName);
            if (type == null)
            {
                throw new ProjectionEngineException("Нет метода проецирования " + projectionMethodName);
            }
            // CreateInstance needs a public parameterless constructor, and the cast throws if the
            // type does not implement IProjectionMethod.
            result.ProjectionMethod = (IProjectionMethod)Activator.CreateInstance(type);
            int count = br.ReadInt32();
            // The array length comes from the stored count, so a count of 0 yields an empty
            // parameter array.
            result.ProjectParameters = new object[count];
            for (int i = 0; i < count; i++)
            {
                // projectionMethodName is reused to hold each parameter's type tag. The tags must
                // match those that Serialize writes.
                projectionMethodName = br.ReadString();
                switch (projectionMethodName)
                {
                    case "String":
                        result.ProjectParameters[i] = br.ReadString();
                        break;
                    case "Double":
                        result.ProjectParameters[i] = br.ReadDouble();
                        break;
                    case "Int32":
                        result.ProjectParameters[i] = br.ReadInt32();
                        break;
                    default:
                        throw new ProjectionEngineException("Неизвестный тип!");
                }
            }
            br.Close();
            return result;
        }

        #endregion

        #region Поля и свойства

        /// <exclude/>
        public new ProjectedCoordinateSystem this[int code]
        {
            get
            {
                return (ProjectedCoordinateSystem)base[code];
            }
        }

        /// <exclude/>
        public new ProjectedCoordinateSystem GetByName(string name)
        {
            return (ProjectedCoordinateSystem)base.GetByName(name);
        }

        /// <exclude/>
        internal override string FileName
        {
            get { return "ProjectedCS.dat"; }
        }

        #endregion
    }
}
