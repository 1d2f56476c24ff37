/*
 * Draws a relay as a capsule with one input and one output plug, sized to fit its display name. It
 * shows a cross when the relay is disabled, a frozen icon when it is frozen, and the name
 * otherwise. Tooltips put "Disabled" or "Frozen" before the title. A nested responder turns a
 * primary double-click into a freeze or thaw, and starts a regular solution after thawing.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Skinning;

namespace Grasshopper2.Parameters.Special
{
  public sealed class RelayAttributes : ParameterAttributes<Relay>, IResponsive
  {
        public RelayAttributes(Relay owner) : base(owner)
        {
            _responder = new RelayResponder(this);
        }

        /// <summary>
        /// Calls to InvalidateLayout from Relay have no effect here, and Layout measures the name
        /// again each time it runs.
        /// </summary>
        public override void InvalidateLayout()
        {
            // Nothing
        }

        public override void Layout(Shape shape)
        {
            SizeF displaySize= StandardFonts.Sans(FontSize.Normal).MeasureString(Owner.DisplayName);

            // The width is the name width plus 8, but never less than 32, and the height is 20
            // plus the shape thickness: a name 50 wide gives 58, and an empty name gives 32.
            Bounds = new RectangleF(
                Pivot,
                new SizeF(
                    System.Math.Max(displaySize.Width + 8, 32),
                    20 + shape.Thickness));
        }

        Responses IResponsive.Responder => _responder;

        public override bool ShowTooltipAt(PointF point)
        {
            DefaultTooltipContent(point, out IIcon? icon, out string? title, out string? subTitle, out object? content, out bool mouseDown, out bool stickyFocus);

            // A disabled state takes priority, so a disabled frozen relay is titled only
            // "Disabled"; the frozen explanation is added below the subtitle after a blank line.
            switch (Owner.Activity)
            {
                case ObjectActivity.Disabled:
                    title = "Disabled " + title;
                    break;
                
                default:
                    if (Owner.Frozen)
                    {
                        title = "Frozen " + title;
                        subTitle += Environment.NewLine + Environment.NewLine + "Frozen relays do not update their output data when the inputs change, instead they keep repeating the data from the moment of freezing.";
                    }
                    break;
            }

            UI.Tooltip.Frame.Show(icon, title, subTitle, mouseDown, stickyFocus);
            return true;
        }

        protected override void Draw(Grasshopper2.Eto.Drawing.Context context, Skin skin, Capsule capsule)
        {
            var shade= skin.Shades[Owner];
            // The plugs are placed at the inlet and outlet heights before the capsule background
            // is drawn.
            capsule.AddInputPlug(Inlet.Y);
            capsule.AddOutputPlug(Outlet.Y);

            capsule.Draw(context.Graphics, Parts.TypicalBackground, shade, skin);

            RectangleF drawBounds = capsule.Slab.Apex;

            // The cross is two 10-unit diagonals through the centre of the capsule's apex area,
            // drawn in a colour that contrasts with the shade.
            if (Owner.Activity == ObjectActivity.Disabled)
            {
                PointF center = drawBounds.Center;
                Color cDark   = shade.Apex.Contrast(0.6f);

                using (var cross= new Pen(cDark, 4.0F))
                {
                    context.Graphics.DrawLine(cross, center.X - 5, center.Y - 5, center.X + 5, center.Y + 5);
                    context.Graphics.DrawLine(cross, center.X - 5, center.Y + 5, center.X + 5, center.Y - 5);
                }
            }
            else if (Owner.Frozen)
            {
                // The frozen icon is a 16×16 square centred where the name would be drawn.
                RectangleF iR = RectangleF.FromCenter(drawBounds.Center, new SizeF(16, 16));
                var ctx= new IconContext(context, iR, shade.Apex);
                _iconFrozen.Draw(ctx);
            }
            else
            {
                context.Graphics.DrawTextInFrame(
                  StandardFonts.Sans(FontSize.Normal),
                  skin.Shades[Owner].Text,
                  Owner.DisplayName,
                  drawBounds,
                  TextAlignment.Center);
            }

            // The foreground pass comes after the content, so it lies on top of the cross, the
            // icon or the text.
            capsule.Draw(context.Graphics, Parts.TypicalForeground, shade, skin);
        }

        private readonly RelayResponder _responder;


        private sealed class RelayResponder : Responses
        {
            public RelayResponder(RelayAttributes owner) : base(CoordinateSystem.Content)
            {
                Owner = owner;
            }

            public override Response MouseDoubleClick(ResponseMouseArgs e)
            {
                // Only a primary-button double-click toggles the state; any other button is
                // ignored.
                if (e.Buttons is MouseButtons.Primary)
                {
                    var relay= Owner.Owner;
                    // Toggling through the property runs the relay's caching and stale-check
                    // logic, and thawing then starts a regular solution, as the input panel toggle
                    // does.
                    relay.Frozen= !relay.Frozen;

                    if (relay.Frozen is false)
                    {
                        relay.Document?.Solution.Start(SolutionMode.Regular);
                    }

                    return Response.Handled;
                }

                return Response.Ignored;
            }

            private readonly RelayAttributes Owner;
        }

        private static readonly IIcon _iconFrozen = AbstractIcon.FromResource("RelayFrozen", typeof(Folders));
  }
}
