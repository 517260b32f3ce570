using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.UI.SessionModule.Layout.ViewModels
{
    /// <summary>
    /// ViewModel for temporary PlateLayout.
    /// </summary>
    public class TemporaryPlateLayoutViewModel : PlateLayoutViewModelBase, IPlateLayoutViewModel, IDisposable
    {
        private readonly bool _isLocked;
        private readonly bool _hasChanges;

        /// <summary>
        /// Initialize a new instance of the <see cref="TemporaryPlateLayoutViewModel"/> class.
        /// </summary>
        /// <param name="viewId">The view id.</param>
        public TemporaryPlateLayoutViewModel(Guid viewId) : base(viewId)
        {
            // The placeholder is always locked and never has changes, so callers treat it as a
            // read-only layout with nothing to save.
            _isLocked = true;
            _hasChanges = false;
        }

        /// <summary>
        /// Gets a value indicating whether this layout is readonly or not.
        /// </summary>
        public bool IsLocked
        {
            get { return _isLocked; }
        }

        /// <summary>
        /// Gets a value indicating whether any layout changes are not saved.
        /// </summary>
        public bool HasChanges
        {
            get { return _hasChanges; }
        }

        /// <summary>
        /// Gets the ribbon part ViewModel.
        /// </summary>
        public PlateLayoutRibbonViewModel Ribbon
        {
            // Every part view model of this placeholder is null, so views and callers reading
            // these members must handle a missing ribbon, template list, clipboard, cuvettes,
            // plate list or pipet content.
            get { return null; }
        }

        /// <summary>
        /// Gets the plate templates list ViewModel.
        /// </summary>
        public PlateTemplatesViewModel PlateTemplates
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the clipboard items ViewModel.
        /// </summary>
        public ClipboardViewModel Clipboard
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the list of the strip ViewModels.
        /// </summary>
        public CuvettesViewModel Cuvettes
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the plate ViewModels.
        /// </summary>
        public IList<PlateViewModel> Plates
        {
            // Plates is null rather than an empty list, so enumerating it without a null check
            // throws.
            get { return null; }
        }

        /// <summary>
        /// Gets a value indicating whether the full grid should be displayed (as opposed to an excerpt).
        /// </summary>
        public bool ShowGrid
        {
            get
            {
                // The grid, clipboard and pipet-content parts all report hidden, which matches the
                // null view models behind them.
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the Clipboard part is visible or not.
        /// </summary>
        public bool IsClipboardVisible
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The PipetContent is visible or not.
        /// </summary>
        public bool IsPipetContentVisible
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the pipet content for the SelectedDetail.
        /// </summary>
        public PipetContentViewModel PipetContent
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the KeyPressed command.
        /// </summary>
        public ICommand KeyPressedCommand
        {
            // With no key-pressed command, key bindings bound here have nothing to execute.
            get { return null; }
        }

        /// <summary>
        /// Activates the ViewModel.
        /// </summary>
        public void ActivateViewModel()
        {
        }

        /// <summary>
        /// Notifies the ViewModel that it is leaving the view.
        /// </summary>
        public void LeaveViewModel()
        {
        }

        /// <summary>
        /// Loads the Ribbon with the items needed for this ViewModel.
        /// </summary>
        public void LoadRibbon()
        {
        }

        /// <summary>
        /// Updates the given SessionState.
        /// </summary>
        /// <param name="session">The session.</param>
        public void UpdateSessionState(Session session)
        {
        }

        /// <summary>
        /// Updates the given PlateTemplate if it is matching with the ViewModel.
        /// </summary>
        /// <param name="plateTemplate">The platetemplate which has the changes.</param>
        /// <param name="platesChanged">If set to <c>true</c> [plates changed].</param>
        public void UpdatePlateTemplate(PlateTemplate plateTemplate, bool platesChanged)
        {
        }

        /// <summary>
        /// Fetch templates that can be displayed in the grid.
        /// </summary>
        public Task GetTemplatesAsync()
        {
            // The placeholder has no templates to fetch, so an already completed task is returned.
            return Task.FromResult(0);
        }

        /// <summary>
        /// Update instrument specific information at the given instrument.
        /// </summary>
        /// <param name="instrument">Instrument.</param>
        public void UpdateInstrument(Instrument instrument)
        {
        }

        /// <summary>
        /// Updates the lock state.
        /// </summary>
        /// <param name="session">Session.</param>
        public void UpdateLockState(Session session)
        {
        }
    }
}
