using Eto.Forms;
using Rhino.Runtime.Code.Editor.Aspects;

namespace RhinoCodeEditor.Components
{
    /// <summary>
    /// Represents a cell for a <typeparamref name="TItem"/> in a tree grid.
    /// </summary>
    /// <typeparam name="TDrawable"></typeparam>
    /// <typeparam name="TItem"></typeparam>
    public abstract class LibraryItemCell<TDrawable, TItem> : TreeItemCell<TDrawable, TItem>
      where TDrawable : LibraryItemDrawable<TItem>
      where TItem : class, ILibraryItem
    {
        /// <summary>
        /// Needs the tree so the drawables it creates can reload rows.
        /// </summary>
        public LibraryItemCell(TreeGridView tree) : base(tree)
        { }
    }
}
