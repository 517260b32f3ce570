/*
 * Hosts a DevExpress master-detail grid of standard samples and their replicates, and drives its
 * row expansion and right-click menus. Check boxes in rows expand or collapse a master row through
 * the view's table commands, which are found from the box's RowData. When a sample or replicate
 * menu opens, the handlers store the rows the menu will act on in the curve-fit group's
 * StandardMenuResultRows. They then show or hide the enable and disable buttons from the
 * replicates' Disabled flags, gated by IsContextMenuEnabled.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps;

namespace Brimerel.MIP.UI.SessionModule.Result.Views.Steps
{
    /// <summary>
    /// Interaction logic for StandardsGridControl.xaml
    /// </summary>
    public partial class StandardsGridControl : UserControl
    {
        /// <summary>
        /// Backs NumFormat, which defaults to 1.
        /// </summary>
        private static readonly DependencyProperty NumFormatProperty =
            DependencyProperty.Register("NumFormat", typeof (int), typeof (StandardsGridControl), new FrameworkPropertyMetadata(1));

        /// <summary>
        /// Backs NumFormatType, which defaults to ESignificantFigure.
        /// </summary>
        private static readonly DependencyProperty NumFormatTypeProperty =
          DependencyProperty.Register("NumFormatType", typeof(CalculatedDataNumberFormatType), typeof(StandardsGridControl),
              new FrameworkPropertyMetadata(CalculatedDataNumberFormatType.ESignificantFigure));

        /// <summary>
        /// Whether the replicate buttons of the context menu show; false by default.
        /// </summary>
        private static readonly DependencyProperty IsContextMenuEnabledProperty =
            DependencyProperty.Register("IsContextMenuEnabled", typeof (bool), typeof (StandardsGridControl),
                new FrameworkPropertyMetadata(false));

        /// <summary>Initializes a new instance of the <see cref="StandardsGridControl"/> class.</summary>
        public StandardsGridControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both names must equal the Name of a BarButtonItem among the replicate menu items,
        /// because FindMenuItem matches on that string and throws when nothing matches.
        /// </summary>
        public static string ReplicateSampleDisableButtonName { get { return "ReplicateSampleDisable"; } }
        public static string ReplicateSampleEnableButtonName { get { return "ReplicateSampleEnable"; } }
        public int NumFormat
        {
            get { return (int)GetValue(NumFormatProperty); }
            set { SetValue(NumFormatProperty, value); }
        }
        /// <summary>
        /// Gets or sets the format
        /// </summary>
        public CalculatedDataNumberFormatType NumFormatType
        {
            get { return (CalculatedDataNumberFormatType)GetValue(NumFormatTypeProperty); }
            set { SetValue(NumFormatTypeProperty, value); }
        }

        public bool IsContextMenuEnabled
        {
            get { return (bool)GetValue(IsContextMenuEnabledProperty); }
            set { SetValue(IsContextMenuEnabledProperty, value); }
        }

        /// <summary>Expands all rows.</summary>
        public void ExpandAllRows()
        {
            // The bound is the visible row count, read once before the first expansion. Each index
            // from 0 up to it is passed to ExpandMasterRow as a row handle.
            for (int count = Grid.VisibleRowCount, i = 0; i < count; i++)
            {
                Grid.ExpandMasterRow(i);
            }
        }

        /// <summary>
        /// Returns null unless the sender is a CheckBox whose DataContext is grid RowData, so the
        /// checked and unchecked handlers do nothing for any other sender.
        /// </summary>
        private static TableViewCommands GetCommands(object sender)
        {
            var checkBox = sender as CheckBox;
            if (checkBox == null)
            {
                return null;
            }

            var rowData = checkBox.DataContext as RowData;
            if (rowData == null)
            {
                return null;
            }

            return rowData.View.Commands as TableViewCommands;
        }

        private void IsExpandedChecBoxChecked(object sender, RoutedEventArgs e)
        {
            var commands = GetCommands(sender);
            if (commands != null)
            {
                // These casts cannot fail here, because a non-null result from GetCommands means
                // the sender is a CheckBox with RowData context. The row handle picks the master
                // row to expand.
                commands.ExpandMasterRow.Execute(((RowData)((CheckBox)sender).DataContext).RowHandle.Value);
            }
        }

        private void IsExpandedChecBoxUnchecked(object sender, RoutedEventArgs e)
        {
            var commands = GetCommands(sender);
            if (commands != null)
            {
                commands.CollapseMasterRow.Execute(((RowData)((CheckBox)sender).DataContext).RowHandle.Value);
            }
        }

        private void OnShowStandardSampleGridMenu(object sender, GridMenuEventArgs e)
        {
            // Sample menu: the event source's DataContext must be the curve-fit group and the
            // clicked cell must carry a row, or the menu opens unchanged.
            var group = ((FrameworkElement) e.Source).DataContext as ICurveFitGroup;
            if (group == null)
            {
                return;
            }

            var cell = e.TargetElement as GridCellContentPresenter;
            if (cell == null || cell.RowData == null || cell.RowData.Row == null)
            {
                return;
            }

            var row = cell.RowData.Row as StandardSampleResultRow;
            if (row.Replicates == null)
            {
                return;
            }

            // All replicates of the clicked sample are copied into a new collection and become the
            // rows the menu commands act on.
            group.StandardMenuResultRows = new ObservableCollection<CurveFitResultRow>(row.Replicates);
            UpdateSampleDisableButtonsVisibility(row, SampleDisable, SampleEnable);
        }

        private void OnShowStandardReplicateGridMenu(object sender, GridMenuEventArgs e)
        {
            // Replicate menu: the source's RowData row is the parent sample, and its CurveFitGroup
            // receives the one clicked replicate as its menu rows.
            var sampleRow = (((FrameworkElement)e.Source).DataContext as RowData).Row as StandardSampleResultRow;
            if (sampleRow == null || sampleRow.CurveFitGroup == null)
            {
                return;
            }

            var cell = e.TargetElement as GridCellContentPresenter;
            if (cell == null || cell.RowData == null || cell.RowData.Row == null)
            {
                return;
            }

            var row = cell.RowData.Row as CurveFitResultRow;
            sampleRow.CurveFitGroup.StandardMenuResultRows = new ObservableCollection<CurveFitResultRow>() { row };
            // First throws InvalidOperationException if any of these four names is absent from
            // e.Items.
            var disableSample = FindMenuItem(e.Items, ReplicateSampleDisableButtonName);
            var enableSample = FindMenuItem(e.Items, ReplicateSampleEnableButtonName);
            var disable = FindMenuItem(e.Items, "ReplicateDisable");
            var enable = FindMenuItem(e.Items, "ReplicateEnable");

            UpdateSampleDisableButtonsVisibility(sampleRow, disableSample, enableSample);

            // With the menu enabled, an aggregated sample hides both replicate buttons; otherwise
            // exactly one of them shows, so a disabled replicate gets only Enable. With the menu
            // disabled, both are hidden, since IsContextMenuEnabled is false in that branch.
            if (IsContextMenuEnabled)
            {
                if (sampleRow.Aggregated)
                {
                    disable.IsVisible = enable.IsVisible = false;
                }
                else
                {
                    disable.IsVisible = !row.Disabled;
                    enable.IsVisible = row.Disabled;
                }
            }
            else
            {
                disable.IsVisible = IsContextMenuEnabled;
                enable.IsVisible = IsContextMenuEnabled;
            }
        }

        private void UpdateSampleDisableButtonsVisibility(StandardSampleResultRow sampleRow, BarButtonItem disableButton, BarButtonItem enableButton)
        {
            // Enable shows when at least one replicate is disabled, and disable shows when at
            // least one is not, so two enabled and one disabled replicate show both. An empty
            // Replicates list hides both, and IsContextMenuEnabled being false hides both
            // regardless.
            var anyEnabled = sampleRow.Replicates.Any(x => x.Disabled);
            var anyDisabled = sampleRow.Replicates.Any(x => !x.Disabled);
            enableButton.IsVisible = anyEnabled && IsContextMenuEnabled;
            disableButton.IsVisible = anyDisabled && IsContextMenuEnabled;
        }

        private BarButtonItem FindMenuItem(IEnumerable<BarItem> items, string name)
        {
            // Matches on the item's Name cast to string, and skips any item that is not a
            // BarButtonItem.
            return items.OfType<BarButtonItem>().First(x => (string)x.Name == name);
        }
    }
}
