/*
 * Builds an architectural arch inside a rectangle: the arch curve, the two column lines under it
 * and a silhouette joining them. CreateArch clamps the shape angle to 0.001°–180° and dispatches
 * on ArchType to a builder that draws in local XY, with the base on y = 0 from x = 0 to x = width
 * and the top at y = height. Each builder returns the arch plus a left column c0 and right column
 * c1 from y = 0 up to the arch ends. Process maps that frame onto the rectangle. Many builders
 * fall back to CreateRound when the angle reaches 180° or a denominator degenerates.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace CurveComponents.Arcs;

[IoId("00000000-abce-41aa-962c-44aa0e41d979")]
[Author("ObleDor")]
public sealed class ArchInRectangle : Component
{
    /// <summary>
    /// Lower clamp for the shape angle in degrees, keeping the angle strictly positive for the
    /// angle-based builders.
    /// </summary>
    private const double _minShapeAngleDegrees = 0.001;

    public ArchInRectangle()
        : base(new Nomen("Arch In Rectangle", "Create an architectural arch inside a rectangle.", "Curve", "Conic", 50, Rank.Normal))
    {
    }

    public ArchInRectangle(IReader reader)
        : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
        // The default rectangle stands upright: its plane uses world X for the width and world Z
        // for the height, 5 wide and 10 tall.
        inputs.AddRectangle("Rectangle", "Rc", "Containing rectangle.").Set(new Rectangle3d(new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.ZAxis), 5.0, 10.0));
        inputs.AddEnum("Type", "Ty", "Arch type.", ArchType.Trefoil);
        inputs.AddAngle("Angle", "An", "Shape angle. 180° gives a round (or smoothest) arch; lower values give a sharper or more extreme shape. Clamped to the supported range for each type.").Set(Angle.FromDegrees(120.0));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddCurve("Arch", "Ar", "The arch curve.");
        outputs.AddLine("Left Column", "Cl", "The column line from the base to the left impost.");
        outputs.AddLine("Right Column", "Cr", "The column line from the base to the right impost.");
        outputs.AddCurve("Silhouette", "Sh", "The entire arc silhouette curve.");

        // Only the silhouette previews by default, since it already contains the arch and both
        // columns.
        outputs[0].Display = ObjectDisplay.Hidden;
        outputs[1].Display = ObjectDisplay.Hidden;
        outputs[2].Display = ObjectDisplay.Hidden;
    }

    protected override void Process(IDataAccess access)
    {
        access.GetItem(0, out Rectangle3d rectangle);
        access.GetItem(1, out ArchType type);
        access.GetItem(2, out Angle arc);

        CreateArch(type, rectangle.Width, rectangle.Height, arc, out Curve? arch, out Line column0, out Line column1);
        // The target plane has its origin at the rectangle's PointAt(0,0) corner with axes toward
        // PointAt(1,0) and PointAt(0,1), so local x follows the width and local y the height;
        // PlaneToPlane uses unit axes, so lengths stay in world units.
        Transform orient = Transform.PlaneToPlane(Plane.WorldXY, new Plane(rectangle.PointAt(0.0, 0.0), rectangle.PointAt(1.0, 0.0), rectangle.PointAt(0.0, 1.0)));
        arch!.Transform(orient);
        column0.Transform(orient);
        column1.Transform(orient);

        // The silhouette runs down the right column, along the base from the right foot to the
        // left foot, up the left column, then along the arch left to right, so it closes when the
        // arch ends on the right column's top.
        PolyCurve silhouette = new();
        AppendLine(silhouette, new Line(column1.To, column1.From));
        AppendLine(silhouette, new Line(column1.From, column0.From));
        AppendLine(silhouette, column0);
        // An invalid arch is left out, leaving the three line segments as an open polycurve.
        if (arch!.IsValid)
        {
            silhouette.Append(arch!);
        }

        access.SetItem(0, arch);
        access.SetItem(1, column0);
        access.SetItem(2, column1);
        access.SetItem(3, silhouette);
    }

    public static bool CreateArch(ArchType type, double width, double height, Angle angle, out Curve? arch, out Line c0, out Line c1)
    {
        // Example: 200° becomes 180° and −10° becomes 0.001°; Flat and Round ignore the angle.
        Angle clampedAngle = Angle.FromDegrees(Math.Min(180.0, Math.Max(_minShapeAngleDegrees, angle.Degrees)));

        switch (type)
        {
            case ArchType.Flat: return CreateFlat(width, height, out arch, out c0, out c1);
            case ArchType.Triangular: return CreateTriangular(width, height, clampedAngle, out arch, out c0, out c1);
            case ArchType.Round: return CreateRound(width, height, out arch, out c0, out c1);
            case ArchType.Segmental: return CreateSegmental(width, height, clampedAngle, out arch, out c0, out c1);
            case ArchType.Horseshoe: return CreateHorseshoe(width, height, clampedAngle, out arch, out c0, out c1);
            case ArchType.ThreePointed: return CreateTriplePointed(width, height, clampedAngle, out arch, out c0, out c1);
            case ArchType.Tudor: return CreateTudor(width, height, clampedAngle, out arch, out c0, out c1);
            case ArchType.Ogee: return CreateOgee(width, height, clampedAngle, out arch, out c0, out c1);
            case ArchType.Trefoil: return CreateTrefoil(width, height, clampedAngle, out arch, out c0, out c1);
            case ArchType.Cinquefoil: return CreateCinquefoil(width, height, clampedAngle, out arch, out c0, out c1);
            default:
                arch = null;
                // An ArchType outside the listed cases gives a null arch and default columns.
                c0 = c1 = default;
                return false;
        }
    }

    /// <summary>
    /// The columns span the full height and the arch is a straight lintel between their tops.
    /// </summary>
    private static bool CreateFlat(double width, double height, out Curve arch, out Line c0, out Line c1)
    {
        c0 = new Line(0.0, 0.0, 0.0, 0.0, height, 0.0);
        c1 = new Line(width, 0.0, 0.0, width, height, 0.0);
        arch = new LineCurve(c0.To, c1.To);
        return true;
    }

    /// <summary>
    /// Semicircle of radius width / 2 whose top touches height; for width 4 and height 10 the
    /// columns stop at y = 8 and the arc passes through (2, 10).
    /// </summary>
    private static bool CreateRound(double width, double height, out Curve arch, out Line c0, out Line c1)
    {
        double imposts = width / 2.0;
        c0 = new Line(0.0, 0.0, 0.0, 0.0, height - imposts, 0.0);
        c1 = new Line(width, 0.0, 0.0, width, height - imposts, 0.0);
        arch = new ArcCurve(new Arc(c0.To, new Point3d(imposts, height, 0.0), c1.To));
        return true;
    }

    private static bool CreateTriangular(double width, double height, Angle angle, out Curve arch, out Line c0, out Line c1)
    {
        double half = width / 2.0;
        // anglePeak is the apex angle of a triangle rising from the ground corners to the top,
        // 2·atan(half / height); a smaller apex would need columns of negative length. Zero height
        // forces 180°.
        double anglePeak = height > 0.0 ? 2.0 * Math.Atan2(half, height) : Math.PI;
        double angleApex = Math.Max(angle.Radians, anglePeak);
        // This value is the triangle's rise, half / tan(apex / 2). Example: width 4, height 10,
        // 90°: anglePeak ≈ 22.6°, rise = 2 / tan 45° = 2, so the columns end at y = 8.
        double columns = half / Math.Tan(angleApex * 0.5);
        c0 = new Line(0.0, 0.0, 0.0, 0.0, height - columns, 0.0);
        c1 = new Line(width, 0.0, 0.0, width, height - columns, 0.0);
        arch = new PolylineCurve([c0.To, new Point3d(half, height, 0.0), c1.To]);
        return true;
    }

    private static bool CreateSegmental(double width, double height, Angle angle, out Curve arch, out Line c0, out Line c1)
    {
        // Near 180° the segment is a full semicircle, which CreateRound draws.
        if (angle.Degrees >= 180.0 - 1e-6)
        {
            return CreateRound(width, height, out arch, out c0, out c1);
        }

        if (angle.Degrees < _minShapeAngleDegrees)
        {
            return CreateFlat(width, height, out arch, out c0, out c1);
        }

        // The angle is the arc's central angle, so the sagitta over a chord of width is (width /
        // 2)·tan(angle / 4). Example: width 4 at 120° gives offset 2·tan 30° ≈ 1.155.
        double alphaHalf = 0.5 * angle.Radians;
        double offset = width / 2.0 * Math.Tan(0.5 * alphaHalf);

        Point3d start = new(0.0, height - offset, 0.0);
        Point3d end = new(width, height - offset, 0.0);
        Point3d pinnacle = new(width / 2.0, height, 0.0);

        arch = new ArcCurve(new Arc(start, pinnacle, end));
        c0 = new Line(0.0, 0.0, 0.0, start.X, start.Y, 0.0);
        c1 = new Line(width, 0.0, 0.0, end.X, end.Y, 0.0);
        return true;
    }

    private static bool CreateHorseshoe(double width, double height, Angle angle, out Curve arch, out Line c0, out Line c1)
    {
        double half = width / 2.0;
        // heightRatio is how far the height exceeds a semicircle, measured in radii: (height −
        // width/2) / (width/2).
        double heightRatio = 2.0 * height / width - 1.0;

        double tau;
        if (heightRatio <= 0.0)
        {
            tau = 0.0;
        }
        else
        {
            // labelCap equals 1 / heightRatio, so tau = min(1, r, 1/r), which peaks at 1 when
            // height equals width.
            double aspectCap = 2.0 * height - width;
            double labelCap = aspectCap > 0.0 ? width / aspectCap : double.PositiveInfinity;
            tau = Math.Min(1.0, Math.Min(heightRatio, labelCap));
        }

        // kappa is how far, in radians, the arc runs below its horizontal diameter on each side:
        // π/2 − angle/2 (zero at 180°), capped by asin(tau) and just under π/2. Example: width 4,
        // height 10, 120°: tau = 0.25, cap ≈ 14.5°, angle term 30°, so kappa ≈ 14.5°.
        double kappaMax = Math.Min(Math.PI / 2.0 - 1e-4, Math.Asin(Math.Max(0.0, tau)));
        double kappaMin = Math.PI / 2.0 - 0.5 * angle.Radians;
        double kappa = Math.Max(0.0, Math.Min(kappaMin, kappaMax));

        const double kappaTolerance = 1e-6;
        // A negligible overhang is just a semicircle.
        if (kappa < kappaTolerance)
        {
            return CreateRound(width, height, out arch, out c0, out c1);
        }

        Circle circle = new(Plane.WorldXY, half);
        // The interval spans angles −kappa to π + kappa; reversing makes the arc run from its left
        // end to its right end, like the other builders.
        Arc big = new(circle, new Interval(-kappa, Math.PI + kappa));
        big.Reverse();

        BoundingBox bb = big.BoundingBox();
        double apex = Math.Max(0.0, big.MidPoint.Y);
        double naturalWidth = bb.Max.X - bb.Min.X;
        // Because the interval contains angles 0 and π, the box is normally the full diameter,
        // equal to width; the scale only widens a narrower box.
        if (naturalWidth < width)
        {
            Transform inflate = Transform.Scale(big.MidPoint, width / naturalWidth);
            big.Transform(inflate);
        }

        // Centres the arc on width / 2 and lifts its top to height.
        big.Transform(Transform.Translation(0.5 * width, height - apex, 0.0));

        Point3d bigStart = big.StartPoint;
        Point3d bigEnd = big.EndPoint;
        // Negating the start tangent makes both vectors point away from the arc, continuing the
        // curve downward past its ends.
        Vector3d tangentStart = -big.TangentAt(big.StartAngle);
        Vector3d tangentEnd = big.TangentAt(big.EndAngle);

        c0 = new Line(bigStart.X, bigStart.Y, 0.0, bigStart.X + tangentStart.X, bigStart.Y + tangentStart.Y, 0.0);
        c1 = new Line(bigEnd.X, bigEnd.Y, 0.0, bigEnd.X + tangentEnd.X, bigEnd.Y + tangentEnd.Y, 0.0);

        Line ground = new(0.0, 0.0, 0.0, width, 0.0, 0.0);
        // LineLine treats both lines as infinite, so the short tangent lines are extended to y =
        // 0; the columns then continue the arc's end tangents down to the ground.
        Intersection.LineLine(c0, ground, out _, out double groundParameter);
        Point3d leftFoot = ground.PointAt(groundParameter);
        Intersection.LineLine(c1, ground, out _, out groundParameter);
        Point3d rightFoot = ground.PointAt(groundParameter);

        c0 = new Line(leftFoot, bigStart);
        c1 = new Line(rightFoot, bigEnd);
        arch = new ArcCurve(big);
        return true;
    }

    private static bool CreateTriplePointed(double width, double height, Angle angle, out Curve arch, out Line c0, out Line c1)
    {
        // angleMin is the smallest apex angle whose rise half·cot(alpha/4) fits inside height,
        // i.e. 4·atan(half / height); zero height forces 180°.
        double angleMin = height > 0.0 ? 4.0 * Math.Atan2(width, 2.0 * height) : Math.PI;
        double alpha = Math.Min(Math.PI, Math.Max(angle.Radians, angleMin));

        const double apexTolerance = 1e-6;
        if (alpha >= Math.PI - apexTolerance)
        {
            return CreateRound(width, height, out arch, out c0, out c1);
        }

        double halfAlpha = 0.5 * alpha;
        double nApex = Math.Sin(halfAlpha);
        double mApex = Math.Cos(halfAlpha);

        double half = width / 2.0;
        // baseY is the rise of two arcs meeting at the apex; half·sin(alpha/2) / (1 −
        // cos(alpha/2)) equals half·cot(alpha/4). Example: width 4 at 120° gives baseY ≈ 3.46; at
        // 180° it equals half, a semicircle.
        double baseY = half * nApex / (1.0 - mApex);

        Point3d apexPt = new Point3d(half, baseY, 0.0);
        // The left arc leaves the origin straight up and ends at the apex; the right arc leaves
        // the apex along (sin, −cos) of alpha/2 and lands at (width, 0).
        Arc left = new Arc(Point3d.Origin, Vector3d.YAxis, apexPt);
        Arc right = new Arc(apexPt, new Vector3d(nApex, -mApex, 0.0), new Point3d(width, 0.0, 0.0));

        // Lifting by height − baseY puts the apex at height and the arc feet on the column tops.
        double baseShift = height - baseY;
        Transform toHorizontal = Transform.Translation(0.0, baseShift, 0.0);
        left.Transform(toHorizontal);
        right.Transform(toHorizontal);

        PolyCurve silhouette = new();
        AppendArc(silhouette, left);
        AppendArc(silhouette, right);

        arch = silhouette;

        c0 = new Line(new Point3d(0.0, 0.0, 0.0), left.StartPoint);
        c1 = new Line(new Point3d(width, 0.0, 0.0), right.EndPoint);
        return true;
    }

    private static bool CreateTudor(double width, double height, Angle angle, out Curve arch, out Line c0, out Line c1)
    {
        // alpha is only capped at 180° here; the lower bound comes from CreateArch.
        double alpha = Math.Min(Math.PI, angle.Radians);
        if (height > 0.0)
        {
            double ratio = 2.0 * height / width;
            // TudorApexRatio gives rise / half; when it exceeds 2·height / width the apex would
            // rise above the rectangle, so alpha is raised.
            if (TudorApexRatio(alpha) > ratio)
            {
                double alphaLow = alpha;
                double alphaHigh = Math.PI;
                double c = ratio;
                // Bisection moves alphaLow only to midpoints whose ratio exceeds c and alphaHigh
                // only to midpoints whose ratio is at most c; 50 halvings narrow a bracket of at
                // most π to about 3e-15 radians.
                for (int i = 0; i < 50; i++)
                {
                    double m = 0.5 * (alphaLow + alphaHigh);
                    if (TudorApexRatio(m) > c)
                    {
                        alphaLow = m;
                    }
                    else
                    {
                        alphaHigh = m;
                    }
                }
                alpha = alphaHigh;
            }
        }

        const double apexTolerance = 1e-6;
        if (alpha >= Math.PI - apexTolerance)
        {
            return CreateRound(width, height, out arch, out c0, out c1);
        }

        // beta and gamma halve alpha twice; the lower arc, centred at (half, 0) with radius half,
        // turns through gamma before the upper arc continues to the apex.
        double beta = 0.5 * alpha;
        double gamma = 0.5 * beta;
        double half = width / 2.0;
        double cosG = Math.Cos(gamma);
        double sinG = Math.Sin(gamma);
        double cosB = Math.Cos(beta);

        double denom = cosG - cosB;
        if (denom < 1e-12)
        {
            return CreateRound(width, height, out arch, out c0, out c1);
        }
        // baseY = half·sin(gamma) / (cos(gamma) − cos(beta)), which equals
        // half·TudorApexRatio(alpha). Example: 120° gives gamma 30°, beta 60°, baseY ≈ 1.366·half.
        double baseY = half * sinG / denom;

        Point3d tangentC = new Point3d(half * (1.0 - cosG), half * sinG, 0.0);
        Point3d apexPt = new Point3d(width / 2.0, baseY, 0.0);

        Arc lArc = new Arc(Point3d.Origin, Vector3d.YAxis, tangentC);
        // (sinG, cosG) is the clockwise tangent of the lower arc at tangentC, so the two arcs join
        // smoothly.
        Arc rArc = new Arc(tangentC, new Vector3d(sinG, cosG, 0.0), apexPt);

        Transform reflectX = Transform.Mirror(new Point3d(width / 2.0, 0.0, 0.0), Vector3d.XAxis);
        // Arc is a struct, so these assignments copy; mirroring about x = width / 2 and reversing
        // yields the right half running left to right without changing lArc or rArc.
        Arc lRefl = rArc;
        lRefl.Transform(reflectX);
        lRefl.Reverse();
        Arc rRefl = lArc;
        rRefl.Transform(reflectX);
        rRefl.Reverse();

        Transform toHorizontal = Transform.Translation(0.0, height - baseY, 0.0);
        lArc.Transform(toHorizontal);
        rArc.Transform(toHorizontal);
        lRefl.Transform(toHorizontal);
        rRefl.Transform(toHorizontal);

        // The order lArc, rArc, mirrored rArc, mirrored lArc makes one continuous left-to-right
        // curve.
        PolyCurve silhouette = new();
        AppendArc(silhouette, lArc);
        AppendArc(silhouette, rArc);
        AppendArc(silhouette, lRefl);
        AppendArc(silhouette, rRefl);
        arch = silhouette;

        c0 = new Line(new Point3d(0.0, 0.0, 0.0), lArc.StartPoint);
        c1 = new Line(new Point3d(width, 0.0, 0.0), rRefl.EndPoint);
        return true;
    }

    /// <summary>
    /// Rise-to-half-width ratio of the Tudor arch for apex angle alpha. Example: 120° gives sin 30°
    /// / (cos 30° − cos 60°) ≈ 1.366; 180° gives 1, a semicircle.
    /// </summary>
    private static double TudorApexRatio(double alphaRadians)
    {
        double quarter = 0.25 * alphaRadians;
        double half = 0.5 * alphaRadians;
        return Math.Sin(quarter) / (Math.Cos(quarter) - Math.Cos(half));
    }

    private static bool CreateOgee(double width, double height, Angle angle, out Curve arch, out Line c0, out Line c1)
    {
        double alpha = Math.Min(Math.PI, angle.Radians);
        double beta = 0.5 * alpha;
        double cB = Math.Cos(beta);
        double sB = Math.Sin(beta);
        // delta is the angle the lower arc turns, blended from beta toward 90° by cos²(beta).
        // Example: alpha 120° gives beta 60° and delta = 60° + 30°·0.25 = 67.5°.
        double delta = beta + (Math.PI / 2.0 - beta) * cB * cB;
        double cD = Math.Cos(delta);
        double sD = Math.Sin(delta);

        // half is the common arc radius, width / (2·denom); a denom below 1e-12 would make it blow
        // up, so the round arch is used.
        double denom = 1.0 - 2.0 * cD + cB;
        if (denom < 1e-12)
        {
            return CreateRound(width, height, out arch, out c0, out c1);
        }
        double half = width / (2.0 * denom);
        double baseY = half * (2.0 * sD - sB);

        // reverseTangent is where the lower arc, centred at (half, 0), ends after turning delta;
        // the middle arc starts there with the matching clockwise tangent (sin delta, cos delta)
        // and ends at x = width / 2.
        Point3d reverseTangent = new Point3d(half * (1.0 - cD), half * sD, 0.0);
        Point3d inflectionPt = new Point3d(width / 2.0, baseY, 0.0);

        Arc lArc = new Arc(Point3d.Origin, Vector3d.YAxis, reverseTangent);
        Transform reflectX = Transform.Mirror(new Point3d(width / 2.0, 0.0, 0.0), Vector3d.XAxis);
        Arc rArc = lArc;
        rArc.Transform(reflectX);
        rArc.Reverse();

        Transform toHorizontal = Transform.Translation(0.0, height - baseY, 0.0);
        lArc.Transform(toHorizontal);
        rArc.Transform(toHorizontal);

        // The order lArc, mArc, mirrored mArc, rArc keeps the polycurve continuous from the left
        // column to the right one.
        PolyCurve silhouette = new();
        AppendArc(silhouette, lArc);

        Arc mArc = new Arc(reverseTangent, new Vector3d(sD, cD, 0.0), inflectionPt);
        Arc mArcRefl = mArc;
        mArcRefl.Transform(reflectX);
        mArcRefl.Reverse();
        mArc.Transform(toHorizontal);
        mArcRefl.Transform(toHorizontal);
        AppendArc(silhouette, mArc);
        AppendArc(silhouette, mArcRefl);
        AppendArc(silhouette, rArc);

        arch = silhouette;

        c0 = new Line(new Point3d(0.0, 0.0, 0.0), lArc.StartPoint);
        c1 = new Line(new Point3d(width, 0.0, 0.0), rArc.EndPoint);
        return true;
    }

    private static bool CreateTrefoil(double width, double height, Angle angle, out Curve arch, out Line c0, out Line c1)
    {
        if (angle.Degrees >= 180.0 - 1e-6)
        {
            return CreateRound(width, height, out arch, out c0, out c1);
        }

        // The √2/2 factor places the three unit circles so each neighbouring pair of centres is
        // CircleAngleSolver(angle) apart: √(r² + r²) = d.
        double openRadius = CircleAngleSolver(angle) * Math.Sqrt(2.0) / 2.0;
        Circle left = new Circle(new Point3d(-openRadius, 0.0, 0.0), 1.0);
        Circle center = new Circle(new Point3d( 0.0, openRadius, 0.0), 1.0);
        Circle right = new Circle(new Point3d(openRadius, 0.0, 0.0), 1.0);

        Point3d arcLStart = left.PointAt(Math.PI);      // far-left outer extreme
        Point3d arcLEnd = CCX(left, center);

        Point3d arcCStart = center.PointAt(Math.PI / 2);  // top outer extreme
        Point3d arcCEnd = CCX(center, right);

        Point3d arcRStart = right.PointAt(0.0);           // far-right outer extreme

        // arcL and arcR start at the outer extremes heading straight up and arcC passes over the
        // top extreme; arcR is reversed so all three run left to right, meeting at the points CCX
        // returns.
        Arc arcL = new Arc(arcLStart, Vector3d.YAxis, arcLEnd);
        Arc arcC = new Arc(arcLEnd, arcCStart, arcCEnd);
        Arc arcR = new Arc(arcRStart, Vector3d.YAxis, arcCEnd);
        arcR.Reverse();

        // The unit circles give an arbitrary size; FitArcs rescales them to width and lifts them
        // to height.
        Arc[] fitted = FitArcs(width, height, arcL, arcC, arcR);

        c0 = new Line(new Point3d(0.0, 0.0, 0.0), fitted[0].StartPoint);
        c1 = new Line(new Point3d(width, 0.0, 0.0), fitted[2].EndPoint);

        PolyCurve silhouette = new();
        foreach (Arc Arc in fitted)
        {
            AppendArc(silhouette, Arc);
        }
        arch = silhouette;
        return true;
    }

    private static bool CreateCinquefoil(double width, double height, Angle angle, out Curve arch, out Line c0, out Line c1)
    {
        if (angle.Degrees >= 180.0 - 1e-6)
        {
            return CreateRound(width, height, out arch, out c0, out c1);
        }

        // Centres sit 45° apart on a circle of radius R = openRadius / 2; the factor √(4 + 2√2)
        // makes the chord 2·R·sin 22.5° between neighbours equal CircleAngleSolver(angle), as in
        // the trefoil.
        double openRadius = CircleAngleSolver(angle) * Math.Sqrt(4.0 + 2.0 * Math.Sqrt(2.0));
        Circle mid = new Circle(Point3d.Origin, openRadius / 2.0);
        Circle left = new Circle(mid.PointAt(Math.PI), 1.0);
        Circle upperLeft = new Circle(mid.PointAt(3.0 * Math.PI / 4.0), 1.0);
        Circle top = new Circle(mid.PointAt(Math.PI / 2.0), 1.0);
        Circle upperRight = new Circle(mid.PointAt(Math.PI / 4.0), 1.0);
        Circle right = new Circle( mid.PointAt(0.0), 1.0);

        Point3d arcLStart = left.PointAt(Math.PI);        // far-left outer extreme
        Point3d apolloniusLUL = CCX(left, upperLeft);

        Point3d arcULStart = upperLeft.PointAt(3.0 * Math.PI / 4.0);
        Point3d apolloniusULT = CCX(upperLeft, top);

        Point3d arcTStart = top.PointAt(Math.PI / 2.0);   // top outer extreme
        Point3d apolloniusTUR = CCX(top, upperRight);

        Point3d arcURStart = upperRight.PointAt(Math.PI / 4.0);
        Point3d apolloniusURR = CCX(upperRight, right);

        Point3d arcRStart = right.PointAt(0.0);           // far-right outer extreme

        Arc arcL = new Arc(arcLStart, Vector3d.YAxis, apolloniusLUL);
        Arc arcUL = new Arc(apolloniusLUL, arcULStart, apolloniusULT);
        Arc arcT = new Arc(apolloniusULT, arcTStart, apolloniusTUR);
        Arc arcUR = new Arc(apolloniusTUR, arcURStart, apolloniusURR);
        Arc arcR = new Arc(arcRStart, Vector3d.YAxis, apolloniusURR);
        arcR.Reverse();

        Arc[] fitted = FitArcs(width, height, arcL, arcUL, arcT, arcUR, arcR);

        c0 = new Line(new Point3d(0.0, 0.0, 0.0), fitted[0].StartPoint);
        c1 = new Line(new Point3d(width, 0.0, 0.0), fitted[4].EndPoint);

        PolyCurve silhouette = new();
        foreach (Arc Arc in fitted)
        {
            AppendArc(silhouette, Arc);
        }
        arch = silhouette;
        return true;
    }

    /// <summary>
    /// Returns the point where two foil circles meet. With one intersection it takes that point;
    /// with two it takes the one farther from the origin, the outer side of the ring of circles
    /// placed around it.
    /// </summary>
    private static Point3d CCX(Circle a, Circle b)
    {
        CircleCircleIntersection result = Intersection.CircleCircle(a, b, out Point3d first, out Point3d second);

        switch (result)
        {
            case CircleCircleIntersection.Single:
                return first;
            case CircleCircleIntersection.Multiple:
                double dOuterA = first.DistanceTo(Point3d.Origin);
                double dOuterB = second.DistanceTo(Point3d.Origin);
                return dOuterA > dOuterB ? first : second;
            default:
                // Otherwise it takes the midpoint of the two returned points and scales it from
                // the origin to the distance of a's centre.
                Point3d middle = 0.5 * first + 0.5 * second;
                middle *= a.Center.DistanceTo(Point3d.Origin) / middle.DistanceTo(Point3d.Origin);
                return middle;
        }
    }

    private static BoundingBox Bounds(params Arc[] arcs)
    {
        // Needs at least one arc; the foil builders pass three or five.
        BoundingBox union = arcs[0].BoundingBox();
        for (int i = 1; i < arcs.Length; i++)
        {
            union.Union(arcs[i].BoundingBox());
        }
        return union;
    }

    /// <summary>
    /// Scales about the origin so the combined box width equals width, then shifts by half the
    /// scaled width in x and by height minus the scaled box height in y. The foil layouts are
    /// symmetric about x = 0 with their outer extremes on y = 0, so the result spans x = 0 to width
    /// and reaches height. Elements are transformed in place, so callers read the fitted arcs from
    /// the returned array, not from their own locals.
    /// </summary>
    private static Arc[] FitArcs(double width, double height, params Arc[] arcs)
    {
        BoundingBox union = Bounds(arcs);
        double widthFactor = width / (union.Max.X - union.Min.X);
        Transform Transform = Transform.Scale(Point3d.Origin, widthFactor);
        union.Transform(Transform);
        for (int i = 0; i < arcs.Length; i++)
        {
            arcs[i].Transform(Transform);
        }

        double scaleX = union.Max.X - union.Min.X;
        double scaleY = union.Max.Y - union.Min.Y;
        Transform recenter = Transform.Translation(scaleX / 2.0, height - scaleY, 0.0);
        for (int i = 0; i < arcs.Length; i++)
        {
            arcs[i].Transform(recenter);
        }
        return arcs;
    }

    /// <summary>
    /// Returns 2·cos(angle / 2): 2 at 0°, where neighbouring unit circles just touch, down to 0 at
    /// 180°, where they coincide; 120° gives 1.
    /// </summary>
    private static double CircleAngleSolver(Angle angle)
    {
        if (angle.Degrees <= 0.0) return 2.0;
        if (angle.Degrees >= 180.0) return 0.0;
        return 2.0 * Math.Cos(angle.Radians / 2.0);
    }

    /// <summary>
    /// Invalid arcs and chords under 1e-8 are skipped; an arc whose radius exceeds a million times
    /// its chord is nearly straight and goes in as a line.
    /// </summary>
    private static void AppendArc(PolyCurve target, Arc arc)
    {
        if (!arc.IsValid) return;
        double span = arc.StartPoint.DistanceTo(arc.EndPoint);
        if (span < 1e-8) return;
        if (arc.Radius > 1e6 * span)
        {
            AppendLine(target, new Line(arc.StartPoint, arc.EndPoint));
            return;
        }
        target.Append(arc);
    }
    private static void AppendLine(PolyCurve target, Line line)
    {
        // Drops segments of length 1e-8 or less, such as a column of zero height.
        if (line.Length > 1e-8)
        {
            target.Append(line);
        }
    }
}
