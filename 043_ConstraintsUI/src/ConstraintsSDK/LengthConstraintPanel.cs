/*
 * Edits a length constraint's target length in a unit-parsing numeric box with three decimals and
 * a floor of 0.001. RefreshPanel copies the bound constraint's value into the box without feeding
 * it back, and user edits go to the constraint through UpdateConstraint. The change handler is
 * attached only inside SetTargetLengthInput, so edits reach the constraint only after a refresh
 * has found a LengthConstraint.
 */
using Eto.Forms;
using Rhino.UI.Controls;
using System;
using ConstraintsUI.ConstraintsManager;

namespace ConstraintsUI.ConstraintsSDK
{
    internal class LengthConstraintPanel : ConstraintPanel
    {
        Label targetLengthLabel;
        NumericUpDownWithUnitParsing targetLengthInput;
        public LengthConstraintPanel()
        {
            targetLengthLabel = new Label();
            targetLengthInput = new NumericUpDownWithUnitParsing(true);
            targetLengthInput.DecimalPlaces = 3;
            targetLengthInput.MinValue = 0.001;

            targetLengthLabel.Text = ("Target : ");

            var optionsLayout = new TableLayout();
            optionsLayout.Padding = 2;
            optionsLayout.Spacing = new Eto.Drawing.Size(5, 5);

            optionsLayout.Rows.Add(new TableRow(new TableCell[] { targetLengthLabel, targetLengthInput }));

            // Should be last.
            optionsLayout.Rows.Add(null);
            Content = optionsLayout;
        }

        public override void RefreshPanel()
        {
            ConstraintViewModel constraintViewModel = DataContext as ConstraintViewModel;
            if (constraintViewModel != null)
            {
                LengthConstraint constraint = constraintViewModel.Constraint as LengthConstraint;
                if (constraint != null)
                {
                    targetLengthInput.Enabled = true;
                    SetTargetLengthInput(constraint.TargetLength);

                    return;
                }
            }

            // With no length constraint bound, the box is disabled but keeps its last value.
            targetLengthInput.Enabled = false;
        }

        void TargetLengthInput_ValueChanged(object sender, EventArgs e)
        {
            // Read before the callback is built, so the lambda captures the number shown when the
            // change happened.
            double targetLength = targetLengthInput.Value;
            UpdateConstraint<LengthConstraint>(length =>
            {
                length.TargetLength = targetLength;
            });
        }

        void SetTargetLengthInput(double targetLength)
        {
            // Updates are switched off and the handler is detached while the value is set. This
            // keeps a value loaded from the constraint from firing ValueChanged and being written
            // straight back; both are restored afterwards.
            targetLengthInput.ValueUpdateMode = NumericUpDownWithUnitParsingUpdateMode.NoUpdate;
            targetLengthInput.ValueChanged -= TargetLengthInput_ValueChanged;
            targetLengthInput.Value = targetLength;
            targetLengthInput.ValueChanged += TargetLengthInput_ValueChanged;
            targetLengthInput.ValueUpdateMode = NumericUpDownWithUnitParsingUpdateMode.Default;
        }
    }
}
