//------------------------------------------------------------------------------
// Типизированный класс ресурсов Cylevo.Sys.Resources.Exceptions (в стиле кода, создаваемого ResXFileCodeGenerator).
//------------------------------------------------------------------------------

namespace Cylevo.Sys.Resources
{
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Exceptions
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Exceptions()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("Cylevo.Sys.Resources.Exceptions", typeof(Exceptions).Assembly);
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Лицензия для {0} выдана для другого компьютера.".
        /// </summary>
        internal static string ERR_INVALID_HW_HASH
        {
            get
            {
                return ResourceManager.GetString("ERR_INVALID_HW_HASH", resourceCulture);
            }
        }
    }
}
