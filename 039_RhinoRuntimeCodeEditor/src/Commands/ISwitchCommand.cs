/*
 * A command with a current mode that is switched asynchronously. The toggle variant fixes the mode
 * to bool and adds Toggle.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Rhino.Runtime.Code.Editor.Commands;

public interface ISwitchCommand<TMode> : ICommand
{
   TMode Mode { get; }
   Task Switch(TMode mode, CancellationToken token);
}
    
public interface IToggleCommand : ISwitchCommand<bool>
{
   Task Toggle(CancellationToken token); 
}
