using Rhino.Runtime.Code.Editor.Aspects;
using Eto.Forms;

namespace RhinoCodeEditor.Components {
  /// <summary>
  /// Represents a <see cref="SiteItemDrawable{TItem}"/> containing an <see cref="ISiteItem"/>.
  /// </summary>
  public class SiteItemDrawable : SiteItemDrawable<ISiteItem> {
    /// <summary>
    /// Closed form so the cell can create drawables for any ISiteItem.
    /// </summary>
    public SiteItemDrawable(TreeGridView tree) : base(tree) { }
  }
}
