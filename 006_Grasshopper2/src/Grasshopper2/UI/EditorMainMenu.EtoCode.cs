/*
 * Builds the main menu's structure and keeps it in step with application state. Each Create…Layout
 * method arranges the item properties into submenus and hooks Opening handlers that read the
 * active document, canvas and settings to set Checked, Enabled, Visible and Text just before a
 * menu shows, while Closing handlers enable the items again. Entries that depend on runtime lists
 * (recent and loaded files, languages, display rules) are rebuilt when their submenu opens. A
 * reflection-built cache of each item's English text and tooltip lets translation replace those
 * strings and later restore them, with translated results applied on the UI thread only if the
 * language hasn't changed meanwhile.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime;

using Grasshopper2.Display;
using Grasshopper2.Display.UI;
using Grasshopper2.Doc;
using Grasshopper2.Documentation;
using Grasshopper2.Animation;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.Localisation;

namespace Grasshopper2.UI
{
  partial class EditorMainMenu
  {
    #region Cache Implementation
    /// <summary>
    /// Parallel arrays filled once by CacheNamesAndInfos: index i of the name and info arrays holds
    /// the English Text and ToolTip of _itemCache[i]. TranslateNamesAndInfos relies on this
    /// alignment and on the arrays being filled before it runs.
    /// </summary>
    private MenuItem[] _itemCache;
    private string[] _itemNameCache;
    private string[] _itemInfoCache;
    /// <summary>
    /// Reflects over the public instance properties and yields each readable one whose type derives
    /// from MenuItem and whose value isn't null. Items created inside handlers or held in locals,
    /// such as recent-file entries, language entries and the 'Object Labels' submenu, are not
    /// properties, so they are never cached or translated here.
    /// </summary>
    private IEnumerable<MenuItem> DefinedItems
    {
      get
      {
        var properties = GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
        foreach (var property in properties)
        {
          if (!property.CanRead) continue;
          if (!typeof(MenuItem).IsAssignableFrom(property.PropertyType)) continue;
          if (property.GetValue(this) is MenuItem item)
            yield return item;
        }
      }
    }

    /// <summary>
    /// Snapshots the texts while they are still English. It must run after every item property is
    /// assigned and before any translation; a later snapshot would capture translated strings, and
    /// switching back to English could no longer restore the originals.
    /// </summary>
    private void CacheNamesAndInfos()
    {
      _itemCache = DefinedItems.ToArrayUnsafe();
      _itemNameCache = _itemCache.Convert(i => i.Text);
      _itemInfoCache = _itemCache.Convert(i => i.ToolTip);
    }
    /// <summary>
    /// For English, the cached strings are written back synchronously, undoing any earlier
    /// translation. For any other language, one translation task per item is started and not
    /// awaited, so each item keeps its current text until its own task finishes and posts the
    /// result.
    /// </summary>
    private void TranslateNamesAndInfos()
    {
      var lang = Settings.PrimaryUiLanguage;
      if (lang == Language.English)
      {
        for (int i = 0; i < _itemCache.Length; i++)
        {
          string itemName = _itemNameCache[i];
          string itemInfo = _itemInfoCache[i];
          _itemCache[i].Text = itemName;
          _itemCache[i].ToolTip = itemInfo;
        }
      }
      else
      {
        for (int i = 0; i < _itemCache.Length; i++)
          TranslateTextAndInfo(_itemCache[i], _itemNameCache[i], _itemInfoCache[i], lang);
      }
    }
    /// <summary>
    /// Awaits both translations, then hands the assignment to Application.Invoke instead of
    /// touching the menu item from the continuation.
    /// </summary>
    private async Task<bool> TranslateTextAndInfo(MenuItem item, string englishName, string englishInfo, Language lang)
    {
      string name = await Translation.Translate(englishName, lang);
      string info = await Translation.Translate(englishInfo, lang);

      // In a translated interface the language submenu's name gets an English suffix, so it can
      // still be found by someone who can't read the current language.
      if (lang != Language.English && item == AppLanguage)
        name += " (Languages)";

      Application.Instance.Invoke(() => AssignNameAndInfoStrings(item, name, info, lang));

      return true;
    }
    /// <summary>
    /// Used for language entries. Their Text stays the language's native name, and only the tooltip
    /// is translated, into the entry's own language rather than the current UI language.
    /// </summary>
    private async Task<bool> TranslateOnlyInfo(MenuItem item, string english, Language lang)
    {
      string info = await Translation.Translate(english, lang);
      Application.Instance.Invoke(() => item.ToolTip = info);
      return true;
    }
    /// <summary>
    /// Drops late results. If the user switched language while a translation was pending,
    /// PrimaryUiLanguage no longer equals lang, and a slower, older task cannot overwrite the newer
    /// text.
    /// </summary>
    private void AssignNameAndInfoStrings(MenuItem item, string localName, string localInfo, Language lang)
    {
      if (Settings.PrimaryUiLanguage != lang)
        return;

      item.Text = localName;
      item.ToolTip = localInfo;
    }
    #endregion
    #region Gumbo
    #region Menu Item Factories
    /// <summary>
    /// Disabled button with no handler. It serves as a non-clickable heading, or, with an empty
    /// string, as a blank spacer between groups.
    /// </summary>
    private static MenuItem Label(string name)
    {
      MenuItem item = new ButtonMenuItem(Cmd.Create(name, null, null));
      item.Enabled = false;
      return item;
    }
    /// <summary>
    /// Plain container submenu whose Items are filled later by the Create…Layout methods.
    /// </summary>
    private static SubMenuItem Depot(string name, string tooltip = null)
    {
      SubMenuItem item = new SubMenuItem();
      item.Text = name;
      item.ToolTip = tooltip;
      return item;
    }
    /// <summary>
    /// Any exception from the handler is swallowed with no feedback, unlike Click, which reports it
    /// in a dialog.
    /// </summary>
    private static CheckMenuItem Check(string name, string tooltip = null, bool state = false, Action handler = null)
    {
      return new CheckMenuItem(Cmd.CreateCheck(name, tooltip, state, (_, _) =>
      {
        try
        {
          handler();
        }
        catch
        {
        }
      }));
    }
    /// <summary>
    /// Binds the check item to a boolean setting; clicking flips the setting's Value, and the
    /// setting itself is passed on to Cmd.CreateCheck along with the toggle.
    /// </summary>
    private static CheckMenuItem Check(string name, string tooltip, Settings.Setting<bool> setting)
    {
      return new CheckMenuItem(Cmd.CreateCheck(name, tooltip, setting, (_, _) => setting.Value = !setting.Value));
    }
    /// <summary>
    /// Same silent exception handling as Check. Radios start unchecked, and their state is set by
    /// the owning menu's Opening handler, as with the logging densities.
    /// </summary>
    private static RadioMenuItem Radio(string name, string tooltip = null, Action handler = null)
    {
      return new RadioMenuItem(Cmd.CreateRadio(name, tooltip, false, (_, _) =>
      {
        try
        {
          handler();
        }
        catch
        {
        }
      }));
    }
    /// <summary>
    /// An exception from the handler opens a modal 'Unhandled Error' dialog instead of propagating
    /// out of the menu command.
    /// </summary>
    private static ButtonMenuItem Click(string name, string tooltip = null, Action handler = null)
    {
      return new ButtonMenuItem(Cmd.Create(name, tooltip, (_, _) =>
      {
        try
        {
          handler();
        }
        catch (Exception e)
        {
          ErrorFeedback.Error error = new ErrorFeedback.Error("Unhandled Error", e);
          error.ShowModal();
        }
      }));
    }
    #endregion
    #region Document Interactions
    /// <summary>
    /// Current editor canvas. It can be null, which handlers and Opening code test before
    /// dereferencing it.
    /// </summary>
    private static Canvas.Canvas Canvas => Editor.Instance.Canvas;

    /// <summary>
    /// Reading gives the canvas's document, or null when there is no canvas. Assigning pushes the
    /// value onto the editor's document collection, which is how menu actions switch to or add
    /// documents; a failure is logged under this member's name rather than thrown to the caller.
    /// </summary>
    private static Doc.Document Document
    {
      get => Canvas?.Document;
      set
      {
        try
        {
          Editor.Instance.Documents.Push(value);
        }
        catch (Exception e)
        {
          Diagnostics.Logger.Add(e, "EditorMainMenu.Document { set; }");
        }
      }
    }
    #endregion
    #endregion
    #region App Layout
    /// <summary>
    /// The order of the AddRange and AddSeparator calls is the order shown: About and the three
    /// toggles, a separator, preferences through logging, another separator, then Close.
    /// </summary>
    private void CreateAppLayout()
    {
      App.Items.AddRange([AppAbout, AppSandBox, AppLooseWindow, AppRestoreSession]);
      App.Items.AddSeparator(0);
      AppFolders.Items.AddRange([AppFoldersSettings, AppFoldersSnippets, AppFoldersSkins, AppFoldersUnnamed, AppFoldersResources, AppFoldersDiagnostics, AppFoldersDocumentation, AppFoldersDocumentationCache]);

      AppLogging.Items.AddRange([AppShowLog, AppOpenLog, AppWipeLog]);
      AppLogging.Items.AddSeparator(0);
      AppLogging.Items.AddRange([Label("Log Density"), AppLoggingDensityNone, AppLoggingDensityConcise, AppLoggingDensityMiddling, AppLoggingDensityVerbose]);

      App.Items.AddRange([AppPreferences, AppUserName, AppLanguage, AppPlugins, AppFolders, AppLogging]);
      App.Items.AddSeparator(0);
      App.Items.Add(AppClose);

      App.Closing += EnableAllItems;
      // Refreshes the state on every opening. The user-name entry shows the stored name, or a
      // generic caption when it is blank. Exactly one logging-density radio is checked to match
      // Logger.Density, and the three toggles mirror their settings.
      App.Opening += (sender, e) =>
        {
          string name = Settings.UserName.Value;
          if (string.IsNullOrWhiteSpace(name))
            AppUserName.Text = "User Name…";
          else
            AppUserName.Text = name + "…";

          AppLoggingDensityNone.Checked = Diagnostics.Logger.Density == Diagnostics.Density.None;
          AppLoggingDensityConcise.Checked = Diagnostics.Logger.Density == Diagnostics.Density.Concise;
          AppLoggingDensityMiddling.Checked = Diagnostics.Logger.Density == Diagnostics.Density.Middling;
          AppLoggingDensityVerbose.Checked = Diagnostics.Logger.Density == Diagnostics.Density.Verbose;

          AppSandBox.Checked = Settings.SandBox;
          AppLooseWindow.Checked = Settings.LooseWindow;
          AppRestoreSession.Checked = Settings.ReinstateSession;

          // The language choices are visible only when Shift is held as the menu opens. Their
          // entries are recreated on every opening and cleared again by the Closing handler below,
          // so they never accumulate duplicates.
          AppLanguage.Visible = Keyboard.Modifiers == Keys.Shift;
          foreach (var lang in Translation.SupportedLanguages)
          {
            string tooltip = $"Use {Translation.LanguageEnglishName(lang)} as the main interface language.";
            // Choosing a language stores its numeric value in PrimaryUiLang. The Changed
            // subscription made in the constructor then re-translates the whole menu.
            MenuItem localNameItem = AppLanguage.Items.Add(Cmd.CreateCheck(Translation.LanguageNativeName(lang), tooltip, Settings.PrimaryUiLanguage == lang, (_, _) => Settings.PrimaryUiLang.Value = (int)lang), 0);
            TranslateOnlyInfo(localNameItem, tooltip, lang);
          }
        };
      App.Closing += (_, _) => AppLanguage.Items.Clear();
    }
    #endregion
    #region File Layout
    /// <summary>
    /// Most File entries are fixed. Recent and Loaded are filled from live state whenever they
    /// open, and the Opening handler enables, checks and captions the fixed items for the active
    /// document.
    /// </summary>
    private void CreateFileLayout()
    {
      // Built lazily: if entries already exist, nothing is rebuilt. The Closed handler below
      // empties the submenu so the next opening starts fresh. Files arrive grouped by period; each
      // group has a heading label and is set off from the previous group by a blank label.
      FileRecent.Opening += (sender, e) =>
      {
        if (FileRecent.Items.Count > 0)
          return;

        SubMenuItem menu = FileRecent;
        (List<RecentFiles.File> files, string period)[] periods = RecentFiles.GetFilesByPeriod();

        // With no periods at all, a single placeholder label is shown.
        if (periods.IsNullOrEmpty())
        {
          FileRecent.Items.Add(Label("No recent files…"));
          return;
        }

        Font standardFont = SystemFonts.Menu();
        foreach ((List<RecentFiles.File> files, string period) in periods)
        {
          if (files.Count == 0)
            continue;

          // Once the current menu holds more than 20 items, MakeSubList adds a separator and an
          // 'Older Files' submenu and sends later entries into it. The same check runs before each
          // file below, so any level can overflow into a further nested submenu.
          if (menu.Items.Count > 20)
            MakeSubList(ref menu);

          if (menu.Items.Count > 0)
            menu.Items.Add(Label(string.Empty));

          menu.Items.Add(Label(period));
          foreach (RecentFiles.File file in files)
          {
            string name = Path.GetFileNameWithoutExtension(file.Path);

            // Loaded files are padded with thin spaces so the ' (open)' markers line up for short
            // names. A name 100 units wide, with a thin space 2 units wide, gets round((150 - 100)
            // / 2) = 25 spaces; names at least 150 units wide get no padding.
            if (IsOpen(file.Path))
            {
              float width = standardFont.MeasureString(name).Width;
              if (width < 150)
                name += new string('\u2009', (int)Math.Round((150 - width) / standardFont.MeasureString("\u2009").Width));
              name += " (open)";
            }

            string tooltip = string.Empty;
            // File states other than Unchanged and Modified leave the tooltip empty.
            switch (file.State)
            {
              case RecentFiles.State.Unchanged:
                tooltip = $"This file was last viewed {PrintAgo(file.Time)}.";
                break;
              case RecentFiles.State.Modified:
                tooltip = $"This file was last saved {PrintAgo(file.Time)}.";
                break;
            }

            if (menu.Items.Count > 20)
              MakeSubList(ref menu);

            // foreach gives each iteration its own file variable, so each entry's lambda opens its
            // own path.
            menu.Items.Add(Click(name, tooltip, () => OpenFile(file.Path)));
          }
        }
      };

      // Rebuilt on every opening, with one check item per document stack. An item is checked when
      // its stack's head is the active document, and choosing it assigns the stack's root through
      // the Document setter. The counter is only used to show a placeholder when there are no
      // stacks.
      FileLoaded.Opening += (sender, e) =>
      {
        FileLoaded.Items.Clear();
        IEnumerable<Canvas.DocumentStack> stacks = Editor.Instance.Documents.All;
        int n = 0;
        foreach (Canvas.DocumentStack stack in stacks)
        {
          n++;
          FileLoaded.Items.Add(Check(stack.Root.File.DisplayText, $"Switch to the {stack.Root.File.DisplayText} file.", stack.Head == Document, () => Document = stack.Root));
        }

        if (n == 0)
          FileLoaded.Items.Add(Label("No loaded files…"));
      };

      // Both dynamic submenus are emptied on close; for Recent, this is what lets its lazy build
      // run again on the next opening.
      FileRecent.Closed += (_, _) => FileRecent.Items.Clear();
      FileLoaded.Closed += (_, _) => FileLoaded.Items.Clear();

      File.Items.AddRange([FileNew, FileOpen, FileRecent, FileLoaded, FileExamine, FileCompare]);

      File.Items.AddSeparator();
      File.Items.AddRange([FileSave, FileSaveAs, FileSaveAsWithoutUndo, FileSaveAsSnippet, FileSaveSelectionAs, FileSaveSmall, FileSaveExample, FileSaveCopy, FileSaveAll, FileSaveMethod]);
      FileSaveMethod.Items.AddRange([FileBackupNone, FileBackupSame, FileBackupChild, FileBackupCustom]);
      FileSaveMethod.Items.AddSeparator();
      FileSaveMethod.Items.AddRange([FileTimeStamp, FileBackupFolder]);

      File.Items.AddSeparator();
      File.Items.Add(FileNotes);

      File.Items.AddSeparator();
      File.Items.AddRange([FileShowInFolder, FileDependencyGraph, FileDocumentProperties, FileExportQuickImage, FileExportHiResImage]);

      File.Items.AddSeparator();
      File.Items.Add(FileClose);

      // Closing enables every item again; Opening then disables whatever can't apply to the
      // current document.
      File.Closing += EnableAllItems;
      File.Opening += (sender, e) =>
        {
          bool hasDoc = Document != null;

          FileSave.Enabled = hasDoc;
          // A document with a parent is nested in another one, and saving it goes through
          // SaveLogic's pop branch, hence the different caption.
          FileSave.Text = hasDoc && Document.Parent != null ? "Save and Close" : "Save";
          FileSaveSmall.Enabled = hasDoc;
          FileSaveAs.Enabled = hasDoc;
          FileSaveSelectionAs.Enabled = hasDoc && Document.Objects.SelectedCount > 0;
          FileSaveCopy.Enabled = hasDoc;
          FileSaveExample.Enabled = hasDoc;
          FileExport.Enabled = hasDoc;
          FileSaveAll.Enabled = false;

          // Determine setting
          FileNotes.Checked = Editor.Instance.ShowNotes;
          // With a document, exactly one backup option is checked, and BackupMethod.Default shows
          // as 'No Backup'. Without one, all four are unchecked and disabled, as are the timestamp
          // and folder commands.
          if (hasDoc)
          {
            FileBackupNone.Checked = Document.File.BackupMethod == BackupMethod.None || Document.File.BackupMethod == BackupMethod.Default;
            FileBackupSame.Checked = Document.File.BackupMethod == BackupMethod.SameFolder;
            FileBackupChild.Checked = Document.File.BackupMethod == BackupMethod.ChildFolder;
            FileBackupCustom.Checked = Document.File.BackupMethod == BackupMethod.UserFolder;
          }
          else
          {
            FileBackupNone.Checked = false;
            FileBackupSame.Checked = false;
            FileBackupChild.Checked = false;
            FileBackupCustom.Checked = false;

            FileBackupNone.Enabled = false;
            FileBackupSame.Enabled = false;
            FileBackupChild.Enabled = false;
            FileBackupCustom.Enabled = false;

            FileTimeStamp.Enabled = false;
            FileBackupFolder.Enabled = false;
          }

          // Re-evaluate whether authoring folders exist.
          FileSaveExample.Visible = !string.IsNullOrWhiteSpace(Folders.DocumentationAuthoringFolder);

          // Show In Folder also needs the document to have a path, so an unsaved document can't
          // use it.
          FileShowInFolder.Enabled = hasDoc && Document.File.HasPath;
          FileDocumentProperties.Enabled = false;
          FileExportQuickImage.Enabled = false;
          FileExportHiResImage.Enabled = false;
          FileDependencyGraph.Enabled = hasDoc && Document.Dependencies.HasDependencies;
        };
    }
    #endregion
    #region Edit Layout
    /// <summary>
    /// Lays out the undo, clipboard, selection and grouping sections, and nests the paste variants
    /// and window-selection filters in their own submenus.
    /// </summary>
    private void CreateEditLayout()
    {
      Edit.Items.AddRange([EditUndo, EditRedo]);
      Edit.Items.Add(EditHistory);

      Edit.Items.AddSeparator();
      Edit.Items.AddRange([EditCut, EditCopy, EditPaste, EditPasteExotic, EditDelete, EditDeleteData]);

      Edit.Items.AddSeparator();
      Edit.Items.AddRange([EditSelectAll, EditDeselectAll, EditInvertSelection, EditSelectionFilter]);

      Edit.Items.AddSeparator();
      Edit.Items.AddRange([EditGroup, EditChain, EditCluster]);

      this.EditPasteExotic.Items.AddRange([EditPasteInPlace, EditPasteInCentre]);
      this.EditPasteExotic.Items.AddSeparator();
      this.EditPasteExotic.Items.AddRange([EditPasteWithWires, EditPasteWithoutWires, EditPasteWithoutInputs, EditPasteWithoutOutputs]);
      this.EditPasteExotic.Items.AddSeparator();
      this.EditPasteExotic.Items.AddRange([EditGlobalClipboard, EditExamineClipboard]);

      EditSelectionFilter.Items.AddRange([EditSelectObjects, EditSelectGroups, EditSelectWires]);

      Edit.Closing += EnableAllItems;
      // Reads the next undo and redo records of the active document. Without a document, both
      // commands are disabled.
      Edit.Opening += (sender, e) =>
      {
        Undo.Node undo = null;
        Undo.Node redo = null;
        Doc.Document document = Document;
        if (document != null)
        {
          undo = document.Undo.FirstUndo;
          redo = document.Undo.FirstRedo;
        }

        EditUndo.Enabled = undo != null;
        EditRedo.Enabled = redo != null;

        // The captions name the pending record, for example 'Undo (Move)' when the first undo
        // record is named Move.
        if (undo == null)
          EditUndo.Text = "Undo";
        else
          EditUndo.Text = $"Undo ({undo.Record.Name})";

        if (redo == null)
          EditRedo.Text = "Redo";
        else
          EditRedo.Text = $"Redo ({redo.Record.Name})";

        // Without a canvas, the history and window-selection toggles show unchecked, since there
        // is no canvas state to mirror.
        if (Canvas == null)
        {
          EditHistory.Checked = false;
          EditSelectObjects.Checked = false;
          EditSelectGroups.Checked = false;
          EditSelectWires.Checked = false;
        }
        else
        {
          EditHistory.Checked = Canvas.ShowUndoHistory;
          EditSelectObjects.Checked = Canvas.WindowSelectObjects;
          EditSelectGroups.Checked = Canvas.WindowSelectGroups;
          EditSelectWires.Checked = Canvas.WindowSelectWires;
        }

        int selCount = 0;
        int wireCount = 0;

        if (document != null)
        {
          selCount = document.Objects.SelectedCount;
          wireCount = document.Objects.SelectedWireCount;
        }

        EditCut.Enabled = selCount > 0;
        EditCopy.Enabled = selCount > 0;

        EditGroup.Enabled = selCount > 0;
        // Delete also counts selected wires, so it stays enabled when only wires are selected;
        // cut, copy, group and data deletion need selected objects.
        EditDelete.Enabled = (selCount + wireCount) > 0;
        EditDeleteData.Enabled = selCount > 0;

        // Chain requires the selected objects' ids to form a linear run in the document's
        // connectivity. Cluster requires their subset topology to be Concave or Disjoint. Both
        // stay disabled when nothing is selected.
        bool canChain = false;
        bool canCluster = false;
        if (selCount > 0)
        {
          Connectivity conn = Document.Objects.Connectivity;
          if (conn.IsLinear(Document.Objects.SelectedObjects.Select(o => o.InstanceId), out _, out _))
            canChain = true;
          GraphTopology subsetTopo = conn.SubsetTopology(Document.Objects.SelectedObjects.Select(o => o.InstanceId));
          if (subsetTopo is GraphTopology.Concave or GraphTopology.Disjoint)
            canCluster = true;
        }
        EditChain.Enabled = canChain;
        EditCluster.Enabled = canCluster;
      };
    }
    #endregion
    #region View Layout
    /// <summary>
    /// The label options are collected in a local 'Object Labels' submenu. The Skin submenu gets
    /// its entries from ViewSkinOpeningHandler each time it opens.
    /// </summary>
    private void CreateViewLayout()
    {
      SubMenuItem viewLabelSelect = new SubMenuItem()
      {
        Text = "Object Labels",
        ToolTip = "Specify the contents of object labels.",
      };
      viewLabelSelect.Items.AddRange([ViewLabels, ViewLabelsAbove, new SeparatorMenuItem(), ViewLabelName, ViewLabelPlugin, ViewLabelProfiler, ViewLabelProfilerSlow]);

      View.Items.Add(ViewIcons);
      View.Items.Add(ViewFullNames);

      View.Items.AddSeparator();
      View.Items.Add(ViewHints);
      View.Items.Add(ViewMessages);
      View.Items.Add(viewLabelSelect);

      View.Items.AddSeparator();
      View.Items.Add(ViewTooltip);
      View.Items.Add(ShowObscure);

      View.Items.AddSeparator();
      View.Items.Add(ViewDarkMode);
      View.Items.Add(ViewTransitions);
      View.Items.Add(ViewSkin);

      ViewSkin.Opening += ViewSkinOpeningHandler;

      View.Items.AddSeparator();

      View.Closing += EnableAllItems;
      // Check states are read from Settings on every opening rather than tracked by the items, so
      // changes made elsewhere show the next time the menu opens.
      View.Opening += (sender, e) =>
      {
        ViewDarkMode.Checked = Settings.DarkMode;
        ViewTransitions.Checked = Settings.Animations;
        ViewIcons.Checked = Settings.CanvasShowIcons;
        ViewFullNames.Checked = Settings.CanvasDrawFullNames;
        ViewHints.Checked = Settings.CanvasHints;
        ViewMessages.Checked = Settings.CanvasMessages;
        ViewTooltip.Checked = Settings.TooltipEnabled;
        ViewFrameDiagnostics.Checked = Settings.CanvasFrameDiagnostics;
        ShowObscure.Checked = Settings.ShowObscure;

        ViewLabels.Checked = Settings.CanvasDrawLabels;
        ViewLabelsAbove.Checked = Settings.CanvasLabelAbove;
        ViewLabelName.Checked = Settings.CanvasLabelName;
        ViewLabelPlugin.Checked = Settings.CanvasLabelPlugin;
        ViewLabelProfiler.Checked = Settings.CanvasLabelProfiler;
        ViewLabelProfilerSlow.Checked = Settings.CanvasLabelSlowOnly;
      };
    }
    #endregion
    #region Display Layout
    /// <summary>
    /// Groups the display toggles, the show/hide commands, the settings, rules and animation
    /// entries, and the throttling submenu.
    /// </summary>
    private void CreateDisplayLayout()
    {
      Display.Items.AddRange([DisplayDisplay, DisplayWires, DisplayMeshes, DisplayNewShader]);
      Display.Items.AddSeparator();
      Display.Items.AddRange([DisplayShowSelected, DisplayHideSelected, DisplayToggleSelected, DisplayOnlySelected]);
      Display.Items.AddSeparator();
      Display.Items.AddRange([DisplaySettings, DisplayRules]);
      Display.Items.Add(DisplayAnimation);
      Display.Items.AddSeparator();
      Display.Items.Add(DisplayFrameThrottling);

      DisplayFrameThrottling.Items.AddRange([DisplayThrottlingNone, DisplayThrottlingSlow, DisplayThrottlingMild, DisplayThrottlingFast]);

      Display.Closing += EnableAllItems;
      // Without a document, every per-document toggle is unchecked and disabled. With one, the
      // show, hide and toggle commands share one enabled state, which needs at least one selected
      // object.
      Display.Opening += (sender, e) =>
      {
        Doc.Document document = Document;
        if (document == null)
        {
          DisplayDisplay.Checked = false;
          DisplayDisplay.Enabled = false;
          DisplayWires.Checked = false;
          DisplayWires.Enabled = false;
          DisplayMeshes.Checked = false;
          DisplayMeshes.Enabled = false;
          DisplayHideSelected.Enabled = false;
          DisplayShowSelected.Enabled = false;
          DisplayToggleSelected.Enabled = false;
          DisplayOnlySelected.Checked = false;
          DisplayOnlySelected.Enabled = false;
        }
        else
        {
          DisplayDisplay.Checked = document.Display.Enabled;
          DisplayDisplay.Enabled = true;
          DisplayWires.Checked = document.Display.DrawWires;
          DisplayWires.Enabled = true;
          DisplayMeshes.Checked = document.Display.DrawMeshes;
          DisplayMeshes.Enabled = true;
          DisplayHideSelected.Enabled = document.Objects.SelectedCount > 0;
          DisplayShowSelected.Enabled = DisplayHideSelected.Enabled;
          DisplayToggleSelected.Enabled = DisplayHideSelected.Enabled;
          DisplayOnlySelected.Checked = document.Display.OnlySelected;
          DisplayOnlySelected.Enabled = true;
        }
        DisplayRules.Enabled = document != null;
        DisplayNewShader.Checked = Settings.DisplayNewShader.Value;
      };

      DisplayRules.Opening += (sender, e) =>
      {
        // Does nothing when there is no document. Items are rebuilt on every open, with
        // the rule editor kept first.
        Doc.Document doc = Document;
        if (doc is null)
          return;
        string currentName = doc.Display.CurrentRuleSetName ?? string.Empty;
        DisplayRules.Items.Clear();

        DisplayRules.Items.Add(DisplayRuleEditor);
        DisplayRuleEditor.Checked = _ruleEditor is not null;

        // 'None' is checked when the current rule set name is null, empty or whitespace; choosing
        // it sets the name to null.
        DisplayRules.Items.Add(Cmd.CreateCheck($"None", "Do not use any display rules.", string.IsNullOrWhiteSpace(currentName), (_, _) => doc.Display.CurrentRuleSetName = null), 0);

        // i counts the entries in the current menu. The first entry adds a separator and heading.
        // Entries 1 to 9 go into the top level. The tenth appends a 'More…' submenu, moves into it
        // and restarts the count at 1. With 20 rule names, the top level shows 9, the first
        // 'More…' shows 9, and a nested 'More…' shows the last 2.
        int i = 0;
        var menu = DisplayRules.Items;
        foreach (string documentRules in doc.Display.DocumentRuleNames)
        {
          if (i == 0)
          {
            DisplayRules.Items.AddSeparator();
            DisplayRules.Items.AddLabel("Document Rules");
          }

          i++;

          if (i == 10)
          {
            SubMenuItem subMenu = new SubMenuItem()
            {
              Text = "More…",
            };
            menu.Add(subMenu);
            menu = subMenu.Items;
            i = 1;
          }

          // The check mark compares the rule name with the current one using invariant-culture
          // comparison.
          menu.Add(Cmd.CreateCheck($"{documentRules}", $"Load the '{documentRules}' display rules.", string.Equals(currentName, documentRules, StringComparison.InvariantCulture), (_, _) => doc.Display.CurrentRuleSetName = documentRules), 0);
        }

        // The standard section restarts paging at the top level; its separator and heading always
        // go directly into DisplayRules.Items.
        i = 0;
        menu = DisplayRules.Items;
        foreach (string standardRules in doc.Display.StandardRuleNames)
        {
          if (i == 0)
          {
            DisplayRules.Items.AddSeparator();
            DisplayRules.Items.AddLabel("Standard Rules");
          }

          i++;

          if (i == 10)
          {
            SubMenuItem subMenu = new SubMenuItem()
            {
              Text = "More…",
            };
            menu.Add(subMenu);
            menu = subMenu.Items;
            i = 1;
          }

          // Standard entries are plain commands with no check mark. Choosing one does nothing when
          // GetStandardRules returns null for that name.
          menu.Add(Cmd.Create($"{standardRules}", $"Load the standardised '{standardRules}' display rules.", (_, _) =>
          {
            var newRules = Grasshopper2.Display.DisplayRules.GetStandardRules(standardRules);
            var name = standardRules;
            if (newRules is not null)
            {
              var existingRules = doc.Display.FindRuleSet(name);
              // If a document rule set with the same name but different content exists, the
              // standard rules are stored under a unique name, so the user's set is not
              // overwritten. Identical sets are reused, and missing sets are stored under the name.
              if (existingRules is null || !existingRules.EqualsFunctional(newRules))
              {
                if (existingRules is not null)
                  name = doc.Display.UniqueName(name);
                doc.Display.ModifyRules(name, newRules);
              }
              doc.Display.CurrentRuleSetName = name;
            }
          }), 0);
        }
      };

      // Exactly one throttling option is checked when the document's value equals one of the four
      // DocumentDisplay constants; without a document, none are.
      DisplayFrameThrottling.Opening += (sender, e) =>
      {
        Doc.Document document = Document;
        if (document is null)
        {
          DisplayThrottlingNone.Checked = false;
          DisplayThrottlingSlow.Checked = false;
          DisplayThrottlingMild.Checked = false;
          DisplayThrottlingFast.Checked = false;
          return;
        }

        DisplayThrottlingNone.Checked = document.Display.Throttling == Doc.DocumentDisplay.ThrottlingNone;
        DisplayThrottlingSlow.Checked = document.Display.Throttling == Doc.DocumentDisplay.ThrottlingSlow;
        DisplayThrottlingMild.Checked = document.Display.Throttling == Doc.DocumentDisplay.ThrottlingMild;
        DisplayThrottlingFast.Checked = document.Display.Throttling == Doc.DocumentDisplay.ThrottlingFast;
      };
    }
    #endregion
    #region Solver Layout
    /// <summary>
    /// The Solver menu covers computation, validation tools, conversion settings, baking and
    /// viewport dragging, with the delay and merit choices in their own submenus.
    /// </summary>
    private void CreateSolverLayout()
    {
      Solver.Items.AddRange([SolverCompute, SolverRecompute, SolverDelayPeriod, SolverRetain, SolverValidationTools]);
      this.SolverValidationTools.Items.AddRange([SolverValidate, SolverDuplicate]);
      Solver.Items.AddSeparator();
      Solver.Items.AddRange([SolverConversions, SolverMeritLevel]);
      Solver.Items.AddSeparator();
      Solver.Items.AddRange([SolverBakeSelected, SolverBakeDefault]);
      Solver.Items.AddSeparator();
      Solver.Items.AddRange([SolverDrag]);

      SolverDelayPeriod.Items.AddRange([SolverDelayShort, SolverDelayMedium, SolverDelayLong]);
      SolverMeritLevel.Items.AddRange([SolverMeritFair, SolverMeritPlausible, SolverMeritStrange, SolverMeritWeird, SolverMeritZilch]);

      Solver.Closing += EnableAllItems;
      // Compute and Recompute need at least one object in the document, and both bake commands
      // need a selection. The drag and retain states come from the canvas and its document, the
      // duplicate state from Settings.
      Solver.Opening += (sender, e) =>
      {
        Doc.Document document = Document;
        if (document is null)
        {
          SolverCompute.Enabled = false;
          SolverRecompute.Enabled = false;
          SolverBakeSelected.Enabled = false;
          SolverBakeDefault.Enabled = false;
          SolverDrag.Enabled = false;
          SolverDrag.Checked = false;
          SolverRetain.Enabled = false;
          SolverRetain.Checked = false;
          SolverDuplicate.Enabled = false;
          SolverDuplicate.Checked = false;
        }
        else
        {
          SolverCompute.Enabled = document.Objects.Count > 0;
          SolverRecompute.Enabled = document.Objects.Count > 0;
          SolverBakeSelected.Enabled = document.Objects.SelectedCount > 0;
          SolverBakeDefault.Enabled = document.Objects.SelectedCount > 0;
          SolverDrag.Enabled = true;
          SolverDrag.Checked = Canvas.ViewportDragging;
          SolverRetain.Enabled = true;
          SolverRetain.Checked = Canvas.Document.References.RetainMissingReferences;
          SolverDuplicate.Enabled = true;
          SolverDuplicate.Checked = Settings.DuplicateInputs.Value;
        }
      };

      // The radios are matched by exact value, so a stored delay other than 50, 200 or 500 leaves
      // none checked; likewise, merit values outside 1 to 5 leave no threshold checked.
      SolverDelayPeriod.Opening += (sender, e) =>
      {
        SolverDelayShort.Checked = Settings.DelayPeriod.Value == 50;
        SolverDelayMedium.Checked = Settings.DelayPeriod.Value == 200;
        SolverDelayLong.Checked = Settings.DelayPeriod.Value == 500;
      };

      SolverMeritLevel.Opening += (sender, e) =>
      {
        SolverMeritFair.Checked = Settings.MeritWarning.Value == 1;
        SolverMeritPlausible.Checked = Settings.MeritWarning.Value == 2;
        SolverMeritStrange.Checked = Settings.MeritWarning.Value == 3;
        SolverMeritWeird.Checked = Settings.MeritWarning.Value == 4;
        SolverMeritZilch.Checked = Settings.MeritWarning.Value == 5;
      };
    }
    #endregion
    #region Help Layout
    private void CreateHelpLayout()
    {
      Help.Items.AddRange([HelpDocumentation, HelpAutomaticSpecs, HelpCustomFolders, HelpWipeCaches, HelpTutorials, HelpDiscourse]);
      Help.Items.AddSeparator();
      Help.Items.AddRange([HelpBrowseContent, HelpNewTerm, HelpNewSpec, HelpNewTopic]);
      Help.Items.AddSeparator();
      Help.Items.AddRange([HelpScreenShotMode, HelpDrawFile, HelpSplitImage]);

      Help.Closing += EnableAllItems;
      // Counts every file under the documentation cache folder on each opening. Zero disables Wipe
      // Caches, and one gets a singular tooltip. If the count fails, for example because the
      // folder is absent, the command stays enabled with a generic tooltip.
      Help.Opening += (_, _) =>
      {
        HelpAutomaticSpecs.Checked = Settings.AutomaticDocumentationContent.Value;
        try
        {
          int numCachedFiles = Directory.GetFiles(Folders.DocumentationCacheFolder, "*", SearchOption.AllDirectories).Length;
          if (numCachedFiles == 0)
          {
            HelpWipeCaches.Enabled = false;
            HelpWipeCaches.ToolTip = "There are no cached images to be wiped.";
          }
          else
          {
            HelpWipeCaches.Enabled = true;
            if (numCachedFiles == 1)
              HelpWipeCaches.ToolTip = $"Wipe 1 cached documentation image.";
            else
              HelpWipeCaches.ToolTip = $"Wipe {numCachedFiles} cached documentation images.";
          }
        }
        catch
        {
          HelpWipeCaches.Enabled = true;
          HelpWipeCaches.ToolTip = "Wipe all cached documentation images.";
        }

        HelpTutorials.Enabled = false;

        // The authoring commands are shown only when a documentation authoring folder is
        // configured.
        bool authoring = !string.IsNullOrEmpty(Folders.DocumentationAuthoringFolder);

        HelpBrowseContent.Visible = authoring;
        HelpNewTerm.Visible = authoring;
        HelpNewSpec.Visible = authoring;
        HelpNewTopic.Visible = authoring;
        HelpDrawFile.Visible = authoring;
        HelpSplitImage.Visible = authoring;
        HelpScreenShotMode.Visible = authoring;
      };
    }
    #endregion
    /// <summary>
    /// CKey is the platform's main modifier. On macOS, redo is CKey+Shift+Z, Delete uses Backspace,
    /// and baking uses CKey+B combinations; elsewhere they use CKey+Y, Delete and Insert. The
    /// delete keys must agree with the key that EditDelete forwards to the canvas.
    /// </summary>
    private void AssignStandardShortCuts()
    {
      // File
      FileNew.Shortcut = CKey | Keys.N;
      FileOpen.Shortcut = CKey | Keys.O;
      FileClose.Shortcut = CKey | Keys.W;
      FileSave.Shortcut = CKey | Keys.S;
      FileSaveAs.Shortcut = CKey | Keys.Shift | Keys.S;

      // Edit
      EditUndo.Shortcut = CKey | Keys.Z;
      if (HostUtils.RunningOnOSX)
        EditRedo.Shortcut = CKey | Keys.Shift | Keys.Z;
      else
        EditRedo.Shortcut = CKey | Keys.Y;
      EditCut.Shortcut = CKey | Keys.X;
      EditCopy.Shortcut = CKey | Keys.C;
      EditPaste.Shortcut = CKey | Keys.V;
      if (HostUtils.RunningOnOSX)
        EditDelete.Shortcut = Keys.Backspace;
      else
        EditDelete.Shortcut = Keys.Delete;
      if (HostUtils.RunningOnOSX)
        EditDeleteData.Shortcut = CKey | Keys.Backspace;
      else
        EditDeleteData.Shortcut = CKey | Keys.Delete;

      EditSelectAll.Shortcut = CKey | Keys.A;
      EditDeselectAll.Shortcut = CKey | Keys.D;
      EditInvertSelection.Shortcut = CKey | Keys.I;
      EditSelectGroups.Shortcut = CKey | Keys.Shift | Keys.G;
      EditSelectWires.Shortcut = CKey | Keys.Shift | Keys.W;

      EditGroup.Shortcut = CKey | Keys.G;

      // Display
      DisplayShowSelected.Shortcut = CKey | Keys.J;
      DisplayHideSelected.Shortcut = CKey | Keys.H;
      DisplayToggleSelected.Shortcut = CKey | Keys.T;
      DisplayOnlySelected.Shortcut = CKey | Keys.Q;

      // Solver
      SolverCompute.Shortcut = Keys.F5;
      SolverRecompute.Shortcut = Keys.Shift | Keys.F5;

      if (HostUtils.RunningOnOSX)
      {
        SolverBakeSelected.Shortcut = CKey | Keys.B;
        SolverBakeDefault.Shortcut = CKey | Keys.Shift | Keys.B;
      }
      else
      {
        SolverBakeSelected.Shortcut = Keys.Insert;
        SolverBakeDefault.Shortcut = Keys.Shift | Keys.Insert;
      }

      // Help
      HelpDocumentation.Shortcut = Keys.F1;
      HelpBrowseContent.Shortcut = Keys.F2;
    }
    #region Cmd Implementation

    /// <summary>
    /// Attached to each top-level menu's Closing event. It walks the submenu tree depth-first and
    /// enables every non-separator item, undoing what the Opening handlers disabled. For a
    /// non-submenu item, the recursive call gets null, which fails the type test and returns at
    /// once.
    /// </summary>
    private void EnableAllItems(object sender, EventArgs e)
    {
      if (sender is SubMenuItem sub)
      {
        foreach (MenuItem item in sub.Items)
        {
          if (item is not SeparatorMenuItem)
          {
            item.Enabled = true;
            EnableAllItems(item as SubMenuItem, e);
          }
        }
      }
    }
    #endregion
    /// <summary>
    /// A nested document (one with a parent) is popped back with true rather than written to disk.
    /// A root document gets a fresh canvas thumbnail and is saved with all contents, and its
    /// autosave file is deleted only if that save succeeds.
    /// </summary>
    private static void SaveLogic()
    {
      if (Document.Parent != null)
      {
        Editor.Instance.Documents.Pop(Document, true);
      }
      else
      {
        Doc.DocumentIO io = new Doc.DocumentIO(Document);
        io.Document.File.Thumbnail = Canvas.DrawToBitmap();
        if (io.Save(Doc.FileContents.All))
          io.Document.File.DeleteAutoSaveFile();
      }

      Editor.Instance.UpdateWindowTitle();
    }
    #region Misc Instance Members
    /// <summary>
    /// Chosen on each read from the GlobalClipboard setting, so clipboard commands follow a toggle
    /// immediately.
    /// </summary>
    private static Doc.ClipboardKind ClipKind => Settings.GlobalClipboard ? Doc.ClipboardKind.Global : Doc.ClipboardKind.Local;
    #endregion

    #region Misc Context Menu Methods
    /// <summary>
    /// Used to build the clipboard toggle's caption. Both Windows back ends map to 'Windows', and
    /// any platform not listed falls back to 'OS'.
    /// </summary>
    private static string OperatingSystemName()
    {
      var platform = Application.Instance.Platform;

      if (platform.IsMac)
        return "MacOS";
      if (platform.IsWinForms)
        return "Windows";
      if (platform.IsWpf)
        return "Windows";
      if (platform.IsAndroid)
        return "Android";
      if (platform.IsIos)
        return "iOS";
      return "OS";
    }
    #endregion

    #region Screenshot mode methods
    /// <summary>
    /// Runs after the canvas background is painted and fills it with white. It is attached and
    /// detached by the Screenshot Mode toggle.
    /// </summary>
    private static void ScreenShotModeHandler(object sender, Canvas.CanvasPaintEventArgs e)
    {
      e.Graphics.Control.Clear(Colors.White);
    }
    #endregion
  }
}
