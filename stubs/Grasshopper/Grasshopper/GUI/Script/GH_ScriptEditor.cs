// Stand-in for the older node editor's SDK: the link between a script component and its editor window.
// It splits the component's edit source into read-only and editable blocks (the lines between the
// component's start and end markers are editable), hands them to the window that CreateScriptEditor
// makes, and when the window reports a changed script, writes the editable blocks back (using lines,
// RunScript body, additional code) and solves the component again. Cached scripts are text files in a
// folder of the temporary folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Grasshopper.GUI.MRU;
using Grasshopper.Kernel;
using Rhino;

namespace Grasshopper.GUI.Script
{
  public class GH_ScriptEditor
  {
    static readonly string s_cacheFolder = Path.Combine(Path.GetTempPath(), "Grasshopper", "ScriptCache");

    readonly Component_AbstractScript_Roslyn m_component;
    IGH_ScriptEditor m_window;
    string m_usingCode;

    public GH_ScriptEditor(Component_AbstractScript_Roslyn component)
    {
      m_component = component;
    }

    /// <summary>Makes the editor window; a plug-in sets it to its own window.</summary>
    public static Func<IGH_ScriptEditor> CreateScriptEditor { get; set; }

    /// <summary>Opens the component's script in a new editor window; null when there is no window maker.</summary>
    public IGH_ScriptEditor Show(object owner)
    {
      m_window = CreateScriptEditor?.Invoke();
      if (m_window is null)
        return null;
      var blocks = Split(m_component.SourceForEdit());
      m_usingCode = EditableText(blocks, 0);
      m_window.Initialize(this, m_component.ScriptLanguage, m_component);
      m_window.SetSourceCode(blocks);
      m_window.SourceCodeChanged += OnSourceCodeChanged;
      m_window.Show(owner);
      return m_window;
    }

    async void OnSourceCodeChanged()
    {
      var blocks = await m_window.GetSourceCodeAsync();
      var script = m_component.ScriptSource.Duplicate();
      var usingCode = EditableText(blocks, 0);
      if (usingCode != null && usingCode != m_usingCode)
      {
        script.CustomUsing = true;
        script.UsingCode = usingCode;
      }
      script.ScriptCode = EditableText(blocks, 1) ?? script.ScriptCode;
      script.AdditionalCode = EditableText(blocks, 2) ?? script.AdditionalCode;
      m_component.ScriptSource = script;
      m_component.ExpireSolution(true);
    }

    /// <summary>Writes the window's current text to a new file of the script cache.</summary>
    public async Task CacheCurrentScriptAsync()
    {
      if (m_window is null)
        return;
      var blocks = await m_window.GetSourceCodeAsync();
      Directory.CreateDirectory(s_cacheFolder);
      var path = Path.Combine(s_cacheFolder, m_component.InstanceGuid.ToString("N") + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".cs");
      File.WriteAllLines(path, blocks.SelectMany(b => b.Lines));
    }

    /// <summary>The cached scripts, newest first; null when there is no cache.</summary>
    public static List<GH_MRU_Entry> GetAllCacheFiles()
    {
      if (!Directory.Exists(s_cacheFolder))
        return null;
      return Directory.GetFiles(s_cacheFolder, "*.cs")
        .Select(f => new GH_MRU_Entry(f, File.GetLastWriteTime(f)))
        .OrderByDescending(e => e.Time)
        .ToList();
    }

    /// <summary>Shows a cached script in the window.</summary>
    public void RestoreScriptCache(string path)
    {
      if (m_window != null && File.Exists(path))
        m_window.SetSourceCode(Split(File.ReadAllText(path)));
    }

    /// <summary>The files of the assemblies a script compiles against by default.</summary>
    public static List<string> DefaultAssemblyLocations()
    {
      var assemblies = new List<Assembly>
      {
        typeof(object).Assembly, typeof(Uri).Assembly, typeof(Enumerable).Assembly, typeof(System.Data.DataTable).Assembly,
        typeof(System.Drawing.Color).Assembly,
#if WINFORMS
        typeof(System.Windows.Forms.Form).Assembly,
#endif
        typeof(System.Xml.XmlDocument).Assembly, typeof(System.Xml.Linq.XDocument).Assembly,
        typeof(RhinoDoc).Assembly, typeof(GH_Component).Assembly,
      };
      var referenced = typeof(RhinoDoc).Assembly.GetReferencedAssemblies().Concat(typeof(GH_Component).Assembly.GetReferencedAssemblies())
        .Concat(new[] { new AssemblyName("netstandard, Version=2.0.0.0, Culture=neutral, PublicKeyToken=cc7b13ffcd2ddd51") });
      foreach (var name in referenced)
      {
        try { assemblies.Add(Assembly.Load(name)); }
        catch (Exception) { } // not on this machine
      }
      return assemblies.Where(a => !a.IsDynamic && !string.IsNullOrEmpty(a.Location)).Select(a => a.Location).Distinct().ToList();
    }

    /// <summary>
    /// Splits an edit source into blocks: a start marker line ends a read-only block (the marker is in
    /// it) and starts an editable one, which its end marker line ends.
    /// </summary>
    internal static GH_CodeBlocks Split(string source)
    {
      var starts = new[] { Component_AbstractScript_Roslyn.TagCustomUsingStart, Component_AbstractScript_Roslyn.TagRunScriptStart, Component_AbstractScript_Roslyn.TagAdditionalStart };
      var ends = new[] { Component_AbstractScript_Roslyn.TagCustomUsingEnd, Component_AbstractScript_Roslyn.TagRunScriptEnd, Component_AbstractScript_Roslyn.TagAdditionalEnd };
      var blocks = new GH_CodeBlocks();
      var lines = new List<string>();
      var editable = false;
      foreach (var line in (source ?? string.Empty).Replace("\r\n", "\n").Split('\n'))
      {
        var marker = line.Trim();
        if (!editable && starts.Contains(marker))
        {
          lines.Add(line);
          blocks.Add(new GH_CodeBlock(lines, true));
          lines = new List<string>();
          editable = true;
        }
        else if (editable && ends.Contains(marker))
        {
          blocks.Add(new GH_CodeBlock(lines, false));
          lines = new List<string> { line };
          editable = false;
        }
        else
          lines.Add(line);
      }
      blocks.Add(new GH_CodeBlock(lines, editable));
      return blocks;
    }

    /// <summary>The text of the index-th editable block; null when there is none.</summary>
    static string EditableText(GH_CodeBlocks blocks, int index) =>
      blocks?.Where(b => !b.ReadOnly).Skip(index).Select(b => string.Join(Environment.NewLine, b.Lines)).FirstOrDefault();
  }
}
