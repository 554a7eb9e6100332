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
    internal class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Cylevo.InterMap.Resources.Strings", typeof(Strings).Assembly);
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
        
        internal static string ActionType_Edit {
            get {
                return ResourceManager.GetString("ActionType_Edit", resourceCulture);
            }
        }
        
        internal static string ActionType_None {
            get {
                return ResourceManager.GetString("ActionType_None", resourceCulture);
            }
        }
        
        internal static string ActionType_Read {
            get {
                return ResourceManager.GetString("ActionType_Read", resourceCulture);
            }
        }
        
        internal static string ExtentFormat {
            get {
                return ResourceManager.GetString("ExtentFormat", resourceCulture);
            }
        }
        
        internal static string Str_CloneName {
            get {
                return ResourceManager.GetString("Str_CloneName", resourceCulture);
            }
        }
        
        internal static string Str_ITMFilter {
            get {
                return ResourceManager.GetString("Str_ITMFilter", resourceCulture);
            }
        }
        
        internal static string Str_Renderer_Text_DefaultValue {
            get {
                return ResourceManager.GetString("Str_Renderer_Text_DefaultValue", resourceCulture);
            }
        }
        
        internal static string Str_RenderersManager_Auto_FolderName {
            get {
                return ResourceManager.GetString("Str_RenderersManager_Auto_FolderName", resourceCulture);
            }
        }
        
        internal static string Unit_Feet {
            get {
                return ResourceManager.GetString("Unit_Feet", resourceCulture);
            }
        }
        
        internal static string Unit_Meter {
            get {
                return ResourceManager.GetString("Unit_Meter", resourceCulture);
            }
        }
    }
}
