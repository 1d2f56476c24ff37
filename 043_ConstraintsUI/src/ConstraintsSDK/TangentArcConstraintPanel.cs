/*
 * Displays the names of a tangent-arc constraint's two objects as read-only labels, the
 * arc-or-line first and the arc second; the tangency parameters are not shown. RefreshPanel looks
 * up each identifier by the constraint's document serial number and clears both labels when no
 * TangentArcConstraint is bound.
 */
using Eto.Forms;
using ConstraintsUI.ConstraintsManager;

namespace ConstraintsUI.ConstraintsSDK
{
    internal class TangentArcConstraintPanel : ConstraintPanel
    {
        Label arcOrLineLabel;
        Label arcLabel;

        public TangentArcConstraintPanel() 
        {
            arcOrLineLabel = new Label();
            arcLabel = new Label();

            var layout = new TableLayout();
            layout.Padding = 2;
            layout.Spacing = new Eto.Drawing.Size(5, 5);

            layout.Rows.Add(new TableRow(new TableCell[] { arcOrLineLabel }));
            layout.Rows.Add(new TableRow(new TableCell[] { arcLabel }));

            // Should be last.
            layout.Rows.Add(null);

            Content = layout;
        }

        public override void RefreshPanel()
        {
            ConstraintViewModel constraintViewModel = DataContext as ConstraintViewModel;
            if (constraintViewModel != null)
            {
                TangentArcConstraint constraint = constraintViewModel.Constraint as TangentArcConstraint;
                if (constraint != null)
                {
                    arcOrLineLabel.Text = Utils.GetIdentifierName(constraint.ArcOrLineIdenfitier, constraint.DocSerialNumber);
                    arcLabel.Text = Utils.GetIdentifierName(constraint.ArcIdentifier, constraint.DocSerialNumber);
                    return;
                }
            }

            // Clearing keeps names from a previously bound constraint from lingering when the
            // panel's data context changes.
            arcOrLineLabel.Text = "";
            arcLabel.Text = "";
        }
    }
}
