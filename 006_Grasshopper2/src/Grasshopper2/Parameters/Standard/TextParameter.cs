/*
 * Holds text values and offers three flavours: plain strings, open-file paths and save-file paths.
 * The flavour decides the prompt UI, the modifier panel, the modifier icons and the
 * post-processing. For strings, ProcessResult can clean whitespace and change casing through
 * TextModifiers. For open-file paths with WatchFiles on, it keeps one file watcher per distinct
 * path, and every file event is routed through a 100 ms delayed method that asks the document's
 * solution to expire this parameter. Every constructor ends in Initialise, and all watchers are
 * disposed once the parameter leaves its document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Grasshopper2.Doc.Migration;
using GrasshopperIO;
using Grasshopper2.Doc;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Icon;
using Grasshopper2.Interop;
using Grasshopper2.UI;
using global::Eto.Forms;

namespace Grasshopper2.Parameters.Standard
{
    /// <summary>
    /// Text parameters store text.
    /// </summary>
    [IoId("00000000-8449-47A1-BD31-A648532645EB")]
    [Author("KimL")]
    public class TextParameter : Parameter<string>
    {
        /// <summary>
        /// Created in Initialise and kicked by OnFileEvent, so file events go through one delayed
        /// call into WatcherExpireHandler instead of each one expiring the parameter directly.
        /// </summary>
        private DelayedMethod _expireDebounce;
        /// <summary>
        /// Keyed by file path with case-insensitive comparison, so "C:\A.txt" and "c:\a.txt" share
        /// one watcher. Values come from Folders.WatchFile, and a path is only added when that call
        /// returned a non-null watcher.
        /// </summary>
        private readonly Dictionary<string, IDisposable> _watchers =
            new Dictionary<string, IDisposable>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Guards every read and write of _watchers in SyncFileWatchers and DisposeAllWatchers.
        /// </summary>
        private readonly object _watchersLock = new object();

        #region Saved properties
        /// <summary>
        /// Auto-update watched files.
        /// </summary>
        public bool WatchFiles { get; set; } = true; // Default newly created parameters to true
        #endregion // / Properties
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="TextParameter"/> class.
        /// </summary>
        public TextParameter() : base(new Nomen("Text", "Text. A sequence of textual characters with no" +
            " additional formatting or type-setting.", "Params",
            "Data"), Access.Tree) 
        { Initialise(); }



        /// <summary>
        /// Initializes a new instance of the <see cref="TextParameter"/> class.
        /// </summary>
        public TextParameter(Nomen nomen, Access access = Access.Tree) : base(nomen, access) 
        { Initialise(); }


        /// <summary>
        /// Initializes a new instance of the <see cref="TextParameter"/> class.
        /// </summary>
        public TextParameter(string name, string userName, string info, Access access = Access.Tree) : base(name, userName, info, access) 
        { Initialise(); }

        /// <summary>
        /// Store the instance to a writer.
        /// </summary>
        public override void Store(IWriter writer)
        {
            // Base data is written first; the keys below are each optional and are matched by name
            // in the reader constructor.
            base.Store(writer);


            // None is the reader's fallback, so it is only written when some casing is active.
            if (Casing != CasingBehaviour.None)
                writer.Integer32("Casing", (int)Casing);

            // Always written, although the reader would also fall back to false if it were
            // missing.
            writer.Boolean("CleanWhitespace", CleanWhitespace);

            // String is the reader's default flavour, so only the file flavours need a key.
            if (Flavour != TextFlavour.String)
                writer.Integer32("Flavour", (int)Flavour);

            // Skipped for null or empty arrays; in that case FileExtensions stays at its default
            // when the archive is read back.
            if (!FileExtensions.IsNullOrEmpty())
                writer.StringArray("FileExtensions", FileExtensions ?? Array.Empty<string>());

            // Only false is stored because the reader assumes true when the key is absent.
            if (!WatchFiles)
                writer.Boolean("WatchFiles", WatchFiles);
 
        }

        /// <summary>
        /// Restore the instance from a reader.
        /// </summary>
        public TextParameter(IReader reader) : base(reader)
        {

            // Each property falls back to the same value Store omits, so a round trip restores the
            // same settings.
            if (reader.HasItem("Casing"))
                Casing = (CasingBehaviour)reader.Integer32("Casing");
            else
                Casing = CasingBehaviour.None;


            if (reader.HasItem("CleanWhitespace"))
                CleanWhitespace = reader.Boolean("CleanWhitespace");
            else
                CleanWhitespace = false;

            // Reset before the optional read so a missing key means a plain string prompt.
            Flavour = TextFlavour.String;

            if (reader.HasItem("Flavour"))
                Flavour = (TextFlavour)reader.Integer32("Flavour");

            // With no key, FileExtensions keeps its default, and AddFileFilters then adds no
            // filters.
            if (reader.HasItem("FileExtensions"))
                FileExtensions = reader.StringArray("FileExtensions");

            // Archives without this key get auto-updating turned on, matching the default for new
            // parameters.
            WatchFiles = true; // Fallback for older definitions

            if (reader.HasItem("WatchFiles"))
                WatchFiles = reader.Boolean("WatchFiles");

            // Runs last so the debouncer and the document subscription exist for restored
            // parameters, as for every other constructor.
            Initialise();
        }
        #endregion // / Constructors

        /// <summary>
        /// String flavour uses the base prompt, and the file flavours show a single-selection
        /// dialog. A cancelled dialog or an unknown flavour returns null.
        /// </summary>
        protected override IPear PickOneItem()
        {
            switch (Flavour)
            {
                case TextFlavour.String: return base.PickOneItem();
                case TextFlavour.OpenFile:
                    var openDlg = new OpenFileDialog()
                    {
                        MultiSelect = false,
                        Title = "Select file…",
                    };

                    AddFileFilters(openDlg);

                    // The dialog is parented to Editor.ThisOrRhino; anything other than Ok returns
                    // null.
                    if (openDlg.ShowDialog(Editor.ThisOrRhino) != DialogResult.Ok)
                        return null;

                    // The chosen path is stored as a plain string item and is not checked for
                    // existence.
                    return Garden.Pear(openDlg.FileName);

                case TextFlavour.SaveFile:
                    var saveDlg = new SaveFileDialog()
                    {
                        Title = "Save file…",
                    };

                    AddFileFilters(saveDlg);

                    if (saveDlg.ShowDialog(Editor.ThisOrRhino) != DialogResult.Ok)
                        return null;

                    // The save dialog only yields a path; no file is written here.
                    return Garden.Pear(saveDlg.FileName);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Tree version of PickOneItem. The open dialog allows multi-select and yields one pear per
        /// selected file, while the save flavour always produces a single-item tree.
        /// </summary>
        protected override ITree PickManyItems()
        {
            switch (Flavour)
            {
                case TextFlavour.String: return base.PickManyItems();
                case TextFlavour.OpenFile:
                    var openDlg = new OpenFileDialog()
                    {
                        MultiSelect = true,
                        Title = "Select files…",
                    };

                    AddFileFilters(openDlg);

                    if (openDlg.ShowDialog(Editor.ThisOrRhino) != DialogResult.Ok)
                        return null;

                    // Filenames are kept in dialog order, e.g. picking a.txt and b.txt gives a
                    // two-item tree in that order.
                    List<Pear<string>> pearList = new List<Pear<string>>();
                    foreach (var f in openDlg.Filenames)
                    {
                        pearList.Add(Garden.Pear(f));
                    }
                    return Garden.TreeFromPears(pearList);

                case TextFlavour.SaveFile:
                    var saveDlg = new SaveFileDialog()
                    {
                        Title = "Save file…",
                    };

                    AddFileFilters(saveDlg);

                    if (saveDlg.ShowDialog(Editor.ThisOrRhino) != DialogResult.Ok)
                        return null;

                    // Wrapped in a one-element array so both file flavours return the same tree
                    // type.
                    return Garden.TreeFromPears(new Pear<string>[]
                    {
                        Garden.Pear(saveDlg.FileName)
                    });

                default:
                    return null;
            }
        }

        /// <summary>
        /// Turns each FileExtensions entry of the form name|extensions into a dialog filter. For
        /// example, "Text files|*.txt" adds a filter named "Text files" for "*.txt".
        /// </summary>
        private void AddFileFilters(FileDialog dialog)
        {
            // Null or empty arrays leave the dialog without filters, so it shows its default
            // listing.
            if (FileExtensions.IsNullOrEmpty())
            {
                return;
            }
            foreach (string ext in FileExtensions)
            {
                // Blank entries are skipped instead of producing a filter with empty parts.
                if (string.IsNullOrWhiteSpace(ext))
                {
                    continue;
                }
                var filter = ext.Split('|');
                // Entries that do not split into exactly two parts, such as "txt" or "a|b|c", are
                // ignored silently.
                if (filter.Length == 2)
                    dialog.Filters.Add(new FileFilter(filter[0], filter[1]));
            }
        }
        #region Prompt UI
        /// <summary>
        /// Shared tail of every constructor.
        /// </summary>
        private void Initialise()
        {
            // Runs WatcherExpireHandler 100 ms after being kicked, and is not started until the
            // first file event.
            _expireDebounce = new DelayedMethod(
                WatcherExpireHandler,
                TimeSpan.FromMilliseconds(100),
                startImmediately: false);
            // Lets the parameter react when it is moved out of its document.
            DocumentChanged += OnDocumentChanged;
        }

        private void OnDocumentChanged(object sender, ObjectDocumentEventArgs e)
        {
            // A null new document means the parameter was removed, so no file should keep
            // triggering expiries for it.
            if (e.NewDocument == null)
                DisposeAllWatchers();
        }
        #endregion // /Prompt UI
        #region File watch
        /// <summary>
        /// Brings the watcher set in line with the paths in the final data. Watchers for paths that
        /// disappeared are disposed, watchers for new paths are created, and existing ones are
        /// kept, so an unchanged path is not re-watched each solution.
        /// </summary>
        private void SyncFileWatchers(SolutionData data)
        {
            // Watching only applies to open-file paths in a document with WatchFiles on; in any
            // other case every watcher is dropped.
            if (Flavour != TextFlavour.OpenFile || !WatchFiles || Document == null)
            {
                DisposeAllWatchers();
                return;
            }

            var watched = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // If the data is not a string tree, watched stays empty and every existing watcher is
            // removed below.
            var strTree = data.Tree() as Tree<string>;
            if (strTree != null)
            {
                foreach (var path in strTree.NonNullItems)
                {
                    // Blank items are skipped, and the HashSet drops case-insensitive duplicates,
                    // so two items naming the same file share one watcher.
                    if (!string.IsNullOrWhiteSpace(path))
                        watched.Add(path);
                }
            }

            lock (_watchersLock)
            {
                // Stale keys are collected first because the dictionary cannot be modified while
                // its keys are being enumerated.
                var toRemove = new List<string>();
                foreach (var existing in _watchers.Keys)
                {
                    if (!watched.Contains(existing))
                        toRemove.Add(existing);
                }
                foreach (var path in toRemove)
                {
                    _watchers[path]?.Dispose();
                    _watchers.Remove(path);
                }

                foreach (var path in watched)
                {
                    if (_watchers.ContainsKey(path)) continue;
                    // OnFileEvent is passed for all four callbacks, so every kind of reported file
                    // event takes the same delayed path.
                    var w = Folders.WatchFile(path, 
                        OnFileEvent,
                        OnFileEvent,
                        OnFileEvent,
                        OnFileEvent);
                    // A null watcher is not stored, so that path is tried again on the next sync.
                    if (w != null)
                        _watchers[path] = w;
                }
            }
        }

        /// <summary>
        /// Disposes and forgets every watcher under the lock; calling it with no watchers is
        /// harmless.
        /// </summary>
        private void DisposeAllWatchers()
        {
            lock (_watchersLock)
            {
                foreach (var w in _watchers.Values)
                    w?.Dispose();
                _watchers.Clear();
            }
        }

        /// <summary>
        /// The path is ignored because any change expires the whole parameter.
        /// </summary>
        private void OnFileEvent(string path)
        {
            _expireDebounce?.Kick();
        }

        /// <summary>
        /// Called by the debouncer; if the parameter has no document, nothing happens.
        /// </summary>
        private void WatcherExpireHandler()
        {
            Document?.Solution.DelayedExpire(this);
        }
        #endregion // /File watch
        #region Modifiers
        /// <summary>
        /// Only string and open-file flavours get panel controls; the save-file flavour adds
        /// nothing.
        /// </summary>
        protected override void AppendCustomModifiers(InputPanel panel)
        {
            switch (Flavour)
            {
                case TextFlavour.String:
                    AppendStringModifiers(panel);
                    break;

                case TextFlavour.OpenFile:
                    AppendFileModifiers(panel);
                    break;

                default:
                    break;
            }     
        }

        /// <summary>
        /// Builds a bar of three casing toggles plus a whitespace toggle, then a second bar with a
        /// copy button. Each casing toggle records an undo step before changing Casing, then
        /// expires the parameter and starts a regular solution.
        /// </summary>
        private void AppendStringModifiers(InputPanel panel)
        {
            using (panel.BeginCategory("Modifiers"))
            {
                Bar modifiers = new Bar();
                modifiers.Style = modifiers.Style.WithoutCategories();

                var lcIcon = StandardIcons.ModifierLowercase();
                var ucIcon = StandardIcons.ModifierUppercase();
                var wcIcon = StandardIcons.ModifierWordcase();
                var ccIcon = StandardIcons.ModifierWhitespace();

                // Turning this on while lower case is already set returns early, so no undo record
                // or re-solve is made.
                var lcToggle = modifiers.AddRadioToggle(lcIcon, (Nomen)"Casing.Casing.Lower Case//Convert all text to lower case.", Casing == CasingBehaviour.Lower, (arg) =>
                {
                    if (arg)
                    {
                        if (Casing == CasingBehaviour.Lower)
                            return;
                        // The undo record is added before the assignment so the property action
                        // can capture the old value.
                        AddUndoRecord(new VerbNoun("Enable", "Lowercase"), new PropertyAction(this, "Casing", Effects.ExpireSolution));
                        Casing = CasingBehaviour.Lower;
                    }
                    else
                    {
                        // Turning off only clears Casing when lower case is the active mode, so
                        // switching off a toggle that is not current never resets another casing.
                        if (Casing != CasingBehaviour.Lower)
                            return;
                        AddUndoRecord(new VerbNoun("Disable", "Lowercase"), new PropertyAction(this, "Casing", Effects.ExpireSolution));
                        Casing = CasingBehaviour.None;
                    }

                    // Expiring alone does not recompute; the solution is started so the new casing
                    // shows at once.
                    Expire();
                    Document?.Solution.Start(SolutionMode.Regular);
                });

                // Same pattern as the lower-case toggle, for Upper.
                var ucToggle = modifiers.AddRadioToggle(ucIcon, (Nomen)"Casing.Casing.Upper Case//Convert all text to UPPER CASE.", Casing == CasingBehaviour.Upper, (arg) =>
                {
                    if (arg)
                    {
                        if (Casing == CasingBehaviour.Upper)
                            return;
                        AddUndoRecord(new VerbNoun("Enable", "Uppercase"), new PropertyAction(this, "Casing", Effects.ExpireSolution));
                        Casing = CasingBehaviour.Upper;
                    }
                    else
                    {
                        if (Casing != CasingBehaviour.Upper)
                            return;
                        AddUndoRecord(new VerbNoun("Disable", "Uppercase"), new PropertyAction(this, "Casing", Effects.ExpireSolution));
                        Casing = CasingBehaviour.None;
                    }

                    Expire();
                    Document?.Solution.Start(SolutionMode.Regular);
                });

                // Same pattern again, for Word.
                var wcToggle = modifiers.AddRadioToggle(wcIcon, (Nomen)"Casing.Casing.Word Case//Convert all text to Word Case.", Casing == CasingBehaviour.Word, (arg) =>
                {
                    if (arg)
                    {
                        if (Casing == CasingBehaviour.Word)
                            return;
                        AddUndoRecord(new VerbNoun("Enable", "Wordcase"), new PropertyAction(this, "Casing", Effects.ExpireSolution));
                        Casing = CasingBehaviour.Word;
                    }
                    else
                    {
                        if (Casing != CasingBehaviour.Word)
                            return;
                        AddUndoRecord(new VerbNoun("Disable", "Wordcase"), new PropertyAction(this, "Casing", Effects.ExpireSolution));
                        Casing = CasingBehaviour.None;
                    }

                    Expire();
                    Document?.Solution.Start(SolutionMode.Regular);
                });

                modifiers.AddSpacer();

                // Whitespace cleaning is independent of casing and can be combined with any of the
                // casing modes.
                var wsToggle = modifiers.AddRadioToggle(ccIcon, (Nomen)("Cleaning.Clean Whitespace//Clean up all whitespace. This replaced all consecutive whitespace" +
                    " characters with a single space."), CleanWhitespace, (arg) =>
                {
                    // Only a real change creates an undo record and a new solution.
                    if (CleanWhitespace != arg)
                    {
                        AddUndoRecord(new VerbNoun("Toggle", "Clean Whitespace"), new PropertyAction(this, "CleanWhitespace", Effects.ExpireSolution));
                        CleanWhitespace = arg;
                        Expire();
                        Document?.Solution.Start(SolutionMode.Regular);
                    }
                });

                // Each toggle gets its own shade of blue when on.
                lcToggle.OnColour = OpenColor.Blue7;
                ucToggle.OnColour = OpenColor.Blue6;
                wcToggle.OnColour = OpenColor.Blue5;
                wsToggle.OnColour = OpenColor.Blue4;

                lcToggle.Optional = true;
                ucToggle.Optional = true;
                wcToggle.Optional = true;
                wsToggle.Optional = true;

                panel.Add(new BarControl(modifiers));


                // Extra row with buttons. 

                Bar extra = new Bar();
                extra.Style = extra.Style.WithoutCategories();
                // Copies all items, one per line, with "<null>" for null pears or items. For
                // example, "a", null and "b" copy as three lines: a, <null>, b. It reads State, so
                // it copies data after modifiers; if there is no string tree, the clipboard is
                // left untouched.
                extra.AddPushButton(null, new Nomen("Copy Contents", "Copy the content into the clipboard."), () =>
                {
                    var tree = State?.Data?.Tree() as Tree<string>;
                    if (tree != null)
                    {
                        StringBuilder sb = new StringBuilder();
                        foreach (var pear in tree.AllPears)
                        {
                            if (sb.Length > 0)
                                sb.AppendLine();
                            if (pear == null || pear.Item is null)
                                sb.Append("<null>");
                            else
                                sb.Append(pear.Item);
                        }
                        Clipboard.Instance.Text = sb.ToString();
                    }
                });
                panel.Add(new BarControl(extra));


            }
        }

        /// <summary>
        /// Open-file flavour only shows the auto-update toggle.
        /// </summary>
        private void AppendFileModifiers(InputPanel panel)
        {
            using (panel.BeginCategory("Auto Updates"))
            {
                Bar modifiers = new Bar();
                modifiers.Style = modifiers.Style.WithoutCategories();

                Nomen tooltip = new Nomen("Auto Update",
                    "Trigger a new solution whenever any of the files that pass through this parameter are modified.");

                // Unlike the string toggles, this neither expires nor starts a solution. It
                // refreshes the icons and layout, and the watcher set itself only changes on the
                // next ProcessResult.
                var wsToggle = modifiers.AddRadioToggle(null, tooltip, WatchFiles, (arg) =>
                {
                    if (WatchFiles != arg)
                    {
                        AddUndoRecord(new VerbNoun("Toggle", "Watch Files"), new PropertyAction(this, "WatchFiles", Effects.ExpireSolution));
                        WatchFiles = arg;
                        ClearModifierIcons();
                        FoundingObject.Attributes.InvalidateLayout();
                    }
                });

                wsToggle.OnColour = OpenColor.Pink8;
                wsToggle.Optional = true;
                panel.Add(new BarControl(modifiers));
            }
        }


        /// <summary>
        /// String flavour shows at most one casing icon plus the whitespace icon, and open-file
        /// flavour shows the watch icon; save-file shows none.
        /// </summary>
        protected override ModifierIcons AppendModifierIcons(ModifierIcons icons)
        {
            switch (Flavour)
            {
                case TextFlavour.String:

                    switch (Casing)
                    {
                        case CasingBehaviour.Lower:
                            icons = icons.Append(StandardIcons.ModifierLowercase(), "Lower case", "Turns all text in this parameter into lower case.");
                            break;

                        case CasingBehaviour.Upper:
                            icons = icons.Append(StandardIcons.ModifierUppercase(), "Upper case", "Turns all text in this parameter into UPPER CASE.");
                            break;

                        case CasingBehaviour.Word:
                            icons = icons.Append(StandardIcons.ModifierWordcase(), "Word case", "Turns all text in this parameter into Word Case.");
                            break;

                        default:
                            break;
                    }

                    if (CleanWhitespace)
                        icons = icons.Append(StandardIcons.ModifierWhitespace(), "Clean Whitespace", "Clean up all whitespace in this parameter.");

                    break;

                case TextFlavour.OpenFile:

                    if (WatchFiles)
                        icons = icons.Append(StandardIcons.ModifierAutoUpdate(), "Watch Files", "File changes automatically trigger a new solution.");

                    break;
            }
            
            return icons;
        }
        #endregion

        /// <summary>
        /// The custom icon of this object.
        /// </summary>
        protected override IIcon IconInternal => StandardIcons.Parameters.Text;

        /// <summary>
        /// Which type of UI prompt to use.
        /// </summary>
        public TextFlavour Flavour { get; set; }

        /// <summary>
        /// File extensions for filters. In the form of [name]|[extensions].
        /// </summary>
        public string[] FileExtensions { get; set; }

        #region Transformations


        /// <summary>
        /// Casing to apply to all texts.
        /// </summary>
        public CasingBehaviour Casing { get; set; }

        /// <summary>
        /// Clean whitespace.
        /// </summary>
        public bool CleanWhitespace { get; set; }


        /// <summary>
        /// Apply modifications to texts.
        /// </summary>
        protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult)
        {
            // Base processing runs first, and modifiers act on its result.
            intermediateResult = base.ProcessResult(solution, intermediateResult);

            // The modifers only apply to strings.

            if (Flavour == TextFlavour.String)
            {
                var tree = intermediateResult.Tree() as Tree<string>;
                if (tree != null)
                {

                    // The tree is only rebuilt when at least one modifier is active.
                    if (CleanWhitespace || Casing != CasingBehaviour.None)
                    {
                        // Captures the current settings so every twig in this pass uses the same
                        // ones.
                        var modifiers = new TextModifiers(CleanWhitespace, Casing);
                        // Each twig is mapped through TextModifiers.Modify and the new tree
                        // replaces the old one in the result.
                        tree = tree.ModifyTwigs(null, modifiers.Modify);
                        intermediateResult.SetTree(tree);
                    }
                }
            }

            // Runs for every flavour so that leaving the open-file flavour also disposes the
            // watchers.
            SyncFileWatchers(intermediateResult);

            return intermediateResult;

        }

        /// <summary>
        /// Holds whitespace and casing settings and applies them per twig and then per string.
        /// </summary>
        private sealed class TextModifiers
        {
            private readonly bool _clean;
            private readonly CasingBehaviour _casing;

            public TextModifiers(bool clean, CasingBehaviour casing)
            {
                _clean = clean;
                _casing = casing;
            }

            public Twig<string> Modify(Twig<string> twig)
            {
                // Delegates to the string overload for each item, with no cancellation.
                return twig.Apply(Modify, null, CancellationToken.None);
            }

            /// <summary>
            /// Cleaning trims and then collapses each run of whitespace into one space, before
            /// casing is applied. For example, "  a \t\n b " becomes "a \t\n b" after trimming and
            /// then "a b".
            /// </summary>
            private string Modify(string text)
            {
                if (_clean)
                {
                    text = text.Trim();
                    var sb = new StringBuilder(text.Length);
                    var isPrevWhitespace = false;
                    for (int i = 0; i < text.Length; i++)
                    {
                        var c = text[i];
                        if (char.IsWhiteSpace(c))
                        {
                            // Only the first whitespace character of a run is written, and always
                            // as a plain space, so tabs and newlines become spaces too.
                            if (!isPrevWhitespace)
                            {
                                isPrevWhitespace = true;
                                sb.Append(' ');
                            }
                        }
                        else
                        {
                            sb.Append(c);
                            isPrevWhitespace = false;
                        }
                    }

                    text = sb.ToString();
                }

                switch (_casing)
                {
                    case CasingBehaviour.Lower:
                        // Lower and upper case use the invariant culture, so results do not depend
                        // on the user's locale.
                        return text.ToLowerInvariant();

                    case CasingBehaviour.Upper:
                        return text.ToUpperInvariant();

                    case CasingBehaviour.Word:
                        // Word casing is done by Prose.ToWordCase.
                        return Prose.ToWordCase(text);

                    default:
                        return text;
                }
            }
        }

        /// <summary>
        /// How to do with the casing of the text.
        /// </summary>
        public enum CasingBehaviour : int
        {
            /// <summary>
            /// Do nothing with the text (the default).
            /// </summary>
            None = 0,

            /// <summary>
            /// Turn all text in the parameter into lower case.
            /// </summary>
            Lower = 1,

            /// <summary>
            /// Turn all text in the parameter into UPPER CASE.
            /// </summary>
            Upper = 2,

            /// <summary>
            /// Turn all text in the parameter into Word Case.
            /// </summary>
            Word = 3,
        }
        #endregion

    }
    /// <summary>
    /// Migration
    /// </summary>
    public sealed class TextParameterMigrator : IMigrateParameter
    {
        /// <summary>
        /// The GUID of this type.
        /// </summary>
        Guid IMigrateBase.Grasshopper1Id => new Guid("3ede854e-c753-40eb-84cb-b48008f14fd4");

        /// <summary>
        /// Given a wrapper, create a Future instance based on it.
        /// </summary>
        IDocumentObject IMigrateParameter.Migrate(IGH_Param wrapper) => new TextParameter();
    }
}
