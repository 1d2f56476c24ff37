/*
 * Draws a component in a fixed back-to-front order: grip plugs registered on the capsule, the
 * background tinted towards an error or warning colour, the icon or the name text, the label, the
 * parameters, the foreground, and then the variable-parameter controls. Drawing reads the boxes
 * and name lines cached by Layout and never recomputes them. For components with variable
 * parameters, it rebuilds the add/remove button list each frame, reusing existing button
 * instances, updates their hover state from the mouse, and draws animated tentative grips at
 * insertion points between parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Components;
using Grasshopper.Doc;
using Grasshopper.Doc.Attributes;
using Grasshopper.Extensions;
using Grasshopper.Parameters;
using Grasshopper.UI;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Canvas;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Interaction;
using Grasshopper.UI.Primitives;
using Grasshopper.UI.Resources;
using Grasshopper.UI.Skinning;
using Grasshopper.UI.Tooltip;

namespace Grasshopper.Doc.Attributes
{
    public partial class ComponentAttributes
    {
        #region Drawing

        /// <summary>
        /// Sealed, so subclasses change drawing only through the virtual steps; later steps paint
        /// over earlier ones.
        /// </summary>
        protected sealed override void Draw(Context context, Skin skin, Capsule capsule)
        {
            var shade = skin.Shades[Owner];

            // Plugs are registered only while grips are faded in, before the capsule is drawn.
            if (skin.Fades.Grip > 0)
            {
                PreDrawAddInputGrips(capsule);
                PreDrawAddOutputGrips(capsule);
            }

            DrawBackground(context, skin, capsule, shade);
            DrawContent(context, skin, capsule, shade); // Icon or Nickname
            DrawLabel(context, skin, capsule, shade);
            DrawInputs(context, skin);
            DrawOutputs(context, skin);
            DrawForeground(context, skin, capsule, shade);
        }

        /// <summary>
        /// Adds up remark, warning and error counts from the component and every parameter that has
        /// data, then sets the capsule's three message flags; an inactive component leaves the
        /// flags untouched.
        /// </summary>
        private void PreDrawAddMessageBar(Capsule capsule)
        {
            if (Owner.Activity == ComponentActivity.None)
                return;

            int remark = 0;
            int warning = 0;
            int error = 0;

            {
                var state = Owner.State;
                if (state.Data != null)
                {
                    remark += state.Data.Messages.RemarkCount;
                    warning += state.Data.Messages.WarningCount;
                    error += state.Data.Messages.ErrorCount;
                }
            }

            foreach (var param in Owner.Parameters)
            {
                var state = param.State;
                if (state.Data != null)
                {
                    remark += state.Data.Messages.RemarkCount;
                    error += state.Data.Messages.ErrorCount;
                    warning += state.Data.Messages.WarningCount;
                }
            }

            capsule.HasInfoMessage = remark > 0;
            capsule.HasErrorMessage = error > 0;
            capsule.HasWarningMessage = warning > 0;
        }
        protected virtual void PreDrawAddInputGrips(Capsule capsule)
        {
            foreach (var param in Owner.Parameters.Inputs)
            {
                // Parameters that have not been laid out yet are skipped.
                if (param.Attributes.Bounds.IsEmpty)
                    continue;
                // Parameter attributes that expose an inlet use its y; otherwise the middle of the
                // left edge of their bounds is used.
                if (param.Attributes is IParameterAttributes interactive)
                    capsule.AddInputPlug(interactive.Inlet.Y, GripKind.Normal);
                else
                    capsule.AddInputPlug(param.Attributes.Bounds.MiddleLeft.Y, GripKind.Normal);
            }
        }
        protected virtual void PreDrawAddOutputGrips(Capsule capsule)
        {
            foreach (var param in Owner.Parameters.Outputs)
            {
                if (param.Attributes.Bounds.IsEmpty)
                    continue;
                if (param.Attributes is IParameterAttributes interactive)
                    capsule.AddOutputPlug(interactive.Outlet.Y, GripKind.Normal);
                else
                    capsule.AddOutputPlug(param.Attributes.Bounds.MiddleRight.Y, GripKind.Normal);
            }
        }

        /// <summary>
        /// With selection = 1 − Fades.Text, the shade is blended towards the fault colour once
        /// selection exceeds 0.05, and errors take precedence over warnings. Example: Fades.Text
        /// 0.25 gives selection 0.75.
        /// </summary>
        protected virtual void DrawBackground(Context context, Skin skin, Capsule capsule, Shade shade)
        {
            // Interpolate towards error/warning shade
            float selection = 1.0f - skin.Fades.Text;
            if (selection > 0.05f)
            {
                var data = Owner.State?.Data;
                Shade fault = null;
                if (data != null)
                {
                    if (data.Messages.ErrorCount > 0)
                        fault = new Shade(skin.Messaging.Error);
                    else if (data.Messages.WarningCount > 0)
                        fault = new Shade(skin.Messaging.Warning);
                }

                if (fault != null)
                    shade = shade.Interpolate(fault, selection);
            }

            var editor = Editor.Instance;

            editor?.Canvas._capsRendering.Start();
            capsule.Draw(context.Graphics, Parts.TypicalBackground, shade, skin);
            editor?.Canvas._capsRendering.Stop();
        }
        protected virtual void DrawContent(Context context, Skin skin, Capsule capsule, Shade shade)
        {
            // Uses the same mode test as LayoutCentralBox, so the drawing matches the box that was
            // sized.
            if (Owner.ResolveIconMode(Owner.IconMode) == MessageIconMode.Tile)
                DrawIcon(context, skin, capsule, shade);
            else
                DrawName(context, skin, capsule, shade);
        }
        /// <summary>
        /// Draws only when there is an icon and its fade is above zero. While Fades.Text is below
        /// 1, the bounds are blended between ContentBox and the capsule's inner square shrunk by 1,
        /// then scaled by Fades.Icon.
        /// </summary>
        protected virtual void DrawIcon(Context context, Skin skin, Capsule capsule, Shade shade)
        {
            var icon = Owner.Icon;
            if (icon != null && skin.Fades.Icon > 0)
            {
                var editor = Editor.Instance;
                editor?.Canvas._iconRendering.Start();

                var bounds = ContentBox;

                // Lerp icon size from full content box to inner square.
                if (skin.Fades.Text < 1f)
                    bounds = bounds.Interpolate(capsule.Slab.Apex.ToInnerSquare().AdjustSides(-1), skin.Fades.Text);

                bounds = bounds.Scale(skin.Fades.Icon);
                icon.Draw(new IconContext(context, bounds, shade.Apex));

                editor?.Canvas._iconRendering.Stop();
            }
        }   
        /// <summary>
        /// Fills ContentBox with a plain rectangle when all corners are zero, otherwise with a
        /// rounded shape, then draws each cached line offset by ContentBox's origin.
        /// </summary>
        protected virtual void DrawName(Context context, Skin skin, Capsule capsule, Shade shade)
        {
            if (skin.Shape.Corners.AllZero)
                context.Graphics.FillRectangle(shade.Edge, ContentBox);
            else
            {
                using (var parallelogram = ContentBox.ToRoundedRectangle(skin.Shape.Corners))
                    context.Graphics.FillPath(shade.Edge, parallelogram);
            }

            var lines = _nameLines;
            if (!lines.IsNullOrEmpty())
            {
                var font = skin.Shape.FontWord.ToEtoFont();
                foreach (var entry in lines)
                {
                    var pivot = entry.Item2;
                    pivot.X += ContentBox.X;
                    pivot.Y += ContentBox.Y;
                    context.Graphics.DrawText(font, shade.Apex, pivot, entry.Item1);
                }
            }
        }
        /// <summary>
        /// Skips when there is no label or the grips are hidden, and draws only when the strip is
        /// more than 5 units tall. Text that is too wide shrinks its font in proportion, e.g. a
        /// 100-wide label in an 80-wide box uses 0.8 times the size.
        /// </summary>
        protected virtual void DrawLabel(Context context, Skin skin, Capsule capsule, Shade shade)
        {
            string label = Owner.Label;
            if (label == null || skin.Fades.Grip <= 0)
                return;

            var editor = Editor.Instance;
            // Stop is placed outside the height check, so every Start is paired with a Stop.
            editor?.Canvas._textRendering.Start();

            var box = LabelBox;
            if (box.Height > 5)
            {
                var font = StandardFonts.Sans(FontSize.Small);
                var size = font.MeasureString(label);
                size.Height *= LabelScale;

                if (size.Width > box.Width)
                {
                    float ratio = box.Width / size.Width;
                    font = font.Resize(font.Size * ratio);
                }

                // Anchors the text half a scaled line height plus 1 above the strip's bottom
                // centre.
                var anchor = box.MiddleBottom.Move(0.0f, -size.Height / 2.0f - 1);
                var colour = shade.Text.WithA(0.6f * skin.Fades.Grip);

                using (context.Graphics.SaveTransformState())
                {
                    // Squashes the text vertically by LabelScale about the anchor, matching the
                    // height reserved in LayoutBounds; the saved transform is restored when the
                    // block ends.
                    var transform = Matrix.FromScaleAt(1.0f, LabelScale, anchor.X, anchor.Y);
                    context.Graphics.MultiplyTransform(transform);
                    context.Graphics.DrawCenteredText(anchor, font, colour, label);
                }
            }

            editor?.Canvas._textRendering.Stop();
        }
        protected virtual void DrawInputs(Context context, Skin skin)
        {
            var inputs = Owner.Parameters.Inputs;
            foreach (var param in inputs)
                param.Attributes.Draw(context, skin);
        }
        protected virtual void DrawOutputs(Context context, Skin skin)
        {
            var outputs = Owner.Parameters.Outputs;
            foreach (var param in outputs)
                param.Attributes.Draw(context, skin);
        }
        /// <summary>
        /// Variable-parameter buttons and tentative grips are drawn last, above the foreground and
        /// its decorations.
        /// </summary>
        protected virtual void DrawForeground(Context context, Skin skin, Capsule capsule, Shade shade)
        {
            capsule.Draw(context.Graphics, Parts.TypicalForeground, shade, skin);
            DrawForegroundDecorations(context, skin, capsule, shade);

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


        #region ZUI
        
        /// <summary>
        /// The getter reports true only when the animation's Value1 equals exactly 1. The setter
        /// forces false for owners without variable parameters and applies a target of 1 or 0
        /// through the animation's += operator.
        /// </summary>
        public bool ShowTentativeInputs
        {
            get
            { 
                return _tentativeInputs.Value1.Equals(1.0f); 
            }
            set
            { 
                if (!Owner.SupportsVariableParameters) value = false; 
                _tentativeInputs += value ? 1.0f : 0.0f; }
            }

        public bool ShowTentativeOutputs
        {
            get
            { 
                return _tentativeOutputs.Value1.Equals(1.0f); 
            }
            set
            {
                if (!Owner.SupportsVariableParameters) value = false;
               _tentativeOutputs += value ? 1.0f : 0.0f; }
        }

        /// <summary>
        /// Created through Animators.Finished with value 0, so tentative inputs start hidden.
        /// </summary>
        private Animated<float> _tentativeInputs = Animators.Finished(0.0f, Duration.Normal, Motion.Linear);
        /// <summary>
        /// Yields one grip per insertion slot 0..n where creation is allowed, on the left edge of
        /// Bounds. Example: with 2 inputs, slot 0 sits at the first input's top, slot 2 at the last
        /// input's bottom, and slot 1 midway between them.
        /// </summary>
        public IEnumerable<TentativeGrip> TentativeInputs
        {
            get
            {
                int n = Owner.Parameters.InputCount;
                for (int i = 0; i <= n; ++i)
                {
                    if (!Owner.CanCreateParameter(Side.Input, i))
                        continue;
                    var prev = (i == 0 ? null : Owner.Parameters.Input(i - 1));
                    var next = (i == n ? null : Owner.Parameters.Input(i));
                    float y = BetweenParameters(prev, next);
                    float x = Bounds.Left;
                    yield return new TentativeGrip(Owner, Side.Input, i, new PointF(x, y));
                }
            }
        }

        private Animated<float> _tentativeOutputs = Animators.Finished(0.0f, Duration.Normal, Motion.Linear);

        public IEnumerable<TentativeGrip> TentativeOutputs
        {
            get
            {
                int n = Owner.Parameters.OutputCount;
                for (int i = 0; i <= n; ++i)
                {
                    if (!Owner.CanCreateParameter(Side.Output, i))
                        continue;
                    var prev = (i == 0 ? null : Owner.Parameters.Output(i - 1));
                    var next = (i == n ? null : Owner.Parameters.Output(i));
                    float y = BetweenParameters(prev, next);
                    float x = Bounds.Right;
                    yield return new TentativeGrip(Owner, Side.Output, i, new PointF(x, y));
                }
            }
        }

        #endregion

        /// <summary>
        /// With no previous parameter, uses the top of the next one; with no next parameter, uses
        /// the bottom of the previous one; otherwise uses the midpoint of the gap between them.
        /// </summary>
        private static float BetweenParameters(IParameter before, IParameter after)
        {
            if (before == null) 
                return after.Attributes.Bounds.Top;

            if (after == null) 
                return before.Attributes.Bounds.Bottom;

            return 0.5f * before.Attributes.Bounds.Bottom + 0.5f * after.Attributes.Bounds.Top;
        }

        #region Variable Zui

        /// <summary>
        /// Clears _zuiInTopRight on every draw; UpdateVariableParameterUi sets it again when it
        /// applies.
        /// </summary>
        private void DrawVariableParameterUi(Context context, Skin skin, Shade shade)
        {
            _zuiInTopRight = false;

            if (skin.Fades.Zuis <= 0.0f)
                return;

            UpdateVariableParameterUi();
            if (_buttons.Count == 0)
                return;

            foreach (var zui in _buttons)
                zui.Move(Owner);

            if (context.Control is Grasshopper.UI.Canvas.Canvas canvas)
            {
                // Redraws on mouse move so hover changes show up; the mouse position is mapped
                // from screen to content coordinates before testing.
                canvas.RedrawOnMouseMove = true;
                var mouse = canvas.Map(Mouse.Position, CoordinateSystem.Screen, CoordinateSystem.Content);
                foreach (var button in _buttons)
                    button.Range = button.Disc.Centre.Distance(mouse);
                foreach (var button in _buttons)
                {
                    if (button.Disc.Contains(mouse)) button.MouseEnter(Owner);
                    else button.MouseLeave();
                }
            }
            else
            {
                foreach (var button in _buttons)
                    button.Range = Single.NaN;
            }

            foreach (var zui in _buttons)
                zui.Draw(context, skin, shade);
        }
        /// <summary>
        /// The list is ordered as input creates, input removes, output creates, output removes,
        /// each by ascending index; NextButton's single forward walk depends on this order.
        /// </summary>
        private List<ParameterZuiButton> _buttons = new List<ParameterZuiButton>();

        // This data flag is set when drawing the zui buttons.
        internal bool _zuiInTopRight;

        /// <summary>
        /// Rebuilds the list in its fixed order and keeps an existing instance wherever one matches
        /// side, kind and index, so a button's state carries over between frames.
        /// </summary>
        private void UpdateVariableParameterUi()
        {
            if (_buttons == null)
                _buttons = new List<ParameterZuiButton>();

            int head = 0;

            // head is a cursor that only moves forward. Buttons from an earlier group or at a
            // smaller index are skipped, while null leaves head in place so the button can match a
            // later request. Example: old AddInput(0), AddInput(2) and a request for 1 walk past
            // 0, stop at 2 and return null, so a new AddInput(1) is made and 2 matches next.
            ParameterZuiButton NextButton(Side side, bool create, int index)
            {
                // Maximum index exceeded, no button found.
                if (head >= _buttons.Count)
                    return null;

                var button = _buttons[head];
                if (side == Side.Input && button.Side == Side.Output)
                    return null;
                if (side == Side.Output && button.Side == Side.Input)
                {
                    ++head; // Skip
                    return NextButton(side, create, index);
                }

                if (create && !button.CreateParameter)
                    return null;
                if (!create && button.CreateParameter)
                {
                    ++head; // Skip
                    return NextButton(side, create, index);
                }

                if (button.Index == index)
                    return button;
                if (button.Index > index)
                    return null;

                // Keep walking.
                ++head;
                return NextButton(side, create, index);
            }

            var buttons = new List<ParameterZuiButton>(_buttons.Count);

            // Uses <= because a parameter can also be inserted after the last one.
            for (int i = 0; i <= Owner.Parameters.InputCount; ++i)
            {
                if (Owner.CanCreateParameter(Side.Input, i))
                    buttons.Add(NextButton(Side.Input, true, i) ?? ParameterZuiButton.AddInput(i));
            }

            // Removal only applies to existing indices, hence <.
            for (int i = 0; i < Owner.Parameters.InputCount; ++i)
            {
                if (Owner.CanRemoveParameter(Side.Input, i))
                    buttons.Add(NextButton(Side.Input, false, i) ?? ParameterZuiButton.RemoveInput(i));
            }

            for (int i = 0; i <= Owner.Parameters.OutputCount; ++i)
            {
                if (Owner.CanCreateParameter(Side.Output, i))
                {
                    if (i == 0)
                        _zuiInTopRight = true;
                    buttons.Add(NextButton(Side.Output, true, i) ?? ParameterZuiButton.AddOutput(i));
                }
            }

            for (int i = 0; i < Owner.Parameters.OutputCount; ++i)
            {
                if (Owner.CanRemoveParameter(Side.Output, i))
                    buttons.Add(NextButton(Side.Output, false, i) ?? ParameterZuiButton.RemoveOutput(i));
            }

            // The new list replaces the field in one assignment rather than being edited in place.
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
        /// <summary>
        /// The animated value scales both radii. Nothing is drawn when it is below 0.01 or the
        /// outer radius is below 0.5; the ring is drawn only when it is visibly wider than the
        /// inner disc, and the inner disc is drawn on top of it.
        /// </summary>
        private static void DrawTentativeGripUi(Context context, Skin skin, Animated<float> sizeAnimation, IEnumerable<TentativeGrip> collection)
        {
            float alpha = context.Animate(sizeAnimation);
            if (alpha < 0.01)
                return;

            var grip = skin.Grips[GripKind.Tentative];

            float rInner = alpha * grip.InnerRadius;
            float rOuter = alpha * (grip.InnerRadius + grip.OuterRadius);
            if (rOuter < 0.5f)
                return;

            foreach (var loc in collection)
            {
                if (rOuter > rInner + 0.1f)
                    context.Graphics.FillCircle(grip.Outer, new CircleF(loc.Point, rOuter));
                if (rInner > 0.2f)
                    context.Graphics.FillCircle(grip.Inner, new CircleF(loc.Point, rInner));
            }
        }
        #endregion
        #endregion
    }
}
