using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Eto.Drawing;

using Grasshopper.Kernel.Parameters;

using RhinoCodeEditor.UI;

using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;

using RhinoCodePlatform.GH;
using RhinoCodePlatform.PriviZa.Languages.GH1.Converters;


namespace RhinoCodePluginGH.Controls;

#if WINFORMS // context menus are Windows Forms menus: only in the build on the older SDK's Windows Forms build
/// <summary>
/// Menu entry for one converter; the search filter disables it and hides its icon.
/// </summary>
internal sealed class ConverterMenuItem : System.Windows.Forms.ToolStripMenuItem
{
  public IParamValueConverter Converter { get; private set; }

  public ConverterMenuItem( IParamValueConverter converter, System.Drawing.Bitmap icon, bool checkd, EventHandler onClick ) : base(converter.Id.Name, icon, onClick)
  {
    Converter = converter;
    ToolTipText = converter.Description;
    DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.ImageAndText;
    Checked = checkd;
    Enabled = true;
  }

  public bool Filter( string searchTerm )
  {
    // The menu text is lowered but the term is not, so callers must pass a lower-case term; an
    // empty term matches every item.
    Enabled = Text.ToLower().Contains(searchTerm);
    DisplayStyle = Enabled ? System.Windows.Forms.ToolStripItemDisplayStyle.ImageAndText : System.Windows.Forms.ToolStripItemDisplayStyle.Text;
    return Enabled;
  }
}

#endif
/// <summary>
/// Type Hints submenu: a search box, then converters grouped by category, with some categories
/// placed flat in this menu.
/// </summary>
internal sealed class ConverterSelectorMenuItem
#if WINFORMS
  : System.Windows.Forms.ToolStripMenuItem
#endif
{
#if WINFORMS
  const string TYPE_HINTS_MENU_NAME = "Type Hints";

  /// <summary>
  /// Used when no converters apply; with a null current converter no entry is checked.
  /// </summary>
  public static ConverterSelectorMenuItem CreateEmpty()
  {
    return new ConverterSelectorMenuItem(null, Enumerable.Empty<IParamValueConverter>())
    {
      Enabled = false
    };
  }

#endif
  /// <summary>
  /// Tries the light image as a bitmap, a non-empty code bitmap, then a non-empty SVG rendered at
  /// 16x16; false leaves image null.
  /// </summary>
  public static bool TryGetConverterIcon( IParamValueConverter converter, out System.Drawing.Bitmap image )
  {
    image = null;
    if (converter.Image?.Light is ImageInstance<System.Drawing.Bitmap> bitmap)
      image = bitmap.Instance;
    else if (converter.Image?.Light is Rhino.Runtime.Code.Display.Bitmap rcBitmap && rcBitmap != Rhino.Runtime.Code.Display.Bitmap.Empty)
      image = rcBitmap.ToSDBitmap();
    else if (converter.Image?.Light is Svg svg && svg != Svg.Empty)
      image = svg.ToEtoBitmap(new Eto.Drawing.Size(16, 16), Appearance.Light).ToSD();

    return image is not null;
  }
#if WINFORMS

  public event EventHandler ConverterSelected;

  public IParamValueConverter Converter { get; private set; }

  public ConverterSelectorMenuItem( IParamValueConverter currentConverter, IEnumerable<IParamValueConverter> converters ) : base(TYPE_HINTS_MENU_NAME)
  {
    Converter = currentConverter;
    var searchTextBox = new System.Windows.Forms.ToolStripTextBox
    {
      BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle
    };
    searchTextBox.TextBox.Width = 200;
    searchTextBox.TextChanged += OnSearchTermChanged;
    searchTextBox.MouseEnter += OnSearchBoxMouseEnter;
    searchTextBox.MouseLeave += OnSearchBoxMouseLeave;
    DropDown.Items.Add(searchTextBox);

    // These categories map to this menu itself, so their converters are added flat instead of
    // under a submenu.
    var menuMap = new Dictionary<string, System.Windows.Forms.ToolStripMenuItem>
    {
      ["System"] = this,
      ["Python"] = this,
      ["Grasshopper"] = this,
      ["Rhino.A"] = this,
      ["Rhino.B"] = this,
      ["Rhino.C"] = this,
      ["Rhino.D"] = this
    };

    // Cast and missing converters are shown as a disabled, checked header, because they are not
    // among the listed converters.
    if (Converter is CastConverter || Converter is MissingConverter)
    {
      var castItem = new System.Windows.Forms.ToolStripMenuItem(Converter.ToString()) { Enabled = false, Checked = true };
      DropDown.Items.Add(castItem);
      DropDown.Items.Add(new System.Windows.Forms.ToolStripSeparator());
    }

    int i = 0;
    var currentCategory = string.Empty;
    foreach (var conv in converters)
    {
      TryGetConverterIcon(conv, out var image);
      // Matches by Id rather than by reference, so an equal converter from another instance is
      // still checked.
      var isChecked = Converter is not null && conv.Id == Converter.Id;

      // A separator splits category groups, but never before the first item and never ahead of
      // Python entries.
      if (currentCategory != conv.Category && i > 0 && conv.Category != "Python")
        DropDown.Items.Add(new System.Windows.Forms.ToolStripSeparator());

      currentCategory = conv.Category;

      // Unmapped categories get one submenu, created on first sight and reused; its icon comes
      // from that first converter.
      if (!menuMap.TryGetValue(conv.Category, out var parent))
      {
        parent = new System.Windows.Forms.ToolStripMenuItem(conv.Category, image);
        menuMap[conv.Category] = parent;
        DropDown.Items.Add(parent);
      }

      parent.DropDown.Items.Add(new ConverterMenuItem(conv, image, isChecked, Menu_HintClicked));
      i++;
    }
  }

  void OnSearchTermChanged( object sender, EventArgs e )
  {
    var searchTerm = ((System.Windows.Forms.ToolStripTextBox)sender).Text.ToLower();
    // The term is lowered here because the item filter compares against lower-cased text.
    FilterConverters(DropDown.Items.OfType<System.Windows.Forms.ToolStripMenuItem>(), searchTerm);
  }

  void OnSearchBoxMouseEnter( object sender, EventArgs e )
  {
    ((System.Windows.Forms.ToolStripTextBox)sender).Focus();
  }

  void OnSearchBoxMouseLeave( object sender, EventArgs e )
  {
    // Moves focus back to the dropdown so keyboard navigation works once the pointer leaves the
    // search box.
    DropDown.Focus();
  }

  void Menu_HintClicked( object sender, EventArgs e )
  {
    if (sender is ConverterMenuItem conv)
    {
      // Clicking the already chosen converter raises no event.
      if (Converter == conv.Converter)
        return;

      Converter = conv.Converter;
    }

    ConverterSelected?.Invoke(this, e);
  }

  static void FilterConverters( IEnumerable<System.Windows.Forms.ToolStripMenuItem> items, string searchTerm )
  {
    foreach (var item in items)
    {
      // A parent stays enabled only while at least one of its children still matches.
      if (item.DropDown.Items.Count > 0)
      {
        var childArray = item.DropDown.Items.OfType<System.Windows.Forms.ToolStripMenuItem>().ToArray();
        FilterConverters(childArray, searchTerm);
        item.Enabled = childArray.Any(i => i.Enabled);
      }
      else if (item is ConverterMenuItem converterItem)
        converterItem.Filter(searchTerm);
    }
  }
#endif
}
#if WINFORMS

internal sealed class MenuLabel : System.Windows.Forms.ToolStripLabel
{
  public MenuLabel()
  {
    BackColor = System.Drawing.Color.Transparent;
    ForeColor = System.Drawing.Color.Gray;
  }
}

internal sealed class MenuLanguageItem : System.Windows.Forms.ToolStripMenuItem
{
  public Rhino.Runtime.Code.Languages.ILanguage Language { get; }

  public MenuLanguageItem( ILanguage lang, string text, System.Drawing.Image icon, EventHandler click, bool enabled = true, bool @checked = false ) : base(text, icon, click)
  {
    Language = lang;
    Enabled = enabled;
    Checked = @checked;
  }
}

internal sealed class MenuLanguageStorageItem : System.Windows.Forms.ToolStripMenuItem
{
  public Rhino.Runtime.Code.Languages.ILanguage Language { get; }

  public Rhino.Runtime.Code.Storage.IStorageSite StorageSite { get; }

  public MenuLanguageStorageItem( ILanguage lang, IStorageSite storageSite, string text, System.Drawing.Image icon, EventHandler click, bool enabled = true, bool @checked = false ) : base(text, icon, click)
  {
    Language = lang;
    StorageSite = storageSite;
    Enabled = enabled;
    Checked = @checked;
  }
}
#endif
