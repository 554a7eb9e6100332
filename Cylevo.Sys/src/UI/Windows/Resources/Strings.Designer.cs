//------------------------------------------------------------------------------
// Типизированный класс ресурсов Cylevo.Sys.UI.Windows.Resources.Strings (в стиле кода, создаваемого ResXFileCodeGenerator).
//------------------------------------------------------------------------------

namespace Cylevo.Sys.UI.Windows.Resources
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
                    resourceMan = new global::System.Resources.ResourceManager("Cylevo.Sys.UI.Windows.Resources.Strings", typeof(Strings).Assembly);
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
        ///   Ищет локализованную строку, похожую на "Доступ запрещён.".
        /// </summary>
        internal static string ERR_ACCESS_DENIED
        {
            get
            {
                return ResourceManager.GetString("ERR_ACCESS_DENIED", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Учётная запись заблокирована.".
        /// </summary>
        internal static string ERR_ACCOUNT_LOCKED
        {
            get
            {
                return ResourceManager.GetString("ERR_ACCOUNT_LOCKED", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Не задан адрес веб-службы.".
        /// </summary>
        internal static string ERR_ADDRESS_NOT_SET
        {
            get
            {
                return ResourceManager.GetString("ERR_ADDRESS_NOT_SET", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Ошибка аутентификации".
        /// </summary>
        internal static string ERR_AUTHENTICATION
        {
            get
            {
                return ResourceManager.GetString("ERR_AUTHENTICATION", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Неверное имя пользователя или пароль.".
        /// </summary>
        internal static string ERR_AUTH_EXCEPTION
        {
            get
            {
                return ResourceManager.GetString("ERR_AUTH_EXCEPTION", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Ошибка соединения".
        /// </summary>
        internal static string ERR_CONNECTING
        {
            get
            {
                return ResourceManager.GetString("ERR_CONNECTING", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Неверный адрес веб-службы.".
        /// </summary>
        internal static string ERR_INVALID_URI
        {
            get
            {
                return ResourceManager.GetString("ERR_INVALID_URI", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Неверные параметры прокси-сервера.".
        /// </summary>
        internal static string ERR_INVALID_WEBPROXY_SETTINGS
        {
            get
            {
                return ResourceManager.GetString("ERR_INVALID_WEBPROXY_SETTINGS", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Ошибка реестра".
        /// </summary>
        internal static string ERR_REGISTRY
        {
            get
            {
                return ResourceManager.GetString("ERR_REGISTRY", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Нет доступа к реестру: параметры соединения не будут сохранены.".
        /// </summary>
        internal static string ERR_REGISTRY_ACCESS_DENY
        {
            get
            {
                return ResourceManager.GetString("ERR_REGISTRY_ACCESS_DENY", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Ошибка чтения параметров из реестра".
        /// </summary>
        internal static string ERR_REGISTRY_READ
        {
            get
            {
                return ResourceManager.GetString("ERR_REGISTRY_READ", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Не удалось соединиться с".
        /// </summary>
        internal static string ERR_UNABLE_TO_CONNECT
        {
            get
            {
                return ResourceManager.GetString("ERR_UNABLE_TO_CONNECT", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Не задано имя пользователя.".
        /// </summary>
        internal static string ERR_USER_NAME_NOT_SET
        {
            get
            {
                return ResourceManager.GetString("ERR_USER_NAME_NOT_SET", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Соединение".
        /// </summary>
        internal static string TXT_CONNECTING
        {
            get
            {
                return ResourceManager.GetString("TXT_CONNECTING", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Параметры соединения".
        /// </summary>
        internal static string TXT_CONNECTION_PARAMS
        {
            get
            {
                return ResourceManager.GetString("TXT_CONNECTION_PARAMS", resourceCulture);
            }
        }
    }
}
