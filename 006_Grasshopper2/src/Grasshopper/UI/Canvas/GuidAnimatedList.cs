using Eto.Drawing;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Flex;
using System;
using System.Collections.Generic;

namespace Grasshopper.UI.Canvas
{
    /// <summary>
    /// Thread-safe list of animation states, keyed by Guid.
    /// </summary>
    internal sealed class GuidAnimatedList
    {
        /// <summary>
        /// List of all Guids that have animations.
        /// </summary>
        private readonly List<Guid> _guids = new List<Guid>();

        /// <summary>
        /// List of all animated floating point values.
        /// </summary>
        private readonly List<Animated<float>> _anims = new List<Animated<float>>();

        /// <summary>
        /// Flat counters, How long have we been at 0.0f/1.0f?
        /// We may want to zero out some very old items.
        /// </summary>
        private readonly List<int> _flats = new List<int>();

        /// <summary>
        /// Create a new thread-safe list of animation states.
        /// </summary>
        public GuidAnimatedList(
            float initial = 0.0f,
            float final = 1.0f,
            Duration duration = Duration.Normal,
            Motion motion = Motion.EaseInOutDelayed)
        {
            Final = final;
            Initial = initial;
            Motion = motion;
            Duration = duration;
        }

        /// <summary>
        /// Initial value for all animations.
        /// </summary>
        public float Initial { get; }

        /// <summary>
        /// Final value for all animations.
        /// </summary>
        public float Final { get; }

        /// <summary>
        /// Animation motion.
        /// </summary>
        public Motion Motion { get; }

        /// <summary>
        /// Animation duration.
        /// </summary>
        public Duration Duration { get; }

        /// <summary>
        /// Animate this object.
        /// </summary>
        public float Animate(Guid id, Context context)
        {
            return Animate(id, context.Animate<float>);
        }

        /// <summary>
        /// Animate this object.
        /// </summary>
        public float Animate(Guid id, ControlGraphics graphics)
        {
            var control = graphics.AssociatedControl;
            if (control is null) { return Initial; }

            return Animate(id, control.Animate<float>);
        }

        /// <summary>
        /// Animate this object.
        /// </summary>
        private float Animate(Guid id, Func<Animated<float>, float> method)
        {
            // All three lists share index positions and are kept sorted by Guid so BinarySearch
            // works; each insert and removal must touch all three together.
            lock (_guids)
            {
                int ix = _guids.BinarySearch(id);
                if (ix >= 0)
                {
                    var value = method(_anims[ix]);
                    // Any value other than Initial resets the idle counter; only a value sitting
                    // at Initial counts towards cleanup.
                    if (value != Initial)
                    {
                        _flats[ix] = 0;
                    }
                    else
                    {
                        _flats[ix]++;
                        // After more than 10 consecutive queries at Initial the entry is dropped;
                        // a later query recreates it fresh at Initial.
                        if (_flats[ix] > 10) // Too long flat! Cleanup!
                        {
                            _guids.RemoveAt(ix);
                            _anims.RemoveAt(ix);
                            _flats.RemoveAt(ix);
                        }
                    }
                    return value;
                }
                else
                {
                    // The complement of a negative BinarySearch result is the insertion point that
                    // keeps _guids sorted.
                    ix = ~ix;
                    var anim = Animators.Unfinished(Initial, Final, Duration, Motion);
                    _guids.Insert(ix, id);
                    _anims.Insert(ix, anim);
                    _flats.Insert(ix, 0);
                    return method(anim);
                }
            }
        }

        public void MoveToInitial(Guid id)
        {
            lock (_guids)
            {
                int ix = _guids.BinarySearch(id);
                if (ix >= 0)
                {
                    // Unknown ids are ignored, so a Guid has to be animated once before it can be
                    // moved.
                    if (_anims[ix].Value1 != Initial)
                    {
                        // Retargeting goes through the Animated += operator, and the idle counter
                        // resets so the entry is not cleaned up while it moves.
                        _anims[ix] += Initial;
                        _flats[ix] = 0;
                    }
                }
            }
        }

        public void MoveToFinal(Guid id)
        {
            lock (_guids)
            {
                int ix = _guids.BinarySearch(id);
                if (ix >= 0)
                {
                    if (_anims[ix].Value1 != Final)
                    {
                        _anims[ix] += Final;
                        _flats[ix] = 0;
                    }
                }
            }
        }

        public void Clear()
        {
            // Like the other members, Clear takes the lock.
            lock (_guids)
            {
                _guids.Clear();
                _anims.Clear();
                _flats.Clear();
            }
        }
    }
}
