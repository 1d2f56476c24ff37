/*
 * Maps a documentation project's base folder onto a fixed layout: Terms, Specs and Topics folders,
 * each with one subfolder per process state, plus an Example Files folder. An instance is bound to
 * an existing base folder, and its Get…Folder methods create a state folder and its __readme.txt
 * on demand, returning null if any step fails. The static Create…Path methods and
 * CompleteFolderStructure only build path strings and never touch the disk. The file-listing
 * methods only read: a missing state folder yields no files, and the no-argument versions chain
 * the states from Create through Postpone. The Pick…File methods gather one (state, files) pair
 * per requested state and pass them to PickFile.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Grasshopper2.DocumentationEditor
{
  public sealed class FolderStructure
  {
    /// <summary>
    /// Every folder path built here ends with this separator, so subfolder names can be appended
    /// directly.
    /// </summary>
    static readonly string Slash = Path.DirectorySeparatorChar.ToString();

    public FolderStructure(string baseFolder)
    {
      // Trimmed before the existence check, so surrounding spaces do not make an existing folder
      // fail. A null argument throws at Trim.
      Base = baseFolder.Trim();

      if (!Directory.Exists(Base))
        throw new ArgumentException("The base folder must exist.");

      // For example, "C:\Docs" becomes "C:\Docs\", giving a TermsFolder of "C:\Docs\Terms\".
      if (!Base.EndsWith(Slash))
        Base = Base + Slash;
    }

    public string Base { get; }
    /// <summary>
    /// These properties are recomputed on each read and do not check or create anything on disk.
    /// </summary>
    public string TermsFolder => this.Base + "Terms" + Slash;
    public string SpecsFolder => this.Base + "Specs" + Slash;
    public string TopicsFolder => this.Base + "Topics" + Slash;
    public string ExamplesFolder => this.Base + "Example Files" + Slash;

    /// <summary>
    /// Unlike the properties above, these create the category folder, the state folder and the
    /// readme when they are missing.
    /// </summary>
    public string? GetTermFolder(DocumentationPlatform.ProcessState folder) => GetProcessFolder(this.TermsFolder, folder);
    public string? GetSpecFolder(DocumentationPlatform.ProcessState folder) => GetProcessFolder(this.SpecsFolder, folder);
    public string? GetTopicFolder(DocumentationPlatform.ProcessState folder) => GetProcessFolder(this.TopicsFolder, folder);
    public string? GetExampleFolder(DocumentationPlatform.ProcessState folder) => GetProcessFolder(this.ExamplesFolder, folder);

    public static string[] CompleteFolderStructure(string baseFolder, params DocumentationPlatform.ProcessState[] states)
    {
      // The defaults apply only when null is passed explicitly. Calling with no states gives an
      // empty params array, and the result then holds only the examples path.
      states = states ?? new[] { DocumentationPlatform.ProcessState.Create,
                                 DocumentationPlatform.ProcessState.Write,
                                 DocumentationPlatform.ProcessState.Proof,
                                 DocumentationPlatform.ProcessState.Review,
                                 DocumentationPlatform.ProcessState.Finished,
                                 DocumentationPlatform.ProcessState.Rewrite,
                                 DocumentationPlatform.ProcessState.Postpone
                               };

      var folders = new List<string>();
      if (!baseFolder.EndsWith(Slash))
        baseFolder += Slash;

      // The order is all term folders, then all spec folders, then all topic folders, then the
      // single examples folder. With the seven default states that makes 22 paths.
      foreach (var state in states)
        folders.Add(CreateTermFolderPath(baseFolder, state));

      foreach (var state in states)
        folders.Add(CreateSpecFolderPath(baseFolder, state));

      foreach (var state in states)
        folders.Add(CreateTopicFolderPath(baseFolder, state));

      folders.Add(CreateExamplesFolderPath(baseFolder));

      return folders.ToArray();
    }

    /// <summary>
    /// Pure string building. For example, ("C:\Docs", Write) gives "C:\Docs\Terms\2. Write\".
    /// </summary>
    public static string CreateTermFolderPath(string baseFolder, DocumentationPlatform.ProcessState state)
    {
      if (!baseFolder.EndsWith(Slash))
        baseFolder += Slash;

      baseFolder += "Terms" + Slash;
      return baseFolder + ProcessFolderName(state) + Slash;
    }

    public static string CreateSpecFolderPath(string baseFolder, DocumentationPlatform.ProcessState state)
    {
      if (!baseFolder.EndsWith(Slash))
        baseFolder += Slash;

      baseFolder += "Specs" + Slash;
      return baseFolder + ProcessFolderName(state) + Slash;
    }

    public static string CreateTopicFolderPath(string baseFolder, DocumentationPlatform.ProcessState state)
    {
      if (!baseFolder.EndsWith(Slash))
        baseFolder += Slash;

      baseFolder += "Topics" + Slash;
      return baseFolder + ProcessFolderName(state) + Slash;
    }

    /// <summary>
    /// Unlike the other builders, this path has no state subfolder.
    /// </summary>
    public static string CreateExamplesFolderPath(string baseFolder)
    {
      if (!baseFolder.EndsWith(Slash))
        baseFolder += Slash;

      baseFolder += "Example Files" + Slash;
      return baseFolder;
    }

    /// <summary>
    /// Creates the category folder, then the state folder, then writes the readme only if it is
    /// absent, so an existing readme is never overwritten. Any failure, including the
    /// ArgumentException for an unknown state, becomes null.
    /// </summary>
    static string? GetProcessFolder(string dir, DocumentationPlatform.ProcessState state)
    {
      try
      {
        if (!Directory.Exists(dir))
          Directory.CreateDirectory(dir);

        dir += ProcessFolderName(state) + Slash;
        if (!Directory.Exists(dir))
          Directory.CreateDirectory(dir);

        string readme = dir + "__readme.txt";
        if (!File.Exists(readme))
          File.WriteAllText(readme, ProcessFolderReadMe(state));

        return dir;
      }
      catch
      {
        return null;
      }
    }

    /// <summary>
    /// The prefixes make a plain name sort list the folders in the order of the cases here, with
    /// Rewrite and Postpone last. Any other value throws.
    /// </summary>
    static string ProcessFolderName(DocumentationPlatform.ProcessState state)
    {
      switch (state)
      {
        case DocumentationPlatform.ProcessState.Create:   return "1. Create";
        case DocumentationPlatform.ProcessState.Write:    return "2. Write";
        case DocumentationPlatform.ProcessState.Proof:    return "3. Proof";
        case DocumentationPlatform.ProcessState.Review:   return "4. Review";
        case DocumentationPlatform.ProcessState.Finished: return "5. Finished";
        case DocumentationPlatform.ProcessState.Rewrite:  return "X. Rewrite";
        case DocumentationPlatform.ProcessState.Postpone: return "Z. Postpone";
        default:
          throw new ArgumentException("Unknown process folder: " + state.ToString());
      }
    }

    /// <summary>
    /// The readme text written once into each state folder by GetProcessFolder.
    /// </summary>
    static string ProcessFolderReadMe(DocumentationPlatform.ProcessState state)
    {
      switch (state)
      {
        case DocumentationPlatform.ProcessState.Create: return "This folder contains empty files whose content still needs to be written.";
        case DocumentationPlatform.ProcessState.Write: return "This folder contains files which are currently being written, but are not ready for proofreading yet. " + Environment.NewLine + "Unless you are the person who made a particular file, fingers off.";
        case DocumentationPlatform.ProcessState.Proof: return "This folder contains files which have been written, but need to be proofed by someone other than the author, unless the author is a certified linguist and capable of objectively and critically evaluating their own work. Are you?";
        case DocumentationPlatform.ProcessState.Review: return "This folder contains files which have been modified by the proofreader and require validation by the original author to ensure the changes did not alter the meaning or correctness. " + Environment.NewLine + "If the author decides to make changes to the proofed content, the file must be moved back into the 'Proof' state.";
        case DocumentationPlatform.ProcessState.Finished: return "This folder contains files which have been signed off by both the author and proofreader, and are ready to be published.";
        case DocumentationPlatform.ProcessState.Rewrite: return "This folder contains files which could not pass the proofing stage since there are so many things wrong that it is unclear how to fix them." + Environment.NewLine + "The proofreader may add notes for the author with advice or questions, but the author is required to write a second draft.";
        case DocumentationPlatform.ProcessState.Postpone: return "This folder contains files that have been abandoned for the time being as neither the proofreader nor the author know how to proceed to fix the remaining issues.";
        default:
          throw new ArgumentException("Unknown process folder: " + state.ToString());
      }
    }

    /// <summary>
    /// Lists only *.term files directly inside the state folder, without recursing.
    /// </summary>
    public IEnumerable<string> TermFiles(DocumentationPlatform.ProcessState folder) => ExistingFiles(this.TermsFolder, folder, "*.term");

    /// <summary>
    /// A lazy iterator: each state folder is read only when enumeration reaches it, and an
    /// unknown-state exception would surface during enumeration rather than at this call.
    /// </summary>
    public IEnumerable<string> TermFiles()
    {
      foreach (var file in this.TermFiles(DocumentationPlatform.ProcessState.Create))
        yield return file;
      foreach (var file in this.TermFiles(DocumentationPlatform.ProcessState.Write))
        yield return file;
      foreach (var file in this.TermFiles(DocumentationPlatform.ProcessState.Proof))
        yield return file;
      foreach (var file in this.TermFiles(DocumentationPlatform.ProcessState.Review))
        yield return file;
      foreach (var file in this.TermFiles(DocumentationPlatform.ProcessState.Finished))
        yield return file;
      foreach (var file in this.TermFiles(DocumentationPlatform.ProcessState.Rewrite))
        yield return file;
      foreach (var file in this.TermFiles(DocumentationPlatform.ProcessState.Postpone))
        yield return file;
    }

    public IEnumerable<string> SpecFiles(DocumentationPlatform.ProcessState folder) => ExistingFiles(this.SpecsFolder, folder, "*.spec");

    public IEnumerable<string> SpecFiles()
    {
      foreach (var file in this.SpecFiles(DocumentationPlatform.ProcessState.Create))
        yield return file;
      foreach (var file in this.SpecFiles(DocumentationPlatform.ProcessState.Write))
        yield return file;
      foreach (var file in this.SpecFiles(DocumentationPlatform.ProcessState.Proof))
        yield return file;
      foreach (var file in this.SpecFiles(DocumentationPlatform.ProcessState.Review))
        yield return file;
      foreach (var file in this.SpecFiles(DocumentationPlatform.ProcessState.Finished))
        yield return file;
      foreach (var file in this.SpecFiles(DocumentationPlatform.ProcessState.Rewrite))
        yield return file;
      foreach (var file in this.SpecFiles(DocumentationPlatform.ProcessState.Postpone))
        yield return file;
    }

    public IEnumerable<string> TopicFiles(DocumentationPlatform.ProcessState folder) => ExistingFiles(this.TopicsFolder, folder, "*.topic");

    public IEnumerable<string> TopicFiles()
    {
      foreach (var file in this.TopicFiles(DocumentationPlatform.ProcessState.Create))
        yield return file;
      foreach (var file in this.TopicFiles(DocumentationPlatform.ProcessState.Write))
        yield return file;
      foreach (var file in this.TopicFiles(DocumentationPlatform.ProcessState.Proof))
        yield return file;
      foreach (var file in this.TopicFiles(DocumentationPlatform.ProcessState.Review))
        yield return file;
      foreach (var file in this.TopicFiles(DocumentationPlatform.ProcessState.Finished))
        yield return file;
      foreach (var file in this.TopicFiles(DocumentationPlatform.ProcessState.Rewrite))
        yield return file;
      foreach (var file in this.TopicFiles(DocumentationPlatform.ProcessState.Postpone))
        yield return file;
    }

    public IEnumerable<string> ExampleFiles(DocumentationPlatform.ProcessState folder) => ExistingFiles(this.ExamplesFolder, folder, "*.ghz");

    /// <summary>
    /// Reads only, never creates: a missing state folder gives an empty array. Otherwise it returns
    /// a lazy enumeration, so files are listed when the caller iterates.
    /// </summary>
    static IEnumerable<string> ExistingFiles(string dir, DocumentationPlatform.ProcessState state, string pattern)
    {
      dir += ProcessFolderName(state) + Slash;

      if (!Directory.Exists(dir))
        return new string[0];

      return Directory.EnumerateFiles(dir, pattern);
    }

    /// <summary>
    /// Builds one (state, files) pair per requested state, in the order given. The file lists are
    /// not enumerated here.
    /// </summary>
    public string? PickTermFile(string title, string prompt, params DocumentationPlatform.ProcessState[] states)
    {
      var columns = new List<(DocumentationPlatform.ProcessState, IEnumerable<string>)>();

      foreach (var fld in states)
        columns.Add((fld, TermFiles(fld)));

      return PickFile(title, prompt, columns.ToArray());
    }

    public string? PickSpecFile(string title, string prompt, params DocumentationPlatform.ProcessState[] states)
    {
      var columns = new List<(DocumentationPlatform.ProcessState, IEnumerable<string>)>();

      foreach (var fld in states)
        columns.Add((fld, SpecFiles(fld)));

      return PickFile(title, prompt, columns.ToArray());
    }

    public string? PickTopicFile(string title, string prompt, params DocumentationPlatform.ProcessState[] states)
    {
      var columns = new List<(DocumentationPlatform.ProcessState, IEnumerable<string>)>();

      foreach (var fld in states)
        columns.Add((fld, TopicFiles(fld)));

      return PickFile(title, prompt, columns.ToArray());
    }

    public string? PickExampleFile(string title, string prompt, params DocumentationPlatform.ProcessState[] states)
    {
      var columns = new List<(DocumentationPlatform.ProcessState, IEnumerable<string>)>();

      foreach (var fld in states)
        columns.Add((fld, ExampleFiles(fld)));

      return PickFile(title, prompt, columns.ToArray());
    }

    string? PickFile(string title, string prompt, params (DocumentationPlatform.ProcessState, IEnumerable<string>)[] columns)
    {
      return null;
    }

  }
}
