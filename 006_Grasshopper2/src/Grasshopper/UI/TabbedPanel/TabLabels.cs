#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;

using Eto.Drawing;

using Grasshopper.Extensions;
using Grasshopper.UI.Animation;

#endregion

namespace Grasshopper.UI.TabbedPanel
{
    /// <summary>
    /// To handle tab label types of issues.
    /// </summary>
    public sealed class TabLabels
    {
        #region Private methods

        /// <summary>
        /// The list of tabs.
        /// </summary>
        private readonly List<TabLabel> _tabs = new List<TabLabel>();

        #endregion

        /// <summary>
        /// Adds a tab to the collection of tabs.
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        internal void AddTab(TabLabel tab)
        {
            if (tab == null) throw new ArgumentNullException(nameof(tab));
            _tabs.Add(tab);
        }

        /// <summary>
        /// Clears the list of tabs.
        /// </summary>
        internal void Clear()
        {
            _tabs.Clear();
        }

        #region Public properties

        public bool IsEmpty => _tabs.Count == 0;

        /// <summary>
        /// This can be out of range or negative; ActiveTab then returns null, and EnsureActive
        /// clamps it.
        /// </summary>
        public int ActiveIndex { get; set; }

        public TabLabel ActiveTab
        {
            get
            {
                var index = ActiveIndex;
                if (index < 0) return null;
                if (index >= _tabs.Count) return null;
                return _tabs[index];
            }
            set
            {
                // Null, or a tab not in the list, leaves ActiveIndex unchanged.
                if (value == null) return;
                for (var i = 0; i < _tabs.Count; i++)
                    if (_tabs[i] == value)
                    {
                        ActiveIndex = i;
                        return;
                    }
            }
        }

        public bool IsActive(TabLabel tab)
        {
            if (tab == null) return false;
            return tab == ActiveTab;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Whether or not a tab is active.
        /// </summary>
        public bool HasActive => ActiveTab != null;
        
        /// <summary>
        /// Resets the index of the active tab.
        /// </summary>
        public void EnsureActive()
        {
            if (_tabs.Count == 0) return;
            // For example, index 7 with 3 tabs is clamped to 2. With no tabs the index is left as
            // is.
            ActiveIndex = ActiveIndex.Clip(0, _tabs.Count - 1);
        }

        /// <summary>
        /// Activate a tab with a mouse event.
        /// </summary>
        /// <param name="point">Mouse point.</param>
        public bool Activate(PointF point)
        {
            if (IsEmpty) return false;

            // The index is read before clamping, so a clamp alone also counts as a change in the
            // return value.
            var previous = ActiveIndex;
            EnsureActive();
            // Only visible tabs can be picked, and the first hit wins.
            for (var i = 0; i < _tabs.Count; i++)
                if (_tabs[i].Visible && _tabs[i].Bounds.Contains(point, 0f))
                {
                    ActiveIndex = i;
                    break;
                }

            LowerAndRaise(point);

            // True only when the active tab changed.
            return !(previous == ActiveIndex);
        }

        #region Internal properties

        /// <summary>
        /// Internal function to lower and raise tabs upon mouse moves.
        /// </summary>
        /// <param name="mouse">The current location of the mouse.</param>
        internal void LowerAndRaise(PointF mouse)
        {
            // The active tab always stays raised. Other tabs are raised only under the mouse,
            // which also makes them the indicated tab.
            var any = false;
            for (var i = 0; i < _tabs.Count; i++)
                if (i == ActiveIndex) _tabs[i].Raise();
                else if (_tabs[i].Bounds.Contains(mouse, 0f))
                {
                    _tabs[i].Raise();
                    IndicatedTab = _tabs[i];
                    any = true;
                }
                else _tabs[i].Lower();

            if (any)
            {
                // The indicated tab effect fades in slowly with a delay, but snaps out quickly
                // once the mouse leaves all tabs.
                IndicatedTabUx = IndicatedTabUx.Chain(1f, Duration.Tedious, Motion.EaseInDelayed);
            }
            else
            {
                IndicatedTabUx = IndicatedTabUx.Chain(0f, Duration.Normal, Motion.SnapIn);
            }
        }

        internal Animated<float> IndicatedTabUx = Animators.Finished(0f);

        /// <summary>
        /// This is never reset to null, so it keeps the last tab hovered even after the mouse
        /// leaves.
        /// </summary>
        internal TabLabel IndicatedTab { get; private set; } = null;

        #endregion

        #region Public properties

        /// <summary>
        /// The sum total of the widths of all tabs.
        /// </summary>
        public float TotalWidth
        {
            get
            {
                var width = 0f;
                // Uses the full size of every tab, including hidden ones.
                for (var i = 0; i < _tabs.Count; i++) width += _tabs[i].Size.Width;
                return width;
            }
        }

        /// <summary>
        /// A list of tabs starting with the tab to the far left.
        /// </summary>
        public IEnumerable<TabLabel> LeftToRight
        {
            get { for (var i = 0; i < _tabs.Count; i++) yield return _tabs[i]; }
        }

        /// <summary>
        /// A list of labels starting with the far left label up until the active label sequentially.
        /// </summary>
        public IEnumerable<TabLabel> LeftToRightUpToActive
        {
            get
            {
                for (var i = 0; i < _tabs.Count; i++)
                {
                    // If ActiveIndex is out of range, this yields every tab.
                    if (i == ActiveIndex) yield break;
                    yield return _tabs[i];
                }
            }
        }

        /// <summary>
        /// List of labels starting from the label immediately right of the active label sequentially.
        /// </summary>
        public IEnumerable<TabLabel> ToTheRightOfActive
        {
            get
            {
                var index = ActiveIndex;

                if (index < 0) yield break;
                if (index >= _tabs.Count) yield break;

                for (var i = ActiveIndex + 1; i < _tabs.Count; i++) yield return _tabs[i];
            }
        }

        /// <summary>
        /// A list of tabs starting with the tab to the far right.
        /// </summary>
        public IEnumerable<TabLabel> RightToLeft
        {
            get { for (var i = _tabs.Count - 1; i >= 0; i--) yield return _tabs[i]; }
        }

        /// <summary>
        /// A list of labels starting with the far right label down until the active label sequentially.
        /// </summary>
        public IEnumerable<TabLabel> RightToLeftUpToActive
        {
            get
            {
                for (var i = _tabs.Count - 1; i >= 0; i--)
                {
                    if (i == ActiveIndex) yield break;
                    yield return _tabs[i];
                }
            }
        }

        /// <summary>
        /// List of labels starting from the label immediately left of the active label sequentially.
        /// </summary>
        public IEnumerable<TabLabel> ToTheLeftOfActive
        {
            get
            {
                var index = ActiveIndex;
                
                // Index 0 has nothing to its left, so the sequence ends at once.
                if (index <= 0) yield break;
                if (index >= _tabs.Count) yield break;

                for (var i = ActiveIndex - 1; i >= 0; i--) yield return _tabs[i];
            }
        }

        #endregion

        #endregion
    }
}
