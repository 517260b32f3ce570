namespace Brimerel.MIP.UI.SessionModule.Protocol.UserControls
{
    #region Namespace Inclusions

    using System.Windows;
    using System.Windows.Controls;

    using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls;

    #endregion

    /// <summary>
    /// Interaction logic for MultipointMeasurementControl.xaml
    /// </summary>
    public partial class MultipointMeasurementControl
    {
        /// <summary>
        /// For a bool property the metadata default is given as null.
        /// </summary>
        public static readonly DependencyProperty IsMultipointBottomOnlyProperty =
            DependencyProperty.Register(
                "IsMultipointBottomOnly",
                typeof(bool),
                typeof(MultipointMeasurementControl),
                new FrameworkPropertyMetadata(null));

        #region Constructors and Finalizer

        public MultipointMeasurementControl()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Properties

        public bool IsMultipointBottomOnly
        {
            get
            {
                // The cast assumes a bool has been set; it fails while the value is still the null
                // default.
                return (bool)GetValue(IsMultipointBottomOnlyProperty);
            }

            set
            {
                this.SetValue(IsMultipointBottomOnlyProperty, value);
            }
        }

        #endregion
    }
}
