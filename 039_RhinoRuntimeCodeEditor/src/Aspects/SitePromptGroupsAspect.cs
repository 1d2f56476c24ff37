namespace Rhino.Runtime.Code.Editor.Aspects
{
  using Rhino.Runtime.Code.Editor.Commands;

  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Linq;
  using System.Threading;
  using System.Threading.Tasks;

  /// <summary>Provides a class that serves as an aspect for a site-based prompt group visitation.</summary>
  /// <typeparam name="TEditor">Specifies the type of the editor.</typeparam>
  public abstract class SitePromptGroupsAspect<TEditor> : SelectorAsyncAspect<ICommand>,
    ISitePromptGroupsAspect, ICommandsPromptAspect
    where TEditor : IEditor
  {
    #region Protected fields

    /// <summary>The toggle enumerate projects command.</summary>
    protected IToggleCommand m_toggleEnumProjectsCmd;

    /// <summary>The toggle enumerate any command.</summary>
    protected IToggleCommand m_toggleEnumAnyCmd;

    /// <summary>The filters manager.</summary>
    protected readonly F m_filters = new F(EnumerateProjectKind.Exclude);

    /// <summary>The groups manager.</summary>
    protected readonly G m_groups = new G();

    /// <summary>The selected group index.</summary>
    protected int m_selectedGroup = -1;

    /// <summary>The commands owned by array groups.</summary>
    private readonly HashSet<ICommand> m_arrayCommands = new HashSet<ICommand>();

    #endregion

    #region Protected constructors

    /// <summary>Initializes a new instance of the <see cref="SitePromptGroupsAspect{TEditor}"/> class.</summary>
    protected SitePromptGroupsAspect() : base(-1)
    {
      // A change to how projects are enumerated invalidates the current result list, so a fresh
      // search token is taken to start a new refresh.
      Bind(delegate
      {
        RefreshItems(m_searchTokens.NextToken());
      }, m_filters, nameof(F.EnumerateProjectsKind));

      // Toggling whether unknowns are enumerated changes which codes pass the filter, so the items
      // are refreshed the same way.
      Bind(delegate
      {
        RefreshItems(m_searchTokens.NextToken());
      }, m_filters, nameof(F.EnumerateUnknowns));

      // The search term is mirrored into the filters with null turned into an empty string, so
      // groups reading the term never see null.
      Bind((string s) => m_filters.SearchTerm = s ?? string.Empty, this,
        nameof(SearchTerm));

      // Group selection drives which group is visited on refresh; see OnGroupIndexChanged.
      Bind(OnGroupIndexChanged, m_groups, nameof(ISiteGroupsAspect.CurrentIndex));
    }

    #endregion

    #region Event handlers

    /// <summary>Handles the group selection index change event.</summary>
    protected virtual void OnGroupIndexChanged()
    {
      var groupIndex = m_groups.CurrentIndex;

      // Only a real change of group triggers a refresh; re-raising the same index does nothing,
      // which keeps redundant queries from starting.
      if (m_selectedGroup != groupIndex)
      {
        m_selectedGroup = groupIndex;
        // Each refresh takes the next search token so an earlier, still running query can be told
        // apart from this one.
        RefreshItems(m_searchTokens.NextToken());
      }
    }

    #endregion

    #region Abstract interface

    /// <inheritdoc />
    public ISiteGroupsAspect Groups => m_groups;

    /// <inheritdoc />
    public ISiteFiltersAspect FiltersAspect => m_filters;

    /// <inheritdoc />
    public IToggleCommand ToggleEnumerateProjectsCommand
    {
      get => m_toggleEnumProjectsCmd;
      set
      {
        // Setting the same command again raises no change notification.
        if (m_toggleEnumProjectsCmd == value) return;
        m_toggleEnumProjectsCmd = value;
        OnPropertyChanged(nameof(ToggleEnumerateProjectsCommand));
      }
    }

    /// <inheritdoc />
    public IToggleCommand ToggleEnumerateAnyCommand
    {
      get => m_toggleEnumAnyCmd;
      set
      {
        if (m_toggleEnumAnyCmd == value) return;
        m_toggleEnumAnyCmd = value;
        OnPropertyChanged(nameof(ToggleEnumerateAnyCommand));
      }
    }

    #endregion

    #region Protected methods

    /// <summary>Adds a site groups aspect, i. e. a prompt group.</summary>
    /// <param name="group">The group.</param>
    protected void AddGroup(Group group)
    {
      m_groups.Add(group);
    }

    /// <summary>Adds a command, i. e. a prompt group command, i. e. an item.</summary>
    /// <param name="command">The command.</param>
    protected void AddCommand(ICommand command)
    {
      // Item changes go through InvokeEvent so derived classes decide the context in which the
      // list is modified.
      InvokeEvent(delegate
      {
        m_items.Add(command);
      });
    }

    /// <summary>Adds many commands, i. e. a prompt group commands, i. e. items.</summary>
    /// <param name="commands">The commands.</param>
    protected void AddManyCommands(IEnumerable<ICommand> commands)
    {
      InvokeEvent(delegate
      {
        m_items.AddMany(commands);
      });
    }

    /// <summary>Resets selection.</summary>
    protected void ResetSelect()
    {
      // Selection is set to index 0 through InvokeEvent, in the same context as the item
      // additions.
      InvokeEvent(delegate { SetSelected(0); });
    }

    /// <summary>Tries to get the currently selected group.</summary>
    /// <param name="groupAspect">The group.</param>
    /// <returns>true if a group is selected, false otherwise.</returns>
    protected bool TryGetGroupAspect(out Group groupAspect)
    {
      groupAspect = null;
      var index = m_groups.CurrentIndex;
      // The index is range checked because the groups manager starts at -1, meaning no group is
      // selected.
      if (index >= 0 && index < m_groups.Count)
      {
        groupAspect = (Group)m_groups.GetItemAt(index);
        return true;
      }

      return false;
    }

    #endregion

    #region Protected overrides

    /// <inheritdoc />
    protected override async Task SafeRefreshItems(CancellationToken token)
    {
      // With no selected group the existing items are left untouched and nothing is queried.
      if (!TryGetGroupAspect(out var groupAspect)) return;
      // Old commands are disposed before the list is reset, except those owned by an array group,
      // which disposes them itself.
      m_items.ForEach(c => { if (!m_arrayCommands.Contains(c)) c.Dispose(); });
      m_items.Reset();

      try
      {
        IsQuerying = true;
        // ConfigureAwait(true) keeps the continuation on the captured context, which the finally
        // block relies on when it updates IsQuerying.
        await groupAspect.Visit(token).ConfigureAwait(true);
      }
      catch (Exception x)
      {
        RhinoCode.Logger.Error($"Error querying prompt commands async | {x}");
        // A cancelled query leaves the list alone, because a newer refresh may already be filling
        // it.
        if (!token.IsCancellationRequested) m_items.Reset();
      }
      finally
      {
        // After cancellation IsQuerying is left set, since the refresh that replaced this one is
        // still querying.
        if (!token.IsCancellationRequested) IsQuerying = false;
      }
    }

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // The groups manager is disposed before the base class, while this instance is still
        // usable.
        m_groups.Dispose();
      }

      base.Dispose(disposing);
    }

    /// <summary>Invokes the event.</summary>
    /// <param name="action">The action.</param>
    protected abstract void InvokeEvent(Action action);

    #endregion

    #region Nested types

    /// <summary>Describes a prompt group.</summary>
    protected abstract class Group : SiteGroup
    {
      /// <summary>The editor.</summary>
      protected readonly TEditor m_editor;

      /// <summary>The prompt aspect.</summary>
      protected readonly SitePromptGroupsAspect<TEditor> m_promptAspect;

      /// <summary>Initializes a new instance of the <see cref="Group"/> class.</summary>
      /// <param name="editor">The editor.</param>
      /// <param name="promptAspect">The prompt aspect.</param>
      /// <param name="title">The title.</param>
      protected Group(TEditor editor,
        SitePromptGroupsAspect<TEditor> promptAspect, string title) : base(title)
      {
        m_editor = editor;
        m_promptAspect = promptAspect;
      }

      /// <summary>Visits this instance.</summary>
      /// <param name="token">The cancellation token.</param>
      /// <returns>A task that represents the visit process.</returns>
      public abstract Task Visit(CancellationToken token);

      /// <summary>Adds a command, i. e. a prompt group command, i. e. an item.</summary>
      /// <param name="command">The command.</param>
      protected void AddCommand(ICommand command)
      {
        m_promptAspect.AddCommand(command);
      }

      /// <summary>Adds many commands, i. e. a prompt group commands, i. e. items.</summary>
      /// <param name="commands">The commands.</param>
      protected void AddManyCommands(IEnumerable<ICommand> commands)
      {
        m_promptAspect.AddManyCommands(commands);
      }

      /// <summary>Resets selection.</summary>
      protected void ResetSelect()
      {
        m_promptAspect.ResetSelect();
      }
    }

    /// <summary>Describes a command group result of an array.</summary>
    protected abstract class GroupOfArray : Group
    {
      #region Protected fields

      /// <summary>The commands.</summary>
      protected readonly ICommand[] m_commands;

      #endregion

      #region Protected constructors

      /// <summary>Initializes a new instance of the <see cref="GroupOfArray" /> class.</summary>
      /// <param name="editor">The editor.</param>
      /// <param name="promptAspect">The prompt aspect.</param>
      /// <param name="commands">The commands.</param>
      /// <param name="title">The title.</param>
      protected GroupOfArray(TEditor editor,
        SitePromptGroupsAspect<TEditor> promptAspect, ICommand[] commands,
        string title) : base(editor, promptAspect, title)
      {
        m_commands = commands;
        promptAspect.m_arrayCommands.UnionWith(commands);
      }

      #endregion

      #region Public overrides

      /// <inheritdoc />
      public override Task Visit(CancellationToken _)
      {
        var filters = m_promptAspect.FiltersAspect;
        // The term is lower-cased and trimmed once here, so each command is matched against the
        // same normalized text.
        var term = filters.SearchTerm.ToLower().Trim();
        AddManyCommands(m_commands.Where(c => c.Passes(term)));
        // Selection is reset even when no command passes, so no stale index is left from the
        // previous list.
        ResetSelect(); // NOTE: always reset selection
        return Task.CompletedTask;
      }

      #endregion

      #region Protected overrides

      /// <inheritdoc />
      protected override void Dispose(bool disposing)
      {
        if (disposing)
        {
          // The group owns its command array and disposes every command in it.
          foreach (var c in m_commands) c.Dispose();
        }

        base.Dispose(disposing);
      }

      #endregion
    }

    /// <summary>Describes a command group result of a site.</summary>
    protected abstract class GroupOfSite : Group, ILibraryVisitor
    {
      #region Protected fields

      /// <summary>The site aspect.</summary>
      protected readonly ISiteAspect m_siteAspect;

      /// <summary>The bag.</summary>
      protected readonly List<ICommand> m_bag = new List<ICommand>();

      #endregion

      #region Protected properties

      /// <summary>The size of the bag.</summary>
      protected int m_bagSize = 5;

      #endregion

      #region Protected constructors

      /// <summary>Initializes a new instance of the <see cref="GroupOfSite" /> class.</summary>
      /// <param name="editor">The editor.</param>
      /// <param name="promptAspect">The prompt aspect.</param>
      /// <param name="siteAspect">The site aspect.</param>
      /// <param name="title">The title.</param>
      protected GroupOfSite(TEditor editor,
        SitePromptGroupsAspect<TEditor> promptAspect, ISiteAspect siteAspect,
        string title) : base(editor, promptAspect, title)
      {
        m_siteAspect = siteAspect;
        // Project enumeration is offered only when the site is an explorer aspect.
        CanEnumerateProjects = siteAspect is IExplorerAspect;
        CanEnumerateUnknowns = true;
        CanEnumerateHidden = true;
        // The group is enabled only while its site can have or already has a library.
        Bind((bool v) => Enabled = v, m_siteAspect, nameof(ISiteAspect.CanOrHasLibrary));
      }

      #endregion

      #region Public overrides

      /// <inheritdoc />
      public override Task Visit(CancellationToken token)
      {
        var filters = m_promptAspect.FiltersAspect;
        // An empty search term shows the base shelf instead of visiting the whole site.
        if (string.IsNullOrEmpty(filters.SearchTerm))
          return SetBaseItems(token);
        return m_siteAspect.Visit(this, token);
      }

      #endregion

      #region ILibraryVisitor

      /// <inheritdoc />
      void ILibraryVisitor.Begin()
      {
      }

      /// <inheritdoc />
      void ILibraryVisitor.End()
      {
        // Commands left in the bag at the end are flushed; with an empty bag the selection is not
        // reset.
        if (m_bag.Count <= 0) return;
        EmptyBag();
        ResetSelect();
      }

      /// <inheritdoc />
      void ILibraryVisitor.Visit(ILibraryPath path)
      {
      }

      /// <inheritdoc />
      void ILibraryVisitor.Visit(ICode code)
      {
        // Codes rejected by the project filter are skipped before a command is created for them.
        if (!m_promptAspect.m_filters.VisitsCode(m_siteAspect, code)) return;
        if (!TryCreateCommand(m_editor, code, out var command)) return;

        m_bag.Add(command);
        // Commands are passed on in batches. With m_bagSize at 5 the bag is emptied when the sixth
        // command arrives, so each batch holds 6 commands.
        if (m_bag.Count <= m_bagSize) return;
        EmptyBag();
      }

      #endregion

      #region Protected interface

      /// <summary>Try to create the command.</summary>
      /// <param name="editor">The editor.</param>
      /// <param name="code">The code.</param>
      /// <param name="command">The command.</param>
      /// <returns>true if command was created, false otherwise.</returns>
      protected abstract bool TryCreateCommand(TEditor editor, ICode code,
        out ICommand command);

      /// <summary>Sets the base items of this instance.</summary>
      /// <param name="token">The cancellation token.</param>
      protected async Task SetBaseItems(CancellationToken token)
      {
        var baseShelf = await m_siteAspect.GetBaseShelf().ConfigureAwait(true);
        // When the shelf is missing or the refresh was cancelled while it loaded, nothing is
        // added.
        if (baseShelf is null || token.IsCancellationRequested) return;

        var commands = new List<ICommand>();
        foreach (var code in baseShelf.GetCodes())
        {
          if (!m_promptAspect.m_filters.VisitsCode(m_siteAspect, code)) continue;
          if (!TryCreateCommand(m_editor, code, out var command)) continue;
          commands.Add(command);
        }

        AddManyCommands(commands);
      }

      /// <summary>Empties the bag of commands.</summary>
      protected void EmptyBag()
      {
        // The bag is handed over first and cleared afterwards, so the same list instance is reused
        // for the next batch.
        AddManyCommands(m_bag);
        m_bag.Clear();
      }

      #endregion
    }

    /// <summary>Provides a site-based group visit manager.</summary>
    protected class G : SiteGroupsAspect
    {
      /// <summary>Initializes a new instance of the <see cref="G"/> class.</summary>
      public G() : base(-1)
      {
      }

      /// <summary>Adds the specified site group.</summary>
      /// <param name="group">The site group.</param>
      public void Add(Group group)
      {
        m_items.Add(group);

        // The current index is set to 0 after every addition, so the first group stays selected.
        CurrentIndex = 0; // HACK: first group isn't always selected

        // EnabledGroupsCount is recomputed whenever the enabled state of any group changes.
        Bind(OnEnabledChanged, group, nameof(group.Enabled));
        // Raising the change once right away counts the group that was just added.
        OnEnabledChanged();
      }

      /// <summary>Handles the enabled property change event to update the enabled groups count.</summary>
      protected void OnEnabledChanged()
      {
        OnPropertyChanged(nameof(EnabledGroupsCount));
      }
    }

    /// <summary>Provides a site-based filter manager.</summary>
    protected class F : SiteFiltersAspect<ISiteAspect>
    {
      /// <summary>Initializes a new instance of the <see cref="F"/> class.</summary>
      /// <param name="enumProjectsKind">Type of the enum projects.</param>
      public F(EnumerateProjectKind enumProjectsKind) : base(enumProjectsKind)
      {
      }

      /// <summary>
      /// Determines whether the site aspect and code library path with a local path
      /// pass the project filter.
      /// </summary>
      /// <param name="siteAspect">The site aspect.</param>
      /// <param name="code">The code.</param>
      public bool VisitsCode(ISiteAspect siteAspect, ICode code)
      {
        return Visits(siteAspect, code);
      }
    }

    #endregion
  }
}
