/*
 * Shows a resizable dialog that lists bitmap IDs used by one toolbar file. The IDs come from its
 * toolbars, from the left and right macros of their items, and from the macros of its menus. An ID
 * is listed when ImageResources' non-public ImageIdMap, read by reflection, lacks it or maps it to
 * a blank first string. Selecting an ID shows its image and the toolbar, menu and macro text last
 * seen with it. Images load only when first shown, and disposing the panel releases them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.UI;
using Rhino.UI.Forms;
using WF = System.Windows.Forms;

namespace Toolbars.Commands
{
  [CommandStyle(Style.Hidden)]
  public class TestFindMissingSvgs : Rhino.Commands.Command
  {
    public override string EnglishName => nameof(TestFindMissingSvgs);

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // Index 0 is the fallback when no file has the alias default; the alias match ignores case.
      var commandRuiFile = RuiEnvironment.FileCollection.File(0); // default everything rui file
      foreach (var ruiFile in RuiEnvironment.FileCollection)
      {
        if (ruiFile.FileAlias.Equals("default", StringComparison.OrdinalIgnoreCase))
        {
          commandRuiFile = ruiFile;
          break;
        }
      }
      var dlg = new CommandDialog
      {
        ShowHelpButton = false,
      };
      dlg.Resizable = true;
      dlg.Content = new CommandPanel(commandRuiFile);
      using (dlg)
      {
        // The dialog is disposed after the modal call ends, and its result becomes the command's
        // result.
        return dlg.ShowModal(RhinoEtoApp.MainWindow);
      }
    }

    class CommandPanel : Panel
    {
      /// <summary>
      /// Filled on the first successful read; if reflection finds nothing, it stays null and the
      /// read is tried again next time.
      /// </summary>
      private Dictionary<Guid, Tuple<string, string>> _imageIdMap;

      public CommandPanel(RuiFile file)
      {
        Bitmaps = new SortedDictionary<Guid, BitmapRef>();
        File = file;

        var list = new ListBox();
        PopulateListBox(list);
        var info = new InfoPanel();

        // Each list entry's text is a GUID string. With no selection, or an entry that does not
        // parse, null is passed, which clears the info panel.
        list.SelectedValueChanged += (s, e) =>
        {
          BitmapRef bitmapRef = null;
          Guid id;
          if (Guid.TryParse(list.SelectedIndex >= 0 ? list.Items[list.SelectedIndex].Text : null, out id))
          {
            Bitmaps.TryGetValue(id, out bitmapRef);
          }
          info.Initialize(bitmapRef);
        };

        var table = new TableLayout();
        // The list cell scales to take up spare width.
        table.Rows.Add(new TableRow(new TableCell(list, true), info));
        base.Content = table;

        // Selecting the first entry raises the change event, so the info panel starts out filled.
        if (list.Items.Count > 0)
          list.SelectedIndex = 0;
      }

      /// <summary>
      /// Releases the images that the BitmapRef entries have loaded.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
        base.Dispose(disposing);

        foreach (var kvp in Bitmaps)
        {
          kvp.Value.Dispose();
        }
        Bitmaps.Clear();
      }

      RuiFile File { get; }

      /// <summary>
      /// Sorted by Guid, so the list comes out in Guid order.
      /// </summary>
      SortedDictionary<Guid, BitmapRef> Bitmaps { get; }

      /// <summary>
      /// Gathers every bitmap ID first, then lists each ID that the image map lacks or maps to a
      /// blank first string.
      /// </summary>
      void PopulateListBox(ListBox listBox)
      {
        foreach (var toolBar in File.ToolBars)
        {
          if (toolBar.BitmapId != Guid.Empty)
          {
            BitmapRef bitmapRef;
            if (Bitmaps.TryGetValue(toolBar.BitmapId, out bitmapRef))
            {
              bitmapRef.ToolBarText = toolBar.Text?.Text;
            }
            else
            {
              // A toolbar's own bitmap records the toolbar text. A later toolbar that uses the
              // same ID overwrites it.
              Bitmaps[toolBar.BitmapId] = new BitmapRef(File, toolBar.BitmapId)
              {
                ToolBarText = toolBar.Text?.Text,
              };
            }
          }

          foreach (var toolBarItem in toolBar)
          {
            ProcessMacro(toolBarItem.LeftMacro, toolBar.Text?.Text, null);
            ProcessMacro(toolBarItem.RightMacro, toolBar.Text?.Text, null);
          }
        }

        // Menus that extend Rhino's are processed before the file's own menus, so the file's own
        // menus win wherever texts overwrite.
        ProcessMenuCollection(File.ExtendRhinoMenus);
        ProcessMenuCollection(File.Menus);

        var imageIdMap = ImageIdMap;

        foreach (var kvp in Bitmaps)
        {
          Tuple<string, string> tuple;
          if (!imageIdMap.TryGetValue(kvp.Key, out tuple) || string.IsNullOrWhiteSpace(tuple.Item1))
          {
            listBox.Items.Add(kvp.Key.ToString());
          }
        }
      }

      private void ProcessMenuCollection(MenuCollection collection)
      {
        foreach (var menu in collection)
        {
          ProcessMenu(menu);
        }
      }

      Dictionary<Guid, Tuple<string, string>> ImageIdMap
      {
        get
        {
          if (_imageIdMap == null)
          {
            // Reads a non-public static property by reflection. The result is null if the property
            // is missing or is not of this dictionary type.
            var propertyInfo = typeof(ImageResources).GetProperty("ImageIdMap", System.Reflection.BindingFlags.Static|System.Reflection.BindingFlags.NonPublic);
            _imageIdMap = propertyInfo?.GetGetMethod(true)?.Invoke(null, new object[0]) as Dictionary<Guid, Tuple<string, string>>;
          }
          return _imageIdMap;
        }
      }

      private void ProcessMenu(Menu menu)
      {
        if (menu == null)
          return;
        foreach (MenuItem menuItem in menu)
        {
          // The text passed is the containing menu's text, not the item's own.
          ProcessMacro(menuItem.Macro, null, menu.Text?.Text);
          ProcessMenu(menuItem.SubMenu);
        }
      }

      /// <summary>
      /// Every macro that uses the bitmap overwrites MacroText, even with null, so the last one
      /// processed wins. Toolbar and menu text change only for non-blank values.
      /// </summary>
      void ProcessMacro(Macro macro, string toolBarText, string menuText)
      {
        if (macro == null)
          return;
        if (macro.BitmapId == Guid.Empty)
          return;

        BitmapRef bitmapRef;
        if (!Bitmaps.TryGetValue(macro.BitmapId, out bitmapRef))
        {
          Bitmaps[macro.BitmapId] = bitmapRef = new BitmapRef(File, macro.BitmapId);
        }

        bitmapRef.MacroText = macro.Text?.Text;
        if (!string.IsNullOrWhiteSpace(toolBarText))
        {
          bitmapRef.ToolBarText = toolBarText;
        }
        if (!string.IsNullOrWhiteSpace(menuText))
        {
          bitmapRef.MenuText = menuText;
        }
      }

    }

    class InfoPanel : Panel
    {
      /// <summary>
      /// Lays out an image row beside an empty label, then three read-only text rows for the
      /// toolbar, menu and macro text.
      /// </summary>
      public InfoPanel()
      {
        var panel = new TableLayout();
        panel.Padding = 10;
        panel.Spacing = new Eto.Drawing.Size(6, 6);

        panel.Rows.Add(new TableRow(
          ImageCell = new ImageView(),
          new Label()));

        panel.Rows.Add(new TableRow(
          "ToolBar: ",
          ToolBarTextBox = NewTextBox()));


        panel.Rows.Add(new TableRow(
          "Menu: ",
          MenuTextBox = NewTextBox()));


        panel.Rows.Add(new TableRow(
          "Macro: ",
          MacroTextBox = NewTextBox()));

        panel.Rows.Add(null);
        base.Content = panel;
      }

      /// <summary>
      /// A null reference clears every field. Reading Image may load the bitmap at this point.
      /// </summary>
      public void Initialize(BitmapRef bitmapRef)
      {
        ImageCell.Image = bitmapRef?.Image;
        ToolBarTextBox.Text = bitmapRef?.ToolBarText;
        MenuTextBox.Text = bitmapRef?.MenuText;
        MacroTextBox.Text = bitmapRef?.MacroText;
      }

      ImageView ImageCell { get; }

      TextBox ToolBarTextBox { get; }
      TextBox MenuTextBox { get; }
      TextBox MacroTextBox { get; }

      private TextBox NewTextBox()
      {
        return new TextBox
        {
          ReadOnly = true,
          Width = 140,
        };
      }
    }

    /// <summary>
    /// Holds one bitmap ID with the texts last seen using it, and loads its image on demand.
    /// </summary>
    class BitmapRef : IDisposable
    {
      Eto.Drawing.Image _image;
      RuiFile _file;
      Guid _bitmapId;

      public BitmapRef(RuiFile file, Guid bitmapId)
      {
        _file = file;
        _bitmapId = bitmapId;
      }

      /// <summary>
      /// Disposing drops the image; a later read of Image loads it again.
      /// </summary>
      public void Dispose()
      {
        _image?.Dispose();
        _image = null;
      }

      /// <summary>
      /// Loaded at 32 by 32 from the file on first read. A null result is not kept, so the next
      /// read tries again.
      /// </summary>
      public Eto.Drawing.Image Image => _image ?? (_image = _file.GetBitmap(_bitmapId, new System.Drawing.Size(32,32))?.ToEto());

      public string ToolBarText { get; set; }
      public string MenuText { get; set; }
      public string MacroText { get; set; }
    }
  }
}
