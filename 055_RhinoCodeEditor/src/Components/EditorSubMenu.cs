/*
 * Keeps a submenu's items in step with a bindable sequence of IMenu models, and also exposes Text
 * and Visible as bindable properties. Replacing DataStore unsubscribes from the old store and
 * disposes its items, adds items for the new store and subscribes when it raises notifications,
 * then raises a property change. Any notification rebuilds every item from the store. Disposal
 * goes through the setter with null, so the field is cleared as well.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

using Rhino.Runtime.Code.Editor.Aspects;

using Eto.Forms;

using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components
{
  public class EditorSubMenu : BaseSubMenu
  {
    protected IEnumerable<IMenu> m_datastore;

    /// <summary>
    /// Each read creates a new binding object over Text; Visible and DataStore work the same way.
    /// </summary>
    public BindableBinding<EditorSubMenu, string> TextBinding
    {
      get { return new BindableBinding<EditorSubMenu, string>(this, Binding.Property((EditorSubMenu r) => r.Text)); }
    }

    public BindableBinding<EditorSubMenu, bool> VisibleBinding
    {
      get { return new BindableBinding<EditorSubMenu, bool>(this, Binding.Property((EditorSubMenu r) => r.Visible)); }
    }

    public BindableBinding<EditorSubMenu, IEnumerable<IMenu>> DataStoreBinding
    {
      get { return new BindableBinding<EditorSubMenu, IEnumerable<IMenu>>(this, Binding.Property((EditorSubMenu r) => r.DataStore)); }
    }

    public IEnumerable<IMenu> DataStore
    {
      get { return m_datastore; }
      set
      {
        // Assigning the same reference does nothing, so the current items stay as they are.
        if (m_datastore == value) { return; }
        EndDataStore(m_datastore);
        m_datastore = value;
        BeginDataStore(m_datastore);
        OnPropertyChanged(nameof(DataStore));
      }
    }

    protected void OnDataStoreChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      // Every change, whatever its action, clears the items and re-adds one for each model in the
      // store.
      if (sender is IEnumerable<IMenu> ds)
      {
        Items.Clear();
        foreach (IMenu m in ds) { this.AddMenu(m); }
      }
    }

    /// <summary>
    /// A null store adds nothing and subscribes to nothing, and a plain sequence is read only once,
    /// so later changes to it are not seen.
    /// </summary>
    protected void BeginDataStore(IEnumerable<IMenu> datastore)
    {
      if (datastore is not null)
      {
        foreach (IMenu m in datastore) { this.AddMenu(m); }
      }

      if (datastore is INotifyCollectionChanged incc)
      {
        incc.CollectionChanged += OnDataStoreChanged;
      }
    }

    protected void EndDataStore(IEnumerable<IMenu> datastore)
    {
      // A notifying store stops being followed; the items of any store are disposed and cleared.
      if (datastore is INotifyCollectionChanged incc)
      {
        incc.CollectionChanged -= OnDataStoreChanged;
      }

      foreach (MenuItem menu in Items) { menu.Dispose(); }
      Items.Clear();
    }

    protected override void Dispose(bool disposing)
    {
      // Setting null runs EndDataStore on the current store and raises a DataStore change; if the
      // store is already null, the setter returns at once.
      if (disposing) { DataStore = null; }
      base.Dispose(disposing);
    }
  }
}
