/*
 * Writes a C# plugin solution to disk. AddProject records each project's .csproj path and copies
 * its sources, resources and optional icon into a folder named after that .csproj. Create then
 * fills a .sln template with one entry per recorded project. Create reads only the recorded set,
 * so it must run after every AddProject call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Projects;

namespace RhinoCodePlatform.Projects.Plugin
{
  /// <summary>
  /// Represents a plugin solution.
  /// </summary>
  internal sealed class PluginSolution : BaseBuilder
  {
    #region Internal fields

    private const string PROJ_EXT = ".csproj";

    private const string RESOURCES_DIR = "Resources";

    private readonly string _rootPath;

    /// <summary>
    /// A set, so adding the same .csproj path twice yields one solution entry, though its files are
    /// written again.
    /// </summary>
    private readonly HashSet<string> _projects = new HashSet<string>();
    #endregion

    #region Constructor

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="buildInfo">The build info.</param>
    /// <param name="path">The path to the solution root.</param>
    public PluginSolution(BuildInfo buildInfo, string path) : base(buildInfo)
    {
      _rootPath = path;
    }
    #endregion

    #region Public methods

    /// <summary>
    /// Creates an empty solution.
    /// </summary>
    public void Create()
    {
      var template = GetTemplateSource("ProjectSolution.sln");

      var projBuilder = new StringBuilder();
      var postBuilder = new StringBuilder();
      var index = 0;
      foreach (var p in _projects)
      {
        // A new GUID is made on each Create call and shared by the project entry and its four
        // configuration lines, which tie to that entry through it.
        var pid = Guid.NewGuid().ToString();
        var name = Path.GetFileName(p);
        // The name without extension is both the project name and its folder, matching the folder
        // AddProject writes into; for "Foo.csproj" the entry reads "Foo", "Foo\Foo.csproj".
        var dir = Path.GetFileNameWithoutExtension(p);
        projBuilder.Append("Project(\"{");
        // The project type slot is filled with the fixed C# project type GUID, so every entry
        // shares it.
        projBuilder.Append("FAE04EC0-301F-11D3-BF4B-00C04F79EFBC");
        projBuilder.Append("}\") = \"");
        projBuilder.Append(dir);
        projBuilder.Append("\", \"");
        projBuilder.Append(dir);
        projBuilder.Append('\\');
        projBuilder.Append(name);
        projBuilder.Append("\", \"{");
        projBuilder.Append(pid);
        projBuilder.AppendLine("}\"");
        projBuilder.AppendLine("EndProject");
        postBuilder.Append("\t\t{");
        postBuilder.Append(pid);
        postBuilder.AppendLine("}.Debug|Any CPU.ActiveCfg = Debug|Any CPU");
        postBuilder.Append("\t\t{");
        postBuilder.Append(pid);
        postBuilder.AppendLine("}.Debug|Any CPU.Build.0 = Debug|Any CPU");
        postBuilder.Append("\t\t{");
        postBuilder.Append(pid);
        postBuilder.AppendLine("}.Release|Any CPU.ActiveCfg = Release|Any CPU");
        postBuilder.Append("\t\t{");
        postBuilder.Append(pid);
        postBuilder.Append("}.Release|Any CPU.Build.0 = Release|Any CPU");
        // No newline follows the last project's final line; with two projects only index 0 gets
        // one, so the template controls what follows [[POST-SOLUTION]].
        if (index < _projects.Count - 1)
        {
          postBuilder.AppendLine();
        }
        index++;
      }
      template = template.Replace("[[PROJECTS]]", projBuilder.ToString());
      template = template.Replace("[[POST-SOLUTION]]", postBuilder.ToString());
      // The .sln goes in the root path and is named after the builder's AssemblyName.
      WriteFile(Path.Combine(_rootPath, AssemblyName) + ".sln", template);
    }

    /// <summary>
    /// Adds the source set to the solution.
    /// </summary>
    /// <param name="sources">The sources.</param>
    /// <param name="resources">The resources of this project.</param>
    /// <param name="icon">The plugin icon.</param>
    public void AddProject(IEnumerable<CompileSource> sources, IEnumerable<CompileResource> resources, PluginIcon icon = null)
    {
      // Only the first source ending in ".csproj" counts; with none, nothing is recorded or
      // written.
      var proj = sources.FirstOrDefault(s => s.Path.EndsWith(PROJ_EXT));
      if (proj != null)
      {
        _projects.Add(proj.Path);
        var rootName = Path.GetFileNameWithoutExtension(proj.Path);
        foreach (var s in sources)
        {
          // Each source path, the .csproj included, is placed under the project folder.
          WriteFile(Path.Combine(_rootPath, rootName, s.Path), s.Text);
        }

        var resourceDir = Path.Combine(_rootPath, rootName, RESOURCES_DIR);
        foreach (var r in resources)
        {
          WriteFile(Path.Combine(resourceDir, r.Name), r.Bytes);
        }

        if (icon != null)
        {
          var pluginIcon = icon;
          // The icon is written after the resources into the same folder, so it replaces a
          // resource of the same name.
          var iconPath = Path.Combine(resourceDir, pluginIcon.FileName);
          WriteFile(iconPath, pluginIcon.Bytes);
        }
      }
    }
    #endregion
  }
}
