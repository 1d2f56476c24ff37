/*
 * Defines the argument structs that commands receive, and a scope helper for passing them in.
 * ArgsProvider sets a command's Arguments when it is created and resets them to null on Dispose,
 * so a using block limits the arguments to the calls made inside it.
 */
using Eto.Forms;

using Rhino.Runtime.Code;
using System;

namespace RhinoCodeEditor.Editor.Commands
{
  using Rhino.Runtime.Code.Editor.Aspects;
  using Rhino.Runtime.Code.Storage;
  using Rhino.Runtime.Code.Text;

  sealed class ArgsProvider<TArgType> : IDisposable
    where TArgType : struct
  {
    readonly ICommandWithArgs<TArgType> _command;

    public ArgsProvider(ICommandWithArgs<TArgType> command, TArgType args)
    {
      _command = command;
      // Replaces any arguments already set. With nested providers on the same command, Arguments
      // becomes null as soon as the inner one is disposed, while the outer scope is still open.
      _command.Arguments = args;
    }

    public void Dispose() => _command.Arguments = null;
  }

  readonly struct CodeArgs
  {
    public ICode TargetCode { get; }
    public CodeArgs(ICode code) { TargetCode = code; }
  }

  readonly struct CodeIdArgs
  {
    public Guid TargetCodeId { get; }
    public CodeIdArgs(Guid id) { TargetCodeId = id; }
  }

  readonly struct CodeOpenArgs
  {
    public ICode Code { get; }
    /// <summary>
    /// Nullable, so null leaves the choice unset instead of forcing true or false.
    /// </summary>
    public bool? AddAfterActive { get; }
    public CodeOpenArgs(ICode icode, bool? afterActive = null)
    {
      Code = icode;
      AddAfterActive = afterActive;
    }
  }

  readonly struct CodeOpenDroppedArgs
  {
    public bool? AddAfterActive { get; }
    public CodeOpenDroppedArgs(bool? addAfterActive = null)
    {
      AddAfterActive = addAfterActive;
    }
  }

  readonly struct EditorLayoutToggleArgs
  {
    public bool Show { get; }
    public EditorLayoutToggleArgs(bool show)
    {
      Show = show;
    }
  }

  readonly struct StorageSiteCommandArgs
  {
    /// <summary>
    /// Returns true with the contained site whenever Arguments holds a StorageSiteCommandArgs, even
    /// if its Site is null; otherwise it returns false and site is null.
    /// </summary>
    public static bool TryGetStorage
    (
      ICommandWithArgs<StorageSiteCommandArgs> command,
      out IStorageSite site
    )
    {
      site = null;
      if (command.Arguments is StorageSiteCommandArgs args)
      {
        site = args.Site;
        return true;
      }
      return false;
    }

    public IStorageSite Site { get; }
    public StorageSiteCommandArgs(IStorageSite site)
    {
      Site = site;
    }
  }
}
