namespace Brimerel.MIP.UI.App.WpfUI.Common.ViewModels
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Windows.Input;
    using System.Xml;
    using System.Xml.Serialization;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
    using Microsoft.Win32;

    /// <summary>
    /// A dialog showing the details of an audit-trail record, which can be exported as text.
    /// </summary>
    /// <typeparam name="T">The record type.</typeparam>
    public abstract class AuditTrailDetailsDialogViewModelBase<T> : ChildWindowViewModelBase<T>
    {
        /// <summary>Creates the dialog of a record.</summary>
        protected AuditTrailDetailsDialogViewModelBase(T record, bool canExport)
            : base(null, Guid.NewGuid())
        {
            this.AcceptCallBackParameter = record;
            this.CanExport = canExport;
            this.ExportCommand = new RelayCommand(o => this.Export(), o => this.CanExport);
        }

        /// <summary>Gets whether the user may export the record.</summary>
        public bool CanExport { get; private set; }

        /// <summary>Gets the command that saves the details to a file and opens it.</summary>
        public ICommand ExportCommand { get; private set; }

        /// <summary>Gets the details text.</summary>
        public string Details
        {
            get { return this.GetDetails(); }
        }

        /// <summary>Writes a text to a file and opens the file.</summary>
        public static void WriteAndOpenTextFile(string path, object content)
        {
            File.WriteAllText(path, Convert.ToString(content));
            Process.Start(path);
        }

        /// <summary>Gets the details text of the record.</summary>
        protected abstract string GetDetails();

        private void Export()
        {
            var dialog = new SaveFileDialog { DefaultExt = "xml", Filter = "XML documents |*.xml" };
            if (dialog.ShowDialog() == true)
            {
                WriteAndOpenTextFile(dialog.FileName, this.GetDetails());
            }
        }
    }

    /// <summary>
    /// The details of one audit-trail record of a session.
    /// </summary>
    public class SessionDetailsDialogViewModel : AuditTrailDetailsDialogViewModelBase<AuditTrailSession>
    {
        /// <summary>Creates the dialog of a record.</summary>
        public SessionDetailsDialogViewModel(AuditTrailSession record, bool canExport)
            : base(record, canExport)
        {
        }

        /// <summary>Gets the record as XML: its date, user, action and comment and its data dump.</summary>
        protected override string GetDetails()
        {
            if (this.AcceptCallBackParameter == null)
            {
                return string.Empty;
            }

            using (var text = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) }))
                {
                    new XmlSerializer(typeof(AuditTrailSession)).Serialize(writer, this.AcceptCallBackParameter);
                }

                return Encoding.UTF8.GetString(text.ToArray());
            }
        }
    }
}
