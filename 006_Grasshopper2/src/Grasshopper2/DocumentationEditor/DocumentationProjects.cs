using Grasshopper2.Diagnostics;
using static Grasshopper2.Eto.Drawing.OpenColor;
using System;
using System.Collections.Generic;
using System.IO;

namespace Grasshopper2.DocumentationEditor
{
  /// <summary>
  /// You can actively write, preview, or maintain more than one documentation
  /// project at once, so we keep the list of projects here where every part of
  /// the editor can get at it. Which one is active is the same
  /// thing as the authoring folder the rest of the editor already works off, see
  /// <see cref="Folders.DocumentationAuthoringFolder"/>.
  /// </summary>
  internal static class DocumentationProjects
  {
    #region Storage

    /// <summary>Name of the settings file the project list is stored in.</summary>
    private const string SettingsName = "DocumentationProjects";

    private static readonly object _lock = new object();

    private static List<DocumentationProject> _projects;
    private static SettingsFile _settings;

    #endregion

    #region Accessors

    /// <summary>Raised whenever the list, or which project is active, changes.</summary>
    public static event EventHandler Changed;

    /// <summary>A copy of every project.</summary>
    public static DocumentationProject[] All
    {
      get
      {
        lock (_lock)
        {
          // Handing out a copy lets callers enumerate while other threads add or remove without
          // tripping the list's version check.
          return Projects.ToArray();
        }
      }
    }

    /// <summary>The project the editor is currently working on, or null when
    /// nothing is active.</summary>
    public static DocumentationProject Active
    {
      get
      {
        // Goes through All so the scan runs on a snapshot and does not hold the lock while each
        // IsActive is evaluated.
        foreach (DocumentationProject project in All)
        {
          if (project.IsActive)
            return project;
        }
        return null;
      }
    }

    private static List<DocumentationProject> Projects
    {
      get
      {
        // Loaded lazily on first use. Callers reach this through the lock, except Load's own path,
        // which only runs inside it.
        if (_projects == null)
          _projects = Load();
        return _projects;
      }
    }

    #endregion

    #region Editing the list

    public static void Add(DocumentationProject project)
    {
      if (project == null)
        throw new ArgumentNullException("project");
      lock (_lock)
      {
        Projects.Add(project);
      }
      Commit();
    }

    /// <summary>Put a new version of a project in place of the old one, keeping
    /// the same position in the list. Re-activates the project when its folder
    /// changed too, because it is the folder, not the name or colour, that the
    /// editor actually works off (<see cref="Folders.DocumentationAuthoringFolder"/>).
    /// </summary>
    public static bool Replace(DocumentationProject oldProject, DocumentationProject newProject)
    {
      if (newProject == null)
        throw new ArgumentNullException("newProject");
      lock (_lock)
      {
        // IndexOf uses the project's equality, so a null or unknown oldProject simply reports
        // false and nothing is saved.
        int index = Projects.IndexOf(oldProject);
        if (index < 0)
          return false;
        Projects[index] = newProject;
      }
      Commit();

      // Checked after the list is updated and outside the lock, because Activate may create
      // folders on disk. A project that stays in the same folder keeps the editor where it is,
      // even if its name or colour changed.
      if (oldProject.IsActive && !DocumentationProject.SameFolder(oldProject.Folder, newProject.Folder))
      {
        string ignore;
        Activate(newProject, out ignore);
      }
      return true;
    }

    public static void Remove(DocumentationProject project)
    {
      if (project == null)
        return;
      lock (_lock)
      {
        if (!Projects.Remove(project))
          return;
      }
      Commit();

      // IsActive is read from the removed project itself; the editor is only cleared when no
      // remaining project claims the active folder, so a duplicate entry for the same folder keeps
      // it open.
      if (project.IsActive && Active == null)
        Deactivate();
    }

    public static void Move(DocumentationProject project, int index)
    {
      lock (_lock)
      {
        int current = Projects.IndexOf(project);
        if (current < 0)
          return;
        // Clamped so an out-of-range index moves the project to the nearest end; e.g. with four
        // projects, index 9 becomes 3 and -2 becomes 0.
        index = Math.Max(0, Math.Min(Projects.Count - 1, index));
        if (index == current)
          return;
        // The index is taken after clamping against the full count, so after RemoveAt the insert
        // at Count-1 still lands at the very end.
        Projects.RemoveAt(current);
        Projects.Insert(index, project);
      }
      Commit();
    }

    /// <summary>Write any pending settings out right now.</summary>
    public static void Flush()
    {
      _settings?.TrySaveSettingsToFile();
    }

    #endregion

    #region Folder choice

    /// <summary>The colours we offer as a project's accent colour.</summary>
    public static readonly Family[] Families = new Family[]
    {
      Family.Red, Family.Pink, Family.Grape, Family.Violet, Family.Indigo, Family.Blue,
      Family.Cyan, Family.Teal, Family.Green, Family.Lime, Family.Yellow, Family.Orange
    };

    private static readonly Family[] SuggestedFamilies = new Family[]
    {
      Family.Blue, Family.Orange, Family.Teal, Family.Grape, Family.Lime, Family.Red,
      Family.Cyan, Family.Pink, Family.Yellow, Family.Violet, Family.Green, Family.Indigo
    };

    #endregion

    #region Lifecycle

    /// <summary>Point the editor at a project, creating its folders first if
    /// they are not there yet.</summary>
    public static bool Activate(DocumentationProject project, out string error)
    {
      error = null;
      if (project == null)
      {
        error = "No project was specified.";
        return false;
      }

      if (!EnsureStructure(project.Folder, out error))
        return false;

      Folders.DocumentationAuthoringFolder = project.Folder;
      return true;
    }

    /// <summary>Leave the editor with no active project.</summary>
    public static void Deactivate()
    {
      Folders.DocumentationAuthoringFolder = null;
    }

    /// <summary>Create any part of the folder set that is missing, so a chosen
    /// folder always ends up complete.</summary>
    public static bool EnsureStructure(string folder, out string error)
    {
      error = null;
      if (string.IsNullOrWhiteSpace(folder))
      {
        error = "The project does not have a folder.";
        return false;
      }

      try
      {
        if (!Directory.Exists(folder))
          Directory.CreateDirectory(folder);

        // The parent is created first so the structure is built under a folder that exists;
        // entries already on disk are left untouched.
        string[] complete = FolderStructure.CompleteFolderStructure(folder, FolderSurvey.States);
        foreach (string entry in complete)
        {
          if (!Directory.Exists(entry))
            Directory.CreateDirectory(entry);
        }
        return true;
      }
      catch (Exception e)
      {
        // Any IO or permission failure comes back as a message instead of an exception, and
        // Activate then leaves the editor on its previous folder.
        error = "The folder '" + folder + "' could not be created: " + e.Message;
        Logger.Add(e, "DocumentationProjects.EnsureStructure()");
        return false;
      }
    }

    #endregion

    #region Folder choice

    /// <summary>A fresh project for a folder you just chose, given the least
    /// used accent colour and a name taken from the folder itself.</summary>
    public static DocumentationProject Create(string folder)
    {
      return new DocumentationProject(SuggestName(folder), folder, SuggestFamily(), true);
    }

    /// <summary>The folders we actually offer for one picked folder: the one
    /// chosen when it is a language folder or already structured, then whatever
    /// the usual folder names add.</summary>
    public static string[] Candidates(string picked, string current = null)
    {
      List<string> candidates = new List<string>();

      void Offer(string folder)
      {
        folder = Folders.SanitizeFolder(folder);
        if (string.IsNullOrWhiteSpace(folder))
          return;
        // Duplicates are detected with SameFolder rather than string equality, so differently
        // written paths to one folder appear once.
        foreach (string candidate in candidates)
        {
          if (DocumentationProject.SameFolder(candidate, folder))
            return;
        }
        candidates.Add(folder);
      }

      if (!string.IsNullOrWhiteSpace(picked))
      {
        try
        {
          // Trailing separators are removed so GetFileName returns the last folder name instead of
          // an empty string.
          string path = picked.Trim().TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
          string name = Path.GetFileName(path);

          // The picked folder itself is offered only when it is a language folder or already has
          // the structure; otherwise an arbitrary folder is never offered as is.
          if (NameIs(name, LanguageFolderName) || FolderSurvey.Of(path).HasStructure)
            Offer(path);

          if (NameIs(name, "Documentation In Progress"))
            Offer(Path.Combine(path, LanguageFolderName));
          else if (!NameIs(name, LanguageFolderName))
          {
            // For a plain root the nested layout comes first, so with nothing surveyed the first
            // candidate, and so the default, is "<root>\Documentation In Progress\English".
            Offer(Path.Combine(path, "Documentation In Progress", LanguageFolderName));
            // The direct "<root>\English" form is offered only when it already exists, so an older
            // flat layout can still be chosen without proposing a new one.
            string plain = Path.Combine(path, LanguageFolderName);
            if (Directory.Exists(plain))
              Offer(plain);
          }
        }
        catch (Exception e)
        {
          Logger.Add(e, "DocumentationProjects.Candidates()");
        }
      }

      // The folder already in use stays on the list.
      if (!string.IsNullOrWhiteSpace(current))
        Offer(current);

      return candidates.ToArray();
    }

    /// <summary>Which candidate the browser should start from: one already in
    /// use for this project is best, then one that already has documentation,
    /// then one that is at least structured, and otherwise just the first.</summary>
    public static int DefaultCandidate(string[] candidates, FolderSurvey[] surveys, string current = null)
    {
      if (candidates == null || candidates.Length == 0)
        return -1;

      for (int i = 0; i < candidates.Length; i++)
      {
        // A null current is passed to SameFolder as well; this loop runs over candidates, while
        // the later ones assume surveys lines up index for index with candidates.
        if (DocumentationProject.SameFolder(candidates[i], current))
          return i;
      }
      for (int i = 0; i < surveys.Length; i++)
      {
        if (surveys[i].HasDocumentation)
          return i;
      }
      for (int i = 0; i < surveys.Length; i++)
      {
        if (surveys[i].HasStructure)
          return i;
      }
      // Reached when nothing is in use or prepared: the first candidate, which Candidates ordered
      // as the preferred layout.
      return 0;
    }

    /// <summary>The folder to start a project from, given whatever a picker
    /// handed back.</summary>
    public static string ResolveFolder(string picked)
    {
      string[] candidates = Candidates(picked);
      // An empty or blank pick gives no candidates and so an empty string, never an index of -1.
      if (candidates.Length == 0)
        return string.Empty;

      FolderSurvey[] surveys = Array.ConvertAll(candidates, FolderSurvey.Of);
      return candidates[DefaultCandidate(candidates, surveys)];
    }

    /// <summary>The documentation root our folder structure lives in for a
    /// folder a project already has.</summary>
    public static string BaseOf(string folder)
    {
      if (string.IsNullOrWhiteSpace(folder))
        return string.Empty;
      try
      {
        DirectoryInfo info = new DirectoryInfo(folder.Trim().TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        // Each level is stripped only when its name matches, so "X\Documentation In
        // Progress\English" and "X" both give X, and a partial match stops early.
        if (NameIs(info.Name, LanguageFolderName) && info.Parent != null)
          info = info.Parent;
        if (NameIs(info.Name, "Documentation In Progress") && info.Parent != null)
          info = info.Parent;
        return Folders.SanitizeFolder(info.FullName);
      }
      catch
      {
        return Folders.SanitizeFolder(folder.Trim());
      }
    }

    /// <summary>A name for a project based on the folder chosen, so the list
    /// says something rather than leaving you to guess what a bare folder is.</summary>
    public static string SuggestName(string folder)
    {
      string name = Path.GetFileName(BaseOf(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
      if (!string.IsNullOrWhiteSpace(name))
        return name;
      // Used when the base has no usable last name, such as a blank folder or a drive root.
      return "Documentation";
    }

    /// <summary>The colour least used by the projects already in the list,
    /// ties going to the earlier one in the suggestion order.</summary>
    private static Family SuggestFamily()
    {
      Dictionary<Family, int> counts = new Dictionary<Family, int>();
      foreach (DocumentationProject project in All)
      {
        int n;
        counts[project.Family] = counts.TryGetValue(project.Family, out n) ? n + 1 : 1;
      }

      Family best = SuggestedFamilies[0];
      // Starting from int.MaxValue means the first family always wins at first, and the strict
      // comparison keeps ties with the earlier suggestion; with no projects this is Blue.
      int bestCount = int.MaxValue;
      foreach (Family family in SuggestedFamilies)
      {
        int count = counts.TryGetValue(family, out int n) ? n : 0;
        if (count < bestCount)
        {
          best = family;
          bestCount = count;
        }
      }
      return best;
    }

    private static bool NameIs(string name, string expected)
    {
      return string.Equals(name, expected, StringComparison.OrdinalIgnoreCase);
    }

    #endregion

    #region Persistence

    private const string LanguageFolderName = "English";

    private static SettingsFile Storage
    {
      get
      {
        if (_settings == null)
          _settings = SettingsFile.InDefaultFolder(SettingsName);
        return _settings;
      }
    }

    private static List<DocumentationProject> Load()
    {
      List<DocumentationProject> projects = new List<DocumentationProject>();
      try
      {
        SettingsFile settings = Storage;
        int count = settings.Get("Count", 0);
        for (int i = 0; i < count; i++)
        {
          string folder = settings.Get("Folder" + i, string.Empty);
          if (string.IsNullOrWhiteSpace(folder))
            continue;

          string name = settings.Get("Name" + i, string.Empty);
          // Stored as an int; a missing entry falls back to Blue, and the theme to dark.
          Family family = (Family)settings.Get("Family" + i, (int)Family.Blue);
          bool dark = settings.Get("Dark" + i, true);
          projects.Add(new DocumentationProject(name, folder, family, dark));
        }
      }
      catch (Exception e)
      {
        Logger.Add(e, "DocumentationProjects.Load()");
      }
      return projects;
    }

    private static void Commit()
    {
      try
      {
        DocumentationProject[] projects = All;
        SettingsFile settings = Storage;
        // Clearing first drops the keys of any higher slots left over from a longer list; without
        // it, removing a project would leave stale Name/Folder entries past the new Count.
        settings.Clear();
        settings.Set("Count", projects.Length);
        for (int i = 0; i < projects.Length; i++)
        {
          settings.Set("Name" + i, projects[i].Name);
          settings.Set("Folder" + i, projects[i].Folder);
          settings.Set("Family" + i, (int)projects[i].Family);
          settings.Set("Dark" + i, projects[i].Dark);
        }
      }
      catch (Exception e)
      {
        Logger.Add(e, "DocumentationProjects.Commit()");
      }

      // Raised outside the lock and even when saving failed, so listeners always see the in-memory
      // list, which has already changed.
      Changed?.Invoke(null, EventArgs.Empty);
    }

    #endregion
  }
}
