/*
 * Splits a tab-tray panel and another control. The tray side stays fixed and can collapse to its
 * bar or expand to a remembered size. The bar's first size change marks the splitter ready and
 * collapses it to 0. Each compact change also marks it ready and refits the tray's minimum size.
 * ToggleTarget moves the splitter only once it is ready. While the tray is collapsed, a position
 * change raises Expanded, and a drag that ends below twice the bar size raises Reduced.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Editor.Panels.Splitters
{
    internal abstract class PanelSplitter<TTabTray> : BaseSplitter where TTabTray : TabTray
    {
        /// <summary>
        /// Stays false until the tray bar first changes size or compactness; until then
        /// ToggleTarget does nothing.
        /// </summary>
        private bool _isReadyAndRecording;
        /// <summary>
        /// Null before the first toggle; true after expanding and false after collapsing, so a
        /// repeated request for the same state returns early.
        /// </summary>
        private bool? _expandState;
        /// <summary>
        /// Position to restore on expand; the first toggle seeds it with MinTargetSize.
        /// </summary>
        private double? _lastSplitterPosition;

        public PanelSplitterTabTray TabTray { get; }

        private readonly BasePanelSplitterTabTray<TTabTray> _tabTray;

        public event PanelSplitterHandler Expanded;
        public event PanelSplitterHandler Reduced;

        public PanelSplitter(PanelSplitterTabTray tabTrayPanel,
            BasePanelSplitterTabTray<TTabTray> tabTray, Control other, int minSize, int otherMinSize)
        {
            TabTray = tabTrayPanel;
            SplitterWidth = Theme.SplitterGrabBarWidth;
            MinTargetSize = minSize;

            // With a fixed panel, RelativePosition measures the fixed tray side, so 0 starts the
            // tray fully collapsed.
            RelativePosition = 0;

            _tabTray = tabTray;

            switch (tabTrayPanel)
            {
            case PanelSplitterTabTray.Panel1:
                Panel1 = tabTray;
                Panel2 = other;
                FixedPanel = SplitterFixedPanel.Panel1;
                Panel1MinimumSize = minSize;
                Panel2MinimumSize = otherMinSize;
                break;

            case PanelSplitterTabTray.Panel2:
                Panel1 = other;
                Panel2 = tabTray;
                FixedPanel = SplitterFixedPanel.Panel2;
                Panel1MinimumSize = otherMinSize;
                Panel2MinimumSize = minSize;
                break;
            }

            // The size change fires once to mark readiness; the compact change refits the minimum
            // size every time the bar switches mode.
            tabTray.TrayBar.CompactChanged += OnPanelCompactChanged;
            tabTray.TrayBar.SizeChanged += OnPanelSizeChanged;
        }

        public int MinTargetSize { get; }

        private bool _splitterEnabled = true;

        public bool CanSplit
        {
            get => _splitterEnabled;
            set
            {
                _splitterEnabled = value;
                _tabTray.Enabled = value;
            }
        }

        public virtual void ToggleTarget(bool expand)
        {
            if (!_isReadyAndRecording)
                return;

            if (_expandState.HasValue && expand == _expandState.Value)
                return;

            // Detached so the programmatic move below does not raise Expanded; it is reattached
            // only in the collapse branch.
            PositionChanged -= OnSplitterMoving;

            var tabTrayMin = SetTabTrayMinSize();
            if (expand)
            {
                _lastSplitterPosition ??= MinTargetSize;
                // Example: with a 30 px bar, a saved 250 is restored because 250 > 60, while a
                // saved 40 falls back to MinTargetSize.
                if (_isReadyAndRecording && _lastSplitterPosition is { } last && last > tabTrayMin * 2)
                    RelativePosition = last;
                else
                    RelativePosition = MinTargetSize;

                SetTabTrayMinSize();
                _expandState = true;
            }
            else
            {
                _expandState = false;
                if (_isReadyAndRecording)
                    _lastSplitterPosition = _lastSplitterPosition.HasValue ? RelativePosition : MinTargetSize;

                SetTabTrayMinSize();
                RelativePosition = tabTrayMin;

                PositionChanged += OnSplitterMoving;
            }
        }

        public virtual void RemoveTargets()
        {
            PositionChanged -= OnSplitterMoving;

            Panel1 = null;
            Panel2 = null;
        }

        protected override void OnPositionChanging(SplitterPositionChangingEventArgs e)
        {
            e.Cancel = !CanSplit;
            base.OnPositionChanging(e);
        }

        protected override void OnPositionChangeCompleted(EventArgs e)
        {
            base.OnPositionChangeCompleted(e);

            var tabTrayMin = GetTabTrayMinSize();
            // Example: with a 30 px bar, ending a drag at 50 px (below 60) raises Reduced. A
            // compact bar gives 0, so no position qualifies.
            if (RelativePosition < tabTrayMin * 2)
                Reduced?.Invoke();
        }

        private void OnSplitterMoving(object sender, EventArgs e) => Expanded?.Invoke();

        private void OnPanelCompactChanged(object sender, EventArgs e)
        {
            _isReadyAndRecording = true;

            var tabTrayMin = SetTabTrayMinSize();
            if (_expandState is { } expand && !expand)
            {
                PositionChanged -= OnSplitterMoving;
                RelativePosition = tabTrayMin;
                PositionChanged += OnSplitterMoving;
            }
        }
        
        private void OnPanelSizeChanged(object sender, EventArgs e)
        {
            ((Control)sender).SizeChanged -= OnPanelSizeChanged;
            TriggerReady();
        }

        private void TriggerReady()
        {
            _isReadyAndRecording = true;
            SetTabTrayMinSize();

            RelativePosition = 0;
        }

        private int GetTabTrayMinSize()
        {
            // A compact bar sets no minimum, so the tray can collapse fully. Otherwise the bar's
            // width (horizontal split) or height is used.
            if (_tabTray.TrayBar.Compact) return 0;
            return Orientation == Orientation.Horizontal ? _tabTray.TrayBar.Width : _tabTray.TrayBar.Height;
        }

        private int SetTabTrayMinSize()
        {
            var value = GetTabTrayMinSize();
            switch (TabTray)
            {
            case PanelSplitterTabTray.Panel1: Panel1MinimumSize = value; break;
            case PanelSplitterTabTray.Panel2: Panel2MinimumSize = value; break;
            }

            return value;
        }
    }
}
