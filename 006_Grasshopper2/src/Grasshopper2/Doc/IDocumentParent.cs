using Grasshopper2.Data;

namespace Grasshopper2.Doc
{
  /// <summary>
  /// Interface allows <see cref="IDocumentObject"/>, <see cref="IParameter"/> or <see cref="IEvaluationUnit"/> classes to define
  /// chains of interdependancy, and resolve references inherited from a parent object.
  /// </summary>
  public interface IDocumentParent
  {
    /// <summary>
    /// Expose a single, dedicated parent for resolving <see cref="ITree"/> references.
    /// By using a single parent scope, members of a given object are advised to access data
    /// in a subset, instead of accessing data from their actual parent. This breaks
    /// interdependancies and avoids recursion that would otherwise occur when mapping trees into parent space.
    /// </summary>
    IDocumentObject ParentObject { get; }

    /// <summary>
    /// Resolve a global string. Inheriting classes should resolve global strings as required,
    /// but also fall back to the <see cref="ParentObject"/>.
    /// </summary>
    ITree ResolveGlobal(string search, IDocumentObject caller, Solution solution);
  }
}
