// Stand-in for DevExpress.Xpf.Printing (SimpleLink, CreateAreaEventArgs): documents built as WPF FixedDocuments and
// previewed in a DocumentViewer window, which prints through the WPF print dialog.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace DevExpress.Xpf.Printing
{
    /// <summary>
    /// Arguments of a document area request: the handler supplies the area's data.
    /// </summary>
    public class CreateAreaEventArgs : EventArgs
    {
        /// <summary>
        /// The data shown through the link's template.
        /// </summary>
        public object Data { get; set; }
    }

    /// <summary>
    /// A document of DetailCount pages, each showing the data that CreateDetail supplies through DetailTemplate.
    /// </summary>
    public class SimpleLink
    {
        private FixedDocument document;

        /// <summary>
        /// Raised once for each detail while the document is built.
        /// </summary>
        public event EventHandler<CreateAreaEventArgs> CreateDetail;

        /// <summary>
        /// The number of details (pages).
        /// </summary>
        public int DetailCount { get; set; }

        /// <summary>
        /// The template that shows each detail's data.
        /// </summary>
        public DataTemplate DetailTemplate { get; set; }

        /// <summary>
        /// Builds the document's pages, always at once, whatever the argument says.
        /// </summary>
        public void CreateDocument(bool buildPagesInBackground)
        {
            var pages = new List<UIElement>();
            for (var i = 0; i < this.DetailCount; i++)
            {
                var e = new CreateAreaEventArgs();
                if (this.CreateDetail != null)
                {
                    this.CreateDetail(this, e);
                }

                pages.Add(new ContentControl { Content = e.Data, ContentTemplate = this.DetailTemplate });
            }

            this.document = PrintPreview.ToDocument(pages);
        }

        /// <summary>
        /// Shows the document in a modal preview window, from which it can be printed.
        /// </summary>
        public void ShowPrintPreviewDialog(Window owner)
        {
            if (this.document == null)
            {
                this.CreateDocument(false);
            }

            PrintPreview.Show(owner, this.document);
        }
    }

    /// <summary>
    /// Page layout and the preview window.
    /// </summary>
    internal static class PrintPreview
    {
        internal const double PageWidth = 793.7, PageHeight = 1122.5, Margin = 48;

        internal static FixedDocument ToDocument(IEnumerable<UIElement> contents)
        {
            var document = new FixedDocument();
            foreach (var content in contents)
            {
                var box = new Viewbox { Width = PageWidth - (2 * Margin), Height = PageHeight - (2 * Margin), StretchDirection = StretchDirection.DownOnly, VerticalAlignment = VerticalAlignment.Top, Child = content };
                FixedPage.SetLeft(box, Margin);
                FixedPage.SetTop(box, Margin);
                var page = new FixedPage { Width = PageWidth, Height = PageHeight };
                page.Children.Add(box);
                document.Pages.Add(new PageContent { Child = page });
            }

            return document;
        }

        internal static IEnumerable<UIElement> Table(IList<string[]> lines, int linesPerPage)
        {
            for (var first = 1; first < lines.Count || first == 1; first += linesPerPage)
            {
                var grid = new System.Windows.Controls.Grid { Width = PageWidth - (2 * Margin) };
                foreach (var unused in lines[0])
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition());
                }

                for (var row = -1; row < linesPerPage && first + row < lines.Count; row++)
                {
                    var line = lines[row < 0 ? 0 : first + row];
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    for (var column = 0; column < line.Length; column++)
                    {
                        var text = new TextBlock { Text = line[column], FontSize = 10, Margin = new Thickness(2), TextTrimming = TextTrimming.CharacterEllipsis, FontWeight = row < 0 ? FontWeights.Bold : FontWeights.Normal };
                        System.Windows.Controls.Grid.SetRow(text, row + 1);
                        System.Windows.Controls.Grid.SetColumn(text, column);
                        grid.Children.Add(text);
                    }
                }

                yield return grid;
            }
        }

        internal static void Show(Window owner, FixedDocument document)
        {
            new Window { Owner = owner, Title = "Print Preview", Width = 900, Height = 1000, Content = new DocumentViewer { Document = document } }.ShowDialog();
        }
    }
}
