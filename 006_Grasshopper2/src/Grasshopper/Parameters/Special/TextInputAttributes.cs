/*
 * Draws the text input object's content inside its hosted area and edits it through a dialog.
 * Editing records an undo action for Contents, assigns the new text and restarts the solution.
 * Drawing fills the area with translucent white and clips to it. Multi-entry objects then show one
 * numbered row per value on 20 px ruled lines. Single-entry objects show the whole text wrapped by
 * word over ruled lines spaced by the font's line height.
 */
using System;
using GrasshopperIO;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.UI;
using Grasshopper.UI.Icon;
using Grasshopper.UI.InputPanel;
using Grasshopper.UI.Toolbar;
using Rectangle=Eto.Drawing.Rectangle;
using RectangleF=Eto.Drawing.RectangleF;
using SizeF=Eto.Drawing.SizeF;
using PointF=Eto.Drawing.PointF;
using Brushes=Eto.Drawing.Brushes;
using FormattedTextWrapMode=Eto.Drawing.FormattedTextWrapMode;
using FormattedTextAlignment=Eto.Drawing.FormattedTextAlignment;
using FormattedTextTrimming=Eto.Drawing.FormattedTextTrimming;
using Context=Eto.Drawing.Context;
using Font=Eto.Drawing.Font;
using Rhino.Runtime;
using Rhino.UI;
using Grasshopper.Undo;
using Grasshopper.Undo.Actions;
using Grasshopper.UI.Skinning;

namespace Grasshopper.Parameters.Special
{
  public sealed class TextInputAttributes : UserInputAttributes<TextInputObject>
  {
    /// <summary>
    /// Scale factor, 4/3 on Windows and 1 elsewhere, applied to font ascent and line height when
    /// placing rules and baselines.
    /// </summary>
    private static readonly float _screenScale = HostUtils.RunningOnWindows ? 4f / 3 : 1;

    public TextInputAttributes(TextInputObject owner) : base(owner, Direction.Right) { }

    public override bool AllowVerticalResize => true;

    public override int MaximumHeightUnits => 50;

    /// <summary>
    /// A cancelled dialog or identical text records nothing. The undo action is added before the
    /// assignment so that it holds the old Contents.
    /// </summary>
    protected override void ShowUi()
    {
      if (!Dialogs.ShowEditBox(
        $"Edit {Owner.DisplayName}",
        $"Edit the text data inside this object.",
        Owner.Contents,
        true,
        out string newValue))
      {
        return;
      }

      if (string.Equals(newValue, Owner.Contents, StringComparison.Ordinal))
        return;

      Owner.Document?.Undo.Do(
        ("Edit", "Text"),
        new PropertyAction(Owner, nameof(Owner.Contents), Effects.ExpireSolution));
      Owner.Contents = newValue;
      Owner.Document?.Solution.Start();
    }

    protected override void DrawHostedControl(Context context, Skin skin, RectangleF bounds)
    {
      // 60 % opaque white, so the capsule shows faintly through the text area.
      context.Graphics.FillRectangle(new Eto.Drawing.Color(1, 1, 1, .6f), bounds);
      context.Graphics.SetClip(bounds);

      if (Owner.MultiEntry)
        DrawMultiEntryContent(context, skin, bounds);
      else
        DrawSingleEntryContent(context, skin, bounds);

      context.Graphics.ResetClip();
    }

    private void DrawMultiEntryContent(Context context, Skin skin, RectangleF bounds)
    {
      // One '8' per digit of the value count sizes the gutter. Example: 125 values give "888", and
      // its width plus 6, clipped to 20 up to half the area width, is the indent.
      string str = Owner.Values.Length.ToString();
      str = new string('8', str.Length);
      var font = skin.Shape.FontWord.ToEtoFont();
      var indent = font.MeasureString(str).Width + 6;
      indent = bounds.X + (int)indent.Clip(20, bounds.Width / 2);

      context.Graphics.DrawRuledPaper(
        bounds, 
        indent,
        bounds.Top + 0.5f,
        20);

      var shade = skin.Shades[Owner].Text;
      var color = shade.WithA(.7f);
      var values = Owner.Values;
      // The first row sits one 20 px step below the top, and rows advance by 20.
      var y = bounds.Top + 20f;

      // The loop stops only when y passes the bottom of the area; rows past the last value draw
      // nothing.
      for (int i = 0; i < int.MaxValue; i++)
      {
        // I have no idea why the following value needs to be broken up, but it does.
        float caty = y - _screenScale * font.Ascent;
        var pt1 = new PointF(indent - 3, caty);
        var pt2 = new PointF(indent + 3, caty);

        if (i < values.Length)
        {
          // The index is right-aligned just left of the rule, and the value starts just right of
          // it, trimmed with an ellipsis on one line.
          context.Graphics.DrawAnchoredText(
            font,
            color,
            i.ToString(),
            TextAnchor.UpperRight,
            pt1);

          var rfl2 = new RectangleF(pt2, new SizeF(bounds.Right - pt2.X, 20));

          context.Graphics.DrawText(
            font,
            Brushes.Black,
            rfl2,
            values[i],
            FormattedTextWrapMode.None,
            FormattedTextAlignment.Left, 
            FormattedTextTrimming.CharacterEllipsis);
        }

        y += 20;

        if (y > bounds.Bottom) 
          break;
      }
    }

    private void DrawSingleEntryContent(Context context, Skin skin, RectangleF bounds)
    {
      var font = skin.Shape.FontWord.ToEtoFont();
      var shade = skin.Shades[Owner];
      var indent = bounds.X + 6;

      // Rules start one scaled ascent below the top and repeat every scaled line height.
      context.Graphics.DrawRuledPaper(
        bounds, 
        indent,
        bounds.Top + _screenScale * font.Ascent + 0.5f,
        _screenScale * font.LineHeight);

      string output = Owner.Contents;

      // Blank or whitespace-only content leaves only the ruled paper.
      if (string.IsNullOrWhiteSpace(output))
        return;

      // The text starts 3 units right of the rule and uses the rest of the area, wrapping by word
      // and trimming overflow with an ellipsis.
      var realBounds = RectangleF.FromSides(
        indent + 3, bounds.Top,
        bounds.Right, bounds.Bottom);

      using (var brush = new Eto.Drawing.SolidBrush(shade.Text))
      {
        context.Graphics.DrawText(
          font,
          brush,
          realBounds,
          output,
          FormattedTextWrapMode.Word,
          FormattedTextAlignment.Left,
          FormattedTextTrimming.CharacterEllipsis);
      }
    }
  }
}
