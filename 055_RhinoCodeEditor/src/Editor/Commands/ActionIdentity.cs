/*
 * Pairs a Guid with a display name to identify an action; the name-only constructor draws a fresh
 * Guid for each instance.
 */
using System;

namespace RhinoCodeEditor.Editor.Commands
{
  internal sealed class ActionIdentity
  {
    static public ActionIdentity None { get; } = new ActionIdentity(Guid.Empty, string.Empty);

    public Guid Id { get; }
    public string Name { get; }

    public ActionIdentity(string name) : this(Guid.NewGuid(), name) {}

    public ActionIdentity(Guid id, string name)
    {
      Id = id;
      Name = name;
    }
  }
}
