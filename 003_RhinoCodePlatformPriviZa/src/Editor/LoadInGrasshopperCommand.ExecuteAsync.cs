/*
 * When a Grasshopper assembly cannot be loaded directly, offers the C# runtime's generated
 * assemblies for loading instead. Each generated assembly whose source id matches a code open in
 * the editor becomes its own command. The user picks one from a prompt, and that command then runs
 * with the same cancellation token.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using RhinoCodeEditor.Aspects;
using RhinoCodePlatform.GH;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;

namespace RhinoCodePlatform.PriviZa.Editor;

/// <summary>
/// Allows loaded generated source assemblies to be loaded in Grasshopper.
/// </summary>
[CommandIdentity("editor.loadInGrasshopper", CommandExposure.Public)]
public partial class LoadInGrasshopperCommand : EditorCommand<IMainEditor>
{
  /// <inheritdoc />
  protected override async Task ExecuteAsync(CancellationToken token)
  {
    // The selection prompt is only reached when the direct load fails; if no C# language is
    // available, the command ends without a message.
    if (!TryLoadGHAssembly()
        && RhinoCode.Languages.QueryLatest(LanguageSpec.CSharp) is { } language)
    {
      var commands = language.Runtime.GetGeneratedAssemblies()
        .Select(assembly =>
        {
          Guid sourceId = default;
          if (SourceIdentityAttribute.TryGetSourceId(assembly, ref sourceId)
              && m_editor.Codes.TryFind(sourceId, out Code code))
            return new LoadInGrasshopperCommand(m_editor, code, assembly);

          // Assemblies with no source id, or with no open code matching it, yield null, and OfType
          // then drops them.
          return null;
        })
        .OfType<LoadInGrasshopperCommand>()
        .ToArray();

      // An empty list only adds a warning, and the prompt below still opens.
      if (commands.Length is 0)
        m_editor.Messages.Push(new Message(m_msgId, s_noAssms, MessageKind.Warning));

      using var prompt = new CommandsPromptOfArrayAspect(commands);
      var command = await m_editor.Prompts.SelectCommandAsync(prompt);
      if (command is null) return;

      await command.Execute(token);
    }
  }
}
