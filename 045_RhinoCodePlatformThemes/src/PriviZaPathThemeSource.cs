/*
 * Serves theme icons from files under a themes folder in the RhinoCode directory, with one
 * subfolder for the normal set and one for the zen set. TryGetIcon finds an existing file with
 * TryGetFilePath, using the same style-relaxing order as the assembly source, then reads it with
 * TryGetIconFile. File system watchers on the subfolders that exist at construction run their
 * notifications on the UI thread and raise the base Changed event, so consumers can reload icons.
 */
using System;
using System.IO;

using Eto.Drawing;

using Rhino.Runtime.Code;
using Rhino.UI;

using RhinoCodeEditor.UI;

namespace RhinoCodePlatform.Themes
{
  /// <summary>
  /// A source of PriviZa theme icons that come from a custom icons folder.
  /// </summary>
  /// <remarks>
  /// Expected icon file naming convention, see <see cref="PriviZaTheme.GetKey(string, IconStyle, IconSize, bool)"/>
  /// </remarks>
  public class PriviZaPathThemeSource
      : ThemeSource
  {
    /// <summary>
    /// Both folder paths are always set, but each watcher is null when its folder did not exist at
    /// construction.
    /// </summary>
    protected readonly string m_folder;
    protected readonly FileSystemWatcher m_watcher;

    protected readonly string m_folderZen;
    protected readonly FileSystemWatcher m_watcherZen;

    public static bool HasThemesFolder()
    {
      return Directory.Exists(GetThemesFolder());
    }

    public static string GetThemesFolder()
    {
      return System.IO.Path.Combine(RhinoCode.Directory, "themes");
    }

    public PriviZaPathThemeSource(string resBase, string zenResBase) : base(resBase, zenResBase)
    {
      var folder = GetThemesFolder();

      // Path and ZenPath were assigned by the base constructor, which has already run, so they can
      // be combined here.
      m_folder = System.IO.Path.Combine(folder, Path);
      if (Directory.Exists(m_folder))
      {
        m_watcher = CreateWatcher(m_folder);
      }

      m_folderZen = System.IO.Path.Combine(folder, ZenPath);
      if (Directory.Exists(m_folderZen))
      {
        m_watcherZen = CreateWatcher(m_folderZen);
      }
    }

    public override bool TryGetIcon(string iconId, Size renderSize, IconStyle iconStyle, IconSize iconSize, bool isDark, bool isZen, out Icon icon, out bool hoverify, out bool disablify)
    {
      icon = null;
      if (TryGetFilePath(iconId, iconStyle, iconSize, isDark, isZen, out var filepath, out hoverify, out disablify) &&
        TryGetIconFile(filepath, renderSize, isDark, out icon))
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Follows the same probe order as the assembly source but checks files on disk: the requested
    /// key in the zen or normal folder, the normal folder as the zen fallback, then without Hover,
    /// then without Hover and Off. If the zen folder is missing, its probes just fail and the
    /// normal folder answers.
    /// </summary>
    protected bool TryGetFilePath(string iconId, IconStyle iconStyle, IconSize iconSize, bool isDark, bool isZen, out string correctedkey, out bool hoverify, out bool disablify)
    {
      hoverify = false;
      disablify = false;
      correctedkey = null;

      var folder = isZen ? m_folderZen : m_folder;
      var key = PriviZaTheme.GetKey(iconId, iconStyle, iconSize, isDark);
      var trueKey = System.IO.Path.Combine(folder, key);
      if (File.Exists(trueKey))
      {
        correctedkey = trueKey;
        return true;
      }

      if (isZen)
      {
        var fallbackKey = System.IO.Path.Combine(m_folder, key);
        if (File.Exists(fallbackKey))
        {
          correctedkey = fallbackKey;
          return true;
        }
      }

      hoverify = iconStyle.HasFlag(IconStyle.Hover);
      if (hoverify)
      {
        // Hover remains cleared in the Off step, so that step searches for a key with neither
        // flag. hoverify stays true even if every later probe fails.
        iconStyle &= ~IconStyle.Hover;
        key = PriviZaTheme.GetKey(iconId, iconStyle, iconSize, isDark);
        trueKey = System.IO.Path.Combine(folder, key);

        if (File.Exists(trueKey))
        {
          correctedkey = trueKey;
          return true;
        }

        if (isZen)
        {
          var fallbackKey = System.IO.Path.Combine(m_folder, key);
          if (File.Exists(fallbackKey))
          {
            correctedkey = fallbackKey;
            return true;
          }
        }
      }

      disablify = iconStyle.HasFlag(IconStyle.Off);
      if (disablify)
      {
        iconStyle &= ~IconStyle.Off;
        key = PriviZaTheme.GetKey(iconId, iconStyle, iconSize, isDark);
        trueKey = System.IO.Path.Combine(folder, key);
        if (File.Exists(trueKey))
        {
          correctedkey = trueKey;
          return true;
        }

        if (isZen)
        {
          var fallbackKey = System.IO.Path.Combine(m_folder, key);
          if (File.Exists(fallbackKey))
          {
            correctedkey = fallbackKey;
            return true;
          }
        }
      }

      return false;
    }

    protected FileSystemWatcher CreateWatcher(string path)
    {
      var watcher = new FileSystemWatcher(path)
      {
        IncludeSubdirectories = true,
        NotifyFilter = NotifyFilters.FileName
        | NotifyFilters.DirectoryName
        | NotifyFilters.Size
        | NotifyFilters.LastWrite
        | NotifyFilters.CreationTime
      };

      // FileSystemWatcher raises events on thread-pool threads, so each handler runs
      // OnSourceChanged on the Eto UI thread through Invoke. With no Eto application the
      // notification is dropped. One save can raise several events, and each one raises Changed.
      watcher.Changed += (s, e) => { Eto.Forms.Application.Instance?.Invoke(OnSourceChanged); };
      watcher.Created += (s, e) => { Eto.Forms.Application.Instance?.Invoke(OnSourceChanged); };
      watcher.Deleted += (s, e) => { Eto.Forms.Application.Instance?.Invoke(OnSourceChanged); };
      watcher.EnableRaisingEvents = true;

      return watcher;
    }

    protected static bool TryGetIconFile(string filepath, Size renderSize, bool isDark, out Icon icon)
    {
      icon = null;
      try
      {
        // The whole file is read as text and its contents, not its path, go to CreateEtoIcon. Read
        // or build exceptions are logged and turn into false, as does a null icon.
        var content = File.ReadAllText(filepath);
        icon = ImageResources.CreateEtoIcon(content, renderSize.Width, renderSize.Height, isDark);
        return icon != null;
      }
      catch (System.Exception ex)
      {
        RhinoCode.Logger.Error($"Error reading svg icon file | {ex}");
      }

      return false;
    }
  }
}
