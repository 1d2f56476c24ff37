/*
 * A tree-access parameter that keeps the data tree from its latest solution along with the
 * settings for drawing that tree, and leaves the drawing itself to the TreeViewerAttributes it
 * creates. The reader constructor restores the display style and scroll offsets, and Store writes
 * them. The input panel offers four canvas styles; picking a different one records an undo step,
 * then raises StateChanged and a layout change. ProcessResult stores each new tree in LastTree and
 * raises StateChanged when its similarity to the previous tree ranks below TreeSimilarity.Paths,
 * so listeners refresh only on larger changes.
 */
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Display;
using Grasshopper2.Expressions;
using Grasshopper2.Extensions;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using GrasshopperIO;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace Grasshopper2.Parameters.Special
{
    using Eto.Drawing;
    using Grasshopper2.Eto.Drawing;

    [IoId("00000000-e16a-4b39-8d28-f2bdb72007df")]
    [Author("PatK")]
    public sealed class TreeViewerObject : Parameter
    {
        public TreeViewerObject()
          : base(new Nomen("Tree Viewer", "Display the tree structure of data visually.", "Params", "Util", 0, Rank.Obscure, null), Access.Tree)
        {
            Requirement = Requirement.MayBeMissing;

            // Builds a sample tree from four two-level paths and four item arrays of increasing
            // length.
            var paths = Paths.Empty;
            paths = paths.Append(new Path(0, 0));
            paths = paths.Append(new Path(0, 1));
            paths = paths.Append(new Path(1, 0));
            paths = paths.Append(new Path(1, 1));
            var items = new[]
             {
                new[] { 0 },
                new[] { 1, 2, 3, 4 },
                new[] { 5, 6, 7, 8, 9, 10, 11, 12 },
                100.ArrayTo(130),
            };
            // The same tree becomes both the persistent data and LastTree, so the viewer has a
            // structure to show before any solution has run.
            PersistentDataWeak = LastTree = Garden.TreeFromArrays(paths, items);

            CanvasDisplay = TreeCanvasDisplay.FullDiagram;
            ViewportDisplay = TreeViewportDisplay.None;
        }

        public TreeViewerObject(IReader reader) : base(reader)
        {
            // Each value is read only when its key exists. Missing display keys fall back to the
            // same defaults the parameterless constructor uses, scroll offsets fall back to zero,
            // and DisplayGradient keeps its default when absent.
            if (reader.HasItem("DisplayGradient"))
                DisplayGradient = reader.Storable<Gradient>("DisplayGradient");

            if (reader.HasItem("CanvasDisplay"))
                CanvasDisplay = (TreeCanvasDisplay)reader.Integer32("CanvasDisplay");
            else
                CanvasDisplay = TreeCanvasDisplay.FullDiagram;

            if (reader.HasItem("ViewportDisplay"))
                ViewportDisplay = (TreeViewportDisplay)reader.Integer32("ViewportDisplay");
            else
                ViewportDisplay = TreeViewportDisplay.None;

            if (reader.HasItem("ScrollVertical"))
                ScrollVertical = reader.Number32("ScrollVertical");
            else
                ScrollVertical = 0;

            if (reader.HasItem("ScrollHorizontal"))
                ScrollHorizontal = reader.Number32("ScrollHorizontal");
            else
                ScrollHorizontal = 0;
        }

        public override void Store(IWriter writer)
        {
            // Enums are written as their integer values, matching the casts in the reader
            // constructor.
            writer.Integer32("CanvasDisplay", (int)CanvasDisplay);
            writer.Integer32("ViewportDisplay", (int)ViewportDisplay);
            writer.Number32("ScrollVertical", ScrollVertical);
            writer.Number32("ScrollHorizontal", ScrollHorizontal);
            base.Store(writer);
        }
        public override ITypeAssistant TypeAssistantWeak => null;

        protected override IAttributes CreateAttributes() => new TreeViewerAttributes(this);

        public TreeCanvasDisplay CanvasDisplay { get; set; }
        public TreeViewportDisplay ViewportDisplay { get; set; }
        public Gradient DisplayGradient { get; set; }

        /// <summary>
        /// Canvas scroll offsets, internal to the assembly but persisted through Store and the
        /// reader constructor.
        /// </summary>
        internal float ScrollVertical { get; set; }
        internal float ScrollHorizontal { get; set; }

        public override void AppendToInputPanel(InputPanel panel)
        {
            AppendUserNameInput(panel);
            AppendDisplayModifiers(panel);
        }

        void AppendDisplayModifiers(InputPanel panel)
        {
            using (panel.BeginCategory("Style"))
            {
                var bar = new Bar
                {
                    ElementHeight = 32
                };
                bar.Style = bar.Style.WithCategories();

                var icpl = AbstractIcon.FromName("TreeViewerPathList");
                var itop = AbstractIcon.FromName("TreeViewerTopology");
                var isd = AbstractIcon.FromName("TreeViewerSparseDiagram");
                var ifd = AbstractIcon.FromName("TreeViewerFullDiagram");

                // Each toggle starts on when it matches the current CanvasDisplay. Its callback
                // acts only when the toggle turns on, so toggles switched off by the radio group
                // do not change the style.
                bar.AddRadioToggle(icpl, "Style.Style.Path List//Show all paths in a list.", CanvasDisplay == TreeCanvasDisplay.PathList, arg => { if (arg) ChangeCanvasDisplay(TreeCanvasDisplay.PathList); }).OnColour = OpenColor.Cyan1;

                bar.AddRadioToggle(itop, "Style.Style.Topology//Show all twig properties.", CanvasDisplay == TreeCanvasDisplay.Topology, arg => { if (arg) ChangeCanvasDisplay(TreeCanvasDisplay.Topology); }).OnColour = OpenColor.Cyan2;

                bar.AddRadioToggle(isd, "Style.Style.Sparse Diagram//Show a tree diagram without items and paths.", CanvasDisplay == TreeCanvasDisplay.SparseDiagram, arg => { if (arg) ChangeCanvasDisplay(TreeCanvasDisplay.SparseDiagram); }).OnColour = OpenColor.Cyan2;

                bar.AddRadioToggle(ifd, "Style.Style.Full Diagram//Show a tree diagram with items and paths.", CanvasDisplay == TreeCanvasDisplay.FullDiagram, arg => { if (arg) ChangeCanvasDisplay(TreeCanvasDisplay.FullDiagram); }).OnColour = OpenColor.Cyan2;

                panel.Add(new BarControl(bar));
            }
        }

        /// <summary>
        /// Holds the tree from the most recent solution, or the sample tree until one arrives;
        /// ProcessResult compares each new tree against it.
        /// </summary>
        internal ITree LastTree { get; private set; }

        internal event EventHandler<EventArgs> StateChanged;

        protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult)
        {
            // The base result is returned unchanged; only its tree is inspected.
            var final = base.ProcessResult(solution, intermediateResult);
            var oldTree = LastTree;
            var newTree = final.Tree();
            LastTree = newTree;
            // The event fires only when similarity falls below TreeSimilarity.Paths, so results
            // that keep at least that level of similarity do not notify listeners.
            if (newTree.Similarity(oldTree) < TreeSimilarity.Paths)
            {
                StateChanged?.Invoke(this, EventArgs.Empty);
            }

            return final;
        }

        public override void DisplayWires(DisplayPipeline pipeline, Guises guises, ref BoundingBox extents)
        {
            base.DisplayWires(pipeline, guises, ref extents);
        }

        void ChangeCanvasDisplay(TreeCanvasDisplay style)
        {
            // Selecting the style already shown does nothing and leaves no undo record.
            if (style != CanvasDisplay)
            {
                // Assigns the style, notifies StateChanged listeners, then signals a layout
                // change.
                void redisplay()
                {
                    CanvasDisplay = style;

                    StateChanged?.Invoke(this, EventArgs.Empty);
                    OnLayoutChanged();
                }

                // The undo record is added while CanvasDisplay still holds the old style, before
                // redisplay assigns the new one.
                AddUndoRecord(new VerbNoun("Display", "Tree"), new PropertyAction(this, nameof(CanvasDisplay), Effects.ExpireLayout));

                redisplay();
            }
        }
    }
}
