/*
 * Provides the shared loading path for the XML toolbar files. A base class keeps a per-run message
 * log. A generic serializer loads XML from a path or a stream, hands the document to a subclass's
 * TryDeserialize, and turns any exception into a log line plus a blank TFile. Subclasses call
 * ResolveFileAttributes to copy the RhinoUI header values onto the file, and
 * DeserializeWithInstructions to send each attribute and child element to a handler by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Rhino.Toolbars.IO.Legacy
{
    internal abstract class RhinoXmlFileSerializer
    {

        public string FilePath { get; protected set; } = string.Empty;

        /// <summary>
        /// Cleared at the start of each path or stream TryDeserialize call, so it holds only that
        /// run's messages.
        /// </summary>
        public List<string> Logs { get; } = new List<string>();

        protected void Log(string message) => Logs.Add(message);

        /// <summary>
        /// The prefix is the runtime subclass name, and attributes reach this method too because
        /// XmlAttribute is an XmlNode.
        /// </summary>
        protected void LogUnknown(XmlNode xmlNode) => Log(GetType().Name + " : Element " + xmlNode.Name + " is Unknown");
    }

    internal abstract class LegacyRhinoXmlFileSerializer<TFile> : RhinoXmlFileSerializer where TFile : LegacyRhinoXmlFile,
            new()
    {

        public abstract bool TryDeserialize(XmlDocument doc, out TFile file);

        public abstract bool TrySerialize(TFile file, out XmlDocument doc);

        public bool TryDeserialize(string filePath, out TFile file)
        {
            Logs.Clear();
            this.FilePath = filePath;
            try {
                // Comments are dropped and DTDs are ignored rather than processed, so a document
                // with a DOCTYPE still loads.
                var settings = new XmlReaderSettings {IgnoreComments = true, DtdProcessing = DtdProcessing.Ignore};

                var doc = new XmlDocument();
                using (var reader = XmlReader.Create(filePath, settings))
                    doc.Load(reader);

                // Exceptions thrown by the subclass's parsing land in the same catch, so a thrown
                // failure yields false and a new TFile.
                return TryDeserialize(doc, out file);
            } catch (Exception e) {
                Log(e.Message);
            }

            file = new TFile();
            return false;
        }

        /// <summary>
        /// Unlike the path overload, this leaves FilePath unchanged, and the reader does not close
        /// the caller's stream.
        /// </summary>
        public bool TryDeserialize(Stream stream, out TFile file)
        {
            Logs.Clear();
            try {
                var settings = new XmlReaderSettings {IgnoreComments = true, DtdProcessing = DtdProcessing.Ignore};

                var doc = new XmlDocument();
                using (var reader = XmlReader.Create(stream, settings))
                    doc.Load(reader);

                return TryDeserialize(doc, out file);
            } catch (Exception e) {
                Log(e.Message);
            }

            file = new TFile();
            return false;
        }

        /// <summary>
        /// Fails if there is no RhinoUI root element. All header values are read before any are
        /// assigned, so an exception during reading leaves the file unchanged.
        /// </summary>
        protected bool ResolveFileAttributes(XmlDocument doc, TFile file)
        {
            if (doc == null || file == null) return false;
            try
            {
                var root = doc.SelectSingleNode("RhinoUI");
                if (root == null) return false;
                // A missing name element falls back to LegacyLocaleText.Default, and None is
                // passed as the platform fallback.
                var name = root.SelectSingleNode("name")?.GetLocaleText() ?? LegacyLocaleText.Default;
                var version = root.GetVersion();
                var platform =
                    root.GetEnum<LegacyXmlFilePlatform>("created_on_platform",
                                                              LegacyXmlFilePlatform.None);
                var rhinoVersion = root.GetVersion("created_on_rhino_version");

                file.Name = name;
                file.Version = version;
                file.PlatformCreatedOn = platform;
                file.CreatedOnRhinoVersion = rhinoVersion;

                file.OriginalPath = FilePath;
                return true;
            }
            catch (Exception e)
            {
                Log(e.Message);
            }

            return false;
        }

        /// <summary>
        /// Handles attributes first and then child elements, each in the order InOrder derives from
        /// the given names. A null dictionary skips that kind, and a name with no handler is logged
        /// as unknown instead of stopping the run.
        /// </summary>
        protected void DeserializeWithInstructions(XmlNode node,
                                                   Dictionary<string, Action<XmlAttribute>> attribs = null,
                                                   Dictionary<string, Action<XmlNode>> properties = null,
                                                   params string[] ordered)
        {
            if (attribs != null)
            {
                var orderedAttribs = node.Attribs().InOrder(ordered);
                foreach (var xmlAttribute in orderedAttribs)
                    if (attribs.TryGetValue(xmlAttribute.Name, out var perform)) perform(xmlAttribute);
                    else LogUnknown(xmlAttribute);
            }

            if (properties != null)
            {
                var orderedNodes = node.Nodes().InOrder(ordered);
                foreach (var xmlNode in orderedNodes)
                    if (properties.TryGetValue(xmlNode.Name, out var perform)) perform(xmlNode);
                    else LogUnknown(xmlNode);
            }
        }
    }
}
