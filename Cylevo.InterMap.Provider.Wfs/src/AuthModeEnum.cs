namespace Cylevo.InterMap.Provider.Wfs
{
    /// <summary>
    /// Способ авторизации на WFS-сервере.
    /// </summary>
    public enum AuthModeEnum
    {
        /// <summary>
        /// HTTP Basic: пользователь и пароль в заголовке запроса
        /// </summary>
        Basic,

        /// <summary>
        /// Маркер доступа ГИС-сервера, добавляемый к запросу параметром token
        /// </summary>
        CorClassToken
    }
}
