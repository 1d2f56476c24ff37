/*
 * Shows language, environment and package items as a tree for an Eto tree grid, with a command
 * that clears the search filter. The base aspect builds its items through the three CreateItem
 * overrides, so each item is a TreeEnvironsItem that can serve as a tree node. When the base
 * reports that package items changed, m_tree is reloaded from m_items. The tree collection belongs
 * to this object and is released in Dispose.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Languages;
using Rhino.UI;
using RhinoCodeEditor.Models;
using RhinoCodeEditor.UI;
using RhinoCodeEditor.Extensions;

namespace RhinoCodeEditor.Aspects
{
  public class EnvironsVM : EnvironsAspect, IEditorEnvirons
  {
    #region TreeEnvironsItem 
    /// <summary>
    /// Lets an EnvironsItem act as a node for Eto's tree grid, with one constructor each for the
    /// language, environment and package levels.
    /// </summary>
    public class TreeEnvironsItem : EnvironsItem, ITreeGridItem<ITreeGridItem>
    {
      /// <summary>
      /// The language label is the language id's name with its major and minor version.
      /// </summary>
      public TreeEnvironsItem(ILanguage language)
        : base(language, language.Id.GetNameWithMajorMinor())
      { }

      public TreeEnvironsItem(ILanguage language, IEnviron environ)
        : base(language, environ, environ.Id)
      { }
      public TreeEnvironsItem(ILanguage language, IEnviron environ, IPackage package)
        : base(language, environ, package, package.Id)
      {}

      public bool Expandable => IsExpandable;
      int IDataStore<ITreeGridItem>.Count => m_childs.Count;
      /// <summary>
      /// The grid's writes are discarded, so the expanded state is read from the base item only.
      /// </summary>
      bool ITreeItem<ITreeGridItem>.Expanded { get => base.Expanded; set { } }
      ITreeGridItem ITreeItem<ITreeGridItem>.Parent { get => Parent as ITreeGridItem; set { } }
      /// <summary>
      /// The child is cast with 'as', so a child that does not implement ITreeGridItem comes back
      /// as null.
      /// </summary>
      ITreeGridItem IDataStore<ITreeGridItem>.this[int index] => m_childs[index] as ITreeGridItem;
    }

    #endregion

    /// <summary>
    /// Owned by this object and disposed in Dispose(bool).
    /// </summary>
    protected readonly TreeCollection m_tree = new TreeCollection();
    public TreeGridItemCollection Tree => m_tree;
    
    public string SearchPlaceholder { get; protected set; } = Localization.LocalizeString("Search", 1318);

    public string CopyValueTitle { get; protected set; } = Localization.LocalizeString("Copy Value", 163);

    public EnvironsVM(string title)
    {
      // The command holds a reference to this model and sets its SearchTerm when run.
      m_clearSearchCmd = new EnvironsClearSearchCommand(this);
      Title = title;
    }

    protected override EnvironsItem CreateItem(ILanguage language) =>
    new TreeEnvironsItem(language);

    protected override EnvironsItem CreateItem(ILanguage language, IEnviron environ) =>
    new TreeEnvironsItem(language, environ);

    protected override EnvironsItem CreateItem(ILanguage language, IEnviron environ, IPackage package) =>
    new TreeEnvironsItem(language, environ, package);

    protected override void OnPackageEnvironsItemsChanged()
    {
      base.OnPackageEnvironsItemsChanged();
      // This runs after the base update so the tree shows the new m_items; Cast throws if any item
      // does not implement ITreeGridItem.
      m_tree.Reload(m_items.Cast<ITreeGridItem>());
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        m_tree.Dispose();
      }
      base.Dispose(disposing);
    }

    #region subcommands

    [Rhino.Runtime.Code.Editor.Commands.CommandIdentity("editor.environsClearSearch", exposure: Rhino.Runtime.Code.Editor.Commands.CommandExposure.Public)]
    public class EnvironsClearSearchCommand : AspectCommand<EnvironsVM>
    {
      public EnvironsClearSearchCommand(EnvironsVM model)
        : base(model)
      {
        Title = Localization.LocalizeString("Show All Packages", 160);
        Description = Localization.LocalizeString("Clear filter and show all packages", 161);
        CanExecute = true;
      }

      public override Task Execute(CancellationToken token)
      {
        try
        {
          // Setting an empty search term removes the filter. An exception is logged rather than
          // rethrown, and the returned task is already complete on both paths.
          m_model.SearchTerm = string.Empty;
          return Task.CompletedTask;
        }
        catch (System.Exception e)
        {
          RhinoCode.Logger.Error($"Error clearing environs search filter | {e}");
        }
        return Task.CompletedTask;
      }
    }

    #endregion

  }
}
