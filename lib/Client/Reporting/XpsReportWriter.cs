/*
 * Renders a report as XPS bytes by placing text blocks on fixed A4-sized pages and saving them
 * through a temporary file. Write runs the work on its own STA thread. WriteDocument fills pages
 * through PageFiller, lays each page out, saves a fixed document sequence into an XPS package and
 * reads the file back. PageFiller keeps the current page and a vertical cursor. Text and Row
 * reserve their height before placing blocks, so content that would cross the bottom margin starts
 * a new page.
 */
namespace Brimerel.MIP.UI.Client.Reporting
{
    using System;
    using System.IO;
    using System.IO.Packaging;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Xps.Packaging;
    using System.Windows.Xps.Serialization;

    /// <summary>
    /// Writes a report as an XPS document, the form the report preview shows and prints: A4 pages, per section a heading and a table.
    /// </summary>
    public static class XpsReportWriter
    {
        #region Fields

        /// <summary>
        /// Units are WPF device-independent pixels, 96 per inch, and A4 is 8.27 by 11.69 inches, so
        /// a page is about 793.9 by 1122.2. The margin of 48 is half an inch.
        /// </summary>
        private const double PageWidth = 96 * 8.27;
        private const double PageHeight = 96 * 11.69;
        private const double Margin = 48;
        private const double LineHeight = 16;

        #endregion Fields

        #region Public methods

        /// <summary>Writes the report; the document is built on a thread of its own, as WPF documents need one.</summary>
        public static byte[] Write(Report report)
        {
            // The thread lambda sets these locals. A failure inside the thread is stored and
            // rethrown here after Join, wrapped with the original as inner exception, because an
            // unhandled exception on the worker thread would end the process.
            byte[] result = null;
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    result = WriteDocument(report);
                }
                catch (Exception e)
                {
                    error = e;
                }
            });
            // WPF elements must be created on a single-threaded apartment thread. Join blocks the
            // caller until the bytes or the error are set.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
            {
                throw new InvalidOperationException(error.Message, error);
            }

            return result;
        }

        #endregion Public methods

        #region Private methods

        private static byte[] WriteDocument(Report report)
        {
            var document = new FixedDocument();
            document.DocumentPaginator.PageSize = new Size(PageWidth, PageHeight);
            var pages = new PageFiller(document);
            pages.Text(report.Title, 18, FontWeights.Bold, LineHeight * 2);
            // The creation time is shown in local time with the current culture's general pattern.
            pages.Text(report.Created.ToLocalTime().ToString("G"), 10, FontWeights.Normal, LineHeight * 2);
            foreach (var section in report.Sections)
            {
                pages.Text(section.Title, 13, FontWeights.Bold, LineHeight * 2);
                pages.Row(section.Columns.ToArray(), FontWeights.Bold);
                foreach (var row in section.Rows)
                {
                    pages.Row(row, FontWeights.Normal);
                }

                // An empty line of normal height separates one section from the next.
                pages.Text(string.Empty, 10, FontWeights.Normal, LineHeight);
            }

            // Each page is measured and arranged at full page size before saving, so its text
            // blocks have a layout when they are serialized.
            foreach (var content in document.Pages)
            {
                var size = new Size(PageWidth, PageHeight);
                content.Child.Measure(size);
                content.Child.Arrange(new Rect(size));
                content.Child.UpdateLayout();
            }

            // A fresh GUID name keeps concurrent calls from sharing a file. The finally block
            // deletes the file even when saving fails.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xps");
            try
            {
                using (var package = Package.Open(path, FileMode.Create))
                using (var xps = new XpsDocument(package))
                {
                    // The preview reads the document through its fixed document sequence.
                    var reference = new DocumentReference();
                    reference.SetDocument(document);
                    var sequence = new FixedDocumentSequence();
                    sequence.References.Add(reference);
                    var manager = new XpsSerializationManager(new XpsPackagingPolicy(xps), false);
                    manager.SaveAsXaml(sequence);
                    manager.Commit();
                }

                // The file is read only after the package and document are disposed, so everything
                // has been written to disk by then.
                return File.ReadAllBytes(path);
            }
            finally
            {
                File.Delete(path);
            }
        }

        #endregion Private methods

        #region Nested types

        /// <summary>Fills fixed pages from the top down and starts a new page when one is full.</summary>
        private class PageFiller
        {
            private readonly FixedDocument document;
            private FixedPage page;
            private double y;

            public PageFiller(FixedDocument document)
            {
                this.document = document;
                this.NewPage();
            }

            public void Text(string text, double size, FontWeight weight, double height)
            {
                this.Reserve(height);
                this.Add(text, size, weight, Margin, PageWidth - (2 * Margin));
                this.y += height;
            }

            public void Row(string[] cells, FontWeight weight)
            {
                // An empty row places nothing and takes no height. This also avoids dividing by
                // zero below.
                if (cells.Length == 0)
                {
                    return;
                }

                this.Reserve(LineHeight);
                // The usable width is 793.92 - 96 = 697.92, so with 4 cells each column is 174.48
                // wide. Each block is 2 narrower to leave a gap, and longer text is cut with an
                // ellipsis because wrapping is off.
                var width = (PageWidth - (2 * Margin)) / cells.Length;
                for (var i = 0; i < cells.Length; i++)
                {
                    this.Add(cells[i], 9, weight, Margin + (i * width), width - 2);
                }

                this.y += LineHeight;
            }

            private void Add(string text, double size, FontWeight weight, double left, double width)
            {
                var block = new TextBlock
                {
                    Text = text ?? string.Empty,
                    FontSize = size,
                    FontWeight = weight,
                    FontFamily = new FontFamily("Arial"),
                    Width = width,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    TextWrapping = TextWrapping.NoWrap
                };
                FixedPage.SetLeft(block, left);
                FixedPage.SetTop(block, this.y);
                this.page.Children.Add(block);
            }

            private void Reserve(double height)
            {
                // A line moves to a new page if its bottom would pass the bottom margin. A height
                // larger than a whole page still goes onto the new page and runs past the margin.
                if (this.y + height > PageHeight - Margin)
                {
                    this.NewPage();
                }
            }

            private void NewPage()
            {
                this.page = new FixedPage { Width = PageWidth, Height = PageHeight };
                var content = new PageContent();
                ((IAddChild)content).AddChild(this.page);
                this.document.Pages.Add(content);
                // Every new page starts its cursor at the top margin.
                this.y = Margin;
            }
        }

        #endregion Nested types
    }
}
