/*
 * Searches an Eto control tree depth-first for the control bound to a given view model. It
 * compares the Id of each control's DataNodeViewModel DataContext with the model's Id, and
 * descends through the children that GetChildrenOfWidget exposes for container types.
 */
using System;
using System.Collections.Generic;
using Eto.Forms;
using Rhino.Toolbars.IO.Structures;

namespace Rhino.Toolbars.Virtual
{
  internal static class UITraversal
  {
    public static bool GetAssociatedControl(DataNodeViewModel model, Control root, out Control found)
    {
      found = default;

      if (model == null || root == null) return false;

      // A control whose DataContext is not a DataNodeViewModel ends the search along that branch,
      // so matches below it are never reached.
      if (!(root.DataContext is DataNodeViewModel nodeModel)) return false;
      if (nodeModel.Id == model.Id)
      {
        found = root;
        return true;
      }

      foreach (var child in GetChildrenOfWidget(root))
      {
        if (GetAssociatedControl(model, child, out var childFound))
        {
          found = childFound;
          return true;
        }
      }

      return found != null;
    }

    public static IEnumerable<Control> GetChildrenOfWidget(BindableWidget widget)
    {
      // Widgets of any type not listed give no children, which makes them leaves of the search.
      return widget switch
      {
        Layout layout => layout.Children,
        DynamicLayout layout => layout.Children,
        StackLayout layout => layout.Children,
        Splitter layout => layout.Children,
        TabControl layout => layout.Children,
        GroupBox layout => layout.Children,
        Expander layout => layout.Children,
        Navigation layout => layout.Children,
        Container layout => layout.Children,
        _ => Array.Empty<Control>(),
      };
    }
  }
}
