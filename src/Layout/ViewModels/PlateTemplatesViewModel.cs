/*
 * Keeps the plate-template list and the selected template for one view, loading the selectable
 * templates from the session facade through the layout manager, sorting them, and deriving a
 * display plate size from the selection. Every selection change goes through SetPlateTemplate,
 * which blocks re-entry, may ask the plate layout or the user for permission, commits the template
 * to the layout manager and publishes a PlateTemplateChangedEvent tagged with the view id. The
 * list must be filled by SetPlateTemplates or SetOldValues before a template is selected, because
 * selecting one whose Id is not in the list throws. The async loaders differ only in which
 * template they restore afterwards: the layout manager's current one or the user's default for the
 * session instrument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;
using System.Collections.ObjectModel;
using Microsoft.Practices.Prism.Events;
using Brimerel.MIP.UI.SessionModule.Events;
using System.Threading.Tasks;
using System.Windows;
using Brimerel.MIP.UI.SessionModule.Resources;
using Brimerel.MIP.UI.App.WpfUI.Common.Validations;

namespace Brimerel.MIP.UI.SessionModule.Layout.ViewModels
{
    public class PlateTemplatesViewModel : PlateLayoutViewModelBase, IPlateTemplatesViewModel
    {
        protected PlateTemplate _selectedPlateTemplate;
        private readonly ILayoutManager _layoutManager;
        private readonly ISessionFacade _sessionFacade;
        private readonly ISettingsFacade _settingsFacade;
        private readonly IEventAggregator _eventAggregator;
        private ObservableCollection<PlateTemplate> _plateTemplates;
        /// <summary>
        /// True only while SetPlateTemplate is running; any nested call made during that window,
        /// such as the setter firing again while change notifications are raised, returns at once.
        /// </summary>
        private bool _isSettingSelectedTemplate;
        private PlateLayoutViewModel _plateLayout;

        /// <summary>
        /// Every dependency except viewId is checked for null; the view model starts with an empty
        /// list and no selection.
        /// </summary>
        public PlateTemplatesViewModel(IEventAggregator eventAggregator, ILayoutManager layoutManager, ISessionFacade sessionFacade, ISettingsFacade settingsFacade, PlateLayoutViewModel plateLayout, Guid viewId)
            : base(viewId)
        {
            if (layoutManager == null)
            {
                throw new ArgumentNullException("layoutManager");
            }

            if (eventAggregator == null)
            {
                throw new ArgumentNullException("eventAggregator");
            }

            if (sessionFacade == null)
            {
                throw new ArgumentNullException("sessionFacade");
            }

            if (settingsFacade == null)
            {
                throw new ArgumentNullException("settingsFacade");
            }

            if(plateLayout == null)
            {
                throw new ArgumentNullException("plateLayout");
            }

            _eventAggregator = eventAggregator;
            _sessionFacade = sessionFacade;
            _settingsFacade = settingsFacade;
            _layoutManager = layoutManager;
            _plateLayout = plateLayout;
            _plateTemplates = new ObservableCollection<PlateTemplate>();
            _isSettingSelectedTemplate = false;
            _selectedPlateTemplate = null;
        }

        /// <inheritdoc />
        public IList<PlateTemplate> PlateTemplates
        {
            get
            {
                return _plateTemplates;
            }
        }

        /// <inheritdoc />
        public PlateSize PlateSize
        {
            // Envelope maps to Small and Tube to Large whatever their wells; other types go by
            // well count: under 24 XSmall, 24 to 95 Medium, exactly 96 Large, 97 to 1535 XLarge,
            // 1536 and up XXLarge. A 384-well normal plate gives XLarge. The ranges cover every
            // integer, so the final Small is reached only when nothing is selected.
            get
            {
                if(SelectedPlateTemplate != null)
                {
                    if(SelectedPlateTemplate.Type == PlateTemplateType.Envelope)
                    {
                        return PlateSize.Small;
                    }

                    if (SelectedPlateTemplate.Type == PlateTemplateType.Tube)
                    {
                        return PlateSize.Large;
                    }

                    if (SelectedPlateTemplate.WellCount < 24)
                    {
                        return PlateSize.XSmall;
                    }

                    if (SelectedPlateTemplate.WellCount >= 24 && SelectedPlateTemplate.WellCount < 96)
                    {
                        return PlateSize.Medium;
                    }

                    if (SelectedPlateTemplate.WellCount == 96)
                    {
                        return PlateSize.Large;
                    }
                        
                    if(SelectedPlateTemplate.WellCount < 1536 && SelectedPlateTemplate.WellCount > 96)
                    {
                        return PlateSize.XLarge;
                    }

                    if (SelectedPlateTemplate.WellCount >= 1536)
                    {
                        return PlateSize.XXLarge;
                    }
                }

                return PlateSize.Small;

            }
        }

        /// <inheritdoc />
        public PlateTemplate SelectedPlateTemplate
        {
            get
            {
                return _selectedPlateTemplate;
            }
            set
            {
                SetPlateTemplate(value);
            }
        }

        /// <inheritdoc />
        public bool CanChangePlateTemplate
        {
            // False while the layout manager is in executed mode; UpdateEditability raises the
            // change so bindings read it again.
            get { return !_layoutManager.IsExecutedMode; }
        }

        /// <inheritdoc />
        public void SetOldValues(IList<PlateTemplate> templates, PlateTemplate selected)
        {
            // The collection instance is replaced, not cleared, so the notification is what makes
            // bindings pick up the new list; the selection then goes through the asking path and
            // may prompt the user.
            _plateTemplates = new ObservableCollection<PlateTemplate>(templates);
            OnPropertyChanged(() => PlateTemplates);

            SetPlateTemplate(selected);
        }

        /// <inheritdoc />
        public void UpdateEditability()
        {
            OnPropertyChanged(() => CanChangePlateTemplate);
        }

        /// <summary>
        /// Gets and sets the list of plate templates in the view and updates the current template
        /// for the protocol. 
        /// </summary>
        /// <returns>An asynchronous representation of the get and set operation.</returns>
        internal async Task SetPlateTemplatesAsync()
        {
            await SetPlateTemplates();

            // The layout manager's current template is selected without asking when it is still
            // selectable; otherwise the selection is cleared and the event is still published with
            // that template and a false change flag, so listeners hear about it.
            if (_plateTemplates.Contains(_layoutManager.CurrentTemplate))
            {
                SetPlateTemplate(_layoutManager.CurrentTemplate, true);
            }
            else
            {
                _selectedPlateTemplate = null;

                var eventParameter = new PlateTemplateChangedEventParameter(_layoutManager.CurrentTemplate, ViewId, false);
                _eventAggregator.GetEvent<PlateTemplateChangedEvent>().Publish(eventParameter);

                OnPropertyChanged(() => SelectedPlateTemplate);
                OnPropertyChanged(()=>this.PlateSize);
            }
        }

        internal async Task SetPlateTemplatesAndUpdateCurrentAsync()
        {
            await SetPlateTemplates();
            // When internal templates were requested, we required also current state of current template
            var session = _layoutManager.GetSession();
            // The user's default for the session's instrument type is matched against the freshly
            // loaded list by the layout manager, then applied without confirmation; a null result
            // leaves the selection as it was but still raises notifications.
            var current = await _settingsFacade.GetCurrentUserDefaultPlateTemplate(session.Instrument.InstrumentType);
            var selectableCurrentTemplate = _layoutManager.GetSelectableCurrentTemplate(current, _plateTemplates);

            SetPlateTemplate(selectableCurrentTemplate, true);
        }

        /// <summary>
        /// Gets the list of plate templates for the view.
        /// </summary>
        /// <returns>An asynchronous representation of the get operation.</returns>
        public async Task SetPlateTemplates()
        {
            var templates = await _sessionFacade.GetPlateTemplates();
            templates = _layoutManager.GetSelectablePlateTemplates(templates).ToList();
            // Because false sorts before true, ordering by !IsFavorite puts favorites first, then
            // Normal templates before other types, then fewer wells first, then name; a favorite
            // 384-well plate precedes a non-favorite 96-well one.
            _plateTemplates = templates.OrderBy(t => !t.IsFavorite)
                .ThenBy(t => t.Type == PlateTemplateType.Normal ? 0 : 1)
                .ThenBy(t => t.WellCount)
                .ThenBy(t => t.Name)
                .ToObservable();

            OnPropertyChanged(() => PlateTemplates);
        }

        /// <summary>
        /// Sets the selected plate template for the view.
        /// </summary>
        /// <param name="plateTemplate"> The selected plate template to be set.</param>
        protected void SetPlateTemplate(PlateTemplate plateTemplate)
        {
            SetPlateTemplate(plateTemplate, false);
        }

        /// <summary>
        /// With dontAsk true both the plate layout veto and the sample-clearing confirmation are
        /// skipped; the loaders use this when restoring a selection.
        /// </summary>
        protected void SetPlateTemplate(PlateTemplate plateTemplate, bool dontAsk)
        {
            if (_isSettingSelectedTemplate)
            {
                return;
            }

            try
            {
                _isSettingSelectedTemplate = true;

                // When the plate layout refuses, the field is untouched and the deferred
                // notification makes a bound control fall back to the kept template.
                if (!dontAsk && !_plateLayout.CanChangePlateTemplate())
                {
                    DispatcherHelper.ExecuteInBackground(() => OnPropertyChanged(() => SelectedPlateTemplate));
                    return;
                }
            

                var plate = plateTemplate;

                if (plate != null)
                {
                    // True when there was no previous selection or the type or any well dimension
                    // differs; moving between two 8 by 12 normal templates gives false, moving
                    // from 96 to 384 wells gives true.
                    var pastPlateType = _selectedPlateTemplate == null || _selectedPlateTemplate.Type != plate.Type
                        || _selectedPlateTemplate.WellCountX != plate.WellCountX
                        || _selectedPlateTemplate.WellCountY != plate.WellCountY
                        || _selectedPlateTemplate.WellCount != plate.WellCount;

                    // Membership is checked by Id; the exception still passes through the finally
                    // block, which resets the guard flag.
                    if (PlateTemplates.All(t => t.Id != plate.Id))
                    {
                        throw new ArgumentException("Unknown plate template.", "plateTemplate");
                    }

                    // Reselecting the same Id ends here with no event and no notification.
                    if (_selectedPlateTemplate != null && object.Equals(_selectedPlateTemplate.Id, plate.Id))
                    {
                        return;
                    }

                    // The confirmation is shown only when the layout manager reports that this
                    // switch would clear samples and the caller did not pass dontAsk.
                    var clearSamples = _layoutManager.SetTemplateRequiresClearingSamples(plate);
                    if (!dontAsk && clearSamples)
                    {
                        var result = ValidationHelper.ShowMessageBoxQuestion(SessionModule.Resources.SessionModule.PlateTemplateChangeConfimationMessage, SessionModule.Resources.SessionModule.PlateTemplateChange, MessageBoxButton.YesNo, MessageBoxImage.Question);

                        // Cancel returns without re-notifying, while No re-notifies so the bound
                        // control reverts to the previous template.
                        if (result == MessageBoxResult.Cancel)
                        {
                            return;
                        }
                        else if (result == MessageBoxResult.No)
                        {
                            DispatcherHelper.ExecuteInBackground(() => OnPropertyChanged(() => SelectedPlateTemplate));
                            return;
                        }
                    }

                    // The field is set before the layout manager and the event, so handlers that
                    // read SelectedPlateTemplate already see the new template.
                    _selectedPlateTemplate = plate;
                    _layoutManager.SetTemplate(plate);

                    var eventParameter = new PlateTemplateChangedEventParameter(_selectedPlateTemplate, ViewId, pastPlateType);
                    _eventAggregator.GetEvent<PlateTemplateChangedEvent>().Publish(eventParameter);
                    
                }

                // A null template reaches here directly, so only notifications are raised and the
                // previous selection remains.
                OnPropertyChanged(() => SelectedPlateTemplate);
                OnPropertyChanged(() => this.PlateSize);
            }
            finally
            {
                // Runs on every exit, early returns and exceptions included, so later selections
                // are not blocked.
                _isSettingSelectedTemplate = false;
            }
        }
    }
}
