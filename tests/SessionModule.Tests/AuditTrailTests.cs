/*
 * Checks that a comment audit entry for an executed session carries a signed, gzip-compressed
 * serialized copy of that session, and that the session history export embeds the same bytes. The
 * test makes the entry with SessionTracker.CreateCommentEntry, verifies the signature, then
 * decompresses and deserializes the copy. Finally it feeds the entry's DataDump into
 * SessionHistoryXmlDocument and parses the XML that results.
 */
namespace Brimerel.MIP.UI.SessionModule.Tests
{
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Xml.Linq;
    using Brimerel.MIP.Platform.Common;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Platform.Domain.Security;
    using Xunit;

    /// <summary>
    /// The audit trail behind opening an executed session and exporting its history: signed copies of the session.
    /// </summary>
    public class AuditTrailTests
    {
        [Fact]
        public void ACommentEntryCarriesASignedCopyOfTheSessionAndTheHistoryExportHoldsIt()
        {
            var session = new Session { Id = Guid.NewGuid(), Name = "Run.skax", State = SessionState.Executed };
            // With one audit trail already on the session, the test can tell that the copy is
            // taken without audit trails while the session keeps its own.
            session.AddAuditTrailSession(new AuditTrailSession { Comment = "saved" });

            var entry = SessionTracker.CreateCommentEntry(session, new User { Name = "ann", Sid = "S-1" }, "opened");

            Assert.Equal(new object[] { AuditTrailActionType.Comment, "ann", "opened", "S-1" }, new object[] { entry.Action, entry.UserName, entry.Comment, entry.DataDump.UserSid });
            // The signature is checked against the compressed bytes, so they must not change after
            // signing.
            Assert.True(CryptoProvider.Verify(entry.DataDump.CompressedXml, entry.DataDump.UserSignature, entry.DataDump.PublicKey));
            Session copy;
            using (var zip = new GZipStream(new MemoryStream(entry.DataDump.CompressedXml), CompressionMode.Decompress))
            {
                copy = SessionSerializer.Deserialize(zip);
            }

            // The copy keeps the session's identity and state but holds no audit trails, while the
            // session still has its one.
            Assert.Equal(new object[] { session.Id, SessionState.Executed, 0 }, new object[] { copy.Id, copy.State, copy.AuditTrails.Count });
            Assert.Single(session.AuditTrails);

            var history = new SessionHistoryXmlDocument(session, DateTime.UtcNow);
            // Open, add and Close run in this order, and XmlString is read only after Close.
            history.Open();
            history.AddAuditTrailElement(entry.DataDump);
            history.Close();
            var trail = XElement.Parse(history.XmlString).Elements("AuditTrail").Single();
            // The export stores CompressedXml as base64 text, which must decode to exactly the
            // signed bytes.
            Assert.Equal(entry.DataDump.CompressedXml, Convert.FromBase64String(trail.Element("CompressedXml").Value));
        }
    }
}
