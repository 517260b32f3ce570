/*
 * Code-behind that loads its XAML and exposes one bindable flag, IsMultipointBottomOnly, which
 * defaults to false and is not used by any logic here.
 */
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
        /// Whether the multipoint measurement is bottom-only; false by default.
        /// </summary>
        public static readonly DependencyProperty IsMultipointBottomOnlyProperty =
            DependencyProperty.Register(
                "IsMultipointBottomOnly",
                typeof(bool),
                typeof(MultipointMeasurementControl),
                new FrameworkPropertyMetadata(false));

        #region Constructors and Finalizer

        public MultipointMeasurementControl()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The wrapper goes through GetValue and SetValue, so values set by bindings or styles
        /// directly on the dependency property are seen here; the unboxing cast holds because the
        /// property is registered as bool with a bool default.
        /// </summary>
        public bool IsMultipointBottomOnly
        {
            get
            {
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
