/*
 * Shows the owner's meta key as centred italic text. When its UI is invoked, it opens a context
 * menu of standard names, and picking one writes straight into the owner's MetaKey.
 */
using Eto.Forms;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Eto.Drawing;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI;
using Rhino.Geometry;

namespace Grasshopper2.Parameters.Special
{
  public sealed class MetaNamePickerAttributes : UserInputAttributes<MetaNamePickerObject>, ISolutionPriority
  {
    public MetaNamePickerAttributes(MetaNamePickerObject owner) : base(owner, 1) { }

    protected override void ShowUi()
    {
      ContextMenu menu = new ContextMenu();

      // The selection goes through the MetaKey setter, which also rebuilds persistent data and
      // schedules expiry.
      StandardNames.AppendToMenu(menu.Items, k => Owner.MetaKey = k);

      menu.Show();
    }

    protected override void DrawHostedControl(Eto.Drawing.Context context, Skin skin, RectangleF bounds)
    {
      using (context.Graphics.SaveTransformState())
      {
        Font defaultFont = skin.Shape.FontWord;
        Font font = defaultFont.Italicize();

        context.Graphics.SetClip(bounds);
        context.Graphics.DrawCenteredText(bounds.Center, font, Colors.Black, $"{Owner.MetaKey}");
        context.Graphics.ResetClip();

        // Italicize may hand back the same font, so the font is disposed only when a new one was
        // made, leaving the skin's font alone.
        if (!ReferenceEquals(defaultFont, font)) { font.Dispose(); }
      }
    }
  }
}
