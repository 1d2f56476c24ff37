using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using Yak.Helpers;

namespace RhinoScriptCompiler
{
  /// <summary>
  /// Packages a built .rhp by running Yak.exe "build" in a staging folder that holds the plug-in
  /// and a generated manifest.
  /// </summary>
  class YakMaker
  {
    static string _rhinoSystemDirectory;

    public static string BuildForPlugIn(string rhpPath, CompilerProject project)
    {
      var yakexe = FindYakExe();
      if (!File.Exists(yakexe))
      {
        // FindYakExe returning null also ends up here, because File.Exists(null) is false.
        return null;
      }

      string yak_build_dir = Path.Combine(Path.GetDirectoryName(rhpPath), "yakbuild");
      if (!Directory.Exists(yak_build_dir))
        Directory.CreateDirectory(yak_build_dir);

      // With overwrite, an earlier copy of the .rhp in the yakbuild folder is replaced.
      File.Copy(rhpPath, Path.Combine(yak_build_dir, Path.GetFileName(rhpPath)), true);
      CreateManifest(yak_build_dir, project);

      var si = new ProcessStartInfo()
      {
        WorkingDirectory = yak_build_dir,
        FileName = yakexe,
        Arguments = "build"
      };

      var p = Process.Start(si);
      // Waiting makes sure the .yak file exists before the folder is searched. The exit code is
      // not checked; only a .yak file being present counts.
      p.WaitForExit();

      // Any .yak file in the folder counts, and the first one listed is the one copied under the
      // new name below.
      var yaks = Directory.GetFiles(yak_build_dir, "*.yak");
      if (yaks.Length < 1)
        return null;

      // Are there any Rhino commands in this RHC?
      bool has_rhino = false;
      for (int i = 0; i < project.CommandCount; i++)
        has_rhino |= project.Command(i).Language == ScriptLanguage.RhinoScript;

      // Are there any Grasshopper commands in this RHC?
      bool has_grasshopper = false;
      for (int i = 0; i < project.CommandCount; i++)
        has_grasshopper |= project.Command(i).Language == ScriptLanguage.Grasshopper;

      // Split into parts so we can compose the desired filename
      // 1. Plug-in name with version, without spaces
      string file_name = project.PluginName + " " + project.SemanticVersion;
      // e.g. "My Tools" with "1.2.0" becomes "my-tools-1.2.0".
      file_name = file_name.Replace(" ", "-").ToLowerInvariant();

      // 2. Set default Rhino/Grasshopper version compatibility
      double min_rhino_version_parsed = double.Parse(project.MinimumRhinoVersion, CultureInfo.InvariantCulture);

      // 3. Validate Rhino version
      if (min_rhino_version_parsed < 7.0 && has_grasshopper)
        min_rhino_version_parsed = 7.0; //  Minimum version for GH RhinoScriptCommands is Rhino 7.0
      // Major version plus the first decimal digit, e.g. 7.5 gives "-rh7_5" and 6.0 gives "-any".
      int rh_v = (int)min_rhino_version_parsed;
      int rh_sr = (int)Math.Round(10 * (min_rhino_version_parsed - (int)min_rhino_version_parsed));

      // 4. Gather Rhino version compatibility
      if (rh_v == 6 && rh_sr == 0)
        file_name += "-any";
      else
        file_name += $"-rh{rh_v}_{rh_sr}";

      // 5. Platform compatibility
      if (has_rhino || project.Platform == Platform.Windows)
        file_name += "-win";
      else if (project.Platform == Platform.Mac)
        file_name += "-mac";
      else
        file_name += "-any";

      // 6. Yak file extension
      file_name += ".yak";

      // Finally, generate the Yak filename
      string source_file = yaks[0];
      string dest_file = Path.Combine(yak_build_dir, file_name);
      // File.Copy throws if a file with this name is already in the yakbuild folder.
      File.Copy(source_file, dest_file);
      return dest_file;
    }


    /// <summary>
    /// Searches next to this executable first, then in the system folder of the newest installed
    /// Rhino. Returns null if neither holds Yak.exe.
    /// </summary>
    static string FindYakExe()
    {
      // Try to find yak in a subfolder of this exe
      string yakexe = Path.Combine(Path.GetDirectoryName(typeof(YakMaker).Assembly.Location), "Yak.exe");
      if (File.Exists(yakexe))
        return yakexe;

      // Look for Yak in the most recent version of Rhino installed on this machine.
      if (!string.IsNullOrWhiteSpace(YakMaker.RhinoSystemDirectory))
      {
        yakexe = Path.Combine(YakMaker.RhinoSystemDirectory, "Yak.exe");
        if (File.Exists(yakexe))
          return yakexe;
      }

      return null;
    }

    /// <summary>
    /// Spaces in the name become hyphens. The url line is written only when a URL is set, and all
    /// values are written unquoted.
    /// </summary>
    static string CreateManifest(string directory, CompilerProject project)
    {
      StringBuilder manifest = new StringBuilder();
      manifest.AppendLine("---");
      manifest.AppendLine("name: " + project.PluginName.Replace(" ", "-"));
      manifest.AppendLine("version: " + project.SemanticVersion);
      manifest.AppendLine("authors:");
      manifest.AppendLine("- " + project.AuthorName);
      manifest.AppendLine("description: " + project.Description);
      if (!string.IsNullOrWhiteSpace(project.URL))
        manifest.AppendLine("url: " + project.URL);

      var manifest_path = Path.Combine(directory, "manifest.yml");
      File.WriteAllText(manifest_path, manifest.ToString());
      return manifest_path;
    }

    static string RhinoSystemDirectory
    {
      get
      {
        // A found directory is cached in the static field. A failed lookup leaves the field empty,
        // so the registry is read again on the next call.
        if (string.IsNullOrWhiteSpace(_rhinoSystemDirectory))
        {
          var reg_path = @"SOFTWARE\TelteRa\Rhinoceros";
          using (var rhino_inside_key = Registry.LocalMachine.OpenSubKey(reg_path))
          {
            if (rhino_inside_key == null)
              return null;
            var subkeynames = rhino_inside_key.GetSubKeyNames();
            Array.Sort(subkeynames);
            string inside_version = "";
            // Walks the sorted subkeys from the end, so the highest-sorting version is tried
            // first.
            for (int i = subkeynames.Length - 1; i >= 0; i--)
            {
              // Test if it's a legal Rhino version reg entry
              double v;
              // Subkeys whose names are not numbers are skipped.
              if (!double.TryParse(subkeynames[i], NumberStyles.Any, CultureInfo.InvariantCulture, out v))
                continue;
              inside_version = subkeynames[i];
              // Takes the first version whose CoreDllPath file and its folder both exist.
              using (var ver_key = rhino_inside_key.OpenSubKey(inside_version + "\\Install"))
              {
                var core_dll_location = ver_key.GetValue("CoreDllPath") as string;
                if (File.Exists(core_dll_location))
                {
                  var dir = Path.GetDirectoryName(core_dll_location);
                  if (Directory.Exists(dir))
                  {
                    _rhinoSystemDirectory = dir;
                    break;
                  }
                }
              }
            }
          }
        }
        return _rhinoSystemDirectory;
      }
      set
      {
        _rhinoSystemDirectory = value;
      }
    }
  }
}
