/*
 * Builds a bending deformation from an arc and outputs it on each solution. When a shape is also
 * supplied, that shape is deformed by the bend and output as well. The arc sets where the bend
 * starts, its length and its angles.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace TransformComponents.Exotic
{
    [IoId("00000000-7fa7-4294-a1fe-ed38c3480fcd")]
    [Author("ObleDor")]
    public sealed class BendDeform : Component, IPinCushion
    {
        #region Constructors

        public BendDeform()
          : base(new Nomen("Bend Deform", "Create a bending deformation. If an input shape is provided, it will be deformed accordingly.",
              "Transform", "Exotic", 10, Rank.Obscure))
        {
        }

        public BendDeform(IReader reader)
          : base(reader)
        {
        }

        #endregion

        #region Component

        protected override void AddInputs(InputAdder inputs)
        {
            // Allowed to be missing, so the component can still produce the deformation on its
            // own.
            inputs.AddGeneric("Shape", "Sh", "Optional shape to bend.", Access.Item, Requirement.MayBeMissing);
            // The default arc starts at (0,2,0) with an X-axis tangent and ends at (2,0,0). That
            // makes it a quarter circle of radius 2 about the world origin.
            inputs.AddArc("Bending Arc", "Ar", "Arc defining the start, length, and angles of the bending portion of the deformation.", Access.Item).Set(
                new Arc(new Point3d(0.0, 2.0, 0.0), Vector3d.XAxis, new Point3d(2.0, 0.0, 0.0))
            );
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Bent Shape", "Sh", "Shape with applied deformation.", Access.Item);
            // Written before any shape work, so this output is filled even when no shape arrives.
            outputs.AddDeform("Deformation", "Df", "Bending deformation.", Access.Item);
        }

        #endregion

        #region IPinCushion

        IEnumerable<Guid> IPinCushion.SupportedPins
        {
            get
            {
                yield return AbsoluteTolerancePin.Id;
            }
        }

        #endregion

        protected override void Process(IDataAccess access)
        {
            // Grab shape input.
            bool hasShape = access.GetIPear(0, out IPear shape);

            // Access inputs.
            access.GetItem(1, out Arc arc);

            // Actually calculate something.
            var deform = new Grasshopper2.Types.Shapes.BendDeform(arc);

            // Set output.
            access.SetItem(1, deform);

            // Transform input.
            if (hasShape)
            {
                // Inside this class the bare name BendDeform means the component itself, which is
                // why the deformation type above is fully qualified. The cast passes it to
                // TryTransform as a plain Deform.
                IPear material = access.TryTransform(shape, (Deform)deform);
                access.SetPear(0, material);
            }
        }
    }
}
