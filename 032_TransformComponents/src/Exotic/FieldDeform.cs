/*
 * Wraps a vector field into a deformation and optionally deforms a shape with it. The Motion input
 * is optional; when it is missing, NaN is passed to FieldDeform in its place, and that type
 * decides how to treat the missing magnitude. The deformation goes to output 1, and the bent shape
 * to output 0 only when a shape came in.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Conversion;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace TransformComponents.Exotic
{
    [Author("ObleDor")]
    [IoId("00000000-5413-4b3f-8ecc-292f0de3d496")]
    public sealed class FieldDeform : Component, IPinCushion
    {
        public FieldDeform()
          : base(new Nomen("Field Deform", "Create a vector field deformation. If an input shape is provided, it will be deformed accordingly.", "Transform", "Exotic", 10))
        { }

        public FieldDeform(IReader reader)
          : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
          inputs.AddGeneric("Shape", "Sh", "Optional shape to deform.", Access.Item, Requirement.MayBeMissing);
          // The default is a simplex-noise vector field on world XY, so the component works with
          // nothing wired in.
          inputs.AddField("Field", "Fl", "Vector field.").Set(new SimplexVectorField(Plane.WorldXY, 1, 0.5, 0.5, 4, 0.5));
          inputs.AddNumber("Motion", "Mt", "Optional magnitude of particle motion through the field.", Access.Item, Requirement.MayBeMissing);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
          outputs.AddGeneric("Bent Shape", "Sh", "Shape with applied deformation.");
          outputs.AddDeform("Deformation", "Df", "Field deformation.");
        }

        IEnumerable<Guid> IPinCushion.SupportedPins
        {
          get
          {
            yield return AbsoluteTolerancePin.Id;
          }
        }

        protected override void Process(IDataAccess access)
        {
          bool hasShape = access.GetIPear(0, out var shape);
          access.GetItem(1, out Field field);

          double speed;
          // GetItem returns false when Motion is missing. NaN is used instead of zero because zero
          // would be a real magnitude.
          if (!access.GetItem(2, out speed))
            speed = double.NaN;

          // The field is passed as read, with no check before construction.
          var deform = new Grasshopper2.Types.Shapes.FieldDeform(field,speed);
          access.SetItem(1, deform);

          // Without a shape only the deformation is produced, and output 0 stays empty.
          if (hasShape)
            access.SetPear(0, access.TryTransform(shape, deform));
        }
    }
}
