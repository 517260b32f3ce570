/*
 * Describes one curve-fit group for the view: its name, signal column, unit and colour, the fit
 * and graph data, read-only rows for standards, averages and standard samples, live collections
 * for errors and plate infos, and the step that owns it. It builds on the diagram settings
 * contract and raises both property and collection change notifications, so bindings can follow
 * edits to the group.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Media;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using Brimerel.MIP.UI.App.WpfUI.Common.Resources;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    public interface ICurveFitGroup : ICurveFitDiagramGraphSettings, INotifyPropertyChanged, INotifyCollectionChanged 
    {
        string Name { get; }

        string SignalColumnName { get; }

        string StandardUnit { get; }

        SolidColorBrush GroupColor { get; set; }

        bool ShowPlateColumn { get; }

        ICurveFit CurveFit { get; }

        IGraphData GraphData { get; }

        ReadOnlyCollection<CurveFitResultRow> Standards { get; }

        ReadOnlyCollection<CurveFitAverageRow> StandardAverages { get; }

        ReadOnlyCollection<StandardSampleResultRow> StandardSamples { get; }

        ObservableCollection<ValidationError> Errors { get; }

        ObservableCollection<UI.App.WpfUI.Common.Interfaces.IPlateInfo> PlateInfos { get; }

        ObservableCollection<CurveFitResultRow> StandardMenuResultRows { get; set; }

        ICurveFitStep Step { get; }

        /// <summary>
        /// Takes the name of a source property as a string and returns a non-generic sequence, so
        /// callers get no element type from the signature.
        /// </summary>
        IEnumerable GetDataSource(string sourcePropertName);


    }

}
