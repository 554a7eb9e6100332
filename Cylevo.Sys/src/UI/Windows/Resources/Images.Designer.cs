//------------------------------------------------------------------------------
// Типизированный класс ресурсов Cylevo.Sys.UI.Windows.Resources.Images (в стиле кода, создаваемого ResXFileCodeGenerator).
//------------------------------------------------------------------------------

namespace Cylevo.Sys.UI.Windows.Resources
{
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Images
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Images()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("Cylevo.Sys.UI.Windows.Resources.Images", typeof(Images).Assembly);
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

        internal static global::System.Drawing.Bitmap File_2
        {
            get
            {
                object obj = ResourceManager.GetObject("File_2", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap Header
        {
            get
            {
                object obj = ResourceManager.GetObject("Header", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
    }
}
