/*
 * Declares three enums for describing a Rhino viewport: its projection kind, the coordinate system
 * a location is expressed in, and which view property to report. Each member carries UiName,
 * UiInfo and UiTint attributes for its label, description and colour. The file holds no logic.
 */
using System;
using System.Threading.Tasks;

using Eto;
using Eto.Drawing;

using Rhino.Geometry;
using Rhino.Display;

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Display;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Types;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Fields;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Icon;


namespace DisplayComponents
{
    /// <summary>
    /// Separates parallel projection from perspective, and splits perspective by its number of
    /// vanishing points: two or three.
    /// </summary>
    public enum ViewProjection
    {
        [UiName("Parallel")]
        [UiInfo("")]
        [UiTint("Blue5")]
        Parallel,

        [UiName("Perspective 2")]
        [UiInfo("Perspective projection with two vanishing points.")]
        [UiTint("Cyan5")]
        Perspective2,

        [UiName("Perspective 3")]
        [UiInfo("Perspective projection with three vanishing points.")]
        [UiTint("Lime5")]
        Perspective3,
    }

    /// <summary>
    /// Frustum coordinates live in the trapezoidal view volume. Clip coordinates map that volume
    /// onto a box spanning -1 to 1.
    /// </summary>
    public enum ViewSystem
    {
        [UiInfo("Coordinates in world XYZ space.")]
        [UiTint("Blue5")]
        World,

        [UiInfo("Coordinates in the frustum trapezoid.")]
        [UiTint("Cyan5")]
        Frustum,

        [UiInfo("Normalised coordinates in the $[-1,1]$ Z-depth box.")]
        [UiTint("Yellow6")]
        Clip
    }

    /// <summary>
    /// Tints group related members: Lime for the projection, Cyan for locations and directions,
    /// Orange for the lens and angles, Yellow for the aspect and frustum planes.
    /// </summary>
    public enum VProperty
    {
        [UiName("Projection")]
        [UiInfo("A description of the projection type.")]
        [UiTint("Lime6")]
        Projection,


        [UiName("Camera")]
        [UiInfo("Location of the camera.")]
        [UiTint("Cyan4")]
        CameraLocation,

        [UiName("Target")]
        [UiInfo("Location of the target.")]
        [UiTint("Cyan5")]
        TargetLocation,

        [UiName("Centre")]
        [UiInfo("Middle of the frustum.")]
        [UiTint("Cyan6")]
        FrustumCentre,

        [UiName("Direction")]
        [UiInfo("Direction of the camera.")]
        [UiTint("Cyan7")]
        CameraDirection,

        [UiName("Up")]
        [UiInfo("Upwards direction.")]
        [UiTint("Cyan8")]
        UpDirection,

        [UiName("Lens length")]
        [UiInfo("Lens length for a canonical 35mm camera.")]
        [UiTint("Orange3")]
        LensLength,

        /// <summary>
        /// Each angle is a half angle. For example, a full 90° left-to-right view gives a
        /// HorizontalAngle of 45°, and CanonicalAngle is half of whichever view angle is narrower.
        /// </summary>
        [UiName("Canonical Angle")]
        [UiInfo("Half the narrowest view angle.")]
        [UiTint("Orange4")]
        CanonicalAngle,

        [UiName("Horizontal Angle")]
        [UiInfo("Half of the left-to-right angle.")]
        [UiTint("Orange5")]
        HorizontalAngle,

        [UiName("Vertical Angle")]
        [UiInfo("Half of the top-to-bottom angle.")]
        [UiTint("Orange6")]
        VerticalAngle,

        /// <summary>
        /// Width divided by height; for example, a 1600 by 900 frustum gives about 1.78.
        /// </summary>
        [UiName("Aspect")]
        [UiInfo("The aspect of the frustum width:height.")]
        [UiTint("Yellow3")]
        FrustumAspect,

        /// <summary>
        /// These six members name the planes that bound the frustum on each side.
        /// </summary>
        [UiName("Bottom Plane")]
        [UiInfo("The bottom plane of the frustum.")]
        [UiTint("Yellow4")]
        FrustumBottom,

        [UiName("Top Plane")]
        [UiInfo("The top plane of the frustum.")]
        [UiTint("Yellow5")]
        FrustumTop,

        [UiName("Left Plane")]
        [UiInfo("The left plane of the frustum.")]
        [UiTint("Yellow6")]
        FrustumLeft,

        [UiName("Right Plane")]
        [UiInfo("The right plane of the frustum.")]
        [UiTint("Yellow7")]
        FrustumRight,

        [UiName("Near Plane")]
        [UiInfo("The near plane of the frustum.")]
        [UiTint("Yellow8")]
        FrustumNear,

        [UiName("Far Plane")]
        [UiInfo("The far plane of the frustum.")]
        [UiTint("Yellow9")]
        FrustumFar,
    }
}
