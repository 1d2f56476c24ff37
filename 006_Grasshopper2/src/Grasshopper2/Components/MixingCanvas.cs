/*
 * Builds a small editable canvas on which a user wires a component's inputs to its outputs to
 * define how they mix. CreateCanvas takes the document from the component, locks down most canvas
 * actions and lets wires run only from parameters tagged "Input" to parameters tagged "Output".
 * The recipe buttons and the Delete key change the wires through undoable actions and then start a
 * solution. When a solution completes, SolutionHandler parses the document back into the
 * component's recipe and expires the component. After the wires are painted, each connected wire
 * gets a coloured numbered disc showing its source's position in the target's input list.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Skinning;
using Grasshopper2.Undo;

namespace Grasshopper2.Components
{
    /// <summary>
    /// Binds one component to the mixing canvases created for it, and every handler here reads or
    /// writes that component's recipe.
    /// </summary>
    public class MixingCanvas
    {
        public MixingCanvas(Component component)
        {
            this.Component = component ?? throw new ArgumentNullException(nameof(component));
        }

        public Component Component { get; }

        /// <summary>
        /// The canvas is sized to the document's object bounds plus 60 wide and 100 high, then
        /// navigated to those bounds adjusted by 3 * 10 = 30, so the view fits the parameters with
        /// some margin.
        /// </summary>
        public UI.Canvas.Canvas CreateCanvas()
        {
            var doc = Component.CreateMixingDocument();
            var c = new Grasshopper2.UI.Canvas.Canvas
            {
                Width = (int)doc.Objects.AttributeBounds.Width + 60,
                Height = (int)doc.Objects.AttributeBounds.Height + 100,
                Document = doc
            };
            var v1 = doc.Objects.AttributeBounds.AdjustSides(3 * 10);
            c.Navigate(v1, (0.5f, 1.0f), Duration.Abrupt);
            c.AllowedActions.AllowDrag = false;
            c.AllowedActions.AllowDropFile = false;
            c.AllowedActions.AllowObjectMenu = false;
            c.AllowedActions.AllowCanvasMenu = false;
            c.AllowedActions.AllowMakeObject = false;
            c.AllowedActions.AllowDeleteObject = false;
            c.AllowedActions.AllowObjectResponse = false;
            c.AllowedActions.MakeWireFilter = MakeWireHandler;
            c.SkinLit = FixWireSkin(c.SkinLit);
            c.SkinDim = FixWireSkin(c.SkinDim);
            c.AfterPaintWires += AfterPaintWiresHandler;
            var corner = FloatingPosition.TopLeft;
            var icon1 = AbstractIcon.FromName("MetaInheritanceNone");
            var icon2 = AbstractIcon.FromName("MetaInheritanceDefault");
            var icon3 = AbstractIcon.FromName("MetaInheritanceFull");
            c.FloatingButtons.Add(corner, "Empty Recipe", "Remove all connections.", OpenColor.Gray3, icon1,
                click: (_, __) => InstateEmpty(doc));
            c.FloatingButtons.Add(corner, "Default Recipe", "Create all default connections.",
                OpenColor.Gray2, icon2, click: (_, __) => InstateDefault(doc));
            c.FloatingButtons.Add(corner, "Full Recipe", "Create all possible connections.", OpenColor.Gray1, icon3,
                click: (_, __) => InstateFull(doc));
            c.KeyDown += KeyDownHandler;
            c.Document.Solution.SolutionCompleted += SolutionHandler;
            return c;
        }

        /// <summary>
        /// Wires of the Null kind are drawn with the Item wire style, so connections that carry no
        /// data still look like ordinary wires.
        /// </summary>
        private Skin FixWireSkin(Skin skin)
        {
            return skin.WithWires(skin.Wires.With(WireKind.Null, skin.Wires[WireKind.Item]));
        }

        /// <summary>
        /// The filter reads the "MixingType" tag with an empty default, so an untagged parameter on
        /// either end, or a wire from Output to Input, is refused.
        /// </summary>
        private bool MakeWireHandler((IParameter Source,IParameter Target) tuple)
        {
            return tuple.Source.CustomValues.Get("MixingType", string.Empty) == "Input" &&
                   tuple.Target.CustomValues.Get("MixingType", string.Empty) == "Output";
        }

        private void SolutionHandler(object sender, SolutionEventArgs e)
        {
            //Fetch recipe on every solution
            Component.Parameters.MetaMixingRecipe = Component.ParseMixingDocument(e.Document);
            // Expiring the owner through its own document makes it solve again with the recipe
            // that was just parsed.
            Component.Document?.Solution.DelayedExpire(Component);
        } 

        private void KeyDownHandler(object sender, KeyEventArgs e)
        {
            if (sender is UI.Canvas.Canvas c)
            {
                switch (e.Key)
                {
                    case Keys.Z:

                        if (Keyboard.Modifiers == EditorMainMenu.CKey)
                        {
                            c.Document.Undo.Undo();
                        }

                        // The key is marked handled even without the modifier, so a plain Z or Y
                        // never reaches the canvas's other key handling.
                        e.Handled = true;
                        break;
                    case Keys.Y:

                        if (Keyboard.Modifiers == EditorMainMenu.CKey)
                        {
                            c.Document.Undo.Redo();
                        }

                        e.Handled = true;
                        break;
                    case Keys.Backspace:
                    case Keys.Delete:

                        // Only the selected wires are deleted; the null arguments leave objects
                        // alone, and the solution that follows makes SolutionHandler read the
                        // reduced recipe.
                        c.Document.Methods.DeleteObjects(null, c.Document.Objects.SelectedWires.ToArrayUnsafe(), null);
                        c.Invalidate();
                        c.Document.Solution.Start(SolutionMode.Regular);
                        e.Handled = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Holds the exclusion discs already placed during this paint, so labels on later wires
        /// avoid them.
        /// </summary>
        private void AfterPaintWiresHandler(object sender, CanvasPaintEventArgs e)
        {
            var circles = new List<CircleF>();

            CircleF PlaceOnWire(WireShape shape)
            {
                var s = shape.Source;
                var t = shape.Target;
                // Wires whose endpoints are closer than 8 units get an empty circle of radius 0,
                // and the caller skips them.
                if (s.Distance(t) < 8.0f) return CircleF.Empty;

                return PlaceOnLine(shape, new LineF(s, t));
            }

            CircleF PlaceOnLine(WireShape shape, LineF line)
            {
                var m = line.PointAt(0.5f);
                var p = shape.Project(m);
                // Only wires that run backwards by more than 4 units are checked for overlap. Each
                // recursive call halves the line, which halves its horizontal span, so the span
                // soon drops under 4 and the recursion stops. The second half is tried before the
                // first.
                if (line.End.X < line.Start.X - 4.0f)
                {
                    foreach (var circle in circles)
                    {
                        if (circle.Contains(p))
                        {
                            var l1 = new LineF(line.Start, m);
                            var l2 = new LineF(m, line.End);
                            var c2 = PlaceOnLine(shape, l2);
                            if (c2.Radius > 0.0f) return c2;
                            var c1 = PlaceOnLine(shape, l1);
                            if (c1.Radius > 0.0f) return c1;
                            break;
                        }
                    }
                }
                // The exclusion disc has radius 14 and the drawn disc has radius 8, which keeps a
                // gap between neighbouring labels. If both halves fail, the label is still placed
                // at the original point.
                circles.Add(new CircleF(p, 14.0f));
                return new CircleF(p, 8.0f);
            }

            foreach (var data in e.Canvas.WireDrawCache.MostRecentlyDrawnWires)
            {
                var source = data.Source;
                var target = data.Target;
                // The label number is the 1-based position of the source in the target's inputs,
                // and wires whose source is not in that list get no label.
                var index = target.Inputs.IndexOf(source.InstanceId);
                if (index >= 0)
                {
                    var p = PlaceOnWire(data.Shape);
                    if (p.Radius > 0.0f)
                    {
                        // The remainder is taken before adding 1, so the colour family falls
                        // between 1 and 11. For example, MixingIndex 3 gives 1 + 6 % 11 = 7, and
                        // MixingIndex 7 gives 1 + 14 % 11 = 4.
                        var f = 1 + 2 * target.CustomValues.Get("MixingIndex", 0) % 11;
                        var cd = OpenColor.Create((OpenColor.Family)f, 8);
                        var ct = OpenColor.Create((OpenColor.Family)f, 2);
                        e.Graphics.Content.FillCircle(cd, p);
                        e.Graphics.Content.DrawCenteredText(p.Centre, StandardFonts.Sans(), ct, (index + 1).ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Returns the parameters in the document's forward order, and that order sets the order of
        /// connections made by InstateFull.
        /// </summary>
        private IEnumerable<IParameter> Inputs(Doc.Document doc)
        {
            foreach (var item in doc.Objects.Forwards)
                if (item is IParameter p) //Filter to Input Params
                    if (p.CustomValues.Get("MixingType", string.Empty) == "Input")
                        yield return p;
        }

        private IEnumerable<IParameter> Outputs(Doc.Document doc)
        {
            foreach (var item in doc.Objects.Forwards)
                if (item is IParameter p) //Filter to Output Params
                    if (p.CustomValues.Get("MixingType", string.Empty) == "Output")
                        yield return p;
        }

        private Response InstateEmpty(Doc.Document doc)
        {
            var actions = ActionList.Empty;
            // Undo is recorded only when something was disconnected, but a solution is always
            // started so the recipe is refreshed.
            foreach (var output in Outputs(doc)) Connections.DisconnectAllInputs(output, actions);
            if (actions.Count > 0) doc.Undo.Do((VerbNoun)"Empty Recipe", actions);
            doc.Solution.Start(SolutionMode.Regular);
            return Response.Handled;
        }

        private Response InstateDefault(Doc.Document doc)
        {
            return InstateFull(doc);
        }

        private Response InstateFull(Doc.Document doc)
        {
            var actions = ActionList.Empty;
            // Clearing each output before connecting every input means existing wires are not
            // doubled, and the whole change is one undo step.
            foreach (var output in Outputs(doc))
            {
                Connections.DisconnectAllInputs(output, actions);
                foreach (var input in Inputs(doc)) Connections.Connect(input, output, actions);
            }

            if (actions.Count > 0) doc.Undo.Do((VerbNoun)"Full Recipe", actions);
            doc.Solution.Start(SolutionMode.Regular);
            return Response.Handled;
        }
    }
}
