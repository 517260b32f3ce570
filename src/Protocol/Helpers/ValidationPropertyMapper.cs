using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.SessionModule.Protocol.Helpers.Interfaces;
using Brimerel.MIP.UI.App.WpfUI.Common;

namespace Brimerel.MIP.UI.SessionModule.Protocol.Helpers
{
    /// <summary>
    /// Keeps a two-way map between view model property names and entity property names, so entity
    /// errors keyed by entity property can be shown on view model fields.
    /// </summary>
    public class ValidationPropertyMapper<TEntity> : IValidationPropertyMapper where TEntity : Entity
    {
        private readonly Type _viewModelType;

        private readonly IDictionary<string, string> _viewModelPropertyToEntityPropertyMap = new Dictionary<string, string>();

        private readonly IDictionary<string, string> _entityPropertyToViewModelPropertyMap = new Dictionary<string, string>();

        public ValidationPropertyMapper(ViewModelBase viewModel)
        {
            _viewModelType = viewModel.GetType();
        }

        /// <summary>
        /// The names of the view model properties to map
        /// </summary>
        public IList<string> ViewModelPropertyNames
        {
            get
            {
                return _viewModelPropertyToEntityPropertyMap.Keys.ToList();
            }
        }

        /// <summary>
        /// Gets the view model property name given a protocol step entity property name
        /// </summary>
        public string GetViewModelPropertyName(string entityPropertyName)
        {
            string viewModelPropertyName;
            _entityPropertyToViewModelPropertyMap.TryGetValue(entityPropertyName, out viewModelPropertyName);
            return viewModelPropertyName;
        }

        /// <summary>
        /// Gets the protocol step entity property name given a view model property name
        /// </summary>
        public string GetEntityPropertyName(string viewModelPropertyName)
        {
            string entityPropertyName;
            _viewModelPropertyToEntityPropertyMap.TryGetValue(viewModelPropertyName, out entityPropertyName);
            return entityPropertyName;
        }

        /// <summary>
        /// Adds a new mapping between a view model property and a protocol step entity property
        /// </summary>
        /// <param name="viewModelPropertyName">The name of the view model property to map.</param>
        /// <param name="entityPropertyName">The name of the entity property to map.</param>
        public void AddPropertyMapping(string viewModelPropertyName, string entityPropertyName)
        {
            AddPropertyMapping(viewModelPropertyName, entityPropertyName, typeof(TEntity));
        }

        /// <summary>
        /// Adds a new mapping between a view model property and an entity object property
        /// </summary>
        /// <param name="viewModelPropertyName">The name of the view model property to map.</param>
        /// <param name="entityPropertyName">The name of the entity property to map.</param>
        /// <param name="entityType">The type of the entity object that contains the entity property.</param>
        public void AddPropertyMapping(string viewModelPropertyName, string entityPropertyName, Type entityType)
        {
            // Both names are checked by reflection at mapping time, so a misspelled name throws at
            // setup rather than silently never showing errors.
            VerifyPropertyName(_viewModelType, viewModelPropertyName);
            VerifyPropertyName(entityType, entityPropertyName);

            // A later mapping overwrites an earlier one for the same key, but the old entry in the
            // reverse map is not removed, so the two maps can then disagree.
            _viewModelPropertyToEntityPropertyMap[viewModelPropertyName] = entityPropertyName;
            _entityPropertyToViewModelPropertyMap[entityPropertyName] = viewModelPropertyName;
        }

        public bool HasValidationErrors(IDictionary<string, List<ValidationError>> errors)
        {
            var entityProperties = _entityPropertyToViewModelPropertyMap.Keys;
            // Only error keys that match a mapped entity property count; errors on unmapped
            // properties are ignored.
            return errors.Keys.Any(errorStepProperty => entityProperties.Contains(errorStepProperty));
        }

        public IList<ValidationError> GetValidationErrors(string viewModelPropertyName, IDictionary<string, List<ValidationError>> errors)
        {
            if (viewModelPropertyName == null)
            {
                return null;
            }

            string entityPropertyName;
            if (!_viewModelPropertyToEntityPropertyMap.TryGetValue(viewModelPropertyName, out entityPropertyName))
            {
                return null;
            }

            List<ValidationError> entityErrors;
            if (!errors.TryGetValue(entityPropertyName, out entityErrors))
            {
                return null;
            }

            // At most the first error of the property is returned, so a field shows one message
            // even when the entity reports several.
            return entityErrors.Take(1).ToList();
        }

        /// <summary>
        /// Verifies the specified type contains a readable property with the given name
        /// </summary>
        private void VerifyPropertyName(Type type, string propertyName)
        {
            // Type.GetProperty finds only public properties and throws AmbiguousMatchException if
            // the name is overloaded, for example by hiding.
            PropertyInfo propertyInfo = type.GetProperty(propertyName);
            if (propertyInfo == null || !propertyInfo.CanRead)
            {
                throw new Exception("Cannot map validation property: type '" + type + "' does not contain property '" + propertyName + "'");
            }
        }
    }
}
