using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Cylevo.CS3.Model.Common.DataAnnotation
{
    public static class Extension
    {
        /// <summary>
        /// Validates element
        /// </summary>
        /// <param name="obj">Validated object</param>
        /// <param name="throwException">True - throws exception.
        /// False - returns validation result, if element was not validated
        /// </param>
        /// <returns>If <param name="throwException"></param> is false,
        ///  returns validation result, if element was not validated
        /// else throws validation exception
        /// </returns>
        public static ValidationResult Validate(this object obj, bool throwException = true)
        {
            var results = new List<ValidationResult>();
            var context = new ValidationContext(obj);

            // All attributes are checked, not only Required. In throwing mode a
            // ValidationException is raised on failure. Otherwise only the first failure is
            // returned and the rest are dropped.
            if (throwException)
                Validator.ValidateObject(obj, context, true);
            else
            {
                Validator.TryValidateObject(obj, context, results, true);
                if (results.Count > 0)
                    return results[0];
            }

            return ValidationResult.Success;
        }
    }
}
