using System;

namespace Cylevo.CS3.Model.Common
{
    /// <summary>
    /// Исключительная ситуация "Нарушение ограничений методики"
    /// </summary>
    public class ConstraintViolationException : Exception
    {
        /// <summary>
        /// Получает или задает имя параметра, который привел к исключительной ситуации
        /// </summary>
        public string ParamName { get; set; }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ConstraintViolationException"/>
        /// </summary>
        public ConstraintViolationException(string message = "Нарушение ограничений методики", Exception innerException = null)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ConstraintViolationException"/>
        /// с учетом имени параметра, который привел к исключительной ситуации
        /// </summary>
        public ConstraintViolationException(string message, string paramName, Exception innerException = null)
            : base(message, innerException)
        {
            ParamName = paramName;
        }
    }
}
