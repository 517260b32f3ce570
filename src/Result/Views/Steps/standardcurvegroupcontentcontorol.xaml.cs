/*
 * Marks RequestBringIntoView as handled at the scroll viewer and at both grids. The bubbling
 * request stops there, so no enclosing ScrollViewer scrolls to bring a focused or selected child
 * into view.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimerel.MIP.UI.SessionModule.Result.Views.Steps
{
    /// <summary>
    /// Interaction logic for StandardCurveGroupContentContorol.xaml
    /// </summary>
    public partial class StandardCurveGroupContentContorol : UserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="StandardCurveGroupContentContorol"/> class.
        /// </summary>
        public StandardCurveGroupContentContorol()
        {
            InitializeComponent();
        }
        #endregion        
        /// <summary>
        /// All three handlers do the same thing; removing one lets that element's requests bubble
        /// on to outer scroll containers.
        /// </summary>
        private void ScrollViewer_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = true;
        }

        private void ResultsGrid_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = true;
        }

        private void StandardsGrid_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = true;
        }
    }
}
