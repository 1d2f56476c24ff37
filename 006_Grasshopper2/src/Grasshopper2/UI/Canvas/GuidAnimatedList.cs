/*
 * Tracks a float animation per Guid in three parallel lists sorted by Guid, so one BinarySearch
 * index addresses the id, its animation and its idle counter alike. MoveToFinal and MoveToInitial
 * retarget an entry, while Animate reads the current value through a caller-supplied evaluator.
 * Entries that sit finished at Initial for more than 10 reads are dropped. Every member locks
 * _guids.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Flex;
using Grasshopper2.Eto.Drawing;

namespace Grasshopper2.UI.Canvas
{
    internal sealed class GuidAnimatedList
    {
        private readonly List<Guid> _guids = new List<Guid>();
        private readonly List<Animated<float>> _anims = new List<Animated<float>>();
        /// <summary>
        /// Counts consecutive reads of a finished animation at Initial; any other value resets it
        /// to zero.
        /// </summary>
        private readonly List<int> _flats = new List<int>();

        public GuidAnimatedList(float initial = 0f, float final = 1f, Duration duration = Duration.Normal, Motion motion = Motion.EaseInOutDelayed)
        {
            Final = final;
            Initial = initial;
            Motion = motion;
            Duration = duration;
        }

        public float Initial { get; }
        public float Final { get; }
        public Motion Motion { get; }
        public Duration Duration { get; }

        public float Animate(Guid id, Context context) => Animate(id, context.Animate);
        public float Animate(Guid id, ControlGraphics graphics)
        {
            var control = graphics.AssociatedControl;
            // With no associated control the result is Initial, and no entry is created.
            return control is null ? Initial : Animate(id, control.Animate);
        }

        private float Animate(Guid id, Func<Animated<float>, float> method)
        {
            lock (_guids)
            {
                var i = _guids.BinarySearch(id);
                if (i < 0)
                    i = Insert(id, Animators.Finished(Initial, Duration, Motion));

                var value = method(_anims[i]);

                if (value != Initial)
                    _flats[i] = 0;
                else if (_anims[i].State == State.Finished && ++_flats[i] > 10)
                {
                    _guids.RemoveAt(i);
                    _anims.RemoveAt(i);
                    _flats.RemoveAt(i);
                }

                return value;
            }
        }

        private int Insert(Guid id, Animated<float> anim)
        {
            // Only called for absent ids. The bitwise complement of the negative search result is
            // the insertion point, keeping all three lists sorted together.
            var i = ~_guids.BinarySearch(id);
            _guids.Insert(i, id);
            _anims.Insert(i, anim);
            _flats.Insert(i, 0);
            return i;
        }

        public void MoveToInitial(Guid id)
        {
            lock (_guids)
            {
                var i = _guids.BinarySearch(id);
                // Unknown ids are ignored here because they already read as Initial.
                if (i >= 0 && _anims[i].Value1 != Initial)
                {
                    _anims[i] += Initial;
                    _flats[i] = 0;
                }
            }
        }

        public void MoveToFinal(Guid id)
        {
            lock (_guids)
            {
                var i = _guids.BinarySearch(id);
                if (i >= 0)
                {
                    if (_anims[i].Value1 != Final)
                    {
                        _anims[i] += Final;
                        _flats[i] = 0;
                    }
                }
                else
                {
                    // An unknown id starts a fresh animation running from Initial to Final.
                    Insert(id, Animators.Unfinished(Initial, Final, Duration, Motion));
                }
            }
        }

        /// <summary>
        /// Like the other members, this takes the lock.
        /// </summary>
        public void Clear()
        {
            lock (_guids)
            {
                _guids.Clear();
                _anims.Clear();
                _flats.Clear();
            }
        }
    }
}
