namespace Brimerel.MIP.UI.Shell
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.UI.App.WpfUI.Common;
    using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
    using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;
    using Microsoft.Win32;

    /// <summary>
    /// The example's window: the shell's commands, the ribbon area, the module's views in tabs and its messages.
    /// </summary>
    public partial class MainWindow
    {
        #region Fields

        private readonly ShellHost host;

        /// <summary>The tab being removed; its view model was released by the module's close action.</summary>
        private TabItem closingTab;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Creates the window and subscribes to what the module asks of the shell.
        /// </summary>
        public MainWindow(ShellHost host)
        {
            this.host = host;
            this.RibbonCategories = new ObservableCollection<CategoryModel>();
            this.OpenCommand = new RelayCommand(o => this.Open());
            this.SaveCommand = new RelayCommand(o => this.ActiveViewModel.Save(), o => this.ActiveViewModel != null && this.ActiveViewModel.CanSave());
            this.SaveAsCommand = new RelayCommand(o => this.ActiveViewModel.SaveAs(), o => this.ActiveViewModel != null && this.ActiveViewModel.CanSaveAs());
            this.SaveAsNewCommand = new RelayCommand(o => this.ActiveViewModel.SaveAsNew(), o => this.ActiveViewModel != null && this.ActiveViewModel.CanSaveAsNew());
            this.CloseCommand = new RelayCommand(o => this.ActiveViewModel.Close(), o => this.ActiveViewModel != null);

            this.InitializeComponent();
            this.DataContext = this;

            var events = host.EventAggregator;
            events.GetEvent<ActivateModule>().Subscribe(p => this.OnUiThread(() => this.ActivateView(p)));
            events.GetEvent<CloseModule>().Subscribe(p => this.OnUiThread(() => this.CloseView(p)));
            events.GetEvent<RenameView>().Subscribe(p => this.OnUiThread(() => this.RenameView(p)));
            events.GetEvent<SetToRibbon>().Subscribe(c => this.OnUiThread(() => this.SetRibbon(c)));
            events.GetEvent<SendMessage>().Subscribe(m => this.OnUiThread(() => this.ShowMessage(m)));
            events.GetEvent<StatusBarMessage>().Subscribe(t => this.OnUiThread(() => this.StatusText.Text = t));
        }

        #endregion Constructor

        #region Properties

        /// <summary>Gets the ribbon categories the module published last.</summary>
        public ObservableCollection<CategoryModel> RibbonCategories { get; private set; }

        /// <summary>Gets the command that opens a session file.</summary>
        public ICommand OpenCommand { get; private set; }

        /// <summary>Gets the command that saves the active view's model.</summary>
        public ICommand SaveCommand { get; private set; }

        /// <summary>Gets the command that saves the active view's model under a new name.</summary>
        public ICommand SaveAsCommand { get; private set; }

        /// <summary>Gets the command that saves the active view's model as a new model.</summary>
        public ICommand SaveAsNewCommand { get; private set; }

        /// <summary>Gets the command that closes the active view.</summary>
        public ICommand CloseCommand { get; private set; }

        /// <summary>Gets the view model of the selected tab, or null.</summary>
        private ViewModelBase ActiveViewModel
        {
            get { return GetViewModel(this.Tabs.SelectedItem as TabItem); }
        }

        #endregion Properties

        #region Shell events

        /// <summary>
        /// Selects the tab of the view id, or builds the view with the module's view action and adds its tab.
        /// </summary>
        private void ActivateView(ModuleActionParameters parameters)
        {
            var tab = this.FindTab(parameters.ViewId);
            if (tab == null)
            {
                var arguments = parameters.Parameters;
                var view = this.host.Module.ModuleInfo.ViewAction((Session)arguments[0], (Guid)arguments[1], (bool)arguments[2]);
                tab = new TabItem { Tag = parameters.ViewId, Content = view };
                SetCaption(tab, parameters);
                var viewModel = GetViewModel(tab);
                if (viewModel != null)
                {
                    viewModel.UpdateModelCommands += (s, e) => CommandManager.InvalidateRequerySuggested();
                }

                this.Tabs.Items.Add(tab);
            }

            this.Tabs.SelectedItem = tab;
        }

        /// <summary>
        /// Asks the module's close action and removes the tab when it agrees.
        /// </summary>
        private void CloseView(ModuleActionParameters parameters)
        {
            var tab = this.FindTab(parameters.ViewId);
            if (tab == null || !this.host.Module.ModuleInfo.CloseAction(parameters.ViewId))
            {
                return;
            }

            this.closingTab = tab;
            this.Tabs.Items.Remove(tab);
            this.closingTab = null;
        }

        /// <summary>
        /// Retitles the tab of the view id.
        /// </summary>
        private void RenameView(ModuleActionParameters parameters)
        {
            var tab = this.FindTab(parameters.ViewId);
            if (tab != null)
            {
                SetCaption(tab, parameters);
            }
        }

        /// <summary>
        /// Shows the published categories; an empty list clears the ribbon area.
        /// </summary>
        private void SetRibbon(List<CategoryModel> categories)
        {
            this.RibbonCategories.Clear();
            foreach (var category in categories ?? new List<CategoryModel>())
            {
                this.RibbonCategories.Add(category);
            }

            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Shows a pop-up message in a message box, any other in the status bar.
        /// </summary>
        private void ShowMessage(SendMessagePayload message)
        {
            if (!message.IsPopUp)
            {
                this.StatusText.Text = message.Message;
                return;
            }

            var image = MessageBoxImage.Information;
            if (message.SendMessageType == SendMessagePayload.MessageType.Error)
            {
                image = MessageBoxImage.Error;
            }
            else if (message.SendMessageType == SendMessagePayload.MessageType.Exclamation)
            {
                image = MessageBoxImage.Warning;
            }

            MessageBox.Show(this, message.Message, message.Caption ?? this.Title, MessageBoxButton.OK, image);
        }

        #endregion Shell events

        #region Window events

        /// <summary>
        /// Leaves the view model of the tab left and activates the one of the tab selected.
        /// </summary>
        private void OnTabSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selectors inside the views raise the same routed event.
            if (e.Source != this.Tabs)
            {
                return;
            }

            foreach (var viewModel in e.RemovedItems.OfType<TabItem>().Where(t => t != this.closingTab).Select(GetViewModel).Where(m => m != null))
            {
                viewModel.LeaveViewModel();
                viewModel.SetViewModelIsSelected(false);
            }

            foreach (var viewModel in e.AddedItems.OfType<TabItem>().Select(GetViewModel).Where(m => m != null))
            {
                viewModel.ActivateViewModel();
                viewModel.SetViewModelIsSelected(true);
            }

            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Pushes the text typed in the focused text box to its source before a tool bar button's command runs: the tool
        /// bar leaves the keyboard focus in the text box, so the text box does not lose it.
        /// </summary>
        private void OnToolBarButtonClick(object sender, RoutedEventArgs e)
        {
            var textBox = Keyboard.FocusedElement as TextBox;
            var binding = textBox != null ? textBox.GetBindingExpression(TextBox.TextProperty) : null;
            if (binding != null)
            {
                binding.UpdateSource();
            }
        }

        /// <summary>
        /// Asks the module whether it may close; when it may, its views are closed with the window.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (e.Cancel || this.host.Module == null)
            {
                return;
            }

            if (!this.host.Module.CanClose())
            {
                e.Cancel = true;
                return;
            }

            foreach (var tab in this.Tabs.Items.OfType<TabItem>().ToList())
            {
                this.host.Module.ModuleInfo.CloseAction((Guid)tab.Tag);
            }

            this.host.Dispose();
        }

        #endregion Window events

        #region Private methods

        private static ViewModelBase GetViewModel(TabItem tab)
        {
            var view = tab != null ? tab.Content as FrameworkElement : null;
            return view != null ? view.DataContext as ViewModelBase : null;
        }

        private static void SetCaption(TabItem tab, ModuleActionParameters parameters)
        {
            var header = new StackPanel { Orientation = Orientation.Horizontal };
            if (!string.IsNullOrEmpty(parameters.ImageSrc))
            {
                header.Children.Add(new Image { Source = new BitmapImage(new Uri("pack://application:,,," + parameters.ImageSrc)), Width = 16, Height = 16, Margin = new Thickness(0, 0, 4, 0) });
            }

            header.Children.Add(new TextBlock { Text = parameters.Description });
            tab.Header = header;
            tab.ToolTip = parameters.Info;
        }

        private TabItem FindTab(Guid viewId)
        {
            return this.Tabs.Items.OfType<TabItem>().FirstOrDefault(t => (Guid)t.Tag == viewId);
        }

        private void Open()
        {
            var dialog = new OpenFileDialog
            {
                Filter = "Session files (*.skax)|*.skax|All files (*.*)|*.*",
                InitialDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sessions")
            };

            if (dialog.ShowDialog(this) == true)
            {
                this.host.Open(dialog.FileName);
            }
        }

        private void OnUiThread(Action action)
        {
            if (this.Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                this.Dispatcher.Invoke(action);
            }
        }

        #endregion Private methods
    }
}
