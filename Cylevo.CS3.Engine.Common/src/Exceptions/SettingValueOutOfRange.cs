namespace Cylevo.CS3.Engine.Common.Exceptions
{
    /// <summary>
    /// Значение настройки выходит из допустимого диапазона.
    /// </summary>
    public class SettingValueOutOfRange : InvalidSettingValue
    {
        /// <summary>
        /// Нижняя граница диапазона.
        /// </summary>
        public object FromValue { get; set; }

        /// <summary>
        /// Верхняя граница диапазона.
        /// </summary>
        public object ToValue { get; set; }

        /// <param name="message">Описание проблемы.</param>
        /// <param name="settingName">Имя некорректной настройки.</param>
        /// <param name="value">Значение некорректной настройки.</param>
        /// <param name="fromValue">Нижняя граница диапазона.</param>
        /// <param name="toValue">Верхняя граница диапазона.</param>
        public SettingValueOutOfRange(string message = "Значение настройки выходит за допустимые пределы", string settingName = null, object value = null, object fromValue = null, object toValue = null) :
            base(message, settingName, null, value)
        {
            FromValue = fromValue;
            ToValue = toValue;
        }
    }
}
