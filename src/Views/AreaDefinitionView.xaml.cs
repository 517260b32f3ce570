namespace Brimerel.MIP.UI.SessionModule.Views
{
    using System.Windows.Controls;
    using System.Windows.Input;
    using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;

    /// <summary>
    /// The view of the area definition step.
    /// </summary>
    public partial class AreaDefinitionView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AreaDefinitionView"/> class.
        /// </summary>
        public AreaDefinitionView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Selects every well of the selected plate when the plate control passes on Ctrl+A.
        /// </summary>
        /// <param name="sender">The view.</param>
        /// <param name="e">The command arguments.</param>
        private void OnSelectAll(object sender, ExecutedRoutedEventArgs e)
        {
            var area = this.DataContext as AreaDefinitionViewModel;
            if (area != null && area.SelectedPlate != null)
            {
                area.SelectedPlate.IsAllSelected = true;
            }
        }
    }
}
