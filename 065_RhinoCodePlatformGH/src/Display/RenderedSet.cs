/*
 * Adds raw icon bytes to a light and dark bitmap pair. The bytes are stored as a base64 string
 * under "icoData", next to the base bitmap data.
 */
using System;
using System.IO;

using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Serialization;

namespace RhinoCodePlatform.GH.Display
{
    public sealed class RenderedSet : BitmapSet
    {
        public byte[] ICOData { get; private set; } = Array.Empty<byte>();

        [DataConstructor]
        private RenderedSet() { }

        public RenderedSet(Bitmap light, Bitmap dark)
            : base(light, dark)
        {
        }

        public RenderedSet(Bitmap light, Bitmap dark, Stream icoStream)
            : base(light, dark)
        {
            // Takes the stream from its current position to its end.
            using var ms = new MemoryStream();
            icoStream.CopyTo(ms);
            ICOData = ms.ToArray();
        }

        public static RenderedSet Empty { get; } = new RenderedSet();

        public override void Read(IReader reader)
        {
            base.Read(reader);

            if (reader.TryReadString("icoData", out string data)) 
                ICOData = Convert.FromBase64String(data);
        }

        public override void Write(IWriter writer)
        {
            base.Write(writer);

            // An empty array writes no key, so Read keeps the empty default.
            if (ICOData.Length > 0)
                writer.WriteString("icoData", Convert.ToBase64String(ICOData));
        }
    }
}
