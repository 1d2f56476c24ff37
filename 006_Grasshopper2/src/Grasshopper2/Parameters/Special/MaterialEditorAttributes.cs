/*
 * Draws a two-pane material preview. One crystal is drawn with the owner's material in the fore
 * frame, and another is drawn with the inverted material in the back frame. A round toggle button
 * sits on the fore frame's right edge. A primary press inside either frame captures the mouse and
 * starts a rotation drag; each drag event writes a rotation back to the owner, copying it to the
 * other side while fore and back are linked. HostingBoundsChanged recomputes the frames and the
 * button, and hit testing and drawing both read them.
 */
using System;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Display;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Crystallography;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Skinning;
using Rhino.Display;
using Rhino.Geometry;

namespace Grasshopper2.Parameters.Special
{
  internal sealed class MaterialEditorAttributes : UserInputAttributes<MaterialEditorObject>
  {
    public MaterialEditorAttributes(MaterialEditorObject owner) : base(owner, 6) { }

    public override bool AllowVerticalResize => true;

    private enum Mode { None, RotateFore, RotateBack, }

    /// <summary>
    /// Records which frame a captured press started in; it stays None outside a rotation drag, so
    /// drag and up events fall through to the base handlers.
    /// </summary>
    private Mode        _mode;
    private PointF      _mouseDown;
    /// <summary>
    /// Rotation at press time. Drags add their offset to this baseline, so each drag event sets an
    /// absolute rotation rather than piling increments onto the last one.
    /// </summary>
    private RotationF   _rotation;
    private Crystal     _crystalFore;
    private Crystal     _crystalBack;

    protected override Response HostMouseDown(ResponseMouseArgs e)
    {
      if (e.Buttons == MouseButtons.Primary)
      {
        // The button circle straddles the fore frame's right edge, so it must be tested first, or
        // a press on it would start a fore rotation. A press only swallows the event; the toggle
        // itself happens on single click.
        if (ButtonSame.Contains(e.ContentLocation))
          return Response.Handled;

        if (FrameFore.Contains(e.ContentLocation, 0f))
        {
          _mode     = Mode.RotateFore;
          _mouseDown = e.ContentLocation;
          _rotation  = Owner.ForeRotation;
          // Capture keeps drag and up events coming here even when the pointer leaves the frame.
          return Response.Capture;
        }
        
        if (FrameBack.Contains(e.ContentLocation, 0f))
        {
          _mode     = Mode.RotateBack;
          _mouseDown = e.ContentLocation;
          _rotation  = Owner.BackRotation;
          return Response.Capture;
        }
      }

      return base.HostMouseDown(e);
    }

    protected override Response HostMouseSingleClick(ResponseMouseArgs e)
    {
      if (e.Buttons == MouseButtons.Primary)
      {
        if (ButtonSame.Contains(e.ContentLocation))
        {
          // Only the flag flips here; the two rotations are made equal on the next drag, not now.
          Owner.IdenticalForeAndBack = !Owner.IdenticalForeAndBack;
          InvalidateLayout();
          return Response.Handled;
        }
      }

      return base.HostMouseSingleClick(e);

    }

    protected override Response HostMouseDrag(ResponseMouseArgs e)
    {
      if (_mode == Mode.RotateFore)
      {
        // The offset is measured from the press point, not from the previous drag event, and is
        // combined with the baseline captured on mouse down.
        RotationF delta = new RotationF(_mouseDown, e.ContentLocation);
        Owner.ForeRotation = _rotation + delta;
        if (Owner.IdenticalForeAndBack) { Owner.BackRotation = Owner.ForeRotation; }

        return Response.Handled;
      }

      if (_mode == Mode.RotateBack)
      {
        RotationF delta = new RotationF(_mouseDown, e.ContentLocation);
        Owner.BackRotation = _rotation + delta;
        if (Owner.IdenticalForeAndBack) { Owner.ForeRotation = Owner.BackRotation; }

        return Response.Handled;
      }

      return base.HostMouseDrag(e);
    }

    protected override Response HostMouseUp(ResponseMouseArgs e)
    {
      if (_mode == Mode.RotateFore || _mode == Mode.RotateBack)
      {
        // Resetting the mode before releasing capture stops later drags from rotating anything.
        _mode = Mode.None;
        return Response.Release;
      }

      return base.HostMouseUp(e);
    }

    private RectangleF FrameFore { get; set; }
    private RectangleF FrameBack { get; set; }
    private CircleF    ButtonSame { get; set; }

    private void PerformHostingLayout(RectangleF bounds)
    {
      // Splits at the bounds' horizontal middle, truncated to a whole number (a middle of 100.5
      // becomes 100); the first part is the fore frame and the second the back frame.
      bounds.SplitHorizontal((int)bounds.MiddleX, out RectangleF da, out RectangleF db);

      FrameFore = da;
      FrameBack = db;

      // Radius 10 centred on the divider, so the button overlaps both frames.
      ButtonSame = new CircleF(FrameFore.MiddleRight, 10);
    }

    private Crystal ForeCrystal
    {
      // Loaded lazily and cached. If the named crystal is missing, the first listed crystal is
      // used. If both loads give null, the field stays null and loading is retried on the next
      // access; the draw methods skip drawing in that case.
      get => _crystalFore ??= Crystal.TryLoadCrystal("Geodesic") ?? Crystal.TryLoadCrystal(Crystal.CrystalNames.First());
    }

    private Crystal BackCrystal
    {
      get => _crystalBack ??= Crystal.TryLoadCrystal("Icosahedron") ?? Crystal.TryLoadCrystal(Crystal.CrystalNames.First());
    }

    protected override void HostingBoundsChanged(RectangleF newBounds)
    {
      PerformHostingLayout(newBounds);
    }

    protected override void DrawHostedControl(Context context, Skin skin, RectangleF bounds)
    {
      // Each crystal is clipped to the overlap of the drawing bounds and its own frame so it
      // cannot spill into the other half, and it is skipped when that overlap is empty.
      RectangleF area = bounds;
      area.Intersect(FrameFore);
      if (!area.IsEmpty)
      {
        context.Graphics.SetClip(area);
        DrawForeCrystal(context);
      }

      area = bounds;
      area.Intersect(FrameBack);
      if (!area.IsEmpty)
      {
        context.Graphics.SetClip(area);
        DrawBackCrystal(context);
      }

      // The button is drawn last and clipped only to the full bounds, so the circle spans the
      // divider.
      context.Graphics.SetClip(bounds);
      DrawButton(context, skin);
      context.Graphics.ResetClip();

    }

    private void DrawForeCrystal(Context context)
    {      
      Crystal crystal = ForeCrystal;
      if (crystal is null) { return; }

      double size = crystal.Bounds.Diagonal.Length;
      // The translation is the right-hand operand, so it shifts the crystal down by half its
      // bounding box height before the rotation transform, whose size hint is the box diagonal
      // length.
      Transform trans = Rhino.Geometry.Transform.Translation(0, 0, -0.5 * crystal.Bounds.Diagonal.Z);
      Transform xform = Owner.ForeRotation.ToTransform(minimumAngle: 0, maximumAngle: 90, frame: FrameFore, diagonal: size, perspective: 0.2) * trans;

      context.Graphics.DrawFading3DGrid(new Color(0f, 0f, 0f, 0.5f), 1, 10, 2, xform);

      DisplayMaterial material = Owner.Material;
      GuiseCurve guise = new GuiseCurve(Color.FromArgb(material.Diffuse.ToArgb()).Darken(0.25f), 1, Dashes.Solid);
      crystal.Transform(xform).Render(context.Graphics, material, guise, guise);
    }

    private void DrawBackCrystal(Context context)
    {
      Crystal crystal = BackCrystal;
      if (crystal is null) { return; }

      double size = crystal.Bounds.Diagonal.Length;
      Transform trans = Rhino.Geometry.Transform.Translation(0, 0, -0.5 * crystal.Bounds.Diagonal.Z);
      Transform xform = Owner.BackRotation.ToTransform(minimumAngle: 0, maximumAngle: 90, frame: FrameBack, diagonal: size, perspective: 0.2) * trans;

      context.Graphics.DrawFading3DGrid(new Color(0f, 0f, 0f, 0.5f), 1, 10, 2, xform);

      // The back preview shows the inverted copy of the owner's material, and its outline colour
      // is derived from that inverted diffuse, darkened by 0.25.
      DisplayMaterial material = Owner.Material.Invert();
      GuiseCurve guise = new GuiseCurve(Color.FromArgb(material.Diffuse.ToArgb()).Darken(0.25f), 1, Dashes.Solid);
      crystal.Transform(xform).Render(context.Graphics, material, guise, guise);
    }

    private void DrawButton(Context context, Skin skin)
    {
      using (Pen dashedpen = new Pen(Colors.Black, 1.0f))
      {
        dashedpen.SetDash(2, 2);
        context.Graphics.DrawLine(dashedpen, FrameFore.TopRight, FrameFore.BottomRight);
      }

      context.Graphics.FillCircle(Colors.Black, ButtonSame);
      context.Graphics.FillRectangle(Colors.White, RectangleF.FromCenter(ButtonSame.Centre.Move(0, -2), new SizeF(10, 2)));
      context.Graphics.FillRectangle(Colors.White, RectangleF.FromCenter(ButtonSame.Centre.Move(0,  2), new SizeF(10, 2)));

      // The two white bars form an equals sign; the extra diagonal slash marks fore and back as
      // unlinked.
      if (!Owner.IdenticalForeAndBack)
        using (Pen whitepen = new Pen(Colors.White, 2.0f))
          context.Graphics.DrawLine(whitepen, ButtonSame.Centre.Move(-3, 4), ButtonSame.Centre.Move(3, -4));
    }
  }
}
