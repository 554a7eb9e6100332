/*
 * Stores datum transform preferences as binary records. Each record's bytes come from
 * DatumTransformPreference's own ToByteArray and FromByteArray, and FileName returns the path
 * given to the constructor.
 */
using System;
using System.Collections;

namespace Cylevo.InterMap
{
    public class DatumTransformPreferenceDictionary : DictionaryBase
    {
        internal override string FileName
        {
            get { return _FileName; }
        }

        private string _FileName = String.Empty;

        #region Конструкторы

        /// <summary>
        /// _FileName is assigned after the base constructor has already loaded from fileName, so
        /// loading does not go through FileName.
        /// </summary>
        public DatumTransformPreferenceDictionary(string fileName) : base(fileName) { _FileName = fileName; }

        #endregion

        #region Реализация абстрактных методов

        protected override byte[] Serialize(SpatialObject value)
        {
            return ((DatumTransformPreference)value).ToByteArray();
        }

        protected override SpatialObject Deserialize(byte[] value)
        {
            DatumTransformPreference pref = new DatumTransformPreference();
            pref.FromByteArray(value);
            return pref;
        }

        #endregion
    }
}
