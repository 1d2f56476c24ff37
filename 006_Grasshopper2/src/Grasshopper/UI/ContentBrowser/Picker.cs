/*
 * Lays out a category list, a filter list and a scrollable content grid side by side. Whenever
 * either list's selection changes, and once when the control is shown, it collects the names of
 * the selected categories and filters into sets and passes them to the grid to update which items
 * are visible. Static factories wrap a new picker in a form, a floating form or an OK/Cancel
 * dialog, and return the picker with it so its selection can be read afterwards.
 */
using Eto.Drawing;
using Eto.Forms;
using System;
using System.Collections.Generic;

namespace Grasshopper.UI.ContentBrowser
{
  public sealed class Picker : StackLayout
  {
    readonly CategoryList _categories;

    readonly FilterList _filters;

    public Picker(Options categories, Options filters, ContentSet items, bool multiSelect)
    {
      MinimumSize = new Size(300, 150);
      Spacing = 0;
      Padding = 0;
      Orientation = Orientation.Horizontal;
      VerticalContentAlignment = VerticalAlignment.Stretch;

      _categories = new CategoryList(categories);
      _filters = new FilterList(filters);

      ContentGrid = new ContentGrid(items, multiSelect);

      _categories.SelectionChanged += FilterChangedHandler;
      _filters.SelectionChanged += FilterChangedHandler;

      var gridContainer = new Scrollable
      {
        Content = ContentGrid,
        ExpandContentWidth = true,
      };

      Items.Add(new StackLayoutItem(_categories));
      Items.Add(new StackLayoutItem(_filters));
      // Only the grid container is marked to expand, so the two lists keep their own widths and
      // the grid takes the remaining horizontal space.
      Items.Add(new StackLayoutItem(gridContainer, true));

      // Runs the filter pass once on show, so the grid gets the initial selections before any list
      // has raised SelectionChanged.
      Shown += (_, __) => FilterChangedHandler(this, EventArgs.Empty);
    }

    public ContentSet ContentItems => ContentGrid.Items;
    public ContentGrid ContentGrid { get; }
    public Content[] SelectedItems => ContentGrid.SelectedItems;

    /// <summary>
    /// Both name sets are rebuilt from scratch on each call, so the grid receives the complete
    /// current selection rather than only the change; the sender is ignored.
    /// </summary>
    private void FilterChangedHandler(object sender, EventArgs e)
    {
      var selectedCategoryNames = new HashSet<string>();
      foreach (var selectedCategory in _categories.SelectedCategories)
        selectedCategoryNames.Add(selectedCategory.Nomen.Name);

      var selectedFilterNames = new HashSet<string>();
      foreach (var selectedFilter in _filters.SelectedFilters)
        selectedFilterNames.Add(selectedFilter.Nomen.Name);

      ContentGrid.UpdateVisibleItems(selectedCategoryNames, selectedFilterNames);
    }

    internal bool CategorySelected(string name) => _categories.IsSelected(name);
    /// <summary>
    /// Returns false for a name that matches no filter option.
    /// </summary>
    internal bool FilterSelected(string name) => _filters.IsSelected(name);

    /// <summary>
    /// The returned form is not shown here; the caller shows it and can read the selection through
    /// the returned picker.
    /// </summary>
    public static ValueTuple<Form, Picker> AsForm(Options categories, Options filters, ContentSet items, bool multiSelect)
    {
      var picker = new Picker(categories, filters, items, multiSelect);
      var form = new Form
      {
        Resizable = true,
        Content = picker,
      };

      return (form, picker);
    }

    public static ValueTuple<FloatingForm, Picker> AsFloatingForm(Options categories, Options filters, ContentSet items, bool multiSelect)
    {
      var picker = new Picker(categories, filters, items, multiSelect);
      var form = new FloatingForm()
      {
        Resizable = true,
        Content = picker,
      };

      return (form, picker);
    }

    public static ValueTuple<Dialog<DialogResult>, Picker> AsDialog(Options categories, Options filters, ContentSet items, bool multiSelect)
    {
      var picker = new Picker(categories, filters, items, multiSelect);
      var commit = new Button {Text = "OK"};
      var abort = new Button {Text = "Cancel"};
      // DefaultButton and AbortButton let Enter act as OK and Escape act as Cancel.
      var dialog = new Dialog<DialogResult>
      {
        Padding = 0,
        AutoSize = true,
        Resizable = true,
        Maximizable = false,
        Minimizable = false,
        ShowInTaskbar = false,
        Content = picker,
        DefaultButton = commit,
        AbortButton = abort,
      };

      dialog.PositiveButtons.Add(commit);
      dialog.NegativeButtons.Add(abort);

      commit.Click += (_, __) => dialog.Close(DialogResult.Ok);
      abort.Click += (_, __) => dialog.Close(DialogResult.Cancel);
      // A double-click on the picker commits with Ok, just like pressing OK.
      picker.MouseDoubleClick += (_, __) => dialog.Close(DialogResult.Ok);

      return (dialog, picker);
    }
  }
}
