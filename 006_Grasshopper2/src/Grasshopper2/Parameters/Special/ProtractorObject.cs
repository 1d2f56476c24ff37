/*
 * Exposes a single angle as the persistent data of an item-access parameter, and lets that angle
 * be edited through input-panel toggles, undone, stored and animated. The Angle and Mode setters
 * both feed UpdatePersistentData, which reduces the angle according to the mode (full turn, half
 * turn or unlimited) and replaces the data tree with one item. It expires the solution unless an
 * animation frame is being applied. ProtractorState snapshots angle and mode so the animation
 * members can work out frame counts, ranges and interpolated states; Animate applies each frame
 * and switches mode at the frame SwitchFrame picks. ProtractorAngleUndoAction swaps a stored angle
 * with the current one.
 */
using System;
using Eto.Drawing;
using GrasshopperIO;
using Grasshopper2.Animation;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;

namespace Grasshopper2.Parameters.Special
{
    /// <summary>
    /// Represents a control parameter for setting rotations.
    /// </summary>
    [IoId("00000000-d535-44e2-8c42-bc955b7924a7")]
    [Author("ObleDor")]
    public sealed class ProtractorObject : Parameter<Angle>, ISolutionPriority, IAnimatableObject
    {
        /// <summary>
        /// Protractor states are a representation of the state of a protractor component, so that we
        /// can record its state at any particular time.
        /// </summary>
        [IoId("53a9263b-8805-4c40-8876-85d5cc69fbe4")]
        internal sealed class ProtractorState : IObjectState, IStorable
        {
            public ProtractorState(Angle angle, ProtractorMode mode)
            {
                Angle = angle;
                Mode = mode;
            }
            /// <summary>
            /// Reads back the keys written by Store. The mode is kept as its integer enum value, so
            /// renumbering ProtractorMode would change what stored states mean.
            /// </summary>
            public ProtractorState(IReader reader)
            {
                Angle = reader.Storable<Angle>("Angle");
                Mode = (ProtractorMode)reader.Integer32("Mode");
            }

            public void Store(IWriter writer)
            {
                writer.Storable("Angle", Angle);
                writer.Integer32("Mode", (int)Mode);
            }

            public Angle Angle { get; }
            public ProtractorMode Mode { get; }

            /// <summary>
            /// Uses the same formatter as ProtractorAttributes, so a snapshot reads like the angle
            /// text on the canvas.
            /// </summary>
            public string Text => ProtractorAttributes.FormatAngle(Angle);

            /// <summary>
            /// Draws the snapshot's angle text centred in the given bounds, in a colour contrasted
            /// against the background so it stays legible on light or dark fills.
            /// </summary>
            public void Display(Eto.Drawing.Context context, RectangleF bounds, global::Eto.Drawing.Color background)
            {
                var color = background.Contrast(0.8f);
                context.Graphics.DrawAnchoredText(StandardFonts.Mono(), color, Text, TextAnchor.CentreMiddle, bounds.Centre());
            }

            public override string ToString()
            {
                return Text;
            }
        }

        /// <summary>
        /// Change these backing fields through the Angle and Mode properties, so the persistent
        /// data stays in step with them.
        /// </summary>
        private ProtractorMode _mode;
        private Angle _angle;
        /// <summary>
        /// Set only while Animate applies a frame, so UpdatePersistentData does not schedule a
        /// solution expiry for each intermediate frame.
        /// </summary>
        private bool _animating;

        /// <inheritdoc />
        public ProtractorObject() : this("ang", Angle.FromDegrees(0))
        {
        }

        /// <inheritdoc />
        public ProtractorObject(string userName, Angle angle) : base(new Nomen("Protractor", "A set of rotating dials for angle input.", "Params", "Input"), Access.Item)
        {
            // Both fields are assigned directly before UpdatePersistentData runs, because that
            // method reads Angle and Mode together; going through the setters would rebuild the
            // data twice.
            UserName = userName;
            _angle = angle;
            _mode = ProtractorMode.Infinite;

            // Builds the initial one-item data tree; if Document is null at this point, the
            // null-conditional call skips the expiry step.
            UpdatePersistentData();
        }

        /// <inheritdoc />
        public ProtractorObject(IReader reader) : base(reader)
        {
            // Emptying the tree first means the Angle setter cannot take its early exit, which
            // requires exactly one stored item, so the tree is always rebuilt from the stored
            // angle. Mode is read second, and if it differs from the current mode it rebuilds the
            // tree again with the right reduction.
            PersistentData = Data.Garden.TreeEmpty<Angle>();
            Angle = reader.Storable<Angle>(nameof(Angle));
            Mode = (ProtractorMode)reader.Integer32(nameof(Mode));
        }

        /// <inheritdoc />
        public override void Store(IWriter writer)
        {
            // Writes, after the base parameter data, the same keys the reader constructor reads.
            base.Store(writer);
            writer.Storable(nameof(Angle), Angle);
            writer.Integer32(nameof(Mode), (int)Mode);
        }

        /// <inheritdoc />
        protected override IAttributes CreateAttributes()
        {
            return new ProtractorAttributes(this);
        }

        /// <inheritdoc />
        public override void AppendToInputPanel(InputPanel panel)
        {
            AppendUserNameInput(panel);
            AppendAngleProperties(panel); // <-- main data input
            AppendAngleModifiers(panel); // <-- input behavior
        }

        private void AppendAngleProperties(InputPanel panel)
        {
            using (panel.BeginCategory("Angle"))
            {
                // Each unit toggle acts only when it is switched on and the unit actually differs.
                // It converts the current angle to the new unit without changing its size, then
                // starts a regular solution so downstream objects see the change.
                var modeBar = new Bar();
                modeBar.AddRadioToggle(AbstractIcon.FromResourceLazy("DegreeAngle", typeof(ProtractorObject)),
                    (Nomen)"Metric.Metric.Degrees//Define the angle in degrees.", Angle.Kind == AngleKind.Degree, arg =>
                    {
                        if (arg && Angle.Kind != AngleKind.Degree)
                        {
                            Angle = Angle.FromDegrees(Angle.Degrees);
                            Document?.Solution.Start(SolutionMode.Regular);
                        }
                    }, null);
                modeBar.AddRadioToggle(AbstractIcon.FromResourceLazy("SeximalAngle", typeof(ProtractorObject)),
                    (Nomen)"Metric.Metric.Seximal Degrees//Define the angle in seximal degrees, arc-minutes and arc-seconds.", Angle.Kind == AngleKind.Seximal, arg =>
                    {
                        if (arg && Angle.Kind != AngleKind.Seximal)
                        {
                            // The seximal angle is built from the decimal degree value of the
                            // current angle.
                            Angle = Angle.FromSeximal(Angle.Degrees);
                            Document?.Solution.Start(SolutionMode.Regular);
                        }
                    }, null);
                modeBar.AddRadioToggle(AbstractIcon.FromResourceLazy("RadianAngle", typeof(ProtractorObject)),
                    (Nomen)"Metric.Metric.Radians//Define the angle in radians.", Angle.Kind == AngleKind.Radian, arg =>
                    {
                        if (arg && Angle.Kind != AngleKind.Radian)
                        {
                            Angle = Angle.FromRadians(Angle.Radians);
                            Document?.Solution.Start(SolutionMode.Regular);
                        }
                    }, null);
                modeBar.AddRadioToggle(AbstractIcon.FromResourceLazy("TurnAngle", typeof(ProtractorObject)),
                    (Nomen)"Metric.Metric.Turns//Define the angle in turns.", Angle.Kind == AngleKind.Turn, arg =>
                    {
                        if (arg && Angle.Kind != AngleKind.Turn)
                        {
                            Angle = Angle.FromTurns(Angle.Turns);
                            Document?.Solution.Start(SolutionMode.Regular);
                        }
                    }, null);
                panel.Add(new BarControl(modeBar));

                // The range toggles follow the same pattern but change Mode, which controls how
                // UpdatePersistentData reduces the angle; the stored Angle itself is left
                // unreduced.
                var rangeBar = new Bar();
                rangeBar.AddRadioToggle(AbstractIcon.FromResourceLazy("AngleFullTurn", typeof(ProtractorObject)),
                    (Nomen)"Range.Range.Full//Limit the angle to a single full turn.", Mode == ProtractorMode.FullTurn, arg =>
                    {
                        if (arg && Mode != ProtractorMode.FullTurn)
                        {
                            Mode = ProtractorMode.FullTurn;
                            Document?.Solution.Start(SolutionMode.Regular);
                        }
                    }, null);
                rangeBar.AddRadioToggle(AbstractIcon.FromResourceLazy("AngleHalfTurn", typeof(ProtractorObject)),
                    (Nomen)"Range.Range.Half//Limit the angle to within a negative and positive half turn.", Mode == ProtractorMode.HalfTurn, arg =>
                    {
                        if (arg && Mode != ProtractorMode.HalfTurn)
                        {
                            Mode = ProtractorMode.HalfTurn;
                            Document?.Solution.Start(SolutionMode.Regular);
                        }
                    }, null);
                rangeBar.AddRadioToggle(AbstractIcon.FromResourceLazy("AngleInfinite", typeof(ProtractorObject)),
                    (Nomen)"Range.Range.Infinite//Allow the angle to grow unlimited in both directions.", Mode == ProtractorMode.Infinite, arg =>
                    {
                        if (arg && Mode != ProtractorMode.Infinite)
                        {
                            Mode = ProtractorMode.Infinite;
                            Document?.Solution.Start(SolutionMode.Regular);
                        }
                    }, null);
                panel.Add(new BarControl(rangeBar));
            }
        }

        private void AppendAngleModifiers(InputPanel panel)
        {
        }

        /// <summary>
        /// Gets or sets the current protractor mode.
        /// </summary>
        public ProtractorMode Mode
        {
            get { return _mode; }
            set
            {
                // Skipping an equal value avoids rebuilding the data tree and triggering another
                // expiry.
                if (_mode == value) return;
                _mode = value;
                UpdatePersistentData();
            }
        }
        /// <summary>
        /// Gets or sets the current angle data.
        /// </summary>
        public Angle Angle
        {
            get { return _angle; }
            set
            {
                // Spread angles are converted to radians and grade angles to seximal degrees on
                // the way in, so neither kind is stored.
                switch (value.Kind)
                {
                    case AngleKind.Spread:
                        value = Angle.FromRadians(value.Radians);
                        break;
                    case AngleKind.Grade:
                        value = Angle.FromSeximal(value.Degrees);
                        break;
                }

                // Exits early only when the angle is unchanged and the tree already holds one
                // item. An empty tree, as right after the reader constructor, forces a rebuild
                // even for an equal angle.
                if (_angle.Equals(value, true) && PersistentData.ItemCount == 1) return;

                _angle = value;
                UpdatePersistentData();
            }
        }

        private void UpdatePersistentData()
        {
            var angle = Angle;
            // The reduction applies only to the published copy; Angle keeps the unreduced value,
            // so switching back to Infinite republishes the original.
            switch (Mode)
            {
                case ProtractorMode.FullTurn:
                    angle = angle.ReduceToFull();
                    break;
                case ProtractorMode.HalfTurn:
                    angle = angle.ReduceToHalf();
                    break;
            }

            // Skips replacing the tree, and the expiry, when the tree already holds exactly this
            // one angle.
            if (PersistentData.LeafCount == 1 && PersistentData.ItemCount == 1)
                if (PersistentData.Twigs[0].ItemAt(0).Equals(angle, true))
                    return;

            // The tree holds one item at path zero, matching the parameter's item access.
            PersistentData = Tree<Angle>.Empty.Add(Path.Zero, angle);

            // During animation, Animate refreshes the display itself; otherwise a delayed expiry
            // queues the recalculation.
            if (_animating) return;
            Document?.Solution.DelayedExpire(this);
        }

        #region IAnimatableObject implementation

        private ProtractorState CurrentState()
        {
            return new ProtractorState(Angle, Mode);
        }

        bool IAnimatableObject.CanAnimate => true;

        long IAnimatableObject.SuggestedFrameCount(IObjectState start, IObjectState end)
        {
            // Without two protractor snapshots there is nothing to measure, so no frames are
            // suggested.
            if (!(start is ProtractorState from) || !(end is ProtractorState to))
                return 0;

            var kind = from.Angle.Kind;
            // The end angle is converted to the start angle's unit, so the difference is taken in
            // a single unit.
            var span = Math.Abs(Angle.MatchUnit(to.Angle, kind).AngleValue - from.Angle.AngleValue);

            // One frame per dial step plus one for the start. For example, 0 to 90 degrees gives
            // 90 / 1 + 1 = 91 frames, and 0 to pi radians gives pi / (pi/100) + 1 = 101.
            var rate = Math.Round(span / DialStep(kind)) + 1;
            // Caps the count before the cast, so a huge span cannot overflow the conversion to
            // long.
            if (rate > long.MaxValue / 2) return long.MaxValue / 2;
            return (long)rate;
        }

        /// <summary>
        /// Returns the angle increment per animation frame for the given unit.
        /// </summary>
        private static double DialStep(AngleKind kind)
        {
            // Radians step by a hundredth of pi and turns by a hundredth of a turn; degrees,
            // seximal and any other kind fall back to one unit per frame.
            switch (kind)
            {
                case AngleKind.Radian:
                    return Math.PI / 100d;
                case AngleKind.Turn:
                    return 0.01;
            }

            return 1;
        }

        IObjectState IAnimatableObject.GetCurrentState(out IObjectState lowest, out IObjectState highest)
        {
            var kind = Angle.Kind;
            // One full turn expressed in the current unit, e.g. 360 for degrees or 1 for turns.
            var step = Angle.MatchUnit(Angle.Full, kind).AngleValue;

            // The suggested range follows the mode: 0 to a full turn, minus to plus half a turn,
            // or, when unlimited, from the current angle to one full turn beyond it.
            switch (Mode)
            {
                case ProtractorMode.FullTurn:
                    lowest = new ProtractorState(new Angle(0, kind), Mode);
                    highest = new ProtractorState(new Angle(step, kind), Mode);
                    break;
                case ProtractorMode.HalfTurn:
                    lowest = new ProtractorState(new Angle(-step / 2, kind), Mode);
                    highest = new ProtractorState(new Angle(step / 2, kind), Mode);
                    break;
                default:
                    lowest = CurrentState();
                    highest = new ProtractorState(new Angle(Angle.AngleValue + step, kind), Mode);
                    break;
            }

            // The current state is returned apart from the range and holds the unreduced angle.
            return CurrentState();
        }

        IObjectState IAnimatableObject.Animate(IObjectState start, IObjectState end, long currentFrame, long totalFrames)
        {
            if (!(start is ProtractorState first) || !(end is ProtractorState last))
                return CurrentState();

            // Maps the frame to a 0..1 parameter with the last frame at exactly 1; for example,
            // frame 5 of 11 gives 5 / 10 = 0.5. A single-frame animation stays at the start.
            double parameter = totalFrames > 1 ? ((double)currentFrame / (totalFrames - 1)).Clip(0, 1) : 0;
            var angle = Interpolate(first.Angle, last.Angle, parameter);
            // The mode is not blended: the first state's mode holds until the frame SwitchFrame
            // returns, and the last state's mode applies from that frame on.
            var mode = currentFrame >= SwitchFrame(first, last, totalFrames) ? last.Mode : first.Mode;

            // The flag stops both setters from expiring the solution. The finally block clears it
            // even if a setter throws, so later edits expire the solution again.
            _animating = true;
            try
            {
                Mode = mode;
                Angle = angle;
                // Only the display is refreshed for each frame.
                ExpireDisplay();
            }
            finally
            {
                _animating = false;
            }

            return CurrentState();
        }

        /// <summary>
        /// Linearly interpolates between two angles, expressed in the unit of <paramref name="first"/>.
        /// </summary>
        /// <param name="first">Angle at parameter 0.</param>
        /// <param name="last">Angle at parameter 1.</param>
        /// <param name="parameter">Interpolation parameter.</param>
        /// <returns>The interpolated angle, matching the unit of <paramref name="first"/>.</returns>
        internal static Angle Interpolate(Angle first, Angle last, double parameter)
        {
            // The endpoints are returned unchanged, so at parameter 1 the result keeps last's own
            // unit rather than first's.
            if (parameter <= 0) return first;
            if (parameter >= 1) return last;

            var kind = first.Kind;
            var start = first.AngleValue;
            // The end is converted to first's unit before blending. For example, 0 degrees to half
            // a turn at 0.25 gives 0 + (180 - 0) * 0.25 = 45 degrees.
            var end = Angle.MatchUnit(last, kind).AngleValue;
            return new Angle(start + (end - start) * parameter, kind);
        }

        /// <summary>
        /// Finds the frame at which an animation should switch from the first state's mode to
        /// the last state's mode, chosen so the rendered angle stays inside both modes' display
        /// range for as long as possible.
        /// </summary>
        /// <param name="first">Start state of the animation.</param>
        /// <param name="last">End state of the animation.</param>
        /// <param name="totalFrames">Total number of frames in the animation.</param>
        /// <returns>The switch frame, or 0 if the modes agree.</returns>
        internal static long SwitchFrame(ProtractorState first, ProtractorState last, long totalFrames)
        {
            // With equal modes, or at most one frame, there is nothing to switch, and frame 0 is
            // returned.
            if (first.Mode == last.Mode || totalFrames <= 1) return 0;

            // The agreement interval, in turns, is where both modes' ranges overlap; for example,
            // FullTurn [0, 1) and HalfTurn [-0.5, 0.5) give [0, 0.5).
            Agreement(first.Mode, last.Mode, out double lower, out double upper);

            // The path is traced in turns so it can be compared with the ranges, which are also in
            // turns.
            double a = first.Angle.Turns;
            double b = last.Angle.Turns;
            double TurnsAt(long frame) => a + (b - a) * (frame / (double)(totalFrames - 1));
            bool Agrees(long frame)
            {
                double turns = TurnsAt(frame);
                return turns >= lower && turns < upper;
            }

            // A constant angle never crosses a range edge, so the switch is left to the final
            // frame.
            if (a == b)
            {
                return totalFrames - 1;
            }

            // These are the parameters (0 at the first frame, 1 at the last) where the linear path
            // meets each edge. An infinite edge yields an infinite parameter, which the clipping
            // below pulls back to 0 or 1.
            double frameAt1 = (lower - a) / (b - a);
            double frameAt2 = (upper - a) / (b - a);
            double closestFrame = Math.Min(frameAt1, frameAt2).Clip(0, 1);
            // The later crossing is rounded down to a whole frame and the earlier one rounded up,
            // which brackets the candidate frames.
            long farthestFrame = (long)Math.Floor(Math.Max(frameAt1, frameAt2).Clip(0, 1) * (totalFrames - 1));
            long closestFrameInt = (long)Math.Ceiling(closestFrame * (totalFrames - 1));

            const byte attempts = 4;
            // Walks back from the latest candidate for at most four frames and returns the first
            // that agrees; because the upper edge is exclusive, the exact crossing frame can fail.
            // For example, FullTurn to HalfTurn from 0.25 to 0.75 turns over 11 frames: frame 5
            // sits at exactly 0.5 turns and fails, so frame 4, at 0.45 turns, is returned.
            for (int i = 0; i < attempts && farthestFrame >= closestFrameInt; i++, farthestFrame--)
            {
                if (Agrees(farthestFrame)) return farthestFrame;
            }

            // If no candidate agrees, the old mode is kept until the final frame.
            return totalFrames - 1;
        }

        private static void Agreement(ProtractorMode a, ProtractorMode b, out double lower, out double upper)
        {
            Range(a, out double aLower, out double aUpper);
            Range(b, out double bLower, out double bUpper);
            // Intersects the two ranges; Infinite adds no limit, so pairing it with another mode
            // yields that mode's range.
            lower = Math.Max(aLower, bLower);
            upper = Math.Min(aUpper, bUpper);
        }

        private static void Range(ProtractorMode mode, out double lower, out double upper)
        {
            switch (mode)
            {
                // The ranges are in turns with an exclusive upper edge, as tested in SwitchFrame.
                case ProtractorMode.FullTurn:
                    lower = 0; upper = 1; break;
                case ProtractorMode.HalfTurn:
                    lower = -0.5; upper = 0.5; break;
                default:
                    lower = double.NegativeInfinity;
                    upper = double.PositiveInfinity; break;
            }
        }

        #endregion

        /// <summary>
        /// Represents a Undo action for the Protractor-parameter.
        /// </summary>
        [IoId("00000000-c1e0-59d4-9454-4a5ada0f7d87")]
        internal sealed class ProtractorAngleUndoAction : ObjectAction
        {
            /// <summary>
            /// The angle this action restores; after each undo or redo it holds the value that was
            /// just replaced.
            /// </summary>
            private Angle Angle { get; set; }

            public ProtractorAngleUndoAction(ProtractorObject protractor) : base(protractor.InstanceId, Effects.ExpireSolution)
            {
                // Records the angle at creation, which is the value a first undo restores.
                Angle = protractor.Angle;
            }
            public ProtractorAngleUndoAction(IReader reader) : base(reader)
            {
                Angle = reader.Storable<Angle>(nameof(Angle));
            }

            public override void Store(IWriter writer)
            {
                base.Store(writer);
                writer.Storable(nameof(Angle), Angle);
            }

            protected override void PerformRedoInternal(Document doc, IDocumentObject obj)
            {
                // Redo is the same swap as undo, because each call exchanges the stored angle with
                // the current one.
                PerformUndoInternal(doc, obj);
            }

            protected override void PerformUndoInternal(Document doc, IDocumentObject obj)
            {
                if (!(obj is ProtractorObject protractor)) return;

                // Swaps the stored and current angles, so repeated calls alternate between the
                // two; setting Angle rebuilds the persistent data.
                var before = protractor.Angle;
                protractor.Angle = Angle;
                Angle = before;
            }

            public override bool Extends(Grasshopper2.Undo.Action action)
            {
                // Reports that it extends any other angle action with the same Id.
                if (action is ProtractorAngleUndoAction q && Id == q.Id)
                {
                    return true;
                }

                return false;
            }
        }
    }
}
