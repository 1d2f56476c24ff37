/*
 * Declares the main menu bar. Every entry is a get-only property whose initializer builds the
 * item, with its caption, tooltip and action, through the Depot, Click, Check, Radio and Label
 * factories. Property initializers run before the constructor body, so all items exist when the
 * constructor arranges them into the seven top-level menus, assigns shortcuts, caches their
 * English strings and subscribes to language changes. Actions fetch the active document through
 * the static Document property when clicked, so they act on whichever document is current then.
 * Commands that change the graph then start a regular solution.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Eto.Forms;
using Rhino;
using Rhino.Runtime;

using Grasshopper2.Bake;
using Grasshopper2.Diagnostics;
using Grasshopper2.Doc;
using Grasshopper2.Display;
using Grasshopper2.Display.UI;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.Localisation;
using Grasshopper2.Types.Conversion;
using Grasshopper2.Undo;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.ErrorFeedback;

namespace Grasshopper2.UI
{
  public sealed partial class EditorMainMenu : MenuBar
  {
    #region Menu Commands
    /// <summary>
    /// The Application modifier on macOS, which Eto uses for the Command key, and Control
    /// elsewhere. Shortcuts and keys forwarded to the canvas are built from it.
    /// </summary>
    internal static readonly Keys CKey = HostUtils.RunningOnOSX ? Keys.Application : Keys.Control;

    /// <summary>
    /// Static, so the screenshot state is shared by every menu instance. It also supplies the
    /// toggle's initial check state when the property is initialised.
    /// </summary>
    private static bool _screenShotMode = false;
    #endregion

    internal EditorMainMenu()
    {
      // No platform-provided system menu items are added to the bar.
      IncludeSystemItems = MenuBarSystemItems.None;
      // The layouts only arrange the existing item properties and attach handlers, so their order
      // just sets which menu is built first; the top-level order comes from the Items.AddRange
      // call below.
      CreateAppLayout();
      CreateFileLayout();
      CreateEditLayout();
      CreateViewLayout();
      CreateDisplayLayout();
      CreateSolverLayout();
      CreateHelpLayout();
      AssignStandardShortCuts();
      Items.AddRange([App, File, Edit, View, Display, Solver, Help]);
      // Caching must follow every layout call and precede the first translation. The subscription
      // then re-translates the menu each time the UI language setting changes.
      CacheNamesAndInfos();
      TranslateNamesAndInfos();
      Settings.PrimaryUiLang.Changed += (_, _) => TranslateNamesAndInfos();
    }

    #region Layout

    #region App
    public SubMenuItem App { get; } = Depot("Grasshopper");
    public ButtonMenuItem AppAbout { get; } = Click("About…", "Show the Grasshopper banner.", () => RhinoApp.RunScript("GH2Banner", false));
    /// <summary>
    /// The caption and check state come from the SandBox setting when the item is created;
    /// App.Opening refreshes the check state before each display.
    /// </summary>
    public CheckMenuItem AppSandBox { get; } = Check("Sandbox Mode", "While in Sandbox mode, changes to settings will not become persistent, and file overwrites and expressions require permission.", Settings.SandBox, () => Settings.SandBox = !Settings.SandBox);
    public CheckMenuItem AppLooseWindow { get; } = Check("Loose Window", "Loose Grasshopper windows are not attached to the Rhino window. They will not stay on top of Rhino or move with Rhino, but they can be docked against screen edges.", Settings.LooseWindow, () => Settings.LooseWindow.Value = !Settings.LooseWindow);
    public CheckMenuItem AppRestoreSession { get; } = Check("Reinstate Session", "Reinstate all files that were loaded during the last shutdown, including unsaved changes.", Settings.ReinstateSession, () => Settings.ReinstateSession.Value = !Settings.ReinstateSession);

    public SubMenuItem AppFolders { get; } = Depot("Folders", "Access various folders containing Grasshopper resources.");
    public ButtonMenuItem AppFoldersSettings { get; } = Click("Settings", "Open the folder containing Grasshopper settings files.", () => Folders.ShowDirectoryInOsFileViewer(Folders.SettingsFolder));
    public ButtonMenuItem AppFoldersSnippets { get; } = Click("Snippets", "Open the folder containing the user snippets.", () => Folders.ShowDirectoryInOsFileViewer(Folders.UserSnippetsFolder));
    public ButtonMenuItem AppFoldersSkins { get; } = Click("Skins", "Open the folder containing the canvas skins.", () => Folders.ShowDirectoryInOsFileViewer(Folders.SkinsFolder));
    public ButtonMenuItem AppFoldersUnnamed { get; } = Click("Unnamed Files", "Open the folder containing the unnamed files that were loaded during the most recent shutdown.", () => Folders.ShowDirectoryInOsFileViewer(Folders.UnnamedFilesFolder));
    public ButtonMenuItem AppFoldersResources { get; } = Click("Resources", "Open the folder containing Grasshopper resource files.", () => Folders.ShowDirectoryInOsFileViewer(Folders.ResourcesFolder));
    public ButtonMenuItem AppFoldersDiagnostics { get; } = Click("Diagnostics", "Open the folder containing Grasshopper log files.", () => Folders.ShowDirectoryInOsFileViewer(Folders.DiagnosticsFolder));
    public ButtonMenuItem AppFoldersDocumentation { get; } = Click("Documentation Content", "Open the folder containing Grasshopper documentation files.", () => Folders.ShowDirectoryInOsFileViewer(Folders.DocumentationFolder));
    public ButtonMenuItem AppFoldersDocumentationCache { get; } = Click("Documentation Caches", "Open the folder containing cached documentation resources.", () => Folders.ShowDirectoryInOsFileViewer(Folders.DocumentationCacheFolder));

    public ButtonMenuItem AppPreferences { get; } = Click("Preferences…", "Show the preferences window.", () => RhinoApp.WriteLine("Preferences aren't available yet."));

    public SubMenuItem AppLanguage { get; } = Depot("Language", "Modify the Grasshopper UI language.");
    public ButtonMenuItem AppUserName { get; } = Click("User Name…", "Change your user name.", () => Settings.SetUserName());
    public ButtonMenuItem AppPlugins { get; } = Click("Plugins…", "Show the plugin viewer.", () => RhinoApp.RunScript("GH2Plugins", false));

    public SubMenuItem AppLogging { get; } = Depot("Logging", "Access the logging features.");
    public ButtonMenuItem AppShowLog { get; } = Click("Show Log…", "Show the current log in your default browser.", () => RhinoApp.RunScript("GH2Log", false));
    public ButtonMenuItem AppOpenLog { get; } = Click("Open Log…", "Open an existing log file and show it in your default browser.", () => RhinoApp.RunScript("-GH2Log Browse", false));
    public ButtonMenuItem AppWipeLog { get; } = Click("Wipe Log", "Wipe all records from the current log file.", () => Logger.Clear());
    /// <summary>
    /// The densities are changed only through these handlers, and App.Opening checks the radio that
    /// matches Logger.Density.
    /// </summary>
    public RadioMenuItem AppLoggingDensityNone { get; } = Radio("None", "Disable all logging.", () => Logger.Density = Density.None);
    public RadioMenuItem AppLoggingDensityConcise { get; } = Radio("Concise", "Only log the most important messages.", () => Logger.Density = Density.Concise);
    public RadioMenuItem AppLoggingDensityMiddling { get; } = Radio("Middling", "Log all but the most trivial of messages.", () => Logger.Density = Density.Middling);
    public RadioMenuItem AppLoggingDensityVerbose { get; } = Radio("Verbose", "Log all messages.", () => Logger.Density = Density.Verbose);

    public ButtonMenuItem AppClose { get; } = Click("Close", "Close the Grasshopper window.", () => Editor.Instance.Visible = false);
    #endregion

    #region File
    public SubMenuItem File { get; } = Depot("File");

    /// <summary>
    /// The new document is assigned through the Document setter, which pushes it onto the editor's
    /// document collection.
    /// </summary>
    public ButtonMenuItem FileNew { get; } = Click("New", "Create and load a new file with the default template.", () => Document = Document.NewActiveDocument());
    /// <summary>
    /// An empty or whitespace path means the dialog was dismissed. Access denials get an error
    /// dialog with a suggestion, and other failures the generic one; both are caught here, before
    /// Click's own handler sees them.
    /// </summary>
    public ButtonMenuItem FileOpen { get; } = Click("Open…", "Open an existing file from the disk.", () =>
      {
        try
        {
          string path = DocumentIO.ShowOpenDialog(null, null, null);
          if (string.IsNullOrWhiteSpace(path)) return;
          Editor.Instance.Documents.TryOpenDocument(path, OpenDocumentOptions.Default);
        }
        catch (UnauthorizedAccessException e)
        {
          new Error("File Open Error", e) { Suggestions = "Close whatever program is currently blocking this file, or manually copy the file to a different location." }.ShowModal();
        }
        catch (Exception e)
        {
          Error error = new Error("Unhandled Error", e);
          error.ShowModal();
        }
      });
    public ButtonMenuItem FileExamine { get; } = Click("Examine…", "Examine the contents of a file without loading it.", () => RhinoApp.RunScript("GH2ExamineFile", false));
    public SubMenuItem FileRecent { get; } = Depot("Recent", "View recently used files.");
    public SubMenuItem FileLoaded { get; } = Depot("Loaded", "View currently loaded files.");

    public ButtonMenuItem FileSave { get; } = Click("Save", "Save the currently active file.", SaveLogic);
    /// <summary>
    /// The autosave file is deleted only after a successful save; the window title is updated
    /// either way.
    /// </summary>
    public ButtonMenuItem FileSaveSmall { get; } = Click("Save Small", "Save the currently active file without canvas and viewport captures.", () =>
      {
        DocumentIO io = new DocumentIO(Document);
        if (io.Save(FileContents.Small))
          Document.File.DeleteAutoSaveFile();
        Editor.Instance.UpdateWindowTitle();
      });
    /// <summary>
    /// The nested object initializer stores a fresh canvas thumbnail on the document's file before
    /// saving. The autosave file is deleted before SaveAs runs, whatever its outcome.
    /// </summary>
    public ButtonMenuItem FileSaveAs { get; } = Click("Save As…", "Save the currently active file under a different name.", () =>
      {
        DocumentIO io = new DocumentIO(Document) { Document = { File = { Thumbnail = Canvas.DrawToBitmap() } } };
        io.Document.File.DeleteAutoSaveFile();
        io.SaveAs(FileContents.All);
        Editor.Instance.UpdateWindowTitle();
      });
    public ButtonMenuItem FileSaveAsWithoutUndo { get; } = Click("Save As Without Undo…", "Save the currently active file, minus any undo records, under a different name.", () =>
      {
        DocumentIO io = new DocumentIO(Document) { Document = { File = { Thumbnail = Canvas.DrawToBitmap() } } };
        io.Document.File.DeleteAutoSaveFile();
        // Clears the undo flag, so neither the records nor their stored object state are
        // written.
        FileContents con = FileContents.All & ~FileContents.Undo;
        io.SaveAs(con);
        Editor.Instance.UpdateWindowTitle();
      });
    public ButtonMenuItem FileSaveSelectionAs { get; } = Click("Save Selection…", "Save all selected objects, minus any undo records, to a new file.", () =>
      {
        DocumentIO io = new DocumentIO(Document);
        // The & operators bind tighter than |, so this evaluates as (All without undo records
        // and canvas state) | SelectedObjects.
        FileContents con = FileContents.All & ~FileContents.Undo & ~FileContents.Canvas | FileContents.SelectedObjects;

        io.SaveCopy(con);
      });
    public ButtonMenuItem FileSaveAsSnippet { get; } = Click("Save As Snippet…", "Save the current file as a new snippet.", () =>
      {
        DocumentIO io = new DocumentIO(Document);
        io.SaveSnippet();
      });
    /// <summary>
    /// Writes the whole document through DocumentIO.Export; the Export item is enabled only while
    /// there is a document.
    /// </summary>
    public ButtonMenuItem FileExport { get; } = Click("Export…", "Export the currently active file as some other file format.", () =>
      {
        DocumentIO io = new DocumentIO(Document);
        io.Export(FileContents.All);
      });
    /// <summary>
    /// Does nothing unless the checklist dialog returns true. StripForSpec alters the document
    /// before it is saved, without compression and without captures, under the documentation
    /// examples folder.
    /// </summary>
    public ButtonMenuItem FileSaveExample { get; } = Click("Save Spec…", "Save the current file as a Documentation Example file.", () =>
      {
        var doc = Document;
        if (!new DocumentationFileCheckList(doc).ShowModal()) return;
        DocumentIO.StripForSpec(doc);
        var io = new DocumentIO(doc)
        {
          RootFolder = Documentation.Docs.DefaultFolderStructure?.ExamplesFolder,
          Compression = GrasshopperIO.DataBase.Compression.None
        };

        if (io.Save(FileContents.Small))
          doc.File.DeleteAutoSaveFile();
        Editor.Instance.UpdateWindowTitle();
      });
    public ButtonMenuItem FileSaveCopy { get; } = Click("Save Copy…", "Save a copy of the currently active file.", () =>
      {
        DocumentIO io = new DocumentIO(Document);
        io.SaveCopy(FileContents.All);
        // The copy does not save the active document, so its autosave file is deleted only when
        // the document has no unsaved changes.
        if (!Document.Modified)
          Document.File.DeleteAutoSaveFile();
      });
    /// <summary>
    /// Saves the root of each stack with unsaved changes and deletes its autosave file when the
    /// save succeeds; with no canvas, nothing is saved.
    /// </summary>
    public ButtonMenuItem FileSaveAll { get; } = Click("Save All", "Save all active and inactive files.", () =>
      {
        if (Canvas is null)
          return;
        foreach (DocumentStack stack in Editor.Instance.Documents.Unsaved)
        {
          DocumentIO io = new DocumentIO(stack.Root);
          if (io.Save(FileContents.All))
            stack.Root.File.DeleteAutoSaveFile();
        }
        Editor.Instance.UpdateWindowTitle();
      });
    public SubMenuItem FileSaveMethod { get; } = Depot("Backup Method");
    /// <summary>
    /// The backup choices store a method on the active document's file and do nothing when there is
    /// no document.
    /// </summary>
    public CheckMenuItem FileBackupNone { get; } = Check("No Backup", "Do not back up this file when it is about to be overwritten.", false, () =>
      {
        Document doc = Document;
        if (doc is not null)
          doc.File.BackupMethod = BackupMethod.None;
      });
    public CheckMenuItem FileBackupSame { get; } = Check("Same Folder Backup", "Timestamp this file and keep a copy in the same folder before overwriting it.", false, () =>
      {
        Document doc = Document;
        if (doc is not null)
          doc.File.BackupMethod = BackupMethod.SameFolder;
      });
    public CheckMenuItem FileBackupChild { get; } = Check("Child Folder Backup", "Timestamp this file and keep a copy in a child folder before overwriting it.", false, () =>
      {
        Document doc = Document;
        if (doc is not null)
          doc.File.BackupMethod = BackupMethod.ChildFolder;
      });
    public CheckMenuItem FileBackupCustom { get; } = Check("Custom Folder Backup", "Timestamp this file and copy it to a custom folder before overwriting it.", false, () =>
      {
        Document doc = Document;
        if (doc is not null)
        {
          // The previous method is remembered so it can be restored when no backup folder can be
          // ensured, which leaves the file's setting unchanged on failure.
          BackupMethod mt = doc.File.BackupMethod;
          doc.File.BackupMethod = BackupMethod.UserFolder;
          if (!doc.File.EnsureSaveBackupFolder())
            doc.File.BackupMethod = mt;
        }
      });
    public ButtonMenuItem FileTimeStamp { get; } = Click("Timestamp Format…", "Adjust the timestamp format for backed up files.", () => Document?.File.SpecifyNewTimestampFormat());
    public ButtonMenuItem FileBackupFolder { get; } = Click("Central Folder…", "Specify a new centralised backup folder for all Grasshopper files.", () => Document?.File.PickNewSaveBackupFolder());
    public ButtonMenuItem FileShowInFolder { get; } = Click("Show In Folder…", "Open the directory which contains the currently active file.", () => Folders.ShowDirectoryInOsFileViewer(Document.File.Directory));
    /// <summary>
    /// The initial check state is read from the editor when this property is initialised;
    /// File.Opening refreshes it before each display.
    /// </summary>
    public CheckMenuItem FileNotes { get; } = Check("Notes…", "Show and edit the document notes.", Editor.Instance.ShowNotes, () => Editor.Instance.ShowNotes = !Editor.Instance.ShowNotes);
    public ButtonMenuItem FileCompare { get; } = Click("Compare Files…", "Open and overlay two files to look for differences.", () => RhinoApp.RunScript("GH2FileDifference", false));
    public ButtonMenuItem FileDocumentProperties { get; } = Click("Document Properties…", "Display and edit the properties of the currently active file.", null);
    public ButtonMenuItem FileExportQuickImage { get; } = Click("Export Quick…", "Create a screenshot of the canvas without background.", () =>
      {
        Canvas.Canvas canvas = Canvas;
        if (canvas is null)
          return;
        // Renders at four times the canvas size, so an 800 by 600 canvas gives a 3200 by 2400
        // bitmap; it is saved only if the dialog is confirmed.
        global::Eto.Drawing.Bitmap bmp = canvas.DrawToBitmap(canvas.Width * 4, canvas.Height * 4, false, true, true);
        SaveFileDialog dlg = new SaveFileDialog()
        {
          Title = "Canvas screenshot"
        };
        dlg.Filters.Add(new FileFilter("Image", ".png"));
        if (dlg.ShowDialog(canvas) == DialogResult.Ok)
          bmp.Save(dlg.FileName);
      });
    public ButtonMenuItem FileExportHiResImage { get; } = Click("Export High-Res…", "Create a high resolution image of the canvas.", null);
    public ButtonMenuItem FileDependencyGraph { get; } = Click("Dependency Graph…", "Show the file dependency graph leading up to this document.", () => Document?.Methods.ShowDependencyGraph());
    /// <summary>
    /// A nested document is popped without saving. A modified root document asks Yes, No or Cancel:
    /// Yes saves and aborts the close if the save fails, No closes without saving, and anything
    /// else cancels. A closing root document has its autosave file deleted before it is popped.
    /// </summary>
    public ButtonMenuItem FileClose { get; } = Click("Close File", "Close the currently loaded file.", () =>
      {
        Document document = Document;
        if (document == null) return;

        if (document.Parent != null)
        {
          Editor.Instance.Documents.Pop(document, false);
          return;
        }

        if (document.Modified)
        {
          DialogResult res = MessageBox.Show("File contains unsaved changes. Do you want to save this file prior to closing it?", "Unsaved File", MessageBoxButtons.YesNoCancel, MessageBoxType.Warning, MessageBoxDefaultButton.OK);
          switch (res)
          {
            case DialogResult.Yes:
              DocumentIO io = new DocumentIO(Document);
              if (io.Save(FileContents.All))
                break;
              else
                return;
            case DialogResult.No: break;
            default: return;
          }
        }

        document.File.DeleteAutoSaveFile();
        Editor.Instance.Documents.Pop(document, true);
      });
    #endregion

    #region Edit

    public SubMenuItem Edit { get; } = Depot("Edit");

    public ButtonMenuItem EditUndo { get; } = Click("Undo", "Undo the most recent action.", () => Document?.Undo.Undo());
    public ButtonMenuItem EditRedo { get; } = Click("Redo", "Redo the most recently undone action.", () => Document?.Undo.Redo());
    /// <summary>
    /// Toggles the canvas's undo history display; Edit.Opening mirrors the same flag.
    /// </summary>
    public CheckMenuItem EditHistory { get; } = Check("Undo History", "Navigate the entire undo/redo history.", false, () =>
    {
      if (Canvas is not null)
        Canvas.ShowUndoHistory = !Canvas.ShowUndoHistory;
    });
    /// <summary>
    /// The same key chord is offered to the canvas first, and if the canvas reports it as handled,
    /// the menu stops there. Otherwise the selection is cut to the clipboard chosen by ClipKind,
    /// and a solution starts.
    /// </summary>
    public ButtonMenuItem EditCut { get; } = Click("Cut", "Delete all selected objects and place them in the clipboard.", () =>
      {
        if ((Canvas?.ForwardMenuShortcut(CKey | Keys.X)) ?? false)
          return;
        Document?.Methods.CutSelection(ClipKind);
        Document?.Solution.Start(SolutionMode.Regular);
      });
    public ButtonMenuItem EditCopy { get; } = Click("Copy", "Place a copy of all selected objects in the clipboard.", () =>
      {
        if ((Canvas?.ForwardMenuShortcut(CKey | Keys.C)) ?? false)
          return;
        Document?.Methods.CopySelection(ClipKind);
      });
    /// <summary>
    /// Grasshopper 1 XML on the clipboard is tried first. Otherwise the regular paste offsets the
    /// objects, reconnects their inputs and deselects the previous selection. When neither paste
    /// succeeds, no solution starts.
    /// </summary>
    public ButtonMenuItem EditPaste { get; } = Click("Paste", "Read any objects from the clipboard and paste them into the document.", () =>
      {
        if ((Canvas?.ForwardMenuShortcut(CKey | Keys.V)) ?? false)
          return;

        Document document = Document;
        if (document is null) return;

        if (!document.Methods.PasteGrasshopper1XmlFromClipboard())
        {
          PasteBehaviour behaviour = PasteBehaviour.Offset | PasteBehaviour.ReinstateInputs | PasteBehaviour.DeselectOldObjects;
          if (!document.Methods.PasteFromClipboard(ClipKind, behaviour))
            return;
        }
        document.Solution.Start(SolutionMode.Regular);
      });
    /// <summary>
    /// The exotic variants differ from Paste only in their PasteBehaviour flags: In Place drops
    /// Offset, In Centre uses Centre instead of it, and the wire variants add or remove
    /// ReinstateInputs and ReinstateOutputs. They don't offer the shortcut to the canvas first.
    /// </summary>
    public SubMenuItem EditPasteExotic { get; } = Depot("Paste Exotic");
    public ButtonMenuItem EditPasteInPlace { get; } = Click("Paste in Place", "Read any objects from the clipboard and paste them into the document at their original locations.", () =>
      {
        Document?.Methods.PasteFromClipboard(ClipKind, PasteBehaviour.ReinstateInputs | PasteBehaviour.DeselectOldObjects);
        Document?.Solution.Start(SolutionMode.Regular);
      });
    public ButtonMenuItem EditPasteInCentre { get; } = Click("Paste in Centre", "Read any objects from the clipboard and paste them into the visual centre of the document.", () =>
      {
        Document?.Methods.PasteFromClipboard(ClipKind, PasteBehaviour.Centre | PasteBehaviour.ReinstateInputs | PasteBehaviour.DeselectOldObjects);
        Document?.Solution.Start(SolutionMode.Regular);
      });
    public ButtonMenuItem EditPasteWithWires { get; } = Click("Paste With All Wires", "Paste the objects in the clipboard into the document including all input and output wires.", () =>
      {
        Document?.Methods.PasteFromClipboard(ClipKind, PasteBehaviour.Offset | PasteBehaviour.ReinstateInputs | PasteBehaviour.ReinstateOutputs | PasteBehaviour.DeselectOldObjects);
        Document?.Solution.Start(SolutionMode.Regular);
      });
    public ButtonMenuItem EditPasteWithoutWires { get; } = Click("Paste Without Wires", "Paste the objects in the clipboard into the document without reconnecting any wires.", () =>
      {
        Document?.Methods.PasteFromClipboard(ClipKind, PasteBehaviour.Offset | PasteBehaviour.DeselectOldObjects);
        Document?.Solution.Start(SolutionMode.Regular);
      });
    public ButtonMenuItem EditPasteWithoutInputs { get; } = Click("Paste Without Inputs", "Paste the objects in the clipboard into the document without reconnecting input wires.", () =>
      {
        Document?.Methods.PasteFromClipboard(ClipKind, PasteBehaviour.Offset | PasteBehaviour.ReinstateOutputs | PasteBehaviour.DeselectOldObjects);
        Document?.Solution.Start(SolutionMode.Regular);
      });
    public ButtonMenuItem EditPasteWithoutOutputs { get; } = Click("Paste Without Outputs", "Paste the objects in the clipboard into the document without reconnecting output wires. This is how the regular 'paste' function works.", () =>
      {
        Document?.Methods.PasteFromClipboard(ClipKind, PasteBehaviour.Offset | PasteBehaviour.ReinstateInputs | PasteBehaviour.DeselectOldObjects);
        Document?.Solution.Start(SolutionMode.Regular);
      });
    /// <summary>
    /// The caption is built once, when the property is initialised, for example 'Windows
    /// Clipboard'; clicking flips the GlobalClipboard setting that ClipKind reads.
    /// </summary>
    public CheckMenuItem EditGlobalClipboard { get; } = Check(OperatingSystemName() + " Clipboard", "Use the operating system clipboard shared across all applications.", Settings.GlobalClipboard, () => Settings.GlobalClipboard.Value = !Settings.GlobalClipboard.Value);
    public ButtonMenuItem EditExamineClipboard { get; } = Click("Examine Clipboard…", "Examine the data currently in the clipboard.", () => new ClipboardViewer() { Owner = Editor.Instance }.Show());
    /// <summary>
    /// The forwarded key matches the Delete shortcut assigned per platform in
    /// AssignStandardShortCuts.
    /// </summary>
    public ButtonMenuItem EditDelete { get; } = Click("Delete", "Delete all selected objects and wires.", () =>
      {
        Keys delKey = HostUtils.RunningOnOSX ? Keys.Backspace : Keys.Delete;
        if ((Canvas?.ForwardMenuShortcut(delKey)) ?? false)
          return;
        Document?.Methods.DeleteSelection();
        Document?.Solution.Start(SolutionMode.Regular);
      });
    public ButtonMenuItem EditDeleteData { get; } = Click("Delete Data", "Delete all persistent data in all selected objects.", () =>
      {
        Document?.Methods.DeleteSelectionData();
        Document?.Solution.Start(SolutionMode.Regular);
      });

    public ButtonMenuItem EditSelectAll { get; } = Click("Select All", "Select all objects in the document.", () => Document?.Methods.SelectAll());
    public ButtonMenuItem EditDeselectAll { get; } = Click("Deselect All", "Deselect all objects and wires in the document.", () => Document?.Methods.DeselectAll());
    public ButtonMenuItem EditInvertSelection { get; } = Click("Invert Selection", "Invert the selection state of all objects in the document.", () => Document?.Methods.InvertSelection());
    public SubMenuItem EditSelectionFilter { get; } = Depot("Selection Filters");
    /// <summary>
    /// The three filters toggle the canvas's window-selection flags, which Edit.Opening mirrors
    /// each time the menu opens.
    /// </summary>
    public CheckMenuItem EditSelectObjects { get; } = Check("Objects", "Include objects in window selections.", false, () => Canvas.WindowSelectObjects = !Canvas.WindowSelectObjects);
    public CheckMenuItem EditSelectGroups { get; } = Check("Groups", "Include groups in window selections.", false, () => Canvas.WindowSelectGroups = !Canvas.WindowSelectGroups);
    public CheckMenuItem EditSelectWires { get; } = Check("Wires", "Include wires in window selections.", false, () => Canvas.WindowSelectWires = !Canvas.WindowSelectWires);

    public ButtonMenuItem EditGroup { get; } = Click("Group", "Create a group containing all selected objects.", () => Document?.Methods.GroupSelection());
    /// <summary>
    /// Edit.Opening enables Chain only when the selection forms a linear run; Cluster, below, needs
    /// a concave or disjoint subset topology.
    /// </summary>
    public ButtonMenuItem EditChain { get; } = Click("Chain", "Chain the selected components into a single object.", () =>
      {
        Document document = Document;
        if (document is null) return;
        document.Methods.ChainSelection();
        document.Solution.Start(SolutionMode.Regular);
      });
    public ButtonMenuItem EditCluster { get; } = Click("Cluster", "Create a cluster of the of the current selection.", () =>
      {
        Document document = Document;
        document?.Methods.ClusterSelection();
        document?.Solution.Start(SolutionMode.Regular);
      });
    public ButtonMenuItem EditInsert { get; } = Click("Insert", "This doesn't work yet...", () => RhinoApp.WriteLine("This doesn't work yet..."));
    #endregion

    #region View
    public SubMenuItem View { get; } = Depot("View");

    /// <summary>
    /// Setting-bound checks: clicking flips the setting, and View.Opening reads it back.
    /// </summary>
    public CheckMenuItem ViewDarkMode { get; } = Check("Dark Mode", "Toggle the canvas theme between light and dark mode.", Settings.DarkMode);
    public CheckMenuItem ViewTransitions { get; } = Check("Transitions", "Enable animated transitions in the User Interface.", Settings.Animations);
    public SubMenuItem ViewSkin { get; } = Depot("Skin", "Choose, edit, import or export the canvas skin.");

    public ButtonMenuItem ViewSkinEdit { get; } = Click("Edit…", "Edit the colours and shapes of the canvas skin.", () => Skinning.SkinEditorForm.Open());
    public ButtonMenuItem ViewSkinImport { get; } = Click("Import…", "Copy a skin file into the skins folder and use it.", ImportSkin);
    public ButtonMenuItem ViewSkinExport { get; } = Click("Export…", "Save the current canvas skin to a file.", ExportSkin);

    public CheckMenuItem ShowObscure { get; } = Check("Show Obscure", "Show obscure components directly on the main panels.", Settings.ShowObscure, () => Settings.ShowObscure.Value = !Settings.ShowObscure);
    public CheckMenuItem ViewLabels { get; } = Check("Show Labels", "Draw labels alongside objects with additional information.", Settings.CanvasDrawLabels);
    public CheckMenuItem ViewLabelsAbove { get; } = Check("Draw Above", "Draw the labels above the objects.", Settings.CanvasLabelAbove);
    public CheckMenuItem ViewLabelName { get; } = Check("Object Name", "Include the object name in the label.", Settings.CanvasLabelName);
    public CheckMenuItem ViewLabelPlugin { get; } = Check("Object Plugin", "Include the object plugin in the label.", Settings.CanvasLabelPlugin);
    public CheckMenuItem ViewLabelProfiler { get; } = Check("Object Performance", "Include the object runtime performance in the label.", Settings.CanvasLabelProfiler);
    public CheckMenuItem ViewLabelProfilerSlow { get; } = Check("Slow Objects Only", "Omit fast objects from the label.", Settings.CanvasLabelSlowOnly);

    public CheckMenuItem ViewIcons { get; } = Check("Show Icons", "Show component icons instead of their names.", Settings.CanvasShowIcons);
    public CheckMenuItem ViewFullNames { get; } = Check("Show Full Names", $"Show the full names of parameters.{Environment.NewLine}Note that you cannot edit the names in this mode.", Settings.CanvasDrawFullNames);
    public CheckMenuItem ViewHints { get; } = Check("Show Hints", $"Show hints and tips for newly dropped objects.", Settings.CanvasHints);
    public CheckMenuItem ViewMessages { get; } = Check("Show Messages", $"Show symbols on objects containing warnings or error messages.", Settings.CanvasMessages);

    public CheckMenuItem ViewTooltip { get; } = Check("Show Tooltips", "Show Grasshopper tooltips when hovering over UI elements.", Settings.TooltipEnabled, () => Settings.TooltipEnabled.Value = !Settings.TooltipEnabled);

    public CheckMenuItem ViewFrameDiagnostics { get; } = Check("Redraw Diagnostics", $"Show canvas repaint statistics in the top left corner of the canvas.{Environment.NewLine}A frame counter which keeps climbing while the canvas is idle indicates a runaway redraw loop.", Settings.CanvasFrameDiagnostics);
    public MenuItem ViewGridDuration { get; } = Label("Grid Drawing");
    public MenuItem ViewWireDuration { get; } = Label("Wire Drawing");
    public MenuItem ViewTextDuration { get; } = Label("Text Drawing");
    public MenuItem ViewIconDuration { get; } = Label("Icon Drawing");
    public MenuItem ViewShapeDuration { get; } = Label("Shape Drawing");
    public MenuItem ViewLayoutDuration { get; } = Label("Layout Duration");
    public MenuItem ViewTotalDuration { get; } = Label("Total Frame Time");
    #endregion

    #region Display
    public SubMenuItem Display { get; } = Depot("Display");

    /// <summary>
    /// Each display toggle flips a flag on the active document's display and then invalidates the
    /// status bar, so its indicators can redraw.
    /// </summary>
    public CheckMenuItem DisplayDisplay { get; } = Check("Display", "Enable the display for the currently loaded document.", false, () =>
      {
        Document document = Document;
        if (document != null)
          document.Display.Enabled = !document.Display.Enabled;

        Editor.Instance?.StatusBar.InvalidateSafe();
      });
    public CheckMenuItem DisplayWires { get; } = Check("Display Wires", "Enable the wire drawing for the document display. Wires include all curves, edges, points and other non-shaded objects.", false, () =>
      {
        Document document = Document;
        if (document != null)
          document.Display.DrawWires = !document.Display.DrawWires;

        Editor.Instance?.StatusBar.InvalidateSafe();
      });
    public CheckMenuItem DisplayMeshes { get; } = Check("Display Meshes", "Enable the mesh drawing for the document display. Meshes include all shaded surface objects.", false, () =>
      {
        Document document = Document;
        if (document != null)
          document.Display.DrawMeshes = !document.Display.DrawMeshes;

        Editor.Instance?.StatusBar.InvalidateSafe();
      });
    /// <summary>
    /// Flips the global shader setting and asks Rhino's active document to redraw.
    /// </summary>
    public CheckMenuItem DisplayNewShader { get; } = Check($"New Shader", "Draw meshes with the new shader for Grasshopper 2.", false, () =>
    {
      Settings.DisplayNewShader.Value = !Settings.DisplayNewShader.Value;
      Rhino.RhinoDoc.ActiveDoc.RedrawAndReturnImmediately();
    });
    /// <summary>
    /// The show and hide commands refresh the document display only when the method reports at
    /// least one object changed.
    /// </summary>
    public ButtonMenuItem DisplayHideSelected { get; } = Click("Hide Selected", "Hide the 3D display of all selected objects.", () =>
      {
        Document document = Document;
        if (document != null && document.Methods.HideSelected() > 0)
          Document?.Display.UpdateDisplay();
      });
    public ButtonMenuItem DisplayShowSelected { get; } = Click("Show Selected", "Show the 3D display of all selected objects.", () =>
      {
        Document document = Document;
        if (document != null && document.Methods.ShowSelected() > 0)
          Document?.Display.UpdateDisplay();
      });
    public ButtonMenuItem DisplayToggleSelected { get; } = Click("Toggle Selected", "Toggle the show/hide 3D display state of all selected objects.", () =>
      {
        Document document = Document;
        if (document != null && document.Methods.ToggleDisplaySelected() > 0)
          Document?.Display.UpdateDisplay();
      });
    /// <summary>
    /// Only Selected flips the document's display flag and repaints the canvas.
    /// </summary>
    public CheckMenuItem DisplayOnlySelected { get; } = Check("Only Selected", "Only draw the shapes of selected objects, regardless of their show/hide state. Selected objects are drawn in standard rather than selected colours.", false, () =>
      {
        Document document = Document;
        if (document != null)
          document.Display.OnlySelected = !document.Display.OnlySelected;

        Canvas.Invalidate();
      });
    /// <summary>
    /// Opens the guise editor on the current user default, and every GuisesChanged event stores the
    /// edited set as the new user default.
    /// </summary>
    public ButtonMenuItem DisplaySettings { get; } = Click("Display Settings…", "Show the display settings.", () =>
      {
        GuiseEditorForm.Show(Grasshopper2.Display.Defaults.UserDefault, Editor.Instance).GuisesChanged +=
          (_, ms) => Grasshopper2.Display.Defaults.UserDefault = ms;
      });
    public ButtonMenuItem DisplayAnimation { get; } = Click("Animations…", "Show the animation editor.", () =>
      {
        // Null-tests and captures the document in one pattern; with no document, the editor isn't
        // shown.
        if (Document is not { } doc) return;
        Grasshopper2.Animation.AnimationForm.ShowAnimation(doc, null);
      });

    public SubMenuItem DisplayRules { get; } = Depot("Display Rules");
    /// <summary>
    /// Holds the single open rule editor. A second click while one is open does nothing, and the
    /// Closing handler clears the field so a new one can be opened; DisplayRules.Opening checks the
    /// entry while it is set.
    /// </summary>
    private static DisplayRuleEditor _ruleEditor;
    public CheckMenuItem DisplayRuleEditor { get; } = Check("Rule Editor…", "Show the display rules editor.", false, () =>
      {
        if (_ruleEditor is not null)
          return;

        _ruleEditor = new DisplayRuleEditor(Canvas);
        _ruleEditor.Closing += (sender, e) => _ruleEditor = null;
        _ruleEditor.Owner = Editor.Instance;
        _ruleEditor.Show();
      });

    public SubMenuItem DisplayFrameThrottling { get; } = Depot("Framerate Throttling", "Display framerate limit in dynamic displays");
    /// <summary>
    /// None stores TimeSpan.MaxValue. The other options store the DocumentDisplay constants that
    /// DisplayFrameThrottling.Opening compares against.
    /// </summary>
    public CheckMenuItem DisplayThrottlingNone { get; } = Check("None", "Disable display throttling. Viewport updates take as long as they have to.", false, () =>
      {
        Document document = Document;
        if (document is not null)
          document.Display.Throttling = TimeSpan.MaxValue;
      });
    public CheckMenuItem DisplayThrottlingSlow { get; } = Check("Slow (1fps)", "Viewport updates degrade below one frame per second.", false, () =>
      {
        Document document = Document;
        if (document is not null)
          document.Display.Throttling = DocumentDisplay.ThrottlingSlow;
      });
    public CheckMenuItem DisplayThrottlingMild { get; } = Check("Mild (10fps)", "Viewport updates degrade below ten frames per second.", false, () =>
      {
        Document document = Document;
        if (document is not null)
          document.Display.Throttling = DocumentDisplay.ThrottlingMild;
      });
    public CheckMenuItem DisplayThrottlingFast { get; } = Check("Fast (30fps)", "Viewport updates degrade below thirty frames per second.", false, () =>
      {
        Document document = Document;
        if (document is not null)
          document.Display.Throttling = DocumentDisplay.ThrottlingFast;
      });

    #endregion

    #region Solver

    public SubMenuItem Solver { get; } = Depot("Solver");
    public ButtonMenuItem SolverCompute { get; } = Click("Compute", "Start a new solution to compute all stale objects.", () => Document?.Solution.Start(SolutionMode.Regular));
    /// <summary>
    /// Expires every object first, so the solution recomputes all of them and not just stale ones.
    /// </summary>
    public ButtonMenuItem SolverRecompute { get; } = Click("Recompute", "Start a new solution to forcibly recompute all objects.", () =>
      {
        Document?.Objects.ExpireAll();
        Document?.Solution.Start(SolutionMode.Regular);
      });
    public SubMenuItem SolverDelayPeriod { get; } = Depot("Delay Period");
    /// <summary>
    /// These delay values must match the exact values that SolverDelayPeriod.Opening compares
    /// against.
    /// </summary>
    public CheckMenuItem SolverDelayShort { get; } = Check("Short (50ms)", "Only 50 milliseconds are allowed to elapse before a new solution interrupts a running one.", false, () => Settings.DelayPeriod.Value = 50);
    public CheckMenuItem SolverDelayMedium { get; } = Check("Medium (200ms)", "Only 200 milliseconds are allowed to elapse before a new solution interrupts a running one.", false, () => Settings.DelayPeriod.Value = 200);
    public CheckMenuItem SolverDelayLong { get; } = Check("Long (500ms)", "Half a second is allowed to elapse before a new solution interrupts a running one.", false, () => Settings.DelayPeriod.Value = 500);

    public SubMenuItem SolverValidationTools { get; } = Depot("Validation Tools");
    /// <summary>
    /// Expires everything and runs a solution in ValidatingSafe mode, as the tooltip describes.
    /// </summary>
    public ButtonMenuItem SolverValidate { get; } = Click("Validate Input Data", "Forcibly recompute all objects while validating the immutability of the inputs. This is a debugging feature which may help find components that modify shared data.", () =>
      {
        Document?.Objects.ExpireAll();
        Document?.Solution.Start(SolutionMode.ValidatingSafe);
      });
    /// <summary>
    /// After flipping the setting, all objects are expired and recomputed so every component runs
    /// under the new setting.
    /// </summary>
    public CheckMenuItem SolverDuplicate { get; } = Check("Duplicate Input Data", "Forcibly duplicate all component input data to prevent immutability violations from spreading to neighbouring components. This is a debugging feature which may help find components that modify shared data.", false, () =>
      {
        Settings.DuplicateInputs.Value = !Settings.DuplicateInputs.Value;
        Document?.Objects.ExpireAll();
        Document?.Solution.Start(SolutionMode.Regular);
      });
    /// <summary>
    /// Passes no context, so each object bakes with its own stored patterns.
    /// </summary>
    public ButtonMenuItem SolverBakeSelected { get; } = Click("Bake Selected", "Bake all selected objects using their custom attributes.", () => BakeSelected());
    /// <summary>
    /// Empty process name and Guid.Empty are placeholders; BakeSelected gives each object a copy of
    /// this context with its own instance id.
    /// </summary>
    public ButtonMenuItem SolverBakeDefault { get; } = Click("Bake Default", "Bake all selected objects using default attributes.", () => BakeSelected(new BakeContext(string.Empty, Guid.Empty, RhinoDoc.ActiveDoc, null, default(UserPattern), new MetaPattern(true, false))));
    /// <summary>
    /// Flips viewport dragging on the canvas and refreshes the status bar; nothing happens without
    /// a canvas.
    /// </summary>
    public CheckMenuItem SolverDrag { get; } = Check("Drag Shapes", $"Drag persistent shape data around in the Rhino viewports.", false, () =>
      {
        if (Canvas is null)
          return;
        Canvas.ViewportDragging = !Canvas.ViewportDragging;
        Editor.Instance?.StatusBar.InvalidateSafe();
      });

    /// <summary>
    /// After flipping the flag, a full reference update re-evaluates the referenced Rhino shapes
    /// under the new setting.
    /// </summary>
    public CheckMenuItem SolverRetain { get; } = Check("Retain References", "Preserve the last known state of referenced Rhino shapes when the source objects are no longer available in the currently loaded 3dm model.", false, () =>
      {
        Document document = Document;
        if (document != null)
        {
          document.References.RetainMissingReferences = !document.References.RetainMissingReferences;
          document.References.TriggerFullUpdate();
        }
      });
    public ButtonMenuItem SolverConversions { get; } = Click("Conversion Graph", "Show a diagram of all the defined type conversions.", ConversionServer.ShowDiagram);
    public SubMenuItem SolverMeritLevel { get; } = Depot("Warning Threshold");
    /// <summary>
    /// Thresholds are stored as numbers 1 (Fair) to 5 (None), matched exactly by
    /// SolverMeritLevel.Opening.
    /// </summary>
    public CheckMenuItem SolverMeritFair { get; } = Check("Fair", "Conversions deemed 'fair' or worse will generate warnings. This is not recommended as fair data conversions are expected during normal use.", false, () => Settings.MeritWarning.Value = 1);
    public CheckMenuItem SolverMeritPlausible { get; } = Check("Plausible", "Conversions deemed 'plausible' or worse will generate warnings. This is a pretty strict threshold to pick.", false, () => Settings.MeritWarning.Value = 2);
    public CheckMenuItem SolverMeritStrange { get; } = Check("Strange", "Conversions deemed 'strange' or worse will generate warnings. This is a sensible threshold for warnings.", false, () => Settings.MeritWarning.Value = 3);
    public CheckMenuItem SolverMeritWeird { get; } = Check("Weird", "Only conversions deemed 'weird' will generate warnings. Only use this you're fully fluent in Grasshopper type conversion behaviour.", false, () => Settings.MeritWarning.Value = 4);
    public CheckMenuItem SolverMeritZilch { get; } = Check("None", "No conversions, no matter how exotic, will generate warnings.", false, () => Settings.MeritWarning.Value = 5);

    #endregion

    #region Help
    public SubMenuItem Help { get; } = Depot("Help");
    public ButtonMenuItem HelpDocumentation { get; } = Click("Documentation…", "Show a documentation browser.", () => RhinoApp.RunScript("GH2Docs", false));
    public CheckMenuItem HelpAutomaticSpecs { get; } = Check("Automatic Content", "Include automatically generated content in the documentation.", false, () => Settings.AutomaticDocumentationContent.Value = !Settings.AutomaticDocumentationContent.Value);
    /// <summary>
    /// Failures while editing the custom documentation folders are swallowed.
    /// </summary>
    public ButtonMenuItem HelpCustomFolders { get; } = Click("Custom Folders…", "Add or remove custom folders with documentation content.", () =>
    {
      try
      {
        Folders.EditCustomDocumentationFolders();
      }
      catch
      {
      }
    });
    /// <summary>
    /// Deletes the files under the documentation cache folder; Help.Opening disables this when it
    /// counts zero files.
    /// </summary>
    public ButtonMenuItem HelpWipeCaches { get; } = Click("Wipe Caches", "Wipe all documentation image caches.", () =>
      {
        try
        {
          WipeFolder(Folders.DocumentationCacheFolder);
        }
        catch
        {
        }
      });
    public ButtonMenuItem HelpTutorials { get; } = Click("Tutorials…", "Show the Grasshopper tutorial browser.", null);
    public ButtonMenuItem HelpDiscourse { get; } = Click("Discourse Forum…", "Open the TelteRa support discourse forum.", () => Folders.ShowUrlInOsBrowser("https://forum.example/c/serengeti/grasshopper2/75"));

    /// <summary>
    /// The check state starts from the documentation browser's visibility, and the click handler is
    /// passed as a method group.
    /// </summary>
    public CheckMenuItem HelpBrowseContent { get; } = Check("Browse Unfinished Content…", "Show all existing unfinished term, spec and topic files.", Documentation.Docs.BrowserVisible, Documentation.Docs.BrowseDocumentationContent);
    public ButtonMenuItem HelpNewTerm { get; } = Click("Add Term…", "Create a new glossary term for the documentation.", Documentation.Docs.CreateNewTermFile);
    public ButtonMenuItem HelpNewSpec { get; } = Click("Add Spec…", "Create a new component specification for the documentation.", () => Documentation.Docs.CreateNewSpecFile(true));
    public ButtonMenuItem HelpNewTopic { get; } = Click("Add Topic…", "Create a new in-depth topic for the documentation.", Documentation.Docs.CreateNewTopicFile);

    /// <summary>
    /// Cuts the last four characters off the chosen path, so 'a.png' produces 'a.jpg' for colour
    /// and 'a.alpha.jpg' for alpha; errors are logged, not shown.
    /// </summary>
    public ButtonMenuItem HelpSplitImage { get; } = Click("Split Image…", "Split a *.png image into a colour jpeg and an alpha jpeg.", () =>
      {
        var file = new OpenFileDialog() { Title = "Image to split", MultiSelect = false };
        file.Filters.Add(new FileFilter("Image", ".png"));
        if (file.Show() != DialogResult.Ok)
          return;

        try
        {
          string colourPath = $"{file.FileName.Substring(0, file.FileName.Length - 4)}.jpg";
          string alphaPath = $"{file.FileName.Substring(0, file.FileName.Length - 4)}.alpha.jpg";
          file.FileName.SaveImageToColourAndAlphaFiles(colourPath, alphaPath);
        }
        catch (Exception e)
        {
          Logger.Add(e);
        }
      });

    /// <summary>
    /// Opens a document file without making it current, suggests its folder for the PNG, and paints
    /// its objects' attribute bounds on a transparent background; errors are logged.
    /// </summary>
    public ButtonMenuItem HelpDrawFile { get; } = Click("Draw File…", "Draw a *.ghz file to a bitmap.", () =>
      {
        try
        {
          DocumentIO io = new DocumentIO(null);
          if (!io.Open())
            return;

          var file = new SaveFileDialog()
          {
            Title = "Location of image file.",
            Directory = new Uri(Path.GetDirectoryName(io.Document.File.Path)),
          };
          file.Filters.Add(new FileFilter("Portable Network Graphics", ".png"));
          if (file.Show() != DialogResult.Ok)
            return;

          var bounds = io.Document.Objects.AttributeBounds.ToRectangle();
          Documentation.Painter.PaintFilePreview(io.Document, file.FileName, bounds, global::Eto.Drawing.Colors.Transparent, false);
        }
        catch (Exception e)
        {
          Logger.Add(e);
        }
      });

    /// <summary>
    /// Attaches or detaches the white-background handler according to the static flag, keeping
    /// exactly one subscription while the mode is on, and then repaints the canvas.
    /// </summary>
    public CheckMenuItem HelpScreenShotMode { get; } = Check("Screenshot Mode", "Use a white background for the canvas to aid screenshot quality.", _screenShotMode, () =>
      {
        if (_screenShotMode)
        {
          Canvas.AfterPaintBackground -= ScreenShotModeHandler;
          _screenShotMode = false;
        }
        else
        {
          Canvas.AfterPaintBackground += ScreenShotModeHandler;
          _screenShotMode = true;
        }
        Canvas.Invalidate();
      });
    #endregion

    #endregion
  }
}
