/*
 * Plain property holder for a line series, turned into a LineSeries2D by SeriesBuilder; markers
 * default to size 10 and a circle model.
 */
using DevExpress.Xpf.Charts;

namespace Brimerel.MIP.UI.SessionModule.Result.Views.Steps
{
	public class LineDiagramSeries : DiagramSeries
	{
		public LineDiagramSeries()
		{
			MarkerSize = 10;
			MarkerModel = new CircleMarker2DModel();
		}

		public int MarkerSize { get; set; }
		public bool MarkerVisible { get; set; }
		public Marker2DModel MarkerModel { get; set; }
		public Marker2DAnimationBase PointAnimation { get; set; }
		public Line2DAnimationBase SeriesAnimation { get; set; }
		public LineStyle LineStyle { get; set; }
	}
}
