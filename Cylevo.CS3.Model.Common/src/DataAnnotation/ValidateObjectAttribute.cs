/*
 * Attribute that validates a property's object value recursively, checking all its properties.
 * Null passes. Any failures are wrapped in one CompositeValidationResult whose message names the
 * property's display name.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Cylevo.CS3.Model.Common.DataAnnotation
{
    public class ValidateObjectAttribute : ValidationAttribute
    {
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();

            if (value == null)
                return ValidationResult.Success;

            var context = new ValidationContext(value, null, null);
            // validateAllProperties is true, so rules other than Required on the child are checked
            // as well; the child's own ValidateObject-tagged properties recurse further.
            Validator.TryValidateObject(value, context, results, true);

            if (results.Count == 0)
                return ValidationResult.Success;

            var compositeResult = new CompositeValidationResult(
                              $"Валидация для  свойства {validationContext.DisplayName} не прошла!");
            results.ForEach((validationResult) => compositeResult.AddResult(validationResult));

            return compositeResult;
        }
    }
}
