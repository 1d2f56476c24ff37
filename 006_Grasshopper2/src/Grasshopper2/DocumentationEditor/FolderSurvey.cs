using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DocumentationPlatform;
using Grasshopper2;

namespace Grasshopper2.DocumentationEditor
{
  /// <summary>
  /// Read-only snapshot of one content folder, taken once by Of(); it never refreshes, so take a
  /// new survey after the folder changes.
  /// </summary>
  internal sealed class FolderSurvey
  {
    //The fixed structure beneath a content folder: the type folders, and the documentation authoring folder.
    internal const string TermsName="Terms";
    internal const string SpecsName="Specs";
    internal const string TopicsName="Topics";
    internal const string ExamplesName="Example Files";

    //The fixed process states. A content type always has all four.
    internal static readonly ProcessState[] States=
    {
      ProcessState.Create,
      ProcessState.Write,
      ProcessState.Proof,
      ProcessState.Finished
    };

    private FolderSurvey(string folder)
    {
      // Sanitizing first lets the structure names be appended directly below, which assumes the
      // sanitized path ends in a separator; null becomes empty so Folder is never null.
      Folder=Folders.SanitizeFolder(folder) ?? string.Empty;
    }

    public static FolderSurvey Of(string folder)
    {
      FolderSurvey survey=new FolderSurvey(folder);
      // An empty or blank folder gives a survey with every flag false, so Verdict reads "will be
      // created".
      if (string.IsNullOrWhiteSpace(survey.Folder))
        return survey;

      try
      {
        survey.Exists=Directory.Exists(survey.Folder);
        if (!survey.Exists)
          return survey;
        // Any one of the three type folders counts as structure; the Example Files folder is not
        // checked.
        survey.HasStructure=Directory.Exists(survey.Folder+TermsName)
          || Directory.Exists(survey.Folder+SpecsName)
          || Directory.Exists(survey.Folder+TopicsName);
        // Content is only files with the matching extension, searched through all subfolders, so a
        // file in a state folder counts.
        survey.HasDocumentation=Contains(survey.Folder+TermsName,"*.term")
          || Contains(survey.Folder+SpecsName,"*.spec")
          || Contains(survey.Folder+TopicsName,"*.topic");
      }
      catch (Exception ex)
      {
        // The folder may not be accessible; report what can be determined.
        Diagnostics.Logger.Add(ex,"FolderSurvey.Of()");
      }

      return survey;
    }

    private static bool Contains(string folder,string pattern)
    {
      try
      {
        if (!Directory.Exists(folder))
          return false;
        // MoveNext stops at the first match, so a large tree is not listed in full just to learn
        // whether it is empty.
        using (IEnumerator<string> files=Directory.EnumerateFiles(folder,pattern,SearchOption.AllDirectories).GetEnumerator())
          return files.MoveNext();
      }
      catch
      {
        // An unreadable folder counts as having no content rather than failing the survey.
        return false;
      }
    }

    public string Folder {get;}

    /// <summary>True when the folder is an existing directory.</summary>
    public bool Exists {get; private set;}

    /// <summary>True when the folder contains at least one item of documentation content.</summary>
    public bool HasDocumentation {get; private set;}

    /// <summary>True when the folder already carries the documentation structure.</summary>
    public bool HasStructure {get; private set;}

    /// <summary>A word for the state of the folder, used when summarising what will happen.</summary>
    public string Verdict
    {
      get
      {
        // Order matters: a missing folder cannot have content, and content takes precedence over
        // structure in the wording.
        if (!Exists)
          return "will be created";
        if (HasDocumentation)
          return "contains content";
        return "exists, no content yet";
      }
    }

    /// <summary>The fixed documentation authoring folder structure under <paramref name="projectFolder"/>, together with the folders between <paramref name="baseFolder"/> and it.</summary>
    public static FolderRow[] Tree(string baseFolder,string projectFolder)
    {
      List<FolderRow> rows=new List<FolderRow>();
      // Both paths are sanitized the same way so the StartsWith prefix test compares like with
      // like.
      baseFolder=Folders.SanitizeFolder(baseFolder?.Trim()) ?? string.Empty;
      projectFolder=Folders.SanitizeFolder(projectFolder?.Trim()) ?? string.Empty;
      if (string.IsNullOrWhiteSpace(projectFolder))
        return rows.ToArray();

      //The folders leading to the documentation authoring folder.
      List<string> path=new List<string>();
      // The comparison ignores case, so a base of "C:\Docs\" matches a project of "c:\docs\A\B\",
      // giving the rows Docs, A and B at depths 0, 1 and 2.
      if (!string.IsNullOrWhiteSpace(baseFolder) && projectFolder.StartsWith(baseFolder,StringComparison.OrdinalIgnoreCase))
      {
        path.Add(baseFolder);
        string rest=projectFolder.Substring(baseFolder.Length);
        string accumulated=baseFolder;
        foreach (string part in rest.Split(new char[] {Path.DirectorySeparatorChar,Path.AltDirectorySeparatorChar},StringSplitOptions.RemoveEmptyEntries))
        {
          // Each part is sanitized again so the next part is appended after a separator.
          accumulated=Folders.SanitizeFolder(accumulated+part);
          path.Add(accumulated);
        }
      }
      else
      {
        // When the project is not under the base, only the project folder is shown, at depth 0.
        path.Add(projectFolder);
      }

      for (int i=0;i<path.Count;i++)
      {
        string folder=path[i];
        string name=NameOf(folder);
        // Only the last path row is marked as the target; path rows carry no state data.
        rows.Add(new FolderRow(i,name,folder,SafeExists(folder),i==path.Count-1,null,null,null,false));
      }

      // The type folders sit one level below the project folder, whatever depth that ended at.
      int depth=path.Count;
      rows.Add(StateRow(depth,projectFolder,TermsName,"*.term"));
      rows.Add(StateRow(depth,projectFolder,SpecsName,"*.spec"));
      rows.Add(StateRow(depth,projectFolder,TopicsName,"*.topic"));
      string examples=projectFolder+ExamplesName+Path.DirectorySeparatorChar;
      rows.Add(new FolderRow(depth,ExamplesName,examples,SafeExists(examples),false,null,null,null,false));

      return rows.ToArray();
    }

    private static FolderRow StateRow(int depth,string projectFolder,string name,string pattern)
    {
      string folder=projectFolder+name+Path.DirectorySeparatorChar;
      string[] statePaths=new string[States.Length];
      bool[] stateExists=new bool[States.Length];
      for (int i=0;i<States.Length;i++)
      {
        // States has four entries, so every row gets four paths and four existence flags, index
        // aligned with States.
        statePaths[i]=StateFolder(projectFolder,name,States[i]);
        stateExists[i]=SafeExists(statePaths[i]);
      }
      return new FolderRow(depth,name,folder,SafeExists(folder),false,States,statePaths,stateExists,Contains(folder,pattern));
    }

    private static string StateFolder(string projectFolder,string name,ProcessState state)
    {
      switch (name)
      {
        case TermsName:
          return FolderStructure.CreateTermFolderPath(projectFolder,state);
        case SpecsName:
          return FolderStructure.CreateSpecFolderPath(projectFolder,state);
        // Any name other than Terms or Specs is treated as Topics.
        default:
          return FolderStructure.CreateTopicFolderPath(projectFolder,state);
      }
    }

    private static string NameOf(string folder)
    {
      string name=Path.GetFileName(folder.TrimEnd(Path.DirectorySeparatorChar,Path.AltDirectorySeparatorChar));
      // A root such as "C:\" has no file name, so the whole path is shown instead.
      return string.IsNullOrEmpty(name) ? folder : name;
    }

    private static bool SafeExists(string folder)
    {
      try
      {
        return Directory.Exists(folder);
      }
      catch
      {
        return false;
      }
    }

    /// <summary>The folder structure drawn as an indented tree, with the folders that will be created marked as such.</summary>
    public static string TreeText(FolderRow[] rows)
    {
      StringBuilder sb=new StringBuilder();
      foreach (FolderRow row in rows)
      {
        // Two spaces for each level of depth.
        sb.Append(new string(' ',row.Depth*2));
        sb.Append(row.Name);
        sb.Append('/');
        if (!row.Exists)
          sb.Append("  (new)");
        sb.AppendLine();
      }
      // TrimEnd drops the final line break so the text does not end with an empty line.
      return sb.ToString().TrimEnd();
    }
  }

  /// <summary>One row of the folder structure view.</summary>
  internal sealed class FolderRow
  {
    public FolderRow(int depth,string name,string path,bool exists,bool target,ProcessState[] states,string[] statePaths,bool[] stateExists,bool hasContent)
    {
      Depth=depth;
      Name=name;
      Path=path;
      StatePaths=statePaths;
      Exists=exists;
      Target=target;
      States=states;
      StateExists=stateExists;
      HasContent=hasContent;
    }

    public int Depth {get;}
    public string Name {get;}
    public string Path {get;}
    public bool Exists {get;}
    public bool Target {get;}
    public ProcessState[] States {get;}
    public string[] StatePaths {get;}
    public bool[] StateExists {get;}
    public bool HasContent {get;}

    /// <summary>How many of a content type's process state folders are still to be created.</summary>
    public int MissingStateCount
    {
      get
      {
        // Rows without states, namely path rows and Example Files, report nothing missing.
        if (StateExists==null)
          return 0;
        int count=0;
        foreach (bool exists in StateExists)
        {
          if (!exists)
            count++;
        }
        return count;
      }
    }
  }
}
