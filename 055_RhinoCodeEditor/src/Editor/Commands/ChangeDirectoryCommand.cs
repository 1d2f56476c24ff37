/*
 * Base for commands that change a directory through a storage-site picker and record the change as
 * an undoable action. ExecuteWith asks for a site and reads a directory from it. It then pushes
 * the subclass's action onto the model's action stack and switches. Undo and Redo later call the
 * same SwitchTo with the targets stored in the action.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Eto.Forms;

using Rhino.UI;
using Rhino.Runtime.Code.Editor.Commands;

using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Editor.Commands
{
    internal abstract class ChangeDirectoryCommand : WithEditorReadyNotEmbeddedCommand
    {
        /// <summary>
        /// Holds both directions of one change: Undo switches to undoTo and Redo to redoTo, and
        /// either may be null.
        /// </summary>
        public abstract class ChangeDirectoryCommandAction(RCE rce, ChangeDirectoryCommand command,
            string name, Uri? undoTo, Uri? redoTo) : CommandAction(name)
        {
            private readonly RCE _rce = rce;
            private readonly ChangeDirectoryCommand _command = command;
            private readonly Uri? _undoTo = undoTo;
            private readonly Uri? _redoTo = redoTo;

            public override Task Redo(CancellationToken token)
            {
                return _command.SwitchTo(_rce, _redoTo);
            }

            public override Task Undo(CancellationToken token)
            {
                return _command.SwitchTo(_rce, _undoTo);
            }
        }

        public abstract ChangeDirectoryCommandAction CreateAction(RCE rce, Uri? directoryUri);

        protected abstract Task SwitchTo(RCE rce, Uri? directoryUri);

        protected abstract string GetSiteOpenPrompt();

        public override async Task ExecuteWith(RCE rce)
        {
            if (await rce.GetModel().Prompts.SelectStorageSiteWhereCanOpen<Form>() is { } site)
            {
                // The site context stays open until this block ends, which is after SwitchTo has
                // completed.
                using var ctx = site.Open(rce, ThemeRegistry.StorageSiteTheme);
                if (ctx.GetPath(GetSiteOpenPrompt()) is { } directoryUri)
                {
                    rce.GetModel().Actions.Push(CreateAction(rce, directoryUri));
                    await SwitchTo(rce, directoryUri);
                }
            }
        }
    }
}
