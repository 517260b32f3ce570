namespace Brimerel.MIP.UI.App.WpfUI.Common
{
    using System;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;
    using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.UserControls;

    /// <summary>
    /// Base of the view models shown in a view: identity, activation, busy state and the document commands.
    /// </summary>
    public abstract class ViewModelBase : DisposableViewModelBase, IViewModelBase
    {
        /// <summary>
        /// Initializes the view model for a view.
        /// </summary>
        protected ViewModelBase(Guid viewId)
        {
            this.ViewId = viewId;
        }

        /// <summary>
        /// Raised when the save commands' state may have changed.
        /// </summary>
        public event EventHandler UpdateModelCommands;

        /// <summary>
        /// Raised when the model starts closing.
        /// </summary>
        public event EventHandler ModelClosing;

        #region Properties

        /// <summary>
        /// Gets the id of the view this view model belongs to.
        /// </summary>
        public Guid ViewId { get; private set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        public virtual string Name
        {
            get { return this.Get<string>(); }
            set { this.Set(value); }
        }

        /// <summary>
        /// Gets or sets the in-place editor of the name; null when the view model cannot be renamed.
        /// </summary>
        public IEditableTextViewModel EditableName { get; protected set; }

        /// <summary>
        /// Gets or sets whether the view model is the active one.
        /// </summary>
        public bool IsActive
        {
            get { return this.Get<bool>(); }
            set { this.Set(value); }
        }

        /// <summary>
        /// Gets or sets whether the view model is busy.
        /// </summary>
        public virtual bool IsBusy
        {
            get { return this.Get<bool>(); }
            set { this.Set(value); }
        }

        /// <summary>
        /// Gets or sets whether results are being recalculated.
        /// </summary>
        public virtual bool IsRecalculating
        {
            get { return this.Get<bool>(); }
            set { this.Set(value); }
        }

        #endregion

        #region Activation and document commands

        /// <summary>
        /// Called when the view model becomes the selected one.
        /// </summary>
        public virtual void ActivateViewModel()
        {
            this.IsActive = true;
        }

        /// <summary>
        /// Called when the view model becomes the selected one of a session.
        /// </summary>
        public virtual void ActivateViewModel(Session session)
        {
            this.ActivateViewModel();
        }

        /// <summary>
        /// Called when another view model is selected.
        /// </summary>
        public virtual void LeaveViewModel()
        {
            this.IsActive = false;
        }

        /// <summary>
        /// Called when the view's tab is selected or deselected.
        /// </summary>
        public virtual void SetViewModelIsSelected(bool selected)
        {
            if (selected)
            {
                this.ActivateViewModel();
            }
            else
            {
                this.LeaveViewModel();
            }
        }

        /// <summary>
        /// Whether the model can be saved.
        /// </summary>
        public virtual bool CanSave()
        {
            return false;
        }

        /// <summary>
        /// Whether the model can be saved under a new name.
        /// </summary>
        public virtual bool CanSaveAs()
        {
            return false;
        }

        /// <summary>
        /// Whether the model can be saved as a new model.
        /// </summary>
        public virtual bool CanSaveAsNew()
        {
            return false;
        }

        /// <summary>
        /// Saves the model.
        /// </summary>
        public virtual void Save()
        {
        }

        /// <summary>
        /// Saves the model under a new name.
        /// </summary>
        public virtual void SaveAs()
        {
        }

        /// <summary>
        /// Saves the model as a new model.
        /// </summary>
        public virtual void SaveAsNew()
        {
        }

        /// <summary>
        /// Closes the model.
        /// </summary>
        public virtual void Close()
        {
            this.OnModelClosing();
        }

        #endregion

        /// <summary>
        /// Raises <see cref="UpdateModelCommands"/>.
        /// </summary>
        protected void OnUpdateModelCommands()
        {
            var handler = this.UpdateModelCommands;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises <see cref="ModelClosing"/>.
        /// </summary>
        protected void OnModelClosing()
        {
            var handler = this.ModelClosing;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// What the session view asks of its view models.
    /// </summary>
    public interface IViewModelBase
    {
        /// <summary>Gets or sets whether the view model is busy.</summary>
        bool IsBusy { get; set; }

        /// <summary>Gets or sets whether results are being recalculated.</summary>
        bool IsRecalculating { get; set; }

        /// <summary>Activates the view model for a session.</summary>
        void ActivateViewModel(Session session);

        /// <summary>Deactivates the view model.</summary>
        void LeaveViewModel();
    }

    /// <summary>
    /// Why results are recalculated.
    /// </summary>
    public enum RecalculationType
    {
        /// <summary>No reason given.</summary>
        Undefined,

        /// <summary>The session was loaded.</summary>
        InitialLoad,

        /// <summary>Only the changed step.</summary>
        Partial,

        /// <summary>A step was added.</summary>
        StepAdded,

        /// <summary>A step was removed.</summary>
        StepRemoved,

        /// <summary>A step was renamed.</summary>
        NameChange,

        /// <summary>An edit was completed.</summary>
        ModificationComplete,

        /// <summary>Every step above the affected ones.</summary>
        AllAboveAffectedSteps,

        /// <summary>The selected user-set protocol is affected.</summary>
        AffectedSelectedUserSetProtocol,

        /// <summary>A user-set protocol is affected by an evaluation change.</summary>
        AffectedUserSetProtocolByEvaluationChange
    }
}
