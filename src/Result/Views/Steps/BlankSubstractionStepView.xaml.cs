/*
 * Code-behind for a result step view whose only logic is a constructor that loads its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps;

namespace Brimerel.MIP.UI.SessionModule.Result.Views.Steps
{
	/// <summary>
	/// Interaction logic for BlankSubstractionStepView.xaml
	/// </summary>
	public partial class BlankSubstractionStepView
	{
		#region Constructors
		public BlankSubstractionStepView()
		{
			// Builds the element tree declared in the XAML.
			InitializeComponent();
		}
		#endregion Constructors

	}
}
