/*
 * Maps a documentation base folder to four content trees (Terms, Specs, Topics and Examples), each
 * split into one subfolder per ProcessState. Every folder lookup goes through GetProcessFolder,
 * which creates the content folder, the state subfolder and a readme on first use, so even listing
 * files can write to disk. The listers enumerate one state folder by extension. For terms, specs
 * and topics they can also chain all seven states in workflow order. The Pick methods pair each
 * requested state with its files and hand them to PickFile.
 */
using System;
using System.Collections.Generic;
using System.IO;

using DocumentationPlatform;

namespace Grasshopper.DocumentationEditor
{
  public sealed class FolderStructure
  {
    /// <summary>
    /// Platform separator as a string, appended to every folder path so callers can concatenate
    /// file names directly.
    /// </summary>
    static private readonly string Slash = Path.DirectorySeparatorChar.ToString();
    public FolderStructure(string baseFolder)
    {
      // Trim runs before the existence check, so surrounding whitespace is ignored; a null
      // baseFolder throws NullReferenceException here.
      Base = baseFolder.Trim();

      if (!Directory.Exists(Base))
      {
        throw new ArgumentException("The base folder must exist.");
      }

      // Guarantees that Base ends with the separator: with '/' the folder "docs" becomes "docs/"
      // and TermsFolder yields "docs/Terms/", while a base that already ends with one is left
      // alone.
      if (!Base.EndsWith(Slash))
      {
        Base = Base + Slash;
      }
    }

    public string Base { get; }

    /// <summary>
    /// The four content folder getters only build paths; they neither check nor create anything.
    /// </summary>
    public string TermsFolder
    {
      get
      {
        return Base + "Terms" + Slash;
      }
    }

    public string SpecsFolder
    {
      get
      {
        return Base + "Specs" + Slash;
      }
    }

    public string TopicsFolder
    {
      get
      {
        return Base + "Topics" + Slash;
      }
    }

    public string ExamplesFolder
    {
      get
      {
        return Base + "Examples" + Slash;
      }
    }

    #region Term folders...
    public string GetTermFolder(ProcessState folder) => GetProcessFolder(TermsFolder, folder);
    #endregion

    #region Spec folders...
    public string GetSpecFolder(ProcessState folder) => GetProcessFolder(SpecsFolder, folder);
    #endregion

    #region Topic folders...
    public string GetTopicFolder(ProcessState folder) => GetProcessFolder(TopicsFolder, folder);
    #endregion

    #region Example folders...
    public string GetExampleFolder(ProcessState folder) => GetProcessFolder(ExamplesFolder, folder);
    #endregion

    /// <summary>
    /// Returns dir plus the state's subfolder name and a separator, creating both folders and a
    /// readme as needed; any exception, including the ArgumentException for an unknown state, is
    /// swallowed and yields null.
    /// </summary>
    static private string GetProcessFolder(string dir, ProcessState folder)
    {
      try
      {

        if (!Directory.Exists(dir))
        {
          Directory.CreateDirectory(dir);
        }

        dir = dir + ProcessFolderName(folder) + Slash;
        if (!Directory.Exists(dir))
        {
          Directory.CreateDirectory(dir);
        }

        // The readme is written only when it is absent, so an existing or edited readme is kept on
        // every later call.
        var comments = dir + "__readme.txt";
        if (!File.Exists(comments))
        {
          File.WriteAllText(comments, ProcessFolderReadMe(folder));
        }

        return dir;
      }
      catch
      {
        return null;
      }
    }

    /// <summary>
    /// Numbered prefixes put the stages in workflow order under an ordinal name sort, with Rewrite
    /// and Postpone after them; for example Proof maps to "3. Proof".
    /// </summary>
    static private string ProcessFolderName(ProcessState folder)
    {
      switch (folder)
      {
        case ProcessState.Create: return "1. Create";
        case ProcessState.Write: return "2. Write";
        case ProcessState.Proof: return "3. Proof";
        case ProcessState.Review: return "4. Review";
        case ProcessState.Finished: return "5. Finished";
        case ProcessState.Rewrite: return "X. Rewrite";
        case ProcessState.Postpone: return "Z. Postpone";
      }
      // Reached only for a value outside the seven named states, such as a cast integer.
      throw new ArgumentException("Unknown process folder: " + folder.ToString());
    }

    /// <summary>
    /// Readme text for each state folder, covering the same seven cases as ProcessFolderName.
    /// </summary>
    static private string ProcessFolderReadMe(ProcessState folder)
    {
      switch (folder)
      {
        case ProcessState.Create: return "This folder contains empty files whose content still needs to be written.";
        case ProcessState.Write: return "This folder contains files which are currently being written, but are not ready for proofreading yet. " + Environment.NewLine + "Unless you are the person who made a particular file, fingers off.";
        case ProcessState.Proof: return "This folder contains files which have been written, but need to be proofed by someone other than the author, unless the author is a certified linguist and capable of objectively and critically evaluating their own work. Are you?";
        case ProcessState.Review: return "This folder contains files which have been modified by the proofreader and require validation by the original author to ensure the changes did not alter the meaning or correctness. " + Environment.NewLine + "If the author decides to make changes to the proofed content, the file must be moved back into the 'Proof' state.";
        case ProcessState.Finished: return "This folder contains files which have been signed off by both the author and proofreader, and are ready to be published.";
        case ProcessState.Rewrite: return "This folder contains files which could not pass the proofing stage since there are so many things wrong that it is unclear how to fix them." + Environment.NewLine + "The proofreader may add notes for the author with advice or questions, but the author is required to write a second draft.";
        case ProcessState.Postpone: return "This folder contains files that have been abandoned for the time being as neither the proofreader nor the author know how to proceed to fix the remaining issues.";
      }
      throw new ArgumentException("Unknown process folder: " + folder.ToString());
    }

    /// <summary>
    /// Runs immediately rather than lazily, so the state folder is created at this call; if
    /// GetTermFolder returned null, EnumerateFiles throws ArgumentNullException.
    /// </summary>
    public IEnumerable<string> TermFiles(ProcessState folder)
    {
      return Directory.EnumerateFiles(GetTermFolder(folder), "*.term");
    }

    /// <summary>
    /// Iterator that yields term files state by state from Create to Postpone; each state folder is
    /// looked up, and created if needed, only when enumeration reaches it.
    /// </summary>
    public IEnumerable<string> TermFiles()
    {
      foreach (var file in TermFiles(ProcessState.Create))
        yield return file;
      foreach (var file in TermFiles(ProcessState.Write))
        yield return file;
      foreach (var file in TermFiles(ProcessState.Proof))
        yield return file;
      foreach (var file in TermFiles(ProcessState.Review))
        yield return file;
      foreach (var file in TermFiles(ProcessState.Finished))
        yield return file;
      foreach (var file in TermFiles(ProcessState.Rewrite))
        yield return file;
      foreach (var file in TermFiles(ProcessState.Postpone))
        yield return file;
    }

    /// <summary>
    /// Same pattern as TermFiles, for "*.spec" files.
    /// </summary>
    public IEnumerable<string> SpecFiles(ProcessState folder)
    {
      return Directory.EnumerateFiles(GetSpecFolder(folder), "*.spec");
    }

    /// <summary>
    /// Chains all seven spec state folders in the same order as TermFiles().
    /// </summary>
    public IEnumerable<string> SpecFiles()
    {
      foreach (var file in SpecFiles(ProcessState.Create))
        yield return file;
      foreach (var file in SpecFiles(ProcessState.Write))
        yield return file;
      foreach (var file in SpecFiles(ProcessState.Proof))
        yield return file;
      foreach (var file in SpecFiles(ProcessState.Review))
        yield return file;
      foreach (var file in SpecFiles(ProcessState.Finished))
        yield return file;
      foreach (var file in SpecFiles(ProcessState.Rewrite))
        yield return file;
      foreach (var file in SpecFiles(ProcessState.Postpone))
        yield return file;
    }

    /// <summary>
    /// Same pattern as TermFiles, for "*.topic" files.
    /// </summary>
    public IEnumerable<string> TopicFiles(ProcessState folder)
    {
      return Directory.EnumerateFiles(GetTopicFolder(folder), "*.topic");
    }

    /// <summary>
    /// Chains the topic state folders in the same order, each one opened as enumeration reaches it.
    /// </summary>
    public IEnumerable<string> TopicFiles()
    {
      foreach (var file in TopicFiles(ProcessState.Create))
        yield return file;
      foreach (var file in TopicFiles(ProcessState.Write))
        yield return file;
      foreach (var file in TopicFiles(ProcessState.Proof))
        yield return file;
      foreach (var file in TopicFiles(ProcessState.Review))
        yield return file;
      foreach (var file in TopicFiles(ProcessState.Finished))
        yield return file;
      foreach (var file in TopicFiles(ProcessState.Rewrite))
        yield return file;
      foreach (var file in TopicFiles(ProcessState.Postpone))
        yield return file;
    }

    /// <summary>
    /// Lists "*.ghz" files in one example state folder, creating that folder if needed.
    /// </summary>
    public IEnumerable<string> ExampleFiles(ProcessState folder)
    {
      return Directory.EnumerateFiles(GetExampleFolder(folder), "*.ghz");
    }

    /// <summary>
    /// Builds one column per requested state, in the order given, each holding that state's file
    /// sequence; the state folders are created during this loop, and an empty states array passes
    /// an empty column set.
    /// </summary>
    public string PickTermFile(string title, string prompt, params ProcessState[] states)
    {
      List<(ProcessState Process, IEnumerable<string> Files)> columns = new List<(ProcessState Process, IEnumerable<string> Files)>();
      foreach (var state in states)
      {
        columns.Add((state, TermFiles(state)));
      }
      return PickFile(title, prompt, columns.ToArray());
    }

    /// <summary>
    /// Same column building as PickTermFile, over spec files.
    /// </summary>
    public string PickSpecFile(string title, string prompt, params ProcessState[] states)
    {
      List<(ProcessState Process, IEnumerable<string> Files)> columns = new List<(ProcessState Process, IEnumerable<string> Files)>();
      foreach (var state in states)
      {
        columns.Add((state, SpecFiles(state)));
      }
      return PickFile(title, prompt, columns.ToArray());
    }

    public string PickTopicFile(string title, string prompt, params ProcessState[] states)
    {
      List<(ProcessState Process, IEnumerable<string> Files)> columns = new List<(ProcessState Process, IEnumerable<string> Files)>();
      foreach (var state in states)
      {
        columns.Add((state, TopicFiles(state)));
      }
      return PickFile(title, prompt, columns.ToArray());
    }

    /// <summary>
    /// Same column building, over example state folders.
    /// </summary>
    public string PickExampleFile(string title, string prompt, params ProcessState[] states)
    {
      List<(ProcessState Process, IEnumerable<string> Files)> columns = new List<(ProcessState Process, IEnumerable<string> Files)>();
      foreach (var state in states)
      {
        columns.Add((state, ExampleFiles(state)));
      }
      return PickFile(title, prompt, columns.ToArray());
    }

    private string PickFile(string title, string prompt, params (ProcessState Process, IEnumerable<string> Files)[] columns)
    {
      return null;
    }
  }
}
