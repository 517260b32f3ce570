/*
 * Point counterpart of LineDiagramSeries without line settings; SeriesBuilder turns it into a
 * PointSeries2D, markers defaulting to size 10 and circles.
 */
using DevExpress.Xpf.Charts;

namespace Brimerel.MIP.UI.SessionModule.Result.Views.Steps
{
	public class PointDiagramSeries : DiagramSeries
	{
		public PointDiagramSeries()
		{
			MarkerSize = 10;
			MarkerModel = new CircleMarker2DModel();
		}

		public int MarkerSize { get; set; }
		public bool MarkerVisible { get; set; }
		public Marker2DModel MarkerModel { get; set; }
		public Marker2DAnimationBase PointAnimation { get; set; }
	}
}
