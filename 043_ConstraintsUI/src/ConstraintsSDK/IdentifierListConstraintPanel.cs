/*
 * Base panel for constraints whose subjects form a list of object identifiers. It lays out one
 * list view that fills the panel and turns the view's add and delete events into edits of the
 * bound constraint. Adding runs the subclass's creation command so the user can pick curve
 * segments, then appends one identifier per pick; deleting removes the chosen positions.
 * Subclasses supply the command and fill the list in RefreshPanel.
 */
using Eto.Forms;
using ConstraintsUI.ConstraintsManager;
using System;
using ConstraintsUI.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using System.Linq;
using System.Collections.Generic;

namespace ConstraintsUI.ConstraintsSDK
{
    internal abstract class IdentifierListConstraintPanel : ConstraintPanel
    {
        /// <summary>
        /// Created by the field initializer, so it exists before the constructor places it in the
        /// layout and subscribes to its events.
        /// </summary>
        protected ConstraintObjectIdentifierListView ListView { get; private set; } = new ConstraintObjectIdentifierListView();

        public IdentifierListConstraintPanel()
        {
            var layout = new TableLayout();
            layout.Padding = 2;
            layout.Spacing = new Eto.Drawing.Size(5, 5);
            layout.Rows.Add(new TableRow(new TableCell[] { ListView }) { ScaleHeight = true });
            Content = layout;

            ListView.OnItemsDeleted += ListView_OnItemsDeleted;
            ListView.OnAddItemButton += ListView_OnAddItemButton;
        }

        private void ListView_OnAddItemButton(object sender, EventArgs e)
        {
            var constraintViewModel = DataContext as ConstraintViewModel;
            if (constraintViewModel != null)
            {
                var cmd = GetCorrespondingCommand();
                if (constraintViewModel.Document != null && cmd != null)
                {
                    // Only objRefs is used below; the picked lines are ignored. If result is
                    // false, the constraint is left untouched.
                    var result = ConstraintsCreationCmd.GetMultipleLines(
                        new GetCurveSegment(constraintViewModel.Document),
                        cmd,
                        1,
                        out ObjRef[] objRefs,
                        out Line[] lines);
                    if (result)
                    {
                        // The edit is handed to UpdateConstraint as a callback, and entries are
                        // added only if the bound constraint exposes an identifier list.
                        UpdateConstraint<Constraint>(constraint =>
                        {
                            var identifierListProvider = constraint as IConstraintObjectIdentifierListProvider;
                            if (identifierListProvider != null)
                            {
                                foreach (var objRef in objRefs)
                                {
                                    identifierListProvider.IdentifierList.Add(Utils.ConstraintIdentifierFromObjRef(objRef));
                                }
                            }
                        });
                    }
                }
            }
        }

        private void ListView_OnItemsDeleted(object sender, ConstraintObjectIdentifierListView.DeleteIdentifiersEventArgs e)
        {
            var indices = e.ItemsToRemove.Select(i => i.Index).ToList();
            // Indices are removed from highest to lowest so that earlier removals don't shift
            // later ones. Deleting positions 1 and 3 from five items removes 3, then 1; removing 1
            // first would move the old item 3 to position 2.
            indices.Sort();
            UpdateConstraint<Constraint>(constraint =>
            {
                var identifierListProvider = constraint as IConstraintObjectIdentifierListProvider;
                if (identifierListProvider != null)
                {
                    for (int j = indices.Count - 1; j >= 0; --j)
                    {
                        identifierListProvider.IdentifierList.Remove(indices[j]);
                    }
                }
            });
        }

        protected abstract ConstraintsCreationCmd GetCorrespondingCommand();
    }
}
