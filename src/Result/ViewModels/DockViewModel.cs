using System;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels
{
	/// <summary>
	/// A ViewModel for the dock views.
	/// It stores the status of IsExpanded, and defines ToggleExpandedCommand 
	/// </summary>
	public class DockViewModel : ViewModelBase
	{
		public DockViewModel(Guid viewId)
			: base(viewId)
		{
			this.ToggleExpandedCommand = new RelayCommand(
				(_ =>
				{
					// Each execution flips the state, so the same command both expands and
					// collapses the panel.
					IsExpanded = !IsExpanded;
				}));
		}

		/// <summary>
		/// Determines whether this instance is expanded.
		/// </summary>
		public bool IsExpanded
		{
			// The key string must match in getter and setter, or the value read back will not be
			// the one set.
			get { return Get<bool>("IsExpanded"); }
			set { Set(value, "IsExpanded"); }
		}

		public RelayCommand ToggleExpandedCommand { get; private set; }
	}
}
