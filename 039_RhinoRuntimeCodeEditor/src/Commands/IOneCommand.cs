namespace Rhino.Runtime.Code.Editor.Commands;

/// <summary>
/// A command that acts on one given item.
/// </summary>
public interface IOneCommand<T> : ICommand<CommandArgs<T>>, IOneAnyCommand<T>
{
  bool CanExecuteWith(T arg);
}
/// <summary>
/// A command that acts on one given item under a parent (a window).
/// </summary>
public interface IOneCommand<TParent, T> : ICommand<CommandArgs<TParent, T>>, IOneAnyCommand<T>
{
  bool CanExecuteWith(T arg);
}
