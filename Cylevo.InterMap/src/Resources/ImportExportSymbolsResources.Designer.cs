namespace Cylevo.InterMap.Resources {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class ImportExportSymbolsResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ImportExportSymbolsResources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Cylevo.InterMap.Resources.ImportExportSymbolsResources", typeof(ImportExportSymbolsResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Переопределяет свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string Abort {
            get {
                return ResourceManager.GetString("Abort", resourceCulture);
            }
        }
        
        internal static string Begin {
            get {
                return ResourceManager.GetString("Begin", resourceCulture);
            }
        }
        
        internal static string Change {
            get {
                return ResourceManager.GetString("Change", resourceCulture);
            }
        }
        
        internal static string CmdCopyToCollection_CopySymbol {
            get {
                return ResourceManager.GetString("CmdCopyToCollection_CopySymbol", resourceCulture);
            }
        }
        
        internal static string CmdCopyToCollection_SymbolExists {
            get {
                return ResourceManager.GetString("CmdCopyToCollection_SymbolExists", resourceCulture);
            }
        }
        
        internal static string CmdSaveToFile_NulOutputSymbols {
            get {
                return ResourceManager.GetString("CmdSaveToFile_NulOutputSymbols", resourceCulture);
            }
        }
        
        internal static string CmdSaveToFile_NullFileName {
            get {
                return ResourceManager.GetString("CmdSaveToFile_NullFileName", resourceCulture);
            }
        }
        
        internal static string CmdSaveToFile_SaveToFile {
            get {
                return ResourceManager.GetString("CmdSaveToFile_SaveToFile", resourceCulture);
            }
        }
        
        internal static string CmdSaveToFile_SaveToFileError {
            get {
                return ResourceManager.GetString("CmdSaveToFile_SaveToFileError", resourceCulture);
            }
        }
        
        internal static string Cmd_ControlValue {
            get {
                return ResourceManager.GetString("Cmd_ControlValue", resourceCulture);
            }
        }
        
        internal static string Done {
            get {
                return ResourceManager.GetString("Done", resourceCulture);
            }
        }
        
        internal static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        internal static string FileNotFound {
            get {
                return ResourceManager.GetString("FileNotFound", resourceCulture);
            }
        }
        
        internal static string FileTypeNotSupported {
            get {
                return ResourceManager.GetString("FileTypeNotSupported", resourceCulture);
            }
        }
        
        internal static string Ignore {
            get {
                return ResourceManager.GetString("Ignore", resourceCulture);
            }
        }
        
        internal static string ImportSymbolsCommand_Done {
            get {
                return ResourceManager.GetString("ImportSymbolsCommand_Done", resourceCulture);
            }
        }
        
        internal static string OpenSymbolsCommand_DeserializationProgress {
            get {
                return ResourceManager.GetString("OpenSymbolsCommand_DeserializationProgress", resourceCulture);
            }
        }
        
        internal static string Remove {
            get {
                return ResourceManager.GetString("Remove", resourceCulture);
            }
        }
        
        internal static string Rename {
            get {
                return ResourceManager.GetString("Rename", resourceCulture);
            }
        }
        
        internal static string Retry {
            get {
                return ResourceManager.GetString("Retry", resourceCulture);
            }
        }
        
        internal static string SaveSymbolsCommand_Done {
            get {
                return ResourceManager.GetString("SaveSymbolsCommand_Done", resourceCulture);
            }
        }
        
        internal static string SaveSymbolsCommand_SerializationProgress {
            get {
                return ResourceManager.GetString("SaveSymbolsCommand_SerializationProgress", resourceCulture);
            }
        }
        
        internal static string Skip {
            get {
                return ResourceManager.GetString("Skip", resourceCulture);
            }
        }
        
        internal static string WrongFileFormat {
            get {
                return ResourceManager.GetString("WrongFileFormat", resourceCulture);
            }
        }
    }
}
