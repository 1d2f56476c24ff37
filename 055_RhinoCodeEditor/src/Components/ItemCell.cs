namespace RhinoCodeEditor.Components
{
    /// <summary>
    /// Represents a cell interacting with a <see cref="ItemDrawable{TItem}"/>
    /// </summary>
    /// <typeparam name="TDrawable"></typeparam>
    /// <typeparam name="TItem"></typeparam>
    public abstract class ItemCell<TDrawable, TItem> : SelectableItemCell<TDrawable>
      where TDrawable : ItemDrawable<TItem>
      where TItem : class
    { }
}
