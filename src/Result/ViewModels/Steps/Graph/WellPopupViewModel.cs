/*
 * Backs a popup where wells of a plate layout are picked by a label made of sample name and well
 * address. Update must rebuild AvailableWells before SelectedWells, because the selection is taken
 * from the available tuples by matching well Id. Closing always hides the popup but raises
 * WellsChanged only on accept, after which callers read the choice through GetSelectedWells.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.Graph
{
	public class WellPopupViewModel : ViewModelBase
	{
		public WellPopupViewModel(Guid viewId) : base(viewId)
		{
			OkCommand = new RelayCommand(o =>
			{
				Close(true);
			});
			CancelCommand = new RelayCommand(o =>
			{
				Close(false);
			});
		}

		public event EventHandler WellsChanged;

		public RelayCommand OkCommand { get; private set; }

		public RelayCommand CancelCommand { get; private set; }

		public bool IsOpen
		{
			get
			{
				return Get<bool>();
			}
			set
			{
				Set(value);
			}
		}

		/// <summary>
		/// Holds the chosen entries as objects. GetSelectedWells casts each one back to a
		/// Tuple&lt;Well, string&gt; from AvailableWells.
		/// </summary>
		public List<object> SelectedWells
		{
			get
			{
				return Get<List<object>>();
			}
			set
			{
				Set(value);
			}
		}

		public ObservableCollection<Tuple<Well, string>> AvailableWells { get; private set; }

		public List<Well> GetSelectedWells()
		{
			if (SelectedWells == null)
			{
				return new List<Well>();
			}

			return SelectedWells.Cast<Tuple<Well, string>>().Select(x => x.Item1).ToList();
		}

		public List<Well> GetAvailableWells(PlateLayout plateLayout)
		{
			return GetAvailableWellTuples(plateLayout).Select(x => x.Item1).ToList();
		}

		public void Close(bool accept)
		{
			IsOpen = false;

			// Cancel only hides the popup; listeners hear nothing.
			if (accept && WellsChanged != null)
			{
				WellsChanged(this, EventArgs.Empty);
			}
		}

		public void Update(List<Well> selectedWells, PlateLayout plateLayout)
		{
			UpdateAvailable(plateLayout);
			UpdateSelected(selectedWells);
		}

		private List<Tuple<Well, string>> GetAvailableWellTuples(PlateLayout plateLayout)
		{
			// Only wells that have a first sample can be listed. Each one is grouped under the
			// sample from GetAllSamples(true) that equals its first sample.
			IEnumerable<Well> wells = plateLayout.GetAllWells().Where(x => x.GetFirstSample() != null);

			List<Sample> samples = plateLayout.GetAllSamples(true);
			List<Tuple<Well, string>> availableWells = new List<Tuple<Well, string>>();
			foreach (Sample sample in samples)
			{
				IEnumerable<Well> wellList = wells.Where(x => x.GetFirstSample() == sample);
				availableWells.AddRange(GetWells(sample, wellList, plateLayout));
			}

			// Labels are sorted as plain strings, so "S A10" comes before "S A2".
			return availableWells.OrderBy(x => x.Item2).ToList();
		}

		private void UpdateAvailable(PlateLayout plateLayout)
		{
			List<Tuple<Well, string>> wells = GetAvailableWellTuples(plateLayout);
			AvailableWells = new ObservableCollection<Tuple<Well, string>>(wells);
			OnPropertyChanged(() => AvailableWells);
		}

		private void UpdateSelected(List<Well> selectedWells)
		{
			// Wells passed in that are not among the available ones are dropped from the
			// selection.
			SelectedWells = AvailableWells.Where(x => selectedWells.Any(y => y.Id == x.Item1.Id)).Cast<object>().ToList();
			OnPropertyChanged(() => SelectedWells);
		}

		private IEnumerable<Tuple<Well, string>> GetWells(Sample sample, IEnumerable<Well> wells, PlateLayout plateLayout)
		{
			Dictionary<string, Tuple<Well, string>> result = new Dictionary<string, Tuple<Well, string>>();
			foreach (Well well in wells)
			{
				// CommonHelpers.GetWellAddress receives the row, the template's row count and the
				// column.
				string wellString = string.Format("{0} {1}", sample.Name, CommonHelpers.GetWellAddress(well.WellLocationY, plateLayout.DefaultPlateTemplate.WellCountY, well.WellLocationX));
				// A label seen a second time is set to null and stays null, so every well sharing
				// a label is left out. Two wells both labelled "S1 A1" give no entry at all.
				Tuple<Well, string> resultTuple = result.ContainsKey(wellString) ? null : new Tuple<Well, string>(well, wellString);
				result[wellString] = resultTuple;
			}
			return result.Values.Where(x => x != null);
		}
	}
}
