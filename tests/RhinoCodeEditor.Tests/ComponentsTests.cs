using System.Reflection;
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Components;
using static RhinoCodeEditor.Tests.EditorWindow;

namespace RhinoCodeEditor.Tests;

public class ComponentsTests
{
  // A browser panel (help, search, templates) moved from one editor window's model to another's shows the other model's tree.
  [Fact]
  public void BrowserPanels_MovedToAnotherEditor_ShowItsTree()
  {
    var a = Open();
    var b = Open();
    try
    {
      OnUI(() =>
      {
        AssertShowsTree(new EditorHelp(), a.Model.Help, b.Model.Help, b.Model.Help.Tree);
        AssertShowsTree(new MainSearch(), a.Model.Search, b.Model.Search, b.Model.Search.Tree);
        AssertShowsTree(new MainTemplates(), a.Model.Templates, b.Model.Templates, b.Model.Templates.Tree);
      });
    }
    finally
    {
      a.Close();
      b.Close();
    }
  }

  static void AssertShowsTree(Control panel, object first, object second, object secondTree)
  {
    panel.DataContext = first;
    panel.DataContext = second;
    var tree = (TreeGridView)panel.GetType().GetField("m_tree", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(panel)!;
    Assert.True(ReferenceEquals(secondTree, tree.DataStore), panel.GetType().Name);
  }

  // The menu bar moved from one editor window's model to another's holds the same menus once.
  [Fact]
  public void MenuBar_MovedToAnotherEditor_HoldsItsMenusOnce()
  {
    var a = Open();
    var b = Open();
    try
    {
      OnUI(() =>
      {
        var bar = new EditorMenuBar { DataContext = a.Model };
        var count = bar.Items.Count;
        bar.DataContext = b.Model;
        Assert.Equal(count, bar.Items.Count);
      });
    }
    finally
    {
      a.Close();
      b.Close();
    }
  }

  // Control with the minus key in the terminal zooms its text out.
  [Fact]
  public void Terminal_ControlMinus_ZoomsOut()
  {
    var a = Open();
    try
    {
      OnUI(() =>
      {
        var terminal = new EditorTerminal { DataContext = a.Model.Terminal };
        var zoom = a.Model.Terminal.Zoom;
        var callback = (Control.ICallback)((Eto.ICallbackSource)terminal).Callback;
        callback.OnKeyUp(terminal, new KeyEventArgs(Keys.Minus | UI.Extensions.Modifier, KeyEventType.KeyUp));
        Assert.True(a.Model.Terminal.Zoom < zoom, $"{a.Model.Terminal.Zoom} < {zoom}");
      });
    }
    finally
    {
      a.Close();
    }
  }
}
