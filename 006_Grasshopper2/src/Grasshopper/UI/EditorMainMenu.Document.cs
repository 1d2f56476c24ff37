/*
 * Builds the editor's main menu bar and connects each menu command to the active document, its
 * canvas, the settings store or a host command run through RhinoApp. Items are created as property
 * initialisers through small factory helpers (Click, Check, Radio, Depot, Label), which wrap every
 * handler in error handling. The constructor then arranges the items into submenus, assigns
 * keyboard shortcuts, and records the English text of each property-backed item so the menu can be
 * translated and later restored. Each top-level submenu refreshes its checked and enabled states
 * from the current document in its Opening handler, and re-enables everything in its Closing
 * handler. The active document is reached through the static Canvas and Document properties, so
 * most handlers do nothing when there is no editor, canvas or document.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Bake;
using Grasshopper.Diagnostics;
using Grasshopper.Doc;
using Grasshopper.Documentation;
using Grasshopper.Extensions;
using Grasshopper.Localisation;
using Grasshopper.Preview;
using Grasshopper.Preview.UI;
using Grasshopper.Undo;
using Grasshopper.UI.Canvas;
using Grasshopper.UI.ErrorFeedback;
using Grasshopper.UI.Preview;
using Rhino;
using Rhino.Runtime;

namespace Grasshopper.UI
{
  /// <summary>
  /// Contains all the menu elements for the main Grasshopper menu bar.
  /// </summary>
  public sealed class EditorMainMenu : MenuBar
  {
    /// <summary>
    /// Modifier used for the standard shortcuts: the Application (Command) key on macOS and Control
    /// elsewhere. AssignStandardShortCuts combines it with letter keys, so Ctrl+S on one platform
    /// becomes Command+S on the other.
    /// </summary>
    readonly Keys CKey = HostUtils.RunningOnOSX ? Keys.Application : Keys.Control;

    #region Main items

    #region App *

      /// <summary>
      /// Top-level application submenu. CreateAppLayout fills it, and the Language child is rebuilt
      /// every time this menu opens and emptied when it closes.
      /// </summary>
      public SubMenuItem App { get; } = Depot("Grasshopper");
        public ButtonMenuItem AppAbout { get; } = Click("About…", "Show the Grasshopper banner.", () => RhinoApp.RunScript("G2Banner", false));
        public ButtonMenuItem AppCheckForUpdates { get; } = Click("Check for Updates…", "Check for a newer version of Grasshopper.", () => RhinoApp.RunScript("-_PackageManager", false));
        /// <summary>
        /// The initial check state comes from the sandbox setting when the menu is built. The
        /// handler only flips the setting, and the App Opening handler copies the setting back into
        /// Checked so the mark matches.
        /// </summary>
        public CheckMenuItem AppSandBox { get; } = Check("Sandbox Mode", "While in Sandbox mode, changes to settings will not become persistent, and file overwrites and expressions require permission.", Settings.SandBox, () => Settings.SandBox = !Settings.SandBox);
        /// <summary>
        /// Only groups the four folder shortcuts below. Each of them opens its folder in the
        /// operating system's file viewer.
        /// </summary>
        public SubMenuItem AppFolders { get; } = Depot("Folders", "Access various folders containing Grasshopper resources.");
          public ButtonMenuItem AppFoldersSettings { get; } = Click("Settings", "Open the folder containing Grasshopper settings files.", () => Folders.ShowDirectoryInOsFileViewer(Folders.SettingsFolder));
          public ButtonMenuItem AppFoldersResources { get; } = Click("Resources", "Open the folder containing Grasshopper resource files.", () => Folders.ShowDirectoryInOsFileViewer(Folders.ResourcesFolder));
          public ButtonMenuItem AppFoldersDiagnostics { get; } = Click("Diagnostics", "Open the folder containing Grasshopper log files.", () => Folders.ShowDirectoryInOsFileViewer(Folders.DiagnosticsFolder));
          public ButtonMenuItem AppFoldersDocumentation { get; } = Click("Documentation", "Open the folder containing Grasshopper documentation files.", () => Folders.ShowDirectoryInOsFileViewer(Folders.ResourceFolder(ResourceFolder.Documentation)));
        /// <summary>
        /// Only writes a line to the Rhino command line. No preferences window is shown.
        /// </summary>
        public ButtonMenuItem AppPreferences { get; } = Click("Preferences…", "Show the preferences window.", () => RhinoApp.WriteLine("Preferences aren't available yet."));
        public SubMenuItem AppLanguage { get; } = Depot("Language", "Modify the Grasshopper UI language.");
        public ButtonMenuItem AppUserName { get; } = Click("User Name…", "Change your user name.", () => Settings.SetUserName());
        public ButtonMenuItem AppPlugins { get; } = Click("Plugins…", "Show the plug-in viewer.", () => RhinoApp.RunScript("G2PluginViewer", false));
        public SubMenuItem AppLogging { get; } = Depot("Logging", "Access the logging features.");
          public ButtonMenuItem AppShowLog { get; } = Click("Show Log…", "Show the current log in your default browser.", () => RhinoApp.RunScript("G2Log", false));
          public ButtonMenuItem AppOpenLog { get; } = Click("Open Log…", "Open an existing log file and show it in your default browser.", () => RhinoApp.RunScript("-G2Log Browse", false));
          public ButtonMenuItem AppWipeLog { get; } = Click("Wipe Log", "Wipe all records from the current log file.", () => Logger.Clear());
          /// <summary>
          /// The four density items behave as a radio group. Each one assigns Logger.Density, and
          /// the App Opening handler recomputes Checked for all four from Logger.Density, so only
          /// the current density is marked.
          /// </summary>
          public RadioMenuItem AppLoggingDensityNone { get; } = Radio("None", "Disable all logging.", () => Logger.Density = Density.None);
          public RadioMenuItem AppLoggingDensityConcise { get; } = Radio("Concise", "Only log the most important messages.", () => Logger.Density = Density.Concise);
          public RadioMenuItem AppLoggingDensityMiddling { get; } = Radio("Middling", "Log all but the most trivial of messages.", () => Logger.Density = Density.Middling);
          public RadioMenuItem AppLoggingDensityVerbose { get; } = Radio("Verbose", "Log all messages.", () => Logger.Density = Density.Verbose);
        /// <summary>
        /// Only hides the editor window. Nothing is saved and no document is closed.
        /// </summary>
        public ButtonMenuItem AppClose { get; } = Click("Close", "Close the Grasshopper window.", () => Editor.Instance.Visible = false);

        #region App event handlers

          /// <summary>
          /// Closing handler shared by every top-level submenu. It walks the item tree recursively
          /// and enables each item that is not a separator, undoing any disabling an Opening
          /// handler applied. For a leaf item the as-cast yields null, and the pattern check at the
          /// top ends that branch of the recursion.
          /// </summary>
          void EnableAllItems(object sender, EventArgs e)
          {
            if (sender is SubMenuItem sub)
              foreach (var item in sub.Items)
                if (!(item is SeparatorMenuItem))
                {
                  item.Enabled = true;
                  EnableAllItems(item as SubMenuItem, e);
                }
          }

        #endregion

      #endregion

      #region File *

        /// <summary>
        /// File submenu. CreateFileLayout arranges it, and its Opening handler enables or disables
        /// the items according to the active document.
        /// </summary>
        public SubMenuItem File { get; } = Depot("File");

        #region File menu items

          /// <summary>
          /// Assigning the static Document property pushes the new document onto the canvas
          /// document stack, which makes it the active document.
          /// </summary>
          public ButtonMenuItem FileNew { get; } = Click("New", "Create and load a new file with the default template.", () => Document = Document.NewActiveDocument());
          public ButtonMenuItem FileOpen { get; } = Click("Open…", "Open an existing file from the disk.", () =>
          {
            // A null or whitespace path means the dialog returned nothing, and the command ends
            // quietly. Loading goes through the canvas, so without a canvas nothing happens.
            try
            {
              string path = DocumentIO.ShowOpenDialog();
              if (string.IsNullOrWhiteSpace(path)) return;
              Canvas?.TryLoadDocument(path);
            }
            catch (UnauthorizedAccessException ex)
            {
              // This clause must stay above the general Exception clause, because C# uses the
              // first catch that matches. Access errors get a dialog with a suggestion, and
              // everything else falls through to the generic error dialog below.
              var msg = new Error("File Open Error", ex) { Suggestions = "Close whatever program is currently blocking this file, or manually copy the file to a different location." };
              msg.ShowModal();
            }
            catch (Exception ex)
            {
              var msg = new Error("Unhandled Error", ex);
              msg.ShowModal();
            }
          });

          public ButtonMenuItem FileExamine { get; } = Click("Examine…", "Examine the contents of a file without loading it.", () => RhinoApp.RunScript("G2ExamineFile", false));

          /// <summary>
          /// Recent and Loaded start empty. Their Opening handlers in CreateFileLayout fill them,
          /// and their Closed handlers empty them again.
          /// </summary>
          public SubMenuItem FileRecent { get; } = Depot("Recent", "View recently used files.");
          public SubMenuItem FileLoaded { get; } = Depot("Loaded", "View currently loaded files.");

          /// <summary>
          /// Only a successful save clears the modified flag and deletes the autosave file. The
          /// window title is refreshed either way, so it always reflects the current modified
          /// state.
          /// </summary>
          public ButtonMenuItem FileSave { get; } = Click("Save", "Save the currently active file.", () =>
          {
            var io = new DocumentIO(Document);
            if (io.Save(FileContents.All))
            {
              Document.Unmodify();
              Document.File.DeleteAutoSaveFile();
            }

            Editor.Instance.UpdateWindowTitle();
          });

          /// <summary>
          /// Same sequence as Save, but with FileContents.Small, which the tooltip describes as
          /// leaving out the canvas and viewport captures.
          /// </summary>
          public ButtonMenuItem FileSaveSmall { get; } = Click("Save Small", "Save the currently active file without canvas and viewport captures.", () =>
          {
            var io = new DocumentIO(Document);
            if (io.Save(FileContents.Small))
            {
              Document.Unmodify();
              Document.File.DeleteAutoSaveFile();
            }

            Editor.Instance.UpdateWindowTitle();
          });

          /// <summary>
          /// Unlike Save, this deletes the autosave file before the dialog is shown. Unmodify runs
          /// only when SaveAs reports success.
          /// </summary>
          public ButtonMenuItem FileSaveAs { get; } = Click("Save As…", "Save the currently active file under a different name.", () =>
          {
            var io = new DocumentIO(Document);
            Document.File.DeleteAutoSaveFile();
            if (io.SaveAs(FileContents.All))
            {
              Document.Unmodify();
            }

            Editor.Instance.UpdateWindowTitle();
          });

          public ButtonMenuItem FileSaveSelectionAs { get; } = Click("Save Selection…", "Save all selected objects, minus any undo records, to a new file.", () =>
          {
            var io = new DocumentIO(Document);
            // The flags start from everything, then drop undo records and runtime data and add the
            // selected-objects flag. SaveCopy writes a separate file, and the active document is
            // not marked unmodified afterwards.
            FileContents flags = FileContents.All;
            flags &= ~FileContents.UndoRecords;
            flags &= ~FileContents.RuntimeData;
            flags |= FileContents.SelectedObjects;
            io.SaveCopy(flags);
          });

          public ButtonMenuItem FileExport { get; } = Click("Export…", "Export the currently active file as some other file format.", () =>
          {
            // Exports with every content flag. The document's modified state and autosave file are
            // left untouched.
            var io = new DocumentIO(Document);
            io.Export(FileContents.All);
          });

          public ButtonMenuItem FileSaveCopy { get; } = Click("Save Copy…", "Save a copy of the currently active file.", () =>
          {
            var io = new DocumentIO(Document);
            io.SaveCopy(FileContents.All);
            // The copy does not save the active document, so its autosave file is deleted only
            // when the document has no unsaved changes.
            if (!Document.Modified)
              Document.File.DeleteAutoSaveFile();
          });

          /// <summary>
          /// Saves every document on the canvas stack, not just the active one. Unmodified
          /// documents and documents whose save fails are skipped, so only documents that were
          /// actually written are unmodified and lose their autosave file. The window title is
          /// updated once, after the loop.
          /// </summary>
          public ButtonMenuItem FileSaveAll { get; } = Click("Save All", "Save all active and inactive files.", () =>
          {
            if (Canvas is null)
              return;

            foreach (Document file in Canvas.DocumentStack.All)
            {
              if (!file.Modified)
                continue;

              var io = new DocumentIO(file);
              if (!io.Save(FileContents.All))
                continue;

              file.Unmodify();
              file.File.DeleteAutoSaveFile();
            }

            Editor.Instance.UpdateWindowTitle();
          });

          public SubMenuItem FileSaveMethod { get; } = Depot("Backup Method");
            /// <summary>
            /// The four backup items act as a hand-made radio group. Each one writes the active
            /// document's BackupMethod, and the File Opening handler recomputes which of them is
            /// checked. Without a document the handler does nothing.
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
              if (doc is null)
                return;

              // The previous method is kept so that it can be restored when EnsureSaveBackupFolder
              // returns false. On failure the document keeps its earlier backup method.
              var backup = doc.File.BackupMethod;
              doc.File.BackupMethod = BackupMethod.UserFolder;
              if (!doc.File.EnsureSaveBackupFolder())
                doc.File.BackupMethod = backup;
            });
            /// <summary>
            /// The null-conditional call does nothing when no document is active. The same holds
            /// for Central Folder below.
            /// </summary>
            public ButtonMenuItem FileTimeStamp { get; } = Click("Timestamp Format…", "Adjust the timestamp format for backed up files.", () => Document?.File.SpecifyNewTimestampFormat());
            public ButtonMenuItem FileBackupFolder { get; } = Click("Central Folder…", "Specify a new centralised backup folder for all Grasshopper files.", () => Document?.File.PickNewSaveBackupFolder());

          /// <summary>
          /// Dereferences Document directly. The File Opening handler enables this item only when
          /// an active document has a path.
          /// </summary>
          public ButtonMenuItem FileShowInFolder { get; } = Click("Show In Folder…", "Open the directory which contains the currently active file.", () => Folders.ShowDirectoryInOsFileViewer(Document.File.Directory));
          /// <summary>
          /// The initial check state is read from the editor when the menu is built. The File
          /// Opening handler refreshes it each time, because the notes can also be shown or hidden
          /// elsewhere.
          /// </summary>
          public CheckMenuItem FileNotes { get; } = Check("Notes…", "Show and edit the document notes.", Editor.Instance.ShowNotes, () => Editor.Instance.ShowNotes = !Editor.Instance.ShowNotes);

          public ButtonMenuItem FileCompare { get; } = Click("Compare Files…", "Open and overlay two files to look for differences.", () => RhinoApp.RunScript("G2FileDifference", false));

          public ButtonMenuItem FileDocumentProperties { get; } = Click("Document Properties…", "Display and edit the properties of the currently active file.", null);

          public ButtonMenuItem FileExportQuickImage { get; } = Click("Export Quick…", "Create a screenshot of the canvas without background.", () =>
          {
            var cnv = Canvas;
            if (cnv is null)
              return;

            // Renders at four times the canvas size, so an 800 by 600 canvas gives a 3200 by 2400
            // bitmap. Rendering happens before the dialog opens, so the image shows the canvas as
            // it was when the command ran.
            Bitmap bm = cnv.DrawToBitmap(cnv.Width * 4, cnv.Height * 4, includeOverlays: false, includeZeroRuntimeMessages: true, drawBackground: true);

            var dialog = new SaveFileDialog
            {
              Title = "Canvas screenshot",
            };
            dialog.Filters.Add(new FileFilter("Image", ".png"));
            // The bitmap is written only when the dialog returns Ok. Any other result discards it.
            if (dialog.ShowDialog(cnv) == DialogResult.Ok)
              bm.Save(dialog.FileName);
          });
          public ButtonMenuItem FileExportHiResImage { get; } = Click("Export High-Res…", "Create a high resolution image of the canvas.", null);

          /// <summary>
          /// Does nothing without a document. The File Opening handler enables the item only when
          /// the document has dependencies.
          /// </summary>
          public ButtonMenuItem FileDependencyGraph { get; } = Click("Dependency Graph…", "Show the file dependency graph leading up to this document.", () => Document?.Methods.ShowDependencyGraph());

          public ButtonMenuItem FileClose { get; } = Click("Close File", "Close the currently loaded file.", () =>
          {
            Document file = Document;
            if (file is null)
              return;

            if (file.Modified)
            {
              DialogResult rc = MessageBox.Show("File contains unsaved changes. Do you want to save this file prior to closing it?", "Unsaved File", MessageBoxButtons.YesNoCancel, MessageBoxType.Warning, MessageBoxDefaultButton.Yes);
              // Yes saves, and the close is abandoned if the save fails. No continues without
              // saving. Cancel, and any other dialog result, returns and leaves the file open.
              switch (rc)
              {
                case DialogResult.No:
                  break;
                case DialogResult.Yes:
                  var io = new DocumentIO(Document);
                  if (!io.Save(FileContents.All))
                    return;
                  break;
                default:
                  return;
              }
            }

            // Reached only when the file was unmodified, the user declined to save, or the save
            // succeeded. The autosave file is deleted first, then the document is removed from the
            // canvas stack.
            file.File.DeleteAutoSaveFile();
            Canvas?.DocumentStack.Pop(file);
          });

        #endregion

        #region File event handlers

          /// <summary>
          /// Used by the recent-file items. Without a canvas it does nothing.
          /// </summary>
          internal static void OpenDocument(string path) => Canvas?.TryLoadDocument(path);

          /// <summary>
          /// The comparison with true turns the null result you get without a canvas into false.
          /// </summary>
          internal static bool DocumentIsOpen(string path) => Canvas?.DocumentStack.Contains(path) == true;

          /// <summary>
          /// Builds the age text for the recent-file tooltips. It returns ToAgeString of the
          /// elapsed time followed by " ago", or a fixed phrase when the time lies after the
          /// current UTC time, which avoids a negative age.
          /// </summary>
          internal static string ToAgeString(DateTime time)
          {
            DateTime now = DateTime.UtcNow;
            return time > now ? "from the future?" : now.Subtract(time).ToAgeString(true, true, true, true) + " ago";
          }

          /// <summary>
          /// Appends a separator and a nested "Older Files" submenu to the given menu. It then
          /// redirects the caller's menu variable to that submenu through ref, so every later item
          /// is added one level deeper.
          /// </summary>
          private static void CreateAdditionalSubMenu(ref SubMenuItem menu)
          {
            menu.Items.AddSeparator();
            SubMenuItem older = Depot("Older Files");
            menu.Items.Add(older);
            menu = older;
          }

        #endregion

      #endregion

      #region Edit *

        public SubMenuItem Edit { get; } = Depot("Edit");

        #region Edit menu items

          /// <summary>
          /// Both do nothing without a document. The Edit Opening handler sets their enabled state
          /// and their text from the first undo and redo records.
          /// </summary>
          public ButtonMenuItem EditUndo { get; } = Click("Undo", "Undo the most recent action.", () => Document?.Undo.Undo());
          public ButtonMenuItem EditRedo { get; } = Click("Redo", "Redo the most recently undone action.", () => Document?.Undo.Redo());

          /// <summary>
          /// Toggles the canvas undo history display. The Edit Opening handler refreshes the check
          /// mark from the canvas.
          /// </summary>
          public CheckMenuItem EditHistory { get; } = Check("Undo History", "Navigate the entire undo/redo history.", false, () => { if (Canvas is not null) Canvas.ShowUndoHistory = !Canvas.ShowUndoHistory; });

          public ButtonMenuItem EditCut { get; } = Click("Cut", "Delete all selected objects and place them in the clipboard.", () =>
          {
            // After the selection is cut, the canvas is redrawn and a new solution is started, so
            // the document's results reflect the removed objects.
            Document?.Methods.CutSelection();
            Canvas?.Invalidate();
            Document?.Solution.Start();
          });

          public ButtonMenuItem EditCopy { get; } = Click("Copy", "Place a copy of all selected objects in the clipboard.", () => Document?.Methods.CopySelection());

          public ButtonMenuItem EditPaste { get; } = Click("Paste", "Read any objects from the clipboard and paste them into the document.", () =>
          {
            Document doc = Document;
            if (doc is null)
              return;

            // Check for Grasshopper 1 content first.
            bool gh1 = doc.Methods.PasteGrasshopper1XmlFromClipboard();
            // If the legacy clipboard import reports success, the regular paste is skipped.
            // Otherwise the regular paste runs, and a failed regular paste returns before the
            // redraw and the solution start.
            if (!gh1)
            {
              // Main paste.
              var behaviour = PasteBehaviour.Offset | PasteBehaviour.ReinstateInputs | PasteBehaviour.DeselectOldObjects;
              // This flag set (Offset, ReinstateInputs and DeselectOldObjects) is the same one
              // Paste Without Outputs uses below.
              if (!doc.Methods.PasteFromClipboard(behaviour: behaviour))
                return;
            }
            Canvas?.Invalidate();
            doc.Solution.Start();
          });

          public SubMenuItem EditPasteExotic { get; } = Depot("Paste Exotic");
            /// <summary>
            /// The exotic paste variants differ only in their PasteBehaviour flags. Leaving out
            /// Offset keeps the original positions, and Centre places the objects in the visual
            /// centre. Each variant then redraws the canvas and starts a solution.
            /// </summary>
            public ButtonMenuItem EditPasteInPlace { get; } = Click("Paste in Place", "Read any objects from the clipboard and paste them into the document at their original locations.", () =>
            {
              Document?.Methods.PasteFromClipboard(behaviour: PasteBehaviour.ReinstateInputs | PasteBehaviour.DeselectOldObjects);
              Canvas?.Invalidate();
              Document?.Solution.Start();
            });

            public ButtonMenuItem EditPasteInCentre { get; } = Click("Paste in Centre", "Read any objects from the clipboard and paste them into the visual centre of the document.", () =>
            {
              Document?.Methods.PasteFromClipboard(behaviour: PasteBehaviour.Centre | PasteBehaviour.ReinstateInputs | PasteBehaviour.DeselectOldObjects);
              Canvas?.Invalidate();
              Document?.Solution.Start();
            });

            public ButtonMenuItem EditPasteWithWires { get; } = Click("Paste With All Wires", "Paste the objects in the clipboard into the document including all input and output wires.", () =>
            {
              // Adds ReinstateOutputs to the regular paste flags, so both input and output wires
              // are reconnected.
              Document?.Methods.PasteFromClipboard(behaviour: PasteBehaviour.Offset | PasteBehaviour.ReinstateInputs | PasteBehaviour.ReinstateOutputs | PasteBehaviour.DeselectOldObjects);
              Canvas?.Invalidate();
              Document?.Solution.Start();
            });
            /// <summary>
            /// Without either Reinstate flag, pasted objects keep no wires.
            /// </summary>
            public ButtonMenuItem EditPasteWithoutWires { get; } = Click("Paste Without Wires", "Paste the objects in the clipboard into the document without reconnecting any wires.", () =>
            {
              Document?.Methods.PasteFromClipboard(behaviour: PasteBehaviour.Offset | PasteBehaviour.DeselectOldObjects);
              Canvas?.Invalidate();
              Document?.Solution.Start();
            });
            public ButtonMenuItem EditPasteWithoutInputs { get; } = Click("Paste Without Inputs", "Paste the objects in the clipboard into the document without reconnecting input wires.", () =>
            {
              Document?.Methods.PasteFromClipboard(behaviour: PasteBehaviour.Offset | PasteBehaviour.ReinstateOutputs | PasteBehaviour.DeselectOldObjects);
              Canvas?.Invalidate();
              Document?.Solution.Start();
            });
            public ButtonMenuItem EditPasteWithoutOutputs { get; } = Click("Paste Without Outputs", "Paste the objects in the clipboard into the document without reconnecting output wires. This is how the regular 'paste' function works.", () =>
            {
              Document?.Methods.PasteFromClipboard(behaviour: PasteBehaviour.Offset | PasteBehaviour.ReinstateInputs | PasteBehaviour.DeselectOldObjects);
              Canvas?.Invalidate();
              Document?.Solution.Start();
            });

            /// <summary>
            /// The viewer is owned by the editor window and shown without blocking.
            /// </summary>
            public ButtonMenuItem EditExamineClipboard { get; } = Click("Examine Clipboard…", "Examine the data currently in the clipboard.", () => new ClipboardViewer() { Owner = Editor.Instance }.Show());

          public ButtonMenuItem EditDelete { get; } = Click("Delete", "Delete all selected objects and wires.", () =>
          {
            // Unlike Cut, nothing is placed in the clipboard, and selected wires are removed as
            // well. This is why the Edit Opening handler counts wires for this item.
            Document?.Methods.DeleteSelection();
            Canvas?.Invalidate();
            Document?.Solution.Start();
          });

          /// <summary>
          /// Selection commands only change selection state. They redraw nothing and start no
          /// solution.
          /// </summary>
          public ButtonMenuItem EditSelectAll { get; } = Click("Select All", "Select all objects in the document.", () => Document?.Methods.SelectAll());
          public ButtonMenuItem EditDeselectAll { get; } = Click("Deselect All", "Deselect all objects and wires in the document.", () => Document?.Methods.DeselectAll());
          public ButtonMenuItem EditInvertSelection { get; } = Click("Invert Selection", "Invert the selection state of all objects in the document.", () => Document?.Methods.InvertSelection());

          public SubMenuItem EditSelectionFilter { get; } = Depot("Selection Filters");
            /// <summary>
            /// The selection filters dereference Canvas directly. Without a canvas the resulting
            /// exception is swallowed by the Check wrapper, so the click has no effect.
            /// </summary>
            public CheckMenuItem EditSelectObjects { get; } = Check("Objects", "Include objects in window selections.", false, () => Canvas.WindowSelectObjects = !Canvas.WindowSelectObjects);
            public CheckMenuItem EditSelectGroups { get; } = Check("Groups", "Include groups in window selections.", false, () => Canvas.WindowSelectGroups = !Canvas.WindowSelectGroups);
            public CheckMenuItem EditSelectWires { get; } = Check("Wires", "Include wires in window selections.", false, () => Canvas.WindowSelectWires = !Canvas.WindowSelectWires);

          public ButtonMenuItem EditGroup { get; } = Click("Group", "Create a group containing all selected objects.", () =>
          {
            Document doc = Document;
            if (doc is null)
              return;

            // Grouping only changes the canvas layout, so the canvas is redrawn and no solution is
            // started.
            doc.Methods.GroupSelection();
            Canvas?.Invalidate();
          });

          public ButtonMenuItem EditChain { get; } = Click("Chain", "Chain the selected components into a single object.", () =>
            {
              Document doc = Document;
              if (doc is null)
                return;

              // Chaining changes the objects in the document, so a solution is started before the
              // canvas is redrawn.
              doc.Methods.ChainSelection();
              doc.Solution.Start();
              Canvas?.Invalidate();
            });

          public ButtonMenuItem EditCluster { get; } = Click("Cluster", "This doesn't work yet...", () => RhinoApp.WriteLine("This doesn't work yet..."));
          public ButtonMenuItem EditInsert { get; } = Click("Insert", "This doesn't work yet...", () => RhinoApp.WriteLine("This doesn't work yet..."));

        #endregion

      #endregion

      #region View *

        public SubMenuItem View { get; } = Depot("View");

        #region View menu items

          /// <summary>
          /// This Check overload binds the item to a boolean setting, and clicking it flips the
          /// setting's value. The View Opening handler copies each setting back into Checked.
          /// </summary>
          public CheckMenuItem ViewDarkMode { get; } = Check("Dark Mode", "Toggle the canvas theme between light and dark mode.", Settings.DarkMode);

          /// <summary>
          /// Uses the handler overload instead of the setting overload. The state is captured once
          /// when the menu is built, so the View Opening handler re-reads the setting.
          /// </summary>
          public CheckMenuItem ShowObscure { get; } = Check("Show Obscure", "Show obscure components directly on the main panels.", Settings.ShowObscure, () => Settings.ShowObscure.Value = !Settings.ShowObscure);

          public CheckMenuItem ViewLabels { get; } = Check("Show Labels", "Draw labels alongside objects with additional information.", Settings.CanvasDrawLabels);
          public CheckMenuItem ViewLabelsAbove { get; } = Check("Draw Above", "Draw the labels above the objects.", Settings.CanvasLabelAbove);
          public CheckMenuItem ViewLabelName { get; } = Check("Object Name", "Include the object name in the label.", Settings.CanvasLabelName);
          public CheckMenuItem ViewLabelPlugin { get; } = Check("Object Plugin", "Include the object plugin in the label.", Settings.CanvasLabelPlugin);
          public CheckMenuItem ViewLabelProfiler { get; } = Check("Object Performance", "Include the object runtime performance in the label.", Settings.CanvasLabelProfiler);
          public CheckMenuItem ViewLabelProfilerSlow { get; } = Check("Slow Objects Only", "Omit fast objects from the label.", Settings.CanvasLabelSlowOnly);

        public CheckMenuItem ViewIcons { get; } = Check("Show Icons", "Show component icons instead of their names.", Settings.CanvasShowIcons);
        public CheckMenuItem ViewFullNames { get; } = Check("Show Full Names", "Show the full names of parameters." + Environment.NewLine + "Note that you cannot edit the names in this mode.", Settings.CanvasDrawFullNames);
        public CheckMenuItem ViewHints { get; } = Check("Show Hints", "Show hints and tips for newly dropped objects.", Settings.CanvasHints);
        public CheckMenuItem ViewMessages { get; } = Check("Show Messages", "Show symbols on objects containing warnings or error messages.", Settings.CanvasMessages);
        public CheckMenuItem ViewTooltip { get; } = Check("Show Tooltips", "Show Grasshopper tooltips when hovering over UI elements.", Settings.TooltipEnabled, () => Settings.TooltipEnabled.Value = !Settings.TooltipEnabled);

        /// <summary>
        /// Built by Label, so these are disabled items with no action that only display text.
        /// </summary>
        public MenuItem ViewGridDuration { get; } = Label("Grid Drawing");
        public MenuItem ViewWireDuration { get; } = Label("Wire Drawing");
        public MenuItem ViewTextDuration { get; } = Label("Text Drawing");
        public MenuItem ViewIconDuration { get; } = Label("Icon Drawing");
        public MenuItem ViewShapeDuration { get; } = Label("Shape Drawing");
        public MenuItem ViewLayoutDuration { get; } = Label("Layout Duration");
        public MenuItem ViewTotalDuration { get; } = Label("Total Frame Time");

        #endregion

      #endregion

      #region Display *

      public SubMenuItem Display { get; } = Depot("Display");
        #region Display menu items

          /// <summary>
          /// Flips preview for the active document, if there is one. The status bar is invalidated
          /// in every case so it shows the new state.
          /// </summary>
          public CheckMenuItem DisplayPreview { get; } = Check("Preview", "Enable the preview for the currently loaded document.", false, () => {
            Document doc = Document;
            if (doc is not null)
              doc.Preview.Enabled = !doc.Preview.Enabled;
                    Editor.Instance?.StatusBar.InvalidateSafe();
                }
          );
          /// <summary>
          /// Wire and mesh drawing are flipped independently of the preview switch above. The
          /// Display Opening handler reads all three back from the document.
          /// </summary>
          public CheckMenuItem DisplayWires { get; } = Check("Display Wires", "Enable the wire drawing for the document preview. Wires include all curves, edges, points and other non-shaded objects.", false, () => {
            Document doc = Document;
            if (doc is not null)
              doc.Preview.DrawWires = !doc.Preview.DrawWires;

            Editor.Instance?.StatusBar.InvalidateSafe();
                }
          );
          public CheckMenuItem DisplayMeshes { get; } = Check("Display Meshes", "Enable the mesh drawing for the document preview. Meshes include all shaded surface objects.", false, () => {
            Document doc = Document;
            if (doc is not null)
              doc.Preview.DrawMeshes = !doc.Preview.DrawMeshes;

            Editor.Instance?.StatusBar.InvalidateSafe();
          });

          public ButtonMenuItem DisplayHideSelected { get; } = Click("Hide Selected", "Hide the 3D preview of all selected objects.", () => {
            Document doc = Document;
            // HidePreviewSelected returns how many objects changed. The redraw and the preview
            // rescheduling happen only when that count is positive, so a selection that was
            // already hidden causes no extra work.
            if (doc is not null && doc.Methods.HidePreviewSelected() > 0)
            {
              Canvas?.Invalidate();
              Document?.Preview.Schedule();
            }
          });
          public ButtonMenuItem DisplayShowSelected { get; } = Click("Show Selected", "Show the 3D preview of all selected objects.", () => {
            Document doc = Document;
            // Same pattern as Hide Selected. Only a positive count of changed objects triggers the
            // redraw and the preview update.
            if (doc is not null && doc.Methods.ShowPreviewSelected() > 0)
            {
              Canvas?.Invalidate();
              Document?.Preview.Schedule();
            }
          });
          public ButtonMenuItem DisplayToggleSelected { get; } = Click("Toggle Selected", "Toggle the show/hide 3D preview state of all selected objects.", () => {
            Document doc = Document;
            // Same pattern again. TogglePreviewSelected's count gates the redraw and the preview
            // scheduling.
            if (doc is not null && doc.Methods.TogglePreviewSelected() > 0)
            {
              Canvas?.Invalidate();
              Document?.Preview.Schedule();
            }
          });

          public ButtonMenuItem DisplaySettings { get; } = Click("Display Settings…", "Show the display settings.", () =>
          {
            // Opens the settings form with the user default semblance set. Each time the form
            // reports a change, the set it sends replaces the user default.
            var form = SemblanceForm.Show(Grasshopper.Preview.Defaults.UserDefault, Editor.Instance);
            form.SemblancesChanged += (_, ms) => Grasshopper.Preview.Defaults.UserDefault = ms;
          });

          /// <summary>
          /// Static, so one editor instance is shared by every menu. The field is cleared when the
          /// editor closes, which allows it to be opened again.
          /// </summary>
          static RuleEditor _ruleEditor;
          public ButtonMenuItem DisplayRules { get; } = Click("Display Rules…", "Show the display rules editor.", () =>
          {
            // While a rule editor is open, further clicks do nothing instead of opening a second
            // window.
            if (_ruleEditor is not null)
              return;
            // The editor is built for whichever document is active at the moment it opens.
            _ruleEditor = new RuleEditor(Document);
            _ruleEditor.Closing += (sender, e) => _ruleEditor = null;
            _ruleEditor.Owner = Editor.Instance;
            _ruleEditor.Show();
          });

          public SubMenuItem DisplayPreviewThrottling { get; } = Depot("Framerate Throttling", "Display framerate limit in dynamic displays");
            /// <summary>
            /// Sets an unlimited throttling span. The Opening handler of this submenu compares the
            /// document's value against the DocumentPreview constants to decide which item is
            /// checked.
            /// </summary>
            public CheckMenuItem DisplayThrottlingNone { get; } = Check("None", "Disable preview throttling. Viewport updates take as long as they have to.", false, () => {
              Document doc = Document;
              if (doc is not null)
                doc.Preview.Throttling = TimeSpan.MaxValue;
            });
            /// <summary>
            /// Slow, Mild and Fast assign the matching DocumentPreview constant. Without a document
            /// they do nothing.
            /// </summary>
            public CheckMenuItem DisplayThrottlingSlow { get; } = Check("Slow (1fps)", "Viewport updates degrade below one frame per second.", false, () => {
              Document doc = Document;
              if (doc is not null)
                doc.Preview.Throttling = DocumentPreview.ThrottlingSlow;
            });
            public CheckMenuItem DisplayThrottlingMild { get; } = Check("Mild (10fps)", "Viewport updates degrade below ten frames per second.", false, () => {
              Document doc = Document;
              if (doc is not null)
                doc.Preview.Throttling = DocumentPreview.ThrottlingMild;
            });
            public CheckMenuItem DisplayThrottlingFast { get; } = Check("Fast (30fps)", "Viewport updates degrade below thirty frames per second.", false, () => {
              Document doc = Document;
              if (doc is not null)
                doc.Preview.Throttling = DocumentPreview.ThrottlingFast;
            });

          #endregion

      #endregion

      #region Solver *

        public SubMenuItem Solver { get; } = Depot("Solver");

        #region Solver menu items

          /// <summary>
          /// Compute only starts a solution. Recompute first expires every object, so all of them
          /// are computed again rather than only the stale ones.
          /// </summary>
          public ButtonMenuItem SolverCompute { get; } = Click("Compute", "Start a new solution to compute all stale objects.", () => Document?.Solution.Start());
          public ButtonMenuItem SolverRecompute { get; } = Click("Recompute", "Start a new solution to forcibly recompute all objects.", () =>
          {
            Document?.Objects.ExpireAll();
            Document?.Solution.Start();
          });
          /// <summary>
          /// With no context, each selected object is baked with the patterns stored in its own
          /// custom values.
          /// </summary>
          public ButtonMenuItem SolverBakeSelected { get; } = Click("Bake Selected", "Bake all selected objects using their custom attributes.", () => BakeSelected());
          /// <summary>
          /// Passes one shared context with default user and meta patterns, so every selected
          /// object is baked with the same attributes instead of its own stored ones.
          /// </summary>
          public ButtonMenuItem SolverBakeDefault { get; } = Click("Bake Default", "Bake all selected objects using default attributes.", () => BakeSelected(new BakeContext(string.Empty, Guid.Empty, RhinoDoc.ActiveDoc, null, default(UserPattern), new MetaPattern(true, false))));

          /// <summary>
          /// Toggles viewport dragging on the canvas and invalidates the status bar. Without a
          /// canvas it does nothing.
          /// </summary>
          public CheckMenuItem SolverDrag { get; } = Check("Drag Shape", "Drag persistent shape data around in the Rhino viewports.", false, () =>
          {
            if (Canvas is null)
              return;
            Canvas.ViewportDragging = !Canvas.ViewportDragging;
            Editor.Instance?.StatusBar.InvalidateSafe();
          });

        #endregion

        #region Solver event handlers

          /// <summary>
          /// Bakes every selected, bake-capable object into a Rhino document. Without a context,
          /// each object gets a context built from its own stored patterns. With a context, that
          /// context is retargeted to each object's id. It returns early when there is no active
          /// document or no Rhino document.
          /// </summary>
          private static void BakeSelected(BakeContext context = null)
          {
            Document doc = Document;
            if (doc is null)
              return;

            // The Rhino document from the supplied context takes precedence, with the active Rhino
            // document as the fallback.
            RhinoDoc rhino = context?.Document ?? RhinoDoc.ActiveDoc;
            if (rhino is null)
              return;

            // All bakes go into a single Rhino undo record, which is closed after the loop, so one
            // undo in Rhino removes the whole batch.
            uint undo = rhino.BeginUndoRecord("Bake Selected");

            foreach (IDocumentObject obj in doc.Objects.SelectedObjects)
            {
              // Objects that cannot bake, or that report they currently cannot, are skipped
              // silently.
              if (obj is not IBakeAware aware || !aware.BakeCapable)
                continue;

              if (context is null)
              {
                // Missing stored patterns fall back to the same defaults that Bake Default uses.
                var user = obj.CustomValues.Get("UserBakePattern", default(UserPattern));
                var meta = obj.CustomValues.Get("MetaBakePattern", new MetaPattern(true, false));
                var ctx = new BakeContext(string.Empty, obj.InstanceId, RhinoDoc.ActiveDoc, null, user, meta);
                aware.BakeShapes(ctx, BakeUpdateMode.Add);
              }
              else
              {
                // WithProcess keeps the shared context's process name and substitutes the object's
                // instance id for each bake.
                aware.BakeShapes(context.WithProcess(context.ProcessName, obj.InstanceId), BakeUpdateMode.Add);
              }
            }
            rhino.EndUndoRecord(undo);
            // The views are redrawn once after all bakes, not once per object.
            rhino.Views.Redraw();
          }

        #endregion

      #endregion

      #region Help *

        public SubMenuItem Help { get; } = Depot("Help");

        #region Help menu items

          public ButtonMenuItem HelpDocumentation { get; } = Click("Documentation…", "Show a documentation browser.", () => RhinoApp.RunScript("G2Docs", false));
          /// <summary>
          /// Flips the setting. The Help Opening handler copies the setting into Checked.
          /// </summary>
          public CheckMenuItem HelpAutomaticSpecs { get; } = Check("Automatic Content", "Include automatically generated content in the documentation.", false, () => Settings.AutomaticDocumentationContent.Value = !Settings.AutomaticDocumentationContent.Value);
          public ButtonMenuItem HelpWipeCaches { get; } = Click("Wipe Caches", "Wipe all documentation image caches.", () =>
          {
            // Any exception from the wipe is ignored, so this command never shows an error dialog.
            try { WipeFolder(Docs.ImageCacheFolder); } catch { }
          });
          public ButtonMenuItem HelpTutorials { get; } = Click("Tutorials…", "Show the Grasshopper tutorial browser.", null);
          /// <summary>
          /// Opens the support forum in the system's browser.
          /// </summary>
          public ButtonMenuItem HelpDiscourse { get; } = Click("Discourse Forum…", "Open the TelteRa support discourse forum.", () => Folders.ShowUrlInOsBrowser("https://discourse.forum.example/c/serengeti/grasshopper2/75"));
          /// <summary>
          /// The initial check state comes from Docs.BrowserVisible when the menu is built, and
          /// nothing in this menu refreshes it later.
          /// </summary>
          public CheckMenuItem HelpBrowseContent { get; } = Check("Browse Unfinished Content…", "Show all existing unfinished term, spec and topic files.", Docs.BrowserVisible, () => Docs.BrowseDocumentationContent());
          public ButtonMenuItem HelpEditContent { get; } = Click("Edit Unfinished Content…", "Edit an existing unfinished term, spec or topic file.", () => Docs.EditDocumentationContent());
          public ButtonMenuItem HelpNewTerm { get; } = Click("Add Term…", "Create a new glossary term for the documentation.", () => Docs.CreateNewTermFile());
          public ButtonMenuItem HelpNewSpec { get; } = Click("Add Spec…", "Create a new component specification for the documentation.", () => Docs.CreateNewSpecFile(true));
          public ButtonMenuItem HelpNewTopic { get; } = Click("Add Topic…", "Create a new in-depth topic for the documentation.", () => Docs.CreateNewTopicFile());

        /// <summary>
        /// Lists every file below the folder, including subfolders, and deletes each one. A file
        /// that cannot be deleted is skipped, and a failure to list the files ends the method
        /// quietly. Directories themselves are left in place.
        /// </summary>
        private static void WipeFolder(string folder)
        {
          try
          {
            string[] files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories);
            foreach (string file in files)
            {
              try { System.IO.File.Delete(file); } catch { }
            }
          }
          catch { }
        }

        #endregion

      #endregion

    #endregion

    #region Initialise all menus

      /// <summary>
      /// Built once by the editor. The submenus are filled and the shortcuts assigned before the
      /// top-level items are added to the bar.
      /// </summary>
      internal EditorMainMenu()
      {
        IncludeSystemItems = MenuBarSystemItems.None; // We can't have the quit item, which causes all open sub-forms to close prematurely.

        CreateAppLayout();
        CreateFileLayout();
        CreateEditLayout();
        CreateViewLayout();
        CreateDisplayLayout();
        CreateSolverLayout();
        CreateHelpLayout();
        AssignStandardShortCuts();

        Items.AddRange(new MenuItem[] { App, File, Edit, View, Display, Solver, Help });

        // The English text of every property-backed item is recorded only after all items exist,
        // and is then translated. A change to the UI language setting re-runs the translation from
        // that record, so switching back to English restores the original texts.
        CacheNamesAndInfos();
        TranslateNamesAndInfos();
        Settings.PrimaryUiLang.Changed += (_, __) => TranslateNamesAndInfos();
      }

    #region Translation stuff

      /// <summary>
      /// Finds menu items by reflection: every readable public instance property whose type is a
      /// MenuItem, skipping null values. Items created inside the layout methods rather than
      /// exposed as properties are not included.
      /// </summary>
      IEnumerable<MenuItem> DefinedItems
      {
        get
        {
          PropertyInfo[] properties = GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
          foreach (PropertyInfo property in properties)
          {
            if (!property.CanRead || !typeof(MenuItem).IsAssignableFrom(property.PropertyType))
              continue;

            if (property.GetValue(this) is MenuItem item)
              yield return item;
          }
        }
      }

      /// <summary>
      /// Three parallel arrays that share one index: an item, its English text and its English
      /// tooltip. CacheNamesAndInfos fills them together, so their lengths always match.
      /// </summary>
      private MenuItem[] _itemCache;
      private string[] _itemNameCache;
      private string[] _itemInfoCache;
      private void CacheNamesAndInfos()
      {
        MenuItem[] items = DefinedItems.ToArrayUnsafe();
        _itemCache = items;
        // These are the texts as they stand at construction, before any translation, and they
        // serve as the source for every later translation.
        _itemNameCache = items.Convert(i => i.Text);
        _itemInfoCache = items.Convert(i => i.ToolTip);
      }

      /// <summary>
      /// For English, the recorded texts are restored synchronously. For any other language, one
      /// asynchronous translation per item is started without awaiting it, and the results arrive
      /// later on the UI thread.
      /// </summary>
      private void TranslateNamesAndInfos()
      {
        Language lang = Settings.PrimaryUiLanguage;
        if (lang == Language.English)
        {
          for (int i = 0; i < _itemCache.Length; i++)
          {
            string name = _itemNameCache[i];
            string info = _itemInfoCache[i];
            _itemCache[i].Text = name;
            _itemCache[i].ToolTip = info;
          }
        }
        else
        {
          for (int i = 0; i < _itemCache.Length; i++)
            TranslateTextAndInfo(_itemCache[i], _itemNameCache[i], _itemInfoCache[i], lang);
        }
      }

      /// <summary>
      /// Translates the name and then the tooltip, and hands both to the UI thread for assignment.
      /// It always returns true.
      /// </summary>
      private async Task<bool> TranslateTextAndInfo(MenuItem item, string englishName, string englishInfo, Language lang)
      {
        string name = await Translation.Translate(englishName, lang);
        string info = await Translation.Translate(englishInfo, lang);

        // In any language other than English, the Language entry gets an English suffix, so the
        // entry stays recognisable to a reader who needs to switch back.
        if (lang != Language.English && item == AppLanguage)
          name += " (Languages)";

        // The translation may finish off the UI thread, so the assignment is marshalled through
        // Application.Instance.Invoke.
        Application.Instance.Invoke(() => AssignNameAndInfoStrings(item, name, info, lang));

        return true;
      }

        /// <summary>
        /// Translates only the tooltip. The language items use it to show each tooltip in that
        /// item's own language.
        /// </summary>
        private async Task<bool> TranslateOnlyInfo(MenuItem item, string english, Language lang)
        {
          string info = await Translation.Translate(english, lang);
          Application.Instance.Invoke(() => item.ToolTip = info);
          return true;
        }

      private void AssignNameAndInfoStrings(MenuItem item, string localName, string localInfo, Language lang)
      {
        // Discards the result if the UI language changed while the translation was pending. This
        // stops a slow translation from overwriting the texts of a newer language.
        if (Settings.PrimaryUiLanguage != lang)
          return;

        item.Text = localName;
        item.ToolTip = localInfo;
      }

    #endregion

    #region Static ways of building menu items

      /// <summary>
      /// A disabled button with no action, used for headings and placeholders such as "Log Density"
      /// or "No recent files…".
      /// </summary>
      static MenuItem Label(string name) => new ButtonMenuItem(Cmd.Create(name, null, null)) { Enabled = false };

      /// <summary>
      /// Creates an empty submenu with text and an optional tooltip. Children are added by the
      /// layout methods or by Opening handlers.
      /// </summary>
      static SubMenuItem Depot(string name, string tooltip = null)
      {
        return new SubMenuItem
        {
          Text = name,
          ToolTip = tooltip,
        };
      }

      /// <summary>
      /// Unlike Click, any exception from the handler is swallowed silently. The state argument
      /// only sets the initial check mark.
      /// </summary>
      static CheckMenuItem Check(string name, string tooltip = null, bool state = false, Action handler = null)
      {
        var command = Cmd.CreateCheck(name, tooltip, state, (a, b) =>
        {
          try { handler(); }
          catch { }
        });

        return new CheckMenuItem(command);
      }

      /// <summary>
      /// The command is tied to the setting, and clicking it flips the setting's value. No error
      /// handling is added here.
      /// </summary>
      static CheckMenuItem Check(string name, string tooltip, Settings.Setting<bool> setting)
      {
        var command = Cmd.CreateCheck(name, tooltip, setting, (a, b) => setting.Value = !setting.Value);

        return new CheckMenuItem(command);
      }

      /// <summary>
      /// Radio items start unchecked. Exceptions from the handler are swallowed, as in Check.
      /// </summary>
      static RadioMenuItem Radio(string name, string tooltip = null, Action handler = null)
      {
        var command = Cmd.CreateRadio(name, tooltip, false, (a, b) =>
        {
          try { handler(); }
          catch { }
        });

        return new RadioMenuItem(command);
      }

      /// <summary>
      /// Any exception from the handler is shown in a modal Unhandled Error dialog instead of
      /// reaching the menu framework.
      /// </summary>
      static ButtonMenuItem Click(string name, string tooltip = null, Action handler = null)
      {
        var command = Cmd.Create(name, tooltip, (a, b) =>
        {
          try { handler(); }
          catch (Exception ex)
          {
            var msg = new Error("Unhandled Error", ex);
            msg.ShowModal();
          }
        });

        return new ButtonMenuItem(command);
      }

      /// <summary>
      /// Null when there is no editor instance or the editor has no canvas, which is why handlers
      /// use null-conditional access on it.
      /// </summary>
      private static Grasshopper.UI.Canvas.Canvas Canvas => Editor.Instance?.Canvas;

      /// <summary>
      /// Reading gives the canvas's active document, or null. Writing pushes the value onto the
      /// canvas document stack, which makes it active. Exceptions from the push are swallowed, and
      /// without a canvas the write does nothing.
      /// </summary>
      private static Document Document
      {
        get => Canvas?.Document;
        set { try { Canvas?.DocumentStack.Push(value); } catch { } }
      }

    #endregion

    #region Menu layout init code

      /// <summary>
      /// Arranges the App menu and hooks its events. The Closing event gets two handlers: one
      /// re-enables all items, and one empties the language submenu.
      /// </summary>
      void CreateAppLayout()
        {
          App.Items.AddRange(new MenuItem[] { AppAbout, AppCheckForUpdates, AppSandBox });
          App.Items.AddSeparator();

          AppFolders.Items.AddRange(new MenuItem[] { AppFoldersSettings, AppFoldersResources, AppFoldersDiagnostics, AppFoldersDocumentation });

          AppLogging.Items.AddRange(new MenuItem[] { AppShowLog, AppOpenLog, AppWipeLog });
          AppLogging.Items.AddSeparator();
          // The Log Density heading is created here rather than as a property, so DefinedItems
          // does not see it and it is never translated.
          AppLogging.Items.AddRange(new MenuItem[] { Label("Log Density"), AppLoggingDensityNone, AppLoggingDensityConcise, AppLoggingDensityMiddling, AppLoggingDensityVerbose });

          App.Items.AddRange(new MenuItem[] { AppPreferences, AppUserName, AppLanguage, AppPlugins, AppFolders, AppLogging });
          App.Items.AddSeparator();
          App.Items.Add(AppClose);

          App.Closing += EnableAllItems;

          App.Opening += (_, __) =>
          {
            // Shown disabled every time the App menu opens. EnableAllItems enables it again when
            // the menu closes.
            AppCheckForUpdates.Enabled = false;

            // The item shows the stored user name followed by an ellipsis, or the plain default
            // text when the name is empty or whitespace.
            string userName = Settings.UserName.Value;
            if (string.IsNullOrWhiteSpace(userName))
              AppUserName.Text = "User Name…";
            else
              AppUserName.Text = userName + "…";

            AppLoggingDensityNone.Checked = Logger.Density == Density.None;
            AppLoggingDensityConcise.Checked = Logger.Density == Density.Concise;
            AppLoggingDensityMiddling.Checked = Logger.Density == Density.Middling;
            AppLoggingDensityVerbose.Checked = Logger.Density == Density.Verbose;

            // Refreshed here because the check state captured at construction can go stale.
            AppSandBox.Checked = Settings.SandBox;

            // Allow people to toggle languages so long as they are holding down the SHIFT key.
            AppLanguage.Visible = Keyboard.Modifiers == Keys.Shift;

            // The language list is rebuilt on every opening, with one check item per supported
            // language, while the Closing handler below empties it again.
            foreach (Language language in Translation.SupportedLanguages)
            {
              string tooltip = "Use " + Translation.LanguageEnglishName(language) + " as the main interface language.";
              {
                // An item is checked when it matches the current language. Choosing it stores the
                // language as an int in the PrimaryUiLang setting, whose Changed event
                // re-translates the whole menu.
                var command = Cmd.CreateCheck(Translation.LanguageNativeName(language), tooltip, Settings.PrimaryUiLanguage == language, (_, __) => Settings.PrimaryUiLang.Value = (int)language);
                MenuItem item = AppLanguage.Items.Add(command);
                // The tooltip is translated into the item's own language, not into the current UI
                // language.
                TranslateOnlyInfo(item, tooltip, language);
              }
            }
          };
          // Emptying the list on close keeps the next opening from adding a second set of language
          // items.
          App.Closing += (_, __) => AppLanguage.Items.Clear();
        }

        void CreateFileLayout()
        {
          FileRecent.Opening += (sender, e) =>
          {
            // A list that is still populated is reused as it is. The Closed handler empties it, so
            // a fresh opening rebuilds it from current data.
            if (FileRecent.Items.Count > 0)
              return;

            SubMenuItem menu = FileRecent;
            (List<RecentFiles.File> files, string header)[] periods = RecentFiles.GetFilesByPeriod();
            // When there are no periods, the menu shows a single disabled placeholder instead.
            if (periods.IsNullOrEmpty())
            {
              FileRecent.Items.Add(Label("No recent files…"));
              return;
            }

            // The system menu font is used to measure item names for the padding of open files
            // below.
            Font font = SystemFonts.Menu();
            foreach ((List<RecentFiles.File> files, string header) in periods)
            {
              if (files.Count == 0)
                continue;

              // Once the current menu holds more than 20 items, further content moves into a
              // nested Older Files submenu. For example, with 21 items present the next header
              // starts a new level, and that level can nest again in the same way.
              if (menu.Items.Count > 20)
                CreateAdditionalSubMenu(ref menu);

              // A disabled label without text separates period groups. The first group in a menu
              // gets none.
              if (menu.Items.Count > 0)
                menu.Items.Add(Label(string.Empty));

              menu.Items.Add(Label(header));

              foreach (RecentFiles.File file in files)
              {
                string path = file.Path;
                string name = System.IO.Path.GetFileNameWithoutExtension(path);
                string tooltip;

                if (DocumentIsOpen(path))
                {
                  // Names of files that are already open are padded with thin spaces to about 150
                  // pixels before the marker, so the markers line up. For example, a 120-pixel
                  // name with 3-pixel thin spaces gets round(30 / 3) = 10 of them. Names of 150
                  // pixels or more get no padding.
                  float pixels = font.MeasureString(name).Width;
                  if (pixels < 150f)
                    name += new string('\u2009', (int)Math.Round((150f - pixels) / font.MeasureString("\u2009").Width));
                  name += " (open)";
                }

                tooltip = string.Empty;
                // Unchanged files report when they were last viewed, and modified files when they
                // were last saved. Any other state leaves the tooltip empty.
                switch (file.State)
                {
                case RecentFiles.State.Unchanged:
                  tooltip = "This file was last viewed " + ToAgeString(file.Time) + ".";
                  break;
                case RecentFiles.State.Modified:
                  tooltip = "This file was last saved " + ToAgeString(file.Time) + ".";
                  break;
                }

                // The overflow check runs again before each file item, so a long period can itself
                // spill into an Older Files submenu.
                if (menu.Items.Count > 20)
                  CreateAdditionalSubMenu(ref menu);

                // The lambda captures this iteration's path, so each item opens its own file.
                menu.Items.Add(Click(name, tooltip, () => OpenDocument(path)));
              }
            }
          };

          FileLoaded.Opening += (sender, e) =>
          {
            // Rebuilt on every opening, because documents can be loaded or closed between
            // openings.
            FileLoaded.Items.Clear();

            IEnumerable<Document> all = Canvas?.DocumentStack.All;
            if (all is null)
            {
              FileLoaded.Items.Add(Label("No loaded files…"));
              return;
            }

            // Each loaded document becomes a check item, checked when it is the active one.
            // Choosing it assigns Document, which pushes that file onto the stack and makes it
            // active.
            foreach (Document file in all)
              FileLoaded.Items.Add(Check(name: file.File.DisplayText, tooltip: "Switch to the " + file.File.DisplayText + " file.", state: file == Document, handler: () => Document = file));
          };

          // Both lists are emptied on close. For Recent, this is what lets the next opening
          // rebuild it.
          FileRecent.Closed += (_, __) => FileRecent.Items.Clear();
          FileLoaded.Closed += (_, __) => FileLoaded.Items.Clear();

          File.Items.AddRange(new MenuItem[] { FileNew, FileOpen, FileRecent, FileLoaded, FileExamine, FileCompare });
          File.Items.AddSeparator();
          File.Items.AddRange(new MenuItem[] { FileSave, FileSaveAs, FileSaveSelectionAs, FileSaveSmall, FileSaveCopy, FileSaveAll, FileSaveMethod });
          FileSaveMethod.Items.AddRange(new MenuItem[] { FileBackupNone, FileBackupSame, FileBackupChild, FileBackupCustom });
          FileSaveMethod.Items.AddSeparator();
          FileSaveMethod.Items.AddRange(new MenuItem[] { FileTimeStamp, FileBackupFolder });
          File.Items.AddSeparator();
          File.Items.Add(FileNotes);
          File.Items.AddSeparator();
          File.Items.AddRange(new MenuItem[] { FileShowInFolder, FileDependencyGraph, FileDocumentProperties, FileExportQuickImage, FileExportHiResImage });
          File.Items.AddSeparator();
          File.Items.Add(FileClose);

          // Shares the generic Closing handler, which re-enables everything the Opening handler
          // below disabled.
          File.Closing += EnableAllItems;

          File.Opening += (_, __) =>
          {
            bool active = Document is not null;

            FileSave.Enabled = active;
            FileSaveSmall.Enabled = active;
            FileSaveAs.Enabled = active;
            // Requires an active document with at least one selected object. The && stops Document
            // from being dereferenced when it is null.
            FileSaveSelectionAs.Enabled = active && Document.Objects.SelectedCount > 0;
            FileSaveCopy.Enabled = active;
            FileExport.Enabled = active;
            // Save All is shown disabled every time the menu opens, and EnableAllItems enables it
            // again on close.
            FileSaveAll.Enabled = false;

            FileNotes.Checked = Editor.Instance.ShowNotes;

            if (active)
            {
              // A document still on the Default method is shown as No Backup.
              FileBackupNone.Checked = Document.File.BackupMethod == BackupMethod.None || Document.File.BackupMethod == BackupMethod.Default;
              FileBackupSame.Checked = Document.File.BackupMethod == BackupMethod.SameFolder;
              FileBackupChild.Checked = Document.File.BackupMethod == BackupMethod.ChildFolder;
              FileBackupCustom.Checked = Document.File.BackupMethod == BackupMethod.UserFolder;
            }
            else
            {
              // Without a document, all backup items are unchecked and disabled. They become
              // enabled again only through EnableAllItems on close.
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

            // Requires a document that has a path, which Show In Folder dereferences without a
            // null check.
            FileShowInFolder.Enabled = active && Document.File.HasPath;

            FileDocumentProperties.Enabled = false;
            FileExportQuickImage.Enabled = false;
            FileExportHiResImage.Enabled = false;
            // The dependency graph is offered only when the active document reports dependencies.
            FileDependencyGraph.Enabled = active && Document.Dependencies.HasDependencies;
          };
        }

        /// <summary>
        /// Arranges the Edit menu and its two nested submenus. The Opening handler derives every
        /// enabled state and label from the active document and canvas.
        /// </summary>
        void CreateEditLayout()
      {
        Edit.Items.AddRange(new MenuItem[] { EditUndo, EditRedo });
        Edit.Items.Add(EditHistory);
        Edit.Items.AddSeparator();
        Edit.Items.AddRange(new MenuItem[] { EditCut, EditCopy, EditPaste, EditPasteExotic, EditDelete });
        Edit.Items.AddSeparator();
        Edit.Items.AddRange(new MenuItem[] { EditSelectAll, EditDeselectAll, EditInvertSelection, EditSelectionFilter });
        Edit.Items.AddSeparator();
        Edit.Items.AddRange(new MenuItem[] { EditGroup, EditChain, EditCluster, EditInsert });

        EditPasteExotic.Items.AddRange(new MenuItem[] { EditPasteInPlace, EditPasteInCentre });
        EditPasteExotic.Items.AddSeparator();
        EditPasteExotic.Items.AddRange(new MenuItem[] { EditPasteWithWires, EditPasteWithoutWires, EditPasteWithoutInputs, EditPasteWithoutOutputs });
        EditPasteExotic.Items.AddSeparator();
        EditPasteExotic.Items.Add(EditExamineClipboard);

        EditSelectionFilter.Items.AddRange(new MenuItem[] { EditSelectObjects, EditSelectGroups, EditSelectWires });

        Edit.Closing += EnableAllItems;

        Edit.Opening += (_, __) =>
        {
            // The first undo and redo nodes stay null without a document, which disables both
            // items and resets their plain texts.
            Undo.Node firstUndo = null;
            Undo.Node firstRedo = null;

            Document doc = Document;
            if (doc is not null)
            {
              firstUndo = doc.Undo.FirstUndo;
              firstRedo = doc.Undo.FirstRedo;
            }

            EditUndo.Enabled = firstUndo is not null;
            EditRedo.Enabled = firstRedo is not null;

            // A non-null node adds its record name to the text. For example, a record named Move
            // gives "Undo (Move)".
            if (firstUndo is null)
              EditUndo.Text = "Undo";
            else
              EditUndo.Text = string.Format("Undo ({0})", firstUndo.Record.Name);

            if (firstRedo is null)
              EditRedo.Text = "Redo";
            else
              EditRedo.Text = string.Format("Redo ({0})", firstRedo.Record.Name);

            // Without a canvas, the history and selection filter items are all shown unchecked.
            if (Canvas is null)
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

            int selected = 0;
            int wires = 0;

            if (doc is not null)
            {
              selected = doc.Objects.SelectedCount;
              wires = doc.Objects.SelectedWireCount;
            }

            EditCut.Enabled = selected > 0;
            EditCopy.Enabled = selected > 0;
            EditGroup.Enabled = selected > 0;
            // Requires at least two selected objects, and only then asks CanCreateChain, because
            // && short-circuits. With one selected object the item is disabled without calling it.
            EditChain.Enabled = selected >= 2 && (Document.Methods.CanCreateChain(doc.Objects.SelectedObjects, out string _));
            EditCluster.Enabled = false;
            // Delete also counts selected wires. For example, zero objects and two wires still
            // gives 2, which enables it.
            EditDelete.Enabled = (selected + wires) > 0;

          };
      }

        void CreateViewLayout()
      {
            // The labels submenu is a local object, not a property, so DefinedItems skips its own
            // text while still translating the property-backed children inside it.
            var viewObjectLabels = new SubMenuItem
            {
              Text = "Object Labels",
              ToolTip = "Specify the contents of object labels.",
            };
            viewObjectLabels.Items.AddRange(new MenuItem[] { ViewLabels, ViewLabelsAbove, new SeparatorMenuItem(), ViewLabelName, ViewLabelPlugin, ViewLabelProfiler, ViewLabelProfilerSlow });

        View.Items.Add(ViewDarkMode);
        View.Items.Add(ViewIcons);
        View.Items.Add(ViewFullNames);
        View.Items.Add(ViewHints);
        View.Items.Add(ViewMessages);
        View.Items.Add(viewObjectLabels);
        View.Items.Add(ViewTooltip);
        View.Items.Add(ShowObscure);

        View.Closing += EnableAllItems;

        View.Opening += (_, __) =>
        {
          // Settings can change outside the menu, so every check mark is re-read from its setting
          // each time View opens.
          ViewDarkMode.Checked = Settings.DarkMode;
          ViewIcons.Checked = Settings.CanvasShowIcons;
          ViewFullNames.Checked = Settings.CanvasDrawFullNames;
          ViewHints.Checked = Settings.CanvasHints;
          ViewMessages.Checked = Settings.CanvasMessages;
          ViewTooltip.Checked = Settings.TooltipEnabled;
          ShowObscure.Checked = Settings.ShowObscure;

          ViewLabels.Checked = Settings.CanvasDrawLabels;
          ViewLabelsAbove.Checked = Settings.CanvasLabelAbove;
          ViewLabelName.Checked = Settings.CanvasLabelName;
          ViewLabelPlugin.Checked = Settings.CanvasLabelPlugin;
          ViewLabelProfiler.Checked = Settings.CanvasLabelProfiler;
          ViewLabelProfilerSlow.Checked = Settings.CanvasLabelSlowOnly;
        };
      }

        /// <summary>
        /// Arranges the Display menu and its throttling submenu, whose check marks are refreshed in
        /// that submenu's own Opening handler.
        /// </summary>
        void CreateDisplayLayout()
      {
        Display.Items.AddRange(new MenuItem[] { DisplayPreview, DisplayWires, DisplayMeshes });
        Display.Items.AddSeparator();
        Display.Items.AddRange(new MenuItem[] { DisplayShowSelected, DisplayHideSelected });
        Display.Items.AddSeparator();
        Display.Items.AddRange(new MenuItem[] { DisplaySettings, DisplayRules, DisplayPreviewThrottling });

        DisplayPreviewThrottling.Items.AddRange(new MenuItem[] { DisplayThrottlingNone, DisplayThrottlingSlow, DisplayThrottlingMild, DisplayThrottlingFast });

        Display.Closing += EnableAllItems;

        Display.Opening += (_, __) =>
        {
          Document doc = Document;
          if (doc is null)
          {
            // Without a document, the preview switches and the selection items are unchecked and
            // disabled, and the handler returns early.
            DisplayPreview.Checked = false;
            DisplayPreview.Enabled = false;
            DisplayWires.Checked = false;
            DisplayWires.Enabled = false;
            DisplayMeshes.Checked = false;
            DisplayMeshes.Enabled = false;
            DisplayHideSelected.Enabled = false;
            DisplayShowSelected.Enabled = false;
            return;
          }

          DisplayPreview.Checked = doc.Preview.Enabled;
          DisplayPreview.Enabled = true;
          DisplayWires.Checked = doc.Preview.DrawWires;
          DisplayWires.Enabled = true;
          DisplayMeshes.Checked = doc.Preview.DrawMeshes;
          DisplayMeshes.Enabled = true;
          DisplayHideSelected.Enabled = doc.Objects.SelectedCount > 0;
          // Show Selected follows Hide Selected: both require at least one selected object.
          DisplayShowSelected.Enabled = DisplayHideSelected.Enabled;
        };

        DisplayPreviewThrottling.Opening += (_, __) =>
        {
          Document doc = Document;
          if (doc is null)
          {
            DisplayThrottlingNone.Checked = false;
            DisplayThrottlingSlow.Checked = false;
            DisplayThrottlingMild.Checked = false;
            DisplayThrottlingFast.Checked = false;
            return;
          }

          // Each item is checked only when the document's throttling equals that item's
          // DocumentPreview constant exactly.
          DisplayThrottlingNone.Checked = doc.Preview.Throttling == DocumentPreview.ThrottlingNone;
          DisplayThrottlingSlow.Checked = doc.Preview.Throttling == DocumentPreview.ThrottlingSlow;
          DisplayThrottlingMild.Checked = doc.Preview.Throttling == DocumentPreview.ThrottlingMild;
          DisplayThrottlingFast.Checked = doc.Preview.Throttling == DocumentPreview.ThrottlingFast;
        };
      }

        void CreateSolverLayout()
      {
        Solver.Items.AddRange(new MenuItem[] { SolverCompute, SolverRecompute });
        Solver.Items.AddSeparator();
        Solver.Items.AddRange(new MenuItem[] { SolverBakeSelected, SolverBakeDefault });
        Solver.Items.AddSeparator();
        Solver.Items.AddRange(new MenuItem[] { SolverDrag });

        Solver.Closing += EnableAllItems;

        Solver.Opening += (_, __) =>
        {
          Document doc = Document;
          if (doc is null)
          {
            SolverCompute.Enabled = false;
            SolverRecompute.Enabled = false;
            SolverBakeSelected.Enabled = false;
            SolverBakeDefault.Enabled = false;
            SolverDrag.Enabled = false;
            SolverDrag.Checked = false;
            return;
          }

          // Compute and Recompute need at least one object in the document. Baking needs a
          // selection.
          SolverCompute.Enabled = doc.Objects.Count > 0;
          SolverRecompute.Enabled = doc.Objects.Count > 0;
          SolverBakeSelected.Enabled = doc.Objects.SelectedCount > 0;
          SolverBakeDefault.Enabled = doc.Objects.SelectedCount > 0;
          SolverDrag.Enabled = true;
          // Canvas cannot be null here, because Document is obtained through it and was checked
          // above.
          SolverDrag.Checked = Canvas.ViewportDragging;
        };
      }

        void CreateHelpLayout()
      {
        // Help layout: general items first, then the content authoring items after a separator.
        Help.Items.AddRange(new MenuItem[] {
          HelpDocumentation,
          HelpAutomaticSpecs,
          HelpWipeCaches,
          HelpTutorials,
          HelpDiscourse });
        Help.Items.AddSeparator();

        Help.Items.AddRange(new MenuItem[] {
          HelpBrowseContent,
          HelpEditContent,
          HelpNewTerm,
          HelpNewSpec,
          HelpNewTopic });

        Help.Closing += EnableAllItems;

        Help.Opening += (_, __) =>
        {
          HelpAutomaticSpecs.Checked = Settings.AutomaticDocumentationContent.Value;

          try
          {
            // The number of cached images, counted recursively, picks one of three tooltips. Zero
            // disables the item, one uses the singular, and for example 7 gives "Wipe 7 cached
            // documentation images."
            int count = Directory.GetFiles(Docs.ImageCacheFolder, "*", SearchOption.AllDirectories).Length;
            if (count == 0)
            {
              HelpWipeCaches.Enabled = false;
              HelpWipeCaches.ToolTip = "There are no cached images to be wiped.";
            }
            else
            {
              HelpWipeCaches.Enabled = true;

              if (count == 1)
                HelpWipeCaches.ToolTip = "Wipe 1 cached documentation image.";
              else
                HelpWipeCaches.ToolTip = string.Format("Wipe {0} cached documentation images.", count);
            }
          }
          catch
          {
            // If the files cannot be counted, for example because the folder is missing, the item
            // stays enabled with a generic tooltip.
            HelpWipeCaches.Enabled = true;
            HelpWipeCaches.ToolTip = "Wipe all cached documentation images.";
          }

          // We don't have any tutorials at the moment.
          HelpTutorials.Enabled = false;

          // Only Visible is changed here. EnableAllItems touches Enabled alone, so once hidden
          // these items stay hidden.
          if (!Folders.IsInSourceFolder)
          {
            // We are not within the source code, so hide the content controls.
            HelpBrowseContent.Visible = false;
            HelpEditContent.Visible = false;
            HelpNewTerm.Visible = false;
            HelpNewSpec.Visible = false;
            HelpNewTopic.Visible = false;
          }
        };
      }

      /// <summary>
      /// Assigns the standard shortcuts. CKey supplies the platform's command modifier, and a few
      /// keys differ between macOS and other platforms.
      /// </summary>
      void AssignStandardShortCuts()
      {
        FileNew.Shortcut = CKey | Keys.N;
        FileOpen.Shortcut = CKey | Keys.O;
        FileSave.Shortcut = CKey | Keys.S;
        FileSaveAs.Shortcut = CKey | Keys.Shift | Keys.S;

        EditUndo.Shortcut = CKey | Keys.Z;
        EditRedo.Shortcut = CKey | Keys.Y;
        EditCut.Shortcut = CKey | Keys.X;
        EditCopy.Shortcut = CKey | Keys.C;
        EditPaste.Shortcut = CKey | Keys.V;
        EditPasteInPlace.Shortcut = CKey | Keys.Shift | Keys.V;
        EditPasteWithWires.Shortcut = CKey | Keys.W;
        // macOS uses Backspace for Delete, and other platforms use the Delete key.
        if (HostUtils.RunningOnOSX)
          EditDelete.Shortcut = Keys.Backspace;
        else
          EditDelete.Shortcut = Keys.Delete;
        EditSelectAll.Shortcut = CKey | Keys.A;
        EditDeselectAll.Shortcut = CKey | Keys.D;
        EditInvertSelection.Shortcut = CKey | Keys.I;
        EditSelectGroups.Shortcut = CKey | Keys.Shift | Keys.G;
        EditSelectWires.Shortcut = CKey | Keys.Shift | Keys.W;
        EditGroup.Shortcut = CKey | Keys.G;
        DisplayShowSelected.Shortcut = CKey | Keys.J;
        DisplayHideSelected.Shortcut = CKey | Keys.H;
        DisplayToggleSelected.Shortcut = CKey | Keys.T;

        // F5 computes and Shift+F5 recomputes on every platform.
        SolverCompute.Shortcut = Keys.F5;
        SolverRecompute.Shortcut = Keys.F5 | Keys.Shift;
        // On macOS baking uses Command+B, with Shift added for the default attributes. Elsewhere
        // it uses Insert and Shift+Insert.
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

        HelpDocumentation.Shortcut = Keys.F1;
        HelpBrowseContent.Shortcut = Keys.F2;
      }

    #endregion

    #endregion
  }
}
