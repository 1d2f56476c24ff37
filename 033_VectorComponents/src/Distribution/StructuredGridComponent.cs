/*
 * Provides a component base class with a flat, rows or columns grid structure that is stored in
 * CustomValues and drives the access of selected outputs. The input panel shows a "Grid Structure"
 * category with three radio toggles. Selecting one calls Structure_Set, which adds an undo record
 * and assigns Structure. It then expires the component and starts a regular solution. Assigning
 * Structure switches every output listed by StructureOutputIndices to twig access for Flat, or to
 * tree access for Rows and Columns. Derived components pick those outputs and may rename the two
 * grouped choices.
 */
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper2.Components;
using Grasshopper2.Data.Meta;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using GrasshopperIO;

namespace VectorComponents.Distribution
{
    public abstract class StructuredGridComponent : Component
    {
        /// <summary>
        /// Outputs named here change access whenever Structure is assigned. An index whose output
        /// is not an AbstractParameter is skipped.
        /// </summary>
        protected abstract System.Collections.Generic.IEnumerable<int> StructureOutputIndices { get; }

        /// <summary>
        /// Virtual so a derived grid can relabel the rows and columns toggles; the stored values
        /// stay Rows and Columns.
        /// </summary>
        protected virtual string RowsName { get; } = "Rows";
        protected virtual string ColumnsName { get; } = "Columns";
        protected virtual string RowsInfo { get; } = "rows";
        protected virtual string ColumnsInfo { get; } = "columns";

        protected StructuredGridComponent(Nomen nomen)
          : base(nomen)
        { }

        public StructuredGridComponent(IReader reader)
            : base(reader)
        { }

        public GridStructure Structure
        {
            // With no stored entry the getter returns Flat.
            get => (GridStructure)CustomValues.Get(nameof(Structure), (int)GridStructure.Flat);
            set
            {
                CustomValues.Set(nameof(Structure), (int)value);

                // Twig access fits a single list per iteration and tree access fits grouped
                // branches. Rows and Columns share a case because both produce trees.
                switch (value)
                {
                    case GridStructure.Flat:
                        foreach (int output in StructureOutputIndices)
                            if (Parameters.Output(output) is AbstractParameter p)
                                p.OverrideAccess(Access.Twig, false);
                        break;
                    case GridStructure.Rows:
                    case GridStructure.Columns:
                        foreach (int output in StructureOutputIndices)
                            if (Parameters.Output(output) is AbstractParameter p)
                                p.OverrideAccess(Access.Tree, false);
                        break;
                }
            }
        }

        public override void AppendToInputPanel(InputPanel panel)
        {
            base.AppendToInputPanel(panel);

            AppendStructureToInputPanel(panel);
        }

        private void AppendStructureToInputPanel(Grasshopper2.UI.InputPanel.InputPanel panel)
        {
            using (panel.BeginCategory("Grid Structure"))
            {
                var flatNomen = new Nomen("Flat", "Grid elements are outputted in a single flat list.", "Structure", "Structure", 0, (Rank)21);
                var rowsNomen = new Nomen(RowsName, $"Grid elements are grouped in {RowsInfo}.", "Structure", "Structure", 0, (Rank)21);
                var colsNomen = new Nomen(ColumnsName, $"Grid elements are grouped in {ColumnsInfo}.", "Structure", "Structure", 0, (Rank)21);

                // The initial checked state comes from the current Structure. A callback with
                // false does nothing, so only the toggle being switched on changes the value.
                var flat = new RadioToggle(null, flatNomen, Structure == GridStructure.Flat, b => { if (b) Structure_Set(GridStructure.Flat); });
                var rows = new RadioToggle(null, rowsNomen, Structure == GridStructure.Rows, b => { if (b) Structure_Set(GridStructure.Rows); });
                var cols = new RadioToggle(null, colsNomen, Structure == GridStructure.Columns, b => { if (b) Structure_Set(GridStructure.Columns); });

                flat.OnColour = OpenColor.Yellow7;
                rows.OnColour = OpenColor.Yellow6;
                cols.OnColour = OpenColor.Yellow5;

                panel.AddBar(false, flat, rows, cols);
            }
        }

        private void Structure_Set(GridStructure structure)
        {
            // Returning early avoids an undo entry and a re-solve when the selection does not
            // change.
            if (Structure == structure)
                return;

            var action = new Grasshopper2.Undo.VerbNoun("Change", nameof(Structure));
            // Registered before the assignment, so the record is created while the old value is
            // still stored.
            var record = new Grasshopper2.Undo.Actions.CustomValueAction(this, nameof(Structure), Grasshopper2.Undo.Effects.ExpireSolution);
            AddUndoRecord(action, record);

            Structure = structure;

            Expire();
            // Expire marks the results stale, and the solution start, skipped when there is no
            // document, recomputes them at once.
            Document?.Solution.Start(Grasshopper2.Doc.SolutionMode.Regular);
        }
    }
}
