/*
 * Shows a constraint's object references in a multi-select grid, with delete and add buttons above
 * it. The view never edits the references itself. Delete raises OnItemsDeleted with copies of the
 * selected rows, add raises OnAddItemButton, and owners are expected to change the data and call
 * SetList again. SetList rebuilds the backing ObservableCollection and records each row's position
 * in the source list. The delete button's enabled state follows the grid selection.
 */
using ConstraintsUI.ConstraintsSDK;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.Collections;
using Rhino.Resources;
using Rhino.UI.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ConstraintsUI.ConstraintsManager
{
    /// <summary>
    /// Enable swaps both Enabled and the image, between the hot and gray SVG at the button's width,
    /// so state should be changed through Enable rather than through Enabled alone.
    /// </summary>
    class DeleteButton : ImageButton
    {
        public DeleteButton(Size size)
        {
            // Size must be set first because Enable sizes the image from Size.Width.
            Size = size;
            Enable(true);
        }

        public void Enable(bool enable)
        {
            Enabled = enable;
            Image = enable ? Utils.SvgImageFromResource(ResourceIds.Svg_namedItemDeleteHotSvg, Size.Width) : Utils.SvgImageFromResource(ResourceIds.Svg_namedItemDeleteGraySvg, Size.Width);
        }
    }

    class ConstraintObjectIdentifierListView : Panel
    {
        GridView gridView;
        GridColumn nameColumn;
        DeleteButton deleteButton;
        ImageButton addButton;

        public event EventHandler<DeleteIdentifiersEventArgs> OnItemsDeleted;
        public event EventHandler<EventArgs> OnAddItemButton;

        ObservableCollection<ConstraintObjectIdentifierItem> dataStore;

        public ConstraintObjectIdentifierListView()
        {
            // Multiple selection lets several references be removed with one click.
            gridView = new GridView { AllowMultipleSelection = true };

            nameColumn = new GridColumn
            {
                HeaderText = "Object References",
                Editable = false,
                Expand = true,
                DataCell = new TextBoxCell { Binding = Binding.Delegate<ConstraintObjectIdentifierItem, string>(x => x.Name) }
            };

            deleteButton = new DeleteButton(new Size(18, 18));
            addButton = new ImageButton();

            dataStore = new ObservableCollection<ConstraintObjectIdentifierItem>();

            gridView.Columns.Add(nameColumn);

            var layout = new TableLayout
            {
                Rows =
                {
                    new TableRow(new TableCell[]
                    {
                        new TableLayout
                        {
                            Rows =
                            {
                                new TableRow(new TableCell[] { deleteButton, addButton, null }),
                            }
                        }
                    }),
                    new TableRow(new TableCell[] { gridView })
                }
            };
            Content = layout;

            // The grid shows the ObservableCollection directly, so Clear and Add in SetList update
            // the rows.
            gridView.DataStore = dataStore;
            gridView.SelectedItemsChanged += GridView_SelectedItemsChanged;

            // Starts disabled because nothing is selected yet; the selection handler re-enables
            // it.
            deleteButton.Enable(false);
            addButton.Image = Utils.SvgImageFromResource(Rhino.Resources.ResourceIds.Svg_ConstraintsAddNewSvg, 18);


            deleteButton.Click += DeleteButton_Click;
            addButton.Click += AddButton_Click;
        }

        private void GridView_SelectedItemsChanged(object sender, EventArgs e)
        {
            var itemSelected = gridView.SelectedItems.Count() > 0;
            deleteButton.Enable(itemSelected);
        }

        private void DeleteButton_Click(object sender, EventArgs e)
        {
            var selectedItems = new List<ConstraintObjectIdentifierItem>();

            foreach (var item in gridView.SelectedItems)
            {
                selectedItems.Add(item as ConstraintObjectIdentifierItem);
            }

            // Nothing is raised when the selection is empty or no one subscribes.
            if (selectedItems.Count > 0 && OnItemsDeleted != null)
            {
                OnItemsDeleted(this, new DeleteIdentifiersEventArgs(selectedItems));
            }
        }

        private void AddButton_Click(object sender, EventArgs e)
        {
            if (OnAddItemButton != null)
            {
                // The sender is passed as null, not as this view.
                OnAddItemButton(null, new EventArgs());
            }
        }

        public class ConstraintObjectIdentifierItem
        {
            public string Name = "";
            public ConstraintObjectIdentifier Identifier = ConstraintObjectIdentifier.Unset;
            /// <summary>
            /// Stays -1 until SetList sets it to the entry's position in the source list.
            /// </summary>
            public int Index = -1;

            public ConstraintObjectIdentifierItem(ConstraintObjectIdentifier identifier)
            {
                Identifier = identifier;
            }

            public ConstraintObjectIdentifierItem Duplicate()
            {
                return new ConstraintObjectIdentifierItem(Identifier)
                {
                    Name = Name,
                    Index = Index
                };
            }
        }

        public class DeleteIdentifiersEventArgs : EventArgs
        {
            List<ConstraintObjectIdentifierItem> items = new List<ConstraintObjectIdentifierItem>();

            /// <summary>
            /// The event args hold duplicates, so their list stays independent of the grid's store
            /// even if a handler clears or rebuilds it.
            /// </summary>
            public DeleteIdentifiersEventArgs(IEnumerable<ConstraintObjectIdentifierItem> itemsToRemove)
            {
                foreach (var item in itemsToRemove)
                {
                    items.Add(item.Duplicate());
                }
            }

            public IReadOnlyList<ConstraintObjectIdentifierItem> ItemsToRemove => items.AsReadOnly();
        }

        public void Clear()
        {
            dataStore.Clear();
        }

        public void SetList(ConstraintObjectIdentifierList list, RhinoDoc doc)
        {
            Clear();

            // Entries whose name is null or empty are skipped, but Index keeps the source
            // position. For example, if entry 1 has no name, the rows carry indexes 0 and 2.
            for (int i = 0; i < list.Count; i++)
            {
                var item = list[i];
                var name = Utils.GetIdentifierName(item, doc.RuntimeSerialNumber);
                if (!string.IsNullOrEmpty(name))
                {
                    dataStore.Add(new ConstraintObjectIdentifierItem(item) { Name = name, Index = i });
                }
            }
        }
    }
}
