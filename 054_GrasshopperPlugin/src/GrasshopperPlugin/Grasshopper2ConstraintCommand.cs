/*
 * Registers a hidden Rhino command that opens a modeless Eto window hosting a constraint Editor,
 * owned by Rhino's main window. A private helper draws an angled rectangle's outline and corner
 * labels into the document, then scatters random points and keeps only those the rectangle
 * contains.
 */
using System;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Constraints;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.UI;
using GrasshopperIO;

namespace GrasshopperPlugin;

/// <summary>
/// The fixed Guid gives the command a stable identity across sessions.
/// </summary>
[System.Runtime.InteropServices.Guid("a5a048c1-c72b-4892-8ff5-6c940859cc82")]
[CommandStyle(Style.Hidden)]
public class Grasshopper2ConstraintCommand : Grasshopper2AbstractCommand
{
    public override string EnglishName => "GH2ConstraintTest";

    protected override Result Run(RhinoDoc doc, RunMode mode)
    {
        Form form = new Form();
        form.Title = "Constraint Editor Test";
        form.ShowInTaskbar = false;
        form.Minimizable = false;
        form.Maximizable = false;
        form.MinimumSize = new Size(300, 300);
        form.Content = new Editor(null);

        form.Owner = RhinoEtoApp.MainWindow;
        // Show returns at once, so Run reports success while the window stays open.
        form.Show();

        return Result.Success;
    }

    private void TestFrameF(RhinoDoc doc)
    {
        // Construct rectangle
        AngledRectangleF r = new(new LineF(-10, -10, 20, 30), 5, 20);

        // Add lines to the Rhino doc
        doc.Objects.AddPolyline(new Point3d[] { r.A.To3d(), r.B.To3d(), r.C.To3d(), r.D.To3d(), r.A.To3d() });

        doc.Objects.AddTextDot("A", r.A.To3d());
        doc.Objects.AddTextDot("B", r.B.To3d());
        doc.Objects.AddTextDot("C", r.C.To3d());
        doc.Objects.AddTextDot("D", r.D.To3d());

        // Compute some points within the rectangle
        Random rand = new(1);

        for (int i = 0; i < 10000; i++)
        {
            double x = rand.NextDouble(-50, 50);
            double y = rand.NextDouble(-50, 50);

            // Coordinates are narrowed to float because the rectangle test takes a
            // single-precision PointF.
            PointF pt = new((float)x, (float)y);
            if (r.Contains(pt))
            {
                doc.Objects.AddPoint(pt.To3d());
            }
        }

        // One redraw after all additions avoids repainting per object.
        doc.RedrawAndReturnImmediately();
    }
}
