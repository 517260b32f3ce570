/*
 * Contract for a result node in the session tree, built on the entity view model. It exposes a
 * result grid and layout, the session and its name, the result item, the measurement, result, data
 * and wavelength types, and the results themselves. Callers feed it data and session lifecycle
 * notices through its methods. It raises events to ask for a recalculation, to reset the grid and
 * to report an updated result item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using ISessionFacade = Brimerel.MIP.Reader.Domain.ISessionFacade;
using Brimerel.MIP.Reader.ResultDataStructures;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;
using Result=Brimerel.MIP.UI.SessionModule.Result.Models.Result;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.Interfaces
{
    using WavelengthType = Brimerel.MIP.UI.SessionModule.Result.Models.WavelengthType;
    using Result = Brimerel.MIP.UI.SessionModule.Result.Models.Result;
    using System.Collections.Generic;

    using Brimerel.MIP.UI.App.WpfUI.Common;

    public interface IResultEntityViewModel : IEntityViewModel
    {
        /// <summary>
        /// Subscribers receive a RecalculationType saying which kind of recalculation is asked for.
        /// </summary>
        event EventHandler<RecalculationType> RecalculationRequested;

        event EventHandler ResetGrid;

        event EventHandler ResultItemUpdated;

        ResultsGridViewModel ResultGrid { get; }

        ResultLayoutViewModel ResultLayout { get; }

        string SessionName { get; }

        ResultItem ResultItem { get; }

        /// <summary>
        /// Of the members declared here, only ResultRules and ViewMode have setters; everything
        /// else changes through the methods below.
        /// </summary>
        MIP.Platform.Domain.IResultRules ResultRules { get; set; }

        ResultViewMode ViewMode { get; set; }

        MeasurementType MeasurementType { get; }

        ResultType ResultType { get; }

        MeasurementResultDataType DataType { get; }

        WavelengthType WavelengthType { get; }

        IEnumerable<Result> Results { get; }

        Session Session { get; }

        void ClearResults();
        
        void AddResultData(ResultData resultData, Session session);

        void AddResultItem(ResultItem resultItem);

        void ClearRecalculating();

        void AddResults(IEnumerable<Result> results);

        void SetMeasurementType(MeasurementType measurementType);

        void UpdateResultLayout(Session session);
        
        void SetResultGridReady();

        void SetSession(Session session);

        void SessionNameUpdate(Session session);

        void SessionStarted();

        void SessionExecuted();

        void ApplicationSettingsChanged(ApplicationSettings appSettings);

        void SetSessionFacade(ISessionFacade sessionFacade);

        void PrintView(ResultViewMode viewMode);

        /// <summary>
        /// Grids are keyed by Guid, and SetGridSettings takes a dictionary keyed the same way whose
        /// values are pairs of memory streams, the same shape ICurveFitStep.GetGridSettings
        /// returns.
        /// </summary>
        Dictionary<Guid, ResultsGridViewModel> GetGrids();

        void SetGridSettings(Dictionary<Guid, Tuple<MemoryStream, MemoryStream>> gridSettings);
    }
}
