/*
 * Builds a new parallel-projection viewport from a camera point, a target point, explicit
 * horizontal and vertical frustum intervals and a tilt angle. AddInputs declares five inputs whose
 * order matches the indices 0 to 4 that Process reads. Process assembles the viewport in a fixed
 * sequence of camera location, direction, target, frustum and finally the tilted up vector, then
 * outputs it.
 */
namespace DisplayComponents
{
    /// <summary>
    /// Represents a Grasshopper component that creates a parallel view with advanced properties.
    /// </summary>
    [Author("ObleDor")]
    [IoId("00000000-05b8-4aca-81ec-b68b38566890")]
    public sealed class CreateComplexParallelView : Component
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CreateComplexParallelView"/> class.
        /// </summary>
        public CreateComplexParallelView()
            : base(new Nomen("Parallel View Complex", "Create a parallel view projection from advanced properties.", "Display", "View"))
        {
        }

        /// <inheritdoc/>
        public CreateComplexParallelView(IReader reader)
            : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            _ = inputs.AddPoint("Camera", "Pc", "Location of view point.", Access.Item).Set(new Rhino.Geometry.Point3d(50, 50, 20));
            _ = inputs.AddPoint("Target", "Pt", "Location of target point.", Access.Item).Set(Rhino.Geometry.Point3d.Origin);

            // Both point inputs are marked visible so the camera and target locations can be
            // shown.
            inputs[0].Display = ObjectDisplay.Visible;
            inputs[1].Display = ObjectDisplay.Visible;

            // The default frustum spans 100 by 60 model units, centred on the view axis, which is
            // a 5:3 width-to-height ratio.
            _ = inputs.AddInterval("Frustum Width", "Wi", "Horizontal range of the parallel frustum box in model units.", Access.Item).Set(new Rhino.Geometry.Interval(-50, 50));
            _ = inputs.AddInterval("Frustum Height", "Hg", "Vertical range of the parallel frustum box in model units.", Access.Item).Set(new Rhino.Geometry.Interval(-30, 30));
            _ = inputs.AddAngle("Tilt Angle", "An", "Camera tilt angle around the view-target axis.", Access.Item).Set(Grasshopper2.Types.Numeric.Angle.FromDegrees(0));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            _ = outputs.AddView("View", "Vw", "Parallel view with complex properties.");
        }

        protected override void Process(IDataAccess access)
        {
            _ = access.GetItem(0, out Rhino.Geometry.Point3d camera);
            _ = access.GetItem(1, out Rhino.Geometry.Point3d target);
            _ = access.GetItem(2, out Rhino.Geometry.Interval rangeX);
            _ = access.GetItem(3, out Rhino.Geometry.Interval rangeY);
            _ = access.GetItem(4, out Grasshopper2.Types.Numeric.Angle tilt);

            // Parallel mode is set first, so the camera and frustum calls below act on a parallel
            // viewport.
            Rhino.DocObjects.ViewportInfo view = new()
            {
                IsParallelProjection = true
            };
            view.SetCameraLocation(camera);
            // The direction is target minus camera, so its length equals the distance between the
            // two points.
            view.SetCameraDirection(target - camera);
            view.TargetPoint = target;
            // The interval ends are used directly as the left, right, bottom and top edges, so
            // off-centre intervals give an off-centre frame. Near 0.1 and far 1000 are fixed
            // regardless of how far the target is.
            view.SetFrustum(rangeX.Min, rangeX.Max, rangeY.Min, rangeY.Max, 0.1, 1000);
            // The up vector is derived from the camera position, the view direction and the tilt
            // in radians, so a tilt of 0 gives the untilted up direction.
            view.SetCameraUp(Rhino.DocObjects.ViewportInfo.CalculateCameraUpDirection(camera, target - camera, tilt.Radians));

            access.SetItem(0, view);
        }
    }
}
