/*
 * Validation result that carries a main error message plus a list of nested results.
 * ValidateObjectAttribute fills it with the per-property failures of a child object.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Cylevo.CS3.Model.Common.DataAnnotation
{
    public class CompositeValidationResult : ValidationResult
    {
        /// <summary>
        /// Filled only through AddResult, in insertion order; Results exposes this same list rather
        /// than a copy.
        /// </summary>
        private readonly List<ValidationResult> _results = new List<ValidationResult>();
        protected CompositeValidationResult(ValidationResult validationResult) : base(validationResult)
        {
        }

        public CompositeValidationResult(string errorMessage) : base(errorMessage)
        {
        }

        public CompositeValidationResult(string errorMessage, IEnumerable<string> memberNames)
            : base(errorMessage, memberNames)
        {
        }

        public void AddResult(ValidationResult validationResult)
        {
            _results.Add(validationResult);
        }

        public IEnumerable<ValidationResult> Results
        {
            get { return _results; }
        }
    }
}
