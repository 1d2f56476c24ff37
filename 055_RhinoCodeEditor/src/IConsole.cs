/*
 * Adds a header, main menu groups and one context menu to the runtime console contract.
 */
using System.Collections.Generic;
using Eto.Forms;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;


namespace RhinoCodeEditor
{
    public interface IConsole : Rhino.Runtime.Code.Editor.IConsole
    {
        string Header { get; }

        IEnumerable<IGroupMenu> GetMainMenu();

        IGroupMenu GetContextMenu();
    }
}
