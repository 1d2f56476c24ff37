/*
 * Lays out, draws and handles clicks for a component node on the canvas. Layout sizes a central
 * box from the icon or the wrapped name and from the parameter counts, places the input and output
 * parameter columns on either side of it, and adds a label strip underneath. The result is cached
 * until InvalidateLayout clears it, and drawing reads the boxes and name lines it produced, so
 * Layout has to run first. For components with variable parameters, the drawing pass also rebuilds
 * the add/remove buttons and tentative grips that the nested responder hit-tests on mouse down. A
 * click on one of those buttons changes the parameters through the undo system and invalidates the
 * layout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Tooltip;
using Grasshopper2.Undo;
using Rhino.UI;
using Matrix = Eto.Drawing.Matrix;

namespace Grasshopper2.Doc.Attributes
{
  [IoId("00000000-7F8D-414D-A22A-A287C2E2073F")]
  public class ComponentAttributes : Attributes<Component>, IResponsive
  {
    /// <summary>
    /// Cleared by InvalidateLayout and set at the end of Layout, so repeated Layout calls do
    /// nothing until something invalidates the layout.
    /// </summary>
    private bool _validLayout;
    private readonly ComponentResponder _responder;
    /// <summary>
    /// Each wrapped name line paired with its draw offset relative to the ContentBox top-left. Only
    /// name-mode layout fills it, and DrawName reads it.
    /// </summary>
    private (string, PointF)[] _nameLines;
    private const float LabelScale = 0.9f;
    /// <summary>
    /// Cleared at the start of every variable-parameter drawing pass and set again only when an
    /// add-output button exists at index 0.
    /// </summary>
    internal bool _zuiInTopRight;
    /// <summary>
    /// Kept in add-input, remove-input, add-output, remove-output order with ascending indices,
    /// which the reuse search in UpdateVariableParameterUi depends on.
    /// </summary>
    private List<ParameterZuiButton> _buttons = new List<ParameterZuiButton>();
    /// <summary>
    /// Animates between 0 and 1, driven by ShowTentativeInputs, and scales the tentative grip radii
    /// when drawn.
    /// </summary>
    private Animated<float> _tentativeInputs = Animators.Finished(0f, Duration.Normal, Motion.Linear);
    private Animated<float> _tentativeOutputs = Animators.Finished(0f, Duration.Normal, Motion.Linear);

    public ComponentAttributes(Component owner)
    : base(owner)
    {
      // The responder keeps a back-reference so clicks can reach the button list and the owner.
      _responder = new ComponentResponder(this);
    }

    protected override void PivotMoved(PointF oldPivot, PointF newPivot)
    {
      base.PivotMoved(oldPivot, newPivot);

      var dx = newPivot.X - oldPivot.X;
      var dy = newPivot.Y - oldPivot.Y;
      // Only CentralBox is shifted by the pivot delta; the parameter boxes, Bounds and LabelBox
      // are rebuilt on the next Layout once the layout is invalid.
      CentralBox = CentralBox.Move(dx, dy);
      InvalidateLayout();
    }

    #region core

    public override void InvalidateLayout()
    {
      _validLayout = false;
    }

    public RectangleF CentralBox { get; protected set; }

    public RectangleF LabelBox { get; protected set; }

    public RectangleF ContentBox { get; protected set; }

    public override bool ShowTooltipAt(PointF point)
    {
      if (!IsCoincident(point))
        return false;

      // Variable-parameter buttons are tested before the parameters because their discs can
      // overlap parameter bounds.
      var btn = ZuiButtonAt(point);
      if (btn != null)
      {
        if (btn.CreateParameter)
        {
          Frame.Show(StandardIcons.Add(), "Add Parameter",
                     $"Add a new parameter {btn.Directions(Owner)}.");
        }
        else
        {
          Frame.Show(StandardIcons.Delete(), "Remove Parameter",
                     $"Remove the {btn.Directions(Owner)}.");
        }

        return true;
      }

      // Covers every parameter, not just inputs; the first one whose bounds hold the point
      // supplies the tooltip.
      foreach (var input in Owner.Parameters)
      {
        if (input.Attributes.Bounds.Contains(point, 0f))
          return input.Attributes.ShowTooltipAt(point);
      }

      return base.ShowTooltipAt(point);
    }

    [SuppressMessage("ReSharper", "ForCanBeConvertedToForeach")]
    private ParameterZuiButton ZuiButtonAt(PointF point)
    {
      // The first button in list order whose disc holds the point wins.
      if (_buttons == null)
        return null;

      // ReSharper disable once LoopCanBeConvertedToQuery
      foreach (var btn in _buttons)
      {
        if (btn.Disc.Contains(point))
          return btn;
      }

      return null;
    }

    #endregion core

    #region layout

    public override void Layout(Shape shape)
    {
      if (_validLayout)
        return;

      // Start and Stop bracket the work so the canvas layout timer only measures layouts that
      // really run.
      UI.Editor.Instance?.Canvas._layoutProcess.Start();

      // The order matters: parameter layout divides CentralBox into rows, LayoutBounds reads the
      // parameter bounds, and pins are laid out only after all of these.
      LayoutCentralBox(shape.FontWord);
      LayoutInputParameters(shape.FontCode);
      LayoutOutputParameters(shape.FontCode);
      LayoutBounds(shape);
      PinAttributes.LayoutPins(Owner);
      _validLayout = true;

      UI.Editor.Instance?.Canvas._layoutProcess.Stop();
    }

    protected virtual void LayoutCentralBox(Font font)
    {
      LayoutCentralBox(font, Owner.Parameters.InputCount, Owner.Parameters.OutputCount);
    }

    protected void LayoutCentralBox(Font font, int inputCount, int outputCount)
    {
      Size size;
      // The central box height is the largest of 20 per input, 20 per output and the content
      // height plus 4. For example, icon mode with 3 inputs and 2 outputs gives a content size of
      // 24×24, so the box is 28 wide and max(60, 40, 28) = 60 tall.
      switch (Owner.ResolveIconMode(Owner.IconMode))
      {
        case NameIconMode.Icon:
          size = IconModeSize();
          break;
        default:
          size = NameModeSize(font);
          break;
      }

      // 20 = 16 + 2 spacing + 2 margin.
      int inputAvailableHeight = 20 * inputCount,
          outputAvailableHeight = 20 * outputCount;
      int minWidth = size.Width + 4,
          minHeight = size.Height + 4;
      int width = minWidth,
          height = Maths.Max(inputAvailableHeight, outputAvailableHeight, minHeight);

      // Both boxes are centred on the pivot, so adding a row grows the box equally up and down.
      CentralBox =
      RectangleF.FromCenter(Pivot.ToPoint(), new SizeF(width, height));
      ContentBox =
      RectangleF.FromCenter(CentralBox.Center, size);
    }

    /// <summary>
    ///   In <see cref="IconMode.Icon"/> mode, we use a standard icon size of 24 by 24.
    /// </summary>
    /// <remarks>
    ///   The size is static for now because all icons are required to have this size.
    ///   Should we support icons of different size in the future, this needs to be
    ///   done in the base layout method instead -- or the icons have to fit these dimensions.
    /// </remarks>
    private Size IconModeSize()
    {
      return new Size(24, 24);
    }

    /// <summary>
    ///   In <see cref="IconMode.Name"/> mode, we need to properly wrap the name.
    /// </summary>
    /// <remarks>
    ///   We enforce both hyphenated and unhyphenated breaks-- so a long hyphenated
    ///   word will break at the hyphens, but in the following will break after
    ///   'ReallyLong' instead:-
    /// 
    ///     ReallyLongUnhyphenated-Word
    /// 
    /// </remarks>
    private Size NameModeSize(Font font)
    {
      // Falls back to the nomen name when the display name is blank.
      string s = Owner.DisplayName;
      if (string.IsNullOrWhiteSpace(s))
        s = Owner.Nomen.Name;
      var lines = Prose.BreakIntoWords(s, font, 100);

      var sizes = lines.Convert(l => font.MeasureString(l));
      float width = 0;
      for (int i = 0; i < sizes.Length; i++)
        width = System.Math.Max(width, sizes[i].Width);

      _nameLines = new (string, PointF)[lines.Length];
      float height = 0;
      for (int i = 0; i < lines.Length; i++)
      {
        // Each line is centred horizontally within the widest line and stacked below the previous
        // one, then shifted by a 2-unit margin. For example, with a widest line of 40 and a line
        // of 30, the x offset is 5 + 2 = 7.
        var adjust = new PointF((width - sizes[i].Width) / 2, height);
        _nameLines[i] = (lines[i], adjust.Move(2, 2));
        height += sizes[i].Height;
      }

      // The font descent is added so the last line's descenders fit. The final size adds a 4-unit
      // margin and rounds up to whole pixels.
      height += font.Descent;

      return new SizeF(width + 4, height + 4).Ceiling().ToSize();
    }

    protected virtual void LayoutInputParameters(Font font)
    {
      LayoutInputParameters(
        font, Owner.Parameters.Inputs, Owner.Parameters.InputCount);
    }

    protected void LayoutInputParameters(
      Font font,
      IEnumerable<IParameter> inputs,
      int inputCount)
    {
      // NOTE: Layout is top down.

      if (inputCount == 0)
        return;

      // Every row gets an equal share of the central box height. With a top of 0, a height of 60
      // and 3 inputs, the rows are 20 tall and their midlines fall at 10, 30 and 50.
      var height = CentralBox.Height / inputCount;
      DetermineInputXCoordinates(
        font, inputs,
        out var boundary0, out var boundary1,
        out var mode0, out var mode1,
        out var name0, out var name1);

      float y0 = CentralBox.Top;
      float y1 = y0 + .5f * height;
      foreach (var input in inputs)
      {
        var fullBounds = RectangleF.FromSides(boundary0, y0, boundary1, y0 + height);
        var nameBounds = RectangleF.FromSides(name0, y0, name1, y0 + height);
        // The mode box is 14 tall, centred on the row midline.
        var modeBounds = RectangleF.FromSides(mode0, y1 - 7, mode1, y1 + 7);
        // Inputs with other attribute types keep their bounds untouched, but their row is still
        // used up.
        if (input.Attributes is InputParameterAttributes atts)
        {
          atts.AssignBounds(fullBounds.Round());
          atts.ModeBox = modeBounds.Round();
          atts.NameBox = nameBounds.Round();
        }
        y0 += height;
        y1 += height;
      }
    }

    protected virtual void LayoutOutputParameters(Font font)
    {
      LayoutOutputParameters(
        font, Owner.Parameters.Outputs, Owner.Parameters.OutputCount);
    }

    protected void LayoutOutputParameters(
      Font font,
      IEnumerable<IParameter> outputs,
      int outputCount)
    {
      // NOTE: Layout is top down.

      if (outputCount == 0)
        return;

      // Mirrors input layout with rows of equal height; each mode box is 14 tall around the row
      // midline.
      var height = CentralBox.Height / outputCount;
      DetermineOutputXCoordinates(
        font, outputs,
        out var boundary0, out var boundary1,
        out var mode0, out var mode1,
        out var name0, out var name1);

      float y0 = CentralBox.Top;
      float y1 = y0 + .5f * height;
      foreach (var output in outputs)
      {
        var fullBounds = RectangleF.FromSides(boundary0, y0, boundary1, y0 + height);
        var nameBounds = RectangleF.FromSides(name0, y0, name1, y0 + height);
        var modeBounds = RectangleF.FromSides(mode0, y1 - 7, mode1, y1 + 7);
        // Outputs with other attribute types are left as they are, but their row is still used up.
        if (output.Attributes is OutputParameterAttributes atts)
        {
          atts.AssignBounds(fullBounds.Round());
          atts.ModeBox = modeBounds.Round();
          atts.NameBox = nameBounds.Round();
        }
        y0 += height;
        y1 += height;
      }
    }

    protected virtual void LayoutBounds(Shape shape)
    {
      var left = CentralBox.Left;
      var right = CentralBox.Right;
      // NOTE: Entry bounds might stretch sideways but not vertically.
      //       Same is not true for output on the right.
      var top = CentralBox.Top;
      var bottom = CentralBox.Bottom;
      // Bounds widen to include the outermost parameter columns on both sides.
      foreach (var input in Owner.Parameters.Inputs)
        left = Math.Min(left, input.Attributes.Bounds.Left);
      foreach (var output in Owner.Parameters.Outputs)
        right = Math.Max(right, output.Attributes.Bounds.Right);

      // The label strip is at least the shape thickness tall, or 0.9 of the measured label height
      // if that is larger.
      float labelHeight = shape.Thickness;
      var label = Owner.Label;
      if (label != null)
      {
        var size = StandardFonts.Sans(FontSize.Small).MeasureString(label);
        labelHeight = Math.Max(labelHeight, LabelScale * size.Height);
      }

      Bounds = RectangleF.FromSides(left, top, right, bottom + labelHeight);
      // The label strip spans the full width below CentralBox, including the parameter columns.
      LabelBox = RectangleF.FromSides(left, bottom, right, bottom + labelHeight);
    }

    private void DetermineInputXCoordinates(
      Font font,
      IEnumerable<IParameter> parameters,
      out int boundary0, out int boundary1,
      out int mode0, out int mode1,
      out int name0, out int name1)
    {
      var modeWidth = DetermineMaximumModeWidth(parameters);
      var nameWidth = DetermineMaximumNameWidth(font, parameters);

      // Columns are built leftward from the central box edge: a 4 gap, the name column, a 4 gap,
      // the mode column and a final 4 gap. With a left edge of 100, a name width of 30 and a mode
      // width of 14, this gives name 66–96, mode 48–62 and an outer edge of 44.
      boundary1 = (int) CentralBox.Left;
      name1 = boundary1 - 4;
      name0 = name1 - nameWidth;
      // Without modifier icons the mode column collapses onto the name column's left edge, and
      // only one outer gap remains.
      if (modeWidth == 0)
      {
        mode1 = name0;
        mode0 = mode1;
      }
      else
      {
        mode1 = name0 - 4;
        mode0 = mode1 - modeWidth;
      }
      boundary0 = mode0 - 4;
    }

    private void DetermineOutputXCoordinates(
      Font font,
      IEnumerable<IParameter> parameters,
      out int boundary0, out int boundary1,
      out int mode0, out int mode1,
      out int name0, out int name1)
    {
      var modeWidth = DetermineMaximumModeWidth(parameters);
      var nameWidth = DetermineMaximumNameWidth(font, parameters);

      // Columns are built rightward from the central box edge in the mirror order of the input
      // side: a gap, the name column, a gap, the mode column and a gap, each gap 4 wide.
      boundary0 = (int) CentralBox.Right;
      name0 = boundary0 + 4;
      name1 = name0 + nameWidth;
      // Without modifier icons the mode column has zero width at the name column's right edge.
      if (modeWidth == 0)
      {
        mode0 = name1;
        mode1 = mode0;
      }
      else
      {
        mode0 = name1 + 4;
        mode1 = mode0 + modeWidth;
      }
      boundary1 = mode1 + 4;
    }

    private static int DetermineMaximumNameWidth(
      Font font,
      IEnumerable<IParameter> parameters,
      int roundingUnit = 10)
    {
      // All parameters on one side share the widest display name, so their name columns line up.
      float width = 0;
      foreach (var param in parameters)
      {
        var word = param.DisplayName;
        if (!string.IsNullOrEmpty(word))
          width = System.Math.Max(width, font.MeasureString(word).Width);
      }

      // The width is rounded up to a whole number and then to a multiple of roundingUnit; 23.2
      // becomes 24 and then 30. A zero width stays zero.
      width = (float) Math.Ceiling(width);
      if (width.Equals(0))
        return (int) width;

      return roundingUnit * (int) Math.Ceiling(width / roundingUnit);
    }

    private static int DetermineMaximumModeWidth(IEnumerable<IParameter> parameters)
    {
      int maxIcons = 0;
      foreach (var param in parameters)
      {
        var icons = param.ModifierIcons;
        if (icons != null)
          maxIcons = System.Math.Max(maxIcons, icons.Count);
      }

      // Each icon is 14 wide with 2 between icons, so three icons need 3×14 + 2×2 = 46.
      const int iconWidth = 14,
                spacing = 2;
      int result = maxIcons * iconWidth;
      if (maxIcons > 1)
        result += (maxIcons - 1) * spacing;
      return result;
    }

    #endregion layout

    #region drawing

    protected sealed override void Draw(Context context, Skin skin, Capsule capsule)
    {
      var shade = skin.Shades[Owner];
      // Grips are registered on the capsule before DrawBackground draws it, so they become part of
      // its outline.
      if (skin.Fades.Grip > 0)
      {
        PreDrawAddInputGrips(capsule);
        PreDrawAddOutputGrips(capsule);
      }

      // Later steps paint over earlier ones. The parameters are drawn after the body and label,
      // and the foreground comes last.
      DrawUserName(context, skin, capsule, shade);
      DrawBackground(context, skin, capsule, shade);
      DrawContent(context, skin, capsule, shade);
      DrawLabel(context, skin, capsule, shade);
      DrawInputs(context, skin);
      DrawOutputs(context, skin);
      DrawForeground(context, skin, capsule, shade);
    }

    protected virtual void PreDrawAddInputGrips(Capsule capsule)
    {
      foreach (var input in Owner.Parameters.Inputs)
      {
        // Parameters with empty bounds have not been laid out and get no grip.
        if (input.Attributes.Bounds.IsEmpty)
          continue;

        // Uses the parameter's inlet height when its attributes expose one, and otherwise the
        // middle of its left edge.
        if (input.Attributes is IParameterAttributes atts)
          capsule.AddInputPlug(atts.Inlet.Y, GripKind.Normal);
        else
          capsule.AddInputPlug(input.Attributes.Bounds.MiddleLeft.Y, GripKind.Normal);
      }
    }

    protected virtual void PreDrawAddOutputGrips(Capsule capsule)
    {
      foreach (var output in Owner.Parameters.Outputs)
      {
        if (output.Attributes.Bounds.IsEmpty)
          continue;

        // Uses the outlet height when it is available, and otherwise the middle of the right edge.
        if (output.Attributes is IParameterAttributes atts)
          capsule.AddOutputPlug(atts.Outlet.Y, GripKind.Normal);
        else
          capsule.AddOutputPlug(output.Attributes.Bounds.MiddleRight.Y, GripKind.Normal);
      }
    }

    protected virtual void DrawUserName(Context context, Skin skin, Capsule capsule, Shade shade)
    {
      var name = Owner.UserName;
      if (string.IsNullOrWhiteSpace(name))
        return;

      PointF anchor;
      TextAnchor alignment;
      // The anchor sits 2 units off the slab's bottom or top edge, and the alignment makes the
      // text extend away from the slab.
      if (Settings.CanvasLabelAbove)
      {
        anchor = capsule.Slab.Bounds.MiddleBottom.Move(0, 2);
        alignment = TextAnchor.UpperMiddle;
      }
      else
      {
        anchor = capsule.Slab.Bounds.MiddleTop.Move(0, -2);
        alignment = TextAnchor.LowerMiddle;
      }

      var font = skin.Shape.FontLoud;
      // The user name is drawn at 75% opacity in the edge colour.
      context.Graphics.DrawAnchoredText(font, shade.Edge.WithA(0.75f), name, alignment, anchor);
    }

    protected virtual void DrawBackground(Context context, Skin skin, Capsule capsule, Shade shade)
    {
      // Message tinting grows as the text fade shrinks and is skipped when it falls below 0.05.
      // With a text fade of 0.25, the shade moves 75% toward the message colour.
      var messageFactor = 1f - skin.Fades.Text;
      if (messageFactor > 0.05f)
      {
        var data = Owner.State?.Data;
        Shade messageShade = null;
        if (data != null)
        {
          // Errors take precedence over warnings. A component with neither keeps its normal shade.
          if (data.Messages.ErrorCount > 0)
            messageShade = new Shade(skin.Messaging.Error);
          else if (data.Messages.WarningCount > 0)
            messageShade = new Shade(skin.Messaging.Warning);
        }

        if (messageShade != null)
          shade = shade.Interpolate(messageShade, messageFactor);
      }

      // The timer brackets only the capsule draw call.
      UI.Editor.Instance?.Canvas._capsRendering.Start();
      capsule.Draw(context.Graphics, Parts.TypicalBackground, shade, skin);
      UI.Editor.Instance?.Canvas._capsRendering.Stop();
    }

    protected virtual void DrawContent(Context context, Skin skin, Capsule capsule, Shade shade)
    {
      if (Owner.ResolveIconMode(Owner.IconMode) == NameIconMode.Icon)
      {
        DrawIcon(context, skin, capsule, shade);
        return;
      }

      DrawName(context, skin, capsule, shade);
    }

    protected virtual void DrawIcon(Context context, Skin skin, Capsule capsule, Shade shade)
    {
      var icon = Owner.Icon;
      // Nothing is drawn while the icon fade is 0 or below.
      if (icon == null || !(skin.Fades.Icon > 0))
        return;

      UI.Editor.Instance?.Canvas._iconRendering.Start();

      var box = ContentBox;
      // Below a text fade of 1, the icon box is blended toward the inner square of the slab apex
      // shrunk by 1, using Fades.Text as the blend factor. The box is then scaled by the icon
      // fade.
      if (skin.Fades.Text < 1)
      {
        var apex = capsule.Slab.Apex.ToInnerSquare().AdjustSides(-1);
        box = box.Interpolate(apex, skin.Fades.Text);
      }
      box = box.Scale(skin.Fades.Icon);
      icon.Draw(new IconContext(context, box, shade.Apex));

      UI.Editor.Instance?.Canvas._iconRendering.Stop();
    }

    protected virtual void DrawName(Context context, Skin skin, Capsule capsule, Shade shade)
    {
      // Square corners use a plain fill; otherwise the content box is filled as a rounded path
      // that is disposed after use.
      if (skin.Shape.Corners.AllZero)
        context.Graphics.FillRectangle(shade.Edge, ContentBox);
      else
      {
        using (var path = ContentBox.ToRoundedRectangle(skin.Shape.Corners))
          context.Graphics.FillPath(shade.Edge, path);
      }

      var lines = _nameLines;
      // The list is empty or null when the name produced no lines or the layout ran in icon mode.
      if (lines.IsNullOrEmpty())
        return;

      var font = skin.Shape.FontWord;
      foreach (var line in lines)
      {
        // Stored offsets are relative to ContentBox, so they are turned into canvas positions
        // here.
        var point = line.Item2;
        point.X += ContentBox.X;
        point.Y += ContentBox.Y;
        context.Graphics.DrawText(font, shade.Apex, point, line.Item1);
      }
    }

    protected virtual void DrawLabel(Context context, Skin skin, Capsule capsule, Shade shade)
    {
      var label = Owner.Label;
      if (label == null || !(skin.Fades.Grip > 0))
        return;

      UI.Editor.Instance?.Canvas._textRendering.Start();

      var box = LabelBox;
      // Label strips of 5 units or less are too small for text, so nothing is drawn.
      if (box.Height > 5)
      {
        var font = StandardFonts.Sans(FontSize.Small);
        var size = font.MeasureString(label);
        size.Height *= LabelScale;
        // Wider labels get a smaller font in proportion. A 120-wide label in a 60-wide box is
        // drawn at half the font size.
        if (size.Width > box.Width)
        {
          var factor = box.Width / size.Width;
          font = font.Resize(font.Size * factor);
        }

        // The anchor is placed half the squashed text height above the strip bottom, plus 1.
        var anchor = box.MiddleBottom.Move(0, -size.Height / 2 - 1);
        var colour = shade.Text.WithA(0.6f * skin.Fades.Grip);
        using (context.Graphics.SaveTransformState())
        {
          // Scaling at the anchor squashes the text vertically by LabelScale while keeping the
          // anchor in place.
          var transform = Matrix.FromScaleAt(1, LabelScale, anchor.X, anchor.Y);
          context.Graphics.MultiplyTransform(transform);
          context.Graphics.DrawCenteredText(anchor, font, colour, label);
        }
      }

      UI.Editor.Instance?.Canvas._textRendering.Stop();
    }

    protected virtual void DrawInputs(Context context, Skin skin)
    {
      foreach (var input in Owner.Parameters.Inputs)
        input.Attributes.Draw(context, skin);
    }

    protected virtual void DrawOutputs(Context context, Skin skin)
    {
      foreach (var output in Owner.Parameters.Outputs)
        output.Attributes.Draw(context, skin);
    }

    protected virtual void DrawForeground(Context context, Skin skin, Capsule capsule, Shade shade)
    {
      capsule.Draw(context.Graphics, Parts.TypicalForeground, shade, skin);
      DrawForegroundDecorations(context, skin, capsule, shade);

      // Buttons and tentative grips are drawn only for components that support variable
      // parameters, on top of the foreground.
      if (Owner.SupportsVariableParameters)
      {
        DrawVariableParameterUi(context, skin, shade);
        DrawTentativeInputUi(context, skin);
        DrawTentativeOutputUi(context, skin);
      }
    }

    protected virtual void DrawForegroundDecorations(Context context, Skin skin, Capsule capsule, Shade shade)
    {
    }

    #endregion drawing

    #region variable parameters

    public bool ShowTentativeInputs
    {
      // The getter reports true once the animation's Value1 equals 1. The setter retargets the
      // animation to 1 or 0 through +=, and always to 0 when variable parameters are unsupported.
      get => _tentativeInputs.Value1.Equals(1f);
      set
      {
        if (!Owner.SupportsVariableParameters)
          value = false;
        _tentativeInputs += value ? 1f : 0f;
      }
    }

    public bool ShowTentativeOutputs
    {
      // Uses the same rules as ShowTentativeInputs, applied to the output animation.
      get => _tentativeOutputs.Value1.Equals(1f);
      set
      {
        if (!Owner.SupportsVariableParameters)
          value = false;
        _tentativeOutputs += value ? 1f : 0f;
      }
    }

    public IEnumerable<TentativeGrip> TentativeInputs
    {
      get
      {
        var count = Owner.Parameters.InputCount;
        // There are count + 1 slots, including the positions above the first parameter and below
        // the last. With 2 inputs, slot 0 sits at the top of input 0, slot 1 halfway between input
        // 0's bottom and input 1's top, and slot 2 at input 1's bottom.
        for (int i = 0; i <= count; i++)
        {
          if (!Owner.CanCreateParameter(Side.Input, i))
            continue;

          var before = i == 0 ? null : Owner.Parameters.Input(i - 1);
          var after = i == count ? null : Owner.Parameters.Input(i);
          // Positions are computed lazily, so they reflect the bounds at the time of enumeration.
          var y = BetweenParameters(before, after);
          var x = Bounds.Left;
          yield return new TentativeGrip(Owner, Side.Input, i, new PointF(x, y));
        }
      }
    }

    public IEnumerable<TentativeGrip> TentativeOutputs
    {
      get
      {
        var count = Owner.Parameters.OutputCount;
        // Mirrors the input slots, with grips placed on the right bounds edge.
        for (int i = 0; i <= count; i++)
        {
          if (!Owner.CanCreateParameter(Side.Output, i))
            continue;

          var before = i == 0 ? null : Owner.Parameters.Output(i - 1);
          var after = i == count ? null : Owner.Parameters.Output(i);
          var y = BetweenParameters(before, after);
          var x = Bounds.Right;
          yield return new TentativeGrip(Owner, Side.Output, i, new PointF(x, y));
        }
      }
    }

    private static float BetweenParameters(IParameter before, IParameter after)
    {
      var above = before?.Attributes;
      var below = after?.Attributes;

      // With only one neighbour, the slot sits on that neighbour's near edge. With two, it sits at
      // the midpoint of the gap between them.
      if (above == null)
      {
        if (below == null)
          return -10000f;
        return below.Bounds.Top;
      }

      if (below == null)
        return above.Bounds.Bottom;

      return 0.5f * above.Bounds.Bottom + 0.5f * below.Bounds.Top;
    }

    private void DrawVariableParameterUi(Context context, Skin skin, Shade shade)
    {
      _zuiInTopRight = false;
      // The button list is left as it was when the fade hides these controls.
      if (skin.Fades.Zuis <= 0)
        return;

      UpdateVariableParameterUi();
      if (_buttons.Count == 0)
        return;

      // Buttons are repositioned from the current layout before hover and drawing use their discs.
      foreach (var btn in _buttons)
        btn.Move(Owner);

      if (context.Control is UI.Canvas.Canvas canvas)
      {
        // Redraws follow the mouse so hover state and Range stay current. The mouse position is
        // mapped into content coordinates to match the discs.
        canvas.RedrawOnMouseMove = true;
        var mouse = canvas.Map(Mouse.Position, CoordinateSystem.Screen, CoordinateSystem.Content);

        foreach (var btn in _buttons)
          btn.Range = btn.Disc.Centre.Distance(mouse);

        foreach (var btn in _buttons)
        {
          if (btn.Disc.Contains(mouse))
            btn.MouseEnter(Owner);
          else
            btn.MouseLeave();
        }
      }
      else
      {
        // Without a canvas there is no mouse position, so Range is marked NaN.
        foreach (var btn in _buttons)
          btn.Range = float.NaN;
      }

      foreach (var btn in _buttons)
        btn.Draw(context, skin, shade);
    }

    private void UpdateVariableParameterUi()
    {
      if (_buttons == null)
        _buttons = new List<ParameterZuiButton>();

      // The cursor is shared by every Existing call and only moves forward. Because the requests
      // follow the same order as the stored list, one pass can reuse matching buttons.
      int cursor = 0;
      ParameterZuiButton Existing(Side side, bool create, int index)
      {
        while (cursor < _buttons.Count)
        {
          var btn = _buttons[cursor];
          // An input request stops at the first output button, and an output request skips past
          // input buttons. The same rule applies to create and remove requests.
          if (side == Side.Input && btn.Side == Side.Output)
            return null;
          if (side == Side.Output && btn.Side == Side.Input)
          {
            cursor++;
            continue;
          }
          if (create && !btn.CreateParameter)
            return null;
          if (!create && btn.CreateParameter)
          {
            cursor++;
            continue;
          }
          if (btn.Index == index)
            return btn;
          // A higher index means there is no match. The cursor stays put so a later request can
          // still claim that button. For example, with old buttons AddIn0 and AddIn2, a request
          // for AddIn1 passes AddIn0 and stops at AddIn2, which then matches the next request.
          if (btn.Index > index)
            return null;
          cursor++;
        }

        return null;
      }

      var buttons = new List<ParameterZuiButton>(_buttons.Count);
      // Add loops run to count inclusive because a parameter can be inserted after the last one.
      // Remove loops stop below count.
      for (int i = 0; i <= Owner.Parameters.InputCount; i++)
        if (Owner.CanCreateParameter(Side.Input, i))
          buttons.Add(Existing(Side.Input, true, i) ?? ParameterZuiButton.AddInput(i));

      for (int i = 0; i < Owner.Parameters.InputCount; i++)
        if (Owner.CanRemoveParameter(Side.Input, i))
          buttons.Add(Existing(Side.Input, false, i) ?? ParameterZuiButton.RemoveInput(i));

      for (int i = 0; i <= Owner.Parameters.OutputCount; i++)
        if (Owner.CanCreateParameter(Side.Output, i))
        {
          if (i == 0)
            _zuiInTopRight = true;
          buttons.Add(Existing(Side.Output, true, i) ?? ParameterZuiButton.AddOutput(i));
        }

      for (int i = 0; i < Owner.Parameters.OutputCount; i++)
        if (Owner.CanRemoveParameter(Side.Output, i))
          buttons.Add(Existing(Side.Output, false, i) ?? ParameterZuiButton.RemoveOutput(i));

      _buttons = buttons;
    }

    private void DrawTentativeInputUi(Context context, Skin skin)
    {
      DrawTentativeGripUi(context, skin, _tentativeInputs, TentativeInputs);
    }

    private void DrawTentativeOutputUi(Context context, Skin skin)
    {
      DrawTentativeGripUi(context, skin, _tentativeOutputs, TentativeOutputs);
    }

    private static void DrawTentativeGripUi(
      Context context,
      Skin skin,
      Animated<float> sizeAnimation,
      IEnumerable<TentativeGrip> collection)
    {
      // The animation factor scales both grip radii. Nothing is drawn below 0.01 or when the outer
      // radius is under half a unit.
      var factor = context.Animate(sizeAnimation);
      if (factor < 0.01)
        return;

      var grip = skin.Grips[GripKind.Tentative];
      var inner = factor * grip.InnerRadius;
      var outer = factor * (grip.InnerRadius + grip.OuterRadius);
      if (outer < 0.5f)
        return;

      foreach (var tentative in collection)
      {
        // Each disc is drawn only when it is visible. For example, with InnerRadius 4, OuterRadius
        // 3 and a factor of 0.5, the inner radius is 2 and the outer 3.5.
        if (outer > inner + 0.1f)
          context.Graphics.FillCircle(grip.Outer, new CircleF(tentative.Point, outer));
        if (inner > 0.2f)
          context.Graphics.FillCircle(grip.Inner, new CircleF(tentative.Point, inner));
      }
    }

    #endregion variable parameters

    #region zui

    public Responses Responder => _responder;

    private sealed class ComponentResponder : Responses
    {
      private readonly ComponentAttributes Atts;

      public ComponentResponder(ComponentAttributes atts)
      : base(CoordinateSystem.Content)
      {
        Atts = atts;
      }

      /// <summary>
      /// Only primary clicks on a button are handled here; anything else goes to the base
      /// responses.
      /// </summary>
      public override Response MouseDown(ResponseMouseArgs e)
      {
        if (e.Buttons == MouseButtons.Primary)
        {
          var owner = Atts.Owner;
          var btn = Atts.ZuiButtonAt(e.ContentLocation);
          if (btn != null)
          {
            // The change is recorded as one undoable action list, then the owner runs
            // VariableParameterMaintenance.
            if (btn.CreateParameter && owner.CanCreateParameter(btn.Side, btn.Index))
            {
              var actions = new ActionList();
              owner.DoCreateParameter(btn.Side, btn.Index, actions);
              owner.Document.Undo.Do(new VerbNoun("Insert", $"{btn.Side}"), actions);

              owner.VariableParameterMaintenance();
              
              // Shift the pivot so that relative click position of the component is maintained.
              Atts.Pivot = Atts.Pivot.Move(0, -10);
            }
            else if (btn.RemoveParameter && owner.CanRemoveParameter(btn.Side, btn.Index))
            {
              var actions = new ActionList();
              owner.DoRemoveParameter(btn.Side, btn.Index, actions);
              owner.Document.Undo.Do(new VerbNoun("Remove", $"{btn.Side}"), actions);

              owner.VariableParameterMaintenance();

              // Shift the pivot so that relative click position of the component is maintained.
              Atts.Pivot = Atts.Pivot.Move(0, 10);
            }

            // A button hit always invalidates the layout, restarts the solution and reports
            // Handled, even when neither change was allowed.
            Atts.InvalidateLayout();
            owner.Document?.Solution.Start(SolutionMode.Regular);
            return Response.Handled;
          }
        }

        return base.MouseDown(e);
      }
    }
    #endregion zui
  }
}
