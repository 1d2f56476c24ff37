// Stand-in for the older node editor's SDK: one step of an undo record.
namespace Grasshopper.Kernel.Undo
{
  public interface IGH_UndoAction
  {
    /// <summary>Whether undoing or redoing the step needs a new solution.</summary>
    bool ExpiresSolution { get; }
  }
}
