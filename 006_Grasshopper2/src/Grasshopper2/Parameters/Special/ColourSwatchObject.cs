/*
 * An item-access parameter holding one chosen colour plus a palette name and a discrete display
 * flag. Its solution output is a one-item tree of that colour, replacing the incoming tree.
 * SetColour is the entry point used by the attributes and the undo action; it skips equal colours
 * and either starts a solution immediately or schedules a delayed expire. The nested undo action
 * swaps colours, and ColourState snapshots colours so Animate can blend between two states channel
 * by channel.
 */
using System;
using GrasshopperIO;
using Grasshopper2.Animation;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;

namespace Grasshopper2.Parameters.Special
{
    [IoId("00000000-065A-44C8-9D5E-832F8E6E69A6"), Author("AlexK")]
    public sealed class ColourSwatchObject : Parameter<Colour>, IAnimatableObject
    {
        public ColourSwatchObject()
          : this("col", Colour.FromEto(StandardColours.Raspberry))
        {
        }

        public ColourSwatchObject(string userName, Colour colour, string? palette = null, bool discrete = false)
          : base(new Nomen("Colour Swatch", "A colour swatch.", "Params", "Input", 10, Rank.Important),
                 Parameters.Access.Item)
        {
            UserName = userName;
            Discrete = discrete;
            Palette = palette ?? "Standard Core";
            // A null colour throws; the palette falls back to "Standard Core".
            Colour = colour ?? throw new ArgumentNullException(nameof(colour));
        }

        #region methods

        protected override IAttributes CreateAttributes()
        {
            return new ColourSwatchAttributes(this);
        }

        /// <summary>
        /// User name control.
        /// </summary>
        public override void AppendToInputPanel(InputPanel panel)
        {
            AppendUserNameInput(panel);
        }

        public Colour Colour { get; internal set; }

        /// <summary>
        /// Reference-equal or value-equal colours return early without expiring anything. immediate
        /// expires this object and starts a regular solution, otherwise a delayed expire is
        /// scheduled; with no document, only the property changes.
        /// </summary>
        public void SetColour(Colour colour, bool immediate)
        {
            if (ReferenceEquals(colour, Colour)) return;

            if (colour != null && Colour != null &&
                colour == Colour) return;
            Colour = colour!;

            if (immediate)
            {
                Expire();
                Document?.Solution.Start(SolutionMode.Regular);
            }
            else
            {
                Document?.Solution.DelayedExpire(this);
            }
        }


        public string Palette { get; internal set; }

        public bool Discrete { get; internal set; }

        protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult)
        {
            // The intermediate tree is overwritten with a single pear, so upstream data never
            // reaches the output.
            intermediateResult.SetTree(Garden.TreeFromPears(new[] { Pear<Colour>.Create(Colour) }));
            return intermediateResult;
        }

        #endregion methods

        #region serialization

        /// <summary>
        /// All three keys are read without HasItem checks, so they must be present.
        /// </summary>
        public ColourSwatchObject(IReader reader) : base(reader)
        {
            Colour = reader.Storable<Colour>("Colour");
            Palette = reader.String("Palette");
            Discrete = reader.Boolean("Discrete");
        }

        public override void Store(IWriter writer)
        {
            base.Store(writer);
            writer.Storable("Colour", Colour);
            writer.String("Palette", Palette);
            writer.Boolean("Discrete", Discrete);
        }

        #endregion serialization

        #region IAnimatableObject implementation

        bool IAnimatableObject.CanAnimate => Colour != null;
        long IAnimatableObject.SuggestedFrameCount(IObjectState start, IObjectState end) => 0;


        /// <summary>
        /// Lowest, highest and current are separate instances holding the same colour.
        /// </summary>
        IObjectState IAnimatableObject.GetCurrentState(out IObjectState lowest, out IObjectState highest)
        {
            lowest = new ColourState(Colour);
            highest = new ColourState(Colour);
            return new ColourState(Colour);
        }

        IObjectState IAnimatableObject.Animate(IObjectState start, IObjectState end,
          long currentFrame, long totalFrames)
        {
            if (start is not ColourState startState || end is not ColourState endState)
                return new ColourState(Colour);

            // Maps the frame to 0–1, e.g. 5 frames give 0, 0.25, 0.5, 0.75, 1. One frame or fewer
            // gives 0, which avoids dividing by zero.
            var parameter = totalFrames > 1 ? ((double)currentFrame / (totalFrames - 1)).Clip(0, 1) : 0;
            var interpolated = Blend(startState.Colour, endState.Colour, parameter);

            // Sets the property directly, bypassing SetColour, so only the display is expired, not
            // the solution.
            Colour = interpolated!;
            ExpireDisplay();
            return new ColourState(interpolated);
        }

        /// <summary>
        /// When either colour is null, the other is returned. The end colour is first converted
        /// into the start's space, and the result stays in that space. Each of the four channels
        /// and alpha interpolate linearly, e.g. at 0.25 a channel from 0.2 to 0.6 gives 0.3.
        /// </summary>
        private static Colour? Blend(Colour? start, Colour? end, double parameter)
        {
            if (start == null) return end;
            if (end == null) return start;

            var endInSpace = end.Space == start.Space ? end : end.WithSpace(start.Space);
            var channels = new double[4];
            for (int i = 0; i < channels.Length; i++)
                channels[i] = start[i] + parameter * (endInSpace[i] - start[i]);
            var alpha = (float)(start.Alpha + parameter * (endInSpace.Alpha - start.Alpha));
            return start.WithChannels(channels).WithAlpha(alpha);
        }

        #endregion IAnimatableObject implementation

        /// <summary>Undo action that swaps the swatch colour.</summary>
        [IoId("00000000-8ea3-49b3-9804-4fdd8f8c020a"), UiName("Swatch Colour")]
        internal sealed class ColourSwatchUndoAction : ObjectAction
        {
            /// <summary>
            /// Captures the colour at construction; the attributes create it before editing, so it
            /// holds the pre-edit colour.
            /// </summary>
            public ColourSwatchUndoAction(ColourSwatchObject swatch)
              : base(swatch.InstanceId, Effects.ExpireSolution)
            {
                Colour = swatch.Colour;
            }

            public ColourSwatchUndoAction(IReader reader)
              : base(reader)
            {
                Colour = reader.Storable<Colour>("Colour");
            }

            public override void Store(IWriter writer)
            {
                base.Store(writer);
                writer.Storable("Colour", Colour);
            }

            private Colour Colour { get; set; }

            /// <summary>
            /// Redo reuses undo because the action is a swap: undo installs the stored colour and
            /// keeps the displaced one, so the next call swaps them back.
            /// </summary>
            protected override void PerformRedoInternal(Document doc, IDocumentObject obj)
            {
                PerformUndoInternal(doc, obj);
            }

            protected override void PerformUndoInternal(Document doc, IDocumentObject obj)
            {
                if (obj is ColourSwatchObject swatch)
                {
                    var current = swatch.Colour;
                    swatch.SetColour(Colour, false);
                    Colour = current;
                }
            }
        }

        [IoId("00000000-6f14-4a86-9b1e-2d4a35a9c0f7")]
        internal sealed class ColourState : IObjectState, IStorable
        {
            const float Gap = 1;

            public ColourState(Colour? colour)
            {
                // A null colour is stored as black.
                Colour = colour ?? Colour.FromEto(Colors.Black);
            }

            public ColourState(IReader reader)
            {
                Colour = reader.Storable<Colour>("Colour");
            }

            public void Store(IWriter writer)
            {
                writer.Storable("Colour", Colour);
            }

            public Colour Colour { get; }

            public void Display(Context context, RectangleF bounds, Color background)
            {
                // The rectangle is adjusted by Gap on each side, then filled with the colour and
                // outlined in a colour contrasted against the background.
                var rect = bounds.AdjustSides(-Gap);
                context.Graphics.FillRectangle(Colour.ToEto(), rect);
                context.Graphics.DrawRectangle(background.Contrast(0.3f), rect);
            }

            public override string ToString()
            {
                return Colour?.ToString() ?? string.Empty;
            }
        }
    }
}
