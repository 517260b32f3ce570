using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimerel.MIP.Platform.Domain
{
    /// <summary>
    /// How severe a validation error or a log entry is, mildest first.
    /// </summary>
    public enum Severity
    {
        /// <summary>No problem; a notice.</summary>
        Ok,
        /// <summary>A warning.</summary>
        Warning,
        /// <summary>An error.</summary>
        Error,
        /// <summary>The data is not valid at all.</summary>
        Invalid,
    }

    /// <summary>
    /// Where a validation error was found.
    /// </summary>
    public enum ValidationErrorCategory
    {
        /// <summary>A property value.</summary>
        PropertyError,
        /// <summary>The meaning of a property value.</summary>
        PropertySemantic,
        /// <summary>A business rule.</summary>
        BusinessRule,
        /// <summary>The protocol as a whole.</summary>
        Protocol,
        /// <summary>A view model.</summary>
        ViewModel,
        /// <summary>Invalid data.</summary>
        Invalid,
    }

    /// <summary>
    /// A validation error of a step or of one of its properties.
    /// </summary>
    [Serializable]
    public class ValidationError
    {
        /// <summary>Gets or sets the category.</summary>
        public ValidationErrorCategory Category { get; set; }

        /// <summary>Gets or sets the message.</summary>
        public string Message { get; set; }

        /// <summary>Gets or sets the name of the property in error.</summary>
        public string Property { get; set; }

        /// <summary>Gets or sets the severity.</summary>
        public Severity Severity { get; set; }

        /// <summary>Gets or sets the step in error.</summary>
        public Guid StepId { get; set; }

        /// <summary>Gets or sets the step whose state caused the error, if another than <see cref="StepId"/>.</summary>
        public Guid StepCausingError { get; set; }

        /// <summary>Gets or sets the index of the collection item in error.</summary>
        public int CollectionIndex { get; set; }

        /// <summary>Gets or sets the id of the sample group that a calculation error belongs to.</summary>
        public Guid SampleGroup { get; set; }
    }

    /// <summary>
    /// Extension methods of validation error lists.
    /// </summary>
    public static class ValidationErrorExtensions
    {
        /// <summary>Returns a list holding only the most severe error (the first of equals), or an empty list.</summary>
        public static List<ValidationError> TakeSingleMostSevere(this List<ValidationError> errors)
        {
            return errors.OrderByDescending(e => e.Severity).Take(1).ToList();
        }
    }
}
