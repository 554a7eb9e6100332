/*
 * Input error for data that a calculation lacks. The parameter name goes to the ParamName declared
 * on this class, while the base constructor used gets only the message and inner exception, so the
 * base ParamName and Value stay unset.
 */
using System;

namespace Cylevo.CS3.Engine.Common.Exceptions
{
    /// <summary>
    /// Не хватает входных данных для выполнения расчёта.
    /// </summary>
    public class InsufficientInputDataException : InvalidInputDataException
    {
        public string ParamName { get; set; }

        public InsufficientInputDataException(string message = "Не хватает входных данных для выполнения расчёта", string paramName = null, Exception innerException = null) :
            base(message, innerException)
        {
            ParamName = paramName;
        }
    }
}
