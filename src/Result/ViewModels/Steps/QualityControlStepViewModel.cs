/*
 * Drives a quality control result step in which each QC rule item has a view model kept in step
 * with the model's QCItems list. It also holds a list of excitation/emission wavelength pairs and
 * a list of formatted calculated expressions. OnModelSet rebuilds the item view models. The
 * context menu adds items and item events remove them, and both paths keep the model list and
 * Items in sync and renumber indexes. When result data arrives, the step refreshes wavelengths,
 * expressions and the tooltips on rule properties, then validates the items. Item edits pass
 * through CanRecalculate, which decides whether to mark the item ready or clear its tooltips, and
 * a recalculation is then requested.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.App.WpfUI.Common.Extensions;
using Brimerel.MIP.UI.App.WpfUI.Common.Validations;
using Brimerel.MIP.UI.SessionModule.General;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.Interfaces;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.QualityControl;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;
using Resources = Brimerel.MIP.UI.SessionModule.Resources;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    public class QualityControlStepViewModel : ResultStepViewModel<QualityControlStep>
    {
        #region Fields

        /// <summary>
        /// Per instance, so each view model keeps its own counter. It holds the index given to the next added
        /// item and is reset to Items.Count whenever the items are rebuilt or renumbered.
        /// </summary>
        private          int                                        _index;
        /// <summary>
        /// Name of the model's ExcitationWavelength property, resolved once in the constructor and
        /// used as a key into ValidationErrors by WavelengthsValidationHandler.
        /// </summary>
        private readonly string                                     _excitationWavelengthProperty;
        /// <summary>
        /// Name of the model's EmissionWavelength property, used the same way as the excitation
        /// name.
        /// </summary>
        private readonly string                                     _emissionWavelengthProperty;
        /// <summary>
        /// Callback that marks the session dirty after AddItem; it is null-checked before use.
        /// </summary>
        private readonly Action                                     _setSessionDirtyAction;
        /// <summary>
        /// Backing field for Items; replacing it through the setter disposes the view models of the
        /// previous list.
        /// </summary>
        private          IList<QCItemViewModel>                     _items;

        #endregion

        /// <summary>
        /// The wavelength view is fixed to the custom view and cannot be switched. The Wavelengths
        /// validation handler lets errors recorded on the two model wavelength properties surface
        /// on the wavelengths control. Both event subscriptions made here are removed in Dispose.
        /// </summary>
        public QualityControlStepViewModel(ResultStep step, PlateTemplate plateTemplate, Guid viewId, Action<List<Guid>, bool> resultDisableAction, Action<bool> updateSessionXmlDataAction, IAuthorization authorization, Action setSessionDirty) : base(step, plateTemplate, viewId, resultDisableAction, updateSessionXmlDataAction, authorization, setSessionDirty)
        {
            _setSessionDirtyAction   = setSessionDirty;
            IsViewModeSelectable     = false;
            ViewMode                 = ResultViewMode.CustomView;
            // Holds Ids of items whose settings were complete enough to calculate; filled in
            // OnModelSet and on item changes.
            ReadyForCalculation      = new List<Guid>();
            AddContextMenu           = new AddItemContextMenu(this, ViewId);
            // Items added from the context menu go through AddItem.
            AddContextMenu.AddRequested += AddContextMenu_AddRequested;
            Wavelengths              = new ObservableCollection<UIWavelengthPair>();
            RefreshWavelengthsCommand  = new RelayCommand(o =>
            {
                UpdateWavelengths();
            });
            OpenExpressionsPopUpCommand = new RelayCommand((x) =>
            {
                IsExpressionsPopUpOpen = true;
            });
            Expressions                  = new ObservableCollection<QcExpressionModel>();
            _excitationWavelengthProperty = PropertyHelper.GetPropertyName(() => ModelOrDummy.ExcitationWavelength);
            _emissionWavelengthProperty   = PropertyHelper.GetPropertyName(() => ModelOrDummy.EmissionWavelength);
            // The handler is keyed by the Wavelengths property name, so it runs whenever handlers
            // are rerun in QualityControlStepViewModel_ValidationErrorsSet.
            ValidationManager.HandlerEngine.AddValidationHandler(PropertyHelper.GetPropertyName(() => Wavelengths), WavelengthsValidationHandler);
            ValidationErrorsSet += QualityControlStepViewModel_ValidationErrorsSet;
        }

        #region Properties

        public RelayCommand RefreshWavelengthsCommand { get; private set; }
        public ICommand OpenExpressionsPopUpCommand { get; set; }

        public IList<QCItemViewModel> Items
        {
            get => _items;
            // The new list is stored before the old one is disposed. Never assign a list that
            // shares view models with the current one, or the shared view models will be disposed
            // while still in use.
            private set
            {
                var oldVal = _items;
                _items = value;
                if (oldVal != null)
                {
                    foreach (var vm in oldVal)
                    {
                        vm.Dispose();
                    }
                }
            }
        }

        public AddItemContextMenu AddContextMenu { get; private set; }

        public ObservableCollection<UIWavelengthPair> Wavelengths { get; private set; }
        public ObservableCollection<QcExpressionModel> Expressions { get; set; }

        public bool IsExpressionsPopUpOpen
        {
            get => Get<bool>(nameof(IsExpressionsPopUpOpen));
            set => Set(value, nameof(IsExpressionsPopUpOpen));
        }

        /// <summary>
        /// The getter searches Wavelengths for the pair matching the model's values and returns
        /// null if none matches.
        /// </summary>
        public UIWavelengthPair SelectedWavelength
        {
            get => FindSelectedWavelength();
            set
            {
                // A null pair or a zero wavelength is stored on the model as null. For example, a
                // pair with excitation 300 and emission 0 gives Excitation = 300 and Emission =
                // null.
                int emWave = value?.EmissionWavelength ?? 0;
                int exWave = value?.ExcitationWavelength ?? 0;

                int? emNullable = emWave == 0 ? (int?) null : emWave;
                int? exNullable = exWave == 0 ? (int?) null : exWave;

                // When the model already holds these values, the setter raises no notification and
                // requests no recalculation.
                if (ModelOrDummy.EmissionWavelength == emNullable && ModelOrDummy.ExcitationWavelength == exNullable)
                {
                    return;
                }

                ModelOrDummy.EmissionWavelength   = emNullable;
                ModelOrDummy.ExcitationWavelength = exNullable;
                OnPropertyChanged();
                RequestRecalculation();
            }
        }

        /// <summary>
        /// True only with two or more pairs; with one or none, UpdateWavelengths forces the
        /// selection.
        /// </summary>
        public bool IsWavelengthSelectable => Wavelengths.Count() > 1;

        public PlateLayout PlateLayout { get; private set; }

        /// <summary>
        /// RemoveItem checks this list to decide whether removing an item needs a recalculation.
        /// </summary>
        private IList<Guid> ReadyForCalculation { get; set; }

        #endregion
        #region Public methods

        /// <summary>
        /// Order matters here: the base stores the data first, and wavelengths, expressions and
        /// tooltips are refreshed before the items' validation handlers run.
        /// </summary>
        public override void AddResultData(ResultData resultData, Session session)
        {
            base.AddResultData(resultData, session);
            PlateLayout = session.PlateLayout;
            UpdateWavelengths();
            UpdateExpressions(resultData.Calculation);
            UpdateItemTooltips(resultData.Calculation);
            Items.ForEach(x => { x.RunValidationHandler(); });
        }

        /// <summary>
        /// Parameters can change the available wavelengths, so they are rebuilt after the base
        /// update.
        /// </summary>
        public override void UpdateParameters(Session session)
        {
            base.UpdateParameters(session);
            UpdateWavelengths();
        }

        /// <summary>
        /// The item view models are rebuilt from the new model first, so their Ids can then be
        /// recorded as ready for calculation.
        /// </summary>
        protected override void OnModelSet()
        {
            base.OnModelSet();

            UpdateItemViewModels();
            UpdateReadyForCalculationList();
        }

        /// <summary>
        /// Reformats the stored raw values of each expression with the current number settings,
        /// then rebuilds the tooltips. Returns early when there are no expressions or no items.
        /// </summary>
        protected override void OnApplicationSettingsChanged(ApplicationSettings appSettings)
        {
            if (!Expressions.Any() || !Items.Any())
            {
                return;
            }

            Expressions.ForEach(x =>
            {
                x.Values = ConcatenateDoubles(x.Value.ToList());
            });

            OnPropertyChanged(() => Expressions);

            // The tooltip lookup dictionary is keyed by each expression's displayed text, with its
            // raw values as the entries.
            var newDict = Expressions.ToDictionary(x => x.Expression, y => y.Value.ToList());
            UpdateItemTooltips(newDict);
        }

        /// <summary>
        /// Handlers are unsubscribed and item view models disposed only on the first call with
        /// disposing true. The base Dispose runs in every case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Unsubscribe on demand.
                    AddContextMenu.AddRequested -= AddContextMenu_AddRequested;
                    ValidationErrorsSet         -= QualityControlStepViewModel_ValidationErrorsSet;

                    // Dispose on demand.
                    if (Items != null)
                    {
                        foreach (var item in Items)
                        {
                            item.Dispose();
                        }
                    }

                }
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Private methods

        private void UpdateItemTooltips(ICalculation calc)
        {
            // Reads the calculated expressions from the calculation and hands them to the
            // dictionary overload.
            UpdateItemTooltips(calc.Item.CalculatedExpressions);
        }

        /// <summary>
        /// Uses reflection over every public property of each item's Rule. Only values that are
        /// QCRulePropertyViewModel instances receive a tooltip, and other or null values are
        /// skipped because the "as" cast yields null.
        /// </summary>
        private void UpdateItemTooltips(Dictionary<string, List<double>> calculatedExpressions)
        {
            foreach (var item in Items)
            {
                foreach (var prop in new List<System.Reflection.PropertyInfo>(item.Rule.GetType().GetProperties()))
                {
                    var propVm = prop.GetValue(item.Rule) as QCRulePropertyViewModel;
                    if (propVm != null)
                    {
                        propVm.Tooltip = GetItemTooltip(calculatedExpressions, propVm.Text);
                    }
                }
            }
        }

        private string GetItemTooltip(Dictionary<string, List<double>> calculatedExpressions, string key)
        {
            // Display text uses " *]" while calculated keys use " SET]". For example, "X *]" is
            // looked up as "X SET]". A missing key returns null, which clears the tooltip.
            var keyFormated = key.Replace(" *]", " SET]");
            if (!calculatedExpressions.ContainsKey(keyFormated))
            {
                return null;
            }

            return ConcatenateDoubles(calculatedExpressions[keyFormated]);
        }

        /// <summary>
        /// Converts each calculated key from " SET]" to " *]" for display and keeps the raw values
        /// so OnApplicationSettingsChanged can reformat them. It then sorts by expression text and
        /// replaces the collection.
        /// </summary>
        private void UpdateExpressions(ICalculation calc)
        {
            // Empties the current instance before it is replaced, so anything still holding the
            // old collection sees it empty.
            Expressions.Clear();
            List<QcExpressionModel> list = new List<QcExpressionModel>();
            foreach (KeyValuePair<string, List<double>> expression in calc.Item.CalculatedExpressions)
            {
                var expFormated = expression.Key.Replace(" SET]", " *]");
                var value       = ConcatenateDoubles(expression.Value);
                list.Add(new QcExpressionModel(expression.Value){Expression = expFormated, Values = value});
            }

            var sortedList = list.OrderBy(x => x.Expression);
            Expressions = sortedList.ToObservable();
            OnPropertyChanged(() => Expressions);
        }

        /// <summary>
        /// Format and type are read from the settings on every call. Enum.Parse throws if the
        /// stored type name is not a CalculatedDataNumberFormatType member.
        /// </summary>
        private string ConcatenateDoubles(List<double> values)
        {
            var sb = new StringBuilder();

            var cfg     = ApplicationSettingsSingleton.Instance.ApplicationSettings;
            var numFmt  = cfg.CalculatedDataNumberFormat;
            var numType = (CalculatedDataNumberFormatType) Enum.Parse(typeof(CalculatedDataNumberFormatType), cfg.CalculatedDataNumberFormatType);

            for (int i = 0; i < values.Count; i++)
            {
                sb.Append(ResultFormatter.Format(values[i], numFmt, numType));
                // A newline goes only between values. For example, [1.5, 2] yields two lines with
                // no trailing newline, and an empty list yields an empty string.
                if (i+1 != values.Count)
                {
                    sb.Append(Environment.NewLine);
                }
            }

            return sb.ToString();
        }

        private void UpdateItemViewModels()
        {
            // The Select overload with an index passes each item's position, so the view models
            // are numbered 0 to n-1.
            var vms = ModelOrDummy.QCItems.Select(CreateItemViewModel).ToList();
            Items     = new ObservableCollection<QCItemViewModel>(vms);
            // The next added item gets index n.
            _index    = Items.Count;
            OnPropertyChanged(() => Items);
        }

        private void UpdateReadyForCalculationList()
        {
            // Returns early while either list is not yet created.
            if (ReadyForCalculation == null || Items == null)
            {
                return;
            }

            foreach (var item in Items)
            {
                // The Contains check keeps repeated model sets from adding the same Id twice.
                if (!ReadyForCalculation.Contains(item.Item.Id))
                {
                    ReadyForCalculation.Add(item.Item.Id);
                }
            }
        }

        /// <summary>
        /// The view model's remove and change events drive RemoveItem and
        /// CheckNeedForReCalculation.
        /// </summary>
        private QCItemViewModel CreateItemViewModel(QCItem item, int index)
        {
            var vm = new QCItemViewModel(item, index, this, ViewId);
            vm.RemoveItemRequested += Vm_RemoveItemRequested;
            vm.ItemChanged         += Vm_ItemChanged;
            return vm;
        }

        private void Vm_RemoveItemRequested(object sender, EventArgs e)
        {
            RemoveItem(sender as QCItemViewModel);
        }

        private void Vm_ItemChanged(object sender, EventArgs e)
        {
            CheckNeedForReCalculation(sender as QCItemViewModel);
        }

        /// <summary>
        /// Items whose fields are incomplete lose their tooltips, because the old computed values
        /// no longer match their settings. A recalculation is requested in both cases.
        /// </summary>
        private void CheckNeedForReCalculation(QCItemViewModel vm)
        {
            QCItem item = vm.Item;
            if (item == null)
            {
                return;
            }

            if (CanRecalculate(item))
            {
                ReadyForCalculation.Add(item.Id);
            }
            else
            {
                ClearItemTooltips(item);
            }

            RequestRecalculation();
        }

        private void ClearItemTooltips(QCItem qcItem)
        {
            // Finds the view model by Id and nulls the tooltip on every rule property view model
            // it holds.
            var itemVm = Items.FirstOrDefault(x => x.Item.Id.Equals(qcItem.Id));
            if (itemVm != null)
            {
                foreach (var prop in new List<System.Reflection.PropertyInfo>(itemVm.Rule.GetType().GetProperties()))
                {
                    var propVm = prop.GetValue(itemVm.Rule) as QCRulePropertyViewModel;
                    if (propVm != null)
                    {
                        propVm.Tooltip = null;
                    }
                }
            }
        }

        private void AddItem(QCSubject subject, QCComparison comparison)
        {
            var qcItem = CreateItem(subject, comparison);
            // The post-increment gives the new item the current counter. For example, with three
            // items it gets index 3 and _index becomes 4.
            var vm     = CreateItemViewModel(qcItem, _index++);
            // The model list and Items are extended together so that they stay aligned.
            ModelOrDummy.QCItems.Add(qcItem);
            Items.Add(vm);
            OnPropertyChanged(() => Items);

            if (_setSessionDirtyAction != null)
            {
                _setSessionDirtyAction.Invoke();
            }
        }

        private void RemoveItem(QCItemViewModel vm)
        {
            // The item is removed from both the model and Items before renumbering.
            ModelOrDummy.QCItems.Remove(vm.Item);
            Items.Remove(vm);
            UpdateItemViewModelIndexes();
            OnPropertyChanged(() => Items);

            // A recalculation is requested only if this item was recorded as ready, since only
            // then could it have taken part in the calculation.
            if (ReadyForCalculation.Contains(vm.Item.Id))
            {
                RequestRecalculation();
            }
        }

        /// <summary>
        /// Update index for all <see cref="QCItemViewModel"/> items after one item has been removed.
        /// </summary>
        private void UpdateItemViewModelIndexes()
        {
            // For example, removing index 1 from items 0, 1, 2 leaves indexes 0 and 1, and _index
            // becomes 2.
            int index = 0;
            foreach (QCItemViewModel vm in Items)
            {
                vm.Index = index;
                index++;
            }
            _index = Items.Count;
        }

        private QCItem CreateItem(QCSubject subject, QCComparison comparison)
        {
            // The factor and limits start empty, so CanRecalculate returns false for most subjects
            // until they are filled in. Colors are stored as ARGB integers.
            var item = new QCItem
            {
                Id              = Guid.NewGuid(),
                XFactor         = string.Empty,
                QCSubject       = subject,
                Comparison      = comparison,
                LowerLimit      = string.Empty,
                UpperLimit      = string.Empty,
                ColorPassed     = Color.Green.ToArgb(),
                ColorFailed     = Color.Red.ToArgb(),
                TextPassed      = Resources.SessionModule.QCPassedItem,
                TextFailed      = Resources.SessionModule.QCFailedItem
            };
            return item;
        }

        /// <summary>
        /// Update available wavelengths.
        /// </summary>
        private void UpdateWavelengths()
        {
            // Resolve session result item.
            IResultEntityViewModel resultEntity = Parent as IResultEntityViewModel;
            // If Parent is not a result entity, or has no wavelength information, the list is
            // empty and the selection becomes null, which clears both model wavelengths.
            ResultItem ri = resultEntity?.ResultItem;
            WavelengthInfo wallInfo = ri?.WavelengthInfo;

            var wavePairList     = wallInfo != null ? wallInfo.ToWavelengthPairList().Select(x => new UIWavelengthPair(x)).ToList() : new List<UIWavelengthPair>();
            // A new collection replaces the old one, and the property notifications below tell
            // bindings about the swap.
            Wavelengths          = new ObservableCollection<UIWavelengthPair>(wavePairList);

            // The existing selection is kept only when the model already has a wavelength and
            // there are at least two pairs. Otherwise the first pair, or null, is chosen.
            if (!IsWavelengthSelected() || Wavelengths.Count() < 2)
            {
                SelectedWavelength = Wavelengths.FirstOrDefault();
            }

            // The collection, the selection and the selectable flag are all reported as changed,
            // since each can differ after a rebuild.
            OnPropertyChanged(() => Wavelengths);
            OnPropertyChanged(() => SelectedWavelength);
            OnPropertyChanged(() => IsWavelengthSelectable);
        }

        private List<ValidationError> WavelengthsValidationHandler()
        {
            // A property with no recorded errors counts as an empty list.
            if (!ValidationErrors.TryGetValue(_excitationWavelengthProperty, out List<ValidationError> valExWave))
            {
                valExWave = new List<ValidationError>();
            }

            if (!ValidationErrors.TryGetValue(_emissionWavelengthProperty, out List<ValidationError> valEmWave))
            {
                valEmWave = new List<ValidationError>();
            }

            // Excitation errors come first, followed by emission errors.
            return valExWave.Concat(valEmWave).ToList();
        }

        private UIWavelengthPair FindSelectedWavelength()
        {
            // Null entries are skipped; IsEqual compares each pair against the model's nullable
            // values.
            var selectedWavePair = Wavelengths.FirstOrDefault(x => x != null && x.IsEqual(ModelOrDummy.ExcitationWavelength, ModelOrDummy.EmissionWavelength));
            return selectedWavePair;
        }

        private bool IsWavelengthSelected()
        {
            // True if at least one of the two wavelengths is set.
            return ModelOrDummy.EmissionWavelength.HasValue || ModelOrDummy.ExcitationWavelength.HasValue;
        }

        /// <summary>
        /// Decides whether the entered fields are enough to calculate, and a null or empty string
        /// counts as missing. Within the limit-based subjects, the two-limit comparisons need both
        /// limits and the one-sided ones need only LowerLimit. The range comparisons need
        /// CenterPoint and MaxDeviation, and any other comparison needs UpperLimit.
        /// </summary>
        private bool CanRecalculate(QCItem item)
        {
            switch (item.QCSubject)
            {
                case QCSubject.AbsoluteWithSD:
                    // LowerLimit and UpperLimit properties are enough to do a recalculation
                    if (item.Comparison == QCComparison.Inbetween ||
                        item.Comparison == QCComparison.NotInbetween)
                    {
                        // For example, Inbetween with LowerLimit "1" and an empty UpperLimit
                        // returns false.
                        return !string.IsNullOrEmpty(item.UpperLimit) && !string.IsNullOrEmpty(item.LowerLimit);
                    }

                    if (item.Comparison == QCComparison.GreaterThan ||
                        item.Comparison == QCComparison.LessThan)
                    {
                        return !string.IsNullOrEmpty(item.LowerLimit);
                    }

                    if (item.Comparison == QCComparison.PercentOfRange ||
                        item.Comparison == QCComparison.SdOfRange)
                    {
                        return !string.IsNullOrEmpty(item.CenterPoint) && !string.IsNullOrEmpty(item.MaxDeviation);
                    }

                    // UpperLimit is enough to do a recalculation
                    return !string.IsNullOrEmpty(item.UpperLimit);

                // These four subjects also require XFactor, except for the range comparisons.
                case QCSubject.Absolute:
                case QCSubject.SD:
                case QCSubject.BackgroundWithCutOff:
                case QCSubject.BackgroundWithRC:
                    // XFactor and LowerLimit and UpperLimit properties are enough to do a recalculation.
                    if (item.Comparison == QCComparison.Inbetween ||
                        item.Comparison == QCComparison.NotInbetween)
                    {
                        return !string.IsNullOrEmpty(item.XFactor) 
                               && !string.IsNullOrEmpty(item.UpperLimit) 
                               && !string.IsNullOrEmpty(item.LowerLimit);
                    }

                    // XFactor and LowerLimit are enough to do a recalculation.
                    if (item.Comparison == QCComparison.GreaterThan ||
                        item.Comparison == QCComparison.LessThan)
                    {
                        return !string.IsNullOrEmpty(item.XFactor) && !string.IsNullOrEmpty(item.LowerLimit);
                    }

                    if (item.Comparison == QCComparison.PercentOfRange ||
                        item.Comparison == QCComparison.SdOfRange)
                    {
                        return !string.IsNullOrEmpty(item.CenterPoint) && !string.IsNullOrEmpty(item.MaxDeviation);
                    }

                    // XFactor and UpperLimit are enough to do a recalculation.
                    return !string.IsNullOrEmpty(item.XFactor) && !string.IsNullOrEmpty(item.UpperLimit);

                // Unlike the previous group, CV requires XFactor for the range comparisons too.
                case QCSubject.CV:
                    if (item.Comparison == QCComparison.Inbetween ||
                        item.Comparison == QCComparison.NotInbetween)
                    {
                        return !string.IsNullOrEmpty(item.XFactor)
                               && !string.IsNullOrEmpty(item.UpperLimit)
                               && !string.IsNullOrEmpty(item.LowerLimit);
                    }

                    if (item.Comparison == QCComparison.GreaterThan ||
                        item.Comparison == QCComparison.LessThan)
                    {
                        return !string.IsNullOrEmpty(item.XFactor) && !string.IsNullOrEmpty(item.LowerLimit);
                    }

                    if (item.Comparison == QCComparison.PercentOfRange ||
                        item.Comparison == QCComparison.SdOfRange)
                    {
                        return !string.IsNullOrEmpty(item.XFactor) && !string.IsNullOrEmpty(item.CenterPoint) && !string.IsNullOrEmpty(item.MaxDeviation);
                    }

                    return !string.IsNullOrEmpty(item.XFactor) && !string.IsNullOrEmpty(item.UpperLimit);

                // BackgroundRatio requires both XFactor and YFactor, except for the range
                // comparisons.
                case QCSubject.BackgroundRatio:
                    if (item.Comparison == QCComparison.Inbetween ||
                        item.Comparison == QCComparison.NotInbetween)
                    {
                        return !string.IsNullOrEmpty(item.XFactor) 
                               && !string.IsNullOrEmpty(item.YFactor)
                               && !string.IsNullOrEmpty(item.UpperLimit) 
                               && !string.IsNullOrEmpty(item.LowerLimit);
                    }

                    if (item.Comparison == QCComparison.GreaterThan ||
                        item.Comparison == QCComparison.LessThan)
                    {
                        return !string.IsNullOrEmpty(item.XFactor) 
                               && !string.IsNullOrEmpty(item.YFactor) 
                               && !string.IsNullOrEmpty(item.LowerLimit);
                    }

                    if (item.Comparison == QCComparison.PercentOfRange ||
                        item.Comparison == QCComparison.SdOfRange)
                    {
                        return !string.IsNullOrEmpty(item.CenterPoint) && !string.IsNullOrEmpty(item.MaxDeviation);
                    }

                    return !string.IsNullOrEmpty(item.XFactor) 
                           && !string.IsNullOrEmpty(item.YFactor) 
                           && !string.IsNullOrEmpty(item.UpperLimit);

                case QCSubject.RatioBetweenOrders:
                    // Needs at least one order item.
                    return item.OrderItems.Any();

                case QCSubject.MonotoneOrder:
                    // R2Limit property is enough to do a recalculation.
                    return !string.IsNullOrEmpty(item.R2Limit);

                default:
                    return true; // Defaults to true to allow user to get full calculation by default when adding a new item he did nothing.

            }
        }

        #endregion
        #region Event handlers

        private void AddContextMenu_AddRequested(object sender, AddContextMenuEventArgs e)
        {
            // Creates the item with the subject and comparison chosen in the menu.
            AddItem(e.Subject, e.Comparison);
        }

        private void QualityControlStepViewModel_ValidationErrorsSet(object sender, ValidationErrorsSetEventArgs e)
        {
            // Reruns all registered handlers, including the Wavelengths handler, so newly set
            // errors on the wavelength properties reach the wavelengths control.
            ValidationManager.HandlerEngine.RunValidationHandlers();
        }

        #endregion

    }

}
