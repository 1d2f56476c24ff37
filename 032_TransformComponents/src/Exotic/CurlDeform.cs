/*
 * Builds a curl deformation around an axis curve and, when a shape is supplied, applies it to that
 * shape. The axis goes through a curve assistant that converts it to a Rhino curve. The generic
 * angle input may be a function, an Angle value, or a plain double or int. The branch that matches
 * decides both the angle value and the unit flag passed to the deform. Output 1 is set whenever
 * the axis converts, and output 0 only when a shape came in.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace TransformComponents.Exotic
{
    [Author("ObleDor")]
    [IoId("00000000-4271-4c3f-95e1-f530c25bddee")]
    public sealed class CurlDeform : Component, IPinCushion
    {
        public CurlDeform()
          : base(new Nomen("Curl Deform", "Create a curling deformation. Curling is similar to wringing, but with a curved axis. If an input shape is provided, it will be deformed accordingly.", "Transform", "Exotic", 10))
        { }

        public CurlDeform(IReader reader)
          : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
          inputs.AddGeneric("Shape", "Sh", "Optional shape to curl.", Access.Item, Requirement.MayBeMissing);
          inputs.AddCurve("Axis", "Ax", "Curling axis.").Set(new Circle(Plane.WorldXY, 10));
          inputs.AddGeneric("Angle", "An", "Either a global angle, or a function which defines a unique angle for every parameter along the axis curve.").Set(Angle.FromDegrees(45));
          inputs.AddBoolean("Degrees", "Dg", "If true, function values are interpreted to represent angular degrees. If false, it is assumed to be in radians.").Set(true);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
          outputs.AddGeneric("Curled Shape", "Sh", "Shape with applied deformation.");
          outputs.AddDeform("Deformation", "Df", "Curl deformation.");
        }

        /// <summary>
        /// The absolute tolerance pin is the only extra pin this component offers.
        /// </summary>
        IEnumerable<Guid> IPinCushion.SupportedPins
        {
          get
          {
            yield return AbsoluteTolerancePin.Id;
          }
        }

        protected override void Process(IDataAccess access)
        {
          // GetIPear reports false when the optional shape is absent, and that later skips output
          // 0.
          bool hasShape = access.GetIPear(0, out var shape);

          access.GetItemWithCurveAssistant(1, out var from, out var fromAstro);
          access.GetItem(2, out object angle);
          access.GetItem(3, out bool degrees);

          var axis = fromAstro.ConvertToRhinoCurve(from);
          // Returning here leaves both outputs unset for this iteration.
          if (axis is null)
          {
            access.AddError("Invalid Curve", "Axis data could not be converted into a valid curve.");
            return;
          }

          Deform deform = null;

          // A function angle takes the Degrees toggle as given, so its values are read as degrees
          // or radians according to that input.
          if (angle is Function function)
          {
            deform = new Grasshopper2.Types.Shapes.CurlDeform(axis, function, degrees);
          }
          else if (angle is Angle a)
          {
            // An Angle carries its own unit, so the Degrees input is ignored here. Grade, degree
            // and seximal kinds are handed over as degrees with the flag true, and every other
            // kind as radians with the flag false. The default 45-degree Angle arrives as 45 with
            // true.
            switch (a.Kind)
            {
              case AngleKind.Grade:
              case AngleKind.Degree:
              case AngleKind.Seximal:
                deform = new Grasshopper2.Types.Shapes.CurlDeform(axis, a.Degrees, true);
                break;

              default:
                deform = new Grasshopper2.Types.Shapes.CurlDeform(axis, a.Radians, false);
                break;
            }
          }
          else if (angle is double num)
          {
            // A bare number has no unit, so the toggle decides: 45 means 45 degrees when Degrees
            // is true and 45 radians when it is false.
            deform = new Grasshopper2.Types.Shapes.CurlDeform(axis, num, degrees);
          }
          else if (angle is int num2)
          {
            // A boxed int does not match the double pattern, so it needs its own branch.
            deform = new Grasshopper2.Types.Shapes.CurlDeform(axis, num2, degrees);
          }

          // If the angle matched none of the four branches, deform is still null at this point.
          access.SetItem(1, deform);

          // The shape is deformed only after the deformation itself has been published.
          if (hasShape)
            access.SetPear(0, access.TryTransform(shape, deform));
        }
    }
}
