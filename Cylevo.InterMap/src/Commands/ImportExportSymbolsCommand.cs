/*
 * Serves as the base for symbol import and export commands. It holds the exception types they
 * throw, the answer choices offered in their questions, and a converter that turns those choices
 * into localized display text. Each answer enum carries MyTypeConverter, so a TypeConverter lookup
 * for it yields that text. The converter maps the known values to resource strings and passes
 * every other value and target type to the standard TypeConverter.
 */
using System;
using System.ComponentModel;
using Cylevo.InterMap.Resources;
using Cylevo.Sys;

namespace Cylevo.InterMap.Commands
{
    public abstract class ImportExportSymbolsCommand : CommandBase
    {
        /// <summary>
        /// The extension is given without a leading dot.
        /// </summary>
        public const string DEFAULT_FILE_EXT = "symbols";

        /// <summary>
        /// MyTypeConverter has no case for this enum, so its values convert through the base
        /// TypeConverter.
        /// </summary>
        [TypeConverter(typeof(MyTypeConverter))]
        protected enum SymbolsFileType
        {
            Binary = 1
        }

        #region exceptions classes
        /// <summary>
        /// The message joins the given text and the inner exception's message with one space. The
        /// inner exception is kept in the public field ex, while InnerException stays unset.
        /// </summary>
        protected class ReadErrorException : ApplicationException
        {
            public Exception ex;

            public ReadErrorException(string s, Exception ex) : base(s + " " + ex.Message)
            {
                this.ex = ex;
            }
        }

        protected class FileNameNotFoundException : ApplicationException
        {
            public FileNameNotFoundException(string message)
                : base(message)
            {
            }
        }

        protected class WrongFileTypeException : ApplicationException
        {
            public string FileName;

            /// <summary>
            /// Any {0} in message is replaced by the file name, which is also kept in FileName.
            /// </summary>
            public WrongFileTypeException(string message, string fn)
                : base(string.Format(message, fn))
            {
                FileName = fn;
            }
        }

        protected class WriteErrorException : ApplicationException
        {
            public Exception ex;

            /// <summary>
            /// Built the same way as ReadErrorException: joined message text, with the inner
            /// exception held in ex.
            /// </summary>
            public WriteErrorException(string s, Exception ex) : base(s + " " + ex.Message)
            {
                this.ex = ex;
            }

        }

        #endregion

        #region Local enums

        [TypeConverter(typeof(MyTypeConverter))]
        public enum SymbolExistsEnum
        {
            Remove,
            Rename,
            Skip
        }

        [TypeConverter(typeof(MyTypeConverter))]
        public enum SymbolWriteEnum
        {
            Abort,
            Retry,
            Ignore
        }

        [TypeConverter(typeof(MyTypeConverter))]
        public enum FileLockedEnum
        {
            ChangeFileName
        }

        [TypeConverter(typeof(MyTypeConverter))]
        public enum FileErrorEnum
        {
            Abort,
            Retry,
            Change
        }
        #endregion

        #region Construction

        protected ImportExportSymbolsCommand() {}

        #endregion

        #region TypeConverter

        /// <summary>
        /// Values are matched by their enum type first, so equal numbers in different enums each
        /// get their own mapping. Abort and Retry in FileErrorEnum and SymbolWriteEnum share the
        /// same resource texts.
        /// </summary>
        public class MyTypeConverter : TypeConverter
        {
            public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
            {
                if (destinationType == typeof(string))
                {
                    // FileErrorEnum
                    if(value is FileErrorEnum)
                    {
                        switch(((FileErrorEnum)value))
                        {
                            case FileErrorEnum.Abort :
                                return ImportExportSymbolsResources.Abort;
                            case FileErrorEnum.Change :
                                return ImportExportSymbolsResources.Change;
                            case FileErrorEnum.Retry :
                                return ImportExportSymbolsResources.Retry;
                            // A value that is not a defined member of the enum falls back to the
                            // base conversion, which yields its ToString text.
                            default:
                                return base.ConvertTo(context, culture, value, destinationType);
                        }
                    }

                    // SymbolExists enum
                    if (value is SymbolExistsEnum)
                    {
                        switch ((SymbolExistsEnum)value)
                        {
                            case SymbolExistsEnum.Remove :
                                return ImportExportSymbolsResources.Remove;
                            case SymbolExistsEnum.Rename :
                                return ImportExportSymbolsResources.Rename;
                            case SymbolExistsEnum.Skip :
                                return ImportExportSymbolsResources.Skip;
                            default:
                                return base.ConvertTo(context, culture, value, destinationType);
                        }
                    }

                    //SymbolWriteEnum
                    if (value is SymbolWriteEnum)
                    {
                        switch ((SymbolWriteEnum)value)
                        {
                            case SymbolWriteEnum.Abort :
                                return ImportExportSymbolsResources.Abort;
                            case SymbolWriteEnum.Ignore :
                                return ImportExportSymbolsResources.Ignore;
                            case SymbolWriteEnum.Retry :
                                return ImportExportSymbolsResources.Retry;
                            default:
                                return base.ConvertTo(context, culture, value, destinationType);
                        }
                    }

                    //FileLockedEnum
                    if (value is FileLockedEnum)
                    {
                        switch ((FileLockedEnum)value)
                        {
                            // The only locked-file choice reuses the Change text shown for
                            // FileErrorEnum.
                            case FileLockedEnum.ChangeFileName:
                                return ImportExportSymbolsResources.Change;
                            default:
                                return base.ConvertTo(context, culture, value, destinationType);
                        }

                    }
                }

                // Values of other types and targets other than string go to the base
                // TypeConverter.
                return base.ConvertTo(context, culture, value, destinationType);
            }
        }

        #endregion
    }
}
