using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using System;
using System.ComponentModel;
using System.Linq;
using Eto.Forms;

namespace RhinoCodeEditor.Components
{
    /// <summary>
    /// Extension of <see cref="ItemDrawable{TItem}"/> for tree-item drawables.
    /// </summary>
    /// <typeparam name="TItem">Type of tree item data context.</typeparam>
    public abstract class TreeItemDrawable<TItem> : ItemDrawable<TItem>
      where TItem : class, IExpandable
    {
        /// <summary>
        /// The tree is kept so that an expansion change can reload this item's row in place.
        /// </summary>
        protected readonly TreeGridView m_tree;
        protected IEditorTipCard m_tipCardVM;
        /// <summary>
        /// Holds the item whose PropertyChanged this drawable is subscribed to, so the same
        /// instance can be unsubscribed later.
        /// </summary>
        protected TItem m_cachedItem;

        public TreeItemDrawable(TreeGridView tree)
        {
            m_tree = tree;
        }

        /// <summary>
        /// Gets the card binding
        /// </summary>
        public BindableBinding<TreeItemDrawable<TItem>, IEditorTipCard> CardBinding =>
          new BindableBinding<TreeItemDrawable<TItem>, IEditorTipCard>(this, Binding.Property<IEditorTipCard>(nameof(Card)));

        /// <summary>
        /// Gets or sets the tip card.
        /// </summary>
        public IEditorTipCard Card
        {
            get { return m_tipCardVM; }
            set
            {
                // Same instance: raise no change notice, so bound listeners see no update.
                if (ReferenceEquals(m_tipCardVM, value))
                    return;

                // Set value
                m_tipCardVM = value;

                // Notify UI
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Unsubscribes from the old item before the base changes the context, so a reused drawable
        /// never reacts to an item it no longer shows.
        /// </summary>
        protected override void OnDataContextChanged(EventArgs e)
        {
            // Unsubscribe from previously cached item
            if (m_cachedItem is not null)
            {
                m_cachedItem.PropertyChanged -= OnItemPropertyChanged;
                m_cachedItem = null;
            }

            // Call base behavior
            base.OnDataContextChanged(e);

            // If DataContext is valid, subscribe and cache the item
            if (this.Item is TItem item)
            {
                // Caches the instance that was subscribed; reading Item again later could return
                // another object.
                m_cachedItem = item;
                item.PropertyChanged += OnItemPropertyChanged;
            }
        }

        protected void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to expandability or the expanded state change the row's structure;
            // other properties are left to the bindings.
            if (e.PropertyName is nameof(IExpandable.IsExpandable)
              || e.PropertyName is nameof(IExpandable.Expanded))
            {
                // ReloadItem needs an ITreeGridItem; items that are not one are never reloaded.
                if (m_cachedItem is ITreeGridItem tgi)
                {
                    // Queued to the UI thread, because the item may raise the event from another
                    // thread or while the tree is busy.
                    Application.Instance.AsyncInvoke(() =>
                    {
                        try
                        {
                            // The tree is disabled during the reload so no input reaches it
                            // halfway through.
                            m_tree.Enabled = false;
                            m_tree.ReloadItem(tgi);
                        }
                        catch
                        {

                        }
                        finally
                        {
                            // Re-enabled in finally so a failed reload never leaves the tree
                            // disabled.
                            m_tree.Enabled = true;
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Reloads the item, then applies the selected rows again so the selection still matches
        /// the rows on screen.
        /// </summary>
        protected void MonkeyPatchReload(ITreeGridItem tgi)
        {
            // A null item is ignored, so callers may pass the result of an 'as' cast.
            if (tgi is null)
                return;

            try
            {
                m_tree.Enabled = false;
                m_tree.ReloadItem(tgi);

                // Backup selected rows and clear all selection. This fixes a bug where reloading the grid item causes desync between displayed indices and actual indices.
                var selectedRowsStatic = m_tree.SelectedRows.ToArray();
                // Clears before selecting again so every saved row is selected afresh and its
                // selection logic runs.
                m_tree.UnselectAll();

                // Select the static indices again. We might not need all the logic in SelectionChanged, but just to be safe.
                foreach (var row in selectedRowsStatic)
                    m_tree.SelectRow(row);
            }
            catch
            {

            }
            finally
            {
                m_tree.Enabled = true;
            }
        }
    }
}
