/*
 * Notification overlay for chart points that fades in and out by changing Opacity in steps on a 50
 * ms timer. SetVisibility shows the overlay at once or hides it at once, depending on its bool
 * parameter. SetShow with false starts a 2.5 second fade-out. Both commands cast their parameter
 * to bool. Each fade stops and replaces the shared timer, so one fade runs at a time, and every
 * tick posts its opacity change to the application dispatcher.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Timers;
using System.Windows;
using DevExpress.Xpf.Charts;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.Platform.Common;

namespace Brimerel.MIP.UI.SessionModule.ViewModels.Results
{
    [Serializable]
    public class NotificationViewModel : NotifyBaseClass
    {
        private Visibility _visibility;
        //Create a timer for fade effect
        private Timer _opacityTimer;
        private Double _opacity;

        /// <summary>
        /// Tick length in milliseconds. Fade step sizes come from dividing the fade time by this
        /// value.
        /// </summary>
        private int _timerInterval = 50;//in MS;

        public NotificationViewModel()
        {
            // This first timer has no handler; it exists so the first Stop call made by a fade has
            // a timer to stop.
            _opacityTimer = new Timer(_timerInterval);
            Results = new ObservableCollection<SeriesPoint>();
            // Starts collapsed and fully transparent until a command shows it.
            Visibility = System.Windows.Visibility.Collapsed;
            Opacity = 0;
            SetVisibility = new RelayCommand(isVisible =>
            {
                if ((bool)isVisible)
                {
                    StartGrowingTo(1, 0);
                }
                else
                {
                    StartHiding(0);
                }

            });
            // Only false has an effect; true leaves the current state unchanged.
            SetShow = new RelayCommand(o =>
            {
                if (!(bool)o)
                {
                    StartHiding(2500);
                }
            });
        }

        public RelayCommand SetShow { get; set; }

        public RelayCommand SetVisibility { get; set; }

        #region properties

        public ObservableCollection<SeriesPoint> Results { get; set; }

        public string SampleId { get; set; }

        public string ReplicaId { get; set; }

        public double XMin { get; set; }

        public double XMax { get; set; }

        public double YMin { get; set; }

        public double YMax { get; set; }

        public System.Drawing.Brush BackGround { get; set; }

        public string XLabel { get; set; }

        public string YLabel { get; set; }

        public Thickness ChartPosition { get; set; }

        /// <summary>
        /// Notifies on every assignment, even when the value is unchanged, so each fade tick
        /// reaches the view.
        /// </summary>
        public double Opacity
        {
            get { return _opacity; }
            set
            {
                _opacity = value;
                OnPropertyChanged("Opacity");
            }
        }

        public Visibility Visibility
        {
            get { return _visibility; }
            set
            {
                if (_visibility != value)
                {
                    _visibility = value;
                    OnPropertyChanged("Visibility");
                }
            }
        }


        #endregion

        #region functions

        /// <summary>
        /// Returns a new list of the last numberToTake items; for example, 5 items with 3 requested
        /// gives the items at positions 2, 3 and 4. Asking for more than the count returns them
        /// all.
        /// </summary>
        List<T> ReturnLastNFromList<T>(List<T> list, int numberToTake)
        {
            return new List<T>(list.Skip(Math.Max(0, list.Count() - numberToTake)));
        }

        private void StartGrowingTo(int maxOpacity, int timeInMs)
        {
            // Stopping first keeps a running fade-out from lowering Opacity while this fade raises
            // it.
            _opacityTimer.Stop();
            Visibility = Visibility.Visible;

            if (timeInMs == 0)
            {
                Opacity = maxOpacity;
                return;
            }

            // The step per tick is the remaining distance divided by the number of ticks; for
            // example, 0 to 1 over 500 ms gives 10 ticks of 0.1.
            var growsInInterval = (maxOpacity - Opacity) / (timeInMs / _timerInterval);

            // A fresh timer is created so handlers attached by earlier fades are not carried over.
            _opacityTimer = new Timer(_timerInterval);

            _opacityTimer.Elapsed += (s, e) =>
            {
                // System.Timers raises Elapsed on a thread pool thread, so the change is posted to
                // the UI dispatcher before any bound property is touched.
                System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    Opacity += growsInInterval;

                    if (Opacity >= 1)
                    {
                        _opacityTimer.Stop();
                    }
                }));
            };

            _opacityTimer.Start();
        }

        private void StartHiding(int timeInMs)
        {
            _opacityTimer.Stop();

            if (timeInMs == 0)
            {
                Opacity = 0;
                Visibility = Visibility.Hidden;
                return;
            }

            // The current opacity is spread evenly over the ticks; for example, opacity 1 over
            // 2500 ms gives 50 ticks of 0.02.
            double deductsInInterval = Opacity / (timeInMs / _timerInterval);

            _opacityTimer = new Timer(_timerInterval);

            _opacityTimer.Elapsed += (s, e) =>
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke((Action) (() =>
                {
                    Opacity -= deductsInInterval;

                    if (Opacity <= 0)
                    {
                        _opacityTimer.Stop();
                        // Set to exactly zero because the last step can take the value below zero.
                        Opacity = 0;
                        Visibility = Visibility.Hidden;
                    }
                }));
            };
                
            _opacityTimer.Start();
        }
        #endregion
    }
}
