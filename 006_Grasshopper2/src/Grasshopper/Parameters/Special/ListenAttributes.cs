/*
 * Draws a Listen parameter as a floating parameter with an outlet and no inlet. Its display name
 * is drawn in two parts: the dependency file part at half opacity on the left, and the resolved
 * Shout name on the right. The display name can change while the object stays the same, for
 * example when the Shout name is found or cached, so Draw compares it with the last drawn value
 * and lays out again when it differs.
 */
using System;
using Eto.Drawing;
using Grasshopper.Doc;
using Grasshopper.Doc.Attributes;
using Grasshopper.Extensions;
using Grasshopper.UI.Skinning;

namespace Grasshopper.Parameters.Special
{
  public sealed class ListenAttributes : FloatingParameterAttributes
  {
    private string _lastDisplayName;
    public ListenAttributes(Listen owner) : base(owner)
    {
      this._lastDisplayName = owner.DisplayName;
    }

    public override bool HasInlet => false;
    public override bool HasOutlet => true;

    public override void Draw(Context context, Skin skin)
    {
      var now = ((IDocumentObject)this.Owner).DisplayName;
      if (!string.Equals(now, this._lastDisplayName))
      {
        this.Invalidate();
        this.Layout(skin.Shape);
        this._lastDisplayName = now;
      }

      // The override is created on the first draw and reused after that; it reads the names again
      // each time it runs.
      if (this.DrawDisplayNameOverride == null)
      {
        this.DrawDisplayNameOverride = (c, sk, sh, bx, obj) =>
        {
          if (obj is Listen asListen)
          {
            string file = asListen.ResolveDisplayFile().Trim();
            string name = asListen.ResolveDisplayName().Trim();
            if (string.IsNullOrEmpty(file) && string.IsNullOrEmpty(name))
              return;

            var font = skin.Shape.FontWord.ToEtoFont();

            if (string.IsNullOrEmpty(file))
            {
              c.Graphics.DrawCenteredText(bx.Center, font, sh.Text, name);
              return;
            }
            
            var fileWidth = font.MeasureString(file).Width;
            var nameWidth = font.MeasureString(name).Width;
            // The box is split at the measured width of the file text, so the name is centred in
            // the space that remains.
            bx.SplitHorizontal(bx.Left + fileWidth, out var left, out var right);

            c.Graphics.DrawCenteredText(left.Center, font, sh.Text.WithA(0.5f), file);
            c.Graphics.DrawCenteredText(right.Center, font, sh.Text, name);
          }
        };  
      }
      
      base.Draw(context, skin);
    }
  }
}
