/*
 * Wraps one LayoutOptions value as serializable options that compare and combine by value.
 * Equality, hashing and the &, | and ^ operators all delegate to EditorLayout. Read and Write
 * persist it under "editorLayout", and Write skips it when it equals LayoutOptions.Empty.
 */
using Rhino.Runtime.Code.Editor.Models;

namespace RhinoCodeEditor.Editor {
    internal sealed class EmbeddedOptions : global::System.IEquatable<RhinoCodeEditor.Editor.EmbeddedOptions>, Rhino.Runtime.Code.Serialization.ISerializable
    {
        public bool HasEditorLayout => EditorLayout != LayoutOptions.Empty;
        public LayoutOptions EditorLayout { get; set; } = LayoutOptions.Empty;
        public EmbeddedOptions() {}

        public static bool operator !=(RhinoCodeEditor.Editor.EmbeddedOptions left, RhinoCodeEditor.Editor.EmbeddedOptions right) => !(left == right);

        public static bool operator ==(RhinoCodeEditor.Editor.EmbeddedOptions left, RhinoCodeEditor.Editor.EmbeddedOptions right)
        {
            if (left is null)
                return right is null;
            return left.Equals(right);
        }

        /// <summary>
        /// If either operand is null, the other one is returned as the same reference, and two
        /// nulls give null; otherwise a new instance holds the combined layout.
        /// </summary>
        public static RhinoCodeEditor.Editor.EmbeddedOptions operator &(RhinoCodeEditor.Editor.EmbeddedOptions left, RhinoCodeEditor.Editor.EmbeddedOptions right)
        {
            if (left is null || right is null)
                return left ?? right;
            return new EmbeddedOptions { EditorLayout = left.EditorLayout & right.EditorLayout };
        }

        public static RhinoCodeEditor.Editor.EmbeddedOptions operator |(RhinoCodeEditor.Editor.EmbeddedOptions left, RhinoCodeEditor.Editor.EmbeddedOptions right)
        {
            if (left is null || right is null)
                return left ?? right;
            return new EmbeddedOptions { EditorLayout = left.EditorLayout | right.EditorLayout };
        }

        public static RhinoCodeEditor.Editor.EmbeddedOptions operator ^(RhinoCodeEditor.Editor.EmbeddedOptions left, RhinoCodeEditor.Editor.EmbeddedOptions right)
        {
            if (left is null || right is null)
                return left ?? right;
            return new EmbeddedOptions { EditorLayout = left.EditorLayout ^ right.EditorLayout };
        }

        /// <summary>
        /// Compares hash codes, which come only from EditorLayout.GetHashCode, so two layouts with
        /// equal hashes count as equal.
        /// </summary>
        public bool Equals(RhinoCodeEditor.Editor.EmbeddedOptions other)
        {
            if (other is null)
                return false;
            return GetHashCode() == other.GetHashCode();
        }

        public override bool Equals(object obj) => Equals(obj as RhinoCodeEditor.Editor.EmbeddedOptions);
        /// <summary>
        /// 17 * 23 is the constant 391 added to the layout's hash.
        /// </summary>
        public override int GetHashCode() => 17 * 23 + EditorLayout.GetHashCode();

        public void Read(Rhino.Runtime.Code.Serialization.IReader reader)
        {
            if (reader.TryRead("editorLayout", out LayoutOptions layout))
                EditorLayout = layout;
        }

        public void Write(Rhino.Runtime.Code.Serialization.IWriter writer)
        {
            // An empty layout is left out, and Read then keeps the default Empty, so it
            // round-trips without a key.
            if (HasEditorLayout)
                writer.Write("editorLayout", EditorLayout);
        }
    }
} // end of namespace RhinoCodeEditor.Editor
