/*
 * Represents a dictionary-table kind of ProtectedObject whose preview is the fixed type icon from
 * the Images resources.
 */
using System;
using System.Drawing;

using Cylevo.InterMap.Resources;
using Cylevo.Sys.Resources;

namespace Cylevo.InterMap.Kernel.Objects
{
    class DictionaryTable : ProtectedObject
    {
        #region Properties

        /// <summary>
        /// <para xml:lang="ru">Проект.</para>
        /// <para xml:lang="en">Project.</para>
        /// </summary>
        public override Project OwnerProject
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }
        #endregion

        public DictionaryTable()
        {
        }

        public DictionaryTable(DictionaryTable table)
        {
        }

        #region Methods
        #region CreatePreview
        protected override Bitmap CreatePreview(Size size)
        {
            // The size argument is not used, so callers get the icon at its resource dimensions
            // rather than scaled to the requested size.
            return Images.Type_DictionaryTable;
        }
        #endregion

        #endregion
    }
}
