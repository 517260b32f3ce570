/*
 * Contract for a curve-fit step: it receives a session facade and result data together with its
 * session, exposes read-only validation errors, and can refresh itself or its graph settings. Grid
 * settings for a sample group come back as a pair of memory streams.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using ISessionFacade = Brimerel.MIP.Reader.Domain.ISessionFacade;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    public interface ICurveFitStep : INotifyPropertyChanged
    {
        ReadOnlyCollection<ValidationError> Errors { get; }

        void SetSessionFacade(ISessionFacade sessionFacade);

        /// <summary>
        /// Adds the result data.
        /// </summary>
        /// <param name="resultData">Results.</param>
        /// <param name="session">The session.</param>
        void AddResultData(ResultData resultData, Session session);

        Tuple<MemoryStream, MemoryStream> GetGridSettings(Guid sampleGroupId);

        void Refresh();

        void RefreshGraphSettings(GraphSettingsViewModel graphSettings = null);
    }
}
