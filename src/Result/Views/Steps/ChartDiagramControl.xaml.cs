/*
 * Hosts a DevExpress chart (xChart, with diagram xDiagram) and rebuilds its series from two
 * inputs: the Series templates (DiagramSeries) and the ItemsSource groups, with one chart series
 * built per template for each group. Dependency property callbacks push titles, crosshair settings
 * and axis settings onto the inner chart. A 500 ms timer debounces collection changes of
 * ItemsSource before a rebuild is handed to the dispatcher. Loading copies titles, series and
 * axes; unloading drops the collection subscription and the titles. A custom crosshair handler
 * writes sample, well and ED labels formatted with the number format of a
 * DoseResponseStepViewModel taken from DataContext, or hides them all when no such view model is
 * found.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Markup.Primitives;
using System.Text;
using System.Timers;
using DevExpress.Xpf.Charts;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.SessionModule.Result.Helpers;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps;
using D = System.Drawing;
using M = System.Windows.Media;
using Brimerel.MIP.UI.SessionModule.Resources;

namespace Brimerel.MIP.UI.SessionModule.Result.Views.Steps
{
    /// <summary>
    ///   XChart Step View to display Extrapolation Graphics .
    /// </summary>
    public partial class ChartDiagramControl : UserControl
    {
        #region Members
        /// <summary>
        /// View model taken from DataContext by ChartDiagramControl_OnLoaded; it supplies the
        /// number format used in crosshair labels and stays null when the DataContext is of another
        /// type.
        /// </summary>
        private DoseResponseStepViewModel _vm;

        /// <summary>
        /// Set true by ChartDiagramControl_OnLoaded when no DoseResponseStepViewModel is found;
        /// while true, every crosshair element is hidden instead of labelled.
        /// </summary>
        private bool isSummaryChart = false;
        #endregion

        /// <summary>
        /// The callback fires only when the collection reference changes, not when titles are added
        /// to it, so titles added to the collection reach the chart through OnLoaded.
        /// </summary>
        public static readonly DependencyProperty TitlesProperty = DependencyProperty.Register(
                "Titles",
                typeof(TitleCollection),
                typeof(ChartDiagramControl),
                new PropertyMetadata(new TitleCollection(), TitlesChangedCallback));

        /// <summary>
        /// The new value is assigned straight to xChart; null or a value of another type is
        /// ignored, so the chart keeps its previous options.
        /// </summary>
        public static readonly DependencyProperty CrosshairOptionsProperty =
            DependencyProperty.Register(
                "CrosshairOptions",
                typeof(CrosshairOptions),
                typeof(ChartDiagramControl),
                new PropertyMetadata(new CrosshairOptions(), CrosshairOptionsChangedCallback));

        /// <summary>
        /// Defaults to true; because the callback runs only on a change, the default itself is
        /// never pushed to xChart.
        /// </summary>
        public static readonly DependencyProperty CrosshairEnabledProperty =
            DependencyProperty.Register(
                "CrosshairEnabled",
                typeof(bool),
                typeof(ChartDiagramControl),
                new PropertyMetadata(true, CrosshairEnabledChangedCallback));

        /// <summary>
        /// An axis set here is only a settings source: CopyAxisProperties copies its values onto
        /// xDiagram.AxisX. Later edits to the assigned axis reach the diagram only through the
        /// bindings cloned at copy time.
        /// </summary>
        public static readonly DependencyProperty AxisXProperty = DependencyProperty.Register(
            "AxisX",
            typeof(AxisX2D),
            typeof(ChartDiagramControl),
            new PropertyMetadata(null, AxisXPropertyChangedCallback));

        /// <summary>
        /// Works like AxisX, but for xDiagram.AxisY; setting null leaves the diagram axis as it is.
        /// </summary>
        public static readonly DependencyProperty AxisYProperty = DependencyProperty.Register(
            "AxisY",
            typeof(AxisY2D),
            typeof(ChartDiagramControl),
            new PropertyMetadata(
                null,
                AxisYPropertyChangedCallback));

        /// <summary>
        /// Templates for chart series; UpdateSeries turns each one into a chart series per
        /// ItemsSource group. Replacing the collection triggers a rebuild, but adding items to it
        /// does not.
        /// </summary>
        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(
                "Series",
                typeof(ObservableCollection<DiagramSeries>),
                typeof(ChartDiagramControl),
                new PropertyMetadata(
                    new ObservableCollection<DiagramSeries>(),
                    SeriesSourceChangedCallback));

        /// <summary>
        /// Groups of curve-fit data; each group yields one set of chart series. If the source
        /// raises CollectionChanged, its changes lead to a debounced rebuild.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
                "ItemsSource",
                typeof(IEnumerable<ICurveFitGroup>),
                typeof(ChartDiagramControl),
                new PropertyMetadata(null, ItemsSourceChangedCallback));

        /// <summary>
        ///     Initializes a new instance of the <see cref="ChartDiagramControl" /> class.
        /// </summary>
        public ChartDiagramControl()
        {
            InitializeComponent();

            // The registered defaults are one collection shared by every control, so each control
            // gets empty collections of its own before the XAML content is applied.
            Titles = new TitleCollection();
            Series = new ObservableCollection<DiagramSeries>();

            // OnLoaded removes itself on its first run, so its copy work happens once per control
            // instance.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            // The 500 ms interval is the debounce delay; only OnItemsSourceChanged starts the
            // timer.
            _updateTimer = new Timer(500.0);
            _updateTimer.Elapsed += _updateTimer_Elapsed;
        }

        #region Properties

        public TitleCollection Titles
        {
            get { return GetValue(TitlesProperty) as TitleCollection; }
            set { SetValue(TitlesProperty, value); }
        }

        public CrosshairOptions CrosshairOptions
        {
            get { return GetValue(CrosshairOptionsProperty) as CrosshairOptions; }

            set { SetValue(CrosshairOptionsProperty, value); }
        }

        public bool CrosshairEnabled
        {
            get { return (bool) GetValue(CrosshairEnabledProperty); }

            set { SetValue(CrosshairEnabledProperty, value); }
        }

        public AxisX2D AxisX
        {
            get { return GetValue(AxisXProperty) as AxisX2D; }

            set { SetValue(AxisXProperty, value); }
        }

        public AxisY2D AxisY
        {
            get { return GetValue(AxisYProperty) as AxisY2D; }

            set { SetValue(AxisYProperty, value); }
        }

        public ObservableCollection<DiagramSeries> Series
        {
            get { return GetValue(SeriesProperty) as ObservableCollection<DiagramSeries>; }
            set { SetValue(SeriesProperty, value); }
        }

        public IEnumerable<ICurveFitGroup> ItemsSource
        {
            get { return GetValue(ItemsSourceProperty) as IEnumerable<ICurveFitGroup>; }
            set { SetValue(ItemsSourceProperty, value); }
        }

        #endregion

        #region Static Callbacks

        private static void CrosshairOptionsChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs ea)
        {
            var c = sender as ChartDiagramControl;
            if (c == null || !(ea.NewValue is CrosshairOptions))
            {
                return;
            }

            c.xChart.CrosshairOptions = ea.NewValue as CrosshairOptions;
        }

        private static void CrosshairEnabledChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs ea)
        {
            var c = sender as ChartDiagramControl;
            if (c == null)
            {
                return;
            }

            c.xChart.CrosshairEnabled = (bool) ea.NewValue;
        }

        private static void AxisXPropertyChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs ea)
        {
            var c = sender as ChartDiagramControl;
            var axisX = ea.NewValue as AxisX2D;
            if (c == null || axisX == null)
            {
                return;
            }

            // c.AxisX already holds the new value here, so it serves as the copy source.
            CopyAxisProperties(c.AxisX, c.xDiagram.AxisX);
        }

        private static void AxisYPropertyChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs ea)
        {
            var c = sender as ChartDiagramControl;
            var axisY = ea.NewValue as AxisY2D;
            if (c == null || axisY == null)
            {
                return;
            }

            CopyAxisProperties(c.AxisY, c.xDiagram.AxisY);
        }

        private static void TitlesChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs ea)
        {
            var c = sender as ChartDiagramControl;
            if (c == null)
            {
                return;
            }

            // Rebuilds xChart.Titles from scratch from the new collection.
            c.UpdateTitles();
        }

        private static void SeriesSourceChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs ea)
        {
            var c = sender as ChartDiagramControl;
            if (c == null)
            {
                return;
            }

            c.UpdateSeries();
        }

        private static void ItemsSourceChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs ea)
        {
            var c = sender as ChartDiagramControl;
            if (c == null)
            {
                return;
            }

            // Moves the CollectionChanged handler from the old source to the new one. A source
            // that does not raise the event is rebuilt only here and on load.
            var oldCc = ea.OldValue as INotifyCollectionChanged;
            var newCc = ea.NewValue as INotifyCollectionChanged;

            if (oldCc != null)
            {
                oldCc.CollectionChanged -= c.OnItemsSourceChanged;
            }

            if (newCc != null)
            {
                newCc.CollectionChanged += c.OnItemsSourceChanged;
            }

            // A replaced source is rebuilt at once, without going through the timer.
            c.UpdateSeries();
        }

        /// <summary>
        ///     Clones the bindings of a UIElement
        /// </summary>
        private static void CloneBindings(FrameworkElement source, FrameworkElement target)
        {
            if (source == null ||
                target == null)
            {
                return;
            }

            // MarkupWriter lists the properties that would be serialized for the source. Only
            // those backed by a dependency property can carry a binding.
            var properties = new List<DependencyProperty>();

            foreach (MarkupProperty property in MarkupWriter.GetMarkupObjectFor(source).Properties)
            {
                if (property.DependencyProperty != null)
                {
                    properties.Add(property.DependencyProperty);
                }
            }

            foreach (DependencyProperty dependencyProperty in properties)
            {
                var bindingExpression = source.GetBindingExpression(dependencyProperty);

                if (bindingExpression != null)
                {
                    // The same Binding object is reused, so its path resolves against the target's
                    // own DataContext or source, not against the source element.
                    target.SetBinding(dependencyProperty, bindingExpression.ParentBinding);
                }
            }
        }

        /// <summary>
        /// Copies the visual and scale settings of one axis onto another, then clones any bindings
        /// the source axis carries. A null axis on either side makes the call do nothing.
        /// </summary>
        private static void CopyAxisProperties(Axis2D source, Axis2D target)
        {
            if (source == null ||
                target == null)
            {
                return;
            }

            target.Alignment = source.Alignment;
            target.Brush = source.Brush;
            target.CrosshairAxisLabelOptions = source.CrosshairAxisLabelOptions;
            target.CrosshairLabelTemplate = source.CrosshairLabelTemplate;
            target.Reverse = source.Reverse;
            target.VisualRange = source.VisualRange;
            target.Thickness = source.Thickness;
            target.TickmarksCrossAxis = source.TickmarksCrossAxis;
            target.TickmarksLength = source.TickmarksLength;
            target.TickmarksMinorLength = source.TickmarksMinorLength;
            target.TickmarksMinorThickness = source.TickmarksMinorThickness;
            target.TickmarksMinorVisible = source.TickmarksMinorVisible;
            target.TickmarksThickness = source.TickmarksThickness;
            target.TickmarksVisible = source.TickmarksVisible;
            target.Visible = source.Visible;

            // Needs target.Label to be non-null here; the label object itself is replaced further
            // down.
            if (source.Label != null)
            {
                target.Label.TextPattern = source.Label.TextPattern;
            }

            // Axis
            target.Logarithmic = source.Logarithmic;
            target.LogarithmicBase = source.LogarithmicBase;
            target.Title = source.Title;

            // AxisBase
            target.GridLinesBrush = source.GridLinesBrush;
            target.GridLinesLineStyle = source.GridLinesLineStyle;
            target.GridLinesMinorBrush = source.GridLinesMinorBrush;
            target.GridLinesMinorLineStyle = source.GridLinesMinorLineStyle;
            target.GridLinesMinorVisible = source.GridLinesMinorVisible;
            target.GridLinesVisible = source.GridLinesVisible;
            target.InterlacedBrush = source.InterlacedBrush;
            target.Label = source.Label;
            target.MinorCount = source.MinorCount;

            // Runs last, so a bound property ends up driven by its binding rather than by the
            // value copied above.
            CloneBindings(source, target);
        }

        #endregion

        #region Methods and Callbacks

        /// <summary>
        /// Debounces changes: each change restarts the 500 ms interval. A burst of ten Adds 100 ms
        /// apart leads to one rebuild, 500 ms after the last Add.
        /// </summary>
        private void OnItemsSourceChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            _updateTimer.Stop();
            _updateTimer.Start();
        }

        private Timer _updateTimer;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread here, since no
        /// SynchronizingObject is set. The timer is stopped so it fires once, and the rebuild,
        /// which touches UI objects, is passed to DispatcherHelper.Execute.
        /// </summary>
        private void _updateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _updateTimer.Stop();
            DispatcherHelper.Execute(() => UpdateSeries());
        }

        /// <summary>
        /// Discards every chart series and rebuilds the cross product of groups and templates. With
        /// 3 groups and 2 templates the diagram gets 6 series, ordered group by group. Each built
        /// series takes the group's name as DisplayName and, for templates with UseGroupColor, the
        /// group's color.
        /// </summary>
        private void UpdateSeries()
        {
            // Cleared before the null check, so a missing Series or ItemsSource leaves the diagram
            // empty.
            xDiagram.Series.Clear();

            if (Series == null ||
                ItemsSource == null)
            {
                return;
            }

            foreach (var group in ItemsSource)
            {
                foreach (var series in Series)
                {
                    var ss = SeriesBuilder.Create(series);
                    if (series.UseGroupColor)
                    {
                        ss.Brush = group.GroupColor;
                        if (ss.Brush.CanFreeze)
                        {
                            // A frozen brush can no longer be modified and can be used from
                            // threads other than the one that created it.
                            ss.Brush.Freeze();
                        }
                    }


                    if (ss != null)
                    {
                        // Bindings on the template's Visible and DataSource are copied to the
                        // chart series so they stay live; their paths resolve against the chart
                        // series, not the template.
                        var bindingVisible = series.GetBindingExpression(DiagramSeries.VisibleProperty);

                        if (bindingVisible != null)
                        {
                            ss.SetBinding(DevExpress.Xpf.Charts.Series.VisibleProperty, bindingVisible.ParentBinding);
                        }

                        var bindingDataSource = series.GetBindingExpression(DiagramSeries.DataSourceProperty);

                        if (bindingDataSource != null)
                        {
                            ss.SetBinding(DevExpress.Xpf.Charts.Series.DataSourceProperty, bindingDataSource.ParentBinding);
                        }
                        else
                        {
                            // Without a DataSource binding the group supplies the data, keyed by
                            // the series Tag as a string; that key is null when Tag is not a
                            // string.
                            ss.DataSource = group.GetDataSource(ss.Tag as string);
                        }

                        // All series built from one group share that group's name.
                        ss.DisplayName = group.Name;

                        xDiagram.Series.Add(ss);
                    }
                }
            }
        }

        private void UpdateTitles()
        {
            // Replaces the chart's titles with the control's own, so the same title objects end up
            // in both collections.
            xChart.Titles.Clear();
            if (Titles != null)
            {
                xChart.Titles.AddRange(Titles);
            }
        }

        /// <summary>
        /// Clears its own subscription first so it runs once. It then rebuilds series and titles
        /// from the current collections and copies AxisX and AxisY onto the diagram again.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            Loaded -= OnLoaded;

            UpdateSeries();
            UpdateTitles();

            CopyAxisProperties(AxisX, xDiagram.AxisX);
            CopyAxisProperties(AxisY, xDiagram.AxisY);
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Detaches itself; ChartDiagramControl_OnLoaded attaches it again on every load.
            Unloaded -= OnUnloaded;

            // Drops the debounce subscription so the collection no longer restarts the timer after
            // the control is unloaded.
            var oldCc = ItemsSource as INotifyCollectionChanged;
            if (oldCc != null)
            {
                oldCc.CollectionChanged -= OnItemsSourceChanged;
            }

            // Empties both the control's title collection and the chart's copy of it.
            Titles.Clear();
            xChart.Titles.Clear();
        }


        #endregion

        /// <summary>
        /// Picks up the view model and re-subscribes its handlers with remove-then-add, so repeated
        /// calls never register a handler twice.
        /// </summary>
        private void ChartDiagramControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            _vm = DataContext as DoseResponseStepViewModel;
            Unloaded -= OnUnloaded;
            Unloaded += OnUnloaded;
            var cc = ItemsSource as INotifyCollectionChanged;
            if (cc != null)
            {
                cc.CollectionChanged -= OnItemsSourceChanged;
                cc.CollectionChanged += OnItemsSourceChanged;
            }

            // Any DataContext that is not a DoseResponseStepViewModel, including null, marks the
            // chart as a summary chart.
            if (_vm == null)
                isSummaryChart = true;
        }


        /// <summary>
        /// Appends a concentration line (the point argument) and, when asked, an activity line (the
        /// point value plus " %") to whatever sb already holds, both formatted with
        /// _vm.ResultGrid's number format. The text becomes the element's label, and sb is then
        /// cleared so the same builder starts empty for the next element. Relies on _vm being set.
        /// </summary>
        private void WriteCrosshairValues(CrosshairElement el, StringBuilder sb, bool addActivityLine)
        {
            sb.Append(Environment.NewLine);
            sb.Append(SessionModule.Resources.SessionModule.Concentration);
            sb.Append(": ");
            sb.Append(UIResultFormatter.Format(el.SeriesPoint.Argument, _vm.ResultGrid.NumberFormat, _vm.ResultGrid.NumberFormatType, string.Empty));

            if (addActivityLine)
            {
                sb.Append(Environment.NewLine);
                sb.Append(SessionModule.Resources.SessionModule.Activity);
                sb.Append(": ");
                sb.Append(UIResultFormatter.Format(el.SeriesPoint.Value,
                                                   _vm.ResultGrid.NumberFormat,
                                                   _vm.ResultGrid.NumberFormatType, string.Empty));
                sb.Append(" %");

            }

            el.LabelElement.Text = sb.ToString();

            sb.Clear();
        }

        /// <summary>
        /// Rewrites crosshair labels per element, choosing the text by the series' ValueDataMember.
        /// AVG shows the sample name with concentration and activity, ParentValue also adds the
        /// well address, and FittedEDSignal shows the ED level and series name with concentration
        /// only. Elements of any other member keep the chart's default label.
        /// </summary>
        private void XChart_OnCustomDrawCrosshair(object sender, CustomDrawCrosshairEventArgs e)
        {
            if (!e.CrosshairElementGroups.Any())
                return;

            foreach (var eGroup in e.CrosshairElementGroups)
            {
                // One builder per group. It is empty at the start of each element because
                // WriteCrosshairValues clears it and every continue path runs before anything is
                // appended.
                StringBuilder sb = new StringBuilder();

                foreach (var el in eGroup.CrosshairElements)
                {
                    if (isSummaryChart)
                    {
                        el.Visible = false;
                    }
                    else
                    {
                        // Points of the interpolation curve never get a crosshair label.
                        if (el.Series.Tag.Equals("GraphData.InterpolationCurve"))
                        {
                            el.Visible = false;
                            continue;
                        }
                        switch (el.Series.ValueDataMember)
                        {
                            case "AVG":
                                {
                                    // The point's Tag carries the source row; when it is not an
                                    // average row, only the values are written.
                                    CurveFitAverageRow row = el.SeriesPoint.Tag as CurveFitAverageRow;
                                    if (row != null)
                                    {
                                        sb.Append(row.Sample.Name);
                                    }

                                    WriteCrosshairValues(el, sb, true);
                                    break;
                                }
                            case "ParentValue":
                                {
                                    CurveFitResultRow row = el.SeriesPoint.Tag as CurveFitResultRow;

                                    // Without a result row, the element keeps its default label.
                                    if (row == null)
                                    {
                                        continue;
                                    }

                                    sb.Append(row.Sample.Name);
                                    sb.Append(" (");
                                    // The well position is built from the row's Y and X well
                                    // locations.
                                    sb.Append(
                                        Brimerel.MIP.Platform.Common.CommonHelpers.GetWellAddress(
                                            row.Well.WellLocationY,
                                            0, row.Well.WellLocationX));
                                    sb.Append(")");

                                    WriteCrosshairValues(el,
                                        sb,
                                        true);
                                    break;
                                }
                            case "FittedEDSignal":
                                {
                                    DoseResponseResultRow doseResponseResultRow =
                                        el.SeriesPoint.Tag as DoseResponseResultRow;

                                    if (doseResponseResultRow != null)
                                    {
                                        // Example: EDLevel 50 on a series named Group A starts the
                                        // label as "ED 50 % (Group A)", followed by the
                                        // concentration line only; the activity line is left out.
                                        sb.Append("ED ");
                                        sb.Append(doseResponseResultRow.EDLevel);
                                        sb.Append(" %");
                                        sb.Append(" (");
                                        sb.Append(el.Series.DisplayName);
                                        sb.Append(")");

                                        WriteCrosshairValues(el, sb, false);
                                    }

                                    break;
                                }

                        }
                    }
                }
            }
        }
    }

}
