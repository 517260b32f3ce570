/*
 * Provides a parameters panel for the curve-fit charts with two bindable settings.
 * AddtionalContentControl holds a content control that nothing in this class reads.
 * ShowUnknowsCheckBoxVisible has a callback that shows or collapses the
 * xShowResultsMarkersCheckBox element.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Brimerel.MIP.UI.SessionModule.Result.Views.Steps
{
  /// <summary>
  ///   Common Diagram Parameters View for different Graphics .
  /// </summary>
  public partial class CurveFitDiagramParametersControl : UserControl
  {

        /// <summary>
        /// Has no change callback; the value is only stored, so bindings can read it.
        /// </summary>
        public static readonly DependencyProperty AddtionalContentControlControlProperty = DependencyProperty.Register(
                "AddtionalContentControl",
                typeof(ContentControl),
                typeof(CurveFitDiagramParametersControl),
                new PropertyMetadata(null, null));

     
        /// <summary>
        /// Defaults to true; the callback runs only on a change, so until the property is set the
        /// checkbox keeps the visibility it was created with.
        /// </summary>
        public static readonly DependencyProperty ShowUnknowsCheckBoxVisibleTitlesProperty =
            DependencyProperty.Register("ShowUnknowsCheckBoxVisible",
                typeof(bool),
                typeof(CurveFitDiagramParametersControl),
                new PropertyMetadata(true, ShowUnknowsCheckBoxVisibleChangedCallback));

        /// <summary>
        ///     Initializes a new instance of the <see cref="CurveFitDiagramParametersControl" /> class.
        /// </summary>
        public CurveFitDiagramParametersControl()
        {
            InitializeComponent();
        }


        public ContentControl AddtionalContentControl
        {
            get { return GetValue(AddtionalContentControlControlProperty) as ContentControl; }
            set { SetValue(AddtionalContentControlControlProperty, value); }
        }


        public bool ShowUnknowsCheckBoxVisible
        {
            get { return (bool)GetValue(ShowUnknowsCheckBoxVisibleTitlesProperty); }
            set { SetValue(ShowUnknowsCheckBoxVisibleTitlesProperty, value); }
        }


        #region Static Callbacks

        private static void ShowUnknowsCheckBoxVisibleChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs ea)
        {
            var c = sender as CurveFitDiagramParametersControl;
            if (c == null)
            {
                return;
            }

            // Any value other than a boxed true collapses the checkbox, which removes it from
            // layout rather than only hiding it.
            if (ea.NewValue is bool && (bool) ea.NewValue)
                c.xShowResultsMarkersCheckBox.Visibility = Visibility.Visible;
            else
            {
                c.xShowResultsMarkersCheckBox.Visibility = Visibility.Collapsed;
            }
        }

        #endregion
    }
}
