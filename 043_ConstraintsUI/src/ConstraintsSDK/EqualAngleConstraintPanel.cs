/*
 * An Eto panel that shows the names of the four objects in an EqualAngleConstraint, one label per
 * row. RefreshPanel reads the constraint from the panel's DataContext and fills the labels, or
 * clears them all when no suitable constraint is bound.
 */
using Eto.Forms;
using Eto.Drawing;

namespace ConstraintsUI.ConstraintsSDK
{
    internal class EqualAngleConstraintPanel : ConstraintPanel
    {
        /// <summary>
        /// Labels one and two show the first angle's identifier pair, and labels three and four
        /// show the second pair, in the order set in RefreshPanel.
        /// </summary>
        Label objectOneLabel;
        Label objectTwoLabel;
        Label objectThreeLabel;
        Label objectFourLabel;

        public EqualAngleConstraintPanel() : base()
        {
            objectOneLabel = new Label();
            objectTwoLabel = new Label();
            objectThreeLabel = new Label();
            objectFourLabel = new Label();

            TableLayout main_layout = new TableLayout();
            main_layout.Padding = new Padding(2);
            main_layout.Spacing = new Size(5, 5);

            main_layout.Rows.Add(new TableRow(objectOneLabel));
            main_layout.Rows.Add(new TableRow(objectTwoLabel));
            main_layout.Rows.Add(new TableRow(objectThreeLabel));
            main_layout.Rows.Add(new TableRow(objectFourLabel));
            // In an Eto TableLayout a null row becomes an empty row that scales, so the leftover
            // height goes below the labels.
            main_layout.Rows.Add(null);

            Content = main_layout;
        }

        public override void RefreshPanel()
        {
            // DataContext can hold any object. If it is not a ConstraintViewModel, or its
            // Constraint is not an EqualAngleConstraint, control falls through to the code that
            // clears every label.
            ConstraintViewModel vm = DataContext as ConstraintViewModel;
            if (vm != null)
            {
                EqualAngleConstraint constraint = vm.Constraint as EqualAngleConstraint;
                if (constraint != null)
                {
                    // Each name is resolved against the constraint's own DocSerialNumber, so the
                    // labels look up objects in the document that owns the constraint.
                    objectOneLabel.Text = Utils.GetIdentifierName(constraint.AngleOneIdentifierOne, constraint.DocSerialNumber);
                    objectTwoLabel.Text = Utils.GetIdentifierName(constraint.AngleOneIdentifierTwo, constraint.DocSerialNumber);
                    objectThreeLabel.Text = Utils.GetIdentifierName(constraint.AngleTwoIdentifierOne, constraint.DocSerialNumber);
                    objectFourLabel.Text = Utils.GetIdentifierName(constraint.AngleTwoIdentifierTwo, constraint.DocSerialNumber);
                    // Returns early so the blanking code below runs only when no equal-angle
                    // constraint was found.
                    return;
                }
            }
            objectOneLabel.Text = "";
            objectTwoLabel.Text = "";
            objectThreeLabel.Text = "";
            objectFourLabel.Text = "";
        }
    }
}
