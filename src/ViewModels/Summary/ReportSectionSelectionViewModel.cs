/*
 * A node in a tree of report sections that can be ticked for export and can carry per-section
 * export options: list or plate, with or without times, and row or column. Ticking a node pushes
 * the value down to all its descendants, and a parent's tick is recomputed from its children,
 * becoming null when they disagree. Setting the tick or any export flag through its property calls
 * the supplied callback with true. Button texts, tooltips and margins are computed on each read
 * from ReportExportType, IsMultipoint, IsNoTimesCalculation and the export flags, and the setters
 * of those inputs raise change notifications for the computed properties.
 */
using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.SessionModule.Resources;

namespace Brimerel.MIP.UI.SessionModule.ViewModels.Summary
{
    using SessionModule = Brimerel.MIP.UI.SessionModule.Resources.SessionModule;

    /// <summary>
    /// This class is ViewModel of the ReportSectionSelectionView and holds data such as the selected report type of the summary tree table
    /// </summary>
    public class ReportSectionSelectionViewModel : NotifyBaseClass
    {
        /// <summary>
        /// Backing field for the tri-state tick; null means the children disagree. It is written
        /// only in SetIsChecked, so tree propagation can change it without going through the
        /// IsChecked setter and its callback.
        /// </summary>
        private bool? _isChecked;
        /// <summary>
        /// Callback invoked with true after a user-facing change to the tick or an export flag; may
        /// be null, and every call site checks for that.
        /// </summary>
        private Action<bool> _sessionXmlDataUpdate;

        public ReportSectionSelectionViewModel(Action<bool> sessionXmlDataUpdate)
        {
            Children = new List<ReportSectionSelectionViewModel>();
            // Runs before the callback field is assigned, so this default does not fire the
            // callback during construction.
            IsRowExport = true;
            _sessionXmlDataUpdate = sessionXmlDataUpdate;

            // Each command ignores its parameter and flips one export flag, which in turn fires
            // the callback and refreshes the matching button text.
            ToggleListPlateCmd = new RelayCommand(_ =>
            {
                ToggleListPlate();
            });

            ToggleExportTimesCmd = new RelayCommand(_ =>
            {
                ToggleExportTimes();
            });

            ToggleRowColumnCmd = new RelayCommand(_ =>
            {
                ToggleRowColumn();
            });
        }

        /// <summary>
        /// Child sections; SetIsChecked and VerifyCheckState walk this list, so every child whose
        /// Parent points here should also be in it.
        /// </summary>
        public IList<ReportSectionSelectionViewModel> Children
        {
            get { return Get<IList<ReportSectionSelectionViewModel>>(); }
            set
            {
                Set<IList<ReportSectionSelectionViewModel>>(value);
                OnPropertyChanged("Children");
            }
        }

        /// <summary>
        /// Used only to ask the parent to recompute its tick after this node changes; null for a
        /// root, which stops the upward walk.
        /// </summary>
        public ReportSectionSelectionViewModel Parent { get; set; }

        public bool? IsChecked
        {
            get { return _isChecked; }
            // Always pushes a non-null value down to the children. For AbsorbanceInfiniteF200 and
            // Luminescence steps the parent is not re-evaluated, so it keeps its current tick; for
            // every other step type the change ripples up to the root. The callback fires once,
            // for this node only.
            set
            {
                if (Type == StepType.AbsorbanceInfiniteF200 || Type == StepType.Luminescence)
                {
                    SetIsChecked(value, true, false, Children);
                }
                else
                {
                    SetIsChecked(value, true, true, Children);
                }
                if (_sessionXmlDataUpdate != null)
                {
                    _sessionXmlDataUpdate(true);
                }
            }
        }

        public bool IsInitiallySelected { get; set; }

        public ReportSummaryType ReportExportType
        {
            get { return Get<ReportSummaryType>(); }
            // Changing the report type can change every computed text, tooltip and margin below,
            // so all of them are re-notified.
            set
            {
                Set<ReportSummaryType>(value);
                OnPropertyChanged(() => ListPlateButtonText);
                OnPropertyChanged(() => ListPlateButtonToolTip);
                OnPropertyChanged(() => WithTimesButtonText);
                OnPropertyChanged(() => WithTimesButtonToolTip);
                OnPropertyChanged(() => RowColumnButtonText);
                OnPropertyChanged(() => RowColumnButtonToolTip);
                OnPropertyChanged(() => ListPlateButtonMargin);
                OnPropertyChanged(() => TimesButtonMargin);
            }
        }

        public bool IsMultipoint
        {
            get { return Get<bool>(); }
            // Takes part in the same conditions as ReportExportType, so the same set of computed
            // properties is re-notified.
            set
            {
                Set<bool>(value);
                OnPropertyChanged(() => ListPlateButtonText);
                OnPropertyChanged(() => ListPlateButtonToolTip);
                OnPropertyChanged(() => WithTimesButtonText);
                OnPropertyChanged(() => WithTimesButtonToolTip);
                OnPropertyChanged(() => RowColumnButtonText);
                OnPropertyChanged(() => RowColumnButtonToolTip);
                OnPropertyChanged(() => ListPlateButtonMargin);
                OnPropertyChanged(() => TimesButtonMargin);
            }
        }

        public bool IsNoTimesCalculation
        {
            get
            {
                return Get<bool>();
            }
            // Only the times button and its margin read this flag, but the full set is re-notified
            // to match the other two inputs.
            set
            {
                Set<bool>(value);
                OnPropertyChanged(() => ListPlateButtonText);
                OnPropertyChanged(() => ListPlateButtonToolTip);
                OnPropertyChanged(() => WithTimesButtonText);
                OnPropertyChanged(() => WithTimesButtonToolTip);
                OnPropertyChanged(() => RowColumnButtonText);
                OnPropertyChanged(() => RowColumnButtonToolTip);
                OnPropertyChanged(() => ListPlateButtonMargin);
                OnPropertyChanged(() => TimesButtonMargin);
            }
        }

        public string Name { get; set; }

        public ExportReportType ExportType { get; set; }

        public StepType Type { get; set; }

        public Guid Id { get; set; }

        public bool IsListExport
        {
            get
            {
                return Get<bool>();
            }
            // Only the text is re-notified: the tooltip and margin depend on whether the text is
            // empty, and that is decided by the report type and IsMultipoint, not by this flag.
            set
            {
                Set<bool>(value);

                if (_sessionXmlDataUpdate != null)
                {
                    _sessionXmlDataUpdate(true);
                }
                OnPropertyChanged(() => ListPlateButtonText);
            }
        }

        public bool IsWithTimesExport
        {
            get
            {
                return Get<bool>();
            }
            set
            {
                Set<bool>(value);

                if (_sessionXmlDataUpdate != null)
                {
                    _sessionXmlDataUpdate(true);
                }

                OnPropertyChanged(() => WithTimesButtonText);
            }
        }

        public bool IsRowExport
        {
            get
            {
                return Get<bool>();
            }
            set
            {
                Set<bool>(value);

                if (_sessionXmlDataUpdate != null)
                {
                    _sessionXmlDataUpdate(true);
                }
                OnPropertyChanged(() => RowColumnButtonText);
            }
        }

        public string ListPlateButtonText
        {
            // Non-empty only for PlateLayout, PlateMap or multipoint sections; e.g. a SampleTable
            // that is not multipoint returns an empty string, which also clears the tooltip and
            // margin.
            get
            {
                if (ReportExportType == ReportSummaryType.PlateLayout || ReportExportType == ReportSummaryType.PlateMap || IsMultipoint)
                {
                    if (IsListExport == false)
                    {
                        return SessionModule.ResultPlateView;
                    }
                    else
                    {
                        return SessionModule.ResultGridView;
                    }
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public string ListPlateButtonToolTip
        {
            get
            {
                // Derives visibility from the text, so the tooltip appears exactly when the button
                // text does.
                if (string.IsNullOrEmpty(ListPlateButtonText))
                {
                    return string.Empty;
                }
                else
                {
                    return SessionModule.ExportReportListPlateToolTip;
                }
            }
        }

        public string WithTimesButtonText
        {
            // Branches are tried in order and only the first match counts. A SampleTable shows a
            // text regardless of IsNoTimesCalculation. A MeasurementTable with
            // IsNoTimesCalculation set falls through to the third branch, and there, if it is
            // multipoint, returns empty because the flag is still set.
            get
            {
                var txt = string.Empty;

                if (ReportExportType == ReportSummaryType.SampleTable)
                {
                    txt = IsWithTimesExport ? SessionModule.ExportReportTimes : SessionModule.ExportReportSamples;
                }
                else if (ReportExportType == ReportSummaryType.MeasurementTable && !IsNoTimesCalculation)
                {
                    txt = IsWithTimesExport ? SessionModule.ExportReportMeasTimes : SessionModule.ExportReportAvgTimes;
                }
                else if (ReportExportType == ReportSummaryType.PlateTable || IsMultipoint || ReportExportType == ReportSummaryType.PlateMap)
                {
                    if (IsNoTimesCalculation == false)
                    {
                        txt = IsWithTimesExport ? SessionModule.ExportReportTimes : SessionModule.ExportReportNoTimes;
                    }
                }

                return txt;
            }
        }

        public string WithTimesButtonToolTip
        {
            // Unlike the text, a MeasurementTable always gets its tooltip, even when
            // IsNoTimesCalculation makes the text empty.
            get
            {
                var tt = string.Empty;

                if (ReportExportType == ReportSummaryType.MeasurementTable)
                {
                    tt = SessionModule.ExportReportAvgMeasToolTip;
                }
                else if (ReportExportType == ReportSummaryType.SampleTable)
                {
                    tt = SessionModule.ExportReportSampleTimeToolTip;
                }
                else if (ReportExportType == ReportSummaryType.PlateTable || IsMultipoint || ReportExportType == ReportSummaryType.PlateMap)
                {
                    tt = SessionModule.ExportReportTimesOrWithoutTimesToolTip;
                }

                return tt;
            }
        }

        public string RowColumnButtonText
        {
            get
            {
                // Any of these four table or map types, or a multipoint section, shows the
                // row/column text; PlateLayout and other types that are not multipoint get an
                // empty string.
                if (ReportExportType == ReportSummaryType.MeasurementTable || ReportExportType == ReportSummaryType.SampleTable || ReportExportType == ReportSummaryType.PlateTable || ReportExportType == ReportSummaryType.PlateMap || IsMultipoint)
                {
                    if (IsRowExport == false)
                    {
                        return SessionModule.ExportReportColumn;
                    }
                    else
                    {
                        return SessionModule.ExportReportRow;
                    }
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public string RowColumnButtonToolTip
        {
            get
            {
                if (string.IsNullOrEmpty(RowColumnButtonText))
                {
                    return string.Empty;
                }
                else
                {
                    return SessionModule.ExportReportRowColumnToolTip;
                }
            }
        }

        public System.Windows.Thickness ListPlateButtonMargin
        {
            get
            {
                // A 15-unit left gap only when the list/plate text is present, so an empty button
                // takes no room.
                if (string.IsNullOrEmpty(ListPlateButtonText))
                {
                    return new System.Windows.Thickness(0, 0, 0, 0);
                }
                else
                {
                    return new System.Windows.Thickness(15, 0, 0, 0);
                }
            }
        }

        public System.Windows.Thickness TimesButtonMargin
        {
            get
            {
                // True if either side holds. Plate export with times calculation enabled gives a
                // 15-unit gap for any report type; otherwise the second group of types, or
                // IsMultipoint, still gives 15 even when the times text is empty.
                if ((IsWithTimesExportVisible && IsNoTimesCalculation == false) || (ReportExportType == ReportSummaryType.MeasurementTable || ReportExportType == ReportSummaryType.SampleTable || ReportExportType == ReportSummaryType.PlateTable || ReportExportType == ReportSummaryType.PlateMap || IsMultipoint))
                {
                    return new System.Windows.Thickness(15, 0, 0, 0);
                }
                else
                {
                    return new System.Windows.Thickness(0, 0, 0, 0);
                }
            }
        }

        public RelayCommand ToggleListPlateCmd { get; private set; }

        public RelayCommand ToggleExportTimesCmd { get; private set; }
        public RelayCommand ToggleRowColumnCmd { get; private set; }

        public bool IsListExportVisible
        {
            get
            {
                // Shown only for plate exports, and hidden for EventFlag sections even then.
                if (ExportType == ExportReportType.Plate && (ReportExportType != ReportSummaryType.EventFlag))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool IsWithTimesExportVisible
        {
            get
            {
                // Depends only on ExportType; the report type does not affect visibility here.
                if (ExportType == ExportReportType.Plate)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool IsRowColumnVisible
        {
            get
            {
                if (ExportType == ExportReportType.Plate)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Goes through the property setter, so the callback fires and the button text refreshes.
        /// </summary>
        public void ToggleListPlate()
        {
            IsListExport = !IsListExport;
        }

        public void ToggleExportTimes()
        {
            IsWithTimesExport = !IsWithTimesExport;
        }

        public void ToggleRowColumn()
        {
            IsRowExport = !IsRowExport;
        }

        /// <summary>
        /// Children are updated with updateParent false. Otherwise each child would make this node
        /// run VerifyCheckState in the middle of the loop. With mixed old states that would reset
        /// _isChecked to null, and the later children would then be handed null instead of the
        /// requested value. A null value is never pushed down, so ticked children stay as they are
        /// when a node becomes indeterminate. Recursion bypasses the IsChecked setter, so
        /// descendants do not fire the callback.
        /// </summary>
        private void SetIsChecked(bool? value, bool updateChildren, bool updateParent, IList<ReportSectionSelectionViewModel> children)
        {
            _isChecked = value;

            if (updateChildren == true && _isChecked.HasValue == true)
            {
                foreach (var child in children)
                {
                    var grandchildren = child.Children;
                    child.SetIsChecked(_isChecked, updateChildren: true, updateParent: false, children: grandchildren);
                }
            }

            // Runs after the children are updated, so the parent sees this node's final value.
            if (updateParent == true && this.Parent != null)
            {
                Parent.VerifyCheckState();
            }

            OnPropertyChanged(() => IsChecked);
        }

        private void VerifyCheckState()
        {
            // Stays null when there are no children, so a node with an empty list becomes
            // indeterminate.
            bool? state = null;

            for (int i = 0; i < Children.Count; i++)
            {
                var current = Children[i].IsChecked;

                // The first child seeds the state; any later child that differs sets it to null
                // and stops the scan. For example, [true, true, true] gives true, and [true,
                // false, true] gives null.
                if (i == 0)
                {
                    state = current;
                    continue;
                }

                if (state != current)
                {
                    state = null;
                    break;
                }
            }

            // updateChildren false keeps the result from being pushed back down over the children
            // it came from; updateParent true carries the recomputation on up to the root.
            SetIsChecked(state, updateChildren: false, updateParent: true, children: Children);
        }
    }
}
