/*
 * Wraps a result entity view model as a row the user can tick for merging. It raises
 * property-change notifications for binding, and when the tick changes it also raises a separate
 * MergeChanged event. Name is taken live from the wrapped view model rather than stored here.
 */
using System;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.Interfaces;

namespace Brimerel.MIP.UI.SessionModule._Result.ViewModels.Steps.MergeData
{
	public class ResultItem : NotifyBaseClass
	{
		public event EventHandler MergeChanged;
		private bool _isToBeMerged;
		private string _disabledtoolTip;
		private bool _isMergeEnabled = true;

		public ResultItem(IResultEntityViewModel resultStepVm)
		{
			ResultStepVm = resultStepVm;
			IsMergeEnabled = true;
		}

		public bool IsMergeEnabled
		{
			get { return _isMergeEnabled; }
			set
			{
				if (_isMergeEnabled != value)
				{
					_isMergeEnabled = value;
					OnPropertyChanged(() => IsMergeEnabled);
				}
			}
		}

		public bool IsToBeMerged
		{
			get { return _isToBeMerged; }
			set
			{
				if (_isToBeMerged != value)
				{
					_isToBeMerged = value;
					// MergeChanged fires before the IsToBeMerged property notification and passes
					// null event args, so listeners already see the new value in the backing
					// field.
					MergeChanged?.Invoke(this, null);
					OnPropertyChanged(() => IsToBeMerged);
				}
			}
		}
		public IResultEntityViewModel ResultStepVm { get; private set; }

		/// <summary>
		/// Name is read through a cast to INamedSelectableItem, so reading it throws
		/// InvalidCastException if ResultStepVm does not implement that interface.
		/// </summary>
		public string Name => ((INamedSelectableItem)ResultStepVm).Name;

		public string DisabledToolTip
		{
			get { return _disabledtoolTip; }
			set
			{
				if (_disabledtoolTip != value)
				{
					_disabledtoolTip = value;
					OnPropertyChanged(() => DisabledToolTip);
				}
			}
		}

		/// <summary>
		/// Name has no backing field, so this only raises its change notification to make bindings
		/// re-read it from ResultStepVm.
		/// </summary>
		public void UpdateResultStepName()
		{
			OnPropertyChanged(() => Name);
		}
	}
}
