/*
 * A splitter that puts a tray of tabs on one side, held fixed on resize, and another control on
 * the other. It collapses the tray to its tab strip or expands it to a remembered position. The
 * expanded state can only change after the tab strip first reports a size or compact change, which
 * completes TraySizedTask. Finished drags toggle the state, guarded by m_toggleOnPositionChange so
 * that programmatic moves do not trigger toggling. The tray panel's minimum size tracks the tab
 * strip's width or height, or 0 when the tabs are compact.
 */
using System;
using System.Threading.Tasks;
using Eto.Forms;

namespace RhinoCodeEditor.Components
{
  public abstract class TraySplitter<TTabTray> : BaseSplitter
    where TTabTray : TrayTabs
  {
    protected readonly TrayContainer m_tray;
    protected readonly TraySide m_side;
    protected int m_minTargetSize;
    protected double? m_lastSplitterPosition;
    /// <summary>
    /// Null until first set. Expanded reads null as false, but SetExpanded treats null as unknown,
    /// so a request in either direction proceeds.
    /// </summary>
    protected bool? m_expanded;

    protected TaskCompletionSource<bool> m_readyTask = new TaskCompletionSource<bool>();

    protected bool m_toggleOnPositionChange = true;

    public override bool Enabled
    {
      get => base.Enabled;
      set
      {
        if (base.Enabled != value)
        {
          base.Enabled = value;
          OnPropertyChanged(nameof(Enabled));
        }
      }
    }

    public BindableBinding<TraySplitter<TTabTray>, bool> ExpandedBinding
      => new BindableBinding<TraySplitter<TTabTray>, bool>(this, Binding.Property<bool>(nameof(Expanded)));

    public bool Expanded
    {
      get => m_expanded ?? false;
      // Expanding through the property reuses the last remembered position.
      set => SetExpanded(value, m_lastSplitterPosition);
    }

    public TraySplitter(TraySide side, TrayContainer tray, Control other, int minSize, int otherMinSize)
    {
      m_side = side;
      SplitterWidth = UI.Ruler.GrabBarWidth;
      m_minTargetSize = minSize;
      RelativePosition = 0;
      m_tray = tray;

      // Create panels
      switch (side)
      {
        case TraySide.Panel1:
          Panel1 = tray;
          Panel2 = other;
          FixedPanel = SplitterFixedPanel.Panel1;
          Panel1MinimumSize = minSize;
          Panel2MinimumSize = otherMinSize;
          break;
        case TraySide.Panel2:
          Panel1 = other;
          Panel2 = tray;
          FixedPanel = SplitterFixedPanel.Panel2;
          Panel1MinimumSize = otherMinSize;
          Panel2MinimumSize = minSize;
          break;
      }

      // Hook notification events
      tray.Tabs.CompactChanged += OnPanelCompactChanged;
      tray.Tabs.SizeChanged += OnPanelSizeChanged;
    }

    public Task<bool> TraySizedTask => m_readyTask.Task;

    protected void SetExpanded(bool expanded, double? position)
    {
      // Requests made before the tray is first sized are dropped, not queued.
      if (m_readyTask?.Task.IsCompleted == false)
        return;

      if (m_expanded.HasValue && expanded == m_expanded.Value)
        return;

      var tabMinSize = SetTabTrayMinSize();

      if (expanded)
      {
        m_lastSplitterPosition = position ?? m_minTargetSize;
        // The position must exceed twice the tab size. With a 30-pixel strip, 50 falls back to
        // m_minTargetSize while 80 is used.
        if (m_lastSplitterPosition.HasValue && m_lastSplitterPosition.Value > (tabMinSize * 2))
        {
          RelativePosition = m_lastSplitterPosition.Value;
        }
        else
        {
          RelativePosition = m_minTargetSize;
        }
        SetTabTrayMinSize();
        m_expanded = true;
      }
      else 
      {
        m_expanded = false;
        // A collapse from a drag passes null and remembers m_minTargetSize. A collapse through the
        // property remembers the current position.
        m_lastSplitterPosition = position.HasValue ? RelativePosition : m_minTargetSize;
        SetTabTrayMinSize();
        RelativePosition = tabMinSize;
      }

      OnExpandedChanged();
    }

    public virtual void RemoveTargets()
    {
      m_toggleOnPositionChange = false;
      Panel1 = null;
      Panel2 = null;
    }

    protected virtual void OnExpandedChanged()
    {
      OnPropertyChanged(nameof(Expanded));
    }

    protected override void OnPositionChanging(SplitterPositionChangingEventArgs e)
    {
      // Cancels user drags while the splitter is disabled.
      e.Cancel = !Enabled;

      base.OnPositionChanging(e);
    }

    protected override void OnPositionChangeCompleted(EventArgs e)
    {
      base.OnPositionChangeCompleted(e);

      var tabMinSize = GetTabTrayMinSize();
      // Cleared while toggling, so any completion raised by the position changes inside
      // SetExpanded is ignored.
      if (m_toggleOnPositionChange)
      {
        m_toggleOnPositionChange = false;
        // The thresholds differ. With a 30-pixel strip, an expanded tray collapses below 60 and a
        // collapsed tray expands above 30, so a drag to 45 keeps either state.
        if (RelativePosition < (tabMinSize * 2) && Expanded)
        {
          SetExpanded(false, null);
        }
        else if (RelativePosition > tabMinSize && !Expanded)
        {
          SetExpanded(true, RelativePosition);
        }
        m_toggleOnPositionChange = true;
      }
    }

    protected void OnPanelCompactChanged(object sender, EventArgs e)
    {
      // Either tab notification completes the readiness task, which unblocks SetExpanded.
      OnTraySized();

      var tabMinSize = SetTabTrayMinSize();
      // Only an explicitly collapsed tray snaps to the new tab size. An unknown state is left
      // alone.
      if (m_expanded.HasValue && m_expanded.Value == false)
      {
        m_toggleOnPositionChange = false;
        RelativePosition = tabMinSize;
        m_toggleOnPositionChange = true;
      }
    }

    protected void OnPanelSizeChanged(object sender, EventArgs e)
    {
      // Remove event
      ((Control)sender).SizeChanged -= OnPanelSizeChanged;

      // Only the first size change is handled. It then snaps the splitter to the tab size without
      // changing m_expanded.
      OnTraySized();

      var tabMinSize = SetTabTrayMinSize();
      RelativePosition = tabMinSize;
    }

    protected int GetTabTrayMinSize()
    {
      // Compact tabs yield 0, so the tray can collapse fully. Otherwise the width is used when
      // horizontal and the height when not.
      if (m_tray.Tabs.Compact)
        return 0;

      if (Orientation != Orientation.Horizontal)
        return m_tray.Tabs.Size.Height;

      return m_tray.Tabs.Size.Width;
    }

    protected int SetTabTrayMinSize()
    {
      var tabMinSize = GetTabTrayMinSize();
      switch (m_side)
      {
        case TraySide.Panel1:
          Panel1MinimumSize = tabMinSize;
          break;
        case TraySide.Panel2:
          Panel2MinimumSize = tabMinSize;
          break;
      }

      return tabMinSize;
    }

    protected void OnTraySized()
    {
      // Completed on the first call; later calls do nothing, so the task completes once.
      m_readyTask?.TrySetResult(true);
    }
  }
}
