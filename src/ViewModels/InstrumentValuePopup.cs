/*
 * Base for instrument value popups. Ok closes with acceptance and is enabled only while the
 * subclass's IsValid returns true, and Cancel closes without acceptance. Close clears IsOpen and
 * raises ValuesChanged only on acceptance, so listeners read new values only after Ok.
 */
using System;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.App.WpfUI.Common.Events;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Controls;

namespace Brimerel.MIP.UI.SessionModule.ViewModels
{
    public abstract class InstrumentValuePopup : ViewModelBase
    {
        #region Constructor

        public InstrumentValuePopup(Guid viewId) : base(viewId)
        {
            OkCommand = new RelayCommand(o =>
            {
                Close(true);
            },
            o =>
            {
                return IsValid();
            });

            CancelCommand = new RelayCommand(o =>
            {
                Close(false);
            });
        }

        #endregion

        #region Events

        public event EventHandler ValuesChanged;

        #endregion

        #region Properties

        public RelayCommand OkCommand { get; private set; }

        public RelayCommand CancelCommand { get; private set; }

        public bool IsOpen
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        #endregion

        #region Methods

        public void Close(bool accept)
        {
            IsOpen = false;

            if (accept && ValuesChanged != null)
                ValuesChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Clamps doubles beyond about ±7.92e28, the decimal range, to decimal.MinValue or
        /// decimal.MaxValue, because a direct cast throws for them. Example: 1e30 gives
        /// decimal.MaxValue, while 21.0 gives 21.
        /// </summary>
        protected decimal ToDecimal(double value)
        {
            double minimumDecimal = -7.922816251426434e+28;
            double maximumDecimal = 7.922816251426434e+28;
            if (value < minimumDecimal)
            {
                return System.Decimal.MinValue;
            }
            if (value > maximumDecimal)
            {
                return System.Decimal.MaxValue;
            }
            return (decimal)value;
        }

        /// <summary>
        /// Called as OkCommand's can-execute check, so it is re-evaluated whenever the command's
        /// state is queried.
        /// </summary>
        protected abstract bool IsValid();

        #endregion
    }
}
