using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DevExpress.Xpf.Printing;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.App.WpfUI.Common.UserControls;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout;

namespace Brimerel.MIP.UI.SessionModule.Result.Views
{
    /// <summary>
    /// Interaction logic for ResultLayoutView.xaml
    /// </summary>
    public partial class ResultLayoutView : UserControl
    {
        public static readonly DependencyProperty ShowPreviewCommandProperty;
        internal static readonly DependencyPropertyKey ShowPreviewCommandKey;

        private ResultLayoutViewModel _vm;

        /// <summary>
        /// The preview command is one shared static RelayCommand, so every instance receives its
        /// target view as the command parameter, not through this.
        /// </summary>
        static ResultLayoutView()
        {
            // Read-only registration means only this class, holding the key, can replace the
            // command.
            ShowPreviewCommandKey = DependencyProperty.RegisterReadOnly("ShowPreviewCommand", typeof(ICommand),
                typeof(ResultLayoutView), new FrameworkPropertyMetadata(new RelayCommand(ShowGridPreview)));
            ShowPreviewCommandProperty = ShowPreviewCommandKey.DependencyProperty;
        }

        public ResultLayoutView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// When ReSize or Maximize... the screen, we will clean the calculation process,
        /// that makes sure the change will be take effect.
        /// FIXED:Result Screen: Grid is truncated after changing Zoom Setting
        /// </summary>
        /// <param name="drawingContext"></param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // The busy flag is cleared when the dispatcher goes idle after rendering, so it drops
            // only once layout work has finished.
            base.OnRender(drawingContext);

            DispatcherHelper.ExecuteWhenIdle(() =>
            {
                // bug 18176, it will causes app shutdown when window is closed
                // BUG-3823 fix
                if (_vm != null)
                    _vm.ResultEntity.IsBusy = false;
            });
        }

        /// <summary>
        /// WPF printing API
        /// 1. Create a template containing a FrameworkElement for a report.
        /// http://msdn.microsoft.com/en-us/library/ms750086.aspx
        /// </summary>
        /// <param name="param"></param>
        private static void ShowGridPreview(object param)
        {
            // The parameter must be a ResultLayoutView; any other object makes this cast throw.
            var sender = (ResultLayoutView)param;

            var template = sender.Resources["PreviewTemplate"] as DataTemplate;
            // One detail row is used, and CreateDetail fills it with a snapshot image of the view.
            var link = new SimpleLink { DetailCount = 1, DetailTemplate = template };
            link.CreateDetail += sender.CreateDetail;
            // The document is built before the parent window check, so without a parent window the
            // work is done but nothing is shown.
            link.CreateDocument(true);

            var parentWindow = ChildWindow.GetParentWindow(sender);
            if (parentWindow == null) return;

            link.ShowPrintPreviewDialog(parentWindow);
        }

        /// <summary>
        /// Since we use C1FlexGrid, there's no need to collect datasource.
        /// We use RenderTargetBitmap instead.
        /// http://msdn.microsoft.com/en-us/library/aa970671.aspx
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CreateDetail(object sender, CreateAreaEventArgs e)
        {
            e.Data = GetRenderTargetBitmap();
        }

        private RenderTargetBitmap GetRenderTargetBitmap()
        {
            // The view is drawn over a white rectangle so transparent areas come out white in the
            // image, not black.
            var vb = new VisualBrush(this);
            var visual = new DrawingVisual();
            var context = visual.RenderOpen();
            var whiteBrush = new SolidColorBrush(Colors.White);

            if (whiteBrush.CanFreeze) whiteBrush.Freeze();
            if (vb.CanFreeze) vb.Freeze();

            context.DrawRectangle(whiteBrush, null, new Rect(0, 0, ActualWidth, ActualHeight));
            context.DrawRectangle(vb, null, new Rect(0, 0, ActualWidth, ActualHeight));
            context.Close();

            // Fractional sizes are truncated at 96 DPI, so a 640.7 by 480.4 view gives a 640 by
            // 480 bitmap. A zero size makes this constructor throw.
            var bmp = new RenderTargetBitmap((int)ActualWidth, (int)ActualHeight, 96, 96, PixelFormats.Pbgra32);
            bmp.Render(visual);

            return bmp;
        }

        /// <summary>
        /// The view model is read on Loaded, since the DataContext may not be inherited yet in the
        /// constructor.
        /// </summary>
        private void Layout_OnLoaded(object sender, RoutedEventArgs e)
        {
            // get the vm as soon as possible when the view and its ancestor views are loaded.
            this._vm = DataContext as ResultLayoutViewModel;
        }
    }
}
