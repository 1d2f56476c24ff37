/*
 * Fills a context menu from a bindable sequence of IMenu models, rebuilding its items when the
 * sequence is replaced or, if it raises collection-change notifications, whenever it changes.
 * Setting DataStore tears down the old store by unsubscribing and disposing its items, then adds
 * items from the new one and subscribes, and only then raises the property change. Disposal runs
 * the same teardown on the current store.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code.Editor.Aspects;

using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components
{
  public class EditorMenu : BaseContextMenu
  {
    protected IEnumerable<IMenu> m_datastore;

    public BindableBinding<EditorMenu, IEnumerable<IMenu>> DataStoreBinding
    {
      get { return new BindableBinding<EditorMenu, IEnumerable<IMenu>>(this, Binding.Property((EditorMenu r) => r.DataStore)); }
    }

    public IEnumerable<IMenu> DataStore
    {
      get { return m_datastore; }
      set
      {
        // Assigning the same reference does nothing, so items are neither rebuilt nor disposed and
        // no change is raised.
        if (m_datastore == value) { return; }
        // Teardown has to run before the field is overwritten, because it needs the old store to
        // unsubscribe from it.
        EndDataStore(m_datastore);
        m_datastore = value;
        BeginDataStore(m_datastore);
        OnPropertyChanged(nameof(DataStore));
      }
    }

    /// <summary>
    /// The given window is assigned as Parent before the parameterless Show is called.
    /// </summary>
    public void Show(Window parent)
    {
      Parent = parent;
      Show();
    }

    protected void OnDataStoreChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      // The sender is the store itself, and any change, whatever its action, rebuilds the whole
      // item list from the store's current contents.
      if (sender is IEnumerable<IMenu> ds)
      {
        Items.Clear();
        foreach (IMenu m in ds) { this.AddMenu(m); }
      }
    }

    private void BeginDataStore(IEnumerable<IMenu> datastore)
    {
      // A null store leaves the menu empty.
      if (datastore is not null)
      {
        foreach (IMenu m in datastore) { this.AddMenu(m); }
      }

      if (datastore is INotifyCollectionChanged incc)
      {
        incc.CollectionChanged += OnDataStoreChanged;
      }
    }

    private void EndDataStore(IEnumerable<IMenu> datastore)
    {
      if (datastore is INotifyCollectionChanged incc)
      {
        incc.CollectionChanged -= OnDataStoreChanged;
      }

      // The items of any store are disposed, a plain sequence's as well as a notifying one's.
      foreach (MenuItem menu in Items) { menu.Dispose(); }
      Items.Clear();
    }

    protected override void Dispose(bool disposing)
    {
      // Teardown runs only on explicit disposal, and the field keeps its reference.
      if (disposing) { EndDataStore(m_datastore); }
      base.Dispose(disposing);
    }
  }
}
