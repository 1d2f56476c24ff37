using System.Threading;
using System.Threading.Tasks;
using Eto.Forms;

namespace RhinoCodeEditor.Commands;

/// <summary>
/// A command that runs with the window it was invoked from as its parent.
/// </summary>
public interface IWindowCommand
{
    Task Execute(Window parent, CancellationToken token);
}
