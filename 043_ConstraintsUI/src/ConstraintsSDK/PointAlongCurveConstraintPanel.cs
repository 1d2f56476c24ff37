/*
 * Provides the editing panel for a point-along-curve constraint: two labels naming its curve and
 * point, and a slider for its curve parameter. RefreshPanel loads these from the constraint held
 * by the DataContext view model, and slider changes are written back through UpdateConstraint. The
 * slider handler is detached during loading so that showing a value does not write it back.
 */
using System.ComponentModel;

using Eto.Drawing;
using Eto.Forms;

using Rhino.UI.Controls;

namespace ConstraintsUI.ConstraintsSDK
{
    class PointAlongCurveConstraintPanel : ConstraintPanel
    {
        Label parameterLabel;
        Rhino.UI.Controls.Slider parameterSlider;
        Label curveLabel, pointLabel;
        public PointAlongCurveConstraintPanel()
        {                                           
            parameterLabel = new Label() { Text = "Curve parameter" };
            curveLabel = new Label();
            pointLabel = new Label();
            // Single-value slider over 0 to 1 showing three decimals.
            parameterSlider = new Rhino.UI.Controls.Slider(this, false) { MultipleValues = false };
            parameterSlider.SetMinMax(0, 1);
            parameterSlider.Decimals = 3;
            parameterSlider.DrawTextLabels = true;
            parameterSlider.Height = 25;

            TableLayout layout = new TableLayout();
            layout.Padding = new Padding(2);
            layout.Spacing = new Size(5, 5);
            layout.Rows.Add(new TableRow(curveLabel, pointLabel));
            layout.Rows.Add(new TableRow(parameterLabel,parameterSlider));
            // A null row pads the table so the two content rows stay at the top.
            layout.Rows.Add(null);
            Content = layout;
        }

        /// <summary>
        /// Fills the labels and slider only when DataContext is a ConstraintViewModel holding a
        /// PointAlongCurveConstraint; any other case falls through to the cleared state.
        /// </summary>
        public override void RefreshPanel()
        {
            var viewModel = DataContext as ConstraintViewModel;
            if (viewModel != null)
            {
                var constraint = viewModel.Constraint as PointAlongCurveConstraint;
                if (constraint != null)
                {
                    curveLabel.Text = Utils.GetIdentifierName(constraint.CurveIdentifier, constraint.DocSerialNumber);
                    pointLabel.Text = Utils.GetIdentifierName(constraint.PointIdentifier, constraint.DocSerialNumber);
                    // The handler is detached while Value1 is assigned, so loading the stored
                    // value does not fire a write back into the constraint. Re-attaching
                    // afterwards also keeps it from being added twice across refreshes.
                    parameterSlider.PropertyChanged -= ParameterSlider_PropertyChanged;
                    parameterSlider.Value1 = constraint.LineParameter;
                    parameterSlider.Enabled = true;
                    parameterSlider.PropertyChanged += ParameterSlider_PropertyChanged;
                    return;
                }
            }
            // No matching constraint: labels cleared and slider disabled. A later refresh with a
            // matching constraint enables it again.
            curveLabel.Text = "";
            pointLabel.Text = "";
            parameterSlider.Enabled = false;
        }

        /// <summary>
        /// Ignores changes where Value1 has no value. Otherwise it copies the number into a local
        /// before passing a LineParameter setter to UpdateConstraint.
        /// </summary>
        private void ParameterSlider_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (parameterSlider.Value1.HasValue)
            {
                var parameter = parameterSlider.Value1.Value;
                UpdateConstraint<PointAlongCurveConstraint>(x => x.LineParameter = parameter);
            }
        }
    }
}
