using System.Collections.Generic;
using System.Collections.ObjectModel;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Interfaces
{
    /// <summary>
    /// Sample groups offered for selection. The selected ones are held untyped as object.
    /// </summary>
    public interface ISampleGroupSelection
    {
        /// <summary>
        /// Gets a list of available sample groups.
        /// </summary>
        ObservableCollection<SampleGroup> SampleGroups { get; }

        /// <summary>
        /// Commands the receiver to refresh access to sample groups.
        /// </summary>
        RelayCommand RefreshSampleGroupsCommand { get; }

        /// <summary>
        /// Selected sample groups
        /// </summary>
        List<object> SelectedSampleGroups { get; set; }
    }
}
