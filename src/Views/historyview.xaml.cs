namespace Brimerel.MIP.UI.SessionModule.Views
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;

	/// <summary>
	/// Interaction logic for HistoryView.xaml
	/// </summary>
	public partial class HistoryView : UserControl
	{
		#region Constants

		/// <summary>
		/// Columns narrower than this width are widened back to it after a drag.
		/// </summary>
		private const double ColumnMinWidth = 75;
		/// <summary>
		/// Columns wider than this width are narrowed back to it after a drag.
		/// </summary>
		private const double ColumnMaxWidth = 500;

		#endregion

		/// <summary>
		/// Initializes a new instance of the HistoryView class.
		/// </summary>
		public HistoryView()
		{
			this.InitializeComponent();

			// handledEventsToo is true so the handler still runs when the header thumb has already
			// marked the drag event handled.
			this.xSignaturesListView.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(this.ThumbDragDelta), true);
			// The same width limits apply to the audit trail list.
			this.xAuditTrailsListView.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(this.ThumbDragDelta), true);
		}

		#region Methods

		/// <summary>
		/// Thumb drag's event handler.
		/// </summary>
		/// <param name="sender">An object to represent the sender of event.</param>
		/// <param name="e">A DragDeltaEventArgs instance to hold the event data.</param>
		private void ThumbDragDelta(object sender, DragDeltaEventArgs e)
		{
			var thumb = e.OriginalSource as Thumb;
			if (thumb == null)
			{
				return;
			}

			// Only thumbs inside a column header are handled; other thumbs in the list, such as
			// scroll bars, are skipped.
			var gridViewColumnHeader = thumb.TemplatedParent as GridViewColumnHeader;
			if (gridViewColumnHeader == null)
			{
				return;
			}

			// Adust the min/max limitation so that the list view can't be shrinked too small or enlarged too large.
			if (gridViewColumnHeader.Column.ActualWidth < ColumnMinWidth)
			{
				// Setting Width overrides the dragged size, so the column snaps to the limit on
				// every drag step.
				gridViewColumnHeader.Column.Width = ColumnMinWidth;
				// A column below the minimum cannot also be above the maximum, so the second check
				// is not needed.
				return;
			}

			if (gridViewColumnHeader.Column.ActualWidth > ColumnMaxWidth)
			{
				gridViewColumnHeader.Column.Width = ColumnMaxWidth;
			}
		}

		#endregion
	}
}
