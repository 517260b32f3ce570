using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.Platform.Domain
{
    /// <summary>
    /// Reading a session file and the session data kept beside the model.
    /// </summary>
    public static class SessionExtensionMethods
    {
        /// <summary>
        /// Reads a session file (.skax); returns null when the file is missing or is not a session.
        /// </summary>
        /// <param name="path">The file.</param>
        /// <param name="readAuditTrails">Whether the audit trail is kept.</param>
        /// <param name="readSignatures">Whether the signatures are kept.</param>
        /// <param name="readExecutionLogs">Whether the run log is kept.</param>
        /// <param name="checkWriteAccess">Whether the file is checked for write access (see <see cref="GetReadOnlyFlag"/>).</param>
        public static Session GetSession(string path, bool readAuditTrails, bool readSignatures, bool readExecutionLogs, bool checkWriteAccess)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }

            Session session;
            try
            {
                using (var stream = File.OpenRead(path))
                {
                    session = SessionSerializer.Deserialize(stream);
                }
            }
            catch (InvalidOperationException)
            {
                return null;
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }

            if (!readAuditTrails)
            {
                session.AuditTrails.Clear();
            }

            if (!readSignatures)
            {
                session.Signatures.Clear();
            }

            if (!readExecutionLogs)
            {
                session.ExecutionLogs.Clear();
            }

            session.State |= SessionState.Loaded;
            session.LoadedPath = path;
            session.ReadOnly = checkWriteAccess && !CanWrite(path);
            return session;
        }

        /// <summary>Returns the path the session was read from or last saved to; null for no session (one that could not be read).</summary>
        public static string GetLoadedPath(this Session session)
        {
            return session != null ? session.LoadedPath : null;
        }

        /// <summary>Sets the path the session is saved to; the session is read-only when that file can't be written.</summary>
        public static void SetLoadedPath(this Session session, string path)
        {
            session.LoadedPath = path;
            session.ReadOnly = path != null && File.Exists(path) && !CanWrite(path);
        }

        /// <summary>Returns whether the file of the session cannot be written.</summary>
        public static bool GetReadOnlyFlag(this Session session)
        {
            return session.ReadOnly;
        }

        /// <summary>Returns the protocol step with the given id, or null.</summary>
        public static ProtocolStep GetProtocolStep(this Session session, Guid id)
        {
            return session.Protocol.GetProtocolStep(id);
        }

        /// <summary>Returns whether the run log holds a warning or an error.</summary>
        public static bool GetExecutionErrorOrWarningFlag(this Session session)
        {
            return session.ExecutionLogs.Any(l => l.Severity >= Severity.Warning);
        }

        /// <summary>Returns how many measurement points fit across a well for the measurement step, or 0 for another step.</summary>
        public static int GetWellDiameterPointCount(this Session session, Guid stepId)
        {
            var step = session.GetProtocolStep(stepId);
            var template = session.PlateLayout.DefaultPlateTemplate;
            return step != null && step.IsMeasurementStep() && template != null ? template.WellDiameterPointCount : 0;
        }

        /// <summary>Returns whether the session has audit trail entries.</summary>
        public static bool HasAuditTrails(this Session session)
        {
            return session.AuditTrails.Count > 0;
        }

        /// <summary>Adds an audit trail entry.</summary>
        public static void AddAuditTrailSession(this Session session, AuditTrailSession entry)
        {
            session.AuditTrails.Add(entry);
        }

        /// <summary>Returns the audit trail, oldest first.</summary>
        public static IEnumerable<AuditTrailSession> GetAuditTrailSessions(this Session session)
        {
            return session.AuditTrails.OrderBy(a => a.Date).ToList();
        }

        /// <summary>Adds a signature and records its state flag.</summary>
        public static void AddSignature(this Session session, SessionSignature signature)
        {
            session.Signatures.Add(signature);
            session.State |= signature.AfterRunSigned ? SessionState.ExecutedSignature : SessionState.LoadedSignature;
        }

        /// <summary>Returns the signatures, oldest first.</summary>
        public static IEnumerable<SessionSignature> GetSignatures(this Session session)
        {
            return session.Signatures.OrderBy(s => s.Date).ToList();
        }

        /// <summary>Returns the view settings kept with the session, or new settings when there are none.</summary>
        public static SessionXmlData GetXmlData(this Session session)
        {
            if (string.IsNullOrEmpty(session.XmlData))
            {
                return new SessionXmlData();
            }

            using (var reader = XmlReader.Create(new StringReader(session.XmlData)))
            {
                return (SessionXmlData)new DataContractSerializer(typeof(SessionXmlData)).ReadObject(reader);
            }
        }

        /// <summary>Keeps the view settings with the session.</summary>
        public static void SetXmlData(this Session session, SessionXmlData data)
        {
            var text = new StringBuilder();
            using (var writer = XmlWriter.Create(text))
            {
                new DataContractSerializer(typeof(SessionXmlData)).WriteObject(writer, data);
            }

            session.XmlData = text.ToString();
        }

        private static bool CanWrite(string path)
        {
            if ((File.GetAttributes(path) & FileAttributes.ReadOnly) != 0)
            {
                return false;
            }

            try
            {
                using (File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    return true;
                }
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
