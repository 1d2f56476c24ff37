/*
 * An angle input parameter whose persistent data is a single angle, shaped by a range mode. The
 * Angle and Mode setters both go through UpdatePersistentData. That method reduces a copy of the
 * stored angle according to the mode and replaces the one-item tree only when the output value
 * changes. The input panel offers buttons that re-express the angle in another unit or switch the
 * mode, then restart the solution. Angle and Mode are written and read under the same keys, so
 * documents round-trip.
 */
using System;

using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Doc;
using Grasshopper.Doc.Attributes;
using Grasshopper.Extensions;
using Grasshopper.Parameters.UI.Attributes;
using Grasshopper.Types.Numeric;
using Grasshopper.UI;
using Grasshopper.UI.Commands;
using Grasshopper.UI.Grid;
using Grasshopper.UI.Icon;
using Grasshopper.UI.InputPanel;
using Grasshopper.UI.Primitives;
using Grasshopper.UI.Skinning;
using Grasshopper.UI.Toolbar;

using GrasshopperIO;

namespace Grasshopper.Parameters.Special
{
    [IoId("00000000-d535-44e2-8c42-bc955b7924a7")]
    public sealed class ProtractorObject : Parameter<Angle>, ISolutionPriority
    {
        /// <summary>
        /// _angle keeps the unreduced value the user set. Only the output is reduced, so switching
        /// back to Infinite brings the original angle back.
        /// </summary>
        private ProtractorMode _mode;
        private Angle _angle;

        /// <summary>
        /// A zero-degree angle named "ang", in Infinite mode.
        /// </summary>
        public ProtractorObject() : this("ang", Angle.FromDegrees(0d))
        {
        }

        public ProtractorObject(String userName, Angle angle) : base(
            new Nomen("Protractor", "A set of rotating dials for angle input.", "Params", "Input", 0), Access.Item)
        {
            this.UserName = userName;
            _angle = angle;
            _mode = ProtractorMode.Infinite;
            UpdatePersistentData();
        }

        public ProtractorObject(IReader reader) : base(reader)
        {
            // Starting from an empty tree makes ItemCount 0. The Angle setter then cannot take its
            // early exit, so the data is rebuilt even when the stored angle equals the default.
            PersistentData = Garden.TreeEmpty<Angle>();
            Angle = reader.Storable<Angle>("Angle");
            // Set after Angle, so the data built under the default mode is rebuilt if the stored
            // mode differs.
            Mode = (ProtractorMode) reader.Integer32("Mode");
        }

        public override void Store(IWriter writer)
        {
            base.Store(writer);
            writer.Storable("Angle", Angle);
            writer.Integer32("Mode", (Int32) Mode);
        }

        protected override IAttributes CreateAttributes()
        {
            return new ProtractorAttributes(this);
        }

        public override void AppendToInputPanel(InputPanel panel)
        {
            AppendUserNameInput(panel);
            AppendAngleProperties(panel);
            AppendAngleModifiers(panel);
        }

        private void AppendAngleProperties(InputPanel panel)
        {
            using (panel.BeginCategory("Angle"))
            {
                var kindBar = new Bar();
                // Each unit button converts the current angle into that representation, keeping
                // its value. It only acts when pressed and the kind actually differs, so pressing
                // the active button does not re-solve.
                kindBar.AddPushOption(AbstractIcon.FromResourceLazy("DegreeAngle", typeof(ProtractorObject)),
                    "Metric.Metric.Degrees//Define the angle in degrees.", Angle.Kind == AngleKind.Degree, (arg) =>
                    {
                        if (arg)
                        {
                            if (Angle.Kind != AngleKind.Degree)
                            {
                                Angle = Angle.FromDegrees(Angle.Degrees);
                                Document?.Solution.Start();
                            }
                        }
                    });
                kindBar.AddPushOption(AbstractIcon.FromResourceLazy("SeximalAngle", typeof(ProtractorObject)),
                    "Metric.Metric.Seximal Degrees//Define the angle in seximal degrees, arc-minutes and arc-seconds.",
                    Angle.Kind == AngleKind.Seximal,
                    (arg) =>
                    {
                        if (arg)
                        {
                            if (Angle.Kind != AngleKind.Seximal)
                            {
                                // FromSeximal receives the value in degrees, just as the Grade
                                // case in the Angle setter does.
                                Angle = Angle.FromSeximal(Angle.Degrees);
                                Document?.Solution.Start();
                            }
                        }
                    });
                kindBar.AddPushOption(AbstractIcon.FromResourceLazy("RadianAngle", typeof(ProtractorObject)),
                    "Metric.Metric.Radians//Define the angle in radians.", Angle.Kind == AngleKind.Radian, (arg) =>
                    {
                        if (arg)
                        {
                            if (Angle.Kind != AngleKind.Radian)
                            {
                                Angle = Angle.FromRadians(Angle.Radians);
                                Document?.Solution.Start();
                            }
                        }
                    });
                kindBar.AddPushOption(AbstractIcon.FromResourceLazy("TurnAngle", typeof(ProtractorObject)),
                    "Metric.Metric.Turns//Define the angle in turns.", Angle.Kind == AngleKind.Turn, (arg) =>
                    {
                        if (arg)
                        {
                            if (Angle.Kind != AngleKind.Turn)
                            {
                                Angle = Angle.FromTurns(Angle.Turns);
                                Document?.Solution.Start();
                            }
                        }
                    });
                panel.Add(new BarControl(kindBar));
                // Mode buttons follow the same pattern: each changes the mode only when it differs
                // from the current one, then starts the solution.
                var modeBar = new Bar();
                modeBar.AddPushOption(AbstractIcon.FromResourceLazy("AngleFullTurn", typeof(ProtractorObject)),
                    "Range.Range.Full//Limit the angle to a single full turn.", Mode == ProtractorMode.FullTurn, (arg) =>
                    {
                        if (arg && Mode != ProtractorMode.FullTurn)
                        {
                            Mode = ProtractorMode.FullTurn;
                            Document?.Solution.Start();
                        }
                    });
                modeBar.AddPushOption(AbstractIcon.FromResourceLazy("AngleHalfTurn", typeof(ProtractorObject)),
                    "Range.Range.Half//Limit the angle to within a negative and positive half turn.",
                    Mode == ProtractorMode.HalfTurn,
                    (arg) =>
                    {
                        if (arg && Mode != ProtractorMode.HalfTurn)
                        {
                            Mode = ProtractorMode.HalfTurn;
                            Document?.Solution.Start();
                        }
                    });
                modeBar.AddPushOption(AbstractIcon.FromResourceLazy("AngleInfinite", typeof(ProtractorObject)),
                    "Range.Range.Infinite//Allow the angle to grow unlimited in both directions.",
                    Mode == ProtractorMode.Infinite, (arg) =>
                    {
                        if (arg && Mode != ProtractorMode.Infinite)
                        {
                            Mode = ProtractorMode.Infinite;
                            Document?.Solution.Start();
                        }
                    });
                panel.Add(new BarControl(modeBar));
            }
        }

        private void AppendAngleModifiers(InputPanel panel)
        {
        }

        /// <summary>
        /// Changing the mode only rebuilds the output from the unchanged stored angle. Assigning
        /// the same mode does nothing.
        /// </summary>
        public ProtractorMode Mode
        {
            set
            {
                if (_mode == value)
                {
                    return;
                }

                _mode = value;
                UpdatePersistentData();
            }
            get { return _mode; }
        }

        public Angle Angle
        {
            set
            {
                // Spread kinds are stored as radians and Grade kinds as seximal, so neither kind
                // is ever kept in _angle.
                switch(value.Kind)
                {
                    case AngleKind.Spread:
                        value = Angle.FromRadians(value.Radians);
                        break;
                    case AngleKind.Grade:
                        value = Angle.FromSeximal(value.Degrees);
                        break;
                }

                // Skips the rebuild when the angle is unchanged and the data already holds exactly
                // one item.
                if (_angle.Equals(value, true) && PersistentData.ItemCount == 1)
                {
                    return;
                }

                _angle = value;
                UpdatePersistentData();
            }
            get { return _angle; }
        }

        private void UpdatePersistentData()
        {
            var angle = Angle;
            // FullTurn and HalfTurn reduce the output copy. Infinite passes the angle through as
            // it is.
            switch (Mode)
            {
                case ProtractorMode.FullTurn:
                    angle = angle.ReduceToFull();
                    break;
                case ProtractorMode.HalfTurn:
                    angle = angle.ReduceToHalf();
                    break;
            }

            // If the single existing item already equals the reduced angle, nothing is replaced
            // and the solution is not expired.
            if (PersistentData.LeafCount == 1 && PersistentData.ItemCount == 1)
            {
                if (PersistentData.Twigs[0][0].Equals(angle))
                {
                    return;
                }
            }

            PersistentData = Tree<Angle>.Empty.Add(Path.Zero, angle);
            // The null-conditional skips expiry when the object is not in a document, for example
            // during construction.
            Document?.Solution.DelayedExpire(this);
        }
    }
}
