/*
 * Stores a project as one binary block in a local file whose path is held in InitString.
 * SaveDataBlock creates or truncates the file and writes a fixed 32-bit header followed by the raw
 * block. LoadDataBlock checks that header and returns every byte after it, so the block needs no
 * length prefix. The ConnectionUserControl getter builds a new file-picking control on each
 * access, seeded with the current path, the filter and the default extension. ITMException reports
 * a file whose header is missing or does not match.
 */
using System;
using System.ComponentModel;
using System.IO;
using Cylevo.InterMap.Resources;
using Cylevo.Sys.UI.Windows;

namespace Cylevo.InterMap
{
    [Serializable]
    [DisplayName("Файловый провайдер проектов")]
    public sealed class FileProjectProvider : IProjectProvider, IConnectionUserControlOwner
    {
        #region Constants
        private const string FILE_EXTENSION = "itm";
        /// <summary>
        /// Marker written as the first four bytes of every saved file and required again on load;
        /// BinaryWriter stores it little-endian.
        /// </summary>
        private const int HEADER = 0x6D746903;
        #endregion
        #region ClassData
        public static string FileFilter
        {
            get { return Strings.Str_ITMFilter; }
        }

        public static string DefaultExtension
        {
            get { return FILE_EXTENSION; }
        }
        #endregion
        #region Data
        #region Fields
        /// <summary>
        /// Empty until set through the constructor or InitString; FileStream rejects an empty path
        /// with an exception.
        /// </summary>
        string fileName = string.Empty;
        #endregion
        #endregion
        #region PublicInterface
        #region Constructors
        public FileProjectProvider() {}
        public FileProjectProvider(string fileName) : this() { this.fileName = fileName; }
        #endregion
        #region Data accessors
        /// <summary>
        /// Путь к файлу.
        /// </summary>
        public string InitString
        {
            get { return fileName; }
            set { fileName = value; }
        }

        public IConnectionUserControl ConnectionUserControl
        {
            get
            {
                // Each get builds a new control, so every caller receives its own instance seeded
                // with the path as it is now.
                var connectionUserControl = new FileConnectionUserControl();
                connectionUserControl.ConnectionString = InitString;
                connectionUserControl.Filter = FileFilter;
                connectionUserControl.DefaultExtension = DefaultExtension;
                return connectionUserControl;
            }
        }
        #endregion
        #region Save/Load block
        /// <inheritdoc/>
        public void SaveDataBlock(byte[] dataBlock)
        {
            // FileMode.Create truncates an existing file as soon as the stream opens, so the old
            // content is gone even if the write later throws; FileShare.None keeps other readers
            // out until the write ends.
            using (FileStream fileStream = new FileStream(
                InitString,
                FileMode.Create,
                FileAccess.Write,
                FileShare.None))
            {
                using (BinaryWriter writer = new BinaryWriter(fileStream))
                {
                    writer.Write(HEADER);
                    // Write(byte[]) stores only the bytes, with no length, which is why
                    // LoadDataBlock takes everything after the header.
                    writer.Write(dataBlock);
                }
            }
        }
        /// <exception cref="Cylevo.InterMap.ITMException"></exception>
        /// <inheritdoc/>
        public byte[] LoadDataBlock()
        {
            using (FileStream fileStream = new FileStream(
                InitString,
                FileMode.Open,
                FileAccess.Read,
                FileShare.Read))
            {
                using (BinaryReader reader = new BinaryReader(fileStream))
                {
                    // The length test runs first, so a file shorter than four bytes raises
                    // ITMException rather than an end-of-stream error from ReadInt32.
                    if (fileStream.Length < sizeof(int) ||
                        reader.ReadInt32() != HEADER)
                        throw new ITMException(Exceptions.Str_ITMProjectProvider_BadHeader);
                    // After the header Position is 4, so a 104-byte file returns its last 100
                    // bytes; a file holding only the header returns an empty array.
                    return reader.ReadBytes((int)(fileStream.Length - fileStream.Position));
                }
            }
        }
        #endregion
        #region Other
        /// <summary>
        /// <inheritdoc/> - Reference type
        /// </summary>
        public override string ToString() { return fileName; }
        #endregion
        #endregion
    }

    /// <summary>
    /// Thrown by LoadDataBlock on a bad header; being internal, code outside this assembly can
    /// catch it only as Exception.
    /// </summary>
    internal class ITMException : Exception
    {
        public ITMException(string message) : base(message) { }
    }
}
