/*
 * Holds the documentation navigation tree as three roots: specifications, topics and glossary
 * terms. The roots are filled from Docs.Database at construction and kept in step through the Docs
 * ContentModified and ContentRemoved events. Layout is lazy: changes only set a dirty flag, and
 * the next Layout or Draw call recomputes positions and raises HeightChanged or DisplayChanged.
 * The selection is either a set of selected tree items or a single CustomItem outside the tree.
 * Methods that change it run inside a Record, which compares State before and after and raises
 * SelectionChanged only on a real change. Layout, hit testing, drawing and enumeration visit the
 * roots in spec, topic, term order.
 */
using Eto.Drawing;
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper2.UI;

using DocumentationPlatform;
using Grasshopper2.Extensions;


namespace Grasshopper2.Documentation
{
  internal sealed class TableOfContents
  {
    public const int Width = 250;

    private RectangleF _bounds;
    /// <summary>
    /// Starts dirty, so the first Layout call always computes positions.
    /// </summary>
    private bool _layoutDirty = true;

    private readonly DelayedMethod _delayedUpdate;
    private readonly TermTopItem _termRoot = new TermTopItem();
    private readonly SpecTopItem _specRoot = new SpecTopItem();
    private readonly TopicTopItem _topicRoot = new TopicTopItem();

    public TableOfContents()
    {
      foreach (Term term in Docs.Database.Terms)
        _termRoot.Add(term);
      foreach (Spec spec in Docs.Database.Specs)
        _specRoot.Add(spec);
      foreach (Topic topic in Docs.Database.Topics)
        _topicRoot.Add(topic);

      CustomItem = null;
      // Initial height; the first Layout raises HeightChanged only if the computed height differs
      // from it.
      CurrentHeight = 24;

      // Notifications about selected content go through this delayed method rather than firing
      // directly from the content events.
      _delayedUpdate = new DelayedMethod(OnSelectedContentModified, TimeSpan.FromMilliseconds(50), 100, true);
      Docs.ContentModified += ContentModifiedHandler;
      Docs.ContentRemoved += ContentRemovedHandler;
    }

    private void ContentModifiedHandler(object sender, ContentModifiedEventArgs e)
    {
      TocItem item = null;
      if (e.Content is Term term)
        item = _termRoot.Add(term);
      else if (e.Content is Spec spec)
        item = _specRoot.Add(spec);
      else if (e.Content is Topic topic)
        item = _topicRoot.Add(topic);

      ExpireLayout();
      // Only a change to a selected item schedules SelectedContentModified; the display is told to
      // redraw in every case.
      if ((item != null) && (item.Selected == true))
      {
        _delayedUpdate.Kick();
      }

      DisplayChanged?.Invoke(this, EventArgs.Empty);
    }

    private void ContentRemovedHandler(object sender, ContentEventArgs e)
    {
      ContentId id = e.Id;

      TocItem item = null;
      // The id's kind picks the root, so each removal touches only one tree.
      if (id.IsTermIdentifier)
        item = _termRoot.Remove(id);
      else if (id.IsSpecIdentifier)
        item = _specRoot.Remove(id);
      else if (id.IsTopicIdentifier)
        item = _topicRoot.Remove(id);

      ExpireLayout();
      if (item != null && item.Selected == true)
      {
        _delayedUpdate.Kick();
      }

      DisplayChanged?.Invoke(this, EventArgs.Empty);
    }

    public int CurrentHeight { get; private set; }

    public RectangleF Bounds
    {
      get { return _bounds; }
      set
      {
        // Setting the same bounds again leaves the layout valid.
        if (_bounds == value)
          return;

        _bounds = value;
        ExpireLayout();
      }
    }

    public TocItem ItemAt(PointF point)
    {
      return _specRoot.ItemAt(point) ?? _topicRoot.ItemAt(point) ?? _termRoot.ItemAt(point);
    }

    private void ExpireLayout()
    {
      _layoutDirty = true;
    }

    private void Layout()
    {
      if (_layoutDirty == false)
        return;

      _layoutDirty = false;

      // The three roots share one running height total, which is passed by reference.
      int height = 0;
      int top = 0;
      int right = Width;

      _specRoot.Layout(top, right, ref height);
      _topicRoot.Layout(top, right, ref height);
      _termRoot.Layout(top, right, ref height);

      // Exactly one of HeightChanged or DisplayChanged is raised per recomputation; a layout
      // skipped because it is clean raises neither.
      if (height != CurrentHeight)
      {
        CurrentHeight = height;
        HeightChanged?.Invoke(this, EventArgs.Empty);
      }
      else
      {
        DisplayChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    public event EventHandler SelectionChanged;
    public event EventHandler SelectedContentModified;
    internal void OnSelectedContentModified()
    {
      // Handlers are run through Eto's Application.Invoke, which executes them on the UI thread.
      global::Eto.Forms.Application.Instance.Invoke
      (
        () => SelectedContentModified?.Invoke(this, EventArgs.Empty)
      );
    }

    public event EventHandler DisplayChanged;
    public event EventHandler HeightChanged;
    public event EventHandler<TocItemEventArgs> ScrollRequested;

    /// <summary>
    /// Content shown without a tree item; while it is set, it alone defines the selection reported
    /// by the Selected properties and by State.
    /// </summary>
    public Content CustomItem { get; private set; }

    public IEnumerable<Topic> SelectedTopics
    {
      get
      {
        if (CustomItem is Topic selectedTopic)
          return new Topic[] { selectedTopic };

        // The cast expects every selected item in the topic tree to carry Topic content.
        return _topicRoot.AllSelected.Select(t => (Topic) t.Content);
      }
    }

    public IEnumerable<Spec> SelectedSpecs
    {
      get
      {
        if (CustomItem is Spec selectedSpec)
          return new Spec[] { selectedSpec };

        return _specRoot.AllSelected.Select(s => (Spec) s.Content);
      }
    }

    public IEnumerable<Term> SelectedTerms
    {
      get
      {
        if (CustomItem is Term selectedTerm)
          return new Term[] { selectedTerm };

        return _termRoot.AllSelected.Select(t => (Term) t.Content);
      }
    }

    public IEnumerable<TocItem> AllItems
    {
      get
      {
        foreach (TocItem s in _specRoot.AllItems)
          yield return s;
        foreach (TocItem t in _topicRoot.AllItems)
          yield return t;
        foreach (TocItem i in _termRoot.AllItems)
          yield return i;
      }
    }

    private State CurrentState
    {
      get
      {
        // A custom item takes precedence, and its State ignores any tree selection.
        return CustomItem != null ? new State(CustomItem) : new State(SelectedIds());
      }
    }

    private TermItem Find(Term term)
    {
      // Each Find overload scans all items of its root linearly, matching by ContentId, and
      // returns null when the content is not in the tree.
      ContentId id = new ContentId(term);
      foreach (TocItem item in _termRoot.AllItems)
      {
        if (id.Matches(item.Content))
          return (TermItem) item;
      }

      return null;
    }

    private SpecItem Find(Spec spec)
    {
      ContentId id = new ContentId(spec);
      foreach (TocItem item in _specRoot.AllItems)
      {
        if (id.Matches(item.Content))
          return (SpecItem) item;
      }

      return null;
    }

    private TopicItem Find(Topic topic)
    {
      ContentId id = new ContentId(topic);
      foreach (TocItem item in _topicRoot.AllItems)
      {
        if (id.Matches(item.Content))
          return (TopicItem) item;
      }

      return null;
    }

    public bool Pick(PointF point, SelectionMode mode)
    {
      TocItem clickItem = ItemAt(point);
      if (clickItem == null)
        return false;

      // Clicking an expandable item only toggles it and marks the layout dirty; the selection does
      // not change and no Record is opened.
      if (clickItem.Expandable)
      {
        clickItem.Expanded = !clickItem.Expanded;
        ExpireLayout();
      }
      else if (clickItem.Selectable)
      {
        // On dispose, Record raises SelectionChanged if the state differs, including when a case
        // returns false early.
        using (BeginRecord())
        {
          switch (mode)
          {
            case SelectionMode.Include:
              {
                // Include on an already selected item changes nothing and returns false; otherwise
                // the item joins the selection and any custom item is cleared.
                if (clickItem.Selected)
                  return false;

                clickItem.Selected = true;
                CustomItem = null;
                break;
              }

            case SelectionMode.Exclude:
              {
                // Exclude returns false for an unselected item and, unlike the other modes, never
                // clears CustomItem.
                if (clickItem.Selected == false)
                  return false;

                clickItem.Selected = false;
                break;
              }
            case SelectionMode.Inverse:
              {
                clickItem.Selected = !clickItem.Selected;
                if (clickItem.Selected)
                  CustomItem = null;

                break;
              }

            case SelectionMode.Promote:
              {
                // Promote does nothing when the clicked item is already the only selection;
                // otherwise it becomes the only selected item.
                if (clickItem.Selected && SelectedIds().Count() == 1)
                  return false;

                foreach (TocItem item in AllItems)
                {
                  if (item == clickItem)
                  {
                    item.Selected = true;
                  }
                  else
                  {
                    item.Selected = false;
                  }
                }

                CustomItem = null;
                break;
              }
          }
        }
      }

      // Also returns true when the item is neither expandable nor selectable.
      return true;
    }

    public void SelectCustom(Content customContent)
    {
      using (BeginRecord())
      {
        // Tree selections are cleared so that the custom content is the only selection.
        CustomItem = customContent;
        foreach (TocItem item in AllItems)
          item.Selected = false;
      }
    }

    public void Select(Term term)
    {
      Select(Find(term));
    }

    public void Select(Spec spec)
    {
      Select(Find(spec));
    }

    public void Select(Topic topic)
    {
      Select(Find(topic));
    }

    private void Select(TocItem selectItem)
    {
      // Find returns null for content that is not in the tree, and in that case the selection is
      // left as it is.
      if (selectItem == null)
        return;

      using (BeginRecord())
      {
        CustomItem = null;
        foreach (TocItem item in AllItems)
        {
          if (item == selectItem)
          {
            item.Selected = true;
          }
          else
          {
            item.Selected = false;
          }
        }
      }
    }

    public void UnselectAll()
    {
      using (BeginRecord())
      {
        CustomItem = null;
        foreach (TocItem item in AllItems)
          item.Selected = false;

      }
    }

    public void SelectAndShow(Content content)
    {
      if (content == null)
        return;

      SelectAndShow(new ContentId(content));
    }

    public void SelectAndShow(ContentId id)
    {
      using (BeginRecord())
      {
        TocItem stemItem = _specRoot.SelectItem(id) ?? _topicRoot.SelectItem(id) ?? _termRoot.SelectItem(id);
        // Unknown ids return early; the Record still disposes and sees no change.
        if (stemItem == null)
          return;

        CustomItem = null;
        foreach (TocItem item in AllItems)
          item.Selected = (item == stemItem);

        ExpireLayout();
        // Layout runs immediately so that positions are current before ScrollRequested is raised.
        Layout();
        ScrollRequested?.Invoke(this, new TocItemEventArgs(stemItem));
      }
    }

    private Record BeginRecord()
    {
      return new Record(this);
    }

    public void Reflect(Content customContent, Content[] listedContent)
    {
      // State is captured before CustomItem changes, so the scroll decision below can compare
      // before and after.
      State currentState = CurrentState;
      CustomItem = customContent;

      List<ContentId> selectedItemIDs = new List<ContentId>();
      // Listed content is ignored whenever a custom item is given.
      if (customContent == null && listedContent != null)
      {
        foreach (var content in listedContent)
        {
          if (content != null)
            selectedItemIDs.Add(new ContentId(content));
        }
      }

      foreach (TocItem item in AllItems)
        item.Selected = false;

      TocItem stemItem = null;
      foreach (ContentId id in selectedItemIDs)
      {
        TocItem item = _specRoot.SelectItem(id) ?? _topicRoot.SelectItem(id) ?? _termRoot.SelectItem(id);
        // The first listed id that a root resolves becomes the scroll target.
        stemItem ??= item;
      }

      ExpireLayout();

      // Scrolls only when the selection actually changed, so reflecting the same state does not
      // move the view; Reflect opens no Record, so SelectionChanged is not raised here.
      if ((stemItem != null) && !currentState.Equals(CurrentState))
      {
        Layout();
        ScrollRequested?.Invoke(this, new TocItemEventArgs(stemItem));
      }

      DisplayChanged?.Invoke(this, EventArgs.Empty);
    }

    public void Draw(Grasshopper2.Eto.Drawing.Context context, RectangleF limits)
    {
      Layout();
      int nextCellTop = _specRoot.ExpandBox.Right;
      _specRoot.Draw(context, limits, ref nextCellTop);
      _topicRoot.Draw(context, limits, ref nextCellTop);
      _termRoot.Draw(context, limits, ref nextCellTop);
    }

    private IEnumerable<Guid> SelectedIds()
    {
      foreach (TocItem item in _specRoot.AllSelected)
        yield return item.Id;
      foreach (TocItem item in _topicRoot.AllSelected)
        yield return item.Id;
      foreach (TocItem item in _termRoot.AllSelected)
        yield return item.Id;
    }

    private sealed class State : IEquatable<State>
    {
      /// <summary>
      /// Stays empty for a custom-content state.
      /// </summary>
      readonly HashSet<Guid> _ids = new HashSet<Guid>();

      public State(IEnumerable<Guid> ids)
      {
        _ids.UnionWith(ids);
        CustomContent = null;
      }

      public State(Content customContent)
      {
        CustomContent = customContent;
      }

      public Content CustomContent { get; }

      public IEnumerable<Guid> Ids => _ids;

      public bool Selects(Guid id) => _ids.Contains(id);

      public override int GetHashCode() => _ids.GetHashCode();
      public override bool Equals(object obj)
      {
        return (obj is State other) && Equals(other);
      }

      public bool Equals(State other)
      {
        // Two tree states are compared by their id sets regardless of order, e.g. {a,b} equals
        // {b,a}.
        if ((this.CustomContent == null) && (other.CustomContent == null))
          return _ids.SetEquals(other._ids);

        // Otherwise both must hold the same custom object reference, so a custom state never
        // equals a tree state.
        return ReferenceEquals(this.CustomContent, other.CustomContent);
      }
    }

    /// <summary>
    /// Disposable scope that snapshots CurrentState when created and raises SelectionChanged on
    /// dispose only if the state has changed.
    /// </summary>
    private sealed class Record : IDisposable
    {
      private readonly TableOfContents _list;
      private readonly State _before;

      public Record(TableOfContents list)
      {
        _list = list;
        _before = list.CurrentState;
      }

      public void Dispose()
      {
        if (_before.Equals(_list.CurrentState))
          return;

        _list.SelectionChanged?.Invoke(_list, EventArgs.Empty);
      }
    }
  }
}
