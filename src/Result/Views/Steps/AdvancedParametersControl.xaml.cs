/*
 * Code-behind for a user control that offers a bindable slot for a details ContentControl and a
 * read-only flag derived from its data context. Only the DataContextChanged handler sets the flag,
 * and it recomputes it on each change of context.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps;

namespace Brimerel.MIP.UI.SessionModule.Result.Views.Steps
{
	public partial class AdvancedParametersControl : UserControl
	{
		public ContentControl AdvancedDetailsControl
		{
			get { return GetValue(AdvancedDetailsControlProperty) as ContentControl; }
			set { SetValue(AdvancedDetailsControlProperty, value); }
		}
		/// <summary>
		/// Registered with a null default, so the slot stays empty until a host assigns content.
		/// </summary>
		public static readonly DependencyProperty AdvancedDetailsControlProperty =
		  DependencyProperty.Register("AdvancedDetailsControl", typeof(ContentControl),
		  typeof(AdvancedParametersControl), new PropertyMetadata(null));

		/// <summary>
		/// Gets whether the advanced fit type choice is shown: while the data context holds a fit type.
		/// </summary>
		public bool CanShowFitTypeControl
		{
			get { return (bool)GetValue(CanShowFitTypeControlProperty); }
			private set { SetValue(CanShowFitTypeControlPropertyKey, value); }
		}
		/// <summary>
		/// Registered read-only: only code holding this private key can change the value, and it
		/// starts as false.
		/// </summary>
		private static readonly DependencyPropertyKey CanShowFitTypeControlPropertyKey =
		  DependencyProperty.RegisterReadOnly("CanShowFitTypeControl", typeof(bool),
		  typeof(AdvancedParametersControl), new PropertyMetadata(false));
		public static readonly DependencyProperty CanShowFitTypeControlProperty = CanShowFitTypeControlPropertyKey.DependencyProperty;

		public AdvancedParametersControl()
		{
			DataContextChanged += (s, e) => CanShowFitTypeControl = e.NewValue is ICurveFitParameters;
			InitializeComponent();
		}
	}
}
