/*
 * Lets an element pan and zoom its own content within a boundary; the state object a Begin call
 * outputs is the one passed back to each matching Continue call.
 */
using Eto.Drawing;
using System;

namespace Grasshopper.UI.Canvas
{
    public interface INestedNavigation
    {
        MotionType MotionTypes { get; }

        RectangleF MotionBoundary { get; }

        bool BeginPan(PointF from, out Object state);
        bool ContinuePan(PointF from, float dx, float dy, Object state);
        bool BeginZoom(PointF from, out Object state);
        bool ContinueZoom(PointF from, float factor, Object state);
    }
}
