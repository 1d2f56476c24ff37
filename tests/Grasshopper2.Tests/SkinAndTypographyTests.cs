/*
 * Covers storing a font description at its smallest size and reading skin text that opens with an
 * unclosed block comment. It also covers preset snapping on a slider, non-linear slider tick
 * mapping, normalising an unbounded UI number, function-key shortcuts, push-button mouse capture,
 * and typesetting past an unknown TeX macro. Each test builds its objects directly after
 * Core.Start, with no document or solution.
 */
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.UI;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Slider;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.UI.Typography;
using GrasshopperIO.DataBase;
using FontSize = Grasshopper2.Eto.Drawing.FontSize;
using SliderModel = Grasshopper2.UI.Slider.Slider;

namespace Grasshopper2Tests
{
  /// <summary>Skins, sliders, toolbar input and typesetting.</summary>
  public class SkinAndTypographyTests
  {
    public SkinAndTypographyTests() => Core.Start();

    [Fact]
    public void FontDescriptionOfTheSmallestSizeLoadsBack()
    {
      var node = Node.Create();
      // Small is the smallest size; it is stored and read back on the node under the same key, and
      // must come back unchanged.
      node.Storable("Font", new FontDescription("Standard.Sans", FontSize.Small));

      Assert.Equal(FontSize.Small, node.Storable<FontDescription>("Font").Size);
    }

    [Fact]
    public void UnclosedBlockCommentIsReportedAndLaterPropertiesAreRead()
    {
      // Any colour property serves; red is written so that a non-null read shows the property
      // after the bad comment was still parsed.
      var id = SkinProperties.All.First(p => SkinProperties.KindOf(p) == PropertyType.Colour);
      var written = new SkinDefinition();
      written.Set(id, Colors.Red);

      var read = new SkinDefinition();
      var errors = new List<string>();
      // Because of the prepended unclosed comment, Parse returns false for the reported error, yet
      // properties after it are still read into the definition.
      bool clean = SkinDefinitionText.Parse("/* unclosed\n" + written.ToText(), read, errors);

      Assert.False(clean);
      Assert.NotNull(read[id]);
    }

    [Fact]
    public void RestrictingToPresetsSnapsEveryHeldValue()
    {
      var slider = new SliderModel(new UiNumber(1, 0m, 0m, 10m), null);
      // Values 1.2, 1.2 and 4.4 against presets 1 and 5 snap to 1, 1 and 5; the duplicate is kept,
      // and sorting makes the check independent of order.
      slider.Values.Assign(new[] { 1.2m, 1.2m, 4.4m });
      slider.AddPreset(1m);
      slider.AddPreset(5m);

      slider.PresetRestrict = true;

      Assert.Equal(new[] { 1m, 1m, 5m }, slider.Values.AllValues.OrderBy(v => v).ToArray());
    }

    [Fact]
    public void NonLinearTicksMapBelowTheFirstTickToTheMinimum()
    {
      // Positions 0 and 10 carry values 1 and 100; position -5 lies below the first tick and maps
      // to 1, and value 0.5 lies below the first value and maps back to position 0.
      var ticks = new NonLinearTicks(new NonLinearTick(0, 1m, 0), new NonLinearTick(10, 100m, 0));

      Assert.Equal(1m, ticks.Map(-5L).Value);
      Assert.Equal(0L, ticks.Map(0.5m));
    }

    [Fact]
    public void NumberWithoutLimitsHasANormalisedValue()
    {
      // Value 2 with no limits still gives a normalised value of 0.5, and setting a normalised 0.5
      // yields 0 whatever value was held before.
      var number = new UiNumber(2, 0m);

      Assert.Equal(0.5m, number.NormalisedValue);
      Assert.Equal(0m, number.WithValue(3m).WithNormalisedValue(0.5m).Value);
    }

    [Fact]
    public void FunctionKeyShortcutMatchesThatKey()
    {
      var edit = new BarShortcut(Keys.F2, "Edit.");
      var digit = new BarShortcut(Keys.D1, "Pick.");
      var press = new KeyEventArgs(Keys.F2, KeyEventType.KeyDown);

      Assert.True(edit.Matches(press));
      // D1 is the digit one key, which must not match an F2 press.
      Assert.False(digit.Matches(press));
    }

    [Fact]
    public void ReleaseOfAnotherMouseButtonEndsThePushButtonCapture()
    {
      var bar = new Bar();
      var button = bar.AddPushButton(null, new Nomen("Push", "Push it."));
      // The alternate button captures on press, and its own release must end the capture with
      // Release.
      var right = new MouseEventArgs(MouseButtons.Alternate, Keys.None, new PointF(2, 2));

      Assert.Equal(Response.Capture, button.MouseDown(right));
      Assert.Equal(Response.Release, button.MouseUp(right));
    }

    [Fact]
    public void UnknownMacroDoesNotSwallowALaterHyphen()
    {
      var body = new TeXBody();
      // The unknown macro is followed by a hyphenated word, and the hyphen must still come out as
      // the text of a TeXBox.
      body.AddTeXContent(@"\nosuchmacro well-known", TeXFonts.Default(12));

      var texts = Enumerable.Range(0, body.Count).Select(i => body[i]).OfType<TeXBox>().Select(b => b.Text);
      Assert.Contains("-", texts);
    }
  }
}
