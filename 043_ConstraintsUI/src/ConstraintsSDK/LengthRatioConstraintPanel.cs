/*
 * Shows the two objects of a length-ratio constraint by name and lets the user edit the ratio in a
 * numeric box limited to three decimals and a minimum of 0.001. RefreshPanel reloads the labels
 * and the ratio from the bound constraint, and edits go back through UpdateConstraint. SetRatio is
 * the only place the change handler is attached, and every RefreshPanel path calls it, so the box
 * is live after the first refresh.
 */
using Rhino.UI.Controls;
using Eto.Forms;
using System;
using ConstraintsUI.ConstraintsManager;

namespace ConstraintsUI.ConstraintsSDK
{
    internal class LengthRatioConstraintPanel : ConstraintPanel
    {
        Label objectOneLabel;
        Label objectTwoLabel;
        Label ratioLabel;
        NumericUpDownWithUnitParsing ratioInput;

        public LengthRatioConstraintPanel()
        {
            objectOneLabel = new Label();
            objectTwoLabel = new Label();
            ratioLabel = new Label();
            ratioInput = new NumericUpDownWithUnitParsing(true);

            ratioLabel.Text = "Ratio: ";
            ratioInput.MinValue = 0.001;
            ratioInput.DecimalPlaces = 3;

            TableLayout layout = new TableLayout();

            // The empty second cell keeps the name rows in the same two-column grid as the ratio
            // row.
            layout.Rows.Add(new TableRow(new TableCell[] { objectOneLabel, null }));
            layout.Rows.Add(new TableRow(new TableCell[] { objectTwoLabel, null }));
            layout.Rows.Add(new TableRow(new TableCell[] { ratioLabel, ratioInput }));

            // Should be last.
            layout.Rows.Add(null);
            Content = layout;
        }

        public override void RefreshPanel()
        {
            ConstraintViewModel constraintViewModel = DataContext as ConstraintViewModel;
            if (constraintViewModel != null)
            {
                LengthRatioConstraint constraint = constraintViewModel.Constraint as LengthRatioConstraint;
                if (constraint != null)
                {
                    objectOneLabel.Text = Utils.GetIdentifierName(constraint.IdentifierOne, constraint.DocSerialNumber);
                    objectTwoLabel.Text = Utils.GetIdentifierName(constraint.IdentifierTwo, constraint.DocSerialNumber);
                    SetRatio(constraint.Ratio);
                    ratioInput.Enabled = true;

                    return;
                }
            }

            // Without a length-ratio constraint, the labels are blanked and the box shows 1.0,
            // disabled.
            objectOneLabel.Text = "";
            objectTwoLabel.Text = "";
            SetRatio(1.0);
            ratioInput.Enabled = false;
        }

        void SetRatio(double value)
        {
            ratioInput.ValueUpdateMode = NumericUpDownWithUnitParsingUpdateMode.NoUpdate;
            // Detaching the handler during the assignment keeps a refresh from writing the loaded
            // ratio back into the constraint.
            ratioInput.ValueChanged -= RatioInput_ValueChanged;
            ratioInput.Value = value;
            ratioInput.ValueChanged += RatioInput_ValueChanged;
            ratioInput.ValueUpdateMode = NumericUpDownWithUnitParsingUpdateMode.Default;
        }

        void RatioInput_ValueChanged(object sender, EventArgs e)
        {
            UpdateConstraint<LengthRatioConstraint>(x =>
            {
                // The box is read when the callback runs, not when the event fires.
                x.Ratio = ratioInput.Value;
            });
        }
    }
}
