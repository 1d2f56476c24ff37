/*
 * Edits a single toolbar button: its display style, its linked toolbar, its button text, the
 * tooltip and script for the left and right click, and its light and dark SVG icon. Edit clones
 * the item and backs up the file's bitmaps, then loads the clone into the dialog. On OK it writes
 * the clone back through the parent's ModifyItem; on any other result it restores the bitmap
 * backup. The OK handler commits the left macro first, then the right macro and the settings, and
 * m_okay_to_close carries success or failure to OnClosing. The icon state (Svg, SvgDark, SvgName,
 * DarkMode, SvgModified) is seeded lazily from BitmapPreview, changed by the import and dark-mode
 * menu handlers, and redrawn through CreateTempBitmaps and SetupButtonImage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RhinoWindows.Forms;
using Rhino;
using Rhino.UI;
using Rhino.UI.Controls;
using Rhino.Runtime;
using Rhino.PlugIns;
using RMA.WinForms;

namespace Toolbars
{
  /// <summary>
  /// Modal form that works only on a cloned ToolBarItem and cloned macros, and commits them to the
  /// item's RuiFile when OK is clicked.
  /// </summary>
  internal sealed class ButtonEditor : Form
  {
    /// <summary>
    /// Starts at 4 and is replaced in InitializeEditor by the measured vertical gap between the two
    /// preview buttons, e.g. a light button bottom at 100 and a dark button top at 104 gives 4.
    /// </summary>
    int _buttonGap = 4;

    /// <summary>
    /// Attached to this form together with the plug-in in the constructor.
    /// </summary>
    private readonly InitializeFormOrUserControlComponent m_initialize_form_or_user_control_component = new InitializeFormOrUserControlComponent();

    /// <summary>
    /// The clone handed in by Edit. ToolBarItem, File and Bitmaps all read through this field, so
    /// it must be set before any of them is used.
    /// </summary>
    ToolBarItem m_tool_bar_item;
    /// <summary>
    /// Working copies of the item's macros, cloned in InitializeEditor and disposed in Dispose. The
    /// commit methods fill them in and use them as templates.
    /// </summary>
    Macro m_left_macro;
    Macro m_right_macro;
    /// <summary>
    /// Cleared at the start of the left-macro commit and set again only on success. OnClosing
    /// cancels the close while it is false, then resets it.
    /// </summary>
    bool m_okay_to_close = true;
    /// <summary>
    /// The button that last got a right mouse-down, so that a right mouse-up on the same button can
    /// act as a click.
    /// </summary>
    System.Windows.Forms.Button m_right_mouse_down_on_button = null;

    /// <summary>
    /// Set from the BitmapPreview when it is first created.
    /// </summary>
    public Guid ResourceId { get; private set; } = Guid.Empty;

    /// <summary>
    /// Returns the dialog's result. If anything throws, the exception is reported and Abort is
    /// returned, and neither the live item nor the bitmap backup is touched after that point.
    /// </summary>
    public static DialogResult Edit(IWin32Window owner, ToolBarItem item)
    {
      try
      {
        // The dialog edits only this clone, so Cancel leaves the live item unchanged.
        var orig_item = item.Clone();

        var dlg = new ButtonEditor();

        // The backup is taken before InitializeEditor because initialization can add blank bitmaps
        // to the collection, and a restore on cancel removes them again.
        item.File.Bitmaps.MakeBackup();

        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
        dlg.InitializeEditor(orig_item);
        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        // A null owner falls back to the main application window.
        DialogResult rc = dlg.ShowDialog(owner ?? RhinoWindows.RhinoWinApp.MainWindow);
        
        
        if (rc == DialogResult.OK)
        {
          item.File.Bitmaps.DeleteBackup();
          // Replaces the live item in its parent, found by ID, with the edited clone.
          item.ParentItem.ModifyItem(item.ID, orig_item);
        }
        else
        {
          // Covers Cancel and every result other than OK, and undoes the bitmap changes made
          // during the session.
          item.File.Bitmaps.RestoreBackup();
        }
        dlg.Dispose();
        return rc;
      }
      catch (Exception ex)
      {
        HostUtils.ExceptionReport(ex);
      }
      return DialogResult.Abort;
    }

    /// <summary>
    /// After the designer setup, the mouse pictures are swapped for themed bitmaps when those
    /// exist. Otherwise the designer's resource images stay.
    /// </summary>
    private ButtonEditor()
    {
      InitializeComponent();

      // InitializeComponent already creates the container, so this only guards against a null one.
      if (null == components)
      {
        components = new System.ComponentModel.Container();
      }

      var image = RhUiBitmaps.GetBitmapEditorBitmap(RhUiBitmaps.BitmapEditor.LeftMouse);
      if (null != image)
      {
        pictureBox1.Image = image;
      }

      image = RhUiBitmaps.GetBitmapEditorBitmap(RhUiBitmaps.BitmapEditor.RightMouse);
      if (null != image)
      {
        pictureBox2.Image = image;
      }

      m_initialize_form_or_user_control_component.AttachToForm(this, Rhino.Toolbars.ToolBarsPlugin.ThePlugIn);
    }

    /// <summary>
    /// BitmapPreview reads this once, when it is created, so it reflects the left macro clone as it
    /// was at that moment.
    /// </summary>
    public Guid BitmapId => m_left_macro?.BitmapId ?? Guid.Empty;

    /// <summary>
    /// True only when the id is non-empty, an SVG edit happened, a name exists, and either the dark
    /// mode differs from the preview's original mode or some SVG text is present. For example,
    /// after importing "a.svg" as the light image, any non-empty id returns true. With no preview
    /// yet, the ?? makes the mode comparison false.
    /// </summary>
    public bool ShouldModifySVG(Guid bitmapId) =>
      (bitmapId != Guid.Empty) &&
      SvgModified &&
      (!string.IsNullOrWhiteSpace(SvgName)) &&
      ((DarkMode != (_bitmapPreview?.DarkMode ?? DarkMode)) ||
       (!string.IsNullOrWhiteSpace(Svg)) ||
       (!string.IsNullOrWhiteSpace(SvgDark)));


    /// <summary>
    /// Also disposes the preview and both macro clones, which this dialog owns. The field
    /// _bitmapPreview is used instead of the property so that disposal never creates a preview.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      _bitmapPreview?.Dispose();
      _bitmapPreview = null;
      if (m_left_macro != null)
        m_left_macro.Dispose();
      m_left_macro = null;
      if (m_right_macro != null)
        m_right_macro.Dispose();
      m_right_macro = null;
      base.Dispose(disposing);
    }

    /// <summary>
    /// The order matters. The item is stored first because the helper properties read it. Missing
    /// bitmaps are assigned before the macros are cloned, so the clones carry the new ids.
    /// CreateTempBitmaps runs after the clones exist, because the lazy BitmapPreview reads BitmapId
    /// from the left clone.
    /// </summary>
    private void InitializeEditor(ToolBarItem item)
    {
      _buttonGap = buttonDarkBitmap.Bounds.Top - buttonBitmap.Bounds.Bottom;
      if (null == item)
        throw new ArgumentNullException(nameof(item));
      // The item must have a parent and a file, because Edit later calls ParentItem.ModifyItem and
      // every commit goes through File.
      if (null == item.ParentItem || null == item.ParentItem.File)
        throw new ArgumentException(nameof(item));
      m_tool_bar_item = item;

      // Inheriting from the parent takes priority over the item's own style. If no branch matches,
      // no radio button is checked.
      if (item.DisplayStyleFromParent)
        radioButtonInheritAppearance.Checked = true;
      else if (ToolBarItem.DisplayStyle == RuiSettings.ItemDisplayStyle.Bitmap)
        radioButtonImaeOnly.Checked = true;
      else if (ToolBarItem.DisplayStyle == RuiSettings.ItemDisplayStyle.Text)
        radioButtonTextOnly.Checked = true;
      else if (ToolBarItem.DisplayStyle == RuiSettings.ItemDisplayStyle.BitmapAndText)
        radioButtonImageAndText.Checked = true;

      // Fills the combo with the file's toolbars and selects the linked one. Float-to-top can only
      // be used when a toolbar is linked.
      m_comboBoxLinked.Initialize(File.ToolBars, ToolBarItem.LinkedToolBarId);
      if (Guid.Empty == ToolBarItem.LinkedToolBarId)
        checkBoxFloatToTop.Enabled = false;
      if (ToolBarItem.LinkStyle == ToolbarItemLinkStyle.FloatToTop)
        checkBoxFloatToTop.Checked = true;

      EnsureMacroHasBitmap(ToolBarItem.LeftMacro);
      EnsureMacroHasBitmap(ToolBarItem.RightMacro);
      m_left_macro = (null == ToolBarItem.LeftMacro ? null : ToolBarItem.LeftMacro.Clone());
      m_right_macro = (null == ToolBarItem.RightMacro ? null : ToolBarItem.RightMacro.Clone());

      // The shared button text comes from the left macro, or from the right macro when there is no
      // left one.
      var macro = LeftMacro ?? RightMacro;
      textBoxButtonText.Text = (null == macro ? string.Empty : macro.ButtonTextString);

      // Builds the light and dark preview bitmaps, which also creates the BitmapPreview on first
      // use, then shows them on both buttons.
      CreateTempBitmaps();
      SetupButtonImage(false);
      SetupButtonImage(true);

      textBoxLeftTooltip.Text = (null == LeftMacro ? string.Empty : LeftMacro.ToolTipString);
      textBoxRightTooltip.Text = (null == RightMacro ? string.Empty : RightMacro.ToolTipString);

      textBoxLeftScript.Text = (null == LeftMacro ? string.Empty : LeftMacro.Script);
      textBoxRightScript.Text = (null == RightMacro ? string.Empty : RightMacro.Script);
    }

    /// <summary>
    /// Changes the macro itself, not a copy. If its small image is not in the file's bitmaps, it
    /// gets the id of a blank bitmap item.
    /// </summary>
    void EnsureMacroHasBitmap(Macro macro)
    {
      if (null == macro)
        return;

      var image = macro.File.Bitmaps.CachedExtractedBitmap(BitmapCollections.CollectionImageSize.Small, macro.BitmapId);
      if (null == image)
      {
        // Get a bitmap starting in the Bitmaps collection that isn't being used
        // by anybody. Generally, this will the the clean one that was installed
        // from the template file. This might also be a bitmap that was added
        // during this edit session.
        macro.BitmapId = macro.File.Bitmaps.AddBlankItem();
      }
    }
    /// <summary>
    /// Clicking OK also lets the form try to close with DialogResult.OK, and OnClosing cancels that
    /// if the left commit failed. The right macro, the link and the display style are stored only
    /// when the left commit succeeded.
    /// </summary>
    private void buttonOK_Click(object sender, EventArgs e)
    {
      buttonOK_Click_LeftMacro();
      if (m_okay_to_close)
      {
        buttonOK_Click_RightMacro();

        ToolBar tool_bar = m_comboBoxLinked.SelectedToolBar;
        // With no selection, the link is cleared, and the link style then becomes Unlinked
        // whatever the checkbox shows.
        ToolBarItem.LinkedToolBarId = (null == tool_bar ? Guid.Empty : tool_bar.ID);
        if (Guid.Empty == ToolBarItem.LinkedToolBarId)
          ToolBarItem.LinkStyle = ToolbarItemLinkStyle.Unlinked;
        else if (checkBoxFloatToTop.Checked)
          ToolBarItem.LinkStyle = ToolbarItemLinkStyle.FloatToTop;
        else
          ToolBarItem.LinkStyle = ToolbarItemLinkStyle.Normal;

        // The inherit flag is stored separately. DisplayStyle is still written and falls back to
        // Bitmap when neither the image-and-text nor the text-only button is checked.
        ToolBarItem.DisplayStyleFromParent = radioButtonInheritAppearance.Checked;
        if (radioButtonImageAndText.Checked)
          ToolBarItem.DisplayStyle = RuiSettings.ItemDisplayStyle.BitmapAndText;
        else if (radioButtonTextOnly.Checked)
          ToolBarItem.DisplayStyle = RuiSettings.ItemDisplayStyle.Text;
        else
          ToolBarItem.DisplayStyle = RuiSettings.ItemDisplayStyle.Bitmap;
      }
    }

    /// <summary>
    /// Four outcomes. With no stored macro and empty fields, the right-click reference is cleared.
    /// If nothing changed, it points at the stored macro. If it changed, is local and has at most
    /// one reference, the macro is changed in place. Otherwise a new macro is added and, for a
    /// library macro with at most one reference, every referrer is repointed. Only the tooltip and
    /// the script decide whether something changed.
    /// </summary>
    private void buttonOK_Click_RightMacro()
    {
      if (!m_okay_to_close)
        return;

      try
      {
        // Looks up the stored version of the macro by ID in its own file, to compare against the
        // edited clone.
        var macroOrg = (null == RightMacro ? null : RightMacro.File.Macros.ItemFrom(RightMacro.ID));
        if (null == macroOrg && string.IsNullOrEmpty(textBoxRightTooltip.Text) && string.IsNullOrEmpty(textBoxRightScript.Text))
        {
          m_okay_to_close = true;
          ToolBarItem.RightMacroLibraryId = Guid.Empty;
          ToolBarItem.RightMacroId = Guid.Empty;
          return;
        }

        bool macro_is_from_library = (null == macroOrg ? false : macroOrg.File.IsLibraryFile);
        bool safe_to_modify = true;

        var menus = new List<MenuItem>();
        var left_toolbar_buttons = new List<ToolBarItem>();
        var right_toolbar_buttons = new List<ToolBarItem>();

        // See if we actually need to create a new macro item
        if (null != macroOrg)
        {
          if (textBoxRightTooltip.Text != macroOrg.ToolTipString ||
              textBoxRightScript.Text != macroOrg.Script)
          {
            // Counts references in the library file or, with Guid.Empty, in the local file, and
            // fills the three lists with the menus and buttons that use it. For example, a count
            // of 2 makes the code add a copy rather than edit the shared macro.
            var count = File.Macros.MacroReferenceCount(macro_is_from_library ? macroOrg.File.ID : Guid.Empty, macroOrg.ID, ref menus, ref left_toolbar_buttons, ref right_toolbar_buttons);
            if (count > 1)
            {
              // More than one place is referencing this macro, so we can not modify in place.
              safe_to_modify = false;
            }
          }
          else
          {
            // Nothing changed, so the item keeps pointing at the stored macro, with its library id
            // when it comes from a library.
            ToolBarItem.RightMacroLibraryId = macroOrg.File.IsLibraryFile ? macroOrg.File.ID : Guid.Empty;
            ToolBarItem.RightMacroId = macroOrg.ID;
            return;
          }
        }

        // Use RightMacro as a template
        var macroNew = RightMacro ?? new Macro();

        macroNew.ButtonTextString = textBoxButtonText.Text;
        macroNew.ToolTipString = textBoxRightTooltip.Text;
        macroNew.Script = textBoxRightScript.Text;

        if (null != macroOrg && !macro_is_from_library && safe_to_modify)
        {
          // We can change the old macro, no need for a new one.
          File.Macros.ModifyItem(macroOrg.ID, macroNew);

          ToolBarItem.RightMacroLibraryId = Guid.Empty;
          ToolBarItem.RightMacroId = macroOrg.ID;
          return;
        }

        // A fresh ID keeps the added macro distinct from the original.
        macroNew.CreateID();
        // The new name is based on the original's name plus the localized " - Copy" suffix, or on
        // an empty string when there is no original, and NewItemName derives the final name from
        // it.
        macroNew.TextString = File.Macros.NewItemName(null == macroOrg ? string.Empty : macroOrg.TextString + Localization.LocalizeString(" - Copy", 259));

        if (null != macroOrg)
        {
          // The returned images are discarded. Only the calls themselves, for the original's
          // bitmap at the Small, Medium and Large sizes, take effect.
          macroOrg.File.Bitmaps.CachedExtractedBitmap(BitmapCollections.CollectionImageSize.Small, macroOrg.BitmapId);
          macroOrg.File.Bitmaps.CachedExtractedBitmap(BitmapCollections.CollectionImageSize.Medium, macroOrg.BitmapId);
          macroOrg.File.Bitmaps.CachedExtractedBitmap(BitmapCollections.CollectionImageSize.Large, macroOrg.BitmapId);
        }

        // A macro with no bitmap gets a new id. The edited SVG icon is written under that id when
        // ShouldModifySVG allows it, and otherwise a blank bitmap item is used. An existing id has
        // its icon rewritten only when ShouldModifySVG allows it.
        if (macroNew.BitmapId == Guid.Empty)
        {
          var id = Guid.NewGuid();
          if (ShouldModifySVG(id))
          {
            FileIconsModify(id);
            macroNew.BitmapId = id;
          }
          else
          {
            macroNew.BitmapId = Bitmaps.AddBlankItem();
          }
        }
        else if (ShouldModifySVG(macroNew.BitmapId))
        {
          FileIconsModify(macroNew.BitmapId);
        }

        // AddItem returns an index, and the stored macro is read back by that index to get its ID.
        // If the lookup fails, the reference becomes Guid.Empty.
        var idx = File.Macros.AddItem(macroNew);
        macroNew.Dispose();
        var old = File.Macros.ItemFrom(idx);

        ToolBarItem.RightMacroLibraryId = Guid.Empty;
        ToolBarItem.RightMacroId = (null == old ? Guid.Empty : old.ID);

        m_okay_to_close = true;

        // A library macro with a single reference is replaced by the local copy: every toolbar
        // button slot and menu item found by MacroReferenceCount is cloned, repointed to the new
        // ID with the library id cleared, and written back.
        if (macro_is_from_library && safe_to_modify)
        {
          foreach (var tb_item in left_toolbar_buttons)
          {
            var new_tb_item = tb_item.Clone();
            new_tb_item.LeftMacroLibraryId = Guid.Empty;
            new_tb_item.LeftMacroId = (null == old ? Guid.Empty : old.ID);
            tb_item.ParentItem.ModifyItem(tb_item.ID, new_tb_item);
          }

          foreach (var tb_item in right_toolbar_buttons)
          {
            var new_tb_item = tb_item.Clone();
            new_tb_item.RightMacroLibraryId = Guid.Empty;
            new_tb_item.RightMacroId = (null == old ? Guid.Empty : old.ID);
            tb_item.ParentItem.ModifyItem(tb_item.ID, new_tb_item);
          }

          foreach (var menu_item in menus)
          {
            var new_menu_item = menu_item.Clone();
            new_menu_item.MacroLibraryId = Guid.Empty;
            new_menu_item.MacroId = (null == old ? Guid.Empty : old.ID);
            menu_item.ParentItem.ModifyItem(menu_item.ID, new_menu_item);
          }
        }
      }
      catch (Exception ex)
      {
        HostUtils.ExceptionReport(ex);
      }
    }

    /// <summary>
    /// For each mode the order of fallbacks is the edited string, then the preview's string, then
    /// SvgToExport. The result can still be null or blank when no source has an SVG.
    /// </summary>
    Tuple<string, string> GetSvgStrings()
    {
      var light = Svg;
      if (string.IsNullOrWhiteSpace(light))
        light = BitmapPreview.SvgLight;
      if (string.IsNullOrWhiteSpace(light))
        light = SvgToExport(false);

      var dark = SvgDark;
      if (string.IsNullOrWhiteSpace(dark))
        dark = BitmapPreview.SvgDark;
      if (string.IsNullOrWhiteSpace(dark))
        dark = SvgToExport(true);

      return new Tuple<string, string>(light, dark);
    }

    /// <summary>
    /// Picks the dark string by mode. UseSame copies the light string. AutoConvert and any unknown
    /// value pass null. SpeifyDark keeps the dark string as found. The icon is then stored under
    /// bitmapId with SvgName in the file's icons.
    /// </summary>
    void FileIconsModify(Guid bitmapId)
    {
      var (light, dark) = GetSvgStrings();
      switch (DarkMode)
      {
        case BitmapPreview.DarkModeOption.UseSame:
          dark = light;
          break;
        case BitmapPreview.DarkModeOption.AutoConvert:
          dark = null;
          break;
        case BitmapPreview.DarkModeOption.SpeifyDark:
          break;
        default:
          dark = null;
          break;
      }
      File.Icons.Modify(bitmapId, VectorIcon.CreateRhinoUiResourceIcon(SvgName, light, dark));
    }

    /// <summary>
    /// Follows the same outcomes as the right-macro commit, but also counts the button text and any
    /// SVG edit as changes, adds no " - Copy" suffix, and writes icons in the in-place branch.
    /// m_okay_to_close is cleared first, so an exception or an unfinished path leaves the dialog
    /// open.
    /// </summary>
    private void buttonOK_Click_LeftMacro()
    {
      try
      {
        m_okay_to_close = false;
        var macroOrg = (null == LeftMacro ? null : LeftMacro.File.Macros.ItemFrom(LeftMacro.ID));

        // No stored macro, no SVG edit and empty text fields, so there is nothing to store and the
        // left-click reference is cleared.
        if (null == macroOrg && !SvgModified && string.IsNullOrEmpty(textBoxButtonText.Text) && string.IsNullOrEmpty(textBoxLeftTooltip.Text) && string.IsNullOrEmpty(textBoxLeftScript.Text))
        {
          m_okay_to_close = true;
          ToolBarItem.LeftMacroLibraryId = Guid.Empty;
          ToolBarItem.LeftMacroId = Guid.Empty;
          return;
        }

        bool macro_is_from_library = (null == macroOrg ? false : macroOrg.File.IsLibraryFile);
        bool safe_to_modify = true;

        var menus = new List<MenuItem>();
        var left_toolbar_buttons = new List<ToolBarItem>();
        var right_toolbar_buttons = new List<ToolBarItem>();

        // See if we actually need to create a new macro item
        if (null != macroOrg)
        {
          // An imported SVG or a dark-mode change counts as a change even when all the text fields
          // match.
          if (SvgModified || textBoxButtonText.Text != macroOrg.ButtonTextString ||
              textBoxLeftTooltip.Text != macroOrg.ToolTipString ||
              textBoxLeftScript.Text != macroOrg.Script)
          {
            var count = File.Macros.MacroReferenceCount(macro_is_from_library ? macroOrg.File.ID : Guid.Empty, macroOrg.ID, ref menus, ref left_toolbar_buttons, ref right_toolbar_buttons);
            if (count > 1)
            {
              // More than one place is referencing this macro, so we can not modify in place.
              safe_to_modify = false;
            }
          }
          else
          {
            // No changes, so don't do anything
            m_okay_to_close = true;
            ToolBarItem.LeftMacroLibraryId = (macroOrg.File.IsLibraryFile ? macroOrg.File.ID : Guid.Empty);
            ToolBarItem.LeftMacroId = macroOrg.ID;
            return;
          }
        }

        // Use LeftMacro as a template
        var macroNew = LeftMacro ?? new Macro();

        macroNew.ButtonTextString = textBoxButtonText.Text;
        macroNew.ToolTipString = textBoxLeftTooltip.Text;
        macroNew.Script = textBoxLeftScript.Text;

        // The in-place edit of a local macro used in at most one place. An imported light SVG with
        // a name makes sure the original has a bitmap id and writes the icon. Otherwise a clone
        // with no bitmap gives the original a blank one.
        if (null != macroOrg && !macro_is_from_library && safe_to_modify)
        {
          if (!string.IsNullOrWhiteSpace(Svg) && !string.IsNullOrWhiteSpace(SvgName))
          {
            // create bitmap to pass with item svg icon
            if (macroOrg.BitmapId == Guid.Empty)
              macroOrg.BitmapId = Guid.NewGuid();
            FileIconsModify(LeftMacro.BitmapId);
          }
          else if (LeftMacro.BitmapId == Guid.Empty)
          {
            macroOrg.BitmapId = macroOrg.File.Bitmaps.AddBlankItem();
          }

          // We can change the old macro, no need for a new one.
          File.Macros.ModifyItem(macroOrg.ID, macroNew);

          ToolBarItem.LeftMacroLibraryId = Guid.Empty;
          ToolBarItem.LeftMacroId = macroOrg.ID;

          FileIconsModify(macroOrg.BitmapId);

          m_okay_to_close = true;
          return;
        }

        // From here on a new macro is added. It runs when there was no stored macro, when the
        // stored one is shared, or when it comes from a library file.
        macroNew.CreateID();
        macroNew.TextString = File.Macros.NewItemName((null == macroOrg ? string.Empty : macroOrg.TextString));

        if (macroNew.BitmapId == Guid.Empty)
        {
          var id = Guid.NewGuid();
          if (ShouldModifySVG(id))
          {
            FileIconsModify(id);
            macroNew.BitmapId = id;
          }
          else
          {
            macroNew.BitmapId = Bitmaps.AddBlankItem();
          }
        }
        else if (ShouldModifySVG(macroNew.BitmapId))
        {
          FileIconsModify(macroNew.BitmapId);
        }

        var idx = File.Macros.AddItem(macroNew);
        macroNew.Dispose();
        var old = File.Macros.ItemFrom(idx);

        ToolBarItem.LeftMacroLibraryId = Guid.Empty;
        ToolBarItem.LeftMacroId = (null == old ? Guid.Empty : old.ID);

        m_okay_to_close = true;

        // Repoints every referrer from the library macro to the new local one, as in the
        // right-macro commit.
        if (macro_is_from_library && safe_to_modify)
        {
          foreach (var tb_item in left_toolbar_buttons)
          {
            var new_tb_item = tb_item.Clone();
            new_tb_item.LeftMacroLibraryId = Guid.Empty;
            new_tb_item.LeftMacroId = (null == old ? Guid.Empty : old.ID);
            tb_item.ParentItem.ModifyItem(tb_item.ID, new_tb_item);
          }

          foreach (var tb_item in right_toolbar_buttons)
          {
            var new_tb_item = tb_item.Clone();
            new_tb_item.RightMacroLibraryId = Guid.Empty;
            new_tb_item.RightMacroId = (null == old ? Guid.Empty : old.ID);
            tb_item.ParentItem.ModifyItem(tb_item.ID, new_tb_item);
          }

          foreach (var menu_item in menus)
          {
            var new_menu_item = menu_item.Clone();
            new_menu_item.MacroLibraryId = Guid.Empty;
            new_menu_item.MacroId = (null == old ? Guid.Empty : old.ID);
            menu_item.ParentItem.ModifyItem(menu_item.ID, new_menu_item);
          }
        }
      }
      catch (Exception ex)
      {
        // Keeps the dialog open after a failure, so the user can correct the input or cancel.
        m_okay_to_close = false;
        HostUtils.ExceptionReport(ex);
      }
    }

    /// <summary>
    /// Cancels the close after a failed commit. The flag is then reset, so the next close attempt,
    /// such as Cancel or the window's close box, goes through.
    /// </summary>
    protected override void OnClosing(CancelEventArgs e)
    {
      e.Cancel = !m_okay_to_close;
      m_okay_to_close = true;
      base.OnClosing(e);
    }

    /// <summary>
    /// Makes sure Cancel can always close the dialog, even after a failed OK.
    /// </summary>
    private void buttonCancel_Click(object sender, EventArgs e)
    {
      m_okay_to_close = true;
    }

    // Preview "button" clicked
    private void buttonBitmap_Click(object sender, EventArgs e)
    {
      // The dark button asks for a dark edit. EditBitmap ignores that request unless the mode is
      // SpeifyDark and a light SVG exists.
      EditBitmap(sender == buttonDarkBitmap, false);
    }

    // Turns a right-click into a left-click
    private void buttonBitmap_MouseDown(object sender, MouseEventArgs e)
    {
      // Records a right mouse-down on this button. Any other button clears the record.
      if (System.Windows.Forms.MouseButtons.Right == e.Button)
      {
        m_right_mouse_down_on_button = (sender as System.Windows.Forms.Button);
      }
      else
      {
        m_right_mouse_down_on_button = null;
      }
    }
    /// <summary>
    /// Acts as a click only when both the right mouse-down and the mouse-up happened on the same
    /// button. The record is cleared first, so an old press can never start a click later.
    /// </summary>
    private void buttonBitmap_MouseUp(object sender, MouseEventArgs e)
    {
      // Turns a right-click into a left-click
      var mouse_down_button = m_right_mouse_down_on_button;
      m_right_mouse_down_on_button = null;
      var button = (sender as System.Windows.Forms.Button);
      if ((System.Windows.Forms.MouseButtons.Right == e.Button) && (button == mouse_down_button))
      {
        buttonBitmap_Click(sender, e);
      }
    }

    /// <summary>
    /// Converts the collection size enum to pixels and forwards to the Size overload.
    /// </summary>
    private Bitmap CreateNewBlankBitmap(BitmapCollections.CollectionImageSize collImageSize)
    {
      Size size = BitmapCollections.BitmapSize(collImageSize);
      return CreateNewBlankBitmap(size);
    }
    /// <summary>
    /// The 32bpp premultiplied bitmap is filled with an alpha-0 colour, so every pixel is fully
    /// transparent.
    /// </summary>
    private Bitmap CreateNewBlankBitmap(Size size)
    {
      Bitmap ret = new Bitmap(size.Width, size.Height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
      using (Graphics dc = Graphics.FromImage(ret))
      {
        // Make sure the bitmap is totally transparent
        using (Brush brush = new SolidBrush(Color.FromArgb(0, RhUiColors.ButtonStartGradient)))
        {
          dc.FillRectangle(brush, 0, 0, ret.Width, ret.Height);
        }
      }
      return ret;
    }

    /// <summary>
    /// The light button's preview size is used both to create the BitmapPreview and to render PNG
    /// exports.
    /// </summary>
    Size PreviewBitmapSizeInPixels => buttonBitmap.PreviewBitmapSizeInPixels;

    /// <summary>
    /// On the first call, Svg is still empty, so GetSvgStrings creates the BitmapPreview, which
    /// seeds DarkMode before the switch below reads it. The light preview is always rendered.
    /// UseSame copies the light pixels into the dark bitmap. AutoConvert renders the light SVG
    /// converted. SpeifyDark renders the dark SVG, or the light SVG converted when no dark one
    /// exists.
    /// </summary>
    void CreateTempBitmaps()
    {
      var (light, dark) = GetSvgStrings();

      CreateBitmapUpdate(light, BitmapPreview.LightBitmap, false);

      switch (DarkMode)
      {
        case BitmapPreview.DarkModeOption.UseSame:
          if (BitmapPreview.LightBitmap != null && BitmapPreview.DarkBitmap != null)
          {
            UpdateBitmap(BitmapPreview.LightBitmap, BitmapPreview.DarkBitmap);
          }
          break;
        case BitmapPreview.DarkModeOption.AutoConvert:
          CreateBitmapUpdate(light, BitmapPreview.DarkBitmap, true);
          break;
        case BitmapPreview.DarkModeOption.SpeifyDark:
          CreateBitmapUpdate((string.IsNullOrWhiteSpace(dark) ? light : dark), BitmapPreview.DarkBitmap, string.IsNullOrWhiteSpace(dark));
          break;
      }
    }

    /// <summary>
    /// Does nothing when the SVG is blank or there is no preview. It renders at the preview's size
    /// and copies the result in. Any exception is swallowed, so a bad SVG leaves the old pixels in
    /// place.
    /// </summary>
    void CreateBitmapUpdate(string svg, Bitmap preview, bool convertToDrakMode)
    {
      try
      {
        if (!string.IsNullOrWhiteSpace(svg) && preview != null)
        {
          using (var b = Rhino.UI.DrawingUtilities.BitmapFromSvg(svg, preview.Width, preview.Height, convertToDrakMode))
          {
            UpdateBitmap(b, preview);
          }
        }
      }
      catch { }
    }

    /// <summary>
    /// Assigns the preview bitmap and forces an immediate repaint, so changes made in place show at
    /// once.
    /// </summary>
    void SetupButtonImage(bool darkMode)
    {
      var button = darkMode ? buttonDarkBitmap : buttonBitmap;
      button.ImageAlign = ContentAlignment.MiddleLeft;
      button.PreviewImage = darkMode ? BitmapPreview.DarkBitmap: BitmapPreview.LightBitmap;
      button.Invalidate();
      button.Update();
    }

    /// <summary>
    /// With ignoreDarkModeChecks set, OnDarkModeMenuOptionClick can import a dark SVG before
    /// switching to SpeifyDark. The file is read and trimmed, the names and strings are updated,
    /// SvgModified is set, the previews are rebuilt, the imported render is copied over the old
    /// preview, and both buttons are refreshed.
    /// </summary>
    private void EditBitmap(bool darkMode, bool ignoreDarkModeChecks)
    {
      if (darkMode && !ignoreDarkModeChecks && DarkMode != BitmapPreview.DarkModeOption.SpeifyDark)
        return;

      if (darkMode && (!ignoreDarkModeChecks) && string.IsNullOrWhiteSpace(Svg))
        return;

      try
      {
        var fd = new Eto.Forms.OpenFileDialog
        {
          Title = Localization.LocalizeString("SVG File to Import", 341),
          FileName = SvgName,
        };
        fd.Filters.Add(new Eto.Forms.FileFilter(Localization.LocalizeString("Scalable Vector Graphics (*.svg)", 342), ".svg"));
        fd.CurrentFilterIndex = 0;
        // A cancelled file dialog leaves all the state unchanged.
        if (fd.ShowDialog(EtoWindow) != Eto.Forms.DialogResult.Ok)
          return;

        try
        {
          string fileName = GetFileName(fd, "svg");
          var svgString = VectorIcon.TrimSvgString(System.IO.File.ReadAllText(fileName));
          var oldImage = darkMode ? BitmapPreview.DarkBitmap : BitmapPreview.LightBitmap;
          // Renders at the existing preview's size, or at the Large collection size scaled for DPI
          // when there is no preview.
          var bitmapSize = oldImage?.Size ?? RhInteropServices.ScaleSizeForDpi(BitmapCollections.BitmapSize(BitmapCollections.CollectionImageSize.Large));
          var image = Rhino.UI.DrawingUtilities.BitmapFromSvg(svgString, bitmapSize.Width, bitmapSize.Height, false);

          // A dark import keeps the existing name unless there is none yet. A light import always
          // takes the file's name.
          if (string.IsNullOrWhiteSpace(SvgName) || !darkMode)
            SvgName = System.IO.Path.GetFileName(fileName);
          if (darkMode)
            SvgDark = svgString;
          else
            Svg = svgString;
          SvgModified = true;

          CreateTempBitmaps();
          UpdateBitmap(image, oldImage);

          SetupButtonImage(true);
          SetupButtonImage(false);
        }
        catch (Exception) { }
      }
      catch (Exception ex)
      {
        HostUtils.ExceptionReport(ex);
      }
    }

    /// <summary>
    /// SourceCopy replaces each destination pixel, alpha included, instead of blending, so
    /// transparent parts of the source clear the old image. Equal sizes are copied unscaled, e.g.
    /// 32x32 onto 32x32, and other sizes are stretched, e.g. 64x64 onto 32x32. The previous mode is
    /// restored afterwards.
    /// </summary>
    private void UpdateBitmap(Bitmap source, Bitmap destination)
    {
      using (Graphics dc = Graphics.FromImage(destination))
      {
        var cmode = dc.CompositingMode;
        dc.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
        if (source.Size == destination.Size)
          dc.DrawImageUnscaled(source, 0, 0);
        else
          dc.DrawImage(source, Rectangle.FromLTRB(0, 0, destination.Width, destination.Height),
                               Rectangle.FromLTRB(0, 0, source.Width, source.Height),
                               GraphicsUnit.Pixel);
        dc.CompositingMode = cmode;
        dc.Flush();
      }
    }

    private void comboBoxLinked_SelectedValueChanged(object sender, EventArgs e)
    {
      // Float-to-top is enabled only for indexes above 0. Index 0 or no selection (-1) disables
      // it.
      checkBoxFloatToTop.Enabled = (m_comboBoxLinked.SelectedIndex > 0);
    }

    /// <summary>
    /// Ctrl+A selects all the text in the script text boxes.
    /// </summary>
    private void ScriptTextBox_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
    {
      if (e.Control)
      {
        if (e.KeyCode == Keys.A)
        {
          var textbox_ctrl = (sender as System.Windows.Forms.TextBox);
          if (null != textbox_ctrl)
            textbox_ctrl.SelectAll();
        }
      }
    }

    ToolBarItem ToolBarItem => m_tool_bar_item;
    /// <summary>
    /// Null when no item is set, which makes Bitmaps null as well.
    /// </summary>
    RuiFile File => (null == ToolBarItem ? null : ToolBarItem.File);
    BitmapCollections Bitmaps => File?.Bitmaps;
    Macro LeftMacro => m_left_macro;
    Macro RightMacro => m_right_macro;

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);

      // The minimum size of 650x575 is scaled for the current DPI.
      MinimumSize = new Size(Dpi.ScaleInt(650), Dpi.ScaleInt(575));

      // TrimStart with an empty array removes leading whitespace, so the title always ends up with
      // exactly five leading spaces, e.g. "  Left" becomes "     Left", however often this runs.
      groupBoxRight.Text = groupBoxRight.Text.TrimStart(Array.Empty<char>());
      groupBoxRight.Text = $"     {groupBoxRight.Text}";

      groupBoxLeft.Text = groupBoxLeft.Text.TrimStart(Array.Empty<char>());
      groupBoxLeft.Text = $"     {groupBoxLeft.Text}";
    }

    BitmapPreview _bitmapPreview;
    /// <summary>
    /// Created on first access from the file, the left macro's BitmapId and the preview size, so
    /// InitializeEditor must have set the item and the clones before then. It seeds the SVG
    /// strings, ResourceId and DarkMode. SvgName is assigned twice, and ResourceName wins.
    /// </summary>
    BitmapPreview BitmapPreview
    {
      get
      {
        if (_bitmapPreview == null)
        {
          _bitmapPreview = new BitmapPreview(File, BitmapId, PreviewBitmapSizeInPixels);
          _darkMode = _bitmapPreview.DarkMode;
          SvgName = _bitmapPreview.Icon?.Name;
          Svg = _bitmapPreview.Icon?.SvgString;
          SvgDark = _bitmapPreview.Icon?.SvgDarkString;
          SvgName = _bitmapPreview.ResourceName;
          ResourceId = _bitmapPreview.ResourceId;
          // Assigned through the setter, so the menu checks and the dark import item match the
          // seeded mode.
          DarkMode = _bitmapPreview.DarkMode;
        }
        return _bitmapPreview;
      }
    }

    public string Svg { get; private set; }
    public string SvgName { get; private set; }
    /// <summary>
    /// Set only by an SVG import or a dark-mode change. The commit methods use it to decide whether
    /// the icon needs writing.
    /// </summary>
    public bool SvgModified { get; private set; }

    public string SvgDark { get; private set; }

    Eto.Forms.Window _etoWindow;
    /// <summary>
    /// Wraps this form's handle as an Eto window once and caches it, to use as the owner of the
    /// file dialogs.
    /// </summary>
    Eto.Forms.Window EtoWindow => _etoWindow ?? (_etoWindow = Rhino.UI.Runtime.PlatformServiceProvider.Service.GetEtoWindow(Handle));

    BitmapPreview.DarkModeOption _darkMode;
    /// <summary>
    /// The setter keeps the three menu checks in step with the mode, and enables dark import only
    /// in SpeifyDark.
    /// </summary>
    BitmapPreview.DarkModeOption DarkMode
    {
      get => _darkMode;
      set
      {
        _darkMode = value;
        importSVGToolStripMenuItem2.Enabled = (value == BitmapPreview.DarkModeOption.SpeifyDark);
        menuItemAutoConvert.Checked = (value == BitmapPreview.DarkModeOption.AutoConvert);
        menuItemUseSameImage.Checked = (value == BitmapPreview.DarkModeOption.UseSame);
        menuItemSepcifyDark.Checked = (value == BitmapPreview.DarkModeOption.SpeifyDark);
      }
    }

    private void OnImportSvgClick(object sender, EventArgs e)
    {
      // The dark menu's import item requests a dark import, and any other sender requests a light
      // one.
      EditBitmap((sender == importSVGToolStripMenuItem2), false);
    }

    /// <summary>
    /// Maps the menu item clicked to a mode and does nothing if the mode is unchanged. Switching to
    /// SpeifyDark with no dark SVG asks for an import first, and if that gives no dark SVG, the
    /// mode stays as it was.
    /// </summary>
    private void OnDarkModeMenuOptionClick(object sender, EventArgs e)
    {
      var darkMode = DarkMode;
      if (sender == menuItemSepcifyDark)
      {
        darkMode = BitmapPreview.DarkModeOption.SpeifyDark;
      }
      else if (sender == menuItemUseSameImage)
      {
        darkMode = BitmapPreview.DarkModeOption.UseSame;
      }
      else if (sender == menuItemAutoConvert)
      {
        darkMode = BitmapPreview.DarkModeOption.AutoConvert;
      }
      if (darkMode == DarkMode)
          return;

      if (darkMode == BitmapPreview.DarkModeOption.SpeifyDark && string.IsNullOrWhiteSpace(SvgDark))
      {
        EditBitmap(true, true);
        if (string.IsNullOrWhiteSpace(SvgDark))
          return;
      }

      DarkMode = darkMode;
      CreateTempBitmaps();

      SvgModified = true;
      SetupButtonImage(true);
      SetupButtonImage(false);
    }

    /// <summary>
    /// Prefers the edited string and falls back to the preview's icon string for that mode. It can
    /// return null or blank.
    /// </summary>
    string SvgToExport(bool darkMode)
    {
      var svg = darkMode ? SvgDark : Svg;
      if (string.IsNullOrWhiteSpace(svg))
      {
        svg = BitmapPreview?.SvgIconString(darkMode);
      }
      return svg;
    }

    /// <summary>
    /// Returns null for a blank name. A name that already ends in any filter extension, compared
    /// case-insensitively and skipping patterns that start with "*", is kept as it is. Otherwise
    /// the default extension is added, e.g. "icon" becomes "icon.svg" and "icon.PNG" stays
    /// unchanged.
    /// </summary>
    string GetFileName(Eto.Forms.FileDialog dialog, string defaultExtensionWithoutDot)
    {
      var fileName = dialog.FileName;
      if (string.IsNullOrWhiteSpace(fileName))
        return null;

      // Is FileName on of the passed in FileType.Extensions?
      foreach (var filter in dialog.Filters)
      {
        foreach (var ext in filter.Extensions)
        {
          if (!ext.StartsWith("*") && fileName.EndsWith(ext.StartsWith(".") ? ext : "." + ext, StringComparison.OrdinalIgnoreCase))
            return fileName;
        }
      }
      return fileName + "." + defaultExtensionWithoutDot;
    }

    /// <summary>
    /// The dark menu's export item exports the dark SVG. With no SVG there is nothing to do.
    /// </summary>
    private void OnExportSvgClick(object sender, EventArgs e)
    {
      var darkMode = (exportSVGToolStripMenuItem2 == sender);
      var svgString = SvgToExport(darkMode);
      if (string.IsNullOrWhiteSpace(svgString))
        return;

      var dialog = new Eto.Forms.SaveFileDialog
      {
        Title = Localization.LocalizeString("Export Image File", 344),
        FileName = SvgName,
      };
      dialog.Filters.Add(new Eto.Forms.FileFilter(Localization.LocalizeString("Scalable Vector Graphics (*.svg)", 345), ".svg"));
      dialog.Filters.Add(new Eto.Forms.FileFilter(Localization.LocalizeString("Portable Network Graphics (*.png)", 346), ".png"));
      dialog.CurrentFilterIndex = 0;
      if (dialog.ShowDialog(EtoWindow) != Eto.Forms.DialogResult.Ok)
        return;

      string fileName = GetFileName(dialog, "svg");
      try
      {
        // ".svg" writes the SVG text. Every other extension renders the SVG at the preview size
        // and saves it as a PNG, passing the dark flag as the conversion flag.
        switch (System.IO.Path.GetExtension(fileName).ToLower())
        {
          case ".svg":
            System.IO.File.WriteAllText(fileName, svgString);
            break;

          case ".pgn":
          default:
            var image = DrawingUtilities.BitmapFromSvg(svgString, PreviewBitmapSizeInPixels.Width, PreviewBitmapSizeInPixels.Height, darkMode);
            if (image != null)
              image.Save(fileName, System.Drawing.Imaging.ImageFormat.Png);
            break;
        }
      }
      catch
      {
        // Any write or render failure is shown to the user in a message box.
        System.Windows.Forms.MessageBox.Show(this,
          string.Format(Localization.LocalizeString("Error writing SVG file:\n{0}", this, 347), fileName));
      }
    }

    private void OnContextMenuOpening(object sender, CancelEventArgs e)
    {
      // Both context menus share this handler, so each opening refreshes the export items of both
      // menus, enabling each only when there is an SVG to export.
      exportSVGToolStripMenuItem1.Enabled = !string.IsNullOrWhiteSpace(SvgToExport(false));
      exportSVGToolStripMenuItem2.Enabled = !string.IsNullOrWhiteSpace(SvgToExport(true));
    }

    /// <summary>
    /// Designer-managed controls. The context menus are owned by this container, which Dispose
    /// releases.
    /// </summary>
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Button buttonOK;
    private System.Windows.Forms.Button buttonCancel;
    private RMA.WinForms.RMAUISeparatorLabel labelAppearance;
    private System.Windows.Forms.RadioButton radioButtonImaeOnly;
    private System.Windows.Forms.RadioButton radioButtonImageAndText;
    private System.Windows.Forms.RadioButton radioButtonTextOnly;
    private RMA.WinForms.RMAUISeparatorLabel labelLinked;
    private Rhino.UI.Controls.ToolBarComboBox m_comboBoxLinked;
    private System.Windows.Forms.CheckBox checkBoxFloatToTop;
    private System.Windows.Forms.TableLayoutPanel tableGroupPanels;
    private System.Windows.Forms.GroupBox groupBoxRight;
    private System.Windows.Forms.GroupBox groupBoxLeft;
    private System.Windows.Forms.TextBox textBoxLeftTooltip;
    private System.Windows.Forms.Label labelLeftTooltip;
    private System.Windows.Forms.TextBox textBoxLeftScript;
    private System.Windows.Forms.Label labelLeftScript;
    private System.Windows.Forms.TextBox textBoxRightScript;
    private System.Windows.Forms.Label labelRightScript;
    private System.Windows.Forms.Label labelRightTooltip;
    private System.Windows.Forms.TextBox textBoxRightTooltip;
    private Toolbars.Controls.PreviewSplitButton buttonBitmap;
    private System.Windows.Forms.TextBox textBoxButtonText;
    private System.Windows.Forms.RadioButton radioButtonInheritAppearance;
    private System.Windows.Forms.PictureBox pictureBox1;
    private System.Windows.Forms.PictureBox pictureBox2;
    private System.Windows.Forms.Label labelText;
    private RMA.WinForms.RMAUISeparatorLabel rmauiSeparatorLabel1;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
    private System.Windows.Forms.Panel panelAppearance;
    private System.Windows.Forms.TableLayoutPanel tableLinkToolbars;
    private System.Windows.Forms.TableLayoutPanel tabelOKCancel;
    private System.Windows.Forms.Panel panelOkCancel;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
    private Toolbars.Controls.PreviewSplitButton buttonDarkBitmap;
    private System.Windows.Forms.ContextMenuStrip previewContextMenu2;
    private System.Windows.Forms.ToolStripMenuItem importSVGToolStripMenuItem2;
    private System.Windows.Forms.ToolStripMenuItem exportSVGToolStripMenuItem2;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
    private Toolbars.Controls.ToolStripRadioButtonMenuItem menuItemAutoConvert;
    private Toolbars.Controls.ToolStripRadioButtonMenuItem menuItemUseSameImage;
    private Toolbars.Controls.ToolStripRadioButtonMenuItem menuItemSepcifyDark;
    private System.Windows.Forms.ContextMenuStrip previewContextMenu1;
    private System.Windows.Forms.ToolStripMenuItem importSVGToolStripMenuItem1;
    private System.Windows.Forms.ToolStripMenuItem exportSVGToolStripMenuItem1;

    /// <summary>
    /// Designer layout. Both preview buttons share the click and mouse handlers, each button has
    /// its own context menu, and the import, export and dark-mode items share handlers that tell
    /// them apart by sender. OK carries DialogResult.OK, so clicking it closes the form unless
    /// OnClosing cancels.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      var resources = new System.ComponentModel.ComponentResourceManager(typeof(ButtonEditor));
      this.buttonOK = new System.Windows.Forms.Button();
      this.buttonCancel = new System.Windows.Forms.Button();
      this.radioButtonImaeOnly = new System.Windows.Forms.RadioButton();
      this.radioButtonImageAndText = new System.Windows.Forms.RadioButton();
      this.radioButtonTextOnly = new System.Windows.Forms.RadioButton();
      this.checkBoxFloatToTop = new System.Windows.Forms.CheckBox();
      this.tableGroupPanels = new System.Windows.Forms.TableLayoutPanel();
      this.groupBoxRight = new System.Windows.Forms.GroupBox();
      this.pictureBox2 = new System.Windows.Forms.PictureBox();
      this.textBoxRightScript = new System.Windows.Forms.TextBox();
      this.labelRightScript = new System.Windows.Forms.Label();
      this.textBoxRightTooltip = new System.Windows.Forms.TextBox();
      this.labelRightTooltip = new System.Windows.Forms.Label();
      this.groupBoxLeft = new System.Windows.Forms.GroupBox();
      this.pictureBox1 = new System.Windows.Forms.PictureBox();
      this.textBoxLeftScript = new System.Windows.Forms.TextBox();
      this.labelLeftScript = new System.Windows.Forms.Label();
      this.textBoxLeftTooltip = new System.Windows.Forms.TextBox();
      this.labelLeftTooltip = new System.Windows.Forms.Label();
      this.textBoxButtonText = new System.Windows.Forms.TextBox();
      this.radioButtonInheritAppearance = new System.Windows.Forms.RadioButton();
      this.labelText = new System.Windows.Forms.Label();
      this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
      this.panelAppearance = new System.Windows.Forms.Panel();
      this.buttonDarkBitmap = new Toolbars.Controls.PreviewSplitButton();
      this.previewContextMenu2 = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.importSVGToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
      this.exportSVGToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
      this.menuItemAutoConvert = new Toolbars.Controls.ToolStripRadioButtonMenuItem();
      this.menuItemUseSameImage = new Toolbars.Controls.ToolStripRadioButtonMenuItem();
      this.menuItemSepcifyDark = new Toolbars.Controls.ToolStripRadioButtonMenuItem();
      this.buttonBitmap = new Toolbars.Controls.PreviewSplitButton();
      this.previewContextMenu1 = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.importSVGToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
      this.exportSVGToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
      this.labelAppearance = new RMA.WinForms.RMAUISeparatorLabel();
      this.rmauiSeparatorLabel1 = new RMA.WinForms.RMAUISeparatorLabel();
      this.tableLinkToolbars = new System.Windows.Forms.TableLayoutPanel();
      this.labelLinked = new RMA.WinForms.RMAUISeparatorLabel();
      this.m_comboBoxLinked = new Rhino.UI.Controls.ToolBarComboBox();
      this.tabelOKCancel = new System.Windows.Forms.TableLayoutPanel();
      this.panelOkCancel = new System.Windows.Forms.Panel();
      this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
      this.tableGroupPanels.SuspendLayout();
      this.groupBoxRight.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
      this.groupBoxLeft.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
      this.tableLayoutPanel1.SuspendLayout();
      this.panelAppearance.SuspendLayout();
      this.previewContextMenu2.SuspendLayout();
      this.previewContextMenu1.SuspendLayout();
      this.tableLinkToolbars.SuspendLayout();
      this.tabelOKCancel.SuspendLayout();
      this.panelOkCancel.SuspendLayout();
      this.tableLayoutPanel2.SuspendLayout();
      this.SuspendLayout();

      resources.ApplyResources(this.buttonOK, "buttonOK");
      this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.buttonOK.Name = "buttonOK";
      this.buttonOK.UseVisualStyleBackColor = true;
      this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);

      resources.ApplyResources(this.buttonCancel, "buttonCancel");
      this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.UseVisualStyleBackColor = true;
      this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);

      resources.ApplyResources(this.radioButtonImaeOnly, "radioButtonImaeOnly");
      this.radioButtonImaeOnly.Name = "radioButtonImaeOnly";
      this.radioButtonImaeOnly.TabStop = true;
      this.radioButtonImaeOnly.UseVisualStyleBackColor = true;

      resources.ApplyResources(this.radioButtonImageAndText, "radioButtonImageAndText");
      this.radioButtonImageAndText.Name = "radioButtonImageAndText";
      this.radioButtonImageAndText.TabStop = true;
      this.radioButtonImageAndText.UseVisualStyleBackColor = true;

      resources.ApplyResources(this.radioButtonTextOnly, "radioButtonTextOnly");
      this.radioButtonTextOnly.Name = "radioButtonTextOnly";
      this.radioButtonTextOnly.TabStop = true;
      this.radioButtonTextOnly.UseVisualStyleBackColor = true;

      resources.ApplyResources(this.checkBoxFloatToTop, "checkBoxFloatToTop");
      this.checkBoxFloatToTop.Name = "checkBoxFloatToTop";
      this.checkBoxFloatToTop.UseVisualStyleBackColor = true;

      resources.ApplyResources(this.tableGroupPanels, "tableGroupPanels");
      this.tableGroupPanels.Controls.Add(this.groupBoxRight, 1, 0);
      this.tableGroupPanels.Controls.Add(this.groupBoxLeft, 0, 0);
      this.tableGroupPanels.Name = "tableGroupPanels";

      resources.ApplyResources(this.groupBoxRight, "groupBoxRight");
      this.groupBoxRight.Controls.Add(this.pictureBox2);
      this.groupBoxRight.Controls.Add(this.textBoxRightScript);
      this.groupBoxRight.Controls.Add(this.labelRightScript);
      this.groupBoxRight.Controls.Add(this.textBoxRightTooltip);
      this.groupBoxRight.Controls.Add(this.labelRightTooltip);
      this.groupBoxRight.Name = "groupBoxRight";
      this.groupBoxRight.TabStop = false;

      this.pictureBox2.Image = Toolbars.Properties.Resources.RightMouseSimple;
      resources.ApplyResources(this.pictureBox2, "pictureBox2");
      this.pictureBox2.Name = "pictureBox2";
      this.pictureBox2.TabStop = false;

      this.textBoxRightScript.AcceptsReturn = true;
      resources.ApplyResources(this.textBoxRightScript, "textBoxRightScript");
      this.textBoxRightScript.Name = "textBoxRightScript";
      this.textBoxRightScript.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ScriptTextBox_KeyDown);

      resources.ApplyResources(this.labelRightScript, "labelRightScript");
      this.labelRightScript.Name = "labelRightScript";

      resources.ApplyResources(this.textBoxRightTooltip, "textBoxRightTooltip");
      this.textBoxRightTooltip.Name = "textBoxRightTooltip";

      resources.ApplyResources(this.labelRightTooltip, "labelRightTooltip");
      this.labelRightTooltip.Name = "labelRightTooltip";

      resources.ApplyResources(this.groupBoxLeft, "groupBoxLeft");
      this.groupBoxLeft.Controls.Add(this.pictureBox1);
      this.groupBoxLeft.Controls.Add(this.textBoxLeftScript);
      this.groupBoxLeft.Controls.Add(this.labelLeftScript);
      this.groupBoxLeft.Controls.Add(this.textBoxLeftTooltip);
      this.groupBoxLeft.Controls.Add(this.labelLeftTooltip);
      this.groupBoxLeft.Name = "groupBoxLeft";
      this.groupBoxLeft.TabStop = false;

      this.pictureBox1.Image = Toolbars.Properties.Resources.LeftMouseSimple;
      resources.ApplyResources(this.pictureBox1, "pictureBox1");
      this.pictureBox1.Name = "pictureBox1";
      this.pictureBox1.TabStop = false;

      this.textBoxLeftScript.AcceptsReturn = true;
      resources.ApplyResources(this.textBoxLeftScript, "textBoxLeftScript");
      this.textBoxLeftScript.Name = "textBoxLeftScript";
      this.textBoxLeftScript.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ScriptTextBox_KeyDown);

      resources.ApplyResources(this.labelLeftScript, "labelLeftScript");
      this.labelLeftScript.Name = "labelLeftScript";

      resources.ApplyResources(this.textBoxLeftTooltip, "textBoxLeftTooltip");
      this.textBoxLeftTooltip.Name = "textBoxLeftTooltip";

      resources.ApplyResources(this.labelLeftTooltip, "labelLeftTooltip");
      this.labelLeftTooltip.Name = "labelLeftTooltip";

      resources.ApplyResources(this.textBoxButtonText, "textBoxButtonText");
      this.textBoxButtonText.Name = "textBoxButtonText";

      resources.ApplyResources(this.radioButtonInheritAppearance, "radioButtonInheritAppearance");
      this.radioButtonInheritAppearance.Name = "radioButtonInheritAppearance";
      this.radioButtonInheritAppearance.TabStop = true;
      this.radioButtonInheritAppearance.UseVisualStyleBackColor = true;

      resources.ApplyResources(this.labelText, "labelText");
      this.labelText.Name = "labelText";

      resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
      this.tableLayoutPanel1.Controls.Add(this.panelAppearance, 0, 1);
      this.tableLayoutPanel1.Controls.Add(this.labelAppearance, 0, 0);
      this.tableLayoutPanel1.Controls.Add(this.rmauiSeparatorLabel1, 0, 2);
      this.tableLayoutPanel1.Name = "tableLayoutPanel1";

      resources.ApplyResources(this.panelAppearance, "panelAppearance");
      this.panelAppearance.Controls.Add(this.buttonDarkBitmap);
      this.panelAppearance.Controls.Add(this.radioButtonInheritAppearance);
      this.panelAppearance.Controls.Add(this.radioButtonTextOnly);
      this.panelAppearance.Controls.Add(this.radioButtonImageAndText);
      this.panelAppearance.Controls.Add(this.labelText);
      this.panelAppearance.Controls.Add(this.radioButtonImaeOnly);
      this.panelAppearance.Controls.Add(this.buttonBitmap);
      this.panelAppearance.Controls.Add(this.textBoxButtonText);
      this.panelAppearance.Name = "panelAppearance";

      resources.ApplyResources(this.buttonDarkBitmap, "buttonDarkBitmap");
      this.buttonDarkBitmap.DarkImage = true;
      this.buttonDarkBitmap.ImageMargin = 4;
      this.buttonDarkBitmap.Menu = this.previewContextMenu2;
      this.buttonDarkBitmap.Name = "buttonDarkBitmap";
      this.buttonDarkBitmap.UseVisualStyleBackColor = false;
      this.buttonDarkBitmap.Click += new System.EventHandler(this.buttonBitmap_Click);
      this.buttonDarkBitmap.MouseDown += new System.Windows.Forms.MouseEventHandler(this.buttonBitmap_MouseDown);
      this.buttonDarkBitmap.MouseUp += new System.Windows.Forms.MouseEventHandler(this.buttonBitmap_MouseUp);

      this.previewContextMenu2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.importSVGToolStripMenuItem2,
        this.exportSVGToolStripMenuItem2,
        this.toolStripSeparator1,
        this.menuItemUseSameImage,
        this.menuItemAutoConvert,
        this.menuItemSepcifyDark});
      this.previewContextMenu2.Name = "lightPreviewContextMenu";
      resources.ApplyResources(this.previewContextMenu2, "previewContextMenu2");
      this.previewContextMenu2.Opening += new System.ComponentModel.CancelEventHandler(this.OnContextMenuOpening);

      this.importSVGToolStripMenuItem2.Name = "importSVGToolStripMenuItem2";
      resources.ApplyResources(this.importSVGToolStripMenuItem2, "importSVGToolStripMenuItem2");
      this.importSVGToolStripMenuItem2.Click += new System.EventHandler(this.OnImportSvgClick);

      this.exportSVGToolStripMenuItem2.Name = "exportSVGToolStripMenuItem2";
      resources.ApplyResources(this.exportSVGToolStripMenuItem2, "exportSVGToolStripMenuItem2");
      this.exportSVGToolStripMenuItem2.Click += new System.EventHandler(this.OnExportSvgClick);

      this.toolStripSeparator1.Name = "toolStripSeparator1";
      resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");

      this.menuItemAutoConvert.CheckOnClick = true;
      this.menuItemAutoConvert.Name = "menuItemAutoConvert";
      resources.ApplyResources(this.menuItemAutoConvert, "menuItemAutoConvert");
      this.menuItemAutoConvert.Click += new System.EventHandler(this.OnDarkModeMenuOptionClick);

      this.menuItemUseSameImage.CheckOnClick = true;
      this.menuItemUseSameImage.Name = "menuItemUseSameImage";
      resources.ApplyResources(this.menuItemUseSameImage, "menuItemUseSameImage");
      this.menuItemUseSameImage.Click += new System.EventHandler(this.OnDarkModeMenuOptionClick);

      this.menuItemSepcifyDark.CheckOnClick = true;
      this.menuItemSepcifyDark.Name = "menuItemSepcifyDark";
      resources.ApplyResources(this.menuItemSepcifyDark, "menuItemSepcifyDark");
      this.menuItemSepcifyDark.Click += new System.EventHandler(this.OnDarkModeMenuOptionClick);

      resources.ApplyResources(this.buttonBitmap, "buttonBitmap");
      this.buttonBitmap.ImageMargin = 4;
      this.buttonBitmap.Menu = this.previewContextMenu1;
      this.buttonBitmap.Name = "buttonBitmap";
      this.buttonBitmap.UseVisualStyleBackColor = false;
      this.buttonBitmap.Click += new System.EventHandler(this.buttonBitmap_Click);
      this.buttonBitmap.MouseDown += new System.Windows.Forms.MouseEventHandler(this.buttonBitmap_MouseDown);
      this.buttonBitmap.MouseUp += new System.Windows.Forms.MouseEventHandler(this.buttonBitmap_MouseUp);

      this.previewContextMenu1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.importSVGToolStripMenuItem1,
        this.exportSVGToolStripMenuItem1});
      this.previewContextMenu1.Name = "darkPreviewContextMenu";
      resources.ApplyResources(this.previewContextMenu1, "previewContextMenu1");
      this.previewContextMenu1.Opening += new System.ComponentModel.CancelEventHandler(this.OnContextMenuOpening);

      this.importSVGToolStripMenuItem1.Name = "importSVGToolStripMenuItem1";
      resources.ApplyResources(this.importSVGToolStripMenuItem1, "importSVGToolStripMenuItem1");
      this.importSVGToolStripMenuItem1.Click += new System.EventHandler(this.OnImportSvgClick);

      this.exportSVGToolStripMenuItem1.Name = "exportSVGToolStripMenuItem1";
      resources.ApplyResources(this.exportSVGToolStripMenuItem1, "exportSVGToolStripMenuItem1");
      this.exportSVGToolStripMenuItem1.Click += new System.EventHandler(this.OnExportSvgClick);

      this.labelAppearance.AutoSizeMinimumWidth = true;
      resources.ApplyResources(this.labelAppearance, "labelAppearance");
      this.labelAppearance.Name = "labelAppearance";
      this.labelAppearance.RMAUI_UseSpecialColor = false;

      this.rmauiSeparatorLabel1.AutoSizeMinimumWidth = true;
      resources.ApplyResources(this.rmauiSeparatorLabel1, "rmauiSeparatorLabel1");
      this.rmauiSeparatorLabel1.Name = "rmauiSeparatorLabel1";
      this.rmauiSeparatorLabel1.RMAUI_UseSpecialColor = false;

      resources.ApplyResources(this.tableLinkToolbars, "tableLinkToolbars");
      this.tableLinkToolbars.Controls.Add(this.labelLinked, 0, 0);
      this.tableLinkToolbars.Controls.Add(this.m_comboBoxLinked, 0, 1);
      this.tableLinkToolbars.Name = "tableLinkToolbars";

      this.labelLinked.AutoSizeMinimumWidth = true;
      resources.ApplyResources(this.labelLinked, "labelLinked");
      this.labelLinked.Name = "labelLinked";
      this.labelLinked.RMAUI_UseSpecialColor = false;

      this.m_comboBoxLinked.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
      this.m_comboBoxLinked.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
      resources.ApplyResources(this.m_comboBoxLinked, "m_comboBoxLinked");
      this.m_comboBoxLinked.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.m_comboBoxLinked.FormattingEnabled = true;
      this.m_comboBoxLinked.Name = "m_comboBoxLinked";
      this.m_comboBoxLinked.SelectedValueChanged += new System.EventHandler(this.comboBoxLinked_SelectedValueChanged);

      resources.ApplyResources(this.tabelOKCancel, "tabelOKCancel");
      this.tabelOKCancel.Controls.Add(this.panelOkCancel, 1, 0);
      this.tabelOKCancel.Controls.Add(this.checkBoxFloatToTop, 0, 0);
      this.tabelOKCancel.Name = "tabelOKCancel";

      this.panelOkCancel.Controls.Add(this.buttonOK);
      this.panelOkCancel.Controls.Add(this.buttonCancel);
      resources.ApplyResources(this.panelOkCancel, "panelOkCancel");
      this.panelOkCancel.Name = "panelOkCancel";

      resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
      this.tableLayoutPanel2.Controls.Add(this.tableLayoutPanel1, 0, 0);
      this.tableLayoutPanel2.Controls.Add(this.tabelOKCancel, 0, 3);
      this.tableLayoutPanel2.Controls.Add(this.tableGroupPanels, 0, 1);
      this.tableLayoutPanel2.Controls.Add(this.tableLinkToolbars, 0, 2);
      this.tableLayoutPanel2.Name = "tableLayoutPanel2";

      this.AcceptButton = this.buttonOK;
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.buttonCancel;
      this.Controls.Add(this.tableLayoutPanel2);
      this.HelpButton = true;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ButtonEditor";
      this.ShowInTaskbar = false;
      this.tableGroupPanels.ResumeLayout(false);
      this.groupBoxRight.ResumeLayout(false);
      this.groupBoxRight.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
      this.groupBoxLeft.ResumeLayout(false);
      this.groupBoxLeft.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
      this.tableLayoutPanel1.ResumeLayout(false);
      this.panelAppearance.ResumeLayout(false);
      this.panelAppearance.PerformLayout();
      this.previewContextMenu2.ResumeLayout(false);
      this.previewContextMenu1.ResumeLayout(false);
      this.tableLinkToolbars.ResumeLayout(false);
      this.tabelOKCancel.ResumeLayout(false);
      this.tabelOKCancel.PerformLayout();
      this.panelOkCancel.ResumeLayout(false);
      this.tableLayoutPanel2.ResumeLayout(false);
      this.ResumeLayout(false);
    }
  }
}
