/*
 * Persists the runtime's configuration as JSON. `LoadConfigs` returns null when the file is
 * missing or unreadable, and `TryStoreConfigs` writes indented JSON and returns false on failure.
 * Both run under one static lock, so reads and writes from this process do not interleave.
 * `IronPythonRuntimeInfo` adds the runtime patch number, which is serialized under the key
 * `"patch"` and shown in its text form.
 */
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Serialization.Json;

using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;

namespace Rhino.Runtime.Code.Languages.IronPython2
{
  public sealed class IronPythonRuntimeConfigs : RuntimeConfigs<IronPythonRuntimeInfo, RuntimePackageInfo>
  {
    /// <summary>
    /// A process-wide lock; it does not coordinate with other processes.
    /// </summary>
    static readonly object s_ioLock = new object();

    public string ConfigFile { get; private set; }

    public IronPythonRuntimeConfigs()
    { }

    /// <summary>
    /// Used for a first-time deployment; nothing is written until the configs are stored.
    /// </summary>
    public IronPythonRuntimeConfigs(string cfgFile, int patch)
    {
      ConfigFile = cfgFile;
      RuntimeInfo = new IronPythonRuntimeInfo(patch);
    }

    public static IronPythonRuntimeConfigs LoadConfigs(string cfgFile)
    {
      lock(s_ioLock)
      {
        try
        {
          if (File.Exists(cfgFile))
          {
            var jsonTxt = File.ReadAllText(cfgFile);
            var configs = JsonStream.Read<IronPythonRuntimeConfigs>(jsonTxt, null);
            // Set from the path that was actually read.
            configs.ConfigFile = cfgFile;
            return configs;
          }
        }
        catch (Exception e)
        {
          RhinoCode.Logger.Error(
            $"Error reading ironpython runtime configs from {cfgFile} | " +
            $"{e.Message}\n{e.StackTrace}"
          );
        }

        // Both a missing file and a read or parse error return null, which
        // `IronPythonRuntime.LoadConfigs` treats as unconfigured.
        return null;
      }
    }

    public static bool TryStoreConfigs(IronPythonRuntimeConfigs configs)
    {
      lock(s_ioLock)
      {
        var options = new JsonSerializerOptions { WriteIndented = true };

        try
        {
          var jsonTxt = JsonStream.Write(configs, options);
          // Uses the `ConfigFile` set by the constructor or by `LoadConfigs`.
          File.WriteAllText(configs.ConfigFile, jsonTxt);
          return true;
        }
        catch(Exception e)
        {
          RhinoCode.Logger.Error(
            $"Error writing ironpython runtime configs to {configs.ConfigFile} | " +
            $"{e.Message}\n{e.StackTrace}"
          );
        }

        return false;
      }
    }
  }

  public sealed class IronPythonRuntimeInfo : RuntimeInfo
  {
    public int Patch { get; private set; }

    [DataConstructor] public IronPythonRuntimeInfo() { }

    public IronPythonRuntimeInfo(int patch)
    {
      Patch = patch;
    }

    /// <summary>
    /// With `Patch` 3 the text is `IronPython 2.7.12/3`, followed by the architecture name in
    /// parentheses.
    /// </summary>
    public override string ToString()
    {
      var builder = new StringBuilder();
      builder.Append("IronPython ");
      builder.Append(IronPythonRuntime.PythonMajorVersion);
      builder.Append('.');
      builder.Append(IronPythonRuntime.PythonMinorVersion);
      builder.Append('.');
      builder.Append(IronPythonRuntime.PythonPatchVersion);
      builder.Append('/');
      builder.Append(Patch);
      builder.Append(" (");
      builder.Append(Architecture.GetValueName());
      builder.Append(')');
      return builder.ToString();
    }

    /// <summary>
    /// The base fields are read first and then `"patch"`, the same order `Write` uses.
    /// </summary>
    public override void Read(IReader reader)
    {
      base.Read(reader);
      Patch = reader.ReadInt32("patch");
    }

    public override void Write(IWriter writer)
    {
      base.Write(writer);
      writer.WriteInt32("patch", Patch);
    }
  }
}
