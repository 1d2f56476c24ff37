using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// The expanded states of the help tree, kept so they can be restored after the tree is rebuilt.
/// </summary>
public interface IHelpExpanded : ISerializable
{
  int Count { get; }

  bool TryGetExpanded(IHelpItem item, out bool expanded);
}
