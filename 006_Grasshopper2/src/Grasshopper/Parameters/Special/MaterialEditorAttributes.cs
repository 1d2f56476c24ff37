/*
 * Hosts an interactive material preview inside a user-input object. The hosted area is split into
 * a front half and a back half, each showing a crystal rendered with the owner's material, with
 * the back half using the inverted material. A round toggle on the dividing line links the two
 * rotations. A mouse press on a half records the press point and that side's rotation. Mouse moves
 * then set the rotation to the starting value plus the drag delta and copy it to the other side
 * when linked, and mouse up ends the drag. The frames and button come from HostingBoundsChanged
 * and are used for both hit-testing and drawing.
 */
using System;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.Preview;
using Grasshopper.UI;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Preview;
using Grasshopper.UI.Skinning;
using Rhino.Display;
using Rhino.Geometry;

namespace Grasshopper.Parameters.Special
{
  internal sealed class MaterialEditorAttributes : UserInputAttributes<MaterialEditorObject>
  {
    /// <summary>
    /// Which side, if any, is being rotated by the current drag.
    /// </summary>
    private enum Mode
    {
      None,
      RotateFore,
      RotateBack
    }

    public MaterialEditorAttributes(MaterialEditorObject owner) : base(owner, StandardFlexScale.LLLL)
    { }

    public override bool AllowVerticalResize => true;

    protected override Response HostMouseDown(MouseEventArgs e)
    {
      if (e.Buttons == MouseButtons.Primary)
      {
        // The button is tested first because it sits on the right edge of the front frame. A click
        // on it toggles the link instead of starting a rotation.
        if (this.ButtonSame.Contains(e.Location))
        {
          this.Owner.IdenticalForeAndBack = !this.Owner.IdenticalForeAndBack;
          this.Invalidate();
          return Response.Handled;
        }

        if (this.FrameFore.Contains(e.Location, 0f))
        {
          this._mode = Mode.RotateFore;
          this._mouseDown = e.Location;
          this._rotation = this.Owner.ForeRotation;
          // Capturing keeps move and up events coming even when the cursor leaves the frame.
          return Response.Capture;
        }

        if (this.FrameBack.Contains(e.Location, 0f))
        {
          this._mode = Mode.RotateBack;
          this._mouseDown = e.Location;
          this._rotation = this.Owner.BackRotation;
          return Response.Capture;
        }
      }
      
      return base.HostMouseDown(e);
    }
    protected override Response HostMouseMove(MouseEventArgs e)
    {
      if (this._mode == Mode.RotateFore)
      {
        // The delta is always taken from the original press point and added to the rotation saved
        // at mouse down, so the rotation follows the total drag and does not build up step by
        // step.
        RotationF newDelta = new RotationF(_mouseDown, e.Location);
        this.Owner.ForeRotation = _rotation + newDelta;
        if (this.Owner.IdenticalForeAndBack)
        {
          this.Owner.BackRotation = this.Owner.ForeRotation;
        }
        return Response.Handled;
      }

      if (this._mode == Mode.RotateBack)
      {
        RotationF newDelta = new RotationF(_mouseDown, e.Location);
        this.Owner.BackRotation = _rotation + newDelta;
        if (this.Owner.IdenticalForeAndBack)
        {
          this.Owner.ForeRotation = this.Owner.BackRotation;
        }
        return Response.Handled;
      }
      
      return base.HostMouseMove(e);
    }
    protected override Response HostMouseUp(MouseEventArgs e)
    {
      // Capture is released only when a drag was in progress; other releases go to the base class.
      if (this._mode == Mode.RotateFore || this._mode == Mode.RotateBack)
      {
        this._mode = Mode.None;
        return Response.Release;
      }
      return base.HostMouseUp(e);
    }

    /// <summary>
    /// Drag state that is valid only between a capturing mouse down and the following mouse up.
    /// </summary>
    private Mode _mode;
    private PointF _mouseDown;
    private RotationF _rotation;

    private RectangleF FrameFore { get; set; }
    private RectangleF FrameBack { get; set; }
    private CircleF ButtonSame { get; set; }
    private void PerformHostingLayout(RectangleF bounds)
    {
      // Splits at the horizontal middle, truncated to a whole number.
      bounds.SplitHorizontal((int) bounds.MiddleX, out var fore, out var back);
      this.FrameFore = fore;
      this.FrameBack = back;
      // A circle of radius 10 centred on the front frame's right midpoint, which is the divider
      // between the two halves.
      this.ButtonSame = new CircleF(FrameFore.MiddleRight, 10);
    }

    
    /// <summary>
    /// Loaded lazily, falling back to the first listed crystal. If both loads give null, loading is
    /// tried again on the next access.
    /// </summary>
    private Crystal ForeCrystal => this._crystalFore ?? (this._crystalFore = Crystal.TryLoadCrystal("Geodesic") ?? Crystal.TryLoadCrystal(Crystal.CrystalNames.First()));
    private Crystal BackCrystal => this._crystalBack ?? (this._crystalBack = Crystal.TryLoadCrystal("Icosahedron") ?? Crystal.TryLoadCrystal(Crystal.CrystalNames.First()));

    /// <inheritdoc />
    protected override void HostingBoundsChanged(RectangleF newBounds)
    {
      this.PerformHostingLayout(newBounds);
    }

    /// <inheritdoc />
    protected override void DrawHostedControl(Context context, Skin skin, RectangleF bounds)
    {
      // Each crystal is clipped to the overlap of its frame with the drawing bounds, and is
      // skipped when that overlap is empty.
      var bc = bounds;
      bc.Intersect(this.FrameFore);
      if (!bc.IsEmpty)
      {
        context.Graphics.SetClip(bc);
        this.DrawForeCrystal(context);
      }

      bc = bounds;
      bc.Intersect(this.FrameBack);
      if (!bc.IsEmpty)
      {
        context.Graphics.SetClip(bc);
        this.DrawBackCrystal(context);
      }
      
      // The button spans both halves, so it is drawn with the clip widened to the whole bounds.
      context.Graphics.SetClip(bounds);
      this.DrawButton(context, skin);
      context.Graphics.ResetClip();
    }

    private Crystal _crystalFore;
    private Crystal _crystalBack;
    
    private void DrawForeCrystal(Context context)
    {
      var crystal = this.ForeCrystal;
      if (crystal == null) return;

      double size = crystal.Bounds.Diagonal.Length;
      // Moves the crystal along Z by minus half its bounding-box height before the rotation
      // transform is applied.
      Transform centre = Transform.Translation(0, 0, -0.5 * crystal.Bounds.Diagonal.Z);
      Transform xform = this.Owner.ForeRotation.ToTransform(0, 90, this.FrameFore, size, 0.2) * centre;
      context.Graphics.DrawFading3DGrid(new Color(0f, 0f, 0f, 0.5f), 1f, 10, 2f, xform);

      DisplayMaterial material = this.Owner.Material;
      // Edges use the material's diffuse colour darkened by 0.25.
      var edges = CurveSemblance.CreateSimple(Color.FromArgb(material.Diffuse.ToArgb()).Darken(0.25f), 1f, Dashes.Solid);
      crystal.Transform(xform).Render(context.Graphics, material, edges, edges);
    }
    private void DrawBackCrystal(Context context)
    {
      var crystal = this.BackCrystal;
      if (crystal == null) return;

      double size = crystal.Bounds.Diagonal.Length;
      Transform centre = Transform.Translation(0, 0, -0.5 * crystal.Bounds.Diagonal.Z);
      Transform xform = this.Owner.BackRotation.ToTransform(0, 90, this.FrameBack, size, 0.2) * centre;
      context.Graphics.DrawFading3DGrid(new Color(0f, 0f, 0f, 0.5f), 1f, 10, 2f, xform);

      // The back view shows the inverted material, with edge colours taken from that inverted
      // material.
      DisplayMaterial material = this.Owner.Material.Invert();
      var edges = CurveSemblance.CreateSimple(Color.FromArgb(material.Diffuse.ToArgb()).Darken(0.25f), 1f, Dashes.Solid);
      crystal.Transform(xform).Render(context.Graphics, material, edges, edges);
    }

    private void DrawButton(Context context, Skin skin)
    {
      using(var pen = new Pen(Colors.Black, 1.0f))
      {
        pen.SetDash(2, 2);
        context.Graphics.DrawLine(pen, this.FrameFore.TopRight, this.FrameFore.BottomRight);
      }
      
      context.Graphics.FillCircle(Colors.Black, this.ButtonSame);
      // Two short white bars form an equals sign; when the sides are not linked, a slash is drawn
      // across them.
      context.Graphics.FillRectangle(Colors.White, RectangleF.FromCenter(this.ButtonSame.Centre.Move(0, -2), new SizeF(10, 2)));
      context.Graphics.FillRectangle(Colors.White, RectangleF.FromCenter(this.ButtonSame.Centre.Move(0, 2), new SizeF(10, 2)));

      if (!this.Owner.IdenticalForeAndBack)
      {
        using(var pen = new Pen(Colors.White, 2.0f))
          context.Graphics.DrawLine(pen, this.ButtonSame.Centre.Move(-3, +4), this.ButtonSame.Centre.Move(3, -4));
      }
    }
  }
}
