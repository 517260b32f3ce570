/*
 * Code-behind for a fit type selector that exposes a bindable details-control slot and three group
 * name strings unique to each instance.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Brimerel.MIP.UI.SessionModule.Result.Views.Steps
{
	public partial class FitTypeSelectorControl : UserControl
	{
		#region Properties

		public ContentControl LinearRegressionDetailsControl
		{
			get { return GetValue(LinearRegressionDetailsControlProperty) as ContentControl; }
			set { SetValue(LinearRegressionDetailsControlProperty, value); }
		}
		public static readonly DependencyProperty LinearRegressionDetailsControlProperty =
		  DependencyProperty.Register("LinearRegressionDetailsControl", typeof(ContentControl),
		  typeof(FitTypeSelectorControl), new PropertyMetadata(null));

		#endregion Properties

		public FitTypeSelectorControl()
		{
			// Each instance gets fresh GUID strings, so no two instances hold the same group
			// names; they are set before InitializeComponent so they already have values while the
			// markup loads.
			FitTypeRadioGroup = System.Guid.NewGuid().ToString();
			CustomLogicFixUpperRadioGroup = System.Guid.NewGuid().ToString();
			CustomLogicFixLowerRadioGroup = System.Guid.NewGuid().ToString();
			InitializeComponent();
		}

		public string FitTypeRadioGroup { get; private set; }
		public string CustomLogicFixUpperRadioGroup { get; private set; }
		public string CustomLogicFixLowerRadioGroup { get; private set; }
	}
}
