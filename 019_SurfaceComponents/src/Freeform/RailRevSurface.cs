/*
 * Revolves a profile curve around an axis line while a rail curve sets the radius around that
 * axis, producing a NURBS surface returned as a Brep. Process converts the profile and rail with
 * CurveBroker and checks them and the axis, stopping with an error at the first invalid input. It
 * then builds the surface, and afterward splits faces at kinks, using the angular tolerance within
 * a clamped range.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using static Grasshopper2.Prose;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace SurfaceComponents.Freeform
{
    [IoId("00000000-573d-4510-bf08-3bdb7529a128")]
    [Author("EvvaLia")]
    public sealed class RailRevSurface : Grasshopper2.Components.Component, IPinCushion
    {
        #region Classes
        public RailRevSurface() : base(new Nomen(name: "Rail Rev Surface",
                                                 info: "Create a surface of revolution by sweeping a profile curve along a rail curve.",
                                                 chapter: "Surface",
                                                 section: "Freeform",
                                                 slot: 3, rank: Rank.Important))
        { }
        public RailRevSurface(IReader reader) : base(reader)
        { }
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddCurve("Profile Curve", "Pr", "Profile curve.").Set(new Arc(new Point3d(1, 0, -1), new Point3d(0.6, 0, 0), new Point3d(1, 0, 1)));
            inputs.AddCurve("Rail Curve", "Rl", "Rail curve for revolution.").Set(Polyline.CreateInscribedPolygon(new Circle(new Plane(new Point3d(0, 0, 1), Vector3d.ZAxis), 1), 5));
            inputs.AddLine("Axis", "Ax", "Axis of revolution.").Set(new Line(new Point3d(0, 0, -1), Vector3d.ZAxis, 2));
            inputs.AddBoolean("Scale", "Sc", "If true, the surface will be locally scaled.").Set(false);
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddSurface("Rev Surface", "Sf", "Surface of revolution from profile curve and sweep rail.");
        }
        /// <summary>
        /// Angular tolerance is the only pin listed; it supplies the angle read through
        /// GetTolerance in Process.
        /// </summary>
        IEnumerable<Guid> IPinCushion.SupportedPins
        {
            get
            {
                yield return AngularTolerancePin.Id;
            }
        }
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out object inputProfile);
            access.GetItem(1, out object inputRail);
            access.GetItem(2, out Line inputAxis);
            access.GetItem(3, out bool scale);
            Angle tolerance = default;
            access.GetTolerance(out tolerance);

            // Profile curve
            Curve profile = CurveBroker.ToRhinoCurve(inputProfile);
            // A null or invalid profile stops processing at once, so the rail and axis are not
            // examined.
            if (profile is null || !profile.IsValid)
            {
                access.AddError($"The '{access.NameIn(0)}' input is not a valid curve.", $"Only data which can be converted into a valid Rhino curve can be used as the profile for a surface of revolution.");
                return;
            }

            // Rail curve
            Curve rail = CurveBroker.ToRhinoCurve(inputRail);
            if (rail is null || !rail.IsValid)
            {
                access.AddError($"The '{access.NameIn(1)}' input is not a valid curve.", $"Only data which can be converted into a valid Rhino curve can be used as the rail for a surface of revolution.");
                return;
            }

            // Axis
            if (!inputAxis.IsValid)
            {
                access.AddError($"The '{access.NameIn(2)}' input is not a valid line.", $"The axis for the surface of revolution must be a valid line.");
                return;
            }

            // Revolve
            Rhino.Geometry.NurbsSurface surface = Rhino.Geometry.NurbsSurface.CreateRailRevolvedSurface(profile, rail, inputAxis, scale);
            if (surface is null)
                access.AddError($"Failed revolved surface creation.", $"Surface creation failed for unknown reasons.");
            else
            {
                Brep brep = surface.ToBrep();
                if (brep is not null)
                {
                    // The angular tolerance is clamped to between 0.1 and 2 degrees, in radians,
                    // e.g. 5 degrees becomes 2 and 0.01 becomes 0.1, before faces are split at
                    // kinks. The true argument asks for the Brep to be compacted afterward.
                    brep.Faces.SplitKinkyFaces(RhinoMath.Clamp(tolerance.Radians, RhinoMath.ToRadians(0.1), RhinoMath.ToRadians(2)), true);

                    access.SetItem(0, brep);
                }
            }
        }
        #endregion
    }
}
