using System;
using System.Windows;
using System.Windows.Controls;
using Brimerel.MIP.UI.SessionModule.Summary.ViewModels;

namespace Brimerel.MIP.UI.SessionModule.Summary.Views
{
    /// <summary>
    /// Interaction logic for SummaryNodeView.xaml
    /// </summary>
    public partial class SummaryNodeView : UserControl
    {
        /// <summary>
        /// Code-behind for the summary node; its only logic is selecting the first tab when the
        /// view model asks for a refresh.
        /// </summary>
        public SummaryNodeView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reason is that: after some types of the replicate/step results are available for the first time,
        /// the summary tab control will show as the root control in the presentation,
        /// and the first tab (normally Replicate tab) should be selected automatically. 
        /// Then when RefreshRequested is raised from the associated view model,
        /// Execute this OnRefresh when it's requested.
        /// </summary>
        private void SelectTabIfNotSelected()
        {
            // A tab the user already picked is kept, so a refresh never jumps back to the first
            // tab.
            if (TabControl.SelectedContainer != null)
            {
                return;
            }

            // An empty tab control has no tab at index 0, so a null here means nothing can be
            // selected yet.
            var firstTab = TabControl.GetTabItem(0);
            if (firstTab == null)
            {
                return;
            }

            TabControl.SelectedContainer = firstTab;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            var viewModel = ((UserControl)sender).DataContext as SummaryNodeViewModel;
            if (viewModel == null)
            {
                return;
            }

            // The view subscribes only on Loaded and only when the DataContext is a
            // SummaryNodeViewModel; refreshes raised before that moment do not reach this view.
            viewModel.RefreshRequested += OnRefresh;
        }

        private void OnRefresh(object sender, EventArgs e)
        {
            SelectTabIfNotSelected();
        }
    }
}
