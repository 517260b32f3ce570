/*
 * Base view model for a control that edits one entity through its tree view model and reports that
 * entity's validation errors through INotifyDataErrorInfo. The errors live on the entity view
 * model, and HasErrors and GetErrors read them through an EntityValidationManager built around
 * this instance. When the entity view model signals that errors were set, ErrorsChanged is raised
 * for every property name the manager knows. When the manager validates a single independent
 * property, only that name is raised. Dispose detaches both subscriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Validations;
using Brimerel.MIP.UI.SessionModule.Protocol.Helpers;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.ViewModels
{
    public abstract class EntityControlViewModel<TViewModel, TEntity> : ViewModelBase, INotifyDataErrorInfo
        where TViewModel : BaseTreeViewModel, IEntityViewModel<TEntity> where TEntity : Entity
    {
        #region Constructors

        public EntityControlViewModel(TViewModel entityViewModel) : this(entityViewModel, Guid.Empty) { }

        public EntityControlViewModel(TViewModel entityViewModel, Guid viewId) : base(viewId)
        {
            // The entity view model must not be null: it is cast and subscribed to at once, and
            // the validation manager is constructed with this instance.
            EntityViewModel = entityViewModel;
            ((IEntityViewModel) EntityViewModel).ValidationErrorsSet += NotifyErrorsChanged;
            _validationManager = new EntityValidationManager<TEntity>(this);
            _validationManager.IndependentViewModelPropertyValidated += NotifyErrorChanged;
        }
        #endregion

        #region Events

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
   
        public event EventHandler<EventArgs> ModelChanged;

        #endregion

        #region Properties

        /// <summary>
        /// True when the manager finds errors in the entity view model's current ValidationErrors.
        /// It is computed on each read, unlike HasValidationErrors, which is a stored value.
        /// </summary>
        public bool HasErrors => ValidationManager.HasValidationErrors(((IEntityViewModel)EntityViewModel).ValidationErrors);

        public bool HasValidationErrors
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Represents the viewmodel for the entity.
        /// </summary>
        public TViewModel EntityViewModel { get; private set; }

        /// <summary>
        /// Retrieves the Model instance of the EntityViewModel.
        /// </summary>
        public TEntity Model => EntityViewModel.Model;

        /// <summary>
        /// Gets the model in the EntityViewModel or the dummy value if the model is null.
        /// </summary>
        public TEntity ModelOrDummy => EntityViewModel.ModelOrDummy;
        
        protected EntityValidationManager<TEntity> ValidationManager => _validationManager;
        #endregion

        #region Overrides and virtual methods

        public virtual void Initialize()
        {
            // Errors set on the entity view model before this control subscribed raised no event
            // for it, so they are announced here once.
            if(EntityViewModel.ValidationErrors != null)
                NotifyErrorsChanged();
        }

        public IEnumerable GetErrors(string propertyName)
        {
            return ValidationManager.GetValidationErrors(propertyName, EntityViewModel.ValidationErrors);
        }
        
        protected virtual void NotifyErrorsChanged()
        {
            // Copies the delegate before the null check so an unsubscribe on another thread cannot
            // null it between the check and the call. One event per known property name lets the
            // binding engine query each property again.
            var handler = ErrorsChanged;
            if (handler != null)
            {
                foreach (var propertyName in _validationManager.ViewModelPropertyNames)
                    handler(this, new DataErrorsChangedEventArgs(propertyName));
            }
        }
        
        protected virtual void OnModelChanged()
        {
            var handler = ModelChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        #endregion
        #region IDisposable overrides

        /// <summary>
        /// Detaches from the entity view model and the manager so their events no longer reach this
        /// instance, then disposes the manager; base.Dispose runs in every case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    ((IEntityViewModel) EntityViewModel).ValidationErrorsSet -= NotifyErrorsChanged;
                    _validationManager.IndependentViewModelPropertyValidated -= NotifyErrorChanged;
                    _validationManager.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Private methods

        private void NotifyErrorsChanged(object sender, ValidationErrorsSetEventArgs e)
        {
            NotifyErrorsChanged();
        }

        private void NotifyErrorChanged(object sender, PropertyValidationEvent e)
        {
            if (ErrorsChanged != null)
                ErrorsChanged(this, new DataErrorsChangedEventArgs(e.PropertyName));
        }
        #endregion

        #region Fields

        IDictionary<string, List<ValidationError>> _errors = new Dictionary<string, List<ValidationError>>();
        private EntityValidationManager<TEntity> _validationManager;
        #endregion
    }
}
