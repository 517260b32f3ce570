using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Brimerel.MIP.UI.SessionModule.Result.UserControls
{
    using MIP.UI.App.WpfUI.Common;


    /// <summary>
    /// Interaction logic for ClassificationFormulaControl.xaml
    /// </summary>
    public partial class ClassificationFormulaControl
    {
        #region Properties

        /// <summary>
        /// The open calculator command property
        /// </summary>
        public static readonly DependencyProperty OpenCalculatorCommandProperty = DependencyProperty.Register("OpenCalculatorCommand", typeof(ICommand), typeof(ClassificationFormulaControl));

        /// <summary>
        /// The close calculator command property
        /// </summary>
        public static readonly DependencyProperty CloseCalculatorCommandProperty = DependencyProperty.Register("CloseCalculatorCommand", typeof(ICommand), typeof(ClassificationFormulaControl));

        /// <summary>
        /// Gets or sets the open calculator command.
        /// </summary>
        /// <value>
        /// The open calculator command.
        /// </value>
        public ICommand OpenCalculatorCommand
        {
            get { return this.GetValue(OpenCalculatorCommandProperty) as ICommand; }
            set { this.SetValue(OpenCalculatorCommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets the close calculator command.
        /// </summary>
        /// <value>
        /// The close calculator command.
        /// </value>
        public ICommand CloseCalculatorCommand
        {
            get { return this.GetValue(CloseCalculatorCommandProperty) as ICommand; }
            set { this.SetValue(CloseCalculatorCommandProperty, value); }
        }

        #endregion

        #region Constructors 

        /// <summary>
        /// Initializes a new instance of the <see cref="ClassificationFormulaControl" /> class.
        /// </summary>
        public ClassificationFormulaControl()
        {
            this.InitializeComponent();
            // FormulaEdit exists only after InitializeComponent, so the handler is attached here
            // rather than in the field setup. The preview event fires before the editor handles
            // the click itself.
            this.FormulaEdit.PreviewMouseDown += FormulaEditOnMouseDown;            
        }
        #endregion

        /// <summary>
        /// Only Return closes the calculator popup. The event is not marked handled, so the key
        /// keeps routing after the close command runs with the current DataContext.
        /// </summary>
        private void PopupBorder_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                if (this.CloseCalculatorCommand != null)
                {
                    this.CloseCalculatorCommand.Execute(this.DataContext);
                }
            }
        }

        /// <summary>
        /// Opens the calculator instead of letting the formula editor take the click. The event is
        /// marked handled only when the command can run, so the editor still gets the click
        /// otherwise.
        /// </summary>
        private void FormulaEditOnMouseDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            if (OpenCalculatorCommand != null && OpenCalculatorCommand.CanExecute(this.DataContext))
            {
                mouseButtonEventArgs.Handled = true;
                // The command is queued through DispatcherHelper rather than run inside the mouse
                // handler, so the click finishes routing before the calculator opens.
                DispatcherHelper.ExecuteInBackground(() => OpenCalculatorCommand.Execute(this.DataContext));
            }
        }

        /// <summary>
        /// Same rule as the popup border: Return closes the calculator, and the key is not
        /// consumed.
        /// </summary>
        private void FormulaCalculator_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                if (this.CloseCalculatorCommand != null)
                {
                    this.CloseCalculatorCommand.Execute(this.DataContext);
                }
            }
        }
    }

}
