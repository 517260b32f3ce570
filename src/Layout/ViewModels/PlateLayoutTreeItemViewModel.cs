/*
 * Wraps a plate layout view model for a session tree item. The item holds either a full
 * PlateLayoutViewModel built from the session or a TemporaryPlateLayoutViewModel when the session
 * has no plate layout or no sample groups. SetSession swaps between the two, carries pipet and
 * template state into a new full model, and raises PropertyChanged for PlateLayout. Activation,
 * ribbon, template, instrument and sign events are forwarded to the held model. Copy, cut, delete,
 * undo, redo, select-all and stop reach it only when it is a full PlateLayoutViewModel.
 */
using System;
using Microsoft.Practices.Prism.Events;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;
using Brimerel.MIP.UI.SessionModule.ViewModels;


namespace Brimerel.MIP.UI.SessionModule.Layout.ViewModels
{
    public class PlateLayoutTreeItemViewModel : BaseTreeViewModel
    {
        #region Fields

        /// <summary>
        /// These services, together with _printLayout, are only handed on to each
        /// PlateLayoutViewModel built in SetSession; the item itself never calls them.
        /// </summary>
        private readonly ISessionFacade _facade;
        private readonly ISettingsFacade _settingsFacade;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILayoutManager _layoutManager;
        private readonly IAuthorization _authorization;
        /// <summary>
        /// Null until SetSession runs. Ribbon, ActivateViewModel and LeaveViewModel dereference it
        /// unchecked, so SetSession, directly or through UpdateSessionState, must run before them.
        /// </summary>
        private IPlateLayoutViewModel _plateLayout;
        private readonly Action<ExportCommand, string, bool, Guid, bool, string> _printLayout;

        #endregion

        /// <summary>
        /// Only facade, settingsFacade and eventAggregator are null-checked; printLayout,
        /// layoutManager and authorization are stored as given. No plate layout model exists yet
        /// after construction.
        /// </summary>
        public PlateLayoutTreeItemViewModel(IEventAggregator eventAggregator,
                                            ISessionFacade facade,
                                            ISettingsFacade settingsFacade,
                                            Guid viewId,
                                            Action<ExportCommand, string, bool, Guid, bool, string> printLayout,
                                            ILayoutManager layoutManager,
                                            IAuthorization authorization)
            :base( viewId)
        {
            if (facade == null)
            {
                throw new ArgumentNullException("facade");
            }

            if (settingsFacade == null)
            {
                throw new ArgumentNullException("settingsFacade");
            }

            if (eventAggregator == null)
            {
                throw new ArgumentNullException("eventAggregator");
            }

            _facade = facade;
            _settingsFacade = settingsFacade;
            _printLayout = printLayout;
            _eventAggregator = eventAggregator;
            _layoutManager = layoutManager;
            _authorization = authorization;
        }

        #region properties

        public IPlateLayoutViewModel PlateLayout
        {
            get { return _plateLayout; }
            // Assigns without raising PropertyChanged; SetSession writes the field directly and
            // raises the notification itself.
            protected set
            {
                _plateLayout = value;
            }
        }

        #endregion

        #region BaseTreeViewModel overrides

        public override CategoryModel Ribbon
        {
            get
            {
                // The held model may have no ribbon wrapper, in which case the item reports no
                // ribbon category.
                if (_plateLayout.Ribbon == null)
                {
                    return null;
                }
                return _plateLayout.Ribbon.Ribbon;
            }
        }

        #region IViewModelBase implementation

        public override void ActivateViewModel()
        {
            // The inner model is activated before the base activation runs.
            _plateLayout.ActivateViewModel();

            base.ActivateViewModel();
        }

        public override void LeaveViewModel()
        {
            _plateLayout.LeaveViewModel();
        }

        #endregion

        #region ISessionContent implementation

        /// <summary>
        /// Rebuilds first when the current model is null or temporary, so a session that has gained
        /// sample groups gets a full model. A full model is instead updated in place and keeps its
        /// state. Either way the resulting model then receives the session.
        /// </summary>
        public void UpdateSessionState(Session session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            if (!(PlateLayout is PlateLayoutViewModel))
            {
                SetSession(session);
            }

            PlateLayout.UpdateSessionState(session);
        }

        /// <summary>
        /// Replaces the held model according to the session's contents and disposes a replaced full
        /// model.
        /// </summary>
        public void SetSession(Session session)
        {
            // Only a full model is remembered as old; a replaced temporary model is dropped
            // without Dispose.
            PlateLayoutViewModel oldModel = null;

            if (_plateLayout != null)
            {
                oldModel = _plateLayout as PlateLayoutViewModel;
            }

            // Short-circuit order keeps SampleGroups from being read when session or its
            // PlateLayout is null. For example, a session whose PlateLayout has zero sample groups
            // gets a temporary model.
            if ((session == null) || (session.PlateLayout == null) || (session.PlateLayout.SampleGroups.Count == 0))
            {
                _plateLayout = new TemporaryPlateLayoutViewModel(ViewId);
                if (oldModel != null)
                {
                    oldModel.Dispose();
                }
            }
            else
            {
                // The new model copies this item's current IsEnabled and receives the item itself
                // as its owner.
                var plateLayoutViewModel = new PlateLayoutViewModel(_eventAggregator, _facade, _settingsFacade, session, this, ViewId, _printLayout, _layoutManager, _authorization) { IsEnabled = IsEnabled };

                _plateLayout = plateLayoutViewModel;

               
                //Carry the virtual pipet and plate template state over from the replaced view model before disposing it
                if (oldModel != null)
                {
                    plateLayoutViewModel.PipetContent.UpdateValues(oldModel.PipetContent);
                    plateLayoutViewModel.PlateTemplates.SetOldValues(oldModel.PlateTemplates.PlateTemplates, oldModel.PlateTemplates.SelectedPlateTemplate);
                    // Disposal must follow the two calls above, which still read the old model's
                    // PipetContent and PlateTemplates.
                    oldModel.Dispose();
                }
            }

            // Raised in both branches so bindings switch to whichever model was just created.
            OnPropertyChanged(() => PlateLayout);
        }

        #endregion

        #region IEditorContent implementation

        /// <summary>
        /// All Can* overrides report true whatever model is held; the matching On* handlers simply
        /// do nothing after the base call when the model is temporary.
        /// </summary>
        public override bool CanCopy()
        {
            return true;
        }

        public override bool CanCut()
        {
            return true;
        }

        public override bool CanDelete()
        {
            return true;
        }

        public override bool CanUndo()
        {
            return true;
        }

        public override bool CanRedo()
        {
            return true;
        }

        public override bool CanSelectAll()
        {
            return true;
        }

        public override bool CanStop()
        {
            return true;
        }
        #endregion
       
        /// <summary>
        /// The template is checked before base runs; the null guard on PlateLayout covers calls
        /// made before SetSession.
        /// </summary>
        protected override void OnPlateTemplateUpdated(PlateTemplate plateTemplate, bool platesChanged)
        {
            if (plateTemplate == null)
            {
                throw new ArgumentNullException("plateTemplate");
            }

            base.OnPlateTemplateUpdated(plateTemplate, platesChanged);

            if (PlateLayout != null)
            {
                PlateLayout.UpdatePlateTemplate(plateTemplate, platesChanged);
            }
        }
        protected override void OnInstrumentUpdated(Instrument instrument)
        {
            base.OnInstrumentUpdated(instrument);

            if (instrument == null)
            {
                throw new ArgumentNullException("instrument");
            }

            // Guarded because the item may receive instrument updates before any session has been
            // set.
            if (PlateLayout != null)
            {
                PlateLayout.UpdateInstrument(instrument);
            }
        }

        /// <summary>
        /// Base behaviour runs first, then the copy reaches only a full model; the same pattern is
        /// used by the handlers below.
        /// </summary>
        protected override void OnCopy()
        {
            base.OnCopy();

            if (PlateLayout is PlateLayoutViewModel)
            {
                ((PlateLayoutViewModel)PlateLayout).CopySelection();
            }
        }

        protected override void OnCut()
        {
            base.OnCut();

            if (PlateLayout is PlateLayoutViewModel)
            {
                ((PlateLayoutViewModel)PlateLayout).CutSelection();
            }
        }

        protected override void OnDelete()
        {
            base.OnDelete();

            if (PlateLayout is PlateLayoutViewModel)
            {
                ((PlateLayoutViewModel)PlateLayout).ClearSelection();
            }
        }

        protected override void OnUndo()
        {
            base.OnUndo();

            var viewModel = PlateLayout as PlateLayoutViewModel;

            if (viewModel != null)
            {
                viewModel.Undo();
            }
        }

        protected override void OnRedo()
        {
            base.OnRedo();

            var viewModel = PlateLayout as PlateLayoutViewModel;
            if (viewModel != null)
            {
                viewModel.Redo();
            }
        }

        protected override void OnSelectAll()
        {
            base.OnSelectAll();

            var viewModel = PlateLayout as PlateLayoutViewModel;

            if (viewModel != null)
            {
                viewModel.SelectAllSamples();
            }
        }

        protected override void OnStop()
        {
            base.OnStop();

            var viewModel = PlateLayout as PlateLayoutViewModel;

            if (viewModel != null)
            {
                viewModel.Cancel();
            }
        }

        /// <summary>
        /// Only a full model tracks lock state, so a temporary model ignores signing.
        /// </summary>
        protected override void OnSessionSigned(Session session)
        {
            base.OnSessionSigned(session);

            var layout = PlateLayout as PlateLayoutViewModel;

            if (layout != null)
            {
                layout.UpdateLockState(session);
            }
        }

        #endregion

        #region Disposable

        /// <summary>
        /// The held model is disposed once, guarded by the base _disposed flag, and only on the
        /// disposing path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_plateLayout != null)
                    {
                        _plateLayout.Dispose();
                    }
                }
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
