/*
 * Code-behind for the saved curve selector; construction only loads the markup.
 */
using System.Windows.Controls;
using System.Windows.Markup;

namespace Brimerel.MIP.UI.SessionModule.Result.Views.Steps
{
	public partial class SavedCurveSelectorControl : UserControl
	{
		public SavedCurveSelectorControl()
		{
			InitializeComponent();
		}
	}
}
