using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.SessionModule.Protocol.Helpers;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.ViewModels
{
    /// <summary>   A entity view model. </summary>
    public abstract class EntityViewModel<TEntity> : BaseTreeViewModel, IEntityViewModel<TEntity>, INotifyDataErrorInfo
        where TEntity : Entity
    {
        #region Private members

        private readonly EntityValidationManager<TEntity> _validationManager;
        private Entity _model;

        #endregion

        #region Constructor

        /// <summary>   Constructor. </summary>
        /// <param name="model">    The model. </param>
        protected EntityViewModel(Entity model, Guid viewId) : base(viewId)
        {
            // The model is set before ValidationErrors and the validation manager exist, so
            // Initialize and the property notifications raised from OnModelSet run while those are
            // still unset.
            UpdateModel(model);
            ValidationErrors = new Dictionary<string, List<ValidationError>>();
            _validationManager = new EntityValidationManager<TEntity>(this);
            _validationManager.IndependentViewModelPropertyValidated += NotifyErrorChanged;
            // The "ValidationErrors" property is validated by ErrorsValidationHandler, which
            // reports at most one error.
            _validationManager.HandlerEngine.AddValidationHandler("ValidationErrors",
                ErrorsValidationHandler);
        }

        #endregion

        #region Interface

        #region Properties

        /// <summary>   Gets or sets the validation errors. </summary>
        /// <value> The validation errors. </value>
        public IDictionary<string, List<ValidationError>> ValidationErrors
        {
            // ValidationErrors is kept in the base class property store under this name; the
            // string must match Set and the handler registration.
            get { return Get<IDictionary<string, List<ValidationError>>>("ValidationErrors"); }
            set
            {
                Set(value, "ValidationErrors");
                // Replacing the dictionary raises its own change, an ErrorsChanged for every
                // mapped property, and ValidationErrorsSet.
                OnValidationErrorsSet();
            }
        }

        /// <summary>
        ///     Gets a value indicating whether the view model has any validation errors of severity <see cref="Severity.Error" />
        /// </summary>
        /// <value> <c>true</c> if validation error exist, <c>false</c> otherwise. </value>
        public bool HasErrors
        {
            get { return ValidationManager.HasValidationErrors(ValidationErrors); }
        }

        /// <summary>   Gets the model. </summary>
        /// <value> The model. </value>
        public TEntity Model
        {
            get { return GetModel<TEntity>(); }
        }

        /// <summary>   Gets the model or dummy. </summary>
        /// <value> The model or dummy. </value>
        public TEntity ModelOrDummy
        {
            // With no model of type TEntity, a new instance is created on every read and is never
            // stored, so changes to it are lost; TEntity needs a public parameterless constructor.
            get { return Model ?? (TEntity) Activator.CreateInstance(typeof (TEntity)); }
        }
        #endregion

        #region Events

        /// <summary>   Event queue for all listeners interested in ErrorsChanged events. </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>   Event queue for all listeners interested in ValidationErrorsSet events. </summary>
        public event EventHandler<ValidationErrorsSetEventArgs> ValidationErrorsSet;

        /// <summary>   Event queue for all listeners interested in ModelChanged events. </summary>
        public event EventHandler<EventArgs> ModelChanged;

        /// <summary>   Event queue for all listeners interested in ModelSet events. </summary>
        public event EventHandler<EventArgs> ModelSet;

        #endregion

        #region Methods
        #region override methods

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // The handler is detached before the manager is disposed so no validation
                    // event reaches this object afterwards.
                    _validationManager.IndependentViewModelPropertyValidated -= NotifyErrorChanged;
                    _validationManager.Dispose();
                }
            }

            base.Dispose(disposing);
        }
        #endregion

        /// <summary>   Activates the view model and refreshes it. </summary>
        public override void ActivateViewModel()
        {
            base.ActivateViewModel();
        }

        /// <summary>   Raises the OnModelChanged event. </summary>
        public virtual void OnModelChanged()
        {
            if (ModelChanged != null)
            {
                ModelChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>   Gets the error associated to a given <see cref="TEntity" /> property. </summary>
        /// <param name="propertyName"> The property for which the error is returned. </param>
        /// <returns>   A collection of errors. </returns>
        public virtual IEnumerable GetErrors(string propertyName)
        {
            return ValidationManager.GetValidationErrors(propertyName, ValidationErrors);
        }

        /// <summary>   Update model. </summary>
        /// <param name="model">    The model. </param>
        public void UpdateModel(Entity model)
        {
            _model = model;
            OnModelSet();
        }

        /// <summary>   Gets a model. </summary>
        /// <typeparam name="T">    Type of the model. </typeparam>
        /// <returns>   The model. </returns>
        public T GetModel<T>() where T : Entity
        {
            // A model not of type T yields null rather than an exception, so Model is null when
            // the entity type differs from TEntity.
            return _model as T;
        }

        #endregion

        #region On methods

        /// <summary>   Raises the model set event. </summary>
        protected virtual void OnModelSet()
        {
            Initialize();
            // Every public instance property is raised, found by reflection on the runtime type,
            // so properties added in subclasses are covered too.
            NotifyAllPublicPropertiesChanged();
            if (ModelSet != null)
            {
                ModelSet(this, EventArgs.Empty);
            }
        }

        /// <summary>   Initialises this object. </summary>
        protected virtual void Initialize() { }

        #endregion
        #endregion

        #region Non-Interface

        #region Data members

        #region Properties

        /// <summary>   Gets the validation manager. </summary>
        /// <value> The validation manager. </value>
        protected EntityValidationManager<TEntity> ValidationManager
        {
            get { return _validationManager; }
        }

        #endregion
        #endregion

        #region Methods

        #region override methods

        /// <summary>   Gets the name. </summary>
        /// <returns>   The name. </returns>
        protected override string GetName()
        {
            // Only Step models carry their own name; for other models the base name is used.
            var step = GetModel<Step>();
            return step == null ? base.GetName() : step.Name;
        }

        /// <summary>   Sets the name. </summary>
        /// <param name="name">             The name. </param>
        protected override void SetName(string name)
        {
            var step = GetModel<Step>();
            if (step == null)
            {
                base.SetName(name);
            }
            else
            {
                step.Name = name;
            }
        }
        #endregion

        #region On methods

        /// <summary>   Executes the 'mapped errors changed' action. </summary>
        private void NotifyMappedErrorsChanged()
        {
            // Without listeners nothing is raised, so no event argument objects are built.
            if (ErrorsChanged == null)
            {
                return;
            }
            foreach (var propertyName in _validationManager.ViewModelPropertyNames)
            {
                ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
            }
        }

        /// <summary>   Notifies the error changed. </summary>
        /// <param name="sender">   Source of the event. </param>
        /// <param name="e">        Validation event information. </param>
        private void NotifyErrorChanged(object sender, App.WpfUI.Common.Validations.PropertyValidationEvent e)
        {
            if (ErrorsChanged != null)
            {
                ErrorsChanged(this, new DataErrorsChangedEventArgs(e.PropertyName));
            }
        }

        /// <summary>   Handles the errors validation requested action. </summary>
        /// <returns>   A List&lt;ValidationError&gt; </returns>
        private List<ValidationError> ErrorsValidationHandler()
        {
            // Takes the first list holding an Error-severity entry and returns its first item,
            // which may itself be a lower-severity entry; null means no errors.
            var errors =
                ValidationErrors.Values.FirstOrDefault(
                    errorList => errorList.Any(error => error.Severity == Severity.Error));
            return errors == null ? null : errors.Take(1).ToList();
        }

        /// <summary>   Raises the validation errors set event. </summary>
        private void OnValidationErrorsSet()
        {
            OnPropertyChanged(() => ValidationErrors);
            NotifyMappedErrorsChanged();
            if (ValidationErrorsSet != null)
            {
                ValidationErrorsSet(this, new ValidationErrorsSetEventArgs());
            }
        }

        /// <summary>   Updates all all public properties. </summary>
        private void NotifyAllPublicPropertiesChanged()
        {
            var propertyNames = GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public).Select(pi => pi.Name).ToList();
            foreach (var propertyName in propertyNames)
            {
                OnPropertyChanged(propertyName);
            }
        }
        #endregion
        #endregion
        #endregion
    }
}
