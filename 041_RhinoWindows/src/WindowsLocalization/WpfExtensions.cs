/*
 * Walks a WPF element tree and replaces literal strings with localized text: window titles,
 * headers, string content, tooltips, Text properties and grid column headers. Each lookup key is
 * built from a parent string and the element's Uid. LocalizeUiElement dispatches on the kind of
 * element and recurses, while LocalizeContentControl and LocalizeViewBase handle content controls
 * and grid views and call back into it. Properties that carry a binding are left alone. Strings on
 * elements without a Uid are never looked up.
 */
namespace RhinoWindows.WindowsLocalization;

using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Rhino.UI;


public static class WpfExtensions
{
  public static void LocalizeContentControl(this System.Windows.Controls.ContentControl control, string parent)
  {
    // The control serves both as the root element and as the object whose assembly supplies the
    // resources.
    LocalizeContentControl(control, parent, control);
  }

  public static void Localize(this UIElement element, string parent)
  {
    LocalizeUiElement(element, parent, element);
  }

  /// <summary>
  /// This overload lets the caller choose a different object for picking the resource assembly,
  /// while the walk still starts at element.
  /// </summary>
  public static void Localize(this UIElement element, string parent, object assemblyFromObject)
  {
    LocalizeUiElement(assemblyFromObject, parent, element);
  }

  private static void LocalizeContentControl(object assemblyFromObject, string parent, ContentControl control)
  {
    if (control is null)
    {
      return;
    }

    // The incoming parent is kept because SetParentString may replace it with this control's type
    // name.
    var originalParent = parent;
    SetParentString(control, ref parent);

    if (control is Window window)
    {
      var win = window;
      if (ShouldLocalize(win, Window.TitleProperty))
      {
        var title = win.Title;
        win.Title = LocalizeElementString(assemblyFromObject, parent, nameof(win.Title), win.Uid, title);
      }
    }
    else if (control is UserControl)
    {
      // Below a UserControl, strings are looked up in the UserControl's own assembly.
      assemblyFromObject = control;
    }
    else if (control is HeaderedContentControl headeredContentControl)
    {
      if (!LocalizeFrameworkElementString(assemblyFromObject, headeredContentControl, parent, nameof(headeredContentControl.Header), nameof(HeaderedContentControl.HeaderProperty)))
      {
        LocalizeUiElement(assemblyFromObject, parent, headeredContentControl);
      }
    }

    if (control.Content is null)
    {
      return;
    }

    if (control.Content is string)
    {
      // String content is localized only when the Content property has no binding.
      if (ShouldLocalize(control, ContentControl.ContentProperty))
      {
        var str = control.Content as string;
        control.Content = LocalizeElementString(assemblyFromObject, parent, nameof(control.Content), control.Uid, str);
      }
    }
    else if (control is HeaderedContentControl && !string.IsNullOrEmpty(originalParent))
    {
      LocalizeUiElement(assemblyFromObject, originalParent, control.Content as UIElement);
    }
    else
    {
      LocalizeUiElement(assemblyFromObject, parent, control.Content as UIElement);
    }
  }

  private static void LocalizeUiElement(object assemblyFromObject, string parent, UIElement element)
  {
    if (element is null)
    {
      return;
    }

    // The element's own strings use elementParent as their key. Its children still receive the
    // incoming parent, so nesting does not lengthen keys unless a UserControl resets them.
    var elementParent = parent;
    SetParentString(element, ref elementParent);

    if (element is System.Windows.FrameworkElement frameworkElement)
    {
      if (frameworkElement.ToolTip is not null)
      {
        // Falling back to walking the tooltip as an element happens only when reflection finds no
        // string-compatible property or dependency property, or the tooltip value is not a string.
        if (!LocalizeFrameworkElementString(assemblyFromObject, frameworkElement, elementParent, nameof(frameworkElement.ToolTip), nameof(FrameworkElement.ToolTipProperty)))
        {
          LocalizeUiElement(assemblyFromObject, parent, frameworkElement.ToolTip as UIElement);
        }
      }

      if (frameworkElement.ContextMenu is not null)
      {
        LocalizeUiElement(assemblyFromObject, parent, frameworkElement.ContextMenu);
      }
    }

    // The branches are exclusive and checked in order: panels, decorators, content controls, items
    // controls. Only other framework elements get their Text localized.
    if (element is Panel panel)
    {
      foreach (var child in panel.Children)
      {
        LocalizeUiElement(assemblyFromObject, parent, child as UIElement);
      }
    }
    else if (element is Decorator decorator)
    {
      LocalizeUiElement(assemblyFromObject, parent, decorator.Child);
    }
    else if (element is ContentControl contentControl)
    {
      LocalizeContentControl(assemblyFromObject, parent, contentControl);
    }
    else if (element is ItemsControl itemsControl)
    {
      if (itemsControl is HeaderedItemsControl headeredItemsControl)
      {
        if (!LocalizeFrameworkElementString(assemblyFromObject, headeredItemsControl, elementParent, nameof(headeredItemsControl.Header), nameof(HeaderedItemsControl.HeaderProperty)))
        {
          LocalizeUiElement(assemblyFromObject, parent, headeredItemsControl.Header as UIElement);
        }
      }

      if (itemsControl is ListView listView)
      {
        LocalizeViewBase(assemblyFromObject, parent, listView.View);
      }

      // Data items that are not UIElements are skipped, because the cast yields null and the
      // recursive call returns at once.
      foreach (var item in itemsControl.Items)
      {
        LocalizeUiElement(assemblyFromObject, parent, item as UIElement);
      }
    }
    else if (element is System.Windows.FrameworkElement element1)
    {
      // Text is found by reflection, so elements without a public Text property that accepts a
      // string are left unchanged.
      LocalizeFrameworkElementString(assemblyFromObject, element1, elementParent, nameof(System.Windows.Controls.TextBlock.Text), nameof(System.Windows.Controls.TextBlock.TextProperty));
    }
  }

  /// <summary>
  /// Returns true whenever a string-compatible property and its static dependency property field
  /// exist and its value is null or a string, even if a binding means nothing was changed. Callers treat false as the cue to recurse
  /// into the value as an element.
  /// </summary>
  private static bool LocalizeFrameworkElementString(object assemblyFromObject, System.Windows.FrameworkElement element, string key, string propertyName, string dependencyProperty)
  {
    if (element is null)
    {
      return false;
    }

    var elementType = element.GetType();

    var propertyInfo = elementType.GetProperty(propertyName);
    // IsAssignableFrom accepts string and object-typed properties, which lets Header and ToolTip
    // values be localized when they hold a string.
    if (null == propertyInfo || propertyInfo.PropertyType.IsAssignableFrom(typeof(string)) == false)
    {
      return false;
    }

    // FlattenHierarchy finds static fields declared on base classes, such as ToolTipProperty on
    // FrameworkElement when the element is a Button.
    var fieldInfo = elementType.GetField(dependencyProperty,
        BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy | BindingFlags.GetField);
    if (null == fieldInfo)
    {
      return false;
    }

    var dp = fieldInfo.GetValue(null) as DependencyProperty;
    if (dp is null)
    {
      return false;
    }

    var value = propertyInfo.GetValue(element, null);
    if (value is not null && value is not string)
    {
      return false;
    }

    if (ShouldLocalize(element, dp))
    {
      var text = value as string;
      propertyInfo.SetValue(element, LocalizeElementString(assemblyFromObject, key, propertyName, element.Uid, text), null);
    }
    return true;
  }

  private static void LocalizeViewBase(object assemblyFromObject, string parent, ViewBase view)
  {
    if (view is null)
    {
      return;
    }

    if (view is GridView)
    {
      foreach (GridViewColumn column in (view as GridView).Columns)
      {
        if (column is not null)
        {
          // Each column gets its own copy of the key, so a column that resets it does not change
          // the key passed to the other columns.
          var copy = parent;
          SetParentString(column, ref copy);
          var header = column.Header;
          if (header is string)
          {
            // The header text itself serves as the uid, so a column headed Name under parent A::B
            // is looked up as A::B::Name.
            column.Header = (LocalizeElementString(assemblyFromObject, copy, nameof(column.Header), header as string, header as string));
          }
          else
          {
            LocalizeUiElement(assemblyFromObject, parent, header as UIElement);
          }
        }
      }
    }
  }

  private static string LocalizeElementString(object assemblyFromObject, string parent, string property, string uid, string str)
  {
    // Blank strings are returned unchanged, and so is any string whose element has no Uid.
    if (string.IsNullOrWhiteSpace(str))
    {
      return str;
    }

    if (string.IsNullOrWhiteSpace(uid))
    {
      return str;
    }

    // The uid is known to be non-blank here, so the key is always parent::uid; for example,
    // My::Dialog with uid okButton gives My::Dialog::okButton.
    var key = parent + (string.IsNullOrWhiteSpace(uid) ? string.Empty : "::" + uid);
    return Rhino.UI.Localization.LocalizeDialogItem(assemblyFromObject, key, str);
  }

  public static string ParentKeyString(this object obj)
  {
    // The walk starts from an empty key, so the result is always the object's full type name with
    // each dot replaced by ::.
    var key = string.Empty;
    SetParentString(obj, ref key);
    return key;
  }

  private static void SetParentString(object obj, ref string parent)
  {
    var type = obj.GetType();
    // The key is replaced only for a UserControl or when it is still empty. A UserControl of type
    // App.Views.Panel gives App::Views::Panel.
    if (obj is UserControl || string.IsNullOrEmpty(parent))
    {
      parent = type.FullName.Replace(".", "::");
    }
  }

  private static bool ShouldLocalize(System.Windows.FrameworkElement element, DependencyProperty property)
  {
    if (element is null)
    {
      return false;
    }

    // A property with a binding expression gets its value from data, so its text is not replaced.
    var bindingExpr = element.GetBindingExpression(property);
    return null == bindingExpr;
  }
}
