namespace Brimerel.MIP.UI.App.WpfUI.Common.ViewModels
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Brimerel.MIP.Platform.Domain;

    /// <summary>
    /// The progress texts shown beside the running-session circle: one row per kind of information.
    /// </summary>
    public class ExecutionProgressCircleViewModel : NotifyBase
    {
        private readonly Dictionary<string, KeyValuePair<string, string>> pending = new Dictionary<string, KeyValuePair<string, string>>();
        private readonly List<string> order = new List<string>();

        /// <summary>Creates the view model with no rows.</summary>
        public ExecutionProgressCircleViewModel()
        {
            this.Rows = new ObservableCollection<KeyValuePair<string, string>>();
        }

        /// <summary>Gets the rows shown: caption and value.</summary>
        public ObservableCollection<KeyValuePair<string, string>> Rows { get; private set; }

        /// <summary>Gets the type of the step the last row came from.</summary>
        public StepType StepType { get; private set; }

        /// <summary>Gets whether rows changed since the last <see cref="ShowText"/>.</summary>
        public bool RequireUpdate { get; private set; }

        /// <summary>Sets the row of an information id; the change is shown on <see cref="ShowText"/>.</summary>
        public void AddOrUpdateRowValue<TId>(string caption, string value, TId id, StepType stepType)
        {
            var key = id.ToString();
            lock (this.pending)
            {
                if (!this.order.Contains(key))
                {
                    this.order.Add(key);
                }

                this.pending[key] = new KeyValuePair<string, string>(caption, value);
                this.StepType = stepType;
                this.RequireUpdate = true;
            }
        }

        /// <summary>Shows the current rows (call on the UI thread).</summary>
        public void ShowText()
        {
            lock (this.pending)
            {
                this.Rows.Clear();
                foreach (var key in this.order.Where(this.pending.ContainsKey))
                {
                    this.Rows.Add(this.pending[key]);
                }

                this.RequireUpdate = false;
            }

            this.OnPropertyChanged("StepType");
        }
    }
}
