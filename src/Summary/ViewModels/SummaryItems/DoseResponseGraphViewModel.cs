/*
 * Builds the graph state for a dose-response summary item from the item's calculation and its
 * DoseResponseStep. Update first rebuilds GraphSettings from the step's first graph setting. It
 * then rebuilds one group model per sample group, and each group reads GraphSettings.Settings, so
 * this order matters. Last, it copies the calculation's errors. Update replaces properties without
 * raising change notifications, so Refresh must be called afterwards for bindings to see the new
 * values. The X axis label gains a unit suffix only when every standard row shares the same
 * non-blank unit.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps;
using Brimerel.MIP.UI.SessionModule.ViewModels;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using Brimerel.MIP.UI.SessionModule.Resources;

namespace Brimerel.MIP.UI.SessionModule.Summary.ViewModels.SummaryItems
{
    public class DoseResponseGraphViewModel : NotifyBaseClass
    {
        private readonly IAuthorization _authorization;

        public DoseResponseGraphViewModel(IAuthorization authorization)
        {
            // The command only sets the flag to true; nothing in this class sets it back to false.
            OpenFitParametersCommand = new RelayCommand(_ => IsFitParametersOpen = true);
            SampleGroups = new ObservableCollection<DoseResponseGroupModel>();
            Errors = new List<ValidationError>();
            IsCrosshairEnabled = false;

            _authorization = authorization;
        }

        public RelayCommand OpenFitParametersCommand { get; private set; }

        public bool IsFitParametersOpen
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        public bool IsCrosshairEnabled
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Always false in this graph.
        /// </summary>
        public bool HasNegativeLog
        {
            get { return false; }
        }

        #region Binding Properties

        public ObservableCollection<DoseResponseGroupModel> SampleGroups { get; private set; }
        public GraphSettingsViewModel GraphSettings { get; private set; }
        /// <summary>
        /// Empty until an Update finds a graph setting; otherwise the title comes from the stored
        /// settings.
        /// </summary>
        public string Title { get { return GraphSettings == null ? string.Empty : GraphSettings.Settings.Title; } }

        public string XAxisLabel
        {
            // The resource text is followed by GetCommonXUnit, for example " [nM]" when every
            // standard uses nM, or nothing when units differ or are blank.
            get { return Resources.SessionModule.Concentration + GetCommonXUnit(); }
        }
        public List<ValidationError> Errors { get; private set; }

        public bool HasCurveFits
        {
            get
            {
                // True when at least one group has a curve fit; false for an empty collection.
                return SampleGroups != null && SampleGroups.Any(x => x.HasCurveFit);
            }
        }

        #endregion

        public void Update(SummaryItem summaryItem, SessionViewModel sessionViewModel)
        {
            // Precondition: summaryItem must be a DoseResponseSummaryItem; otherwise the as-cast
            // yields null and this member access throws.
            var calculation = (summaryItem as DoseResponseSummaryItem).DoseResponse;
            // Graph settings are rebuilt before the groups because CreateSampleGroupModel passes
            // GraphSettings.Settings into each group model.
            UpdateGraphSettings(calculation, sessionViewModel);

            UpdateSampleGroups(calculation);

            // Errors is an auto-property without notification, so the new list becomes visible
            // only after Refresh.
            Errors = ((ICalculation)calculation).Errors;
        }

        public void Refresh()
        {
            // Raises notifications for every property Update can replace, since those setters
            // notify nothing themselves.
            OnPropertyChanged(() => GraphSettings);
            OnPropertyChanged(() => Title);
            OnPropertyChanged(() => SampleGroups);
            OnPropertyChanged(() => HasCurveFits);
            OnPropertyChanged(() => XAxisLabel);
            OnPropertyChanged(() => Errors);
        }

        private void UpdateGraphSettings(IDoseResponseCalculation calculation, SessionViewModel sessionViewModel)
        {
            // Only the first graph setting of the step is used; when the step has none, the graph
            // has no settings.
            var graphSetting = (((ICalculation)calculation).Step as DoseResponseStep).GraphSettings.FirstOrDefault();

            if(graphSetting == null)
            {
                GraphSettings = null;
            }
            else
            {
                // The flags tell the settings view model whether the Y and X scales are
                // logarithmic, and the session callback is handed over with them.
                GraphSettings = new GraphSettingsViewModel(graphSetting, sessionViewModel.UpdateSessionXmlData, graphSetting.YScale == ScaleType.Log, graphSetting.XScale == ScaleType.Log);
            }
        }

        private void UpdateSampleGroups(IDoseResponseCalculation calculation)
        {
            var newSampleGroups = new List<DoseResponseGroupModel>();
            var step = ((ICalculation)calculation).Step as DoseResponseStep;

            // The loop index is kept because it picks each group's color.
            for (var index = 0; index < step.SampleGroups.Count; index++)
            {
                var doseResponseSampleGroup = step.SampleGroups[index];
                var doseResponseGroup = CreateSampleGroupModel(doseResponseSampleGroup, index, calculation);
                newSampleGroups.Add(doseResponseGroup);
            }

            // A new collection replaces the old one, so bound views follow it only once Refresh
            // raises the notification.
            SampleGroups = new ObservableCollection<DoseResponseGroupModel>(newSampleGroups);
        }

        private DoseResponseGroupModel CreateSampleGroupModel(SampleGroup sampleGroup, int sampleGroupIndex, IDoseResponseCalculation calculation)
        {
            // The authorization given to this view model is passed to every group;
            // DoseResponseSummaryViewModel supplies null.
            var groupModel = new DoseResponseGroupModel(null, null, _authorization);

            // Colors cycle through the palette: with eight colors, the group at index 9 gets color
            // 1.
            var colorIndex = sampleGroupIndex % DoseResponseStepViewModel.GroupColors.Count;
            groupModel.GroupColor = DoseResponseStepViewModel.GroupColors[colorIndex];
            // Freeze throws for a Freezable that cannot be frozen, hence the check; a frozen brush
            // is read-only and usable across threads.
            if (groupModel.GroupColor.CanFreeze)
            {
                groupModel.GroupColor.Freeze();
            }

            var graphSettings = (GraphSettings == null ? null : GraphSettings.Settings);
            // Each part is looked up by the sample group's id, so a group missing from a
            // dictionary gets null for that part; the error list is always new and empty.
            groupModel.Reset(
                sampleGroup,
                null,
                GetItemForGroup(sampleGroup.Id, calculation.CurveFits),
                GetItemForGroup(sampleGroup.Id, calculation.GraphData),
                graphSettings,
                GetItemForGroup(sampleGroup.Id, calculation.StandardRows),
                GetItemForGroup(sampleGroup.Id, calculation.TargetRows),
                new List<ValidationError>()
            );
            return groupModel;
        }

        private T GetItemForGroup<T>(Guid sampleGroupId, IDictionary<Guid, T> dictionary) where T : class
        {
            // A null dictionary and a missing key both give null, so callers need no separate
            // checks.
            if (dictionary == null || !dictionary.ContainsKey(sampleGroupId))
                return null;

            return dictionary[sampleGroupId];
        }


        /// <summary>
        /// returns the concentration unit if it is common across all groups.  If units are different for different groups or not specified, an empty string is returned
        /// </summary>
        private string GetCommonXUnit()
        {
            // The first standard of the first group sets the reference unit; for example units nM,
            // nM, nM give " [nM]", while nM and uM give "". The comparison is ordinal and
            // case-sensitive, so nM and nm count as different.
            var firstGroup = SampleGroups.FirstOrDefault();
            if (firstGroup == null) return string.Empty;

            var firstRow = firstGroup.Standards.FirstOrDefault();
            // If the first group has no standards, the result is empty even when later groups have
            // some.
            if (firstRow == null) return string.Empty;

            var commonUnit = firstRow.Sample.Unit;
            foreach (var doseGroup in SampleGroups)
            {
                foreach (var standardRow in doseGroup.Standards)
                {
                    if (commonUnit != standardRow.Sample.Unit)
                        return string.Empty;
                }
            }
            if (string.IsNullOrWhiteSpace(commonUnit))
                return string.Empty;
            return " [" + commonUnit + "]";
        }
    }
}
