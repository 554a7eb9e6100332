//------------------------------------------------------------------------------
// Типизированный класс ресурсов Cylevo.Sys.Strings (в стиле кода, создаваемого ResXFileCodeGenerator).
//------------------------------------------------------------------------------

namespace Cylevo.Sys
{
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Strings
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Strings()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("Cylevo.Sys.Strings", typeof(Strings).Assembly);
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
        ///   Ищет локализованную строку, похожую на "Событие {0} команды {1} не обработано.".
        /// </summary>
        internal static string EventNotHandled
        {
            get
            {
                return ResourceManager.GetString("EventNotHandled", resourceCulture);
            }
        }
    }
}
