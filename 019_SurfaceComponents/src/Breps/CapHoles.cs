/*
 * Caps the planar holes of a surface, or fills a tube, and returns the input itself when it is
 * already closed, is a solid brep, cannot be converted, fails to cap or gains no cap. Process
 * tries the assistant's closed test first, then tubes, then conversion to a brep for RhinoCommon's
 * CapPlanarHoles. The two tolerance pins supply its tolerances: the linear one drives capping and
 * the angular one, clamped, the splitting of kinked faces afterwards.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;

namespace SurfaceComponents.Breps
{
    [IoId("00000000-acbc-44e7-a69d-d2dda5760169")]
    [Author("ExampleAuthor")]
    public sealed class CapHoles : Component, IPinCushion
    {
        public CapHoles()
        : base(new Nomen("Cap Holes", "Cap all planar holes in a surface.", "Surface", "Modifier", 2, Rank.Vital))
        { }

        public CapHoles(IReader reader)
            : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            // The default input is a 4 by 4 by 4 box centred on the origin with its last face
            // removed, leaving one square planar hole to cap; Compact drops the elements the
            // removed face leaves unreferenced.
            Brep open = Brep.CreateFromBox(new Box(new BoundingBox(new Point3d(-2.0, -2.0, -2.0), new Point3d(2.0, 2.0, 2.0))));
            open.Faces.RemoveAt(open.Faces.Count - 1);
            open.Compact();
            inputs.AddSurface("Surface", "Sf", "Surface to cap.").Set(open);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddSurface("Surface", "Sf", "Surface with capped holes.");
        }

        #region Solution
        /// <summary>
        /// Declares the two tolerance pins whose values GetTolerance reads in Process.
        /// </summary>
        IEnumerable<Guid> IPinCushion.SupportedPins
        {
            get
            {
                yield return AbsoluteTolerancePin.Id;
                yield return AngularTolerancePin.Id;
            }
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItemWithSurfaceAssistant(0, out object surface, out var assistant);
            access.GetTolerance(out double tolerance);
            Angle angular = default;
            access.GetTolerance(out angular);

            if (assistant.IsClosed(surface))
            {
                access.SetItem(0, surface);
                return;
            }

            // A tube is closed by giving it an unlimited wall thickness.
            if (surface is Grasshopper2.Types.Shapes.Tube tube)
            {
                tube = tube.WithWall(double.PositiveInfinity);
                access.SetItem(0, tube);
                return;
            }

            // Capping needs a brep. A solid one is already as capped as it gets.
            Brep? brep = assistant.ConvertToBrep(surface);
            if (brep is null)
            {
                access.AddError("Unsupported Surface", "This surface type is not supported.");
                access.SetItem(0, surface);
                return;
            }
            if (brep.IsSolid)
            {
                access.SetItem(0, surface);
                return;
            }

            // Never modify the input itself, and pass it through as-is when nothing gets capped.
            if (ReferenceEquals(surface, brep))
            {
                // Duplicated only when the converted brep is the input object itself, so nothing
                // done to this brep can alter the caller's data.
                brep = brep.DuplicateBrep();
            }

            int faces = brep.Faces.Count;
            Brep? capped = brep.CapPlanarHoles(tolerance);
            if (capped is null)
            {
                access.AddError("Capping Failed.", "The capping operation failed for unknown reasons.");
                access.SetItem(0, surface);
                return;
            }

            // An unchanged face count means CapPlanarHoles added no cap, so the original surface
            // is returned rather than the copy.
            int capping = capped.Faces.Count;
            if (faces == capping)
            {
                access.SetItem(0, surface);
                return;
            }

            // Make sure the solid points outwards.
            if (capped.SolidOrientation == BrepSolidOrientation.Inward)
            {
                capped.Flip();
            }

            // The angular tolerance is clamped to 0.1–2 degrees before splitting kinked faces: a 5
            // degree tolerance is used as 2 degrees, 0.01 degrees as 0.1, and 1 degree unchanged.
            capped.Faces.SplitKinkyFaces(RhinoMath.Clamp(angular.Radians, RhinoMath.ToRadians(0.1), RhinoMath.ToRadians(2.0)));
            access.SetItem(0, capped);
        }
        #endregion

    }
}
