using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Brimerel.MIP.Platform.Domain
{
    /// <summary>
    /// Reads and writes the session file format (.skax): the XML serialization of <see cref="Session"/>.
    /// Every concrete entity type of the domain assembly (all protocol and result step kinds) is known to the serializer.
    /// </summary>
    public static class SessionSerializer
    {
        private static readonly Lazy<XmlSerializer> Serializer = new Lazy<XmlSerializer>(Create);

        /// <summary>Writes the session as XML.</summary>
        public static void Serialize(Session session, Stream stream)
        {
            using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false), CloseOutput = false }))
            {
                Serializer.Value.Serialize(writer, session);
            }
        }

        /// <summary>Returns the session as the bytes of its file.</summary>
        public static byte[] ToBytes(Session session)
        {
            using (var stream = new MemoryStream())
            {
                Serialize(session, stream);
                return stream.ToArray();
            }
        }

        /// <summary>Returns a copy that shares nothing with the session, written and read back in the file format.</summary>
        public static Session Copy(Session session)
        {
            using (var stream = new MemoryStream(ToBytes(session)))
            {
                return Deserialize(stream);
            }
        }

        /// <summary>Reads a session written by <see cref="Serialize"/> and joins its references again.</summary>
        public static Session Deserialize(Stream stream)
        {
            var session = (Session)Serializer.Value.Deserialize(stream);
            session.PlateLayout.ShareReferences();
            foreach (var step in session.Protocol.Steps.ToList())
            {
                step.OnDeserialized(session);
            }

            foreach (var signature in session.Signatures.Where(s => s.DataDump != null))
            {
                signature.DataDump.SignedSession = signature;
            }

            return session;
        }

        private static XmlSerializer Create()
        {
            var types = typeof(Entity).Assembly.GetTypes()
                .Where(t => t.IsPublic && !t.IsAbstract && !t.ContainsGenericParameters && typeof(Entity).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
                .Where(CanSerialize)
                .ToArray();
            var overrides = new XmlAttributeOverrides();
            foreach (var type in types.GroupBy(t => t.Name).Where(g => g.Count() > 1).SelectMany(g => g))
            {
                overrides.Add(type, new XmlAttributes { XmlType = new XmlTypeAttribute(type.FullName.Replace('.', '_')) });
            }

            return new XmlSerializer(typeof(Session), overrides, types, null, null);
        }

        private static bool CanSerialize(Type type)
        {
            try
            {
                new XmlReflectionImporter().ImportTypeMapping(type);
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }
    }
}
