/*
 * Keeps the ordered tabs of a strip and tracks the active one by index, changing it by hit-testing
 * a point or matching a chapter name. After each activation, LowerAndRaise raises the active and
 * hovered tabs, lowers the rest and drives a fade value for the hovered one. The enumerators walk
 * the tabs in either direction, optionally stopping at the active tab or starting beside it.
 */
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using System;
using System.Collections.Generic;
using Grasshopper2.UI.Animation;

namespace Grasshopper2.UI.TabbedPanel
{
    public sealed class TabLabels
    {
        public bool IsEmpty => _tabs.Count == 0;
        internal void AddTab(TabLabel tab)
        {
            if (tab == null) throw new ArgumentNullException(nameof(tab));
            _tabs.Add(tab);
        }
        internal void Clear()
        {
            _tabs.Clear();
        }

        /// <summary>
        /// Not validated when set: it may be negative or past the end, in which case ActiveTab
        /// returns null and HasActive is false.
        /// </summary>
        public int ActiveIndex { get; set; }

        public TabLabel ActiveTab
        {
            get
            {
                int index = ActiveIndex;
                if (index < 0) return null;
                if (index >= _tabs.Count) return null;
                return _tabs[index];
            }
            // Matches by reference; null or a label not in the list leaves ActiveIndex unchanged.
            set
            {
                if (value == null) return;
                for (int i = 0; i < _tabs.Count; ++i)
                {
                    if (ReferenceEquals(_tabs[i], value))
                    { ActiveIndex = i; return; }
                }
            }
        }
        public bool IsActive(TabLabel tab)
        {
            if (tab == null) return false;
            return ReferenceEquals(tab, ActiveTab);
        }
        public bool HasActive => ActiveTab != null;
        /// <summary>
        /// With three tabs, an index of 7 becomes 2 and -1 becomes 0; with no tabs the index is
        /// left as it is.
        /// </summary>
        public void EnsureActive()
        {
            if (_tabs.Count == 0) { return; }
            ActiveIndex = ActiveIndex.Clip(0, _tabs.Count - 1);
        }
        /// <summary>
        /// Returns true whenever the index differs from its value on entry, including a change made
        /// only by EnsureActive when no visible tab contains the point.
        /// </summary>
        public bool Activate(PointF point)
        {
            if (IsEmpty) return false;
            int activeIndex = ActiveIndex;
            EnsureActive();
            // The first visible tab whose bounds contain the point wins; hidden tabs cannot be
            // picked.
            for (int i = 0; i < _tabs.Count; ++i)
            {
                if (_tabs[i].Visible && _tabs[i].Bounds.Contains(point, 0F)) { ActiveIndex = i; break; }
            }
            LowerAndRaise(point);
            return activeIndex != ActiveIndex;
        }
        public bool Activate(CompositionChapter chapter)
        {
            if (IsEmpty) return false;
            int activeIndex = ActiveIndex;
            EnsureActive();
            for (int i = 0; i < _tabs.Count; ++i)
            {
                // Names are compared with ordinal equality; with no match the clamped index stays.
                if (string.Equals(_tabs[i].Chapter.Name, chapter.Name)) { ActiveIndex = i; break; }
            }
            // A point far outside every tab means no tab counts as hovered, so only the active one
            // stays raised.
            LowerAndRaise(new(-10000F, -10000F));
            return activeIndex != ActiveIndex;
        }
        /// <summary>
        /// IndicatedTab is set to the last hovered non-active tab and is not cleared when nothing
        /// is hovered; only IndicatedTabUx falls back to 0.
        /// </summary>
        internal void LowerAndRaise(PointF mouse)
        {
            bool change = false;
            for (int i = 0; i < _tabs.Count; ++i)
            {
                if (i == ActiveIndex) _tabs[i].Raise();
                else if (_tabs[i].Bounds.Contains(mouse, 0F))
                { _tabs[i].Raise(); IndicatedTab = _tabs[i]; change = true; }
                else _tabs[i].Lower();
            }
            if (change) IndicatedTabUx = IndicatedTabUx.Chain(1F, Duration.Tedious, Motion.EaseInDelayed);
            else IndicatedTabUx = IndicatedTabUx.Chain(0F, Duration.Normal, Motion.SnapIn);
        }
        internal TabLabel IndicatedTab { get; private set; }
        internal Animated<float> IndicatedTabUx = Animators.Finished(0F);
        /// <summary>
        /// Sums every tab, hidden ones included, at its full unshrunk size.
        /// </summary>
        public float TotalWidth
        {
            get
            {
                float width = 0;
                for (int i = 0; i < _tabs.Count; ++i) width += _tabs[i].Size.Width;
                return width;
            }
        }

        private readonly List<TabLabel> _tabs = [];
        public IEnumerable<TabLabel> LeftToRight
        {
            get { for (int i = 0; i < _tabs.Count; ++i) yield return _tabs[i]; }
        }
        /// <summary>
        /// Stops before the active tab; if ActiveIndex is out of range, every tab is yielded.
        /// </summary>
        public IEnumerable<TabLabel> LeftToRightUpToActive
        {
            get { for (int i = 0; i < _tabs.Count; ++i) { if (i == ActiveIndex) yield break; yield return _tabs[i]; } }
        }
        public IEnumerable<TabLabel> ToTheRightOfActive
        {
            get
            {
                if (ActiveIndex < 0) yield break;
                if (ActiveIndex >= _tabs.Count) yield break;
                for (int i = ActiveIndex + 1; i < _tabs.Count; ++i) yield return _tabs[i];
            }
        }
        public IEnumerable<TabLabel> RightToLeft
        {
            get { for (int i = _tabs.Count - 1; i >= 0; --i) yield return _tabs[i]; }
        }
        public IEnumerable<TabLabel> RightToLeftUpToActive
        {
            get { for (int i = _tabs.Count - 1; i >= 0; --i) { if (i == ActiveIndex) yield break; yield return _tabs[i]; } }
        }
        /// <summary>
        /// Yields nothing when the active tab is the first one or the index is out of range.
        /// </summary>
        public IEnumerable<TabLabel> ToTheLeftOfActive
        {
            get
            {
                if (ActiveIndex <= 0) yield break;
                if (ActiveIndex >= _tabs.Count) yield break;
                for (int i = ActiveIndex - 1; i >= 0; --i) yield return _tabs[i];
            }
        }
    }
}
