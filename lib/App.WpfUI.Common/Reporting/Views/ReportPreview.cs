namespace Brimerel.MIP.UI.App.WpfUI.Common.Reporting.Views
{
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Xps.Packaging;

    /// <summary>
    /// Shows or prints a report document given as the bytes of an XPS document.
    /// </summary>
    public class ReportPreview : Window
    {
        private readonly DocumentViewer viewer = new DocumentViewer();

        /// <summary>Creates the preview window.</summary>
        public ReportPreview(object owner, string title)
        {
            this.DataContext = owner;
            this.Title = string.IsNullOrEmpty(title) ? Common.Resources.AppWpf_UI_Common.ReportPreviewTitle : title;
            this.Width = 900;
            this.Height = 700;
            this.Content = this.viewer;
            this.Owner = Application.Current != null && Application.Current.MainWindow != this ? Application.Current.MainWindow : null;
        }

        /// <summary>Shows the document in the window.</summary>
        public void SetDocumentSource(byte[] document)
        {
            this.viewer.Document = Load(document);
        }

        /// <summary>Asks for a printer and prints the document.</summary>
        public void ShowPrintDialog(byte[] document)
        {
            var sequence = Load(document);
            var dialog = new PrintDialog();
            if (sequence != null && dialog.ShowDialog() == true)
            {
                dialog.PrintDocument(sequence.DocumentPaginator, this.Title);
            }
        }

        private static FixedDocumentSequence Load(byte[] document)
        {
            if (document == null || document.Length == 0)
            {
                return null;
            }

            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xps");
            File.WriteAllBytes(path, document);
            // The package stays open: the viewer reads the pages from it as they are shown.
            return new XpsDocument(path, FileAccess.Read).GetFixedDocumentSequence();
        }
    }
}
