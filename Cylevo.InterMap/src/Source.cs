/*
 * Describes one data table used as a map source: its table and display names, coordinate system,
 * geometry type and flags. Instances serialize through ISerializable as a single byte array stored
 * under "stream", which GetObjectData writes and the private constructor reads back field by field
 * in the same order. The reader checks the remaining length before the last two fields, so streams
 * that end early keep the default GeometryColumn and Enabled values. GetUsingLayers finds the
 * layers in a storage that point at a source's table.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap
{
    [Serializable]
    public class Source : ISerializable
    {
        public string GeometryColumn { get; set; } = "";
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// Uses the table name as the display name and passes -1 as the coordinate code, which
        /// leaves the default coordinate system in place.
        /// </summary>
        public Source(string tableName) : this(tableName, tableName, -1, GeometryType.Invalid, false)
        {
        }

        public Source(string tableName, string displayName, SpatialObject coordSystem,
            GeometryType geometryType, bool identityId) :
            this(tableName, displayName, coordSystem.Code, geometryType, identityId)
        {
        }

        public Source(string tableName, string displayName, int coordSystem, GeometryType geometryType,
            bool identityId)
        {
            TableName = tableName;
            DisplayName = displayName;
            GeometryType = geometryType;
            // Codes of zero or less keep the default coordinate system instead of being looked up.
            if (coordSystem > 0)
            {
                _coordSys = CoordinateSystem.FromCode(coordSystem);
            }

            AutoId = identityId;
            GeometryColumn = "";
        }

        public bool AutoId { get; }

        public string TableName { get; set; }

        public string DisplayName { get; set; }

        private SpatialObject _coordSys = SpatialObject.DefaultSpatialObject;

        public SpatialObject CoordSystem
        {
            get { return _coordSys; }
            // Assigning a value equal by == raises nothing; otherwise the internal
            // OnChangeCoordSys event fires with null event arguments.
            set
            {
                if (value == _coordSys)
                {
                    return;
                }

                _coordSys = value;
                OnChangeCoordSys?.Invoke(this, null);
            }
        }

        public GeometryType GeometryType { get; set; }

        private Source(SerializationInfo info, StreamingContext context)
        {
            var buffer = (byte[])info.GetValue("stream", typeof (byte[]));
            using (var input = new MemoryStream(buffer))
            {
                using (var reader = new BinaryReader(input))
                {
                    TableName = reader.ReadString();
                    // Null table names are written as empty strings, so an empty name is turned
                    // back into null here.
                    if (TableName == "")
                    {
                        TableName = null;
                    }

                    DisplayName = reader.ReadString();
                    var coordsys = reader.ReadInt32();
                    if (coordsys != -1)
                    {
                        _coordSys = CoordinateSystem.FromCode(coordsys);
                    }

                    // Written as an Int32 but narrowed to a byte before the cast to the enum.
                    GeometryType = (GeometryType)(byte)reader.ReadInt32();
                    AutoId = reader.ReadBoolean();
                    // GeometryColumn is read only if at least two bytes remain, because it is
                    // followed by the Enabled flag; a single remaining byte is read as Enabled
                    // alone.
                    if (input.Position < input.Length - 1)
                    {
                        GeometryColumn = reader.ReadString();
                    }

                    if (input.Position < input.Length)
                    {
                        Enabled = reader.ReadBoolean();
                    }
                }
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            using (var output = new MemoryStream())
            {
                using (var writer = new BinaryWriter(output))
                {
                    writer.Write(TableName ?? "");
                    writer.Write(DisplayName);
                    // -1 is the marker the reading constructor treats as no coordinate system,
                    // keeping the default.
                    if (_coordSys != null)
                    {
                        writer.Write(_coordSys.Code);
                    }
                    else
                    {
                        writer.Write(-1);
                    }

                    writer.Write((int)GeometryType);
                    writer.Write(AutoId);
                    writer.Write(GeometryColumn);
                    writer.Write(Enabled);
                    info.AddValue("stream", output.ToArray());
                    writer.Close();
                }
            }
        }

        public override string ToString()
        {
            return DisplayName;
        }

        internal event EventHandler OnChangeCoordSys;

        /// <summary>
        /// Matches layers by table name, ignoring case, and skips layers that have no source.
        /// </summary>
        public static Layer[] GetUsingLayers(Source source, Storage storage)
        {
            return
                storage.Layers.Cast<Layer>()
                    .Where(
                        layer =>
                            layer.Source != null &&
                            layer.Source.TableName.Equals(source.TableName, StringComparison.InvariantCultureIgnoreCase))
                    .ToArray();
        }
    }
}
