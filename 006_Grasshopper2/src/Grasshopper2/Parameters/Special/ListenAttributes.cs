/*
 * Draws a floating Listen parameter that has an outlet but no inlet, and shows its name as a
 * dimmed prefix followed by a full-strength suffix, both taken from ResolveBinomial. Each draw
 * compares the current display name with the last laid-out one and redoes the layout when they
 * differ, so the layout follows renames and changes of mode or dependency.
 */
using Eto.Drawing;

using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using GrasshopperIO;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Special;
using Grasshopper2.UI.Skinning;

using System;
using System.Diagnostics.CodeAnalysis;

namespace Grasshopper2.Parameters.Special
{
  public sealed class ListenAttributes : FloatingParameterAttributes
  {
    /// <summary>
    /// Display name used for the current layout.
    /// </summary>
    private string _lastDisplayName;

    public ListenAttributes(Listen owner) : base(owner)
    {
      _lastDisplayName = owner.DisplayName;
    }

    public override bool HasInlet => false;
    public override bool HasOutlet => true;

    public override void Draw(Context context, Skin skin)
    {
      string displayName = ((IDocumentObject)Owner).DisplayName;

      if (!string.Equals(displayName, _lastDisplayName))
      {
        InvalidateLayout();
        Layout(skin.Shape);
        _lastDisplayName = displayName;
      }

      // The custom name drawer is installed on first draw and kept afterwards.
      if (DrawDisplayNameOverride == null)
        DrawDisplayNameOverride = DrawCustomName;

      base.Draw(context, skin);
    }

    private void DrawCustomName(Context context, Skin skin, Shade shade, RectangleF box, IDocumentObject obj)
    {
      if (obj is Listen listen)
      {
        listen.ResolveBinomial(out string prefix, out string suffix);

        Font font = skin.Shape.FontWord;
        PointF at = box.MiddleLeft;
        context.Graphics.DrawAnchoredText(font, shade.Text.WithA(0.5f), prefix, TextAnchor.CentreLeft, at);
        // The suffix starts where the prefix ends, measured in the same font.
        at.X += font.MeasureString(prefix).Width;
        context.Graphics.DrawAnchoredText(font, shade.Text, suffix, TextAnchor.CentreLeft, at);
      }
    }
  }
}
