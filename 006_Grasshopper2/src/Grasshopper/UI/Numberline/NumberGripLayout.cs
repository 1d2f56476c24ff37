/*
 * Keeps a NumberPicker's grips in step with its values and places them beneath a rail inside the
 * picker bounds. CreateGrips rebuilds the list only when the values differ. PositionGrips then
 * maps each value onto the rail for a given visible range. GripAt, ActivateGrip and DefaultStates
 * switch grip states in response to the pointer. Clear empties both bounds and grips, so Bounds,
 * CreateGrips and PositionGrips must run again before hit-testing.
 */
using System.Collections.Generic;
using Eto.Drawing;

namespace Grasshopper.UI.Numberline
{
    internal sealed class NumberGripLayout
    {
        public NumberGripLayout()
        {
            Grips = new List<NumberGrip>();
        }
        public void Clear()
        {
            Bounds = RectangleF.Empty;
            Grips.Clear();
        }

        public void CreateGrips(Plurality<decimal> plurality)
        {
            // Reusing matching grips keeps their objects, states and running opacity animations.
            // New grips start at the origin until PositionGrips moves them.
            if (GripsAlreadyCorrect(plurality)) return;

            // One value gives an Active grip; several give Ambiguous grips, since none has been
            // chosen yet.
            Slider.GripState state = plurality.Count == 1
                ? Slider.GripState.Active
                : Slider.GripState.Ambiguous;
            Grips.Clear();
            foreach (var value in plurality.Values)
            {
                var shape = new TriangleF(PointF.Empty, 16, 2, 2);
                Grips.Add(new NumberGrip(shape, value, state));
            }
        }
        private bool GripsAlreadyCorrect(Plurality<decimal> plurality)
        {
            // Values are compared pairwise in order, so the same values in a different order count
            // as a change.
            if (Grips.Count != plurality.Count) return false;
            for (int i = 0; i < Grips.Count; i++)
            {
                if (!Grips[i].Value.Equals(plurality[i])) return false;
            }
            return true;
        }

        public void PositionGrips(decimal t0, decimal t1)
        {
            LineF rail = Rail;
            decimal range = t1 - t0;
            // Guards the division below: for a range under 1e-16 the grips keep their previous
            // shapes.
            if (System.Math.Abs(range) < 0.0000000000000001m) return;
            decimal rangeInverse = 1.0m / range;
            foreach (var grip in Grips)
            {
                // Example: t0 = 0, t1 = 10 and a value of 2.5 give t = 0.25, a quarter of the way
                // along the rail. Each grip is then dropped 14 units below that point.
                decimal t = (grip.Value - t0) * rangeInverse;
                PointF location = rail.PointAt((float)t);
                location.Y += 14;
                grip.Shape = new TriangleF(location, 16, 2, 2);
            }
        }

        public bool IsEmpty => Bounds.IsEmpty;
        public RectangleF Bounds { get; set; }
        /// <summary>
        /// Example: the picker's default 100 by 20 bounds are not tall, so the rail runs along the
        /// top edge. From a height of 24 it runs through the middle.
        /// </summary>
        public bool IsTall => Bounds.Height >= 24f;
        public LineF Rail =>
            IsTall
                ? new LineF(Bounds.MiddleLeft, Bounds.MiddleRight)
                : new LineF(Bounds.TopLeft, Bounds.TopRight);

        public List<NumberGrip> Grips { get; }
        public IEnumerable<NumberGrip> VisibleGrips
        {
            get
            {
                float Xa = Bounds.Left;
                float Xb = Bounds.Right;
                
                // Grips that only touch an edge still count as visible.
                foreach (var grip in Grips)
                {
                    RectangleF b = grip.Shape.Bounds;
                    if (b.Right < Xa) continue;
                    if (b.Left > Xb) continue;

                    yield return grip;
                }
            }
        }
        public NumberGrip GripAt(PointF location, bool activate)
        {
            NumberGrip grip = null;
            float dist = float.MaxValue;
            // When several grips contain the point, the one whose centroid is nearest wins.
            foreach (var grip1 in Grips)
            {
                if (grip1.Shape.Contains(location))
                {
                    float d1 = grip1.Shape.VertexAt(TriangleVertex.Centroid).Distance(location);
                    if (d1 < dist)
                    {
                        dist = d1;
                        grip = grip1;
                    }
                }
            }

            // With a single grip the states are left alone. Otherwise a miss makes every grip
            // Ambiguous, and a hit makes only the chosen grip Active and the rest Inactive.
            if (activate && Grips.Count > 1)
            {
                if (grip == null)
                {
                    foreach (var g in Grips)
                    {
                        g.State = Slider.GripState.Ambiguous;
                    }
                }
                else
                {
                    foreach (var g in Grips)
                    {
                        if (ReferenceEquals(g, grip))
                        {
                            g.State = Slider.GripState.Active;
                        }
                        else
                        {
                            g.State = Slider.GripState.Inactive;
                        }
                    }
                }
            }
            return grip;
        }
        public void ActivateGrip(NumberGrip grip)
        {
            // Grips are matched by reference, so a null grip or one not in the list leaves every
            // grip Inactive.
            foreach (var g in Grips)
            {
                if (ReferenceEquals(g, grip))
                {
                    g.State = Slider.GripState.Active;
                }
                else
                {
                    g.State = Slider.GripState.Inactive;
                }
            }
        }
        /// <summary>
        /// Restores the states CreateGrips would assign for the current grip count.
        /// </summary>
        public void DefaultStates()
        {
            if (Grips.Count == 0) return;
            Slider.GripState state = Slider.GripState.Active;
            if (Grips.Count > 1)
                state = Slider.GripState.Ambiguous;
            foreach (var g in Grips)
            {
                if (g.State != state)
                    g.State = state;
            }
        }
    }
}
