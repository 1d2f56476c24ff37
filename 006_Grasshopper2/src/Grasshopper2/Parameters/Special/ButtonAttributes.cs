/*
 * Draws a button parameter's hosted control as a capsule that sinks and changes colour while
 * pressed, and turns primary mouse presses into Press and Release calls on the owning
 * ButtonObject. One animated press value, running from 0 to 1, is shared by drawing and input.
 * Mouse-down chains it abruptly to 1 and mouse-up eases it back to 0. Drawing reads it to shrink
 * the capsule, shift the top edge, blend the up and down colours and interpolate the two labels.
 */
#region Using directives

using System;
using System.Linq;

using Eto.Drawing;
using Eto.Forms;

using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Skinning;

#endregion

namespace Grasshopper2.Parameters.Special;

public sealed class ButtonAttributes : UserInputAttributes<ButtonObject>
  {
    private const float MinButtonThickness = 2.0F;

    /// <summary>
    /// Press amount, where 0 is released and 1 is fully pressed. It starts finished at 0, so the
    /// first frame draws the up state.
    /// </summary>
    private Animated<float> _press = Animators.Finished(0.0F, Duration.Abrupt, Motion.Linear);

    public ButtonAttributes(ButtonObject owner) : base(owner)
      {
      }

    protected override bool DrawOnTop => true;

    protected override void DrawHostedControl(Eto.Drawing.Context context, Skin skin, RectangleF bounds)
      {
        float thickness = Math.Max(MinButtonThickness, skin.Shape.Thickness);
        float value = context.Animate(_press);
        // As the press value rises, the capsule's thickness term shrinks and the top edge below is
        // adjusted by the same amount. With thickness 4 and value 0.5, both are 2.
        var buttonShape = new Shape(0.0F, (1.0F - value) * thickness, bar: 0.0F);

        bounds = bounds.AdjustSides(left: 0.0F, top: -(value * thickness), right: 0.0F, bottom: 0.0F);
        var capsule = Capsule.CreateFromOuter(buttonShape, bounds);
        var color = Owner.UpColour;
        var color2 = Owner.DownColour;
        var shade = new Shade(color.ToEto().MoveTo(color2.ToEto(), value, true));
        capsule.Draw(context.Graphics, shade, skin);

        // Null labels count as empty strings, so a button with only an up label fades that text
        // out as it is pressed.
        string text = Prose.Interpolate(Owner.UpText ?? string.Empty, Owner.DownText ?? string.Empty, value);
        if (!string.IsNullOrWhiteSpace(text))
          context.Graphics.DrawTextInFrame(skin.Shape.FontWord, shade.Text, text, capsule.Slab.Apex.AdjustSides(-1.0F), TextAlignment.Center);
      }

    protected override Response HostMouseDown(ResponseMouseArgs e)
      {
        if (e.Buttons == MouseButtons.Primary)
          {
            // The press snaps to 1 at once, while the release eases back over a fast snap-in
            // motion.
            _press = _press.Chain(1.0F, Duration.Abrupt, Motion.Linear);
            Owner.Press();
            return Response.Capture;
          }

        return base.HostMouseDown(e);
      }

    protected override Response HostMouseUp(ResponseMouseArgs e)
      {
        if (e.Buttons == MouseButtons.Primary)
          {
            _press = _press.Chain(0.0F, Duration.Fast, Motion.SnapIn);
            Owner.Release();
            return Response.Release;
          }
        // Unlike mouse-down, a non-primary mouse-up is ignored here and never passed to the base
        // class.
        return Response.Ignored;
      }
  }
