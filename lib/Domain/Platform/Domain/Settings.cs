using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using System.Reflection;
using System.Threading.Tasks;

namespace Brimerel.MIP.Platform.Domain
{
    /// <summary>
    /// The settings of the application.
    /// </summary>
    [Serializable]
    public class ApplicationSettings
    {
        /// <summary>Gets or sets whether saving asks for a comment.</summary>
        public bool CommentRequired { get; set; }

        /// <summary>Gets or sets the SMTP server that sends reports.</summary>
        public string EmailServer { get; set; }

        /// <summary>Gets or sets the sender address of reports.</summary>
        public string EmailAddress { get; set; }

        /// <summary>Gets or sets the laboratory name.</summary>
        public string LaboratoryName { get; set; }

        /// <summary>Gets or sets the laboratory address.</summary>
        public string LaboratoryAddress { get; set; }

        /// <summary>Gets or sets the laboratory email.</summary>
        public string LaboratoryEmail { get; set; }

        /// <summary>Gets or sets the laboratory phone number.</summary>
        public string LaboratoryPhoneNumber { get; set; }

        /// <summary>Gets or sets whether optical response compensation is applied.</summary>
        public bool OpticalResponseCompensation { get; set; }

        /// <summary>Gets or sets the decimals of absorbance data.</summary>
        public int PhotometricDataNumberFormat { get; set; }

        /// <summary>Gets or sets the decimals of alpha data.</summary>
        public int AlphaScreenDataNumberFormat { get; set; }

        /// <summary>Gets or sets the decimals of fluorescence data.</summary>
        public int FluorometricDataNumberFormat { get; set; }

        /// <summary>Gets or sets the decimals of luminescence data.</summary>
        public int LuminescenceDataNumberFormat { get; set; }

        /// <summary>Gets or sets the decimals of time-resolved fluorescence data.</summary>
        public int TrfDataNumberFormat { get; set; }

        /// <summary>Gets or sets the decimals of calculated data.</summary>
        public int CalculatedDataNumberFormat { get; set; }

        /// <summary>Gets or sets the format of calculated data.</summary>
        public string CalculatedDataNumberFormatType { get; set; }
    }

    /// <summary>
    /// Sends mail through an SMTP server.
    /// </summary>
    public static class MailExtensions
    {
        /// <summary>Sends a mail with an attachment through the server; returns whether it was sent.</summary>
        public static async Task<bool> SendMailAsync(this string server, string to, string from, string subject, string body, string attachmentPath)
        {
            try
            {
                using (var client = new SmtpClient(server))
                using (var message = new MailMessage(from, to, subject, body))
                {
                    if (!string.IsNullOrEmpty(attachmentPath) && File.Exists(attachmentPath))
                    {
                        message.Attachments.Add(new Attachment(attachmentPath));
                    }

                    await client.SendMailAsync(message);
                    return true;
                }
            }
            catch (Exception e) when (e is SmtpException || e is FormatException || e is ArgumentException || e is InvalidOperationException)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// A pathlength correction factor.
    /// </summary>
    [Serializable]
    public class KFactor
    {
        /// <summary>Gets or sets the identifier.</summary>
        public Guid Id { get; set; }

        /// <summary>Gets or sets the name.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the description.</summary>
        public string Description { get; set; }

        /// <summary>Gets or sets the value.</summary>
        public double Value { get; set; }
    }

    /// <summary>
    /// The kind of a saved curve.
    /// </summary>
    public enum CurveType
    {
        /// <summary>A standard curve.</summary>
        StandardFlash,
    }

    /// <summary>
    /// A point of a saved curve.
    /// </summary>
    [Serializable]
    public class CurvePoint
    {
        /// <summary>Gets or sets the identifier.</summary>
        public Guid Id { get; set; }

        /// <summary>Gets or sets the name (the standard).</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the unit of X.</summary>
        public string XUnit { get; set; }

        /// <summary>Gets or sets the concentration.</summary>
        public decimal XValue { get; set; }

        /// <summary>Gets or sets the response.</summary>
        public decimal YValue { get; set; }
    }

    /// <summary>
    /// A saved standard curve.
    /// </summary>
    [Serializable]
    public class Curve
    {
        /// <summary>Initializes a new instance of the <see cref="Curve"/> class.</summary>
        public Curve()
        {
            this.CurvePoints = new List<CurvePoint>();
        }

        /// <summary>Gets or sets the identifier.</summary>
        public Guid Id { get; set; }

        /// <summary>Gets or sets the name.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the description.</summary>
        public string Description { get; set; }

        /// <summary>Gets or sets when it was saved (UTC).</summary>
        public DateTime CreationDate { get; set; }

        /// <summary>Gets or sets the kind.</summary>
        public CurveType CurveType { get; set; }

        /// <summary>Gets or sets the instrument type it was measured with.</summary>
        public Guid InstrumentTypeId { get; set; }

        /// <summary>Gets or sets the measurement technology (<see cref="MeasurementSuperTechnologyType"/>).</summary>
        public int MeasurementTechnologyType { get; set; }

        /// <summary>Gets or sets the points.</summary>
        public List<CurvePoint> CurvePoints { get; set; }
    }

    /// <summary>
    /// Name and version of the running application, read from its entry assembly.
    /// </summary>
    public static class PlatformVariables
    {
        private static Assembly Application
        {
            get { return Assembly.GetEntryAssembly() ?? typeof(PlatformVariables).Assembly; }
        }

        /// <summary>Gets the product name of the application.</summary>
        public static string ApplicationNameMediumLong
        {
            get
            {
                var product = Application.GetCustomAttribute<AssemblyProductAttribute>();
                return product != null ? product.Product : Application.GetName().Name;
            }
        }

        /// <summary>Gets the full version of the application.</summary>
        public static string ApplicationVersionLong
        {
            get { return Application.GetName().Version.ToString(); }
        }
    }
}
