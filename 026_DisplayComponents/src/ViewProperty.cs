/*
 * Reports one chosen property of a view, such as its projection kind, camera and target points,
 * direction vectors, lens and field angles, or frustum planes. The output type depends on the
 * property chosen. Properties that make no sense for parallel views raise a warning but still
 * produce a value.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Components.Standard;
using Grasshopper2.UI;
using Rhino.DocObjects;
using Rhino.Geometry;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Types.Numeric;
using GrasshopperIO;
namespace DisplayComponents
{
    /// <summary>
    /// View Property.
    /// </summary>
    [IoId("00000000-2a4e-48d9-b3be-c4a368e80d37")]
    [Author("ObleDor")]
    public sealed class ViewProperty : Component
    {
        /// <summary/>
        public ViewProperty() : base(new Nomen("View Property", "Compute a given property of a view.", "Display", "View", 10, Rank.Obscure)) { }
        /// <summary/>
        public ViewProperty(IReader reader) : base(reader) { }
        /// <inheritdoc/>
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddView("View", "Vw", "View to zoom.");
            inputs.AddEnum<VProperty>("Property", "Pr", "Property to measure.", VProperty.CameraLocation);
        }
        /// <inheritdoc/>
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Property", "Pr", "Requested view property. The type will depend on the property.");
        }
        /// <inheritdoc/>
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out ViewportInfo view);
            access.GetItem(1, out VProperty property);
            // An enum value with no case leaves the output unset.
            switch (property)
            {
                case VProperty.Projection:
                    // The checks run in order, so only the first matching projection kind is
                    // reported, and "Unknown" covers any view that matches none of them.
                    if (view.IsParallelProjection)
                        access.SetItem(0, "Parallel");
                    else if (view.IsPerspectiveProjection)
                        access.SetItem(0, "Perspective");
                    else if (view.IsTwoPointPerspectiveProjection)
                        access.SetItem(0, "Two-point perspective");
                    else
                        access.SetItem(0, "Unknown");
                    break;
                case VProperty.CameraLocation:
                    access.SetItem(0, view.CameraLocation);
                    break;
                case VProperty.TargetLocation:
                    access.SetItem(0, view.TargetPoint);
                    break;
                case VProperty.FrustumCentre:
                    access.SetItem(0, view.FrustumCenter);
                    break;
                case VProperty.CameraDirection:
                    // Directions are output with an anchor in their metadata at the camera
                    // location, so a displayed vector starts at the camera rather than at the
                    // origin.
                    access.SetPear(0, Garden.Pear(view.CameraDirection, MetaData.Empty.Add(StandardNames.Display.Anchor, view.CameraLocation)));
                    break;
                case VProperty.UpDirection:
                    access.SetPear(0, Garden.Pear(view.CameraUp, MetaData.Empty.Add(StandardNames.Display.Anchor, view.CameraLocation)));
                    break;
                case VProperty.LensLength:
                    if (view.IsParallelProjection)
                        access.AddWarning("Meaningless Property", "Parallel views do not have meaningful lens lengths.");
                    // The lens length is output even for parallel views, after the warning.
                    access.SetItem(0, view.Camera35mmLensLength);
                    break;
                case VProperty.CanonicalAngle:
                    if (view.IsParallelProjection)
                        access.AddWarning("Meaningless Property", "Parallel views do not have meaningful camera angles.");
                    // CameraAngle is in radians; it is converted to degrees and wrapped as an
                    // Angle.
                    access.SetItem(0, Angle.FromDegrees(Rhino.RhinoMath.ToDegrees(view.CameraAngle)));
                    break;
                case VProperty.HorizontalAngle:
                    if (view.IsParallelProjection)
                        access.AddWarning("Meaningless Property", "Parallel views do not have meaningful camera angles.");
                    // GetCameraAngles yields half-diagonal, half-vertical and half-horizontal
                    // angles in radians; the third one is used here.
                    view.GetCameraAngles(out _, out _, out double thetaX);
                    access.SetItem(0, Angle.FromDegrees(Rhino.RhinoMath.ToDegrees(thetaX)));
                    break;
                case VProperty.VerticalAngle:
                    if (view.IsParallelProjection)
                        access.AddWarning("Meaningless Property", "Parallel views do not have meaningful camera angles.");
                    // The second out value, the vertical half-angle, is used here.
                    view.GetCameraAngles(out _, out double thetaY, out _);
                    access.SetItem(0, Angle.FromDegrees(Rhino.RhinoMath.ToDegrees(thetaY)));
                    break;
                case VProperty.FrustumAspect:
                    access.SetItem(0, view.FrustumAspect);
                    break;
                case VProperty.FrustumBottom:
                    // Each frustum boundary is output directly as a Plane taken from the view.
                    access.SetItem(0, view.FrustumBottomPlane);
                    break;
                case VProperty.FrustumTop:
                    access.SetItem(0, view.FrustumTopPlane);
                    break;
                case VProperty.FrustumLeft:
                    access.SetItem(0, view.FrustumLeftPlane);
                    break;
                case VProperty.FrustumRight:
                    access.SetItem(0, view.FrustumRightPlane);
                    break;
                case VProperty.FrustumNear:
                    access.SetItem(0, view.FrustumNearPlane);
                    break;
                case VProperty.FrustumFar:
                    access.SetItem(0, view.FrustumFarPlane);
                    break;
            }
        }
    }
}
