/*
 * Settings behind a curve-fit diagram: an editable title, graph settings, and read-only flags
 * about replicates and valid results, with change notification.
 */
using System.ComponentModel;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    public interface ICurveFitDiagramGraphSettings : INotifyPropertyChanged
    {
        string Title { get; set; }

        GraphSettingsViewModel GraphSettings { get; }

        bool HasAnyStandarMoreThanOneReplicate { get; }

        bool HasAnyValidResults { get; }

    }
}
