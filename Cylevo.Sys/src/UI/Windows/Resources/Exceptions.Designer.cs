//------------------------------------------------------------------------------
// Типизированный класс ресурсов Cylevo.Sys.UI.Windows.Resources.Exceptions (в стиле кода, создаваемого ResXFileCodeGenerator).
//------------------------------------------------------------------------------

namespace Cylevo.Sys.UI.Windows.Resources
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
                    resourceMan = new global::System.Resources.ResourceManager("Cylevo.Sys.UI.Windows.Resources.Exceptions", typeof(Exceptions).Assembly);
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
        ///   Ищет локализованную строку, похожую на "Строка не найдена.".
        /// </summary>
        internal static string Str_ComboBoxGrid_RowNotFound
        {
            get
            {
                return ResourceManager.GetString("Str_ComboBoxGrid_RowNotFound", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Ошибка соединения".
        /// </summary>
        internal static string Str_DbConnectionDialog_ConnectionErrorCaption
        {
            get
            {
                return ResourceManager.GetString("Str_DbConnectionDialog_ConnectionErrorCaption", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Не удалось установить соединение с базой данных.".
        /// </summary>
        internal static string Str_DbConnectionDialog_ConnectionErrorText
        {
            get
            {
                return ResourceManager.GetString("Str_DbConnectionDialog_ConnectionErrorText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "exception".
        /// </summary>
        internal static string Str_ErrorReportForm_ArgumentNullException
        {
            get
            {
                return ResourceManager.GetString("Str_ErrorReportForm_ArgumentNullException", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "В приложении {0} произошла ошибка.".
        /// </summary>
        internal static string Str_ErrorReportForm_RegistryEntryCaption
        {
            get
            {
                return ResourceManager.GetString("Str_ErrorReportForm_RegistryEntryCaption", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Ошибка чтения настроек из реестра.".
        /// </summary>
        internal static string Str_ErrorReportForm_RegistryReadError
        {
            get
            {
                return ResourceManager.GetString("Str_ErrorReportForm_RegistryReadError", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Сведения о системе:".
        /// </summary>
        internal static string Str_ErrorReportForm_RegistrySystemInfo
        {
            get
            {
                return ResourceManager.GetString("Str_ErrorReportForm_RegistrySystemInfo", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Ошибка записи настроек в реестр.".
        /// </summary>
        internal static string Str_ErrorReportForm_RegistryWriteError
        {
            get
            {
                return ResourceManager.GetString("Str_ErrorReportForm_RegistryWriteError", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Нет доступа к папке {0}.".
        /// </summary>
        internal static string Str_FileConnectionUserControl_AccessException
        {
            get
            {
                return ResourceManager.GetString("Str_FileConnectionUserControl_AccessException", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Недостаточно прав для создания папки.".
        /// </summary>
        internal static string Str_FileConnectionUserControl_CreateFolderAccessException
        {
            get
            {
                return ResourceManager.GetString("Str_FileConnectionUserControl_CreateFolderAccessException", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Не удалось создать папку.".
        /// </summary>
        internal static string Str_FileConnectionUserControl_CreateFolderException
        {
            get
            {
                return ResourceManager.GetString("Str_FileConnectionUserControl_CreateFolderException", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Не удалось выполнить удаление.".
        /// </summary>
        internal static string Str_FileConnectionUserControl_DeleteException
        {
            get
            {
                return ResourceManager.GetString("Str_FileConnectionUserControl_DeleteException", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Удалить файл &quot;{0}&quot;?".
        /// </summary>
        internal static string Str_FileConnectionUserControl_DeleteFile
        {
            get
            {
                return ResourceManager.GetString("Str_FileConnectionUserControl_DeleteFile", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Удалить папку &quot;{0}&quot; со всем содержимым?".
        /// </summary>
        internal static string Str_FileConnectionUserControl_DeleteFolder
        {
            get
            {
                return ResourceManager.GetString("Str_FileConnectionUserControl_DeleteFolder", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Недостаточно прав для удаления.".
        /// </summary>
        internal static string Str_FileConnectionUserControl_DeleteUnauthorizedAccessException
        {
            get
            {
                return ResourceManager.GetString("Str_FileConnectionUserControl_DeleteUnauthorizedAccessException", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Сетевой путь {0} не найден.{1}Проверьте имя компьютера.".
        /// </summary>
        internal static string Str_FileConnectionUserControl_NetworkPathNotFound
        {
            get
            {
                return ResourceManager.GetString("Str_FileConnectionUserControl_NetworkPathNotFound", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Файл".
        /// </summary>
        internal static string Str_FileConnectionUserControl_PlaceName
        {
            get
            {
                return ResourceManager.GetString("Str_FileConnectionUserControl_PlaceName", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Недостаточно прав для доступа к папке {0}.".
        /// </summary>
        internal static string Str_FileConnectionUserControl_UnauthorizedAccessException
        {
            get
            {
                return ResourceManager.GetString("Str_FileConnectionUserControl_UnauthorizedAccessException", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Файл справки не найден.".
        /// </summary>
        internal static string Str_Help_HelpFileNotFound
        {
            get
            {
                return ResourceManager.GetString("Str_Help_HelpFileNotFound", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Укажите имя файла лицензии.".
        /// </summary>
        internal static string Str_LicensingForm_EmptyFileNameErrorMessage
        {
            get
            {
                return ResourceManager.GetString("Str_LicensingForm_EmptyFileNameErrorMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Не задан файл лицензии".
        /// </summary>
        internal static string Str_LicensingForm_EmptyFileNameErrorTitle
        {
            get
            {
                return ResourceManager.GetString("Str_LicensingForm_EmptyFileNameErrorTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Указанный файл лицензии не существует.".
        /// </summary>
        internal static string Str_LicensingForm_FileNotFoundErrorMessage
        {
            get
            {
                return ResourceManager.GetString("Str_LicensingForm_FileNotFoundErrorMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Файл не найден".
        /// </summary>
        internal static string Str_LicensingForm_FileNotFoundErrorTitle
        {
            get
            {
                return ResourceManager.GetString("Str_LicensingForm_FileNotFoundErrorTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Не удалось сохранить изображение в файл {0}.".
        /// </summary>
        internal static string Str_PreviewControl_SaveToFileException
        {
            get
            {
                return ResourceManager.GetString("Str_PreviewControl_SaveToFileException", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Ошибка ввода".
        /// </summary>
        internal static string Str_UIControlConstraints_EditBallonTitle
        {
            get
            {
                return ResourceManager.GetString("Str_UIControlConstraints_EditBallonTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Введите значение.".
        /// </summary>
        internal static string Str_UIControlConstraints_EnterValueMessage
        {
            get
            {
                return ResourceManager.GetString("Str_UIControlConstraints_EnterValueMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Элемент управления не является текстовым полем.".
        /// </summary>
        internal static string Str_UIControlConstraints_GetValueException
        {
            get
            {
                return ResourceManager.GetString("Str_UIControlConstraints_GetValueException", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Введите число.".
        /// </summary>
        internal static string Str_UIControlConstraints_InvalidNumberMessage
        {
            get
            {
                return ResourceManager.GetString("Str_UIControlConstraints_InvalidNumberMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Значение должно быть от {0} до {1}.".
        /// </summary>
        internal static string Str_UIControlConstraints_OutOfRangeMessage
        {
            get
            {
                return ResourceManager.GetString("Str_UIControlConstraints_OutOfRangeMessage", resourceCulture);
            }
        }
    }
}
