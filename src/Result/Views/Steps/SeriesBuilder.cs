/*
 * Turns PointDiagramSeries and LineDiagramSeries descriptions into new DevExpress PointSeries2D or
 * LineSeries2D objects. Create picks the type, the matching CreateCopySeries sets the
 * type-specific marker and line properties, and CopySeries then assigns the shared visibility,
 * legend, crosshair, tooltip and data-member properties and hands back the same target.
 */
using DevExpress.Xpf.Charts;

namespace Brimerel.MIP.UI.SessionModule.Result.Views.Steps
{
	public static class SeriesBuilder
	{
		/// <summary>
		/// Create a copy of a series.  Because several UIs share one copy of the Result UI it is difficult to display
		/// multiple series objects (even with Freeze() or DeepCopy() they still get bound and cause an error when
		/// attempting to add them to a Diagram2D).
		/// The workaround is to create a copy via this factory method.
		/// </summary>
		public static MarkerSeries2D Create(DiagramSeries series)
		{
			// A null series, or any DiagramSeries other than the two handled types, yields null,
			// so callers must allow for getting no series.
			if (series != null)
			{
				if (series is PointDiagramSeries)
				{
					return CreateCopySeries(series as PointDiagramSeries);
				}
				if (series is LineDiagramSeries)
				{
					return CreateCopySeries(series as LineDiagramSeries);
				}
			}
			return null;
		}

		private static PointSeries2D CreateCopySeries(PointDiagramSeries series)
		{
			if (series == null) return null;
			// Only marker size, model and point animation are set here; everything else comes from
			// CopySeries.
			PointSeries2D target = new PointSeries2D();
			target.MarkerSize = series.MarkerSize;
			target.MarkerModel = series.MarkerModel;
			target.PointAnimation = series.PointAnimation;
			return CopySeries(series, target);
		}

		private static LineSeries2D CreateCopySeries(LineDiagramSeries series)
		{
			if (series == null) return null;
			LineSeries2D target = new LineSeries2D();
			target.MarkerSize = series.MarkerSize;
			target.MarkerVisible = series.MarkerVisible;
			target.MarkerModel = series.MarkerModel;
			target.PointAnimation = series.PointAnimation;
			target.SeriesAnimation = series.SeriesAnimation;
			// A null LineStyle is skipped, so the new series keeps whatever value a fresh
			// LineSeries2D has instead of being given null.
			if (series.LineStyle != null)
			{
				target.LineStyle = series.LineStyle;
			}
			return CopySeries(series, target);
		}

		/// <summary>
		/// Assigns the common properties and returns target, so each caller can return the new
		/// series in one statement. The crosshair label, legend marker and tooltip series templates
		/// are assigned only when non-null, leaving the target's value untouched otherwise; the
		/// tooltip point template is assigned in every case.
		/// </summary>
		private static TOut CopySeries<TIn, TOut>(TIn source, TOut target) where TIn : DiagramSeries where TOut : MarkerSeries2D
		{
			target.Tag = source.Tag;
			target.Visible = source.Visible;
			target.CrosshairEnabled = source.CrosshairEnabled;
			target.CrosshairLabelPattern = source.CrosshairLabelPattern;
			if (source.CrosshairLabelTemplate != null)
			{
				target.CrosshairLabelTemplate = source.CrosshairLabelTemplate;
			}
			target.CrosshairLabelVisibility = source.CrosshairLabelVisibility;
			target.Brush = source.Brush;
			target.ColorEach = source.ColorEach;
			target.AnimationAutoStartMode = source.AnimationAutoStartMode;
			target.ArgumentDataMember = source.ArgumentDataMember;
			target.ArgumentScaleType = source.ArgumentScaleType;
			target.CheckableInLegend = source.CheckableInLegend;
			target.CheckedInLegend = source.CheckedInLegend;
			target.Clip = source.Clip;
			target.DataFiltersConjunctionMode = source.DataFiltersConjunctionMode;
			target.DisplayName = source.DisplayName;
			target.Label = source.Label;
			target.LabelsVisibility = source.LabelsVisibility;
			if (source.LegendMarkerTemplate != null)
			{
				target.LegendMarkerTemplate = source.LegendMarkerTemplate;
			}
			target.LegendTextPattern = source.LegendTextPattern;
			target.ShowInLegend = source.ShowInLegend;
			target.ToolTipEnabled = source.ToolTipEnabled;
			target.ToolTipHint = source.ToolTipHint;
			target.ToolTipHintDataMember = source.ToolTipHintDataMember;
			target.ToolTipPointPattern = source.ToolTipPointPattern;
			target.ToolTipPointTemplate = source.ToolTipPointTemplate;
			target.ToolTipSeriesPattern = source.ToolTipSeriesPattern;
			if (source.ToolTipSeriesTemplate != null)
			{
				target.ToolTipSeriesTemplate = source.ToolTipSeriesTemplate;
			}
			target.ValueDataMember = source.ValueDataMember;
			target.ValueScaleType = source.ValueScaleType;
			return target;
		}
	}
}
