/*
 * Common base for named, coded catalogue objects. It holds the name, code, authority and
 * description, defines a binary round trip, and requires subclasses to implement Clone. The
 * constructors decide the defaults: a name alone gives Code -1 with Custom authority, a code alone
 * gives a name built from authority and code, and a name with a code demands a positive code.
 * Subclasses that extend ToWriter must extend FromReader in the same order.
 */
using System;
using System.IO;

namespace Cylevo.InterMap
{
    public abstract class SpatialObject : ICloneable
    {
        private static SpatialObject _DefaultSpatialObject = null;

        /// <summary>
        /// A process-wide slot that stays null until a caller assigns it.
        /// </summary>
        public static SpatialObject DefaultSpatialObject
        {
            get { return _DefaultSpatialObject; }
            set { _DefaultSpatialObject = value; }
        }

        /// <summary>
        /// Серия внешних объектов проекции
        /// </summary>
        #region Методы сериализации
        public virtual void ToWriter(BinaryWriter writer)
        {
            // Writes the code, name, description and internal flag; Authority is not stored.
            // BinaryWriter.Write(string) rejects null, so Name and Description must be non-null.
            writer.Write(Convert.ToInt32(Code));
            writer.Write(Name);
            writer.Write(Description);
            writer.Write(IsInternal);
        }

        /// <summary>
        /// Серия внешних объектов проекции
        /// </summary>
        public virtual void FromReader(BinaryReader reader)
        {
            // Reads the fields in the order ToWriter wrote them; Authority keeps its current
            // value.
            Code = reader.ReadInt32();
            Name = reader.ReadString();
            Description = reader.ReadString();
            IsInternal = reader.ReadBoolean();
        }

        /// <summary>
        /// Serialises through the virtual ToWriter, so a subclass's extra fields are included.
        /// </summary>
        public virtual byte[] ToByteArray()
        {
            byte[] result = null;
            using (var ms = new MemoryStream())
            {
                BinaryWriter writer = new BinaryWriter(ms);
                ToWriter(writer);
                result = ms.ToArray();
            }
            return result;
        }

        /// <summary>
        /// Fills this object in place from bytes produced by ToByteArray of the same type.
        /// </summary>
        public virtual void FromByteArray(byte[] data)
        {
            using (var ms = new MemoryStream(data))
            {
                BinaryReader reader = new BinaryReader(ms);
                FromReader(reader);
            }
        }

        public SpatialObject(string name, int code, CoordinateSystemAuthority authority = CoordinateSystemAuthority.EPSG)
        {
            // Zero and negative codes are rejected here, unlike in the code-only constructor.
            if (code <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(code));
            }

            Name = name;
            Code = code;
            Authority = authority;
            Description = string.Empty;

            _IsInternal = false;
        }

        /// <summary>
        /// The name is built from the code, for example "EPSG:4326"; the code and authority are
        /// kept as given.
        /// </summary>
        public SpatialObject(int code, CoordinateSystemAuthority authority = CoordinateSystemAuthority.EPSG)
            : this($"{authority}:{code}")
        {
            Code = code;
            Authority = authority;
        }

        /// <summary>
        /// Code -1 marks an object without a catalogue code, so ToString falls back to "Custom"
        /// when the name is also empty.
        /// </summary>
        public SpatialObject(string name)
        {
            Name = name;
            Description = string.Empty;
            Code = -1;
            Authority = CoordinateSystemAuthority.Custom;

            _IsInternal = false;
        }

        public SpatialObject() : this(string.Empty)
        {
        }

        public int Code { get; protected set; }

        public CoordinateSystemAuthority Authority { get; protected set; }

        public string Name { get; protected set; }

        public string Description { get; set; }

        private bool _IsInternal;
        internal bool IsInternal
        {
            get { return _IsInternal; }
            set { _IsInternal = value; }
        }

        // Применять ТОЛЬКО для установки пользовательского кода, например в случае
        // copy&paste объектов under the hood
        internal void SetCodeAndInCustomAuthority(int code)
        {
            Code = code;
            Authority = CoordinateSystemAuthority.Custom;
        }

        // Для разных вариантов клонирования - под капотом
        internal void SetNameCodeAndAuthority(string name, int code, CoordinateSystemAuthority authority)
        {
            Name = name;
            Code = code;
            Authority = authority;
        }

        /// <summary>
        /// Prefers the name. An unnamed object with a positive code prints as authority and code,
        /// in the form "ESRI:5"; anything else prints "Custom".
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(Name))
                return Name;

            if (Code > 0)
                return $"{Authority}:{Code}";

            return "Custom";
        }

        #endregion

        #region ICloneable Members

        public abstract object Clone();

        #endregion
    }
}
