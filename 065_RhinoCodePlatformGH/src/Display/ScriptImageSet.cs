using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Serialization;

namespace RhinoCodePlatform.GH.Display
{
    /// <summary>
    /// Provides an immutable image set of bitmaps that are meant to represent code script.
    /// </summary>
    public class ScriptImageSet : ImageSet
    {
        /// <summary>
        /// Never null when created through the data constructor, because that constructor starts it
        /// as RenderedSet.Empty.
        /// </summary>
        public RenderedSet Rendered { get; protected set; }

        /// <summary>
        /// Constructor for legacy data de-serialization. Do not use.
        /// </summary>
        [DataConstructor]
        protected ScriptImageSet()
        {
            // Starting with the shared empty set lets Write call Rendered.HasImage before anything
            // is read.
            Rendered = RenderedSet.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptImageSet"><c>ScriptImageSet</c></see> class.
        /// </summary>
        /// <param name="imageSet">Image set that provides the images.</param>
        public ScriptImageSet(ImageSet imageSet, RenderedSet renderedSet)
            : base(imageSet)
        {
            // The caller must pass a non-null set, because Write reads Rendered.HasImage without a
            // null check.
            Rendered = renderedSet;
        }

        /// <summary>
        /// Shared empty instance built through the data constructor, so Rendered is
        /// RenderedSet.Empty.
        /// </summary>
        public static ScriptImageSet Empty { get; } = new ScriptImageSet();

        /// <inheritdoc />
        public override void Read(IReader reader)
        {
            base.Read(reader);

            // When the key is missing, the current Rendered value stays as it is.
            if (reader.TryRead<RenderedSet>("rendered", out var set)) 
                Rendered = set;
        }

        /// <inheritdoc />
        public override void Write(IWriter writer)
        {
            base.Write(writer);

            // A rendered set with no image is not written, so it reads back as the empty set.
            if (Rendered.HasImage)
                writer.Write("rendered", Rendered);
        }
    }
}
