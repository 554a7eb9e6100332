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
    internal class ObjectNames {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ObjectNames() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Cylevo.InterMap.Resources.ObjectNames", typeof(ObjectNames).Assembly);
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
        
        internal static string STR_Account_Name {
            get {
                return ResourceManager.GetString("STR_Account_Name", resourceCulture);
            }
        }
        
        internal static string STR_Extent_Name {
            get {
                return ResourceManager.GetString("STR_Extent_Name", resourceCulture);
            }
        }
        
        internal static string STR_Grup_Name {
            get {
                return ResourceManager.GetString("STR_Grup_Name", resourceCulture);
            }
        }
        
        internal static string STR_Layer_Name {
            get {
                return ResourceManager.GetString("STR_Layer_Name", resourceCulture);
            }
        }
        
        internal static string STR_Map_Name {
            get {
                return ResourceManager.GetString("STR_Map_Name", resourceCulture);
            }
        }
        
        internal static string STR_ObjectClass_Name {
            get {
                return ResourceManager.GetString("STR_ObjectClass_Name", resourceCulture);
            }
        }
        
        internal static string STR_Permission_Name {
            get {
                return ResourceManager.GetString("STR_Permission_Name", resourceCulture);
            }
        }
        
        internal static string STR_Project_Name {
            get {
                return ResourceManager.GetString("STR_Project_Name", resourceCulture);
            }
        }
        
        internal static string STR_Scale_Name {
            get {
                return ResourceManager.GetString("STR_Scale_Name", resourceCulture);
            }
        }
        
        internal static string STR_Storage_Name {
            get {
                return ResourceManager.GetString("STR_Storage_Name", resourceCulture);
            }
        }
        
        internal static string STR_Symbol_Fill_Name {
            get {
                return ResourceManager.GetString("STR_Symbol_Fill_Name", resourceCulture);
            }
        }
        
        internal static string STR_Symbol_Line_Name {
            get {
                return ResourceManager.GetString("STR_Symbol_Line_Name", resourceCulture);
            }
        }
        
        internal static string STR_Symbol_Name {
            get {
                return ResourceManager.GetString("STR_Symbol_Name", resourceCulture);
            }
        }
        
        internal static string STR_Symbol_Point_Name {
            get {
                return ResourceManager.GetString("STR_Symbol_Point_Name", resourceCulture);
            }
        }
        
        internal static string STR_ThematicLayer_Name {
            get {
                return ResourceManager.GetString("STR_ThematicLayer_Name", resourceCulture);
            }
        }
        
        internal static string STR_ThematicMap_Name {
            get {
                return ResourceManager.GetString("STR_ThematicMap_Name", resourceCulture);
            }
        }
    }
}
