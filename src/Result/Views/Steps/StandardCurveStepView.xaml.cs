using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps;

namespace Brimerel.MIP.UI.SessionModule.Result.Views.Steps
{
	/// <summary>
	/// Interaction logic for StandardCurveStepView.xaml
	/// </summary>
	public partial class StandardCurveStepView
	{
		/// <summary>
		/// The save-curve dialog whose open state is followed, and its window while it is shown.
		/// </summary>
		private SaveCurveViewModel _saveCurve;
		private SaveCurveWindow _saveCurveWindow;

		/// <summary>
		/// Loads the XAML and follows the step's save-curve dialog: its window is shown while the
		/// dialog's view model is open.
		/// </summary>
		public StandardCurveStepView()
		{
			InitializeComponent();
			this.DataContextChanged += this.OnDataContextChanged;
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var oldStep = e.OldValue as StandardCurveStepViewModel;
			if (oldStep != null)
			{
				oldStep.PropertyChanged -= this.OnStepPropertyChanged;
			}

			var step = e.NewValue as StandardCurveStepViewModel;
			if (step != null)
			{
				step.PropertyChanged += this.OnStepPropertyChanged;
			}

			this.FollowSaveCurve(step != null ? step.SaveCurveViewModel : null);
		}

		private void OnStepPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "SaveCurveViewModel")
			{
				this.FollowSaveCurve(((StandardCurveStepViewModel)sender).SaveCurveViewModel);
			}
		}

		private void FollowSaveCurve(SaveCurveViewModel saveCurve)
		{
			if (this._saveCurve != null)
			{
				this._saveCurve.PropertyChanged -= this.OnSaveCurvePropertyChanged;
			}

			this._saveCurve = saveCurve;
			if (saveCurve != null)
			{
				saveCurve.PropertyChanged += this.OnSaveCurvePropertyChanged;
			}
		}

		private void OnSaveCurvePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var saveCurve = (SaveCurveViewModel)sender;
			if (e.PropertyName != "IsOpen")
			{
				return;
			}

			if (saveCurve.IsOpen && this._saveCurveWindow == null)
			{
				// Closing the window by its title bar closes the dialog too.
				this._saveCurveWindow = new SaveCurveWindow { DataContext = saveCurve, Owner = Window.GetWindow(this) };
				this._saveCurveWindow.Closed += (s, a) =>
				{
					this._saveCurveWindow = null;
					saveCurve.IsOpen = false;
				};
				this._saveCurveWindow.ShowDialog();
			}
			else if (!saveCurve.IsOpen && this._saveCurveWindow != null)
			{
				this._saveCurveWindow.Close();
			}
		}
	}
}
