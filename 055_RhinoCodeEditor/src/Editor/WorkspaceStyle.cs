/*
 * Wraps the editor window settings of a workspace, defaulting to WorkspaceEditorWindow.Empty.
 * Equality compares hash codes, which depend only on Window. With one null operand, & and | return
 * the other, and two non-null operands yield a new default style. Write omits the window when it
 * equals Empty, and Read leaves the default in place for an absent key.
 */
using System;
using Rhino.Runtime.Code.Serialization;

namespace RhinoCodeEditor.Editor;

class WorkspaceStyle : IEquatable<WorkspaceStyle>, ISerializable
{
    public WorkspaceEditorWindow Window { get; set; } = WorkspaceEditorWindow.Empty;

    public static WorkspaceStyle Empty { get; } = new();

    public static bool operator !=(WorkspaceStyle left, WorkspaceStyle right)
    {
        return !(left == right);
    }
    public static bool operator ==(WorkspaceStyle left, WorkspaceStyle right)
    {
        if (left is null)
        {
            return right is null;
        }
        return left.Equals(right);
    }
    public static WorkspaceStyle operator &(WorkspaceStyle left, WorkspaceStyle right)
    {
        if (left is null || right is null)
        {
            return left ?? right;
        }
        return new WorkspaceStyle();
    }
    public static WorkspaceStyle operator |(WorkspaceStyle left, WorkspaceStyle right)
    {
        if (left is null || right is null)
        {
            return left ?? right;
        }
        return new WorkspaceStyle();
    }
    public bool Equals(WorkspaceStyle other)
    {
        if (other is null)
        {
            return false;
        }
        // Two styles count as equal exactly when their hashes match, so windows whose hashes
        // collide also compare equal.
        return GetHashCode() == other.GetHashCode();
    }
    public override bool Equals(object obj)
    {
        return Equals(obj as WorkspaceStyle);
    }
    public override int GetHashCode()
    {
        return unchecked(17 * 23)
            + Window.GetHashCode();
    }
    public void Read(IReader reader)
    {
        if (reader.TryRead<WorkspaceEditorWindow>("window", out var window))
            Window = window;
    }
    public void Write(IWriter writer)
    {
        if (Window != WorkspaceEditorWindow.Empty)
            writer.Write("window", Window);
    }
}
