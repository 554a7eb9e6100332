using System;

namespace Cylevo.CS3.Engine.Common.Exceptions
{
    /// <summary>
    /// Некорректные настройки в системе.
    /// </summary>
    public class InvalidSettingValue : Exception
    {
        /// <summary>
        /// Имя некорректной настройки.
        /// </summary>
        public string SettingName { get; set; }

        /// <summary>
        /// Значение некорректной настройки.
        /// </summary>
        public object Value { get; set; }


        /// <param name="message">Описание проблемы.</param>
        /// <param name="innerException">Внутреннее исключение, вызвавшее текущее исключение.</param>
        public InvalidSettingValue(string message = "Некорректные настройки", Exception innerException = null) :
            base(message, innerException)
        { }

        /// <param name="message">Описание проблемы.</param>
        /// <param name="settingName">Имя некорректной настройки.</param>
        /// <param name="innerException">Внутреннее исключение, вызвавшее текущее исключение.</param>
        /// <param name="value">Значение некорректной настройки.</param>
        public InvalidSettingValue(string message = "Некорректные настройки", string settingName = null, Exception innerException = null, object value = null) :
            base(message, innerException)
        {
            SettingName = settingName;
            Value = value;
        }
    }

}
