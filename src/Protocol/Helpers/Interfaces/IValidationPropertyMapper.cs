/*
 * Contract that pairs view model property names with protocol step property names. It takes an
 * error dictionary keyed by strings and answers, by view model property name, whether errors exist
 * and which ones apply.
 */
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.UI.SessionModule.Protocol.Helpers.Interfaces
{
    public interface IValidationPropertyMapper
    {
        IList<string> ViewModelPropertyNames { get; }

        void AddPropertyMapping(string viewModelPropertyName, string protocolStepPropertyName);

        bool HasValidationErrors(IDictionary<string, List<ValidationError>> errors);

        IList<ValidationError> GetValidationErrors(string viewModelPropertyName, IDictionary<string, List<ValidationError>> errors);
    }
}
