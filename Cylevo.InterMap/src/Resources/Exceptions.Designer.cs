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
    internal class Exceptions {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Exceptions() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Cylevo.InterMap.Resources.Exceptions", typeof(Exceptions).Assembly);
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
        
        internal static string AccountNameNotFound {
            get {
                return ResourceManager.GetString("AccountNameNotFound", resourceCulture);
            }
        }
        
        internal static string EventNotHandled {
            get {
                return ResourceManager.GetString("EventNotHandled", resourceCulture);
            }
        }
        
        internal static string SqlDatabaseManager_ConnectionNull {
            get {
                return ResourceManager.GetString("SqlDatabaseManager_ConnectionNull", resourceCulture);
            }
        }
        
        internal static string Str_DeserializationError {
            get {
                return ResourceManager.GetString("Str_DeserializationError", resourceCulture);
            }
        }
        
        internal static string Str_FolderManager_WrongFolderName {
            get {
                return ResourceManager.GetString("Str_FolderManager_WrongFolderName", resourceCulture);
            }
        }
        
        internal static string Str_ITMProjectProvider_BadHeader {
            get {
                return ResourceManager.GetString("Str_ITMProjectProvider_BadHeader", resourceCulture);
            }
        }
        
        internal static string Str_Layer_LoadDataError {
            get {
                return ResourceManager.GetString("Str_Layer_LoadDataError", resourceCulture);
            }
        }
        
        internal static string Str_PlacerElements_WrongColorIndex {
            get {
                return ResourceManager.GetString("Str_PlacerElements_WrongColorIndex", resourceCulture);
            }
        }
        
        internal static string Str_ProjectManager_DataLost {
            get {
                return ResourceManager.GetString("Str_ProjectManager_DataLost", resourceCulture);
            }
        }
        
        internal static string Str_ProjectManager_WrongPassword {
            get {
                return ResourceManager.GetString("Str_ProjectManager_WrongPassword", resourceCulture);
            }
        }
        
        internal static string Str_RemovePrivilegy_Errror {
            get {
                return ResourceManager.GetString("Str_RemovePrivilegy_Errror", resourceCulture);
            }
        }
        
        internal static string Str_Scales_RemovingScaleUsing {
            get {
                return ResourceManager.GetString("Str_Scales_RemovingScaleUsing", resourceCulture);
            }
        }
        
        internal static string Str_SecurityManager_DenyEdit {
            get {
                return ResourceManager.GetString("Str_SecurityManager_DenyEdit", resourceCulture);
            }
        }
        
        internal static string Str_SecurityManager_DenyRead {
            get {
                return ResourceManager.GetString("Str_SecurityManager_DenyRead", resourceCulture);
            }
        }
        
        internal static string Str_Storage_DataLoadFailed {
            get {
                return ResourceManager.GetString("Str_Storage_DataLoadFailed", resourceCulture);
            }
        }
        
        internal static string Str_Symbol_PreviewError {
            get {
                return ResourceManager.GetString("Str_Symbol_PreviewError", resourceCulture);
            }
        }
        
        internal static string WrongAccountPassword {
            get {
                return ResourceManager.GetString("WrongAccountPassword", resourceCulture);
            }
        }
    }
}
