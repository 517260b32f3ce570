/*
 * Clicking an add button opens that button's context menu directly below it, rather than waiting
 * for a right-click.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimerel.MIP.UI.SessionModule.Result.Views.Steps
{
	/// <summary>
	/// Interaction logic for QualityControlStepView.xaml
	/// </summary>
	public partial class QualityControlStepView
	{
		#region Constructors

		public QualityControlStepView()
		{
			InitializeComponent();
		}

		#endregion Constructors

		#region Event handlers

		private void Add_Button_Click(object sender, RoutedEventArgs e)
		{
			Button _button = (Button)sender;
			// The menu is positioned relative to PlacementTarget, so the button must be set as the
			// target before the menu opens.
			_button.ContextMenu.PlacementTarget = _button;
			_button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
			_button.ContextMenu.IsOpen = true;
		}
		#endregion Event handlers

	}
}
