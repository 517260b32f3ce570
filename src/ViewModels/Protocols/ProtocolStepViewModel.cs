using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.SessionModule.Protocol.Helpers;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.Protocol.Interfaces;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces.Protocols;
using System.Linq.Expressions;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.UserControls;
using Brimerel.MIP.Platform.Common;
using GongSolutions.Wpf.DragDrop;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.App.WpfUI.Common;

namespace Brimerel.MIP.UI.SessionModule.ViewModels.Protocols
{
    /// <summary>
    /// The base view model for all protocol step view models.
    /// This is an entity view model that also holds the <see cref="IProtocolRules"/> implementation for 
    /// the current device.
    /// </summary>
    /// <typeparam name="T">Type of the model for this ViewModel</typeparam>
    public class ProtocolStepViewModel<T> : EntityViewModel<T>, IProtocolStepViewModel, IRenameable
        where T : ProtocolStep
    {
        private ProtocolStepControlViewModelFactory<T> _controlViewModelFactory;

        /// <summary>
        /// Initializes a new instance of the ProtocolStepViewModel class.
        /// </summary>
        /// <param name="step">The wrapped <see cref="ProtocolStep"/> model.</param>
        /// <param name="viewId">The view unique id.</param>
        public ProtocolStepViewModel(ProtocolStep step, Guid viewId)
            : base(step, viewId)
        {
            _controlViewModelFactory = new ProtocolStepControlViewModelFactory<T>(this);

            // initialize
            EditableName = new EditableNameViewModel(this);
            // Starts busy; the flag is expected to be cleared elsewhere once the step is ready.
            IsBusy = true;
            IsRemovable = true;
            MoveDownCommand = new RelayCommand(x => MoveDown());
            MoveUpCommand = new RelayCommand(x => MoveUp());

            // hook events
            ParentChanged += OnParentChanged;
        }

        /// <summary>
        /// Raised when the ProtocolRules have been set.
        /// </summary>
        public event EventHandler<EventArgs> ProtocolRulesSet;

        /// <summary>
        /// Occurs when the move down command has been invoked.
        /// </summary>
        public event EventHandler<EventArgs> MoveDownRequested;

        /// <summary>
        /// Occurs when the move up command has been invoked.
        /// </summary>
        public event EventHandler<EventArgs> MoveUpRequested;

        /// <summary>
        /// Gets or sets the protocol manager.
        /// Manages rules about children/parents/etc.
        /// </summary>
        public IStepManager ProtocolManager
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the wrapped <see cref="ProtocolStep"/> instance from the <see cref="EntityViewModel{T}.Model"/>.
        /// </summary>
        public ProtocolStep ProtocolStep
        {
            get
            {
                return GetModel<T>();
            }
        }

        /// <summary>
        /// Gets or sets the protocol rules.
        /// </summary>
        public IProtocolRules ProtocolRules
        {
            get
            {
                return Get<IProtocolRules>();
            }
            set
            {
                // Stores the rules before activation and initialization because both read them
                // back through this property.
                Set(value);
                if (IsActive)
                {
                    ActivateViewModel();
                }
                InitializeProtocolStep();
                OnPropertyChanged();
                // Raised last so handlers see a step whose rules are already applied and
                // initialized.
                if (ProtocolRulesSet != null)
                {
                    ProtocolRulesSet(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Gets the <see cref="IEditableTextViewModel" /> holding the editable name and
        /// additionally hold the logic implementation in order to provide a alternate mode for this
        /// type of property.
        /// </summary>
        public IEditableTextViewModel EditableName
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the move down command.
        /// </summary>
        public RelayCommand MoveDownCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the move up command.
        /// </summary>
        public RelayCommand MoveUpCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets if the step can move down.
        /// </summary>
        public bool CanMoveDown
        {
            // no calculation, simply put the value in
            get
            {
                return Get<bool>();
            }
            set
            {
                Set(value);
            }
        }

        /// <summary>
        /// Gets if the step can move up.
        /// </summary>
        public bool CanMoveUp
        {
            get
            {
                // no calculation, simply put the value in
                return Get<bool>();
            }
            set
            {
                Set(value);
            }
        }

        public ISessionExecutor SessionExecutor { get; set; }

        /// <summary>
        /// The ProtocolRootViewModel, the parent view of the ProtocolStepViewModel
        /// </summary>
        protected ProtocolRootViewModel ProtocolRootViewModel
        {
            get
            {
                // the type of the parent could be different due to editable protocol step names.
                IBaseTreeViewModel parent = Parent;
                // Walks up past intermediate parents (for example name-editing wrappers) until the
                // root is found; null when the step is detached.
                while (parent != null && !(parent is ProtocolRootViewModel))
                {
                    parent = parent.Parent;
                }
                return parent as ProtocolRootViewModel;
            }
        }

        /// <summary>
        /// Invoked to update the <see cref="IProtocolRules"/> validation rules.
        /// </summary>
        /// <returns>A bool value indicating if the protocol step is valid (true) or has rule violations (false).</returns>
        public bool ValidateProtocolStep()
        {
            // Returns false without clearing old errors when rules or model are missing.
            if (ProtocolRules == null || Model == null)
            {
                return false;
            }
            var validationErrors = new List<ValidationError>();
            var result = ProtocolRules.ValidateStep(Model, validationErrors);
            ValidationErrors = ValidationUtils.GroupByProperty(validationErrors);
            return result;
        }

        /// <summary>
        /// DragOver controls how objects are accepted through drag and drop gestures.
        /// </summary>
        /// <param name="dropInfo"></param>
        public override void DragOver(IDropInfo dropInfo)
        {
            if (dropInfo.Data is IProtocolStepViewModel)
            {
                var protocolStepViewModel = dropInfo.Data as IProtocolStepViewModel;
                // Only steps the manager accepts as children of this step may be dropped as a
                // move; everything else falls back to the base drag handling.
                var canHaveAsChild = ProtocolManager.CanHaveAsChild(protocolStepViewModel.ProtocolStep.Type, ProtocolStep.Id);
                dropInfo.Effects = canHaveAsChild == true ? DragDropEffects.Move : DragDropEffects.None;
            }
            else
            {
                base.DragOver(dropInfo);
            }
        }

        /// <summary>
        /// Invoked when the node has been moved to a new container (parent view model).
        /// </summary>
        public override void NodeMoved()
        {
            base.NodeMoved();

            // if we have changed parent, the protocol root viewmodel could have changed
            // lagtimes must recalculate
            if (_controlViewModelFactory.HasControlViewModel<ILagTimeViewModel>() == true)
            {
                GetControlViewModel<ILagTimeViewModel>().OnStepMoved();
            }

            if (_controlViewModelFactory.HasControlViewModel<IStepDurationViewModel>() == true)
            {
                GetControlViewModel<IStepDurationViewModel>().OnStepMoved();
            }
        }

        /// <summary>
        /// Gets a control view model.
        /// Example: GetControlViewModel&lt;IIntegrationTimeViewModel&gt;()
        /// </summary>
        /// <typeparam name="TControl">The type of the control.</typeparam>
        /// <returns>The control view model representing the control type.</returns>
        protected TControl GetControlViewModel<TControl>() where TControl : IProtocolControlViewModel
        {
            return _controlViewModelFactory.GetControlViewModel<TControl>();
        }

        /// <summary>
        /// Invoked when the model has been set.
        /// </summary>
        protected override void OnModelSet()
        {
            base.OnModelSet();
            InitializeProtocolStep();
        }

        /// <summary>
        /// Gets the child <see cref="T:MeasurementStepViewModel"/> that our MethodStep has.
        /// </summary>
        /// <param name="children">Children have</param>
        protected IMeasurementStepViewModel GetChildMeasurementStep(ObservableCollection<IBaseTreeViewModel> children)
        {
            // if there are direct children.
            var firstChild = children.Where(x => x is IMeasurementStepViewModel).FirstOrDefault();
            if (firstChild != null)
            {
                return firstChild as IMeasurementStepViewModel;
            }

            // otherwise search the indirect children.
            foreach (var child in children)
            {
                if (child.Children.Count > 0)
                {
                    var measurementStepViewModel = GetChildMeasurementStep(child.Children);

                    if (measurementStepViewModel != null)
                    {
                        return measurementStepViewModel;
                    }
                }
            }
            return null;
        }

        protected override void Dispose(bool disposing)
        {
            if (_disposed == false)
            {
                if (disposing)
                {
                    // Unhook events
                    ParentChanged -= OnParentChanged;

                    _controlViewModelFactory.Dispose();
                    if (EditableName != null && EditableName is IDisposable)
                    {
                        (EditableName as IDisposable).Dispose();
                    }
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeProtocolStep()
        {
            var protocolStep = Model;
            var protocolRoot = ProtocolRootViewModel;
            // Steps not yet attached to a root or without a model are skipped; initialization runs
            // again when rules or model are set later.
            if (protocolStep == null || protocolRoot == null)
            {
                return;
            }

            // invoke in ProtocolRoot to set all children with default values
            protocolRoot.InitializeProtocolStep(protocolStep);
        }
        
        private void MoveDown()
        {
            if (MoveDownRequested != null)
            {
                MoveDownRequested(this, EventArgs.Empty);
            }
        }

        private void MoveUp()
        {
            if (MoveUpRequested != null)
            {
                MoveUpRequested(this, EventArgs.Empty);
            }
        }

        private void OnParentChanged(object sender, EventArgs e)
        {
            var parent = ProtocolRootViewModel;
            // A detached step is disabled; otherwise it follows the root.
            IsEnabled = parent != null && parent.IsEnabled;

            // During an unexecuted verification, verification stays enabled even if the step is
            // disabled, matching the root's SetChildrenEnabled.
            if (ProtocolRules != null && ProtocolRules.CurrentSession.Verification == true && ProtocolRules.CurrentSession.IsExecuted == false)
            {
                IsVerificationEnabled = true;
            }
            else
            {
                IsVerificationEnabled = IsEnabled;
            }
        }
    }
}
