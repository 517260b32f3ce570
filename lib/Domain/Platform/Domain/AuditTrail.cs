using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain.Security;

namespace Brimerel.MIP.Platform.Domain
{
    /// <summary>
    /// The kind of a signature.
    /// </summary>
    public enum SignatureType
    {
        /// <summary>A signature of the whole session.</summary>
        Session,
    }

    /// <summary>
    /// The signed copy of a session kept with an audit trail entry.
    /// </summary>
    [Serializable]
    public class AuditTrailDataDump
    {
        /// <summary>Gets or sets the session as GZip-compressed XML.</summary>
        public byte[] CompressedXml { get; set; }

        /// <summary>Gets or sets the security identifier of the user.</summary>
        public string UserSid { get; set; }

        /// <summary>Gets or sets the signature of <see cref="CompressedXml"/>.</summary>
        public byte[] UserSignature { get; set; }

        /// <summary>Gets or sets the public key that checks <see cref="UserSignature"/>.</summary>
        public string PublicKey { get; set; }
    }

    /// <summary>
    /// An entry of the audit trail of a session.
    /// </summary>
    [Serializable]
    public class AuditTrailSession
    {
        /// <summary>Gets or sets the identifier.</summary>
        public Guid Id { get; set; }

        /// <summary>Gets or sets when the entry was made (UTC).</summary>
        public DateTime Date { get; set; }

        /// <summary>Gets or sets the user name.</summary>
        public string UserName { get; set; }

        /// <summary>Gets or sets the recorded action.</summary>
        public AuditTrailActionType Action { get; set; }

        /// <summary>Gets or sets the comment.</summary>
        public string Comment { get; set; }

        /// <summary>Gets or sets the signed copy of the session.</summary>
        public AuditTrailDataDump DataDump { get; set; }
    }

    /// <summary>
    /// The signed copy of a session kept with a signature.
    /// </summary>
    [Serializable]
    public class SessionSignatureDataDump : AuditTrailDataDump
    {
        /// <summary>Gets or sets the signature this copy belongs to.</summary>
        [System.Xml.Serialization.XmlIgnore]
        public SessionSignature SignedSession { get; set; }
    }

    /// <summary>
    /// An electronic signature of a session.
    /// </summary>
    [Serializable]
    public class SessionSignature
    {
        /// <summary>Gets or sets the identifier.</summary>
        public Guid Id { get; set; }

        /// <summary>Gets or sets the kind.</summary>
        public SignatureType Type { get; set; }

        /// <summary>Gets or sets when it was signed (UTC).</summary>
        public DateTime Date { get; set; }

        /// <summary>Gets or sets the user identifier.</summary>
        public Guid UserId { get; set; }

        /// <summary>Gets or sets the user domain.</summary>
        public string UserDomainName { get; set; }

        /// <summary>Gets or sets the user security identifier.</summary>
        public string UserSid { get; set; }

        /// <summary>Gets or sets the printed name.</summary>
        public string PrintName { get; set; }

        /// <summary>Gets or sets on whose behalf it was signed, or null.</summary>
        public string BehalfOf { get; set; }

        /// <summary>Gets or sets the comment.</summary>
        public string Comment { get; set; }

        /// <summary>Gets or sets whether it was signed after the run.</summary>
        public bool AfterRunSigned { get; set; }

        /// <summary>Gets or sets the public key of the signee.</summary>
        public string SigneePublicKey { get; set; }

        /// <summary>Gets or sets the identifier of the machine.</summary>
        public string MachineSid { get; set; }

        /// <summary>Gets or sets the public key of the machine.</summary>
        public string MachinePublicKey { get; set; }

        /// <summary>Gets or sets whether the signature was checked.</summary>
        public bool Verified { get; set; }

        /// <summary>Gets or sets the signed copy of the session.</summary>
        public SessionSignatureDataDump DataDump { get; set; }
    }

    /// <summary>
    /// Makes audit trail entries: a signed, compressed copy of the session with the user and comment.
    /// </summary>
    public class SessionTracker
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SessionTracker"/> class and makes its entry.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="action">The recorded action; null records a comment.</param>
        /// <param name="session">The session.</param>
        /// <param name="comment">The comment.</param>
        /// <param name="includeSession">Whether the entry carries a signed copy of the session.</param>
        public SessionTracker(User user, AuditTrailActionType? action, Session session, string comment, bool includeSession)
        {
            var dump = new AuditTrailDataDump { UserSid = user != null ? user.Sid : null, PublicKey = CryptoProvider.GetPublicMachineKey() };
            if (includeSession)
            {
                dump.CompressedXml = Compress(session);
                dump.UserSignature = CryptoProvider.Sign(dump.CompressedXml);
            }

            this.AuditTrail = new AuditTrailSession
            {
                Id = Guid.NewGuid(),
                Date = DateTime.UtcNow,
                UserName = user != null ? user.Name : null,
                Action = action ?? AuditTrailActionType.Comment,
                Comment = comment,
                DataDump = dump
            };
        }

        /// <summary>Gets the entry.</summary>
        public AuditTrailSession AuditTrail { get; private set; }

        /// <summary>Makes a comment entry with a signed copy of the session.</summary>
        public static AuditTrailSession CreateCommentEntry(Session session, User user, string comment)
        {
            return new SessionTracker(user, AuditTrailActionType.Comment, session, comment, true).AuditTrail;
        }

        private static byte[] Compress(Session session)
        {
            var trails = session.AuditTrails;
            var signatures = session.Signatures;
            session.AuditTrails = new System.Collections.Generic.List<AuditTrailSession>();
            session.Signatures = new System.Collections.Generic.List<SessionSignature>();
            try
            {
                using (var output = new MemoryStream())
                {
                    using (var zip = new GZipStream(output, CompressionMode.Compress))
                    {
                        SessionSerializer.Serialize(session, zip);
                    }

                    return output.ToArray();
                }
            }
            finally
            {
                session.AuditTrails = trails;
                session.Signatures = signatures;
            }
        }
    }

    /// <summary>
    /// Writes the audit trail of a session as an XML document: one element per entry with its signed, compressed copy.
    /// </summary>
    public class SessionHistoryXmlDocument
    {
        private readonly Session session;
        private readonly DateTime created;
        private readonly MemoryStream text = new MemoryStream();
        private XmlWriter writer;

        /// <summary>Initializes a new instance of the <see cref="SessionHistoryXmlDocument"/> class.</summary>
        public SessionHistoryXmlDocument(Session session, DateTime created)
        {
            this.session = session;
            this.created = created;
        }

        /// <summary>Gets the document, once closed.</summary>
        public string XmlString { get; private set; }

        /// <summary>Starts the document.</summary>
        public void Open()
        {
            this.text.SetLength(0);
            this.writer = XmlWriter.Create(this.text, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) });
            this.writer.WriteStartElement("SessionHistory");
            this.writer.WriteAttributeString("SessionId", this.session.Id.ToString());
            this.writer.WriteAttributeString("Name", this.session.Name ?? string.Empty);
            this.writer.WriteAttributeString("Created", XmlConvert.ToString(this.created, XmlDateTimeSerializationMode.Utc));
        }

        /// <summary>Adds an entry.</summary>
        public void AddAuditTrailElement(AuditTrailDataDump dump)
        {
            this.writer.WriteStartElement("AuditTrail");
            this.writer.WriteAttributeString("UserSid", dump.UserSid ?? string.Empty);
            this.writer.WriteElementString("PublicKey", dump.PublicKey ?? string.Empty);
            this.writer.WriteElementString("UserSignature", dump.UserSignature != null ? Convert.ToBase64String(dump.UserSignature) : string.Empty);
            this.writer.WriteElementString("CompressedXml", dump.CompressedXml != null ? Convert.ToBase64String(dump.CompressedXml) : string.Empty);
            this.writer.WriteEndElement();
        }

        /// <summary>Ends the document and makes <see cref="XmlString"/>.</summary>
        public void Close()
        {
            this.writer.WriteEndElement();
            this.writer.Dispose();
            this.XmlString = Encoding.UTF8.GetString(this.text.ToArray());
        }
    }

    /// <summary>
    /// The exported audit trail of a session.
    /// </summary>
    public class SessionHistory
    {
        /// <summary>Initializes a new instance of the <see cref="SessionHistory"/> class.</summary>
        public SessionHistory(Guid sessionId, string xmlHistory)
        {
            this.SessionId = sessionId;
            this.XmlHistory = xmlHistory;
        }

        /// <summary>Gets the session.</summary>
        public Guid SessionId { get; private set; }

        /// <summary>Gets the audit trail document.</summary>
        public string XmlHistory { get; private set; }
    }
}
