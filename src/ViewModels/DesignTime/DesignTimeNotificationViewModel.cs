/*
 * Supplies fixed sample data for a notification view shown in a designer: five result strings, a
 * sample label, a replica label and a visibility that starts visible. A relay command takes a
 * boolean parameter and switches that visibility between visible and hidden. The change goes
 * through the Visibility setter, which raises a property-change notification so bound controls
 * update.
 */
namespace Brimerel.MIP.UI.SessionModule.ViewModels.DesignTime
{
    using System;
    using System.Windows;

    using App.WpfUI.Common.Commands;

    using Platform.Common;

    [Serializable]
    public class DesignTimeNotificationViewModel : NotifyBaseClass
    {
        #region Fields

        private Visibility _visibility;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public DesignTimeNotificationViewModel()
        {
            // The loop fills the list with exactly five entries, "Result 0" through "Result 4".
            Results = new System.Collections.ObjectModel.ObservableCollection<string>();

            for (var i = 0; i < 5; i++)
            {
                Results.Add($"Result {i}");
            }

            SampleId = "Sample 1";
            ReplicaId = "1/2";
            Visibility = Visibility.Visible;

            // The command parameter must be a boxed bool, because it is cast directly. True shows
            // the control; false sets Hidden, which keeps the control's layout space, unlike
            // Collapsed.
            SetVisibility = new RelayCommand(visible
                => {
                    if ((bool)visible)
                    {
                        Visibility = Visibility.Visible;

                        return;
                    }

                    Visibility = Visibility.Hidden;
                }
            );
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Command to set the notification visibility
        /// </summary>
        public RelayCommand SetVisibility { get; set; }

        /// <summary>
        /// Notifications results
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<string> Results { get; set; }

        /// <summary>
        /// Sample Id
        /// </summary>
        public string SampleId { get; set; }

        /// <summary>
        /// Replica Id
        /// </summary>
        public string ReplicaId { get; set; }

        /// <summary>
        /// Visibility of the control
        /// </summary>
        /// <value>
        /// The visibility.
        /// </value>
        public Visibility Visibility
        {
            get => _visibility;
            set
            {
                _visibility = value;
                // Notification is raised on every assignment, even when the new value equals the
                // old one.
                OnPropertyChanged(nameof(Visibility));
            }
        }

        #endregion Properties
    }
}
