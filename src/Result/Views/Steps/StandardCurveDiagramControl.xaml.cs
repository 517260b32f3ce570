/*
 * Code-behind for the standard curve chart: it exposes the chart and rewrites each crosshair label
 * as a sample name line followed by concentration and signal lines. The view model is read from
 * DataContext on Loaded, and its GridModel number format settings format both axis values, so the
 * crosshair handler relies on Loaded having run first.
 */
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using DevExpress.Xpf.Charts;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using Brimerel.MIP.UI.SessionModule.Result.Helpers;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps;
using Brimerel.MIP.UI.SessionModule.Resources;

namespace Brimerel.MIP.UI.SessionModule.Result.Views.Steps
{
	public partial class StandardCurveDiagramControl : UserControl
	{
		#region Fields

		/// <summary>
		/// Set from DataContext on Loaded; null when the context is not a StandardCurveGroupModel.
		/// </summary>
		private StandardCurveGroupModel _vm;

		#endregion Fields

		public ChartControl Chart
		{
			get { return xChart; }
		}

		public StandardCurveDiagramControl()
		{
			InitializeComponent();
		}

		// Custom crosshairs, re-format crosshair labels to display name instead of series point argument/value
		// For example, "Concentration: 1" instead of "Standard replicates: 0.54, 2424.11"
		private void XChart_OnCustomDrawCrosshair(object sender, CustomDrawCrosshairEventArgs e)
		{
			if (e.CrosshairElementGroups.Any())
			{
				foreach (var group in e.CrosshairElementGroups)
				{
					var crosshairLabelText = new StringBuilder();
					foreach (var element in group.CrosshairElements)
					{
						// Series are told apart by DisplayName, so these strings must match the
						// names the series carry; any other name adds no name line, and that label
						// then starts with a line break.
						switch (element.Series.DisplayName)
						{
							case "Standard averages":
								var averageRow = element.SeriesPoint.Tag as CurveFitAverageRow;
								if (averageRow != null)
								{
									crosshairLabelText.Append(averageRow.Sample.Name);
								}
								break;

							case "Standard replicates":
								var replicateRow = element.SeriesPoint.Tag as CurveFitResultRow;
								if (replicateRow != null)
								{
									crosshairLabelText.Append(replicateRow.Sample.Name);
									if (replicateRow.Well != null)
									{
										crosshairLabelText.Append(" (");
										// The well's Y location is passed first, then 0, then the
										// X location; e.g. a replicate named S1 in a well gets a
										// first line of S1 followed by the address in parentheses.
										crosshairLabelText.Append(CommonHelpers.GetWellAddress(
											replicateRow.Well.WellLocationY, 0, replicateRow.Well.WellLocationX));
										crosshairLabelText.Append(")");
									}
								}
								break;

							case "Unknowns":
								var unknownRow = element.SeriesPoint.Tag as CurveFitResultRow;
								if (unknownRow != null)
								{
									crosshairLabelText.Append(unknownRow.Sample.Name);
									if (unknownRow.Well != null)
									{
										crosshairLabelText.Append(" (");
										crosshairLabelText.Append(CommonHelpers.GetWellAddress(
											unknownRow.Well.WellLocationY, 0, unknownRow.Well.WellLocationX));
										crosshairLabelText.Append(")");
									}
								}
								break;

							default:
								break;
						}

						// Concentration axis
						crosshairLabelText.Append(System.Environment.NewLine);
						crosshairLabelText.Append(SessionModule.Resources.SessionModule.Concentration);
						crosshairLabelText.Append(": ");
						// Argument is the concentration and Value the signal; both use the view
						// model's number format and an empty string where the grid passes the
						// column key.
						crosshairLabelText.Append(UIResultFormatter.Format(
							element.SeriesPoint.Argument, _vm.GridModel.NumberFormat, _vm.GridModel.NumberFormatType, string.Empty));

						// Signal axis
						crosshairLabelText.Append(System.Environment.NewLine);
						crosshairLabelText.Append(SessionModule.Resources.SessionModule.Signal);
						crosshairLabelText.Append(": ");
						crosshairLabelText.Append(UIResultFormatter.Format(
							element.SeriesPoint.Value, _vm.GridModel.NumberFormat, _vm.GridModel.NumberFormatType, string.Empty));

						element.LabelElement.Text = crosshairLabelText.ToString();
						// Clearing after each element keeps one element's text from running into
						// the next element's label.
						crosshairLabelText.Clear();
					}
				}
			}
		}

		private void StandardCurveDiagramControl_OnLoaded(object sender, RoutedEventArgs e)
		{
			_vm = this.DataContext as StandardCurveGroupModel;
		}
	}
}
