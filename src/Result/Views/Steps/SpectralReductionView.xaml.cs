using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels;

namespace Brimerel.MIP.UI.SessionModule.Result.Views.Steps
{
	/// <summary>
	/// Interaction logic for SpectralReductionView.xaml
	/// </summary>
	public partial class SpectralReductionView : UserControl
	{
		public SpectralReductionView()
		{
			// Builds the radio buttons and the Grid declared in the XAML; named elements are null
			// until this runs.
			InitializeComponent();

			// Each choice is checked while the view model's calculation type is its own, and
			// checking it selects that type.
			this.BindChoice(this.PeakSearchButton, CalculationType.PEAKSEARCH);
			this.BindChoice(this.MaximumButton, CalculationType.MAXMIN);
			this.BindChoice(this.MinimumButton, CalculationType.MINMAX);
			this.BindChoice(this.RatioWithinSpectrumButton, CalculationType.RATIOvsTIME);
			this.BindChoice(this.RatioBetweenSpectraButton, CalculationType.RATIOvsWAVELENGTH);
			this.BindChoice(this.SelectWavelengthRangeButton, CalculationType.MaximumSingleWaveLength);
			this.BindChoice(this.SelectSingleWavelengthButton, CalculationType.IntensityAtWavelength);
		}

		private void BindChoice(RadioButton button, CalculationType calculationType)
		{
			button.SetBinding(ToggleButton.IsCheckedProperty, new Binding("SelectedCalculationType") { Converter = new ChoiceConverter(), ConverterParameter = calculationType });
		}

		/// <summary>
		/// True for the choice's own value; a checked choice gives its value back, an unchecked one
		/// leaves the source as it is.
		/// </summary>
		private sealed class ChoiceConverter : IValueConverter
		{
			public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
			{
				return Equals(value, parameter);
			}

			public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
			{
				return true.Equals(value) ? parameter : Binding.DoNothing;
			}
		}
	}
}
