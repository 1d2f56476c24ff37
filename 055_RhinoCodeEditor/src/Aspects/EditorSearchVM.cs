/*
 * Presents search results as a two-level Eto tree grid with one row per searched code and, beneath
 * it, one row per match. The SearchAspect base runs the search and builds rows through the two
 * CreateItem overloads. Each time its item list changes, m_tree is reloaded from m_items.
 * TreeCodesItem exposes its m_matches as children and reports no parent, so code rows sit at the
 * top level. TreeMatchItem is always a leaf. The title also follows the base's CanReplace state,
 * and the base reports invalid input through the error-message overrides.
 */
using System;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Serialization;
using Rhino.UI;
using RhinoCodeEditor.Models;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Aspects
{
  public class EditorSearchVM : SearchAspect<EditorSearchVM.TreeCodesItem, EditorSearchVM.TreeMatchItem>, IEditorSearch
  {
    public TreeGridItemCollection Tree
    {
      get { return m_tree; }
    }
    protected readonly TreeCollection m_tree = new TreeCollection();

    /// <summary>
    /// Title used while replacing is allowed; OnCanReplaceChanged swaps between this and
    /// m_noReplaceTitle.
    /// </summary>
    protected string m_defaultTitle = Localization.LocalizeString("Search && Replace", 223);

    protected string m_noReplaceTitle = Localization.LocalizeString("Search", 226);

    public string SearchPlaceholder { get; protected set; } = Localization.LocalizeString("Search (⇅ for history)", 227);

    public string ReplacePlaceholder { get; protected set; } = Localization.LocalizeString("Replace", 237);

    public EditorSearchVM()
    {
      // Starts with the replace-capable title until the base reports otherwise through
      // OnCanReplaceChanged.
      Title = m_defaultTitle;
    }

    public class TreeCodesItem : SearchCodesItem, ITreeGridItem<ITreeGridItem>
    {
      public TreeCodesItem(EditorSearchVM search, ICode code) : base(search, code) { }

      public bool Expandable
      {
        get { return IsExpandable; }
      }

      #region ITreeGridItem Implementation

      int Eto.Forms.IDataStore<ITreeGridItem>.Count
      {
        // A code row's children are exactly its matches, so its count and indexer both read
        // m_matches.
        get { return m_matches.Count; }
      }

      bool Eto.Forms.ITreeItem<ITreeGridItem>.Expanded
      {
        get { return base.Expanded; }
        set { }
      }

      ITreeGridItem Eto.Forms.ITreeItem<ITreeGridItem>.Parent
      {
        // Returning null places every code row at the root of the grid, and the empty setter
        // ignores any parent the grid tries to assign.
        get { return null; }
        set { }
      }

      ITreeGridItem Eto.Forms.IDataStore<ITreeGridItem>.this[int index]
      {
        get { return m_matches[index]; }
      }
      #endregion
    }

    public class TreeMatchItem : SearchMatchItem, ITreeGridItem<ITreeGridItem>
    {
      public TreeMatchItem(EditorSearchVM search, SearchMatch match) : base(search, match) { }

      public bool Expandable
      {
        // Match rows never have children, so Expandable, Count and Expanded are fixed at false or
        // zero.
        get { return false; }
      }

      #region ITreeGridItem Implementation

      int Eto.Forms.IDataStore<ITreeGridItem>.Count
      {
        get { return 0; }
      }

      bool Eto.Forms.ITreeItem<ITreeGridItem>.Expanded
      {
        get { return false; }
        set { }
      }

      ITreeGridItem Eto.Forms.ITreeItem<ITreeGridItem>.Parent
      {
        get { return Parent; }
        set { }
      }

      ITreeGridItem Eto.Forms.IDataStore<ITreeGridItem>.this[int index]
      {
        // With Count fixed at 0 there is no valid index, so any read through this indexer throws
        // InvalidOperationException.
        get { throw new InvalidOperationException(); }
      }
      #endregion
    }

    /// <summary>
    /// Builds the top-level row for one searched code; its match rows come from the second
    /// overload.
    /// </summary>
    protected override TreeCodesItem CreateItem(ICode code)
    {
      return new TreeCodesItem(this, code);
    }

    protected override TreeMatchItem CreateItem(SearchMatch match)
    {
      return new TreeMatchItem(this, match);
    }

    /// <summary>
    /// These four overrides only supply localized text; the base decides when each error applies.
    /// </summary>
    protected override string GetSearchTermErrorMessage()
    {
      return Localization.LocalizeString("Invalid Search Term", 30);
    }

    protected override string GetIsWholeWordErrorMessage()
    {
      return Localization.LocalizeString("Whole Word Invalid for Search", 253);
    }

    protected override string GetIsCaseSensitiveErrorMessage()
    {
      return Localization.LocalizeString("Match Case Invalid for Search", 254);
    }

    protected override string GetIsRegexErrorMessage()
    {
      return Localization.LocalizeString("Invalid Regular Expression", 255);
    }

    protected override void InvokeEvent(Action action)
    {
      // Routes base notifications through the Eto application's Invoke so grid and title updates
      // run on the UI side.
      Eto.Forms.Application.Instance.Invoke(action);
    }

    protected override void OnCanReplaceChanged()
    {
      base.OnCanReplaceChanged();
      // Calls the base first, then picks the title, for example CanReplace false gives the plain
      // search title.
      Title = CanReplace ? m_defaultTitle : m_noReplaceTitle;
    }

    protected override void OnSearchItemsChanged()
    {
      base.OnSearchItemsChanged();
      // Rebuilds the whole tree from m_items after each change, so the grid never mixes rows from
      // an older search.
      m_tree.Reload(m_items);
    }

    protected override void Dispose(bool disposing)
    {
      // The tree is disposed only on an explicit Dispose, before the base releases its own state.
      if (disposing)
      {
        m_tree.Dispose();
      }

      base.Dispose(disposing);
    }
  }
}
