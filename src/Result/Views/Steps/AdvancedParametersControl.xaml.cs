using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Brimerel.MIP.UI.SessionModule.Result.Views.Steps
{
	public partial class AdvancedParametersControl : UserControl
	{
		/// <summary>
		/// Template content shown as advanced details; left null unless set by the host.
		/// </summary>
		public ContentControl AdvancedDetailsControl
		{
			get { return GetValue(AdvancedDetailsControlProperty) as ContentControl; }
			set { SetValue(AdvancedDetailsControlProperty, value); }
		}
		public static readonly DependencyProperty AdvancedDetailsControlProperty =
		  DependencyProperty.Register("AdvancedDetailsControl", typeof(ContentControl),
		  typeof(AdvancedParametersControl), new PropertyMetadata(null));

		public AdvancedParametersControl()
		{
			InitializeComponent();
		}
	}
}
