/*
 * Turns a Report into PDF bytes. Write installs the shared font resolver, makes four fonts of one
 * family and passes the title, the creation time and each section's heading, header row and rows
 * to PageWriter. PageWriter keeps a top-down cursor and starts a new A4 page whenever the next
 * line would cross the bottom margin. Table cells split the usable width equally and are cut with
 * an ellipsis to fit. SystemFontResolver serves a regular or bold font file found on disk for
 * every font request. Close has to run before Save so that the last page's graphics are released.
 */
namespace Brimerel.MIP.UI.Client.Reporting
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using PdfSharp.Drawing;
    using PdfSharp.Fonts;
    using PdfSharp.Pdf;

    /// <summary>
    /// Writes a report as a PDF document: A4 pages, per section a heading and a table.
    /// </summary>
    public static class PdfReportWriter
    {
        #region Fields

        /// <summary>
        /// The margin in points applies on every side, so the usable width of an A4 page (about 595
        /// points) is about 515.
        /// </summary>
        private const double Margin = 40;
        private const double LineHeight = 12;
        /// <summary>
        /// Guards the check-and-set of the process-wide GlobalFontSettings.FontResolver against
        /// concurrent calls to Write.
        /// </summary>
        private static readonly object FontLock = new object();

        #endregion Fields

        #region Public methods

        /// <summary>Writes the report; throws <see cref="InvalidOperationException"/> when no font for the text is found.</summary>
        public static byte[] Write(Report report)
        {
            // This has to run before any XFont is made, since fonts are resolved through the
            // global resolver.
            EnsureFontResolver();
            var document = new PdfDocument();
            document.Info.Title = report.Title;
            // Every font uses the resolver's own family name, and the resolver picks the file by
            // the bold flag alone.
            var titleFont = new XFont(SystemFontResolver.FamilyName, 14, XFontStyleEx.Bold);
            var headingFont = new XFont(SystemFontResolver.FamilyName, 11, XFontStyleEx.Bold);
            var font = new XFont(SystemFontResolver.FamilyName, 8, XFontStyleEx.Regular);
            var boldFont = new XFont(SystemFontResolver.FamilyName, 8, XFontStyleEx.Bold);

            var writer = new PageWriter(document);
            writer.Line(report.Title, titleFont, 20);
            // This formats with the current culture, unlike ReportBuilder's invariant times, and
            // the 24-point height leaves a gap below the time.
            writer.Line(report.Created.ToLocalTime().ToString("G"), font, LineHeight * 2);
            foreach (var section in report.Sections)
            {
                // The 36-point gap can itself push the heading onto a new page, where it then
                // starts 36 points below the margin.
                writer.Space(LineHeight * 3);
                writer.Line(section.Title, headingFont, 16);
                // A section without columns gets no header row, because Row returns early on an
                // empty array.
                writer.Row(section.Columns.ToArray(), boldFont);
                foreach (var row in section.Rows)
                {
                    // Each row is laid out by its own length, so a row with more or fewer cells
                    // than the header gets different column widths.
                    writer.Row(row, font);
                }
            }

            // Pages left earlier were disposed in Reserve, and this disposes the last one before
            // the document is saved.
            writer.Close();
            using (var stream = new MemoryStream())
            {
                // The false argument keeps the MemoryStream open so that ToArray can still read
                // it.
                document.Save(stream, false);
                return stream.ToArray();
            }
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Installs SystemFontResolver once per process, and throws rather than replace a resolver
        /// of any other type, since that would change fonts for all PDF output.
        /// </summary>
        private static void EnsureFontResolver()
        {
            lock (FontLock)
            {
                if (!(GlobalFontSettings.FontResolver is SystemFontResolver))
                {
                    if (GlobalFontSettings.FontResolver != null)
                    {
                        throw new InvalidOperationException("Another font resolver is set for PDF documents.");
                    }

                    GlobalFontSettings.FontResolver = new SystemFontResolver();
                }
            }
        }

        #endregion Private methods

        #region Nested types

        /// <summary>Fills pages from the top down and starts a new page when one is full.</summary>
        private class PageWriter
        {
            private readonly PdfDocument document;
            private XGraphics graphics;
            /// <summary>
            /// The bottom edge in points, measured from the top of the page, of the last thing
            /// placed.
            /// </summary>
            private double y;
            private double width;
            private double height;

            public PageWriter(PdfDocument document)
            {
                this.document = document;
                // The first page opens at construction, so even an empty report yields a page.
                this.NewPage();
            }

            public void Space(double space)
            {
                this.Reserve(space);
            }

            public void Line(string text, XFont font, double lineHeight)
            {
                this.Reserve(lineHeight);
                // The box runs from y minus lineHeight down to y, and the text sits at its
                // bottom-left.
                this.graphics.DrawString(Fit(this.graphics, text, font, this.width), font, XBrushes.Black, new XRect(Margin, this.y - lineHeight, this.width, lineHeight), XStringFormats.BottomLeft);
            }

            public void Row(string[] cells, XFont font)
            {
                if (cells.Length == 0)
                {
                    return;
                }

                this.Reserve(LineHeight);
                // For example, 515 points over 4 cells gives 128.75 each, and text is fitted to
                // 126.75 so neighbouring cells keep a 2-point gap.
                var cellWidth = this.width / cells.Length;
                for (var i = 0; i < cells.Length; i++)
                {
                    var rect = new XRect(Margin + (i * cellWidth), this.y - LineHeight, cellWidth - 2, LineHeight);
                    this.graphics.DrawString(Fit(this.graphics, cells[i], font, cellWidth - 2), font, XBrushes.Black, rect, XStringFormats.BottomLeft);
                }
            }

            public void Close()
            {
                this.graphics.Dispose();
            }

            /// <summary>
            /// Returns the text unchanged when it fits. Otherwise it drops the last character until
            /// the text plus "…" fits, which costs one measurement per character removed. If
            /// nothing fits, only "…" is returned, and null is treated as empty.
            /// </summary>
            private static string Fit(XGraphics graphics, string text, XFont font, double width)
            {
                text = text ?? string.Empty;
                if (graphics.MeasureString(text, font).Width <= width)
                {
                    return text;
                }

                while (text.Length > 0 && graphics.MeasureString(text + "…", font).Width > width)
                {
                    text = text.Substring(0, text.Length - 1);
                }

                return text + "…";
            }

            private void Reserve(double space)
            {
                // On A4 (about 842 points high) the limit is about 802. At y 795 a 12-point row
                // would reach 807, so a new page opens and y becomes 40 + 12 = 52.
                if (this.y + space > this.height - Margin)
                {
                    this.graphics.Dispose();
                    this.NewPage();
                }

                this.y += space;
            }

            private void NewPage()
            {
                var page = this.document.AddPage();
                // The size is set before Width and Height are read, so the cached sizes are A4.
                page.Size = PdfSharp.PageSize.A4;
                this.graphics = XGraphics.FromPdfPage(page);
                this.width = page.Width.Point - (2 * Margin);
                this.height = page.Height.Point;
                this.y = Margin;
            }
        }

        /// <summary>
        /// Gives PDF documents the sans-serif font of the system: Arial from the Windows fonts folder, or DejaVu Sans or Liberation Sans where those are installed.
        /// </summary>
        private class SystemFontResolver : IFontResolver
        {
            /// <summary>
            /// A private family name. Every font here asks for it, and ResolveTypeface ignores the
            /// name it receives.
            /// </summary>
            public const string FamilyName = "Report Sans";

            /// <summary>
            /// Pairs of regular and bold file names, in order of preference.
            /// </summary>
            private static readonly string[][] Candidates =
            {
                new[] { "arial.ttf", "arialbd.ttf" },
                new[] { "DejaVuSans.ttf", "DejaVuSans-Bold.ttf" },
                new[] { "LiberationSans-Regular.ttf", "LiberationSans-Bold.ttf" },
            };

            /// <summary>
            /// Maps the face names "regular" and "bold" to file paths, and stays empty when no
            /// candidate is found.
            /// </summary>
            private readonly Dictionary<string, string> files = new Dictionary<string, string>();

            public SystemFontResolver()
            {
                // Find skips the Fonts special folder when it is empty on a platform, along with
                // any folder that does not exist.
                var folders = new List<string> { Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "/usr/share/fonts", "/usr/local/share/fonts", "/Library/Fonts" };
                foreach (var pair in Candidates)
                {
                    var regular = Find(folders, pair[0]);
                    var bold = Find(folders, pair[1]);
                    // The first pair whose regular file exists wins. A missing bold file falls
                    // back to the regular one, so bold text then prints as regular.
                    if (regular != null)
                    {
                        this.files["regular"] = regular;
                        this.files["bold"] = bold ?? regular;
                        return;
                    }
                }
            }

            /// <summary>
            /// Italic and the family name are ignored. The returned face name is the key that
            /// GetFont later looks up.
            /// </summary>
            public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
            {
                if (this.files.Count == 0)
                {
                    throw new InvalidOperationException("No font was found for the PDF report (Arial, DejaVu Sans or Liberation Sans).");
                }

                return new FontResolverInfo(isBold ? "bold" : "regular");
            }

            public byte[] GetFont(string faceName)
            {
                string file;
                // The file is read from disk on each call, and an unknown face name gives null.
                return this.files.TryGetValue(faceName, out file) ? File.ReadAllBytes(file) : null;
            }

            private static string Find(IEnumerable<string> folders, string fileName)
            {
                // Searches each folder recursively and returns the first match. A folder that
                // denies access is skipped, but other I/O errors propagate.
                foreach (var folder in folders.Where(f => !string.IsNullOrEmpty(f) && Directory.Exists(f)))
                {
                    try
                    {
                        var found = Directory.EnumerateFiles(folder, fileName, SearchOption.AllDirectories).FirstOrDefault();
                        if (found != null)
                        {
                            return found;
                        }
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                }

                return null;
            }
        }

        #endregion Nested types
    }
}
