using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;

namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls
{
    /// <summary>
    ///  ViewModel for managing instances of a particular entity.
    ///  Provides functionalness for managing entity instances.
    /// </summary>
    /// <typeparam name="TStep">The step in which the entity resides.</typeparam>
    /// <typeparam name="TEntity">The entity whose instances are managed by this ViewModel.</typeparam>
    public abstract class MultiEntityViewModel<TStep, TEntity> : ProtocolStepControlViewModel<TStep>, 
                                                                 IMultiEntityViewModel<TStep, TEntity>
        where TStep : MeasurementStep
        where TEntity : Entity
    {
        private bool _isEnabled = true;
        private RelayCommand _addEntityCommand;
        private RelayCommand _removeEntityCommand;
        private bool _isMultipleEntitiesMode;
        private ObservableCollection<TEntity> _cachedEntities;
        private ProtocolStepViewModel<TStep> _stepViewModel;

        /// <summary>
        /// Subscribes to the step's validation event; the handler is detached in Dispose, so the
        /// step view model does not keep this instance alive.
        /// </summary>
        public MultiEntityViewModel(ProtocolStepViewModel<TStep> stepViewModel) 
                                   : base(stepViewModel)
        {
            SelectedEntities = new ObservableCollection<TEntity>();
            _stepViewModel = stepViewModel;
            _stepViewModel.ValidationErrorsSet += StepViewModel_ValidationErrorsSet;
        }

        /// <summary>
        /// Factory method for creating instances of the new entity to be added to the step.
        /// </summary>
        /// <returns>A new entity to be added to the step.</returns>
        protected abstract TEntity CreateEntityToBeAdded();

        /// <summary>
        /// Notifies the client with the PropertyChanged event that it should update its Editable Entity on its UI.
        /// </summary>
        protected abstract void NotifyEditableEntityChanged();

        /// <summary>
        /// Updates the Editable Entity of the client with the provided wavelength values.
        /// </summary>
        protected abstract void UpdateEditableEntity(TEntity wavelength);

        /// <summary>
        /// Returns the entities of our step in ascending order.
        /// </summary>
        protected abstract IEnumerable<TEntity> GetSortedEntities();

        /// <summary>
        /// Sets the entities of our step.
        /// </summary>
        /// <param name="entities">The entities to be set to our step.</param>
        protected abstract void SetEntities(List<TEntity> entities);


        /// <summary>
        /// Returns true if the editable entity of the client's UI can be added to our step instance.
        /// </summary>
        protected abstract bool CanEditableEntityBeAdded();

        /// <summary>
        /// The entities used by this step.
        /// </summary>
        public ObservableCollection<TEntity> Entities
        {
            get
            {
                // Each read builds a new collection from the model, so changing the returned
                // collection does not change the step until it is assigned back through the
                // setter.
                return new ObservableCollection<TEntity>(GetSortedEntities());
            }
            set
            {
                // While disabled, the model's entities are cleared and cached; writes are ignored
                // so they cannot overwrite that state.
                if (!IsEnabled)
                {
                    return;
                }

                SetEntitiesCollection(value);
            }
        }

        /// <summary>
        /// Returns true if we are managing multiple instances of a entity, false otherwise.
        /// When true, the Entities property will contain all the instances of our Entities.
        /// </summary>
        public bool IsMultipleEntitiesMode
        {
            get
            {
                if (IsEnabled)
                {
                    // The flag is sticky: once the step holds more than one entity, it switches to
                    // multiple mode and a later drop to one entity does not switch it back.
                    _isMultipleEntitiesMode |= Entities.Count > 1;
                }
                return _isMultipleEntitiesMode;
            }

            set
            {
                if (!IsEnabled)
                {
                    return;
                }

                _isMultipleEntitiesMode = value;
                if (!_isMultipleEntitiesMode)
                {
                    // Leaving multiple mode replaces the list with a single entity built from the
                    // editable value, unless exactly one entity is already present.
                    EnsureSingleEntityMode();
                }
                else
                {
                    // Entering multiple mode copies the current single entity into the editor and
                    // clears the list so the user builds it up again.
                    InitializeMultiEntityMode();
                }

                NotifyEditableEntityChanged();
                OnPropertyChanged(() => IsMultipleEntitiesMode);
                OnPropertyChanged(() => IsSingleEntityMode);
            }
        }

        /// <summary>
        /// Returns true if only one instance of the entity can be managed by this step.
        /// When true, the Entities property will either be empty or contain one Entity.
        /// This is an opposite to the IsMultipleEntitiesMode property.
        /// </summary>
        public bool IsSingleEntityMode
        {
            get
            {
                return !IsMultipleEntitiesMode;
            }
        }

        /// <summary>
        /// Returns true if the step's measurement interval can be adjusted, false otherwise.
        /// </summary>
        public bool IsMeasurementIntervalSelectable
        {
            get
            {
                // A measurement interval only makes sense with at least two entities.
                return Entities.Count > 1;
            }
        }

        /// <summary>
        /// The entities belonging to our Entities collection that are selected by the user.
        /// </summary>
        public ObservableCollection<TEntity> SelectedEntities { get; private set; }

        /// <summary>
        /// Whether the content of this ViewModel should be editable or not.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                if (_isEnabled == value)
                {
                    return;
                }

                _isEnabled = value;
                if (_isEnabled)
                {
                    // Re-enabling reapplies the stored mode and restores the entities cached when
                    // disabling, in that order, so the mode change does not act on the restored
                    // list.
                    IsMultipleEntitiesMode = _isMultipleEntitiesMode;
                    SetEntitiesCollection(_cachedEntities);
                }
                else
                {
                    // The cache must be taken before clearing, because Entities reads from the
                    // model.
                    _cachedEntities = Entities;
                    SetEntitiesCollection(null);
                }
                OnPropertyChanged(() => IsEnabled);
            }
        }

        /// <summary>
        /// Command that adds the editable entity to the step.
        /// </summary>
        public RelayCommand AddEntityCommand
        {
            get
            {
                if (_addEntityCommand == null)
                {
                    _addEntityCommand = new RelayCommand(AddEntity, CanAddEntity);
                }
                return _addEntityCommand;
            }
        }

        /// <summary>
        /// Command that removes all selected entities from the step. 
        /// </summary>
        public RelayCommand RemoveEntityCommand
        {
            get
            {
                if (_removeEntityCommand == null)
                {
                    _removeEntityCommand = new RelayCommand(RemoveEntity, CanRemoveEntity);
                }
                return _removeEntityCommand;
            }
        }

        /// <summary>
        /// Returns the first entity of our Steps collection or null if the collection is empty.
        /// </summary>
        protected TEntity SingleEntity
        {
            get
            {
                // Entities is rebuilt on every access, so this reads from the model twice.
                return Entities.Count > 0 ? Entities[0] : null;
            }
            set
            {
                // Assigning replaces every entity with this single one.
                Entities = new ObservableCollection<TEntity> { value };
            }
        }

        /// <summary>
        /// Returns the first entity of our Steps collection.
        /// If the collection is empty, returns a new entity that is not added to it.
        /// </summary>
        protected TEntity SingleEntityOrDummy
        {
            get
            {
                var entity = SingleEntity;
                if (entity != null)
                {
                    return entity;
                }

                // The dummy needs a public parameterless constructor on TEntity and gets a fresh
                // Id on each read, so two reads never return the same dummy.
                entity = (TEntity)Activator.CreateInstance(typeof(TEntity));
                entity.Id = Guid.NewGuid();
                return entity;
            }
        }

        protected override void OnProtocolStepSet()
        {
            // In multiple mode the first entity of the newly set step seeds the editor.
            if (IsMultipleEntitiesMode)
            {
                UpdateEditableEntity(SingleEntity);
            }
            OnPropertyChanged(() => Entities);
            OnPropertyChanged(() => IsMultipleEntitiesMode);
            OnPropertyChanged(() => IsSingleEntityMode);
            NotifyEditableEntityChanged();
        }

        protected override void OnProtocolRulesSet()
        {
            base.OnProtocolRulesSet();
            NotifyEditableEntityChanged();
        }

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Detaches the handler attached in the constructor.
                    _stepViewModel.ValidationErrorsSet -= StepViewModel_ValidationErrorsSet;
                }
            }

            // Call base class implementation.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Adds the editable entity to the step. 
        /// </summary>
        /// <param name="obj">Not used.</param>
        private void AddEntity(object obj)
        {
            // Works on a snapshot, then assigns it back so the model and all dependent
            // notifications update in one place.
            var entities = Entities;
            var newEntity = CreateEntityToBeAdded();
            entities.Add(newEntity);
            Entities = new ObservableCollection<TEntity>(entities);
            SelectedEntities.Clear();
            // Selects only the added entity so it can be removed at once.
            SelectedEntities.Add(newEntity);
        }

        private bool CanAddEntity(object obj)
        {
            return CanEditableEntityBeAdded();
        }

        private void RemoveEntity(object obj)
        {
            var entities = Entities;
            // Drains the selection from the front; items no longer in the list are just dropped
            // from the selection.
            while (SelectedEntities.Count > 0)
            {
                var item = SelectedEntities[0];
                if (entities.Contains(item))
                {
                    entities.Remove(item);                    
                }
                SelectedEntities.RemoveAt(0);
            }
            Entities = entities;
            // After removal the last remaining entity is selected; if the list is empty, the
            // selection stays empty.
            SelectLastEntity();
        }

        private bool CanRemoveEntity(object obj)
        {
            return SelectedEntities.Count > 0;
        }

        private void EnsureSingleEntityMode()
        {
            if (Entities.Count == 1)
            {
                return;
            }

            var entity = CreateEntityToBeAdded();
            // A null result from the factory leaves the entities as they are.
            if (entity == null)
            {
                return;
            }

            Entities = new ObservableCollection<TEntity> { entity };
        }

        private void InitializeMultiEntityMode()
        {
            if (SingleEntity != null)
            {
                UpdateEditableEntity(SingleEntity);
            }
            Entities = new ObservableCollection<TEntity>();
        }

        private void SetEntitiesCollection(ObservableCollection<TEntity> entities)
        {
            // Null is stored as an empty list, never as null in the model.
            SetEntities(entities != null ? entities.ToList() : new List<TEntity>());

            OnPropertyChanged(() => IsMeasurementIntervalSelectable);
            OnPropertyChanged(() => Entities);
            OnPropertyChanged(() => IsMultipleEntitiesMode);
            OnPropertyChanged(() => IsSingleEntityMode);
            NotifyEditableEntityChanged();
            // Raises all dependent notifications after every write, because mode, interval and
            // editor state derive from the entity count.
            OnModelChanged();
        }

        private void SelectLastEntity()
        {
            if (Entities.Count == 0)
            {
                return;
            }

            SelectedEntities.Clear();
            var selectedItem = Entities.LastOrDefault();
            if (selectedItem == null)
            {
                return;
            }
            SelectedEntities.Add(selectedItem);
        }

        /// <summary>
        /// Triggers our view model to check if it has to reconsider running its validation handlers.
        /// </summary>
        private void StepViewModel_ValidationErrorsSet(object sender, ValidationErrorsSetEventArgs e)
        {
            // The step's errors changing can change which validation results apply here, so
            // handlers are re-run.
            ValidationManager.HandlerEngine.RunValidationHandlers();
        }
    }
}
