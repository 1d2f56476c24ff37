/*
 * Keeps one RUI user-interface file in memory: its macros, menus, toolbar groups, toolbars,
 * bitmaps and vector icons, plus file-level settings such as its id, bound plug-in, locale and
 * load script. LoadFile reads the XML. ParseXmlDocument applies the root attributes and hands each
 * child element to the matching collection's CreateFromXmlNode. SaveFile writes through WriteEvent
 * into a temporary file, then swaps that file into place with retries. The import methods copy
 * toolbars, the toolbars they link to, and their macros and bitmaps from another RuiFile. They
 * give every copy a fresh id and rewrite the links through old-to-new id dictionaries. The
 * modified flag is the OR of this file's own flag and each collection's flag, and reading
 * suppresses setting it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Rhino;
using Rhino.Runtime;
using Rhino.UI;
using Rhino.UI.Controls;
using RhinoWin = RhinoWindows.Forms;


namespace Toolbars
{
    /// <summary>
    /// An in memory instance of a RUI file
    /// </summary>
    class RuiFile : IDisposable
    {
        /// <summary>
        /// Highest major_ver this code writes and accepts. Both WriteEvent and ParseXmlDocument
        /// reject versions outside 2 through this value. A save that asks for V7 writes version 4
        /// instead.
        /// </summary>
        private const int CURRENT_RUI_VERSION = 5;//2 - first public rui version, 3 - macro library items are in their own collection, 4 - save as version 7 files

        /// <summary>
        /// Vector icons that belong to this file. GetBitmap searches them first, and they are
        /// written under the root element and read back from an "icons" node.
        /// </summary>
        internal VectorIconCollection Icons { get; } = new VectorIconCollection();

        /// <summary>
        /// DPI scale stored in the file's "dpi_scale" attribute at load. It stays 0 if the file
        /// never had one, and DockBarInfoScale treats any value below 100 as 100.
        /// </summary>
        private int m_read_dpi_scale;
        #region members
        /// <summary>
        /// Flag to indicate RUI file is being read
        /// </summary>
        public bool IsReadingFile { get; private set; }

        /// <summary>
        /// Does this file represent unsaved changes
        /// </summary>
        public bool IsModified
        {
            // True if any of the four tracked collections reports a change, or if this file's own
            // flag is set. The extend-Rhino menus and the bitmap sets are not part of this check.
            get { return (this.Macros.IsModified || this.Menus.IsModified || this.ToolBarGroups.IsModified || this.ToolBars.IsModified || m_bIsModified); }
            set
            {
                // When RUI files are being read we may receive calls to set IsModified(True) - don't let this happen
                if (value && IsReadingFile) return;

                // Setting true only records this file's own flag. Setting false also clears each
                // collection's flag, so after a successful save IsModified reads false.
                m_bIsModified = value;
                // Clearing runs down into the collections because the getter ORs their flags.
                // Without it, a clean save would still report changes.
                if (!value)
                {
                    this.Macros.IsModified = false;
                    this.Menus.IsModified = false;
                    this.ToolBarGroups.IsModified = false;
                    this.ToolBars.IsModified = false;
                }
            }
        }
        /// <summary>
        /// File-level changes that no collection tracks, such as the plug-in id or default locale
        /// changing.
        /// </summary>
        protected bool m_bIsModified;

        /// <summary>
        /// Indicator to load images as read-only. This can affect interaction with UI.
        /// In particular, image collections won't be edited.
        /// </summary>
        public bool IsLibraryFile { get; set; }

        /// <summary>
        /// Read from and written to the root "localize" attribute, and not used anywhere else here.
        /// </summary>
        private bool Localize { get; set; }

        /// <summary>
        /// local id used by the ruly editor and controls and properties in Rhino
        /// </summary>
        private Guid m_plugin_id = Guid.Empty;

        /// <summary>
        /// Macro item collection
        /// </summary>
        internal MacroCollection Macros
        {
            // Each collection is created lazily on first access. ParseMainCollectionNodes replaces
            // the backing field outright when the file has a matching node.
            get { return m_MacroCollection ?? (m_MacroCollection = new MacroCollection(this)); }
        }
        private MacroCollection m_MacroCollection;

        /// <summary>
        /// Menu collection
        /// </summary>
        internal MenuCollection Menus
        {
            // The false argument marks the ordinary menu collection, as opposed to the
            // extend-Rhino menus below.
            get { return m_MenuCollection ?? (m_MenuCollection = new MenuCollection(this, false)); }
        }
        private MenuCollection m_MenuCollection;

        /// <summary>
        /// Menu collection of extendRhinoMenu items
        /// </summary>
        internal MenuCollection ExtendRhinoMenus
        {
            // The true argument selects the extend-Rhino flavour. That choice decides which XML
            // node name this collection reads and writes.
            get { return m_ExtendRhinoMenus ?? (m_ExtendRhinoMenus = new MenuCollection(this, true)); }
        }
        private MenuCollection m_ExtendRhinoMenus;

        /// <summary>
        /// Toolbarlet collection
        /// </summary>
        internal ToolBarGroupCollection ToolBarGroups
        {
            // Lazily created, like the other collections. Dispose releases it and nulls the field,
            // so a later access after disposal builds a new empty collection.
            get { return m_ToolBarGroupCollection ?? (m_ToolBarGroupCollection = new ToolBarGroupCollection(this)); }
        }
        private ToolBarGroupCollection m_ToolBarGroupCollection;

        /// <summary>
        /// Toolbar collection
        /// </summary>
        internal ToolBarCollection ToolBars
        {
            get { return m_ToolBarCollection ?? (m_ToolBarCollection = new ToolBarCollection(this)); }
        }
        private ToolBarCollection m_ToolBarCollection;

        /// <summary>
        /// Bitmaps, Aliases and Toolbar Icons
        /// </summary>
        internal BitmapCollections Bitmaps
        {
            // Bitmap sets hold small, medium and large images per id. Importing copies images into
            // them, and GetBitmap falls back to them last.
            get { return m_bitmap_sets ?? (m_bitmap_sets = new BitmapCollections(this)); }
        }
        private BitmapCollections m_bitmap_sets;

        /// <summary>
        /// If applicable, returns the file that was used to load the plugin with.
        /// </summary>
        internal Guid LoadedByPlugIn { get; set; }

        /// <summary>
        /// Checks whether the RuiFile was loaded by a plug-in.
        /// </summary>
        internal bool WasLoadedByPlugIn { get { return LoadedByPlugIn != Guid.Empty; } }

        /// <summary>
        /// The full path filename, or null if the rui file has not been named
        /// </summary>
        protected string m_filename = null;
        /// <summary>
        /// The setter is internal. The alias is rebuilt only when the new path differs from the old
        /// one in an ordinal, case-sensitive comparison.
        /// </summary>
        public string FileName
        {
            get { return m_filename; }
            internal set
            {
                // String.Compare with ignoreCase false. Assigning a path that differs only in
                // letter case still counts as a change and rebuilds the alias.
                if (0 != string.Compare(m_filename, value, false))
                {
                    m_filename = value;
                    m_filealias = string.Empty;
                    // The file collection derives the alias from the full path. LoadFile and
                    // SaveFile repeat this same pairing directly on the fields.
                    m_filealias = RuiEnvironment.FileCollection.BuildFileAlias(value);
                }
            }
        }

        /// <summary>
        /// The fileid should be unique amongst all RUI files
        /// </summary>
        protected Guid m_file_id = Guid.NewGuid();
        /// <summary>
        /// Set to a new Guid at construction. Loading may replace it with the id stored in the
        /// file, following the library and duplicate rules in ParseXmlDocument.
        /// </summary>
        public Guid ID { get { return m_file_id; } }

        /// <summary>
        /// Gets/sets the plug-in ID the RUI file is bound to.
        /// </summary>
        public Guid PlugInId
        {
            get { return m_plugin_id; }
            set
            {
                // Only a real change marks the file modified. During a file read, the IsModified
                // setter ignores the true value anyway.
                if (value != m_plugin_id)
                {
                    m_plugin_id = value;
                    this.IsModified = true;
                }
            }
        }

        /// <summary>
        /// Custom file alias so it can be referenced elsewhere
        /// </summary>
        protected string m_filealias = string.Empty;
        public string FileAlias { get { return m_filealias; } }

        /// <summary>
        /// Associated file path from FileName, or null if rui file name is null or empty
        /// </summary>
        public string FileFolder
        {
            // Path.GetDirectoryName can itself return null, for example for a root path, so
            // callers must handle null in both cases.
            get { return !String.IsNullOrEmpty(FileName) ? System.IO.Path.GetDirectoryName(FileName) : null; }
        }

        /// <summary>
        /// Locale id used to display the current rui-file - default is 1033 (English)
        /// </summary>
        private uint m_default_locale = 1033;
        public uint DefaultLocale
        {
            get { return m_default_locale; }
            set
            {
                // Assigning the same value again leaves IsModified untouched. The field is written
                // either way.
                if (m_default_locale != value)
                {
                    this.IsModified = true;
                }
                // ParseXmlDocument writes the backing field directly from "default_language_id",
                // so loading never raises the modified flag through this setter.
                m_default_locale = value;
            }
        }

        /// <summary>
        /// Load script(s) that were stored from last session (in rui file)
        /// </summary>
        private string m_LoadScript = null;
        #endregion

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="libraryFile"></param>
        public RuiFile(bool libraryFile)
        {
            // The library flag must be set before LoadFile. It decides how the file id is
            // validated and whether menus and toolbars are read or written at all.
            IsLibraryFile = libraryFile;
        }

        #region methods
        /// <summary>
        /// Scale factor between the current DPI scale and the DPI scale the file was read with
        /// </summary>
        public float DockBarInfoScale
        {
            get
            {
                // Ratio of the current DPI scale to the scale the file was saved with. For
                // example, current 150 and stored 100 gives 1.5/1.0 = 1.5. Current 200 and stored
                // 150 gives about 1.333. A missing stored value of 0 is clamped to 100.
                return ((float)RhinoWin.Dpi.DpiScale()/100.0f)/((float)Math.Max(100,m_read_dpi_scale)/100.0f);
            }
        }

        public override String ToString()
        {
            // Falls back to the full path when no alias exists. If both are empty the result is
            // empty, apart from a possible read-only suffix.
            string sName = this.FileAlias;
            if (string.IsNullOrEmpty(sName))
                sName = this.FileName;
            // The suffix is added only when the file exists on disk and has the read-only
            // attribute. An unsaved or unnamed file never shows it.
            if (File.Exists(this.FileName) && new System.IO.FileInfo(this.FileName).IsReadOnly)
                sName = sName + " " + Localization.LocalizeString("(read-only)", 268);
            return sName;
        }

        /// <summary>
        /// Close this file and free up resources
        /// </summary>
        public void Dispose()
        {
            // The null assignment sits outside the if, so each field is cleared whether or not it
            // held a collection. Later property access would rebuild an empty one.
            if (null != m_MacroCollection) m_MacroCollection.Dispose(); m_MacroCollection = null;
            if (null != m_MenuCollection) m_MenuCollection.Dispose(); m_MenuCollection = null;
            if (null != m_ExtendRhinoMenus) m_ExtendRhinoMenus.Dispose(); m_ExtendRhinoMenus = null;
            if (null != m_ToolBarGroupCollection) m_ToolBarGroupCollection.Dispose(); m_ToolBarGroupCollection = null;
            if (null != m_ToolBarCollection) m_ToolBarCollection.Dispose(); m_ToolBarCollection = null;
            if (null != m_bitmap_sets) m_bitmap_sets.Dispose(); m_bitmap_sets = null;

            // Icons is a get-only property, so it is disposed but cannot be cleared like the
            // collection fields above.
            if (null != this.Icons) this.Icons.Dispose();
        }

        /// <summary>
        /// Load a bitmap from the collection
        /// </summary>
        /// <param name="iconId"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public Bitmap GetBitmap(Guid iconId, Size size)
        {
            // Any exception from the three lookups is swallowed, and the method returns null, so
            // callers must treat null as "no image".
            try
            {
                Bitmap retBmp;
                // Lookup order is this file's vector icons, then the shared static vector icon
                // cache, then this file's bitmap sets. The first non-null hit wins.
                retBmp = this.Icons.GetBitmapForId(iconId, size);
                if (null != retBmp)
                    return retBmp;

                retBmp = VectorIconCollection.GetCachedBitmapForId(iconId, size);
                if (null != retBmp)
                    return retBmp;

                // The result of the last source is returned even when it is null.
                retBmp = this.Bitmaps.GetBitmapForId(iconId, size);

                return retBmp;
            }
            catch { }
            return null;
        }
        /// <summary>
        /// Load a bitmap from the collection
        /// </summary>
        /// <param name="iconId"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public Bitmap GetBitmap(Guid iconId, BitmapCollections.CollectionImageSize size)
        {
            // Converts the size enum to a pixel size and scales it for the current DPI before the
            // Guid-and-Size lookup.
            Size sz = BitmapCollections.BitmapSize(size);
            sz = RhInteropServices.ScaleSizeForDpi(sz);
            return GetBitmap(iconId, sz);
        }

        public bool DrawBitmap(Guid bitmapId, Graphics g, BitmapCollections.CollectionImageSize size, Point destination)
        {
            // Same enum-to-DPI-scaled size conversion as GetBitmap. The rectangle starts at the
            // given point.
            Size sz = BitmapCollections.BitmapSize(size);
            sz = RhInteropServices.ScaleSizeForDpi(sz);
            return DrawBitmap(bitmapId, g, new Rectangle(destination, sz));
        }

        public bool DrawBitmap(Guid bitmapId, Graphics g, Rectangle destination)
        {
            int height = destination.Height;
            int width = destination.Width;
            // Requests a square bitmap sized by the smaller side of the destination. A 32×24
            // rectangle asks for 24×24.
            Size size = (height < width) ? new Size(height, height) : new Size(width, width);

            Bitmap bmp = this.GetBitmap(bitmapId, size);
            if (null != bmp)
            {
                // The graphics modes are saved here and restored after drawing, so the caller's
                // Graphics state is left as it was.
                CompositingMode oldcm = g.CompositingMode;
                InterpolationMode oldim = g.InterpolationMode;

                g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;
                // The image is drawn unscaled at the rectangle's top-left corner. Its size comes
                // from the lookup, not from the rectangle.
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;

                g.DrawImageUnscaled(bmp, destination.Location);

                g.InterpolationMode = oldim;
                g.CompositingMode = oldcm;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Helper function to extract text from either an instance of ToolbarLet or ToolBar
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string TextFromObject(Object obj)
        {
            // Returns the display text for a toolbar group or toolbar, and an empty string for
            // anything else, including null. Used as the sort key below.
            ToolBarGroup tbl = obj as ToolBarGroup;
            if (tbl != null)
                return tbl.TextString;
            ToolBar tb = obj as ToolBar;
            if (tb != null)
                return tb.TextString;
            return string.Empty;
        }

        /// <summary>
        /// Builds up a list of toolbars/toolbarlets
        /// </summary>
        /// <returns></returns>
        public List<Object> GetSortedToolbarAndGroupList()
        {
            // toolbars collects toolbars already shown through a single-item group. They are kept
            // out of the output so they do not appear twice.
            List<object> toolbars = new List<object>();
            List<object> output = new List<object>();

            foreach (ToolBarGroup tbl in this.ToolBarGroups)
            {
                // Only a group with exactly one item hides its toolbar. A toolbar in a multi-item
                // group still appears on its own in the list.
                if (tbl.Count == 1)
                {
                    ToolBar tb = tbl.ItemFrom(0).ToolBar();
                    if (null != tb)
                        toolbars.Add(tb);
                }
                output.Add(tbl);
            }

            // List.Contains compares references here, so only the very toolbar instance found
            // through a group is skipped.
            foreach (ToolBar tb in this.ToolBars)
            {
                if (!toolbars.Contains(tb))
                    output.Add(tb);
            }

            // Groups and toolbars are mixed in one list and sorted case-insensitively under the
            // invariant culture, so "abc" and "ABC" sort as equal.
            output.Sort(delegate (Object x, Object y) { return string.Compare(RuiFile.TextFromObject(x), RuiFile.TextFromObject(y), StringComparison.InvariantCultureIgnoreCase); });

            return output;
        }
        #endregion

        #region Utility functions
        /// <summary>
        /// Static, so the save folder is remembered across calls and across all RuiFile instances
        /// for the session. It is updated after each save dialog.
        /// </summary>
        private static string m_sInitialSaveRuiDirectory = String.Empty;

        public static Rhino.Commands.Result GetRuiFileName(bool bOpen, IWin32Window wParent, bool bUseFileDialog, String sDefFileName, out String sFileName)
        {
            // For a save with no remembered folder, the folder of the last file in the open-file
            // collection is used.
            if (!bOpen)
            {
                if (String.IsNullOrEmpty(m_sInitialSaveRuiDirectory))
                {
                    if (RuiEnvironment.FileCollection.Count > 0)
                        m_sInitialSaveRuiDirectory = Path.GetDirectoryName(RuiEnvironment.FileCollection.FileFrom(RuiEnvironment.FileCollection.Count - 1).FileName);
                }
            }

            // Still empty, for example when nothing is loaded yet, falls back to the
            // roaming-profile toolbar folder.
            if (String.IsNullOrEmpty(m_sInitialSaveRuiDirectory))
            {
                Rhino.UI.Controls.Internal.Utilities.RhinoRoamingProfileToolBarFolder(out m_sInitialSaveRuiDirectory);
            }

            string[] filedescriptions, fileexts;
            // Opening accepts .rui and .tb files, and saving offers only .rui. The two arrays must
            // stay the same length because GetFileNameHelper rejects a mismatch.
            if (bOpen)
            {
                filedescriptions = new string[] { Localization.LocalizeString("RUI", 126), Localization.LocalizeString("V4 Toolbar files", 127) };
                fileexts = new string[] { ".rui", ".tb" };
            }
            else
            {
                filedescriptions = new string[] { Localization.LocalizeString("RUI", 128) };
                fileexts = new string[] { ".rui" };
            }

            // Open mode passes an empty folder. GetFileNameHelper then resets it to the
            // roaming-profile toolbar folder in dialog mode.
            string initialdirectory = (bOpen) ? String.Empty : m_sInitialSaveRuiDirectory;

            // m_sDefaultRuiFileName is passed by ref. The last chosen name becomes the default for
            // the next call when no default is given.
            Rhino.Commands.Result rc = GetFileNameHelper(wParent, sDefFileName, filedescriptions, fileexts, ref m_sDefaultRuiFileName, ref initialdirectory, bOpen, bUseFileDialog, out sFileName);

            // Only saves remember the chosen folder. The helper sets it to the chosen file's
            // folder after a successful dialog.
            if (!bOpen)
                m_sInitialSaveRuiDirectory = initialdirectory;

            return rc;
        }
        private static string m_sDefaultRuiFileName;

        /// <summary>
        /// Captured by LoadFile so ParseXmlDocument can decide whether to check that the bound
        /// plug-in exists and can load.
        /// </summary>
        private bool LoadFileValidatePlugIn { get; set; }

        public bool SaveFile(bool bPrintErrors)
        {
            return this.SaveFile(bPrintErrors, false);
        }

        public bool SaveFile(bool bPrintErrors, bool suppressMessageBox)
        {
            return this.SaveFile(FileName, bPrintErrors, suppressMessageBox);
        }

        public bool SaveFile(string fileName, bool printErrors)
        {
            return this.SaveFile(fileName, printErrors, false);
        }

        /// <summary>
        /// Returns false and hands back the exception instead of throwing, so SaveFile can retry.
        /// exception is null on success.
        /// </summary>
        private bool RenameTempFile(TempFileHelper tempFile, string fileName, out Exception exception)
        {
            try
            {
                exception = null;
                FileInfo dataFile = new FileInfo(tempFile.FileName);
                // An existing target is replaced in one step, keeping the previous contents as
                // "<name>.rui_bak". For example, "tools.rui" is backed up to "tools.rui.rui_bak".
                if (File.Exists(fileName))
                {
                    dataFile.Replace(fileName, fileName + ".rui_bak", false);
                }
                else
                {
                    // No target yet, so the temporary file is simply renamed to the final name.
                    dataFile.MoveTo(fileName);
                }
                return true;
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
        }
        public bool SaveFile(string fileName, bool printErrors, bool suppressMessageBox)
        {
            return SaveFile(fileName, printErrors, suppressMessageBox, false);
        }

        /// <summary>
        /// Writes the fileName to disk but does not change m_filename
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="printErrors"></param>
        /// <returns></returns>
        public bool SaveFile(string fileName, bool printErrors, bool suppressMessageBox, bool saveAsV7)
        {
            // The checks below run in order: empty name, folder name, read-only file. Each one
            // fails the save before any file is written.
            string errorMessageBoxTitle = Localization.LocalizeString("Error Saving RUI File", 269);

            // An unnamed file cannot be saved. The message is printed and shown only when
            // printErrors is set.
            if (string.IsNullOrEmpty(fileName))
            {
                if (printErrors)
                {
                    string str = Localization.LocalizeString("Unable to save unnamed file.", 270);
                    RhinoApp.WriteLine(str);
                    if (!suppressMessageBox)
                        RhinoXmlUiRuiManager.ErrorMessageBox(str, errorMessageBoxTitle);
                }
                return false;
            }

            // Unlike the other checks, the message box here depends only on suppressMessageBox,
            // not on printErrors.
            if (Directory.Exists(fileName))
            {
                if (printErrors)
                    RhinoApp.Write(string.Format(Localization.LocalizeString("File name is a folder name, unable to save file \"{0}\".\n", 134), fileName));
                if (!suppressMessageBox)
                    RhinoXmlUiRuiManager.ErrorMessageBox(string.Format(Localization.LocalizeString("File name is a folder name, unable to save file.\n\n{0}", 271), fileName), errorMessageBoxTitle);
                return false;
            }
            // Only an existing read-only target blocks the save. A missing file goes on to be
            // created.
            if (File.Exists(fileName))
            {
                FileAttributes att = File.GetAttributes(fileName);
                if ((att & FileAttributes.ReadOnly) != 0)
                {
                    if (printErrors)
                        RhinoApp.WriteLine(string.Format(Localization.LocalizeString("File \"{0}\" is read-only.\n", 135), fileName));
                    if (!suppressMessageBox)
                        RhinoXmlUiRuiManager.RhinoErrorMessageBox(string.Format(Localization.LocalizeString("Unable to save read-only RUI file.\n\nFile name: {0}", 272), fileName), errorMessageBoxTitle);
                    return false;
                }
            }

            // GetDirectoryName returns null for a root path, in which case the temporary file goes
            // to the RUI temp folder instead.
            string folder = Path.GetDirectoryName(fileName) ?? RuiEnvironment.TempFolder;
            // Trimming a trailing separator keeps the join below from producing a doubled
            // separator.
            folder = folder.TrimEnd(new[] { Path.DirectorySeparatorChar });
            string file = Path.GetFileName(fileName);
            using (var tempFile = new TempFileHelper(folder + Path.DirectorySeparatorChar + file + @"$" + Environment.TickCount + @"$.temp"))
            {
                // Saving rui files to disk. Use temporary file to write, then replace original rui file with temp file.
                // This helps circumvent situation where disk is full in the middle of writing file.

                try
                {
                    // saveAsV7 writes major version 4, otherwise version 5. A false result from
                    // the writer fails the save, and the temp file is cleaned up on dispose.
                    if (!Rhino.UI.XML.FileWriter.WriteNew(tempFile.FileName, Encoding.UTF8, writer => WriteEvent(writer, saveAsV7 ? 4 : CURRENT_RUI_VERSION)))
                        return false;
                }
                catch (Exception x)
                {
                    if (printErrors)
                        RhinoApp.Write(string.Format(Localization.LocalizeString("Exception saving RUI file \"{0}\"\nException: {1}\n", 273), fileName, x.Message));
                    if (!suppressMessageBox)
                        RhinoXmlUiRuiManager.ErrorMessageBox(string.Format(Localization.LocalizeString("Error, exception caught while saving RUI file.\n\nFile name: {0}\n\nException message: {1}", 274), fileName, x.Message), errorMessageBoxTitle);
                    return false;
                }

                Exception exception;
                // One attempt now, then up to six more below 500 ms apart, so at most about three
                // seconds of waiting before giving up.
                bool success = RenameTempFile(tempFile, fileName, out exception);

                // Antivirus software can lead to an IO exception while attempting to rename the temp file to the
                // final file name. Make a few attempts before failing.
                for (int attempt = 0; !success && attempt < 6; attempt++)
                {
                    // exception keeps the failure from the latest attempt, and that is the message
                    // shown if every attempt fails.
                    Thread.Sleep(500);
                    success = RenameTempFile(tempFile, fileName, out exception);
                }

                // On failure the original file is left as it was, and the temp file is deleted
                // when the helper is disposed.
                if (!success)
                {
                    if (printErrors) RhinoApp.WriteLine(string.Format(Localization.LocalizeString("Error saving RUI file, unable to replace existing file \"{0}\" with temporary file \"{1}\".", 275), fileName, tempFile.FileName));
                    if (!suppressMessageBox) RhinoXmlUiRuiManager.ErrorMessageBox(string.Format(Localization.LocalizeString("Error saving RUI file, unable to replace exiting file with temporary file.\n\nOriginal: {0}\n\nTemporary: {1}\n\nException: {2}", 276), fileName, tempFile.FileName, exception.Message), errorMessageBoxTitle);
                    return false;
                }

                // A normal save under a new name, compared case-insensitively, adopts that name
                // and rebuilds the alias. A V7 export leaves this file's name unchanged.
                if (string.Compare(m_filename, fileName, StringComparison.InvariantCultureIgnoreCase) != 0 && !saveAsV7)
                {
                    m_filename = fileName;
                    m_filealias = string.Empty;
                    m_filealias = RuiEnvironment.FileCollection.BuildFileAlias(fileName);
                }
                // Clears this file's flag and every collection's flag, even when the save was a V7
                // export to another path.
                this.IsModified = false;
            }
            return true;
        }
        #endregion

        #region Static Utility functions
        /// <summary>
        /// Returns Failure for bad description or extension arrays, Success with a name, or Cancel
        /// when the dialog is dismissed or an exception is reported. sInitialFileName and
        /// sInitialDirectory carry values back to the caller's static fields.
        /// </summary>
        private static Rhino.Commands.Result GetFileNameHelper(IWin32Window wParent, String sDefFileName, string[] sFileDescriptions, string[] sExts, ref String sInitialFileName, ref String sInitialDirectory, bool bOpen, bool bUseFileDialog, out String sFileName)
        {
            sFileName = null;
            try
            {
                // There must be at least one description and exactly one extension per
                // description.
                if (null == sFileDescriptions || null == sExts || sFileDescriptions.Length < 1 || sFileDescriptions.Length != sExts.Length)
                    return Rhino.Commands.Result.Failure;

                // Extensions are normalised in the caller's array, so "rui" becomes ".rui". An
                // empty extension fails the whole call.
                for (int i = 0; i < sExts.Length; i++)
                {
                    if (String.IsNullOrEmpty(sExts[i]))
                        return Rhino.Commands.Result.Failure;
                    if (sExts[i][0] != '.')
                        sExts[i] = "." + sExts[i];
                }


                // Without a dialog, the name is read from the command line using only the first
                // extension. A successful result also becomes the next default.
                if (!bUseFileDialog)
                {
                    Rhino.Commands.Result rc = GetFileNameString(sDefFileName, sExts[0], bOpen, out sFileName);
                    if (rc == Rhino.Commands.Result.Success)
                        sInitialFileName = sFileName;
                    return rc;
                }


                // A null owner falls back to Rhino's main window, so the dialog is always
                // parented.
                if (null == wParent)
                    wParent = RhinoWindows.RhinoWinApp.MainWindow;

                FileDialog fd;
                if (bOpen)
                    fd = new System.Windows.Forms.OpenFileDialog();
                else
                    fd = new SaveFileDialog();

                // Filter example for descriptions "RUI" and "V4 Toolbar files" with ".rui" and
                // ".tb": "RUI(*.rui)|*.rui|V4 Toolbar files(*.tb)|*.tb|All
                // (*.rui;*.tb)|*.rui;*.tb".
                fd.Filter = String.Empty;
                string alltypes = String.Empty;
                string alltypestring = String.Empty;
                // Each pass appends one "description|pattern" pair. With more than one type, it
                // also builds the combined "All" label and the pattern list.
                for (int i = 0; i < sFileDescriptions.Length; i++)
                {
                    if (String.IsNullOrEmpty(fd.Filter))
                        fd.Filter = String.Format("{0}(*{1})|*{1}", sFileDescriptions[i], sExts[i]);
                    else
                        fd.Filter += String.Format("|{0}(*{1})|*{1}", sFileDescriptions[i], sExts[i]);

                    // The combined "All" entry is built only when there are two or more types. A
                    // single type gets no extra entry.
                    if (sFileDescriptions.Length > 1)
                    {
                        if (String.IsNullOrEmpty(alltypes))
                        {
                            alltypes = Localization.LocalizeString("All (*", 138) + sExts[i];
                            alltypestring = "*" + sExts[i];
                        }
                        else
                        {
                            alltypes += ";*" + sExts[i];
                            alltypestring += ";*" + sExts[i];
                        }
                    }
                }

                if (!String.IsNullOrEmpty(alltypes))
                {
                    alltypes += ")";
                    fd.Filter += "|" + alltypes + "|" + alltypestring;
                    // FilterIndex is 1-based, so Length + 1 selects the combined "All" entry. With
                    // two types it is 3.
                    fd.FilterIndex = sExts.Length + 1;
                }
                else
                    fd.FilterIndex = 1;

                // RestoreDirectory puts the process working directory back after the dialog
                // closes. Opening also requires the chosen file to exist.
                fd.RestoreDirectory = true;
                if (bOpen)
                    fd.CheckFileExists = true;

                // With no explicit default, the last chosen name is offered.
                if (String.IsNullOrEmpty(sDefFileName))
                    sDefFileName = sInitialFileName;
                fd.FileName = sDefFileName;


                // Opening always starts in the roaming-profile toolbar folder. Saving starts in
                // the default file's folder when that file exists, otherwise in the remembered
                // save folder.
                if (bOpen)
                {
                    Rhino.UI.Controls.Internal.Utilities.RhinoRoamingProfileToolBarFolder(out sInitialDirectory);
                }
                else if (File.Exists(sDefFileName))
                {
                    sInitialDirectory = Path.GetDirectoryName(sDefFileName);
                }


                // The block below may override both the name and the folder when the default file
                // exists, splitting its path into the two parts.
                fd.InitialDirectory = sInitialDirectory;

                if (!String.IsNullOrEmpty(sDefFileName) && File.Exists(sDefFileName)
                    && !String.IsNullOrEmpty(sDefFileName) && File.Exists(sDefFileName))
                {
                    fd.FileName = Path.GetFileName(sDefFileName);
                    fd.InitialDirectory = Path.GetDirectoryName(sDefFileName);
                }

                // Only OK returns a name. The chosen file's folder is passed back for the next
                // save.
                if (fd.ShowDialog(wParent) == DialogResult.OK)
                {
                    sFileName = fd.FileName;
                    sInitialFileName = fd.FileName;
                    sInitialDirectory = Path.GetDirectoryName(sInitialFileName);
                    return Rhino.Commands.Result.Success;
                }
            }
            catch (Exception e)
            {
                // Exceptions are reported to the host and end in Cancel, not Failure.
                HostUtils.ExceptionReport(e);
            }
            // Also reached when the dialog is closed without OK.
            return Rhino.Commands.Result.Cancel;
        }

        /// <summary>
        /// Prompts on the command line for a file name, with an optional default, and appends sExt
        /// when the typed name does not already end with it.
        /// </summary>
        private static Rhino.Commands.Result GetFileNameString(String sDefFileName, String sExt, bool bOpen, out String sFileName)
        {
            sFileName = null;
            Rhino.Input.Custom.GetString gs = new Rhino.Input.Custom.GetString();
            if (bOpen)
                gs.SetCommandPrompt(Localization.LocalizeString("File to read", 139));
            else
                gs.SetCommandPrompt(Localization.LocalizeString("Save file name", 140));
            if (String.IsNullOrEmpty(sDefFileName))
                gs.AcceptNothing(false);
            else
            {
                gs.AcceptNothing(false);
                gs.SetDefaultString(sDefFileName);
            }
            // A non-success command result, such as the user cancelling, is returned as is.
            gs.Get();
            if (Rhino.Commands.Result.Success != gs.CommandResult())
                return gs.CommandResult();
            // An empty entry takes the default name. A typed string is used instead and may get
            // the extension appended.
            if (Rhino.Input.GetResult.Nothing == gs.Result())
                sFileName = sDefFileName;
            else if (Rhino.Input.GetResult.String == gs.Result())
            {
                sFileName = gs.StringResult();
                if (!String.IsNullOrEmpty(sExt))
                {
                    // Example with ".rui": "ab" is shorter than five characters and becomes
                    // "ab.rui". "mytools" does not end in ".rui" and becomes "mytools.rui".
                    // "x.rui" stays unchanged. The comparison is case-sensitive.
                    if (sFileName.Length < (sExt.Length + 1))
                        sFileName = sFileName + sExt;
                    else if (0 != String.Compare(sExt, sFileName.Substring(sFileName.Length - sExt.Length)))
                        sFileName = sFileName + sExt;
                }
            }
            // Fails when neither a default nor a typed name produced any text.
            if (String.IsNullOrEmpty(sFileName))
                return Rhino.Commands.Result.Failure;
            return Rhino.Commands.Result.Success;
        }


        /// <summary>
        /// Helper class to track/dispose of temp files
        /// </summary>
        private class TempFileHelper : IDisposable
        {
            /// <summary>
            /// Holds a temporary file path, and deletes the file on dispose when it still exists.
            /// </summary>
            public TempFileHelper(string fileName)
            {
                this.FileName = fileName;
            }
            public string FileName { get; private set; }
            /// <summary>
            /// After a successful replace or move, the temp path no longer exists, so dispose does
            /// nothing.
            /// </summary>
            public void Dispose()
            {
                // Deletion errors are reported to the host rather than thrown, so a failed cleanup
                // never masks the result of the save.
                try
                {
                    // In case of an exception we need to remove the temp file
                    if (File.Exists(this.FileName))
                        File.Delete(this.FileName);
                }
                catch (Exception x)
                {
                    HostUtils.ExceptionReport(x);
                }
            }
        }
        #endregion

        /// <summary>
        /// Writes the id of the group shown in the sidebar as an attribute
        /// if that group belongs to this file.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="sAtt"></param>
        /// <param name="sidebar"></param>
        private void WriteSideBarAttribut(XmlWriter writer, string sAtt, ToolBarGroupDockBar sidebar)
        {
            // The attribute is written only if the sidebar hosts a group owned by this file,
            // matched by file ID.
            if (null != sidebar && null != sidebar.GroupControl.EmbeddedToolBarGroup
                && sidebar.GroupControl.EmbeddedToolBarGroup.File.ID == this.ID)
            {
                writer.WriteAttributeString(sAtt, sidebar.GroupControl.EmbeddedToolBarGroup.ID.ToString());
            }
        }


        /// <summary>
        /// Writes the whole RhinoUI root element. Throws for a major version outside 2 through the
        /// current version, before anything is written.
        /// </summary>
        private void WriteEvent(XmlWriter writer, int majorVersion)
        {
            // This guard runs before the root element starts, so an unsupported version writes
            // nothing and SaveFile reports the exception.
            if (majorVersion < 2 || majorVersion > CURRENT_RUI_VERSION)
                throw new Exception(string.Format("Unsupported RUI file version ({0})", CURRENT_RUI_VERSION));
            writer.WriteStartElement("RhinoUI");
            writer.WriteAttributeString("major_ver", string.Format("{0}", majorVersion));
            writer.WriteAttributeString("minor_ver", "0");
            writer.WriteAttributeString("guid", ID.ToString());
            if (Guid.Empty != PlugInId)
                writer.WriteAttributeString("plug_in_guid", PlugInId.ToString());
            // The root attributes mirror what ParseXmlDocument reads: version, file id, optional
            // plug-in id, localize, language, sidebar group and the current DPI scale.
            writer.WriteAttributeString("localize", Localize.ToString());
            writer.WriteAttributeString("default_language_id", m_default_locale.ToString());
            WriteSideBarAttribut(writer, "sidebar_one", RhinoXmlUiRuiManager.Sidebar1);
            // Written with the invariant culture so the number parses the same way under any
            // locale. Loading reads it back as m_read_dpi_scale.
            writer.WriteAttributeString("dpi_scale", RhinoWin.Dpi.DpiScale().ToString(System.Globalization.CultureInfo.InvariantCulture));
            // A library file stores only macros, icons, bitmaps and scripts. This matches loading,
            // which skips menus and toolbars for library files.
            if (!IsLibraryFile)
            {
                ExtendRhinoMenus.Write(writer);
                Menus.Write(writer);
                ToolBarGroups.Write(writer);
                ToolBars.Write(writer);
            }
            // Macros are written after the toolbar collections, and the bitmaps get the target
            // major version so they can write in that version's form.
            Macros.Write(writer);

            this.Icons?.Write(writer);

            Bitmaps.Write(writer, majorVersion);
            // The load script captured at read time is written back unchanged. LoadFile runs it
            // after a successful load.
            writer.WriteElementString("scripts", m_LoadScript);
            writer.WriteEndElement(); // RhinoUI

            // After writing, each sidebar that shows a group from this file has that same group
            // assigned back to its control.
            ToolBarGroupDockBar[] sidebars = RhinoXmlUiRuiManager.Sidebars;
            if (null != sidebars)
            {
                for (int i = 0; i < sidebars.Length; i++)
                {
                    var sidebar = sidebars[i];
                    if (null != sidebar && null != sidebar.GroupControl && null != sidebar.GroupControl.EmbeddedToolBarGroup
                        && sidebar.GroupControl.EmbeddedToolBarGroup.File.ID == this.ID)
                    {
                        sidebar.GroupControl.EmbeddedToolBarGroup = sidebar.GroupControl.EmbeddedToolBarGroup;
                    }
                }
            }
        }


        /// <summary>
        /// Load the rui file with the
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="printErrors"></param>
        /// <param name="validatePlugIn"></param>
        /// <returns></returns>
        public bool LoadFile(string filename, bool printErrors, bool validatePlugIn)
        {
            // When the new tab panels are active, loading is refused with a message box, and
            // nothing about this file changes.
            if (RuiSettings.UseNewTabPanels)
            {
                Eto.Forms.MessageBox.Show(Localization.LocalizeString("Loading old style RUI files is not allowed", this, 348), Eto.Forms.MessageBoxType.Information);
                return false;
            }

            // Stored for ParseXmlDocument, which reads it when it meets the root's plug-in id.
            this.LoadFileValidatePlugIn = validatePlugIn;

            // reset any old load scripts (will be replaced if file is loaded - if it isn't just uses the last scripts it ran)
            m_LoadScript = null;

            // A missing file fails before any state changes except the cleared script.
            if (!File.Exists(filename))
            {
                if (printErrors) RhinoApp.Write(string.Format(Localization.LocalizeString("File \"{0}\" does not exist.\n", 131), filename));
                return false;
            }

            // While true, the IsModified setter ignores requests to set true, so parsing does not
            // mark the freshly loaded file as changed.
            this.IsReadingFile = true;

            // The fields are set directly rather than through FileName, so assigning a path does
            // not go through the setter's compare.
            m_filename = filename;
            m_filealias = RuiEnvironment.FileCollection.BuildFileAlias(filename);

            bool rc;
            try
            {
                var d = new XmlDocument();
                // A null resolver keeps XmlDocument from fetching external DTDs or entities
                // referenced by the file.
                d.XmlResolver = null;
                d.Load(filename);
                // ParseXmlDocument throws for a bad version or library id, or for a missing or
                // load-protected plug-in. The catch below turns those into a false result.
                ParseXmlDocument(d);

                // need to make sure all group items are syncronized with toolbars
                for (int i = 0; i < this.ToolBarGroups.Count; i++)
                {
                    var tbl = this.ToolBarGroups.Item(i);
                    if (null != tbl)
                        tbl.SynchToolBarItemDisplayStyle();
                }

                // Every group has its item display style synced before loading counts as
                // successful.
                rc = true;
            }
            catch (Exception e)
            {
                // The error line is printed only with printErrors. The exception is always
                // reported to the host.
                if (printErrors)
                    RhinoApp.Write(string.Format(Localization.LocalizeString("Error loading toolbar file \"{0}\".\n", this, 111), filename));
                HostUtils.ExceptionReport(e);
                rc = false;
            }

            // Reset after the try/catch, so the flag is cleared on both success and failure.
            this.IsReadingFile = false;

            // if the load scripts succeeds (or not) then run them (these run out of the main window)
            if (rc && !String.IsNullOrEmpty(m_LoadScript))
            {
                // Runs the stored script through RunScript without echo, and only after a
                // successful load. A failed load never runs it.
                RhinoApp.RunScript("NoEcho ! RunScript (" + m_LoadScript + ")", false);
            }
            return rc;
        }

        /// <summary>
        /// A root element that is not named RhinoUI, matched case-insensitively, is ignored, and
        /// the file loads with no content.
        /// </summary>
        private void ParseXmlDocument(XmlDocument document)
        {
            var pXmlNode = document.DocumentElement;

            if (null != pXmlNode && 0 == string.Compare(pXmlNode.Name, "RhinoUI", StringComparison.InvariantCultureIgnoreCase))
            {
                // check for major version
                int iTemp = 0;
                // A missing major_ver leaves iTemp at 0, which fails the range check, so such
                // files are rejected.
                Rhino.UI.XML.StringParse.GetNodeAttributeInt(pXmlNode, "major_ver", ref iTemp);
                // Accepts versions 2 through 5. A file from a newer writer throws "Invalid file
                // version".
                if (iTemp < 2 || iTemp > CURRENT_RUI_VERSION)
                {
                    throw new Exception(Localization.LocalizeString("Invalid file version", 141));
                }

                // found guid in XML node 'RhinoUI'
                Guid guidTemp;
                // Read once here. Library and ordinary files then treat the stored id differently.
                bool has_guid = Rhino.UI.XML.StringParse.TryGetAttributeGuid(pXmlNode, "guid", out guidTemp);

                // set m_file_id
                if (this.IsLibraryFile == true)
                {
                    // check for valid file id
                    if (!has_guid || Guid.Empty == guidTemp)
                        throw new ApplicationException(Localization.LocalizeString("Library file is missing file ID", 142));

                    // check for file_id already in use by another library_file
                    if (RuiEnvironment.LibraryFileCollection.FileIndex(guidTemp) >= 0)
                        throw new ApplicationException(Localization.LocalizeString("Library file ID is currently in use by another library: ", 143) + guidTemp);
                    // A library file must keep its stored id, because other files refer to its
                    // macros by library id. A missing, empty or already-used id throws instead of
                    // being replaced.
                    m_file_id = guidTemp;
                }
                else
                {   // found guid for non-library file
                    // this has to be a new guid for unsaved or copied files - only reset if its not a valid library_file guid

                    // change id if duplicate found in ruifile collection or library_ruifile collection
                    if ((has_guid && m_file_id != guidTemp)
                        && (Guid.Empty != guidTemp)
                        && RuiEnvironment.FileCollection.FileIndex(guidTemp) < 0
                        && RuiEnvironment.LibraryFileCollection.FileIndex(guidTemp) < 0)
                        m_file_id = guidTemp;
                }

                // The stored plug-in id goes directly into the field, bypassing the PlugInId
                // setter, so loading does not mark the file modified.
                Rhino.UI.XML.StringParse.TryGetAttributeGuid(pXmlNode, "plug_in_guid", out m_plugin_id);
                
                // Checked only when LoadFile asked for validation and the file names a plug-in.
                if (this.LoadFileValidatePlugIn && (false == m_plugin_id.Equals(Guid.Empty)))
                {
                    bool rc, load_protected;
                    // rc and load_protected come back from PlugInExists. A protected plug-in with
                    // a false rc also fails the load.
                    if (!Rhino.PlugIns.PlugIn.PlugInExists(m_plugin_id, out rc, out load_protected))
                        throw new ApplicationException(string.Format(Localization.LocalizeString("The plug-in {0} associated with this file is not found", 113), m_plugin_id.ToString().ToUpper()));
                    if (load_protected && !rc)
                        throw new ApplicationException(string.Format(Localization.LocalizeString("The plug-in {0} associated with this file is load protected", 114), m_plugin_id.ToString().ToUpper()));
                }

                // The current values act as defaults and are left unchanged when an attribute is
                // missing.
                bool localize = this.Localize;
                Rhino.UI.XML.StringParse.GetNodeAttributeBool(pXmlNode, "localize", ref localize);
                this.Localize = localize;
                // Writes the locale field directly, keeping the DefaultLocale setter and its
                // modified flag out of the read.
                Rhino.UI.XML.StringParse.GetNodeAttributeUInt(pXmlNode, "default_language_id", ref m_default_locale);

                // read scale for DPI beore any UI is loaded
                Rhino.UI.XML.StringParse.GetNodeAttributeInt(pXmlNode, "dpi_scale", ref m_read_dpi_scale);
                
                // load sidebar from another file
                SidebarSaveSettings sidebar = RuiSettings.SideBar1;
                // The file's sidebar group is taken only when no saved sidebar setting exists, or
                // when the saved one has both ids empty, and the file names a non-empty group.
                if ((null == sidebar || (Guid.Empty == sidebar.GuidFile && Guid.Empty == sidebar.GuidGroup)) &&
                    Rhino.UI.XML.StringParse.TryGetAttributeGuid(pXmlNode, "sidebar_one", out guidTemp) && Guid.Empty != guidTemp)
                {
                    var sb1 = RhinoXmlUiRuiManager.Sidebar1;

                    // With no saved setting, a new one is built from the live Sidebar1. If
                    // Sidebar1 is also null, the setting stays null and null is stored.
                    if (null == sidebar && null != sb1)
                    {
                        // The last argument records whether the live sidebar is the one whose id
                        // matches Sidebar1Id.
                        sidebar = new SidebarSaveSettings(sb1.Id, this.ID, guidTemp, sb1.Id == RhinoXmlUiRuiManager.Sidebar1Id);
                    }
                    else if (null != sidebar)
                    {
                        // An existing but empty setting is pointed at this file and the group
                        // named in "sidebar_one".
                        sidebar.GuidFile = this.ID;
                        sidebar.GuidGroup = guidTemp;
                    }
                    RuiSettings.SideBar1 = sidebar;
                }

                // Cleared again so a file without a "scripts" node leaves no script from earlier.
                m_LoadScript = null;
                // Each child element is dispatched by name. Unknown elements are skipped without
                // error.
                foreach (XmlNode node in pXmlNode)
                    ParseMainCollectionNodes(node);
            }
        }

        /// <summary>
        /// Names are matched ordinally, so case must match exactly. A matching node replaces that
        /// collection's field with a new one built from the node, so a repeated node keeps only the
        /// last one.
        /// </summary>
        private void ParseMainCollectionNodes(XmlNode node)
        {
            // Macros, bitmaps, scripts and icons are read for every file. Menus, extend-Rhino
            // menus, toolbars and groups are skipped for library files, just as WriteEvent does
            // not write them.
            if (string.Compare(node.Name, MacroCollection.RuiFileNodeName, StringComparison.Ordinal) == 0)
                m_MacroCollection = MacroCollection.CreateFromXmlNode(this, node);
            else if (string.Compare(node.Name, MenuCollection.RuiFileNodeName(false), StringComparison.Ordinal) == 0)
            {
                if (!this.IsLibraryFile)
                    m_MenuCollection = MenuCollection.CreateFromXmlNode(this, node, false);
            }
            else if (string.Compare(node.Name, MenuCollection.RuiFileNodeName(true), StringComparison.Ordinal) == 0)
            {
                if (!this.IsLibraryFile)
                    m_ExtendRhinoMenus = MenuCollection.CreateFromXmlNode(this, node, true);
            }
            else if (string.Compare(node.Name, ToolBarCollection.RuiFileNodeName, StringComparison.Ordinal) == 0)
            {
                if (!this.IsLibraryFile)
                    m_ToolBarCollection = ToolBarCollection.CreateFromXmlNode(this, node);
            }
            else if (string.Compare(node.Name, ToolBarGroupCollection.RuiFileNodeName, StringComparison.Ordinal) == 0)
            {
                if (!this.IsLibraryFile)
                    m_ToolBarGroupCollection = ToolBarGroupCollection.CreateFromXmlNode(this, node);
            }
            else if (string.Compare(node.Name, "scripts", StringComparison.Ordinal) == 0)
                m_LoadScript = node.InnerText;
            else if (string.Compare(node.Name, BitmapCollections.RuiFileNodeName, StringComparison.Ordinal) == 0)
                m_bitmap_sets = BitmapCollections.CreateFromXmlNode(this, node);
            else if (string.Compare(node.Name, "icons", StringComparison.Ordinal) == 0)
                this.Icons.Parse(node);
        }


        /// <summary>
        /// Imports a toolbar from a different RUI file
        /// </summary>
        /// <param name="tbSrc"></param>
        /// <returns></returns>
        public ToolBar ImportToolBarFromOtherFile(ToolBar tbSrc)
        {
            // Single-toolbar wrapper that discards the macro id results. It returns the first
            // toolbar added, or null.
            ToolBar tbOut;
            Guid guidOther1, guidOther2, guidThis1, guidThis2;
            ImportToolBarOrItemFromOtherFile(tbSrc, null, out tbOut, out guidOther1, out guidOther2, out guidThis1, out guidThis2);
            return tbOut;
        }


        /// <summary>
        /// Returns array (3,2) where if tbitem.LinkedToolBar is not null in [2,0]
        /// null item is left, not null right
        /// </summary>
        /// <param name="tbiSrc"></param>
        /// <returns></returns>
        public Guid[,] ImportToolBarItemFromOtherFile(ToolBarItem tbItemSrc)
        {
            // Imports one toolbar item's macros and linked toolbar, and reports the resulting ids
            // in a 3×2 array.
            List<ToolBar> tbOut;
            Guid guidOther1, guidOther2, guidThis1, guidThis2;

            // On success, row 0 holds the left macro id and its library id, row 1 holds the right
            // macro id and its library id, and row 2 holds the new linked toolbar id followed by
            // Guid.Empty.
            if (ImportToolBarOrItemFromOtherFile(null, tbItemSrc, out tbOut, out guidOther1, out guidOther2, out guidThis1, out guidThis2))
            {
                // Returns null when neither the left nor the right macro id came back set, even if
                // a linked toolbar was imported.
                if (Guid.Empty != guidOther1 || Guid.Empty != guidThis1)
                {
                    Guid[,] ids = new Guid[3, 2] { { guidOther1, guidOther2 }, { guidThis1, guidThis2 }, { new Guid(), new Guid() }, };
                    // The linked-toolbar slot uses the first imported toolbar, which is the source
                    // item's linked toolbar when that exists. Otherwise it holds Guid.Empty.
                    ids[2, 0] = (null != tbOut && tbOut.Count > 0 && null != tbItemSrc.LinkedToolBar) ? tbOut[0].ID : Guid.Empty;
                    ids[2, 1] = Guid.Empty;
                    return ids;
                }
            }

            return null;
        }

        /// <summary>
        /// Main method for import a toolbar
        /// </summary>
        /// <param name="fileOther"></param>
        /// <param name="tbSrc"></param>
        /// <param name="tbiSrc"></param>
        /// <param name="tbOut"></param>
        /// <returns></returns>
        public bool ImportToolBarOrItemFromOtherFile(ToolBar tbSrc, ToolBarItem tbiSrc, out ToolBar tbOut, out Guid macLeftOut, out Guid macLeftLibOut, out Guid macRightOut, out Guid macRightLibOut)
        {
            // Wraps a single toolbar in a list. A null toolbar passes null so the list overload
            // can fall back to the item.
            List<ToolBar> list = null;
            if (tbSrc != null)
            {
                list = new List<ToolBar>();
                list.Add(tbSrc);
            }

            tbOut = null;
            List<ToolBar> tbOuts;
            // Only the first imported toolbar is handed back through tbOut. Toolbars reached
            // through links are still added to this file.
            bool rc = ImportToolBarOrItemFromOtherFile(list, tbiSrc, out tbOuts, out macLeftOut, out macLeftLibOut, out macRightOut, out macRightLibOut);
            if (rc && tbOuts != null && tbOuts.Count > 0)
                tbOut = tbOuts[0];
            return rc;
        }


        /// <summary>
        /// Copies toolbars, the toolbars they link to, and the macros and bitmaps they use into
        /// this file, with fresh ids and unique names. Macros kept in another library are
        /// referenced, not copied.
        /// </summary>
        public bool ImportToolBarOrItemFromOtherFile(List<ToolBar> tbSrc, ToolBarItem tbiSrc, out List<ToolBar> tbOut, out Guid macLeftOut, out Guid macLeftLibOut, out Guid macRightOut, out Guid macRightLibOut)
        {
            // Every output starts empty, so an early exit or an exception leaves empty ids and no
            // toolbars.
            tbOut = new List<ToolBar>();
            macLeftOut = Guid.Empty;
            macLeftLibOut = Guid.Empty;
            macRightOut = Guid.Empty;
            macRightLibOut = Guid.Empty;
            Macro macLeft = null, macRight = null;

            // The wait cursor is restored after the try/catch, so it is reset even after an
            // exception.
            Cursor cur = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // The source file comes from the first toolbar, or from the item when no toolbars
                // were given.
                RuiFile fileSrc = (tbSrc != null && tbSrc.Count > 0) ? tbSrc[0].File : null;
                if (fileSrc == null && tbiSrc != null)
                    fileSrc = tbiSrc.File;

                // An item with a linked toolbar and no explicit toolbars imports that linked
                // toolbar as well.
                if (tbSrc == null && tbiSrc != null && tbiSrc.LinkedToolBar != null)
                {
                    tbSrc = new List<ToolBar>();
                    tbSrc.Add(tbiSrc.LinkedToolBar);
                }

                // Don't allow copying toolbar out of this toolbar file and back into it
                if (null != fileSrc && this.ID != fileSrc.ID)
                {
                    // Each dictionary maps a source id to its new id in this file. Guid.Empty
                    // marks an entry that has been seen but not yet created.
                    Dictionary<Guid, Guid> dictToolbars = new Dictionary<Guid, Guid>();
                    Dictionary<Guid, Guid> dictMacros = new Dictionary<Guid, Guid>();
                    Dictionary<Guid, Guid> dictBitmaps = new Dictionary<Guid, Guid>();

                    // Only the first non-null toolbar sets fileother. Its id is later used to tell
                    // source-file macros from other library macros.
                    RuiFile fileother = null;
                    if (tbSrc != null)
                    {
                        foreach (ToolBar tb in tbSrc)
                        {
                            if (null != tb)
                            {
                                if (fileother == null)
                                    fileother = tb.File;
                                if (!dictToolbars.ContainsKey(tb.ID))
                                    dictToolbars.Add(tb.ID, Guid.Empty);
                            }
                        }
                    }

                    // The worklist starts with the requested toolbars and grows as linked toolbars
                    // are found. It then holds the clones and finally nulls.
                    List<ToolBar> tbsFormTbItems = new List<ToolBar>();
                    if (tbSrc != null)
                        tbsFormTbItems.AddRange(tbSrc);
                    // Macros to copy are collected here first, so each one is cloned and added
                    // only once.
                    List<Macro> reQueueForProcessing = new List<Macro>();

                    // For a lone item, each macro stored in a library other than this file is
                    // returned by its library and macro id and is not copied.
                    if (tbiSrc != null)
                    {
                        macLeft = tbiSrc.LeftMacro;
                        macRight = tbiSrc.RightMacro;
                        // A library id equal to this file's id counts as local, so that macro is
                        // copied.
                        bool useLibLeft = tbiSrc.LeftMacroLibraryId != Guid.Empty && !tbiSrc.LeftMacroLibraryId.Equals(this.ID);
                        bool useLibRight = tbiSrc.RightMacroLibraryId != Guid.Empty && !tbiSrc.RightMacroLibraryId.Equals(this.ID);
                        if (useLibLeft)
                        {
                            macLeftLibOut = tbiSrc.LeftMacroLibraryId;
                            macLeftOut = tbiSrc.LeftMacroId;
                        }
                        if (useLibRight)
                        {
                            macRightLibOut = tbiSrc.RightMacroLibraryId;
                            macRightOut = tbiSrc.RightMacroId;
                        }

                        // Library macros become null here, and ImportMacroHelper ignores nulls.
                        Macro[] adds = new Macro[] { (useLibLeft ? null : macLeft), (useLibRight ? null : macRight) };
                        foreach (Macro m in adds)
                            ImportMacroHelper(fileSrc, m, ref reQueueForProcessing, ref dictMacros, ref dictBitmaps);
                    }

                    // The count is read again on each pass, so linked toolbars added inside the
                    // loop are walked too. The dictionary check stops cycles from repeating.
                    for (int iToolBar = 0; iToolBar < tbsFormTbItems.Count; iToolBar++)
                    {
                        var reTb = tbsFormTbItems[iToolBar];
                        for (int iItem = 0; iItem < reTb.Count; iItem++)
                        {
                            ToolBarItem reTbItem = reTb.ItemFrom(iItem);
                            if (null != reTbItem)
                            {
                                // Same rule as for a lone item: a macro stored in a different
                                // library is left where it is, and anything else is queued for
                                // copying.
                                Macro[] adds = new Macro[] {
                                        (!reTbItem.LeftMacroLibraryId.Equals(Guid.Empty)) && (false == reTbItem.LeftMacroLibraryId.Equals(this.ID)) ? null : reTbItem.LeftMacro,
                                        (!reTbItem.RightMacroLibraryId.Equals(Guid.Empty)) && (false == reTbItem.RightMacroLibraryId.Equals(this.ID)) ? null : reTbItem.RightMacro,
                                    };
                                foreach (Macro m in adds)
                                    ImportMacroHelper(fileSrc, m, ref reQueueForProcessing, ref dictMacros, ref dictBitmaps);
                                var tb = reTbItem.LinkedToolBar;
                                if (null != tb)
                                {
                                    if (!dictToolbars.ContainsKey(tb.ID))
                                    {
                                        dictToolbars.Add(tb.ID, Guid.Empty);
                                        tbsFormTbItems.Add(tb);
                                    }
                                }
                            }
                        }
                    }

                    // The queued macros are added in the order they were first met.
                    for (int i = 0; i < reQueueForProcessing.Count; i++)
                    {
                        // Only add to main list if it isn't a dupe
                        var other = Macros.ImportedItemFrom(fileSrc.ID, reQueueForProcessing[i].ID);
                        // A macro already imported from the same source item is reused, and its
                        // existing id is recorded instead of adding a copy.
                        if (other != null)
                        {
                            dictMacros[reQueueForProcessing[i].ID] = other.ID;
                        }
                        else
                        {
                            // The clone records its origin file and item, so later imports of the
                            // same macro can find and reuse it.
                            Macro m = (Macro)reQueueForProcessing[i].Clone();
                            if (null != m)
                            {
                                m.m_ImportedFromFile = fileSrc.ID;
                                m.m_ImportedFromItem = reQueueForProcessing[i].ID;
                                // NewItemName gives the clone a name that does not clash in this
                                // file. CreateID then gives it a fresh id.
                                m.TextString = Macros.NewItemName(m.TextString);
                                m.CreateID();
                                // The bitmap is remapped to the copy made earlier. A missing
                                // mapping clears it rather than pointing at the other file's
                                // bitmap.
                                m.BitmapId = dictBitmaps.ContainsKey(m.BitmapId) ? dictBitmaps[m.BitmapId] : Guid.Empty;
                                int iAdded = Macros.AddItem(m);
                                if (iAdded >= 0)
                                    dictMacros[reQueueForProcessing[i].ID] = Macros.Item(iAdded).ID;
                            }
                        }
                    }

                    // The lone item's macros report their new local ids. Library macros keep the
                    // ids set earlier.
                    if (macLeft != null && dictMacros.ContainsKey(macLeft.ID))
                        macLeftOut = dictMacros[macLeft.ID];
                    if (macRight != null && dictMacros.ContainsKey(macRight.ID))
                        macRightOut = dictMacros[macRight.ID];

                    // Need to update bitmap ids for all the toolbars
                    for (int i = 0; i < tbsFormTbItems.Count; i++)
                    {
                        // Each worklist toolbar is replaced by a clone with a unique name, a new
                        // id and its origin recorded. The source toolbars are not changed.
                        var importtemp = tbsFormTbItems[i];
                        var it = (ToolBar)importtemp.Clone();
                        if (null != it)
                        {
                            // A new id is needed because the mapping below and every link rewrite
                            // depend on the clone's id being distinct from the source id.
                            it.TextString = ToolBars.NewItemName(it.TextString);
                            it.CreateID();

                            it.m_ImportedFromFile = fileSrc.ID;
                            it.m_ImportedFromItem = importtemp.ID;
                            it.BitmapId = dictBitmaps.ContainsKey(importtemp.BitmapId) ? dictBitmaps[importtemp.BitmapId] : Guid.Empty;

                            // A bitmap not yet copied is imported only if all three sizes can be
                            // extracted. Otherwise the clone keeps Guid.Empty.
                            if (!importtemp.BitmapId.Equals(Guid.Empty) && !dictBitmaps.ContainsKey(importtemp.BitmapId))
                            {
                                Bitmap bmpSmall = fileSrc.Bitmaps.CachedExtractedBitmap(BitmapCollections.CollectionImageSize.Small, importtemp.BitmapId);
                                Bitmap bmpMedium = fileSrc.Bitmaps.CachedExtractedBitmap(BitmapCollections.CollectionImageSize.Medium, importtemp.BitmapId);
                                Bitmap bmpLarge = fileSrc.Bitmaps.CachedExtractedBitmap(BitmapCollections.CollectionImageSize.Large, importtemp.BitmapId);
                                if ((null != bmpSmall) && (null != bmpMedium) && (null != bmpLarge))
                                {
                                    Guid guidTemp = this.Bitmaps.AddItem(bmpSmall, bmpMedium, bmpLarge);
                                    if (!Guid.Empty.Equals(guidTemp))
                                    {
                                        dictBitmaps.Add(importtemp.BitmapId, guidTemp);
                                        it.BitmapId = guidTemp;
                                    }
                                }
                            }

                            // Records source toolbar id → clone id, so linked-toolbar references
                            // can be rewritten before any toolbar is added.
                            dictToolbars[importtemp.ID] = it.ID;
                        }
                        // Stores the clone, or null if cloning failed, in the worklist slot.
                        tbsFormTbItems[i] = it;
                    }
                    // We need to update macro id in toolbars before we add to collection!
                    Guid idOtherFile = (fileother != null) ? fileother.ID : ((tbiSrc == null) ? Guid.Empty : tbiSrc.File.ID);
                    // Links are rewritten only after every clone exists, because an item can point
                    // to any toolbar in the set.
                    for (int iToolBar = 0; iToolBar < tbsFormTbItems.Count; iToolBar++)
                    {
                        var vec = tbsFormTbItems[iToolBar];
                        if (null != vec)
                        {
                            for (int iItem = 0; iItem < vec.Count; iItem++)
                            {
                                var tbitem = vec.ItemFrom(iItem);
                                if (null != tbitem)
                                {
                                    // Each item gets a new id so the copy does not share item ids
                                    // with the source.
                                    tbitem.CreateID();
                                    // Set the id of the macro to one in our file (not toolbars old file)
                                    for (int i = 0; i < 2; i++)
                                    {
                                        // Index 0 handles the left macro and 1 the right. Each
                                        // reads its library id and macro id.
                                        var idFile = i == 0 ? tbitem.LeftMacroLibraryId : tbitem.RightMacroLibraryId;
                                        var idMacro = i == 0 ? tbitem.LeftMacroId : tbitem.RightMacroId;
                                        Guid idNewMacro = Guid.Empty;
                                        // A macro stored in a library other than the source file
                                        // keeps its id. A source-file or local macro is replaced
                                        // by its new copy, or cleared if none was made.
                                        if (idFile.Equals(Guid.Empty) == false && false == idFile.Equals(idOtherFile))
                                        {
                                            idNewMacro = idMacro;
                                        }
                                        else
                                        {
                                            // An empty or unmapped macro id becomes Guid.Empty, so
                                            // the item carries no reference back into the source
                                            // file.
                                            if (idMacro.Equals(Guid.Empty) == false && dictMacros.ContainsKey(idMacro))
                                                idNewMacro = dictMacros[idMacro];
                                        }
                                        if (i == 0)
                                            tbitem.LeftMacroId = idNewMacro;
                                        else
                                            tbitem.RightMacroId = idNewMacro;
                                    }
                                    // A link to a toolbar inside this import is pointed at its
                                    // clone. Any other link is cleared.
                                    if (tbitem.LinkedToolBarId != Guid.Empty && dictToolbars.ContainsKey(tbitem.LinkedToolBarId))
                                        tbitem.LinkedToolBarId = dictToolbars[tbitem.LinkedToolBarId];
                                    else
                                        tbitem.LinkedToolBarId = Guid.Empty;
                                }
                            }
                        }
                        // Finally, we can add the items
                        int iAdded = this.ToolBars.AddItem(vec);
                        // Only toolbars the collection accepted, with a non-negative index, are
                        // reported, using the instance stored in the collection.
                        if (iAdded >= 0)
                            tbOut.Add(this.ToolBars.Item(iAdded));
                        // The working clone is disposed after the add and its slot is nulled.
                        vec.Dispose();
                        tbsFormTbItems[iToolBar] = null;
                    }
                }
            }
            catch (Exception e)
            {
                // An exception stops the import partway. Toolbars and macros added before it stay
                // in this file.
                HostUtils.ExceptionReport(e);
            }

            // Restores the cursor saved on entry.
            Cursor.Current = cur;
            return tbOut != null || Guid.Empty != macLeftOut || Guid.Empty != macRightOut;
        }


        /// <summary>
        /// Decides whether a macro needs copying. Each macro is handled only once, a matching
        /// earlier import is reused, and the macro's bitmap is copied when needed.
        /// </summary>
        private void ImportMacroHelper(RuiFile fileSrc, Macro m, ref List<Macro> macros, ref Dictionary<Guid, Guid> dictMacros, ref Dictionary<Guid, Guid> dictBitmaps)
        {
            if (null != m)
            {
                // An id already in dictMacros has been handled, so repeated references add
                // nothing.
                if (!dictMacros.ContainsKey(m.ID))
                {
                    // Looks for a macro already imported into this file from this source file and
                    // item.
                    var macImported = Macros.ImportedItemFrom(fileSrc.ID, m.ID);
                    if (macImported != null)
                    {
                        // A previous import whose content differs from the source has its origin
                        // markers cleared. It stays in the file but is no longer matched, and a
                        // fresh copy is queued.
                        if (!Macro.Equals(m, macImported, false))
                        {
                            // This macro has been imported previously, but the versions don't match
                            // Remove it as a duplicate check
                            macImported.m_ImportedFromFile = Guid.Empty;
                            macImported.m_ImportedFromItem = Guid.Empty;
                            macImported = null;
                        }
                    }

                    // A matching previous import is reused directly by mapping the source id to
                    // it.
                    if (macImported != null)
                        dictMacros.Add(m.ID, macImported.ID);
                    else
                    {
                        // Queued with a placeholder mapping. The real id is filled in once the
                        // clone is added.
                        macros.Add(m);
                        dictMacros.Add(m.ID, Guid.Empty);
                        // The bitmap is copied once per source bitmap id, and only when all three
                        // sizes can be extracted.
                        if (!Guid.Empty.Equals(m.BitmapId) && !dictBitmaps.ContainsKey(m.BitmapId))
                        {
                            Bitmap bmpSmall = fileSrc.Bitmaps.CachedExtractedBitmap(BitmapCollections.CollectionImageSize.Small, m.BitmapId);
                            Bitmap bmpMedium = fileSrc.Bitmaps.CachedExtractedBitmap(BitmapCollections.CollectionImageSize.Medium, m.BitmapId);
                            Bitmap bmpLarge = fileSrc.Bitmaps.CachedExtractedBitmap(BitmapCollections.CollectionImageSize.Large, m.BitmapId);
                            if ((null != bmpSmall) && (null != bmpMedium) && (null != bmpLarge))
                            {
                                // Whatever id AddItem returns is recorded, and the macro clone
                                // later takes its bitmap id from this entry.
                                dictBitmaps.Add(m.BitmapId, Bitmaps.AddItem(bmpSmall, bmpMedium, bmpLarge));
                            }
                        }
                    }
                }
            }
        }
    }
}
