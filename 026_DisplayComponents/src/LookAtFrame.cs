/*
 * Builds a perspective viewport whose camera sits at a given point and whose frustum edges pass
 * through a rectangle's corners, and reports the equivalent lens length. Process drops a
 * perpendicular from the camera onto the rectangle's plane to get the view direction and target.
 * It then builds a camera frame that keeps the rectangle's Y axis as the up direction. Finally it
 * projects the four corners onto the near plane and uses their extremes as a possibly off-centre
 * frustum.
 */
namespace DisplayComponents
{
    /// <summary>
    /// Represents a Grasshopper component that creates a view to the specified frame rectangle.
    /// </summary>
    [Author("ObleDor")]
    [IoId("00000000-5cbd-497e-81b7-96a8fd72b391")]
    public sealed class LookAtFrame : Component
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LookAtFrame"/> class.
        /// </summary>
        public LookAtFrame()
            : base(new Nomen("Look At Frame", "Create a perspective view anchored at a camera location which exactly covers a rectangular frame.", "Display", "View", 0))
        {
        }

        /// <inheritdoc/>
        public LookAtFrame(IReader reader)
            : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            // The default frame lies in the world XZ plane, 60 wide and 30 tall, rising from the
            // origin. The default camera at (0, -50, 15) is 50 units in front of it.
            Rhino.Geometry.Rectangle3d defaultFrame = new(new Rhino.Geometry.Plane(Rhino.Geometry.Point3d.Origin, Rhino.Geometry.Vector3d.XAxis, Rhino.Geometry.Vector3d.ZAxis), new Rhino.Geometry.Interval(-30, 30), new Rhino.Geometry.Interval(0, 30));

            _ = inputs.AddRectangle("Frame", "Fr", "Framing rectangle of the view.", Access.Item).Set(defaultFrame);
            _ = inputs.AddPoint("Camera", "Pc", "Location of view point.", Access.Item).Set(new Rhino.Geometry.Point3d(0, -50, 15));

            inputs[0].Display = ObjectDisplay.Visible;
            inputs[1].Display = ObjectDisplay.Visible;
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            _ = outputs.AddView("View", "Vw", "View looking at the frame.");
            _ = outputs.AddNumber("Lens Length", "Ll", "The effective lens length of the resulting view.");
        }

        protected override void Process(IDataAccess access)
        {
            _ = access.GetItem(0, out Rhino.Geometry.Rectangle3d frame);
            _ = access.GetItem(1, out Rhino.Geometry.Point3d camera);

            // ----- Normalise the target vector ----- //

            Rhino.Geometry.Point3d targetPoint = frame.Plane.ClosestPoint(camera);
            // The target is the foot of the perpendicular, so camDir follows the plane normal and
            // targetDist is the camera's distance to the plane. With the defaults, the target is
            // (0, 0, 15) and the distance is 50.
            Rhino.Geometry.Vector3d camDir = targetPoint - camera;
            double targetDist = camDir.Length;

            // Below 0.001 units the camera lies practically on the plane and no view direction can
            // be derived. The component reports an error and outputs nothing.
            if (targetDist < 0.001)
            {
                access.AddError("Coincident Frame", "View point is too close to frame plane.");
                return;
            }

            camDir.Unitize();

            // ----- Orient camera axes ----- // 

            Rhino.Geometry.Vector3d camY = frame.Plane.YAxis;
            // camDir is normal to the plane and Y lies in it, so the two are perpendicular and
            // camX is the frame's X axis up to sign. With the defaults it is world X.
            Rhino.Geometry.Vector3d camX = Rhino.Geometry.Vector3d.CrossProduct(camDir, camY);
            camX.Unitize();

            // Up is recomputed from right and direction to give an orthonormal frame. With the
            // defaults this is world Z.
            camY = Rhino.Geometry.Vector3d.CrossProduct(camX, camDir);
            camY.Unitize();

            // ----- Calculate the maximum FOV from the camera - frame corners ----- // 

            double nearClip = 0.01 * targetDist;
            // The clipping planes sit at 1% and 10 times the plane distance, which is 0.5 and 500
            // for the defaults.
            double farClip = 10 * targetDist;

            // The rectangle's polyline repeats its first corner at the end, so only the first four
            // points are used.
            Rhino.Geometry.Point3d[] pts = frame.ToPolyline().ToArray();
            double[] dotsX = new double[4];
            double[] dotsY = new double[4];
            double[] dotsZ = new double[4];

            for (int i = 0; i < 4; i++)
            {
                Rhino.Geometry.Vector3d v = pts[i] - camera;

                // These are the camera-space coordinates of each corner: right, up and depth.
                dotsX[i] = v * camX;
                dotsY[i] = v * camY;
                dotsZ[i] = v * camDir;
            }

            double[] normX = new double[4];
            double[] normY = new double[4];

            for (int i = 0; i < 4; i++)
            {
                // The perspective divide scales each corner onto the near plane. The default
                // corner (-30, 0, 0) has offsets x -30, y -15 and depth 50, so with near 0.5 it
                // maps to (-0.3, -0.15).
                double scale = nearClip / dotsZ[i];

                normX[i] = dotsX[i] * scale;
                normY[i] = dotsY[i] * scale;
            }

            // The extremes become the frustum edges, which are off-centre when the camera is not
            // opposite the rectangle's centre. The defaults give -0.3 to 0.3 horizontally and
            // -0.15 to 0.15 vertically.
            double framedNormLeft = normX.Min();
            double framedNormRight = normX.Max();
            double framedNormBottom = normY.Min();
            double framedNormTop = normY.Max();

            Rhino.DocObjects.ViewportInfo view = new()
            {
                IsPerspectiveProjection = true
            };
            view.SetCameraLocation(camera);
            view.SetCameraDirection(camDir);
            view.SetCameraUp(camY);
            view.TargetPoint = targetPoint;
            view.SetFrustum(framedNormLeft, framedNormRight, framedNormBottom, framedNormTop, nearClip, farClip);

            // ----- Calculate the effective lens length ----- // 

            double viewRadians = Math.Atan((framedNormRight - framedNormLeft) / (2 * nearClip));
            // viewRadians is the half-angle from half the frustum width, so the lens length works
            // out to 18 / tan(half-angle) for a 36 mm sensor. With the defaults, 0.3 / 0.5 gives a
            // tangent of 0.6, so the lens length is 36 / 1.2 = 30.
            double lensLength = 36 / (2 * Math.Tan(viewRadians));

            access.SetItem(0, view);
            // The lens length output is rounded to one decimal.
            access.SetItem(1, Math.Round(lensLength, 1));
        }
    }
}
