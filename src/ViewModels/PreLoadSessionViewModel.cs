namespace Brimerel.MIP.UI.SessionModule.ViewModels
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using Brimerel.MIP.UI.App.WpfUI.Common;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.UI.SessionModule.Result.Models;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// PreLoadSession view model, show default page when no session related to the view exists
    /// </summary>
    public class PreLoadSessionViewModel : ISessionViewModel
    {
        /// <summary>
        /// Notifies clients that a property value has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// Initializes a new instance of the <see cref="PreLoadSessionViewModel"/> class.
        /// </summary>
        public PreLoadSessionViewModel()
        {
        }

        /// <summary>
        /// Gets or sets the session notes
        /// </summary>
        public string Description
        {
            get
            {
                // The placeholder has no session, so it always shows empty notes and ignores any
                // value written to it.
                return string.Empty;
            }

            set
            {
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the ViewModel is active
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether session is being active/started
        /// </summary>
        public bool IsBusy { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether session is recalculating
        /// </summary>
        public bool IsRecalculating { get; set; }

        /// <summary>
        /// Gets or sets Session theme
        /// </summary>
        public string Theme { get; set; }
        
        /// <summary>
        /// Closes ViewModel
        /// </summary>
        public void Close()
        {
        }

        /// <summary>
        /// Activate View
        /// </summary>
        public void ActivateViewModel()
        {
        }


        /// <summary>
        /// Activate View with session
        /// </summary>
        /// <param name="session">Session to be activated</param>
        public void ActivateViewModel(Session session)
        {
            // The session argument is ignored; activating with a session does the same as
            // activating without one.
            this.ActivateViewModel();
        }

        /// <summary>
        /// Deactivate View
        /// </summary>
        public void LeaveViewModel()
        {
        }

        /// <summary>
        /// Deactivate View
        /// </summary>
        public void CleanUpViewModel()
        {
        }
    }

    /// <summary>
    /// instrument output view model
    /// </summary>
    public class InstrumentOutputViewModel : ViewModelBase
    {
        /// <summary>
        /// instrument output view model
        /// </summary>
        public InstrumentOutputViewModel()
            : base(System.Guid.Empty)
        {
            // Log starts empty rather than null, so AddRunLogRow can append before SetRunLog has
            // run.
            this.Log = new ObservableCollection<RunLogModel>();
        }

        /// <summary>
        /// gets or sets the run log view data
        /// </summary>
        public ObservableCollection<RunLogModel> Log {
            get
            {
                return Get<ObservableCollection<RunLogModel>>("Log");
            }
            set
            {
                Set(value, "Log");
            }
        }

        /// <summary>
        /// Result count
        /// </summary>
        public int ResultCount {
            get
            {
                // Values live in the base class store keyed by the property name, so the key
                // string has to match the property name for change notification.
                return Get<int>("ResultCount");
            }
            set
            {
                Set(value, "ResultCount");
            }
        }
        /// <summary>
        /// Get current value
        /// </summary>
        public double CurrentValue {
            get
            {
                return Get<double>("CurrentValue");
            }
            set
            {
                Set(value, "CurrentValue");
            }
        }
        /// <summary>
        /// Get current execute X value
        /// </summary>
        public int CurrentX {
            get
            {
                return Get<int>("CurrentX");
            }
            set
            {
                Set(value, "CurrentX");
            }
        }
        /// <summary>
        /// Get current execute Y value
        /// </summary>
        public int CurrentY {
            get
            {
                return Get<int>("CurrentY");
            }
            set
            {
                Set(value, "CurrentY");
            }
        }
        /// <summary>
        /// Current plate id
        /// </summary>
        public System.Guid CurrentPlateId {
            get
            {
                return Get<System.Guid>("CurrentPlateId");
            }
            set
            {
                Set(value, "CurrentPlateId");
            }
        }
        /// <summary>
        /// Current step id
        /// </summary>
        public System.Guid CurrentStepId {
            get
            {
                return Get<System.Guid>("CurrentStepId");
            }
            set
            {
                Set(value, "CurrentStepId");
            }
        }

        /// <summary>
        /// add run log raw
        /// </summary>
        /// <param name="execLog">execution log raw</param>
        public void AddRunLogRow(ExecutionLog execLog)
        {
            // Unlike SetRunLog, FillViewData is not called here, so the row takes the log's fields
            // exactly as they arrive.
            var row = new RunLogModel
            {
                TimeStamp = execLog.TimeStamp,
                ErrorType = (Severity)execLog.Severity,
                EventStr = execLog.Event,
                Message = execLog.Info,
            };
            
            // Log is an ObservableCollection bound to the view, so rows are added through the
            // dispatcher rather than from the calling thread.
            DispatcherHelper.Execute(() =>
            {
                Log.Add(row);
            });
        }

        /// <summary>
        /// set run log
        /// </summary>
        /// <param name="session">session</param>
        /// <param name="instrumetCapability">instrument capability</param>
        public void SetRunLog(Session session, IInsturmentCapability instrumetCapability)
        {
            // A session with no logs, null or empty, returns early and leaves the current Log
            // untouched, so earlier rows are not cleared.
            if (session.ExecutionLogs == null || session.ExecutionLogs.Count == 0)
            {
                return;
            }
            var runLogRows = new List<RunLogModel>();
            // Entries are sorted by EntryTime so the log reads oldest first, whatever order the
            // session stores them in.
            foreach (var execLog in session.ExecutionLogs.OrderBy(o=>o.EntryTime))
            {
                // FillViewData runs before the row is built, so the row reads TimeStamp, Event and
                // Info after the session and instrument capability have been applied.
                execLog.FillViewData(session, instrumetCapability);
                
                var row = new RunLogModel
                {
                    TimeStamp = execLog.TimeStamp,
                    ErrorType = (Severity)execLog.Severity,
                    EventStr = execLog.Event,
                    Message = execLog.Info,
                };
                runLogRows.Add(row);
            }

            // The rows are collected off the UI thread and the whole collection is replaced at
            // once, so bound views see one swap rather than one change per row.
            var newLog = new ObservableCollection<RunLogModel>(runLogRows);
            DispatcherHelper.Execute(() =>
            {
                // The setter raises PropertyChanged, so a view already bound to the old Log
                // picks up the new collection.
                this.Log = newLog;
            });
        }
    }
}
