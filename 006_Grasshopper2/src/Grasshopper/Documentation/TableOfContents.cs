/*
 * Builds three trees, specs, topics and terms, from the documentation database and keeps them
 * current by handling Docs.ContentSwapped. Layout, hit-testing, drawing and item enumeration all
 * go through the trees in the same order: specs, then topics, then the glossary. Selection is
 * either a set of selected tree items or a single custom content that stands in for them. Every
 * selection change runs inside a Record, which takes a State snapshot before and after and, only
 * when the two differ, pushes the old state onto the undo stack and raises SelectionChanged.
 * Layout is lazy: ExpireLayout sets a dirty flag, and the work happens the next time Draw or
 * SelectAndShow runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Eto.Drawing;

using Grasshopper.Extensions;
using Grasshopper.UI;

using DocumentationPlatform;

namespace Grasshopper.Documentation
{
  internal sealed class TableOfContents
  {
    #region Fields
    /// <summary>
    /// Every root is laid out at this width from x = 0.
    /// </summary>
    public const int Width = 250;

    readonly TermTopItem _termRoot = new TermTopItem();
    readonly SpecTopItem _specRoot = new SpecTopItem();
    readonly TopicTopItem _topicRoot = new TopicTopItem();
    /// <summary>
    /// Raises SelectionChanged after a delay when a content swap touches a selected item.
    /// </summary>
    readonly DelayedMethod _delayedSwap;
    RectangleF _bounds;
    #endregion

    #region Constructors
    public TableOfContents()
    {
      foreach (var term in Docs.Database.Terms)
        _termRoot.Add(term);

      foreach (var spec in Docs.Database.Specs)
        _specRoot.Add(spec);

      foreach (var topic in Docs.Database.Topics)
        _topicRoot.Add(topic);

      CustomItem  = null;
      // Layout compares against this starting value, so HeightChanged fires only when the computed
      // height differs from it.
      CurrentHeight = 24;

      _delayedSwap = new DelayedMethod(OnSelectionChanged, 50, 100);

      Docs.ContentSwapped += ContentSwapHandler;
    }

    /// <summary>
    /// Non-null NewContent means content was added or replaced, and it goes to the matching root's
    /// Add, which returns the item. Null means content was removed, and Remove is tried on each
    /// root until one returns the removed item.
    /// </summary>
    void ContentSwapHandler(object sender, ContentSwapEventArgs e)
    {
      TocItem newOne = null;
      if (e.NewContent is not null)
      {
        if (e.NewContent is Term t)
        {
          newOne = _termRoot.Add(t);
        }
        else if (e.NewContent is Spec s)
        {
          newOne = _specRoot.Add(s);
        }
        else if (e.NewContent is Topic p)
        {
          newOne = _topicRoot.Add(p);
        }
      }
      else
      {
        newOne = _termRoot.Remove(e.Id) ??
                 _specRoot.Remove(e.Id) ??
                 _topicRoot.Remove(e.Id);
      }

      ExpireLayout();
      // A swap does not change the set of selected ids, so no Record would notice it. When the
      // swapped item is selected, listeners are told about the new content through the delayed
      // call instead.
      if (newOne is not null && newOne.Selected)
      {
        _delayedSwap.Kick();
      }
      DisplayChanged?.Invoke(this, EventArgs.Empty);
    }
    #endregion

    #region Methods
    public int CurrentHeight { get; private set; }

    public RectangleF Bounds
    {
      get => _bounds;
      set
      {
        // Setting the same bounds again does not force another layout pass.
        if (_bounds == value) return;
        _bounds = value;
        ExpireLayout();
      }
    }

    /// <summary>
    /// Each root's ItemAt gets the point in turn, and the first root that returns an item wins. A
    /// point over no item returns null.
    /// </summary>
    public TocItem ItemAt(PointF point) => _specRoot.ItemAt(point) ?? _topicRoot.ItemAt(point) ?? _termRoot.ItemAt(point);

    #region Layout
    bool _layoutDirty = true;

    void ExpireLayout() => _layoutDirty = true;

    /// <summary>
    /// Each root advances the shared height by ref, which stacks the trees vertically. Exactly one
    /// event fires per real pass: HeightChanged when the total changed, so the host can resize, or
    /// DisplayChanged otherwise.
    /// </summary>
    void Layout()
    {
      if (!_layoutDirty) return;
      _layoutDirty = false;

      var height = 0;
      var x = 0;
      var w = Width;

      _specRoot.Layout(x, w, ref height);
      _topicRoot.Layout(x, w, ref height);
      _termRoot.Layout(x, w, ref height);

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
    #endregion

    #region Selection and Grouping

    public event EventHandler SelectionChanged;
    /// <summary>
    /// Invoking through the Eto application runs the handlers on the UI thread even when the
    /// delayed call fires from elsewhere.
    /// </summary>
    void OnSelectionChanged() => Eto.Forms.Application.Instance.Invoke(() => SelectionChanged?.Invoke(this, EventArgs.Empty));
    public event EventHandler DisplayChanged;
    public event EventHandler HeightChanged;
    public event EventHandler<TocItemEventArgs> ScrollRequested;

    /// <summary>
    /// Content selected from outside the tree. While it is set, the Selected* properties return
    /// only it, and no tree item stays selected.
    /// </summary>
    public Content CustomItem { get; private set; }

    /// <summary>
    /// These casts rely on each root holding only its own kind of content.
    /// </summary>
    public IEnumerable<Topic> SelectedTopics => (CustomItem is Topic t) ? new[] { t } :_topicRoot.AllSelected.Select(t => (Topic)t.Content);
    public IEnumerable<Spec>  SelectedSpecs  => (CustomItem is Spec  s) ? new[] { s } : _specRoot.AllSelected.Select(s => (Spec)s.Content);
    public IEnumerable<Term>  SelectedTerms  => (CustomItem is Term  m) ? new[] { m } : _termRoot.AllSelected.Select(t => (Term)t.Content);
    public IEnumerable<TocItem> AllItems
    {
      get
      {
        foreach (var i in _specRoot.AllItems)  yield return i;
        foreach (var i in _topicRoot.AllItems) yield return i;
        foreach (var i in _termRoot.AllItems)  yield return i;
      }
    }

    State CurrentState => CustomItem is not null ? new State(CustomItem) : new State(QualifiedSelectedIds());

    /// <summary>
    /// Ids from all three roots are yielded. State stores them in a HashSet, so duplicates
    /// collapse.
    /// </summary>
    IEnumerable<Guid> QualifiedSelectedIds()
    {
      foreach (var i in _specRoot.AllSelected)  yield return i.Id;
      foreach (var i in _topicRoot.AllSelected) yield return i.Id;
      foreach (var i in _termRoot.AllSelected)  yield return i.Id;
    }

    /// <summary>
    /// Linear search by content identifier. It returns the first match or null, and Select ignores
    /// null.
    /// </summary>
    TermItem Find(Term term)
    {
      var match = new ContentIdentifier(term);
      foreach (var item in _termRoot.AllItems)
      {
        if (match.Matches(item.Content)) return (TermItem)item;
      }
      return null;
    }

    SpecItem Find(Spec spec)
    {
      var match = new ContentIdentifier(spec);
      foreach (var item in _specRoot.AllItems)
      {
        if (match.Matches(item.Content)) return (SpecItem)item;
      }
      return null;
    }

    TopicItem Find(Topic topic)
    {
      var match = new ContentIdentifier(topic);
      foreach (var item in _topicRoot.AllItems)
      {
        if (match.Matches(item.Content)) return (TopicItem)item;
      }
      return null;
    }

    /// <summary>
    /// Expandable items only toggle expansion and never change selection. Selectable items change
    /// according to mode inside a Record. Returns false when nothing was hit or the mode changed
    /// nothing, and true otherwise, including a point over an item that is neither expandable nor
    /// selectable.
    /// </summary>
    public bool Pick(PointF point, SelectionMode mode)
    {
      var item = ItemAt(point);
      if (item is null) return false;

      if (item.Expandable)
      {
        item.Expanded = !item.Expanded;
        ExpireLayout();
      }
      else if (item.Selectable)
      {
        using (BeginRecord())
        {
          switch (mode)
          {
            case SelectionMode.Include:
              // Returning inside the using block still disposes the Record, and since the state is
              // unchanged nothing is pushed.
              if (item.Selected) return false;
              item.Selected  = true;
              CustomItem     = null;
              break;
            case SelectionMode.Exclude:
              if (!item.Selected) return false;
              item.Selected  = false;
              break;
            case SelectionMode.Inverse:
              item.Selected = !item.Selected;
              // Deselecting through Inverse leaves CustomItem in place, and selecting clears it.
              if (item.Selected) CustomItem = null;
              break;
            case SelectionMode.Promote:
              // Clicking the only selected item does nothing. With items A and B selected,
              // promoting A leaves only A selected and gives one undo step.
              if (item.Selected && QualifiedSelectedIds().Count() == 1) return false;
              foreach (var i in AllItems)
              {
                if (ReferenceEquals(i, item)) i.Selected = true;
                else i.Selected = false;
              }
              CustomItem = null;
              break;
          }
        }
      }

      return true;
    }

    /// <summary>
    /// The custom content and the cleared tree form one undo step, so Undo restores the earlier
    /// tree selection.
    /// </summary>
    public void SelectCustom(Content customContent)
    {
      using (BeginRecord())
      {
        CustomItem = customContent;
        foreach (var item in AllItems) item.Selected = false;
      }
    }

    public void Select(Term term) => Select(Find(term));
    public void Select(Spec spec) => Select(Find(spec));
    public void Select(Topic topic) => Select(Find(topic));
    /// <summary>
    /// The item is selected by reference, and every other item is deselected.
    /// </summary>
    void Select(TocItem item)
    {
      if (item is null) return;
      using (BeginRecord())
      {
        CustomItem = null;
        foreach (var i in AllItems)
        {
          i.Selected = ReferenceEquals(item, i);
        }
      }
    }

    public void UnselectAll()
    {
      using (BeginRecord())
      {
        CustomItem = null;
        foreach (var item in AllItems) item.Selected = false;
      }
    }

    public void SelectAndShow(Content content)
    {
      if (content is null) return;

      SelectAndShow(new ContentIdentifier(content));
    }

    /// <summary>
    /// The first root whose SelectItem returns an item wins. That item becomes the only selection.
    /// The layout is then forced at once so the item's bounds are current before ScrollRequested,
    /// because the control uses them to centre the view.
    /// </summary>
    public void SelectAndShow(ContentIdentifier id)
    {
      using (BeginRecord())
      {
        var item = _specRoot.SelectItem(id) ?? _topicRoot.SelectItem(id) ?? _termRoot.SelectItem(id);
        if (item is null) return;

        CustomItem = null;
        foreach (var i in AllItems)
        {
          i.Selected = ReferenceEquals(item, i);
        }

        ExpireLayout();
        Layout();
        ScrollRequested?.Invoke(this, new TocItemEventArgs(item));
      }
    }
    #endregion

    #region Undo/Redo

    /// <summary>
    /// Reinstate passes false so that undo and redo do not push their own changes or clear the redo
    /// stack.
    /// </summary>
    Record BeginRecord(bool updateUndo = true) => new Record(this, updateUndo);

    readonly Stack<State> _undo = new Stack<State>();
    readonly Stack<State> _redo = new Stack<State>();

    public bool CanUndo => _undo.Count > 0;
    public bool CanRedo => _redo.Count > 0;

    /// <summary>
    /// The current state goes onto redo before the popped state is applied, so Redo can return to
    /// it.
    /// </summary>
    public void Undo()
    {
      if (!CanUndo) return;

      _redo.Push(CurrentState);
      Reinstate(_undo.Pop());
    }

    public void Redo()
    {
      if (!CanRedo) return;

      _undo.Push(CurrentState);
      Reinstate(_redo.Pop());
    }

    /// <summary>
    /// Ids that no longer match any item simply select nothing. A custom state clears the whole
    /// tree.
    /// </summary>
    void Reinstate(State state)
    {
      using (BeginRecord(false))
      {
        CustomItem = state.CustomContent;

        if (state.CustomContent is null)
        {
          foreach (var item in AllItems) item.Selected = state.Selects(item.Id);
        }
        else
        {
          foreach (var item in AllItems) item.Selected = false;
        }
      }
    }
    #endregion

    #region Drawing
    public void Draw(Context context, RectangleF limits)
    {
      Layout();

      var cursor = _specRoot.ExpandBox.Right;

      _specRoot.Draw(context, limits, ref cursor);
      _topicRoot.Draw(context, limits, ref cursor);
      _termRoot.Draw(context, limits, ref cursor);
    }
    #endregion

    #region Records
    /// <summary>
    /// Takes the snapshot when created and compares it on Dispose. Any change raises
    /// SelectionChanged, including changes made by undo and redo. Only recorded changes push Before
    /// and clear the redo stack, since a new action makes the old redo path invalid.
    /// </summary>
    sealed class Record : IDisposable
    {
      #region Fields
      readonly TableOfContents _list;
      readonly bool _recordUndo;
      #endregion

      #region Constructors
      public Record(TableOfContents list, bool recordUndo)
      {
        _list = list;
        _recordUndo = recordUndo;
        Before = list.CurrentState;
      }
      #endregion

      #region Properties
      public State Before { get; }
      #endregion

      #region Methods
      public void Dispose()
      {
        var after = _list.CurrentState;
        if (Before.Equals(after)) return;
        if (_recordUndo)
        {
          _list._undo.Push(Before);
          _list._redo.Clear();
        }

        _list.SelectionChanged?.Invoke(_list, EventArgs.Empty);
      }
      #endregion
    }
    #endregion

    #region Structures
    /// <summary>
    /// Holds either a set of ids or one custom content. Two id states are equal when their sets
    /// match, whatever the order. Any other pairing compares the custom content by reference, so an
    /// id state never equals a custom state.
    /// </summary>
    sealed class State : IEquatable<State>
    {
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
      public override bool Equals(object obj) => obj is State state && Equals(state);

      public bool Equals(State other)
      {
        return (CustomContent is null && other.CustomContent is null) ? _ids.SetEquals(other._ids) : ReferenceEquals(CustomContent, other.CustomContent);
      }
    }
    #endregion
    #endregion
  }
}
