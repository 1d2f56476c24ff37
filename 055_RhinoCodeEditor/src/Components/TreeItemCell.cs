using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Eto.Forms;

namespace RhinoCodeEditor.Components
{
  /// <summary>
  /// Represents an <see cref="ItemCell{TDrawable, TItem}"/> for a <typeparamref name="TDrawable"/> representing a <typeparamref name="TItem"/> in a tree structure.
  /// </summary>
  /// <typeparam name="TDrawable"></typeparam>
  /// <typeparam name="TItem"></typeparam>
  public abstract class TreeItemCell<TDrawable, TItem> : ItemCell<TDrawable, TItem>
    where TDrawable : TreeItemDrawable<TItem>
    where TItem : class, IExpandable
  {
    /// <summary>
    /// Passed on to the drawables this cell creates, which need the tree to reload rows.
    /// </summary>
    protected readonly TreeGridView m_tree;
    protected IEditorTipCard m_tipCardVM;

    public TreeItemCell(TreeGridView tree)
    {
      m_tree = tree;
    }

    /// <summary>
    /// Gets or sets the tip card.
    /// </summary>
    public IEditorTipCard Card
    {
      get { return m_tipCardVM; }
      set
      {
        // Same instance: raise no change notice.
        if (ReferenceEquals(m_tipCardVM, value))
          return;

        // Set value
        m_tipCardVM = value;

        // Notify UI
        OnPropertyChanged();
      }
    }
  }
}
