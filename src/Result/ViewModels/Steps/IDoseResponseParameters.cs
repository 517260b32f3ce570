using System.Collections.ObjectModel;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.ResultDataStructures;
    using Brimerel.MIP.UI.App.WpfUI.Common.Commands;

    /// <summary>
    /// The dose response parameters interface to support both the normal result tab and the data exploration
    /// </summary>
    public interface IDoseResponseParameters : ICurveFitParameters
    {
        /// <summary>
        /// The commands add and remove entries in EdValues.
        /// </summary>
        RelayCommand AddEdValueCommand { get; }

        RelayCommand RemoveEdValueCommand { get; }

        ObservableCollection<EdValueModel> EdValues { get; }

        bool UseMaximumValue { get; set; }
    }
}
