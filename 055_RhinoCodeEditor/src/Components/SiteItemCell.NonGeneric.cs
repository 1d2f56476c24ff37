using Rhino.Runtime.Code.Editor.Aspects;
using Eto.Forms;

namespace RhinoCodeEditor.Components {
  /// <summary>
  /// Represents a cell for a <see cref="SiteItemDrawable"/>.
  /// </summary>
  public class SiteItemCell : SiteItemCell<SiteItemDrawable, ISiteItem> {
    public SiteItemCell(TreeGridView tree) : base(tree) { }

    /// <summary>
    /// Each drawable gets the cell's tree so it can reload its own row.
    /// </summary>
    protected override SiteItemDrawable CreateDrawable() => new SiteItemDrawable(m_tree);
  }
}
