/*
 * Pairs a language spec with editor options and serializes them under "language" and
 * "editorOptions". The &, | and ^ operators combine the editor options of two instances and keep
 * the left spec. They throw when the languages fail their check, and a null operand makes the
 * other one the result. Equality needs matching specs and equal editor options, while the hash
 * uses the spec alone.
 */
namespace RhinoCodeEditor.Editor {
    internal sealed class LanguageOptions : global::System.IEquatable<RhinoCodeEditor.Editor.LanguageOptions>, Rhino.Runtime.Code.Serialization.ISerializable
    {
        public bool HasEditorOptions => EditorOptions != Rhino.Runtime.Code.Editing.EditorOptions.Empty;
        public Rhino.Runtime.Code.Languages.LanguageSpec LanguageSpec { get; set; } = Rhino.Runtime.Code.Languages.LanguageSpec.Any;
        public Rhino.Runtime.Code.Editing.EditorOptions EditorOptions { get; set; } = Rhino.Runtime.Code.Editing.EditorOptions.Empty;
        public LanguageOptions() {}

        public LanguageOptions(Rhino.Runtime.Code.Languages.LanguageSpec langSpec)
        {
            LanguageSpec = langSpec;
        }

        public LanguageOptions(Rhino.Runtime.Code.Languages.LanguageSpec langSpec, Rhino.Runtime.Code.Editing.EditorOptions options) : this(langSpec)
        {
            EditorOptions = options;
        }

        public static bool operator !=(RhinoCodeEditor.Editor.LanguageOptions left, RhinoCodeEditor.Editor.LanguageOptions right) => !(left == right);

        public static bool operator ==(RhinoCodeEditor.Editor.LanguageOptions left, RhinoCodeEditor.Editor.LanguageOptions right)
        {
            if (left is null)
                return right is null;
            return left.Equals(right);
        }

        public static RhinoCodeEditor.Editor.LanguageOptions operator &(RhinoCodeEditor.Editor.LanguageOptions left, RhinoCodeEditor.Editor.LanguageOptions right)
        {
            if (left is null || right is null)
                return left ?? right;

            // & tests the specs with != after casting to RegistryVersionedSpec, while | and ^ use
            // RegistrySpec.Matches.
            if ((Rhino.Runtime.Code.Registry.RegistryVersionedSpec)left.LanguageSpec != (Rhino.Runtime.Code.Registry.RegistryVersionedSpec)right.LanguageSpec)
                throw new global::System.Exception("Boolean operation over options of different languages is not supported");

            // The result always takes the left operand's LanguageSpec; only the editor options are
            // combined.
            return new LanguageOptions { LanguageSpec = left.LanguageSpec, EditorOptions = left.EditorOptions & right.EditorOptions };
        }

        public static RhinoCodeEditor.Editor.LanguageOptions operator |(RhinoCodeEditor.Editor.LanguageOptions left, RhinoCodeEditor.Editor.LanguageOptions right)
        {
            if (left is null || right is null)
                return left ?? right;

            if (!((Rhino.Runtime.Code.Registry.RegistrySpec)left.LanguageSpec).Matches((Rhino.Runtime.Code.Registry.RegistrySpec)right.LanguageSpec))
                throw new global::System.Exception("Boolean operation over options of different languages is not supported");

            return new LanguageOptions { LanguageSpec = left.LanguageSpec, EditorOptions = left.EditorOptions | right.EditorOptions };
        }

        public static RhinoCodeEditor.Editor.LanguageOptions operator ^(RhinoCodeEditor.Editor.LanguageOptions left, RhinoCodeEditor.Editor.LanguageOptions right)
        {
            if (left is null || right is null)
                return left ?? right;

            if (!((Rhino.Runtime.Code.Registry.RegistrySpec)left.LanguageSpec).Matches((Rhino.Runtime.Code.Registry.RegistrySpec)right.LanguageSpec))
                throw new global::System.Exception("Boolean operation over options of different languages is not supported");

            return new LanguageOptions { LanguageSpec = left.LanguageSpec, EditorOptions = left.EditorOptions ^ right.EditorOptions };
        }

        public bool Equals(RhinoCodeEditor.Editor.LanguageOptions other)
        {
            if (other is null)
                return false;
            // Both the spec match and EditorOptions equality must hold; same language but
            // different options is not equal.
            return ((Rhino.Runtime.Code.Registry.RegistrySpec)LanguageSpec).Matches((Rhino.Runtime.Code.Registry.RegistrySpec)other.LanguageSpec)
                && EditorOptions == other.EditorOptions;
        }

        public override bool Equals(object obj) => Equals(obj as RhinoCodeEditor.Editor.LanguageOptions);
        /// <summary>
        /// The hash ignores EditorOptions, so instances that differ only in editor options share a
        /// hash but are not equal.
        /// </summary>
        public override int GetHashCode() => 17 * 23 + LanguageSpec.GetHashCode();

        /// <summary>
        /// A missing key leaves the current value, so defaults Any and Empty survive a read of
        /// sparse data.
        /// </summary>
        public void Read(Rhino.Runtime.Code.Serialization.IReader reader)
        {
            if (reader.TryRead("language", out Rhino.Runtime.Code.Languages.LanguageSpec langSpec))
                LanguageSpec = langSpec;

            if (reader.TryRead("editorOptions", out Rhino.Runtime.Code.Editing.EditorOptions options))
                EditorOptions = options;
        }

        public void Write(Rhino.Runtime.Code.Serialization.IWriter writer)
        {
            // Any is not written, and on read its absence restores the default Any.
            if ((Rhino.Runtime.Code.Registry.RegistryVersionedSpec)LanguageSpec != (Rhino.Runtime.Code.Registry.RegistryVersionedSpec)Rhino.Runtime.Code.Languages.LanguageSpec.Any)
                writer.Write("language", LanguageSpec);

            if (EditorOptions != Rhino.Runtime.Code.Editing.EditorOptions.Empty)
                writer.Write("editorOptions", EditorOptions);
        }
    }
} // end of namespace RhinoCodeEditor.Editor
