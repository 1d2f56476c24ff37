using Grasshopper.Kernel;

using Rhino;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Execution;

using RhinoCodeEditor.Aspects;

using RhinoCodePlatform.PriviZa.Languages.GH1;

using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace RhinoCodePlatform.PriviZa.Editor
{
  [CommandIdentity("editor.loadInGrasshopper", CommandExposure.Public)]
  public partial class LoadInGrasshopperCommand : EditorCommand<IMainEditor>
  {
    readonly Assembly m_assembly;

    /// <summary>
    /// These titles are localized once, when the type is first used, and are shared by every
    /// instance.
    /// </summary>
    protected static readonly string s_loadTitle = "Load Compiled Assembly (Grasshopper)".Localize();
    protected static readonly string s_loadDesc = "Load dynamically compiled assemblies from C# scripts into Grasshopper as plugin".Localize();

    protected static readonly string s_loadGhAssmTitle  = "Compiled \"{0}\" ({1})".Localize();
    protected static readonly string s_loadGhAssmDesc   = "Load dynamically compiled \"{0}\" ({1}) into Grasshopper as plugin".Localize();

    protected static readonly string s_noAssms = "No compiled assemblies found".Localize();

    public LoadInGrasshopperCommand()
    {
      Title = s_loadTitle;
      Description = s_loadDesc;
      CanExecute = true;
    }

    /// <summary>
    /// Builds a menu entry for one compiled assembly, using the script title and the assembly name
    /// in its caption.
    /// </summary>
    protected LoadInGrasshopperCommand(IMainEditor editor, ICode code, Assembly assembly)
    {
      m_editor = editor;
      m_assembly = assembly;
      string assm = m_assembly.GetName().Name;
      Title = string.Format(s_loadGhAssmTitle, code.Title, assm);
      Description = string.Format(s_loadGhAssmDesc, code.Title, assm);
      CanExecute = true;
    }

    public override async Task Execute(CancellationToken token)
    {
#if OTHER_VERSION // execution state of commands (BeginExecution/EndExecution) is of another version and exists nowhere
      await BeginExecution(id);
#endif
      try
      {
        // Yields before loading so the execution state set just above is in place before the
        // synchronous load runs.
        await Task.Yield();
        TryLoadGHAssembly();
      }
      finally
      {
        // Ends execution even when loading throws, so the command is never left marked as running.
#if OTHER_VERSION
        await EndExecution(id);
#endif
      }
    }

    protected override string GetErrorMessage()
    {
      return "Error Loading GH Plugin".Localize();
    }

    /// <summary>
    /// Returns true whenever an assembly is present, even if loading failed; false only when there
    /// is no assembly.
    /// </summary>
    protected bool TryLoadGHAssembly()
    {
      if (m_assembly is not null)
      {
        try
        {
          // On a plugin id clash, the version already installed in Grasshopper is kept when one
          // exists.
          Grasshopper1.LoadGHA(m_assembly, GH_GuidConflictSolution.UseInstalledVersionIfAvailable);
        }
        catch (Exception ex)
        {
          // The error is logged with full detail and shown to the user, then swallowed.
          RhinoCode.Logger.Error($"Error loading dynamically compiled assembly into gh1 | {ex}");
          m_editor.Messages.Push(new Rhino.Runtime.Code.Editor.Models.Message(m_msgId, GetErrorMessage(), Rhino.Runtime.Code.Editor.Models.MessageKind.Error));
        }
        return true;
      }
      return false;
    }

    /// <summary>
    /// Returns null when the assembly carries no source id or the id matches no open script.
    /// </summary>
    LoadInGrasshopperCommand? CreateForAssembly(Assembly assembly)
    {
      Guid sourceId = default;
      if (SourceIdentityAttribute.TryGetSourceId(assembly, ref sourceId) && 
        m_editor.Codes.TryFind(sourceId, out var c))
      {
        return new LoadInGrasshopperCommand(m_editor, c.Code, assembly);
      }
      return null;
    }
  }
}
