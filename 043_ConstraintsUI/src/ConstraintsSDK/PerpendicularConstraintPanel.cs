/*
 * Displays the names of a perpendicular constraint's two objects as two stacked labels; there is
 * nothing to edit. RefreshPanel resolves each identifier to a name using the constraint's document
 * serial number. It blanks both labels when the data context is not a view model holding a
 * PerpendicularConstraint.
 */
using Eto.Forms;
using ConstraintsUI.ConstraintsManager;

namespace ConstraintsUI.ConstraintsSDK
{
    internal class PerpendicularConstraintPanel : ConstraintPanel
    {
        Label objectOneLabel;
        Label objectTwoLabel;

        public PerpendicularConstraintPanel()
        {
            objectOneLabel = new Label();
            objectTwoLabel = new Label();

            var layout = new TableLayout();
            layout.Padding = 2;
            layout.Spacing = new Eto.Drawing.Size(5, 5);

            layout.Rows.Add(new TableRow(new TableCell[] { objectOneLabel }));
            layout.Rows.Add(new TableRow(new TableCell[] { objectTwoLabel }));

            // Should be last.
            layout.Rows.Add(null);

            Content = layout;
        }

        public override void RefreshPanel()
        {
            ConstraintViewModel constraintViewModel = DataContext as ConstraintViewModel;
            if (constraintViewModel != null)
            {
                PerpendicularConstraint constraint = constraintViewModel.Constraint as PerpendicularConstraint;
                if (constraint != null)
                {
                    objectOneLabel.Text = Utils.GetIdentifierName(constraint.IdentifierOne, constraint.DocSerialNumber);
                    objectTwoLabel.Text = Utils.GetIdentifierName(constraint.IdentifierTwo, constraint.DocSerialNumber);
                    return;
                }
            }

            // Blanking keeps names from a previously bound constraint from lingering.
            objectOneLabel.Text = "";
            objectTwoLabel.Text = "";
        }
    }
}
