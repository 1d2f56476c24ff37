using Grasshopper2.UI.Icon;
using Grasshopper2.Doc;

namespace Grasshopper2.Doc
{
  /// <summary>
  /// Interface accessed when an object is created via a shorthand name,
  /// such as when Direct Input (see <see cref="Composer"/>) is used,
  /// or when the user invokes an initialisation code via the appropriate dialog.
  /// </summary>
  public interface IInitCodeAware
  {
    /// <summary>
    /// Receives the shorthand text typed by the user; its format is decided by each implementing
    /// object.
    /// </summary>
    void Initialise(string initCode);
  }
}
