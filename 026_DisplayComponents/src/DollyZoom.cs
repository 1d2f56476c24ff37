/*
 * Refits a copy of a viewport so that a given box fills it, using DollyExtents on the box as seen
 * from the camera. CameraBox re-expresses the box corners in camera coordinates (right, up, depth)
 * and returns their axis-aligned bounds. Process rejects those bounds when they are invalid or lie
 * entirely at or behind the camera. Otherwise it passes them to DollyExtents on the copy.
 */
namespace DisplayComponents
{
    /// <summary>
    /// Represents a Grasshopper component that modifies a view's horizontal FOV and position
    /// as if the camera had physically moved.
    /// </summary>
    [Author("ObleDor")]
    [IoId("00000000-d2f8-4a53-9845-c0e1028de5d4")]
    public sealed class DollyZoom : Component
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DollyZoom"/> class.
        /// </summary>
        public DollyZoom()
            : base(new Nomen("Dolly Zoom", "Perform a dolly zoom transformation on a view.", "Display", "View", 10, (Rank)(-1)))
        {
        }

        /// <inheritdoc/>
        public DollyZoom(IReader reader)
            : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            _ = inputs.AddView("View", "Vw", "View to zoom.");
            // The default box lies on the world XY plane and is 20 by 10 by 2 units.
            _ = inputs.AddBox("Bounding Box", "Bx", "Bounding box to encompass.").Set(new Rhino.Geometry.Box(Rhino.Geometry.Plane.WorldXY, new Rhino.Geometry.Interval(-10, 10), new Rhino.Geometry.Interval(-5, 5), new Rhino.Geometry.Interval(0, 2)));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            _ = outputs.AddView("View", "Vw", "Zoomed view.");
        }

        protected override void Process(IDataAccess access)
        {
            _ = access.GetItem(0, out Rhino.DocObjects.ViewportInfo view);
            _ = access.GetItem(1, out Rhino.Geometry.Box box);

            view = new Rhino.DocObjects.ViewportInfo(view);
            Rhino.Geometry.BoundingBox camBox = CameraBox(view, box);

            // Max.Z is the largest depth along the view direction, so zero or less means no corner
            // is in front of the camera. In that case only an error is reported.
            if (!camBox.IsValid || camBox.Max.Z <= 0)
            {
                access.AddError("Invalid Box", "Box is invalid or behind camera.");
                return;
            }

            // The second argument is the border: 1.1 for parallel views and 0 for perspective
            // views.
            view.DollyExtents(camBox, view.IsParallelProjection ? 1.1 : 0);
            access.SetItem(0, view);
        }

        /// <summary>
        /// Maps the box into a camera-aligned frame whose axes are unit right, unit up and unit
        /// view direction. This lets the bounding box's Z range be read directly as depth in front
        /// of the camera.
        /// </summary>
        private static Rhino.Geometry.BoundingBox CameraBox(Rhino.DocObjects.ViewportInfo view, Rhino.Geometry.Box box)
        {
            Rhino.Geometry.Point3d[] corners = box.GetCorners();

            Rhino.Geometry.Point3d camLoc = view.CameraLocation;
            Rhino.Geometry.Vector3d camDir = view.CameraDirection;
            camDir.Unitize();
            Rhino.Geometry.Vector3d camUp = view.CameraUp;
            camUp.Unitize();
            // The right-hand axis is direction cross up, unitized so that the dot products below
            // give lengths in model units.
            Rhino.Geometry.Vector3d camX = Rhino.Geometry.Vector3d.CrossProduct(camDir, camUp);
            camX.Unitize();

            for (int i = 0; i < 8; i++)
            {
                // Each corner's offset from the camera is projected onto the three axes. For
                // example, a corner 10 units straight ahead becomes (0, 0, 10).
                Rhino.Geometry.Vector3d v = corners[i] - camLoc;
                double x = v * camX;
                double y = v * camUp;
                double z = v * camDir; // depth along view axis
                corners[i] = new Rhino.Geometry.Point3d(x, y, z);
            }

            // The bounds are axis-aligned in camera space, not world space.
            return new Rhino.Geometry.BoundingBox(corners);
        }
    }
}
