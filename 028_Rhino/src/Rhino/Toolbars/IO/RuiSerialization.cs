/*
 * Writes a RuiFile to XML and reads RuiFile or WorkspaceData objects back, using XmlSerializer for
 * both directions. Each path overload opens a FileStream and hands it to the matching stream
 * overload. The path overloads turn exceptions into a false result, and on the read side a null
 * out value. A read succeeds only when the serializer yields an object of the requested type.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Rhino.Toolbars.IO.Structures;

namespace Rhino.Toolbars.IO
{
    class RuiSerialization
    {
        public static bool TrySerialize(string filePath, RuiFile ruiFile)
        {
            try
            {
                // The file is opened with OpenOrCreate and cut to the length written once the write
                // succeeds, so a serializer that fails before writing leaves an existing file as it
                // was. Any exception from opening or writing is caught, and the method returns false.
                using var stream = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Write);
                if (!TrySerialize(stream, ruiFile)) return false;
                stream.SetLength(stream.Position);
                return true;
            }
            catch
            {
                return false;
            }
        }
    
        /// <summary>
        /// The XmlWriter is disposed when the try block returns, which flushes its output. It
        /// leaves the stream open, because XmlWriterSettings.CloseOutput defaults to false, so the
        /// path overload can still read Position and call SetLength afterwards. Serializer failures
        /// come back as false instead of an exception.
        /// </summary>
        public static bool TrySerialize(Stream stream, RuiFile ruiFile)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(RuiFile));
                using var writer = XmlWriter.Create(stream);

                serializer.Serialize(writer, ruiFile);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A null or empty path fails at once without touching the file system. A missing or
        /// unreadable file is caught and also gives false with a null result.
        /// </summary>
        public static bool TryDeserialize(string filePath, out RuiFile? ruiFile)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                ruiFile = null;
                return false;
            }

            try
            {
                using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                return TryDeserialize(stream, out ruiFile);
            }
            catch
            {
                ruiFile = null;
                return false;
            }
        }

        /// <summary>
        /// Nothing is caught here, so malformed XML throws to the caller, and only the path
        /// overload turns that into false. The as cast leaves the result null when the object read
        /// is not a RuiFile.
        /// </summary>
        public static bool TryDeserialize(Stream stream, out RuiFile? ruiFile)
        {
            ruiFile = null;

            using var reader = XmlReader.Create(stream);
            XmlDocument document = new XmlDocument();
            document.ReadNode(reader);

            XmlSerializer serializer = new XmlSerializer(typeof(RuiFile));
            ruiFile = serializer.Deserialize(reader) as RuiFile;

            return ruiFile != null;
        }

        public static bool TryDeserialize(string filePath, out WorkspaceData? workspaceFile)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                workspaceFile = null;
                return false;
            }

            try
            {
                using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                return TryDeserialize(stream, out workspaceFile);
            }
            catch
            {
                workspaceFile = null;
                return false;
            }
        }

        /// <summary>
        /// The as cast gives null when the XML does not yield a WorkspaceData, and that becomes a
        /// false result. Read errors are not caught here.
        /// </summary>
        public static bool TryDeserialize(Stream stream, out WorkspaceData? workspaceFile)
        {
            workspaceFile = null;

            using var reader = XmlReader.Create(stream);
            XmlSerializer serializer = new XmlSerializer(typeof(WorkspaceData));
            workspaceFile = serializer.Deserialize(reader) as WorkspaceData;

            return workspaceFile != null;
        }
    }
}
