using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Validations;

namespace Brimerel.MIP.UI.SessionModule.Protocol.Helpers
{
    /// <summary>
    /// This object manages the validation of an Entity. It defines the mapping between the view model properties and the entity properties, and merges the corresponding errors into a common pool
    /// </summary>
    public class EntityValidationManager<TEntity> where TEntity : Entity
    {
        #region Members

        private readonly ViewModelBase _viewModel;

        private readonly ValidationPropertyMapper<TEntity> _propertyMapper;

        private readonly ValidationHandlerEngine<ValidationError> _validationHandlerEngine;

        #endregion

        #region Public methods

        /// <summary>
        /// The mapper and the handler engine are both built from the same view model, so mapped and
        /// independently validated properties are looked up against one type.
        /// </summary>
        public EntityValidationManager(ViewModelBase viewModel)
        {
            _viewModel = viewModel;
            _propertyMapper = new ValidationPropertyMapper<TEntity>(viewModel);
            _validationHandlerEngine = new ValidationHandlerEngine<ValidationError>(viewModel);
            // Handler-engine events are re-raised with this manager as sender; Dispose must run to
            // remove this subscription.
            _validationHandlerEngine.ViewModelPropertyValidated += OnIndependentPropertyValidated;
        }

        public event EventHandler<PropertyValidationEvent> IndependentViewModelPropertyValidated;

        /// <summary>
        /// Gets the property mapper object to configure the link between view model and entity properties
        /// </summary>
        public ValidationPropertyMapper<TEntity> PropertyMapper
        {
            get
            {
                return _propertyMapper;
            }
        }

        /// <summary>
        /// Gets the handler engine object to configure the specific validation rules for the view model properties
        /// </summary>
        public ValidationHandlerEngine<ValidationError> HandlerEngine
        {
            get
            {
                return _validationHandlerEngine;
            }
        }


        /// <summary>
        /// Returns the view model properties that are linked to an Entity property.
        /// </summary>
        public IList<string> ViewModelPropertyNames
        {
            get
            {
                return _propertyMapper.ViewModelPropertyNames;
            }
        }

        /// <summary>
        /// Verifies if the associated step has Validation Errors, according to the validation rules of the step entity.
        /// </summary>
        /// <param name="errors">The validation errors collection to determine the validation result.</param>
        public bool HasValidationErrors(IDictionary<string, List<ValidationError>> errors)
        {
            // True if any mapped entity property has an error in the given collection, or if the
            // handler engine holds an error of its own.
            return _propertyMapper.HasValidationErrors(errors) || _validationHandlerEngine.HasValidationErrors();
        }

        /// <summary>
        /// Returns validation errors for a particular view model property
        /// </summary>
        /// <param name="viewModelPropertyName"></param>
        /// <param name="errors">The validation errors collection to determine the validation result.</param>
        public IList<ValidationError> GetValidationErrors(string viewModelPropertyName, IDictionary<string, List<ValidationError>> errors)
        {
            // A null name has no errors from either source.
            if (viewModelPropertyName == null)
            {
                return null;
            }

            // Errors mapped from the entity take precedence; the handler engine is consulted only
            // when the mapper returns null or an empty list.
            var result = _propertyMapper.GetValidationErrors(viewModelPropertyName, errors);
            if (result != null && result.Count > 0)
            {
                return result;
            }

            return _validationHandlerEngine.GetValidationErrors(viewModelPropertyName);
        }

        /// <summary>
        /// Not an IDisposable implementation, so callers have to invoke it explicitly to detach
        /// from the handler engine.
        /// </summary>
        public void Dispose()
        {
            _validationHandlerEngine.ViewModelPropertyValidated -= OnIndependentPropertyValidated;
        }

        private void OnIndependentPropertyValidated(object sender, PropertyValidationEvent e)
        {
            // A new event object carrying only the property name is raised, so subscribers see
            // this manager as sender rather than the engine.
            if (IndependentViewModelPropertyValidated != null)
            {
                IndependentViewModelPropertyValidated(this, new PropertyValidationEvent(e.PropertyName));
            }
        }

        #endregion
    }
}
