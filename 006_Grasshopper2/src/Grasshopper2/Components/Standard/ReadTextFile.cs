/*
 * Reads a text file into text values: Process checks that the path exists, reads the whole file,
 * splits it into lines, drops blank or comment-prefixed lines when those options are on, and
 * outputs each line as its own value or all of them joined as one. The four options live in
 * CustomValues under fixed keys. The input panel's toggles and menu change them, add an undo
 * record before each change, and then request a delayed expiry so that Process runs again with the
 * new setting.
 */
using System;
using System.Linq;
using Grasshopper2.Data;
using Grasshopper2.Diagnostics;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using System.IO;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Eto;
using Grasshopper2.Eto.Forms;
using GrasshopperIO;
using System.Linq;
using Eto.Drawing;

namespace Grasshopper2.Components.Standard
{
  /// <summary>
  /// This is a component with a well-known ID so that various documents and definitions can count on
  /// it always being there.
  /// </summary>
  [IoId("00000000-cce8-4511-a4eb-a4abe46dd150")]
  [Author("ObleDor")]
  public sealed class ReadTextFile : Component
  {
    #region Constructors

    /// <inheritdoc />
    public ReadTextFile() : base(new Nomen("Text From File", "Load the contents of a text file.", "Params", "Util", 5, Rank.Obscure)) { }

    /// <inheritdoc />
    public ReadTextFile(GrasshopperIO.IReader reader) : base(reader) { }

    #endregion


    #region Custom Values

    /// <summary>
    /// Gets or sets the custom value that determines if each line
    /// should be a separate value on output.
    /// </summary>
    public bool BreakLines
    {
      // Defaults to true when the key has never been set, so each line comes out as its own value
      // by default.
      get => CustomValues.Get("BreakLines", true);
      set => CustomValues.Set("BreakLines", value);
    }

    /// <summary>
    /// Gets or sets the custom value that determines if blank
    /// lines should be skipped on output.
    /// </summary>
    public bool SkipEmptyLines
    {
      get => CustomValues.Get("SkipEmptyLines", true);
      set => CustomValues.Set("SkipEmptyLines", value);
    }

    /// <summary>
    /// Gets or sets the custom value that determines if comment
    /// lines should be skipped on output.
    /// </summary>
    public bool SkipCommentedLines
    {
      // Defaults to false, so comment lines are kept until the user turns this on.
      get => CustomValues.Get("SkipCommentedLines", false);
      set => CustomValues.Set("SkipCommentedLines", value);
    }

    /// <summary>
    /// Gets or sets the custom value that determines what the
    /// comment format in the file content is.
    /// </summary>
    public string CommentedLineFormat
    {
      // Falls back to "//" when no format has been stored.
      get => CustomValues.Get("CommentedLineFormat", "//");
      set
      {
        // A blank or whitespace value becomes "//", and any other value is trimmed, so " # " is
        // stored as "#". That matches the check in Process, which compares against trimmed lines.
        if (string.IsNullOrWhiteSpace(value)) value = "//";
        else value = value.Trim();
        CustomValues.Set("CommentedLineFormat", value);
      }
    }

    #endregion


    #region Parameters

    /// <inheritdoc />
    protected override void AddInputs(InputAdder inputs)
    {
      var path = inputs.AddText("File Path", "Fl", "Absolute path of the file to read.", requirement: Requirement.MustExist);
      path.Flavour = TextFlavour.OpenFile;
      path.FileExtensions = new string[] { "Text Files|.txt", "Data Files|.dat", "CSV Files|.csv", "Xml Files|.xml", "JSON Files|.json", "Any Files|.*" };
    }

    /// <inheritdoc />
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddText("Text", "Tx", "Text contained in the file.", Access.Twig);
    }

    #endregion


    #region Input Panel

    /// <inheritdoc />
    public override void AppendToInputPanel(InputPanel panel)
    {
      base.AppendToInputPanel(panel);

      AppendFileOptions(panel);
    }

    // The file-specific options for text handling (on output).
    private void AppendFileOptions(InputPanel panel)
    {
      using (panel.BeginCategory(
        "File Content"))
      {
        // Declared before the button exists so that the menu callback can capture it and relabel
        // the button later; that callback only runs after the assignment below.
        PushButton? btnFormat = null;
        var bar = panel.AddBar(
          false, 24);

        // Line handling.
        bar.AddRadioToggle(
          AbstractIcon.FromName("BreakTextLines"), new Nomen("Break Lines", "Load each line of text as a separate value."), BreakLines,
          _ =>
          {
            // The undo record is added before the value flips, and the expiry is requested last so
            // that the next solution sees the new setting; the other toggles follow the same
            // order.
            AddUndoRecord(new("Break", "Lines"), new CustomValueAction(this, nameof(BreakLines), Effects.ExpireSolution));
            BreakLines = !BreakLines;
            Document?.Solution.DelayedExpire(this);
          });

        bar.AddRadioToggle(
          AbstractIcon.FromName("SkipEmptyLines"), new Nomen("Omit Empty Lines", "Omit empty lines or lines containing only whitespace."), SkipEmptyLines,
          _ =>
          {
            AddUndoRecord(new("Omit", "Blank Lines"), new CustomValueAction(this, nameof(SkipEmptyLines), Effects.ExpireSolution));
            SkipEmptyLines = !SkipEmptyLines;
            Document?.Solution.DelayedExpire(this);
          });

        bar.AddRadioToggle(
          AbstractIcon.FromName("SkipCommentLines"), new Nomen("Omit Comments", "Omit all lines starting with the comment format."), SkipCommentedLines,
          _
          =>
          {
            AddUndoRecord(new("Omit", "Comment Lines"), new CustomValueAction(this, nameof(SkipCommentedLines), Effects.ExpireSolution));
            SkipCommentedLines = !SkipCommentedLines;
            Document?.Solution.DelayedExpire(this);
          });

        // The button's label is the current comment format, taken once when the panel is built.
        btnFormat = bar.AddPushButton(
          null, new Nomen(CommentedLineFormat, "Set the comment format prefix."),
          () =>
          {
            (string code, string name, string used_in)[] formats =
            [
              ("//", "Double Slash", "C, C++, C#, JSON, Java, JavaScript"),
              ("#", "Hash/Pound", "Python, Bash, YAML, Ruby"),
              ("/*", "Slash Asterisk", "C, C++, C#, Java, PHP"),
              ("<!--", "Angle-Bang-Dash-Dash", "HTML, XMl, SVG, MarkDown"),
              (";", "Semicolon", "Assembly, LISP, INI files"),
              ("--", "Double Dash", "SQL, Lua, Haskell"),
              ("'", "Single Quote", "Visual Basic, VBScript, SQL(some)"),
              ("%", "Percent", "MATLAB, LaTeX, Erlang, PostScript"),
              ("REM", "REMark", "DOS Batch, Basic"),
              ("@", "At Symbol", "ARM Assembly, Batch files"),
              ("$", "Dollar Symbol", "Shell languages, Assembly (some), Config files")
            ];

            // The menu is rebuilt on every click, so its check mark always reflects the format
            // current at that moment.
            var menu = new global::Eto.Forms.ContextMenu();
            foreach (var (code, name, used_in) in formats)
            {
              menu.AddItem(Cmd.CreateCheck(
                name ?? "",
                $"The {code} format is used in {used_in}.",
                this.CommentedLineFormat == code,
                (_, _) =>
                {
                  // Picking the format that is already active does nothing: no undo record and no
                  // new solution.
                  if (this.CommentedLineFormat == code) return;
                  // Relabels the button, because the Nomen it was built with still holds the old
                  // format.
                  btnFormat.OverrideText(code);
                  this.AddUndoRecord(new("Comment", "Format"), new CustomValueAction(this, nameof(this.CommentedLineFormat), Effects.ExpireSolution));
                  this.CommentedLineFormat = code;
                  Document?.Solution.DelayedExpire(this);
                }));

            }
            menu.Show();
          });
      }

      // Places the file options after the "State" category in the panel.
      panel.MoveCategoryBelow("File Content", "State");
    }

    #endregion


    #region Processing

    /// <inheritdoc />
    protected override void Process(IDataAccess access)
    {
      // Get the incoming file path.
      access.GetItem(0, out string filePath);
      // A missing file reports an error and returns before anything is read, so no output is set.
      if (!ValidatePath(access, filePath)) return;

      // Get the contents of the file indicated.
      var contents = HarvestFileContents(access, filePath);

      // Split that into seperate lines.
      var lines = contents.SplitLines();

      // Cull empty lines if indicated.
      if (SkipEmptyLines)
      {
        // Removes lines that are empty or whitespace only, such as "   ".
        lines = lines.RemoveAll(string.IsNullOrWhiteSpace);
      }
      // Cull commented lines if indicated.
      if (SkipCommentedLines)
      {
        var comment = CommentedLineFormat;
        lines = lines.RemoveAll(l => l.Trim().StartsWith(comment));
      }

      // Package those as text values
      if (!BreakLines) lines = [string.Join(Environment.NewLine, lines)];
      // With BreakLines off, the surviving lines were already joined into one value with
      // Environment.NewLine, so the file's own line endings become the platform's and any filtered
      // lines are simply absent.
      access.SetTwig(0, lines.TwigFromList());
    }

    // Simple check on file existence.
    private static bool ValidatePath(IDataAccess access, string? filePath)
    {
      // File.Exists returns false rather than throwing for a null, empty or invalid path, or when
      // the caller lacks permission, so every such case lands on this one error.
      if (!File.Exists(filePath))
      {
        access.AddError("Missing File", "The indicated file does not exist, or the OS thinks Grasshopper isn't allowed to ask about it.");
        return false;
      }
      return true;
    }

    // Just slurp the bytes in.
    private static string? HarvestFileContents(IDataAccess access, string filePath)
    {
      // The catches run from most to least specific. FileNotFoundException,
      // DirectoryNotFoundException and PathTooLongException all derive from IOException, so they
      // must come before it to keep their own error titles.
      try
      {
        // ReadAllText detects the encoding from a byte order mark and otherwise reads the file as
        // UTF-8.
        return File.ReadAllText(filePath);
      }

      // Show errors as-is without custom categories.
      catch (PathTooLongException e) { access.AddError("Invalid Path", e.Message); }
      catch (DirectoryNotFoundException e) { access.AddError("Missing Directory", e.Message); }
      catch (UnauthorizedAccessException e) { access.AddError("File Authorisation Error", e.Message); }
      catch (FileNotFoundException e) { access.AddError("Missing File", e.Message); }
      catch (NotSupportedException e) { access.AddError("File OS Error", e.Message); }
      catch (IOException e) { access.AddError("File IO Error", e.Message); }
      catch (System.Security.SecurityException e) { access.AddError("File Security Error", e.Message); }
      catch (Exception e) { access.AddError("File Read Error", e.Message); }

      // Reached only after one of the catches above has reported an error.
      return null;
    }
    #endregion

  }
}
