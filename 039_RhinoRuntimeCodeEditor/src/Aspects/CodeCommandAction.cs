using Rhino.Runtime.Code.Editor.Commands;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  /// <summary>
  /// Represents an Editor command for a Code.
  /// </summary>
  public abstract class CodeCommandAction<TCommand> : CommandAction<TCommand>, ICodeAction where TCommand : ICommand
  {
    /// <inheritdoc/>
    public CodeActionScope Scope { get; }

    /// <inheritdoc/>
    public System.Guid CodeId { get; }

    /// <summary>
    /// Creates a new instance using the specified arguments.
    /// </summary>
    protected CodeCommandAction(TCommand command, ActionIdentity identity, CodeActionScope scope, System.Guid codeId) : base(command, identity)
    {
      // Both overloads set the same fields; this one takes a full identity, the other builds an
      // identity from a name.
      this.Scope = scope;
      this.CodeId = codeId;
    }

    /// <summary>
    /// Creates a new instance using the specified arguments.
    /// </summary>
    protected CodeCommandAction(TCommand command, string name, CodeActionScope scope, System.Guid codeId) : base(command, new ActionIdentity(name))
    {
      this.Scope = scope;
      this.CodeId = codeId;
    }
  }
}
