/*
 * Holds the inputs of one package build: the host, the build target, the project, the project's
 * absolute build folder and its version. The constructor refuses a relative build path, logging it
 * and throwing ProjectBuildException. The two IsBaseOf overloads test whether a Uri or a path lies
 * under that build folder.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using RhinoCodePlatform.Projects.UI;

using System;
using System.IO;

namespace RhinoCodePlatform.Projects.Plugin
{
  public class BuildInfo
  {
    /// <summary>
    /// Kept as the original Uri so that IsBaseOf compares against it, while Path holds the same
    /// location as a full filesystem path.
    /// </summary>
    protected readonly Uri m_path;
    public Host Host { get; }
    public ProjectPackageBuild Target { get; }
    public PriviZaProject Project { get; }
    public string Path { get; }

    public Version Version { get; }

    public BuildInfo(Host host, ProjectPackageBuild build, PriviZaProject project)
    {
      m_path = project.Settings.BuildPath;

      if (!m_path.IsAbsoluteUri)
      {
        RhinoCode.Logger.Error(string.Format("Project build path is relative {0}", m_path));

        throw new ProjectBuildException(Localization.LocalizeString("Build path can not be relative", 4));
      }

      Host = host;

      Target = build;

      Project = project;

      Path = System.IO.Path.GetFullPath(m_path.ToNormPath());

      Version = project.Identity.Version.ToVersion();
    }

    public bool IsBaseOf(Uri uri)
    {
      return m_path.IsBaseOf(uri);
    }

    /// <summary>
    /// Converts the path to a Uri so that both overloads use the same m_path.IsBaseOf test.
    /// </summary>
    public bool IsBaseOf(string path)
    {
      return m_path.IsBaseOf(path.ToUri());
    }
  }
}
