/*
 * A dialog for choosing where a documentation project's folders will live. It opens on a base
 * folder, lists the candidate project folders for that base as radio buttons, each with a verdict
 * beside it, and previews the tree of the checked candidate. PickNew first asks for a base folder
 * with the system folder dialog and then shows the form; Change opens it on the base of an
 * existing folder. ShowOptions rebuilds the base, the candidates and the buttons together, and
 * every later lookup relies on button i standing for candidate i. The dialog result is the checked
 * candidate path, or null when the user cancels.
 */
using System;
using System.IO;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.DocumentationEditor
{
  // A preview of the folder structure a base folder would become.
  internal sealed class FolderPreviewForm : Dialog<string>
  {
    readonly Label _picked;
    readonly Panel _options;
    readonly FolderTreeView _tree;
    readonly Button _use;
    /// <summary>
    /// The existing project folder when changing, null for a fresh pick; it goes to both Candidates
    /// and DefaultCandidate so they can take it into account.
    /// </summary>
    readonly string _current;
    /// <summary>
    /// The sanitised base folder. It is the start folder for Pick Another and the prefix that
    /// Relative strips from candidates.
    /// </summary>
    string _base;
    /// <summary>
    /// Parallel to _buttons: checking _buttons[i] selects _candidates[i]. Both start empty, so
    /// SelectedFolder is null until ShowOptions has run.
    /// </summary>
    string[] _candidates = { };
    RadioButton[] _buttons = { };

    public FolderPreviewForm(string picked, string? current = null)
    {
      Title = "Documentation Project Folder";
      Resizable = true;
      Minimizable = false;
      Maximizable = false;
      ShowInTaskbar = false;
      MinimumSize = new Size(400, 300);
      Size = new Size(480, 400);

      _current = current;
      _picked = new Label { Wrap = WrapMode.Word };
      _options = new Panel();
      _tree = new FolderTreeView();
      var tree = new Scrollable
      {
        Border = BorderType.Bezel,
        BackgroundColor = ProjectWell.WellColour,
        Content = _tree
      };

      Content = new StackLayout
      {
        Padding = 10,
        Spacing = 10,
        Orientation = Orientation.Vertical,
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
        Items =
        {
          new StackLayoutItem(_picked, false),
          new StackLayoutItem(_options, false),
          new StackLayoutItem(new Label
          {
            Text = "Content will go here:",
            Font = StandardFonts.Sans(FontSize.Normal, FontStyle.Bold)
          }, false),
          new StackLayoutItem(tree, true)
        }
      };

      _use = new Button { Text = "Use This Folder" };
      // The dialog result is the checked candidate. ShowTree disables this button when nothing is
      // checked, so a null result here cannot come from this button.
      _use.Click += (_, __) => Close(SelectedFolder);
      var pickAnother = new Button
      {
        Text = "Pick Another…",
        ToolTip = "Choose a different base folder."
      };
      pickAnother.Click += (_, __) => PickAnother();
      var cancel = new Button { Text = "Cancel" };
      // Cancel yields the same null result as backing out of PickNew's folder dialog.
      cancel.Click += (_, __) => Close(null);

      NegativeButtons.Add(pickAnother);
      NegativeButtons.Add(cancel);
      PositiveButtons.Add(_use);
      DefaultButton = _use;
      AbortButton = cancel;

      // Runs last because ShowTree, called from here, sets _use.Enabled and fills _tree, and both
      // must already exist.
      ShowOptions(picked);
    }

    // Choosing or changing the whole folder structure up front. Null when the user backs out
    // rather than commit to a folder.
    public static string? PickNew(Control owner)
    {
      string? folder = AskForFolder(owner, null);
      // Cancelling the system folder dialog returns null without ever showing the preview form.
      return folder == null ? null : new FolderPreviewForm(folder).ShowModal(owner);
    }

    public static string? Change(Control owner, string current)
    {
      // The form opens on the base of the current folder. Passing current lets the candidate list
      // and default choice account for the existing project.
      var form = new FolderPreviewForm(DocumentationProjects.BaseOf(current), current);
      return form.ShowModal(owner);
    }

    static string? AskForFolder(Control owner, string? start)
    {
      var dialog = new SelectFolderDialog { Title = "Documentation Project Folder" };
      try
      {
        // Walks up to the nearest ancestor that exists so the dialog opens somewhere real. For
        // example, if only C:\Docs exists, a start of C:\Docs\Old\Project opens at C:\Docs. Any
        // exception from a malformed path is swallowed and the dialog opens at its own default.
        var directory = string.IsNullOrWhiteSpace(start) ? null : new DirectoryInfo(start);
        while (directory != null && !directory.Exists)
          directory = directory.Parent;
        if (directory != null)
          dialog.Directory = directory.FullName;
      }
      catch { }
      if (dialog.ShowDialog(owner) != DialogResult.Ok)
        return null;
      // A blank directory is treated like a cancel.
      return string.IsNullOrWhiteSpace(dialog.Directory) ? null : dialog.Directory;
    }

    void PickAnother()
    {
      string? folder = AskForFolder(this, _base);
      // Cancelling Pick Another leaves the current base, options and tree untouched.
      if (folder != null)
        ShowOptions(folder);
    }

    void ShowOptions(string picked)
    {
      // If SanitizeFolder gives back null, the base becomes an empty string, so the label and
      // Relative always work on a non-null string.
      _base = Folders.SanitizeFolder(picked?.Trim()) ?? string.Empty;
      _picked.Text = "Base folder:  " + Display(_base);
      _candidates = DocumentationProjects.Candidates(_base, _current);
      // Holds one verdict per candidate, in the same order, and is reused for both the labels and
      // the default choice.
      var verdicts = Array.ConvertAll(_candidates, FolderSurvey.Of);

      var options = new TableLayout { Spacing = new Size(16, 4) };
      _buttons = new RadioButton[_candidates.Length];
      for (int i = 0; i < _candidates.Length; i++)
      {
        // The first button has no controller, so it starts a new group. Every later button passes
        // _buttons[0] to join that group, so only one can be checked at a time.
        var button = new RadioButton(i == 0 ? null : _buttons[0])
        {
          Text = Relative(_candidates[i])
        };
        button.CheckedChanged += (_, __) => ShowTree();
        _buttons[i] = button;

        var verdict = new Label
        {
          Text = verdicts[i].Verdict,
          TextColor = SystemColors.DisabledText
        };
        options.Rows.Add(new TableRow(
          new TableCell(button), new TableCell(verdict, true)));
      }

      // Replacing the panel content drops the old buttons, and _buttons has already been replaced,
      // so SelectedFolder never sees a stale button.
      _options.Content = options;

      int selected = DocumentationProjects.DefaultCandidate(_candidates, verdicts, _current);
      // A negative index leaves every button unchecked, so Use stays disabled until the user picks
      // one.
      if (selected >= 0)
        _buttons[selected].Checked = true;
      // Called explicitly because no CheckedChanged fires when nothing gets checked, yet the tree
      // and the Use button still need refreshing for the new candidates.
      ShowTree();
    }

    string? SelectedFolder
    {
      get
      {
        // Returns the first checked button's candidate, or null when none is checked or there are
        // no candidates.
        for (int i = 0; i < _buttons.Length; i++)
          if (_buttons[i].Checked)
            return _candidates[i];
        return null;
      }
    }

    void ShowTree()
    {
      string? folder = SelectedFolder;
      _use.Enabled = folder != null;
      // An empty row array clears the preview.
      _tree.Show(folder == null
        ? new FolderRow[0]
        : FolderSurvey.Tree(_base, folder));
    }

    string Relative(string folder)
    {
      string separator = Path.DirectorySeparatorChar.ToString();
      // Shows a candidate under the base as the base's own folder name plus the rest of the path.
      // For example, with _base "C:\Docs\", "C:\Docs\Guide" becomes "Docs\Guide". The prefix match
      // ignores case, and paths outside the base fall back to Display.
      string root = (Path.GetFileName(_base.TrimEnd(Path.DirectorySeparatorChar)) ?? string.Empty);
      return folder.StartsWith(_base, StringComparison.OrdinalIgnoreCase)
        ? root + separator + folder.Substring(_base.Length)
        : Display(folder);
    }

    // On Mac folders live in /Users/<name>, and abbreviating that to ~ is the familiar form.
    internal static string Display(string? folder)
    {
      // Null or blank input is returned unchanged, and only Mac abbreviates.
      if (string.IsNullOrWhiteSpace(folder) || !global::Eto.Platform.Instance.IsMac)
        return folder;
      string? home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
      // The match is case-sensitive. For example, with a home of /Users/name, "/Users/name/Docs"
      // shows as "~/Docs".
      return !string.IsNullOrWhiteSpace(home) && folder.StartsWith(home, StringComparison.Ordinal)
        ? "~" + folder.Substring(home.Length)
        : folder;
    }

    // A path shortened towards its start: the trailing folders stay, the leading ones give
    // way to an ellipsis.
    internal static string ShortenStart(string path, int maxLength)
    {
      // For example, "/a/bb/ccc/dddd" with maxLength 10 keeps "dddd" and then "ccc/dddd", since 1
      // + 1 + 8 = 10 fits. "bb/ccc/dddd" would need 13, so the result is "…/ccc/dddd".
      if (string.IsNullOrEmpty(path) || path.Length <= maxLength)
        return path;
      char separator = Path.DirectorySeparatorChar;
      string separatorString = separator.ToString();
      // A trailing separator is remembered and put back on the last folder, so it counts towards
      // the length.
      string trailing = path.EndsWith(separatorString) ? separatorString : string.Empty;
      string[] parts = path.TrimEnd(separator).Split(separator);
      // The last folder is always kept, so the result can exceed maxLength when that folder alone
      // is too long.
      string tail = parts[parts.Length - 1] + trailing;
      for (int i = parts.Length - 2; i >= 0; i--)
      {
        string attempt = parts[i] + separator + tail;
        if ("…".Length + separatorString.Length + attempt.Length > maxLength)
          break;
        tail = attempt;
      }
      return "…" + separator + tail;
    }
  }
}
