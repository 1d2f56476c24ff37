/*
 * Draws a colour value as a filled swatch labelled with a palette's description of that colour,
 * and opens a colour picker to edit it. The picker starts from the owner's colour, palette name
 * and discrete setting, and its callback writes all three back. The palette used for labels is
 * cached by name.
 */
using Eto.Drawing;
using Grasshopper.Doc;
using Grasshopper.Drawing;
using Grasshopper.Extensions;
using Grasshopper.Types.Colour;
using Grasshopper.UI.ColourPicker;
using Grasshopper.UI.Skinning;

namespace Grasshopper.Parameters.Special
{
  public sealed class ColourSwatchAttributes : UserInputAttributes<ColourSwatchObject>, ISolutionPriority
  {
    public ColourSwatchAttributes(ColourSwatchObject owner)
    : base(owner, 1)
    { }

    #region RMB Handlers
    protected override void ShowUi()
    {
      var cc = Owner.Colour;
      var sp = cc.Space;
      var pl = Owner.Palette;
      var dp = Owner.Discrete;
      ColourPickerControl.Show(cc, PickerLayout.Maximum, pl, dp,
        picker =>
        {
          Owner.Palette = picker.PaletteName;
          Owner.Discrete = picker.DisplayDiscrete;
          Owner.SetColour(picker.CurrentColour);
        }
      );
    }
    #endregion

    #region Rendering
    private string _cachedPaletteName;
    private NamedPalette _cachedPalette;
    protected override void DrawHostedControl(Context context, Skin skin, RectangleF bounds)
    {
      // The palette lookup runs again only when the owner's palette name changes. string.Equals
      // accepts nulls, so two null names count as equal and the lookup is skipped.
      if (!string.Equals(_cachedPaletteName, Owner.Palette))
      {
        _cachedPalette = NamedPalette.ImpliedPalette(Owner.Palette);
        _cachedPaletteName = Owner.Palette;
      }
      // A name that resolves to no palette falls back to the standard core palette. Because the
      // name is already cached, that fallback stays until the name changes.
      if (_cachedPalette is null)
        _cachedPalette = NamedPalette.StandardCorePalette;

      var fc = Owner.Colour.ToEto();
      context.Graphics.FillRectangle(fc, bounds);

      using (context.Graphics.SaveTransformState())
      {
        context.Graphics.SetClip(bounds);

        var name = _cachedPalette.Describe(fc, out var note);
        var font = skin.Shape.FontWord.ToEtoFont();
        var dark = fc.Contrast(0.8f);
        // The note is placed 2 units in from the right edge, in a contrasting colour at 30%
        // opacity. The bold name is centred 10 units left of the middle.
        context.Graphics.DrawAnchoredText(font, dark.WithA(0.3f), note, TextAnchor.CentreRight, bounds.MiddleRight.Move(-2, 0));
        context.Graphics.DrawAnchoredText(font.ToggleBold(), dark, name, TextAnchor.CentreMiddle, bounds.Center.Move(-10, 0));

        context.Graphics.ResetClip();
      }
    }
    #endregion
  }
}
