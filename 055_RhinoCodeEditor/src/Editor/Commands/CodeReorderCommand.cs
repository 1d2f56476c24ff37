/*
 * Moves a code item to a new position in the editor's code list, using an item id and target index
 * passed as arguments. Execute(args) installs the arguments through ArgsProvider for the duration
 * of the base Execute call, and ExecuteWith reads them back. Without arguments nothing moves.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Aspects;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Commands;
using System;
using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.reorderCode", Keys.None, true, false)]
sealed class CodeReorderCommand : WithCodeCommand, ICommandWithArgs<CodeReorderCommand.CodeReorderArgs>
{
    public readonly struct CodeReorderArgs
    {
        public Guid TargetCodeId { get; }
        /// <summary>
        /// Passed unchanged to Codes.Move as the index after which the item is placed.
        /// </summary>
        public int AfterIndex { get; }
        public CodeReorderArgs(Guid id, int afterIndex)
        {
            TargetCodeId = id;
            AfterIndex = afterIndex;
        }
    }

    CodeReorderArgs? ICommandWithArgs<CodeReorderArgs>.Arguments
    {
        get;
        set;
    }

    public void Execute(CodeReorderArgs args)
    {
        using (new ArgsProvider<CodeReorderArgs>(this, args))
            Execute();
    }

    public override StateScope StateScope { get; protected set; }

    public override Task ExecuteWith(RCE rce)
    {
        if (((ICommandWithArgs<CodeReorderArgs>)this).Arguments is { } args)
            rce.GetModel().Codes.Move(args.TargetCodeId, args.AfterIndex);

        return Task.CompletedTask;
    }
}
