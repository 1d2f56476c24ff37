using System.Collections.Generic;
using System.Collections.Specialized;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Aspects;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Models;
using RhinoCodeEditor.UI;
using static RhinoCodeEditor.Tests.EditorWindow;

namespace RhinoCodeEditor.Tests;

public class WorkspaceTests
{
  sealed class Separator : SeparatorMenu
  {
    public Separator() : base("separator") { }
  }

  // A square editor window at the working area's origin is a real window to store, not the empty one.
  [Fact]
  public void EditorWindow_SquareAtOrigin_IsNotEmpty()
  {
    Assert.True(new WorkspaceEditorWindow(Point.Empty, new Size(600, 600)) != WorkspaceEditorWindow.Empty);
  }

  // A context menu (EditorMenu) given a new plain list of menus shows the new menus only.
  [Fact]
  public void EditorMenu_NewPlainDataStore_ReplacesTheItems()
  {
    var count = OnUI(() =>
    {
      var menu = new EditorMenu { DataStore = new List<IMenu> { new Separator(), new Separator() } };
      menu.DataStore = new List<IMenu> { new Separator() };
      return menu.Items.Count;
    });

    Assert.Equal(1, count);
  }

  // Reloading a tree's nodes tells a bound grid that the old rows are gone.
  [Fact]
  public void TreeCollection_Reload_NotifiesTheRemoval()
  {
    var tree = new TreeCollection { new TreeGridItem(), new TreeGridItem() };
    var actions = new List<NotifyCollectionChangedAction>();
    tree.CollectionChanged += (_, e) => actions.Add(e.Action);

    tree.Reload(new[] { new TreeGridItem() });

    Assert.Contains(NotifyCollectionChangedAction.Reset, actions);
  }
}
