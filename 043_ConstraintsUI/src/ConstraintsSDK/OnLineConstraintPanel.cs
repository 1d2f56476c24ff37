/*
 * Shows the name of the object held by an on-line constraint and lets the user redefine the line.
 * Clicking the button prompts for a line, maps both ends onto the view model's sketch plane as
 * plane parameters, and writes them to the constraint through UpdateConstraint. The line's
 * endpoints are never displayed; RefreshPanel updates only the name label.
 */
using Eto.Forms;
using System;
using Rhino;
using Rhino.Geometry;
using Rhino.Input;
using ConstraintsUI.ConstraintsManager;
using Rhino.Commands;

namespace ConstraintsUI.ConstraintsSDK
{
    internal class OnLineConstraintPanel : ConstraintPanel
    {
        Label objectNameLabel;
        Button setLineButton;

        public OnLineConstraintPanel()
        {
            objectNameLabel = new Label();
            setLineButton = new Button();

            setLineButton.Text = "Set line";
            setLineButton.Click += SetLineButton_Click;

            var layout = new TableLayout();
            layout.Padding = 2;
            layout.Spacing = new Eto.Drawing.Size(5, 5);
            layout.Rows.Add(new TableRow(new TableCell[] { objectNameLabel }));
            layout.Rows.Add(new TableRow(new TableCell[] { setLineButton }));

            // Should be last.
            layout.Rows.Add(null);

            Content = layout;
        }

        private void SetLineButton_Click(object sender, EventArgs e)
        {
            var vm = DataContext as ConstraintViewModel;
            if (vm != null)
            {
                // Without a sketch plane there is nothing to express the line in, so the click
                // does nothing.
                if (vm.SketchPlaneObject == null)
                    return;

                var result = RhinoGet.GetLine(out Line line);

                // A cancelled or failed pick leaves the constraint unchanged.
                if (result != Result.Success)
                    return;

                // ClosestPoint gives the end's u and v on the plane. For a plane at the world
                // origin with world X and Y axes, an end at (1, 2, 5) becomes (1, 2).
                var fromResult = vm.SketchPlaneObject.SketchPlane.ClosestPoint(line.From, out double uFrom, out double vFrom);
                if (!fromResult)
                    return;

                var toResult = vm.SketchPlaneObject.SketchPlane.ClosestPoint(line.To, out double uTo, out double vTo);
                if (!toResult)
                    return;

                UpdateConstraint<OnLineConstraint>(x =>
                {
                    x.LineStartPoint = new Point2d(uFrom, vFrom);
                    x.LineEndPoint = new Point2d(uTo, vTo);
                });
            }
        }

        public override void RefreshPanel()
        {
            var vm = DataContext as ConstraintViewModel;
            if (vm != null)
            {
                var constraint = vm.Constraint as OnLineConstraint;
                if (constraint != null)
                {
                    objectNameLabel.Text = Utils.GetIdentifierName(constraint.Identifier, constraint.DocSerialNumber);
                    return;
                }
            }

            objectNameLabel.Text = "";
        }
    }
}
